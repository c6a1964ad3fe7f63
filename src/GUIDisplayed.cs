namespace PelviMex
{
	/// <summary>
	/// Indicates that the GUI has rendered onto the monitor.
	/// </summary>
	public class GUIDisplayed : GoalBase<GUIDisplayed>
	{
	}
}
