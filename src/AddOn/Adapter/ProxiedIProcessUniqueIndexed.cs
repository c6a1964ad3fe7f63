/*
 * Wraps an IIndexed of IProcessUniqueIdentification; CurrentIndex is read from and written to the
 * implementation held by the base and is never stored on the proxy.
 */
namespace PelviMex.AddOn.Adapter {
	internal class ProxiedIProcessUniqueIndexed : ProxiedInterface<IIndexed<IProcessUniqueIdentification>>, IIndexed<IProcessUniqueIdentification> {

		public ProxiedIProcessUniqueIndexed(IIndexed<IProcessUniqueIdentification> implementation) : base(implementation) {}

		public IProcessUniqueIdentification CurrentIndex { get { return Implementation.CurrentIndex; } set { Implementation.CurrentIndex = value; } }
	}
}
