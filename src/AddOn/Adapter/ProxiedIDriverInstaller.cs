/*
 * Forwards each driver installer member to the implementation held by the base. InstallDrivers and
 * ScanDrivers pass their arguments on unchanged, and the progress, reboot and result-message
 * properties are read again from the implementation on each access.
 */
namespace PelviMex.AddOn.Adapter {
	internal class ProxiedIDriverInstaller : ProxiedInterface<IDriverInstaller>, IDriverInstaller {
			   
		public ProxiedIDriverInstaller(IDriverInstaller implementation) : base(implementation) { }

		public bool InstallationInProgress { get { return Implementation.InstallationInProgress; } }

		public bool RebootRequired { get { return Implementation.RebootRequired; } }

		public string ResultMessage { get { return Implementation.ResultMessage; } }

		public void InstallDrivers(IDriverInstallConfig config) {
			Implementation.InstallDrivers(config);
		}

		public void ScanDrivers(bool refreshCatalog, bool toastDriven) {
			Implementation.ScanDrivers(refreshCatalog, toastDriven);
		}
	}
}
