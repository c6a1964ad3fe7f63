using System.Collections.Generic;

namespace PelviMex
{
	/// <summary>
	/// A parameterless operation or notification.
	/// </summary>
	public delegate void ExecuteOperationDelegate();

	/// <summary>
	/// Raised by an IGoalInitializer when its goal is reached.
	/// </summary>
	public delegate void OnCompleteEventHandler();

	public delegate void GoalEventHandler(IGoal goal);

	public delegate void CategoryGoalOnComplete();

	/// <summary>
	/// Receives a batch of submitted tracking data, oldest first.
	/// </summary>
	public delegate void DataCollatedEventHandler(IEnumerable<TimeStampedData> data);

	/// <summary>
	/// Standard image sizes; the value indexes the loaders in ImageManagerPresentationBase.
	/// </summary>
	public enum ImageManagerStandardSizes
	{
		Size16,
		Size24,
		Size32,
		Size48,
		Size64
	}
}
