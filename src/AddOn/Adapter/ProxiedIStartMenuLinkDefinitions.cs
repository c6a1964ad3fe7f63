/*
 * Returns the start menu link definitions produced by the wrapped implementation, calling it on
 * every request, so nothing is cached on the proxy.
 */
namespace PelviMex.AddOn.Adapter {

	using System.Collections.Generic;

	internal class ProxiedIStartMenuLinkDefinitions : ProxiedInterface<IStartMenuLinkDefinitions>, IStartMenuLinkDefinitions {

		public ProxiedIStartMenuLinkDefinitions(IStartMenuLinkDefinitions imp) : base(imp) {}

		#region IStartMenuLinkDefinitions

			public IEnumerable<IStartMenuLinkDefinition> StartMenuLinkDefinitions() {
				return Implementation.StartMenuLinkDefinitions();
			}

		#endregion
	}
}
