namespace PelviMex
{
	/// <summary>
	/// Indicates that the <see cref="Loader.SystemInformationGatheringManager.InformationGathererEnumerable"/> Enumerable has ended.  This includes running all the system information gatherers.
	/// </summary>
	public class SystemInformationGathered : GoalBase<SystemInformationGathered>
	{
	}
}
