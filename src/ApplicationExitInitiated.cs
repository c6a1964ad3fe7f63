namespace PelviMex
{
	/// <summary>
	/// Indicates that PelviMex is exiting and nothing new can change it's mind.
	/// </summary>
	public class ApplicationExitInitiated : GoalBase<ApplicationExitInitiated>
	{
		public ApplicationExitInitiated()
		{
			// Exiting must never be assumed, so the force.load.addons setting does not complete
			// this goal.
			CanBeForced = false;
		}
	}
}
