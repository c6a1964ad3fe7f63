namespace PelviMex.AddOn.Adapter {

	using System;
	using PelviMex;

	/// <summary>
	/// Proxy for mutable content whose change event is raised again from this object.
	/// </summary>
	internal class ProxiedIMutableContent : ProxiedInterface<IMutableContent>, IMutableContent, IProxy {

		internal void SubscribeContentChanged(IMutableContent implementation) {
			implementation.ContentChanged += CheckIfContentChanged;
		} // SubscribeContentChanged()

		private void CheckIfContentChanged() {
			if (ContentChanged == null) { return; }
			lock (this) {
				var contentChanged = ContentChanged;
				if (contentChanged == null) { return; }
				contentChanged();
			}
		}

		public ProxiedIMutableContent(IMutableContent implementation) : base(implementation) {
			SubscribeContentChanged(implementation);
		}

		/// <summary>
		/// The handler moves from the old implementation to the new one, which the base takes
		/// from a type provider.
		/// </summary>
		void IProxy.UpdateImplementation(object implementation) {
			lock(this) {
				Implementation.ContentChanged -= CheckIfContentChanged;
				UpdateImplementation(implementation);
				SubscribeContentChanged(Implementation);
			}
		} // UpdateImplementation()

		public event Action ContentChanged;

		public bool IsContentEmpty { get { return Implementation.IsContentEmpty; } }
	}
}
