/*
 * Has no fields, behaviour or members besides an empty constructor.
 */
namespace PelviMex.FlowControl
{
	public class NoOpTask
	{
		public NoOpTask()
		{
		}
	}
}
