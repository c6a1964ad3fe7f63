/*
 * Stands in for an IActionItem so callers keep one object while the item behind it is swapped.
 * Property reads and writes go to the current item. Its status, deleted and ignored events are
 * caught by private handlers and raised again from the proxy's own events. A swap through IProxy
 * moves those handlers to the new item, and the handlers and the swap share a lock on the proxy.
 */
namespace PelviMex.AddOn.Adapter {

	using PelviMex;
	using PelviMex.AddOn.Adapter;

	internal class ProxiedIActionItem : ProxiedIView, IActionItem, IProxy {

		#region Constructors
	
			public ProxiedIActionItem(IActionItem implementation) : base(implementation) {
				SubscribeStatusChanged(implementation);
				SubscribeDeletedChanged(implementation);
				SubscribeIsIgnoredChanged(implementation);
			} // .ctor()

		#endregion // Constructors

		#region Subscribe / Unsubscribe methods

			private void RemoveSubscribeStatusChanged(IActionItem implementation) {
				implementation.StatusChanged -= CheckIfStatusChanged;
			} // RemoveSubscribeStatusChanged()

			private void SubscribeStatusChanged(IActionItem implementation) {
				implementation.StatusChanged += CheckIfStatusChanged;
			} // SubscribeStatusChanged()

			private void RemoveSubscribeDeletedChanged(IActionItem implementation) {
				implementation.IsDeletedChanged -= CheckIfIsDeletedHasChanged;
			} // RemoveSubscribeDeletedChanged()

			private void SubscribeDeletedChanged(IActionItem implementation) {
				implementation.IsDeletedChanged += CheckIfIsDeletedHasChanged;
			} // SubscribeDeletedChanged()

			/// <summary>
			/// A first check outside the lock skips locking when nobody listens. The copy is
			/// checked again under the lock, because a subscriber may have left in between.
			/// Invoking inside the lock keeps the event from running midway through
			/// UpdateImplementation.
			/// </summary>
			private void CheckIfIsDeletedHasChanged() {
				if (IsDeletedChanged == null) { return; }
				lock (this) {
					var isDeletedChanged = IsDeletedChanged;
					if (isDeletedChanged == null) { return; }
					isDeletedChanged();
				}
			}

		#endregion // Subscribe / Unsubscribe methods

		#region  Update implementation methods

			/// <summary>
			/// The sender is passed through TypeIsIdentityAdapterFactory.GetAdapter and then
			/// ProxiedAddOnAdapterFactory.GetProxy, so subscribers get that result instead of the
			/// raw sender; the status passes on unchanged.
			/// </summary>
			private void CheckIfStatusChanged(ITypeProvider addOn, ActionItemStatus status) {
				if (StatusChanged == null) { return; }
				lock (this) {
					var statusChanged = StatusChanged;
					if (statusChanged == null) { return; }
					statusChanged(ProxiedAddOnAdapterFactory.GetProxy(TypeIsIdentityAdapterFactory.GetAdapter(addOn)), status);
				}
			}

			private void RemoveSubscribeIsIgnoredChanged(IIgnoreable implementation) {
				implementation.IsIgnoredChanged -= CheckIfIsIgnoredHasChanged;
			} // RemoveSubscribeIsIgnoredChanged()

			private void SubscribeIsIgnoredChanged(IIgnoreable implementation) {
				implementation.IsIgnoredChanged += CheckIfIsIgnoredHasChanged;
			} // SubscribeIsIgnoredChanged()

			/// <summary>
			/// Rewraps the sender the same way as CheckIfStatusChanged; the flag passes on
			/// unchanged.
			/// </summary>
			private void CheckIfIsIgnoredHasChanged(ITypeProvider addOn, bool isIgnored) {
				if (IsIgnoredChanged == null) { return; }
				lock (this) {
					var isIgnoredChanged = IsIgnoredChanged;
					if (isIgnoredChanged == null) { return; }
					isIgnoredChanged(ProxiedAddOnAdapterFactory.GetProxy(TypeIsIdentityAdapterFactory.GetAdapter(addOn)), isIgnored);
				}
			}

			/// <summary>
			/// Order matters: the three handlers come off while Implementation still names the old
			/// item, and they go onto the new one only after the base has switched.
			/// </summary>
			private void UpdateImplementation(IActionItem implementation) {
				lock (this) {
					RemoveSubscribeIsIgnoredChanged(Implementation);
					RemoveSubscribeDeletedChanged(Implementation);
					RemoveSubscribeStatusChanged(Implementation);
					base.UpdateImplementation(implementation);
					SubscribeDeletedChanged(implementation);
					SubscribeStatusChanged(implementation);
					SubscribeIsIgnoredChanged(implementation);
					// Status is re-evaluated on the new item only after its handlers are attached,
					// so the proxy is already listening when the re-evaluation runs.
					ReEvaluateStatus();
				}
			} // UpdateImplementation()

			/// <summary>
			/// Objects that are not an ITypeProvider are ignored and the current item stays;
			/// otherwise the IActionItem that the provider yields becomes the new implementation.
			/// </summary>
			void IProxy.UpdateImplementation(object implementation) {
				if((implementation is ITypeProvider) == false) { return; }
				UpdateImplementation((implementation as ITypeProvider).ProvideType<IActionItem>());
			} // UpdateImplementation()

		#endregion //  Update implementation methods

		#region Implementation
		
			/// <summary>
			/// Hides the base property by casting with as, so it is null whenever the base holds
			/// something that is not an IActionItem.
			/// </summary>
			private IActionItem Implementation { get { return base.Implementation as IActionItem; } }
	
		#endregion Implementation

		#region IActionItem

			// Status
			// =========================

			public ActionItemStatus Status { get { return Implementation.Status; } }

			// Reason
			// =========================

			public string Reason { get { return Implementation.Reason; } }

			// add-on methods
			// =========================

			public event ActionItemStatusChangedEventHandler StatusChanged;

			public void ReEvaluateStatus() { Implementation.ReEvaluateStatus(); }

		#endregion // IActionItem

		#region ISoftwareCollectable

			// IsDeleted
			// =========================

			///<summary>
			///Gets the status of the "deleted" flag.
			///</summary>
			public bool IsDeleted {
				// The flag lives only on the implementation, so after a swap the proxy reports the
				// new item's value, not one set earlier.
				get { return Implementation.IsDeleted; }
				set { Implementation.IsDeleted = value; }
			} // IsDeleted

			public event ExecuteOperationDelegate IsDeletedChanged;

		#endregion // ISoftwareCollectable

		#region ISoftwareDeletableActionItem

			// IsDeletable
			// =========================

			///<summary>
			///Gets the status of the "deletable" flag.
			///</summary>
			public bool IsDeletable {
				get { return Implementation.IsDeletable; }
				set { Implementation.IsDeletable = value; }
			} // IsDeletable

		#endregion // ISoftwareDeletableActionItem

		#region IIgnoreable

			// IsIgnored
			// =========================

			/// <summary>
			/// Determines if a checkup item was ignored by the user.
			/// </summary>
			public bool IsIgnored {
				get { return Implementation.IsIgnored; }
				set { Implementation.IsIgnored = value; }
			} // IsIgnored

			public event IsIgnoredChangedEventHandler IsIgnoredChanged;

		#endregion // IIgnoreable

	}
}
