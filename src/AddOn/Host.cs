using PelviMex.Loader;

namespace PelviMex.AddOn
{
	/// <summary>
	/// Domyslny host.
	/// </summary>
	sealed class Host : IHost
	{
		/// <summary>
		/// Jedyna instancja hosta.
		/// </summary>
		private static Host instance;

		/// <summary>
		/// Rdzen.
		/// </summary>
		private ICore core = Core.Instance;

		/// <summary>
		/// Konstruktor hosta.
		/// </summary>
		private Host()
		{
		}

		/// <summary>
		/// Konstruktor statyczny.
		/// </summary>
		static Host()
		{
			// The single instance is built eagerly; the core reference comes from Core.Instance at
			// that moment.
			instance = new Host();
		}

		/// <summary>
		/// Instancja hosta.
		/// </summary>
		internal static IHost Instance
		{
			get { return instance; }
		}

		ICore IHost.Core
		{
			get { return this.core; }	
		}

		/// <summary>
		/// The cast expects the core's loader to be an AddOnLoader; any other loader yields null
		/// and the call throws.
		/// </summary>
		void IHost.LeaveObservationMode(ISingleton addOn)
		{
			(core.Loader as AddOnLoader).LeaveObservationMode(addOn);
		}
	}
}
