namespace PelviMex
{
	/// <summary>
	/// Indicates that the scan at startup and similar settings have been initialized as best as possible.
	/// </summary>
	public class SettingsInformationInitialized : GoalBase<SettingsInformationInitialized>
	{
	}
}
