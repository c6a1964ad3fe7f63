/*
 * Add-ons that implement service interfaces with inert members, all depending on
 * ApplicationInitialized and built on TestAddOns.PlainAddOn through ServicePlainAddOn.
 * ServiceIgnoreableAddOn stores an ignored flag and raises IsIgnoredChanged on each set.
 * ServiceActionItemAddOn inherits that flag, adds a deleted flag with its own event, and reports
 * itself as left out of the layout. ServiceWarrantyAddOn reports fixed dates and, on Update, calls
 * the registered change callbacks before the update's own callback.
 */
using System;
using System.Collections.Generic;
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
		/// <summary>
		/// False until IsIgnored is first set.
		/// </summary>
		bool ignored;

		public bool IsIgnored
		{
			get { return ignored; }
			// The event is raised on every set, even when the value is unchanged.
			set
			{
				ignored = value;
				// The sender passed is the adapter obtained for this object, not the object
				// itself.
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
		/// <summary>
		/// Always the type's default value, whatever happens to the item.
		/// </summary>
		public ActionItemStatus Status { get { return default(ActionItemStatus); } }
		public string Reason { get { return ""; } }
		public event ActionItemStatusChangedEventHandler StatusChanged;
		public void ReEvaluateStatus() { }
		bool deleted;
		public bool IsDeleted
		{
			get { return deleted; }
			// Every set calls IsDeletedChanged with no arguments, even if the flag did not change.
			set { deleted = value; if (IsDeletedChanged != null) IsDeletedChanged(); }
		}
		public event ExecuteOperationDelegate IsDeletedChanged;
		public bool IsDeletable { get; set; }
		/// <summary>
		/// True keeps the item out of the layout; the header and body methods below add nothing.
		/// </summary>
		public bool OmitFromLayout { get { return true; } }
		public void AddHeaderToContainer(IViewContainer viewContainer) { }
		public void AddBodyToContainer(IViewContainer viewContainer) { }
		public void OnViewableChanged(IViewContainer viewContainer, bool isViewable) { }
	}

	/// <summary>
	/// A warranty add-on whose update tells of a change.
	/// </summary>
	[Singleton]
	[Dependencies(typeof(ApplicationInitialized))]
	public class ServiceWarrantyAddOn : ServicePlainAddOn, IWarrantyInfo
	{
		/// <summary>
		/// Callbacks from OnChanged, kept in registration order; nothing removes them.
		/// </summary>
		readonly List<ExecuteOperationDelegate> changed = new List<ExecuteOperationDelegate>();
		public DateTime EndDate { get { return DateTime.MaxValue; } }
		public DateTime LastCheckDate { get { return DateTime.MinValue; } }
		public bool HasCachedWarranty { get { return false; } }
		public bool HasExpired { get { return false; } }
		public void SetGuid(string machineId) { }
		public DateTime StartDate { get { return DateTime.MinValue; } }
		/// <summary>
		/// Runs every change callback in registration order, then onUpdate; if a callback throws,
		/// the later callbacks and onUpdate do not run.
		/// </summary>
		public void Update(ExecuteOperationDelegate onUpdate) { changed.ForEach(onChange => onChange()); onUpdate(); }
		public void OnChanged(ExecuteOperationDelegate onChange) { changed.Add(onChange); }
		/// <summary>
		/// Returns a new empty array on each read.
		/// </summary>
		public IEnumerable<IWarrantyEntitlement> Entitlements { get { return new IWarrantyEntitlement[0]; } }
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
