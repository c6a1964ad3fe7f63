/*
 * Wraps a string-indexed object; CurrentIndex is read from and written to the implementation held
 * by the base.
 */
namespace PelviMex.AddOn.Adapter {

	internal class ProxiedStringIndexed : ProxiedInterface<IIndexed<string>>, IIndexed<string> {

		public ProxiedStringIndexed(IIndexed<string> implementation) : base(implementation) {}

		public string CurrentIndex { get { return Implementation.CurrentIndex; } set { Implementation.CurrentIndex = value; } }
	}
}
