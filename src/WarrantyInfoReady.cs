namespace PelviMex
{
	/// <summary>
	/// Indicates that the warranty information is ready to be provided to Add-Ons.
	/// </summary>
	public class WarrantyInfoReady : GoalBase<WarrantyInfoReady>
	{
	}
}
