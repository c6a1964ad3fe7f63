namespace PelviMex
{
	/// <summary>
	/// Indicates that the <see cref="Loader.SystemInformationGatheringManager.PreEnumerationEnumerable"/> Enumerable has ended.  This includes running all the system information PreGatherers.
	/// </summary>
	public class PreEnumerationCompleted : GoalBase<PreEnumerationCompleted>
	{
	}
}
