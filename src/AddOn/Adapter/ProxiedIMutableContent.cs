namespace PelviMex.AddOn.Adapter {

	using System;
	using PelviMex;

	/// <summary>
	/// Proxy for mutable content whose change event is raised again from this object.
	/// </summary>
	internal class ProxiedIMutableContent : ProxiedInterface<IMutableContent>, IMutableContent, IProxy {

		internal void SubscribeContentChanged(IMutableContent implementation) {
			implementation.ContentChanged += new Action(CheckIfContentChanged);
		} // SubscribeContentChanged()

		private void CheckIfContentChanged() {
			if (ContentChanged == null) { return; }
			lock (this) {
				if (ContentChanged == null) { return; }
				ContentChanged();
			}
		}

		public ProxiedIMutableContent(IMutableContent implementation) : base(implementation) {
			SubscribeContentChanged(implementation);
		}

		/// <summary>
		/// Takes the new object as it comes without unwrapping a type provider; the old
		/// implementation keeps its handler on this proxy.
		/// </summary>
		void IProxy.UpdateImplementation(object implementation) {
			lock(this) {
				UpdateImplementation(implementation);
				SubscribeContentChanged(implementation as IMutableContent);
			}
		} // UpdateImplementation()

		public event Action ContentChanged;

		public bool IsContentEmpty { get { return Implementation.IsContentEmpty; } }
	}
}
