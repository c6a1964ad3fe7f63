/*
 * Wraps an IProcessUniqueIdentification container; getting or setting Content acts directly on the
 * implementation held by the base, with nothing kept on the proxy.
 */
namespace PelviMex.AddOn.Adapter {

	internal class ProxiedIAddOnContainer : ProxiedInterface<IContainer<IProcessUniqueIdentification>>, IContainer<IProcessUniqueIdentification> {
		
		public ProxiedIAddOnContainer(IContainer<IProcessUniqueIdentification> implementation) : base(implementation) {}

		public IProcessUniqueIdentification Content { get { return Implementation.Content; } set { Implementation.Content = value; } }
	}
}
