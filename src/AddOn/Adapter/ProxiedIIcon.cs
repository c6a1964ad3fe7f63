/*
 * Returns the wrapped implementation's IconPath on each read, keeping nothing on the proxy.
 */
namespace PelviMex.AddOn.Adapter {

	internal class ProxiedIIcon : ProxiedInterface<IIcon>, IIcon {

		public ProxiedIIcon(IIcon implementation) : base(implementation) { }

		#region IIcon

			public string IconPath { get { return Implementation.IconPath; } }

		#endregion // IIcon

	}
}
