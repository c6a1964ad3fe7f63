namespace PelviMex
{
	/// <summary>
	/// Indicates that the first Information Gatherer for every Information Gatherer Kind that requires one has been started.  Such managers can assume all Information Gatherers of this type will be constructed.
	/// </summary>
	public class SystemInformationRealTimeStarted : GoalBase<SystemInformationRealTimeStarted>
	{
	}
}
