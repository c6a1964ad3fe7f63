namespace PelviMex
{
	/// <summary>
	/// Indicates that PelviMex is done with the initialization of everything it itself needs to display it's GUI.
	/// </summary>
	public class ApplicationInitialized : GoalBase<ApplicationInitialized>
	{
	}
}
