/*
 * Answers whether driver scanning is enabled and whether updates are available by calling the same
 * methods on the wrapped implementation.
 */
namespace PelviMex.AddOn.Adapter {

	internal class ProxiedIDriverScanAddOn : ProxiedInterface<IDriverScanAddOn>, IDriverScanAddOn {

		public ProxiedIDriverScanAddOn(IDriverScanAddOn implementation) : base(implementation) { }

		public bool DriverScanEnabled() {
			return Implementation.DriverScanEnabled();
		}

		public bool UpdatesAvailable() {
			return Implementation.UpdatesAvailable();
		}
	}
}
