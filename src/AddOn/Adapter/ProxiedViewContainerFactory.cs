/*
 * Builds a view container for a message by handing the message to the wrapped factory's
 * CreateViewContainer.
 */
namespace PelviMex.AddOn.Adapter {

	internal class ProxiedViewContainerFactory : ProxiedInterface<IViewContainerFactory>, IViewContainerFactory {

		public ProxiedViewContainerFactory(IViewContainerFactory implementation) : base(implementation) { }

		public IViewContainer CreateViewContainer(IMessageWrapper message) {
			return Implementation.CreateViewContainer(message);
		}

	}
}
