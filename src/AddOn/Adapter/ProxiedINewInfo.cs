/*
 * Reports CanBeNew by reading it from the wrapped implementation each time.
 */
namespace PelviMex.AddOn.Adapter {
	internal class ProxiedINewInfo : ProxiedInterface<INewInfo>, INewInfo {

		public ProxiedINewInfo(INewInfo implementation) : base(implementation) { }

		public bool CanBeNew { get { return Implementation.CanBeNew; } }
	}
}
