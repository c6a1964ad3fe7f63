/*
 * Adds a Url to the process-unique identification proxy; the Url is null when the wrapped object
 * is not an IUrlProxy.
 */
namespace PelviMex.AddOn.Adapter {
	using PelviMex.Actions;

	internal class ProxiedIUrlProxy : ProxiedIProcessUniqueIdentification, IUrlProxy {

		#region Constructor

			public ProxiedIUrlProxy(IUrlProxy implementation) : base(implementation) { }

		#endregion // Constructor

		#region IUrlProxy 
			
			public string Url { get { return (Implementation as IUrlProxy)?.Url; } }

		#endregion
	}
}
