/*
 * Presents an IActionAddOn that hands GetActionToPerform straight on to the implementation held by
 * the ProxiedInterface base.
 */
namespace PelviMex.AddOn.Adapter {

	using PelviMex.Actions;

	internal class ProxiedIActionAddOn : ProxiedInterface<IActionAddOn>, IActionAddOn {

		public ProxiedIActionAddOn(IActionAddOn implementation) : base(implementation) { }

		public IAction GetActionToPerform() { return Implementation.GetActionToPerform(); }
	}
}
