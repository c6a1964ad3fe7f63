/*
 * Wraps a settings view, returning the implementation's settings pane, label and priority on each
 * read; nothing is stored on the proxy, so the values follow the implementation.
 */
namespace PelviMex.AddOn.Adapter {

	using PelviMex.View;

	internal class ProxiedIViewSettingPane : ProxiedInterface<IViewSettingPane>, IViewSettingPane {

		public ProxiedIViewSettingPane(IViewSettingPane implementation) : base(implementation) { }

		#region IViewSettingPane

			public IApplicationSettingPane SettingsPane { get { return Implementation.SettingsPane; } }

		#endregion // IViewSettingPane

		#region ILabeled

			public string Label { get { return Implementation.Label; } }

		#endregion // ILabeled

		#region IPriority

			public double Priority { get { return Implementation.Priority; } }

		#endregion // IPriority
	}
}
