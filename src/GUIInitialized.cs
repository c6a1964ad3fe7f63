/*
 * Goal marker with no state of its own; its initializer decides completion.
 */
namespace PelviMex
{
	public class GUIInitialized : GoalBase<GUIInitialized>
	{
	}
}
