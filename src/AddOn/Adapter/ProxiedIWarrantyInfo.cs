/*
 * Stands in for an IWarrantyInfo, forwarding dates, flags, entitlements, SetGuid and Update to the
 * current implementation. Change callbacks are kept on the proxy and fired whenever the
 * implementation reports a change through the callback registered on it.
 */
namespace PelviMex.AddOn.Adapter {

	using System;
	using System.Collections.Generic;

	internal class ProxiedIWarrantyInfo : ProxiedInterface<IWarrantyInfo>, IWarrantyInfo, IProxy {

		public ProxiedIWarrantyInfo(IWarrantyInfo implementation) : base(implementation) {
			implementation.OnChanged(ImplementationFiredOnChange);
		}

		public DateTime EndDate { get { return Implementation.EndDate; } }

		public DateTime LastCheckDate { get { return Implementation.LastCheckDate; } }

		public bool HasCachedWarranty { get { return Implementation.HasCachedWarranty; } }

		public bool HasExpired { get { return Implementation.HasExpired; } }

		public void SetGuid(string machineId) {
			Implementation.SetGuid(machineId);
		}

		public DateTime StartDate { get { return Implementation.StartDate; } }

		public void Update(ExecuteOperationDelegate onUpdate) {
			Implementation.Update(onUpdate);
		}

		/// <summary>
		/// Callbacks are kept in registration order; a delegate equal to one already held is
		/// skipped, and nothing here removes them.
		/// </summary>
		private readonly List<ExecuteOperationDelegate> changedDelegates = new List<ExecuteOperationDelegate>();

		public void OnChanged(ExecuteOperationDelegate onChange) {
			if (changedDelegates.Contains(onChange) == false) { changedDelegates.Add(onChange); }
		}

		public IEnumerable<IWarrantyEntitlement> Entitlements { get { return Implementation.Entitlements; } }

		private void ImplementationFiredOnChange() {
			// Iterates a snapshot, so a callback that registers another one does not disturb the
			// loop.
			foreach (var onChange in changedDelegates.ToArray()) {
				onChange();
			}
		}

		/// <summary>
		/// After the base switches, the proxy registers with the new warranty info and fires every
		/// callback once, so listeners re-read its values.
		/// </summary>
		void IProxy.UpdateImplementation(object implementation) {
			UpdateImplementation(implementation);
			var typeProvider = (implementation as ITypeProvider);
			if (typeProvider == null) { return; }
			var warrantyInfo = typeProvider.ProvideType<IWarrantyInfo>();
			if (warrantyInfo == null) { return; }
			warrantyInfo.OnChanged(ImplementationFiredOnChange);
			ImplementationFiredOnChange();
		}
	}
}
