/*
 * Wraps an IAction container; reading or setting Content goes straight through to the
 * implementation held by the base.
 */
namespace PelviMex.AddOn.Adapter {

	using PelviMex.Actions;

	internal class ProxiedIActionContainer : ProxiedInterface<IContainer<IAction>>, IContainer<IAction> {

		public ProxiedIActionContainer(IContainer<IAction> implementation) : base(implementation) {}

		public IAction Content { get { return Implementation.Content; } set { Implementation.Content = value; } }
	}
}
