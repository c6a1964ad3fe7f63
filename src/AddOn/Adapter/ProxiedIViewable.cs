/*
 * Passes the OnViewed notification straight on to the wrapped implementation.
 */
namespace PelviMex.AddOn.Adapter {

	internal class ProxiedIViewable : ProxiedInterface<IViewable>, IViewable {

		public ProxiedIViewable(IViewable implementation) : base(implementation) {}

		public void OnViewed() { Implementation.OnViewed(); }
	}
}
