using PelviMex;
using PelviMex.AddOn;

namespace StartAddOn
{
	/// <summary>
	/// An add-on that waits for the application to be initialized and records what it was handed.
	/// </summary>
	[Singleton]
	[Dependencies(typeof(ApplicationInitialized))]
	public class StartAddOn : ISingleton, ITypeIsIdentity
	{
		public readonly bool CreatedAfterApplicationInitialized = ApplicationInitialized.Instance.IsComplete;
		public IHost Host;
		public bool AfterLoaded;

		public bool SetHost(IHost host)
		{
			Host = host;
			return true;
		}

		public bool ObservationMode
		{
			get { return false; }
		}

		public void OnAfterLoaded()
		{
			AfterLoaded = true;
		}

		public void Dispose()
		{
		}
	}
}
