/*
 * Returns the script name by calling GetScriptName on the wrapped implementation.
 */
namespace PelviMex.AddOn.Adapter {

	internal class ProxiedIScriptPage : ProxiedInterface<IScriptPage>, IScriptPage {

		public ProxiedIScriptPage(IScriptPage implementation) : base(implementation) { }

		public string GetScriptName() {
			return Implementation.GetScriptName();
		}
	}
}
