/*
 * Stands in for a parent of ITypeProvider children. Adding, removing and listing children go to
 * the current parent, and its ChildrenChanged event is re-raised from the proxy. A swap through
 * IProxy carries the existing children over to the new parent.
 */
namespace PelviMex.AddOn.Adapter {


	internal class ProxiedITypeProviderParent : ProxiedInterface<IParent<ITypeProvider>>, IProxy, IParent<ITypeProvider> {
	
		#region Constructor

			public ProxiedITypeProviderParent(IParent<ITypeProvider> imp) : base(imp) {
				SubscribeToChildrenChanged(imp);
			}

		#endregion // Constructor

		#region IParent

			public void AddChild(ITypeProvider child) {
				Implementation.AddChild(child);
			}

			public System.Collections.Generic.IEnumerable<ITypeProvider> Children { get { return Implementation.Children; } }

			public void RemoveChild(ITypeProvider child) {
				Implementation.RemoveChild(child);
			}

			public event ExecuteOperationDelegate ChildrenChanged;

		#endregion // IParent

		#region Implementation

			void IProxy.UpdateImplementation(object implementation) {
				lock (this) {

					var provider = (implementation as ITypeProvider);
					if (provider == null) { return; }
					var parent = provider.ProvideType<IParent<ITypeProvider>>();
					if (parent == null) { return; }
					// Children is read before the base switches, so it lists the old parent's
					// children, which are copied into the new one. A non-provider, or a provider
					// with no parent, leaves everything as it was.
					foreach (var child in Children) {
						parent.AddChild(child);
					}
					// The handler leaves the old parent before the switch and joins the new one
					// after it.
					Implementation.ChildrenChanged -= CheckIfChildrenChanged;
					UpdateImplementation(implementation);
					SubscribeToChildrenChanged(parent);
				}
			}

			private void SubscribeToChildrenChanged(IParent<ITypeProvider> implementation) {
				implementation.ChildrenChanged += CheckIfChildrenChanged;
			}

			private void CheckIfChildrenChanged() {
				if (ChildrenChanged == null) { return; }
				lock (this) {
					var childrenChanged = ChildrenChanged;
					if (childrenChanged == null) { return; }
					childrenChanged();
				}
			}

		#endregion // Implementation

	}
}
