using PelviMex;
using PelviMex.AddOn;

namespace ServiceAddOn
{
	/// <summary>
	/// An add-on that keeps its own ignored state (IIgnoreable).
	/// </summary>
	[Singleton]
	[Dependencies(typeof(ApplicationInitialized))]
	public class ServiceIgnoreableAddOn : ServicePlainAddOn, IIgnoreable
	{
		bool ignored;

		public bool IsIgnored
		{
			get { return ignored; }
			set
			{
				ignored = value;
				if (IsIgnoredChanged != null) IsIgnoredChanged(TypeIsIdentityAdapterFactory.GetAdapter(this), value);
			}
		}

		public event IsIgnoredChangedEventHandler IsIgnoredChanged;
	}

	/// <summary>
	/// An action item (with its own ignored state) that is never shown.
	/// </summary>
	[Singleton]
	[Dependencies(typeof(ApplicationInitialized))]
	public class ServiceActionItemAddOn : ServiceIgnoreableAddOn, IActionItem
	{
		public ActionItemStatus Status { get { return default(ActionItemStatus); } }
		public string Reason { get { return ""; } }
		public event ActionItemStatusChangedEventHandler StatusChanged;
		public void ReEvaluateStatus() { }
		public bool IsDeleted { get; set; }
		public event ExecuteOperationDelegate IsDeletedChanged;
		public bool IsDeletable { get; set; }
		public bool OmitFromLayout { get { return true; } }
		public void AddHeaderToContainer(IViewContainer viewContainer) { }
		public void AddBodyToContainer(IViewContainer viewContainer) { }
		public void OnViewableChanged(IViewContainer viewContainer, bool isViewable) { }
	}

	/// <summary>
	/// An add-on without an ignored state of its own.
	/// </summary>
	[Singleton]
	[Dependencies(typeof(ApplicationInitialized))]
	public class ServicePlainAddOn : TestAddOns.PlainAddOn
	{
	}
}
