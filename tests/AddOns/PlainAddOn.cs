using PelviMex;
using PelviMex.AddOn;

namespace TestAddOns
{
	/// <summary>
	/// The base of the test add-ons that ask nothing of their host: each loads when created, never
	/// observes, and holds nothing to dispose. Compiled into each add-on project that uses it.
	/// </summary>
	public abstract class PlainAddOn : ISingleton, ITypeIsIdentity
	{
		public bool SetHost(IHost host)
		{
			return true;
		}

		public bool ObservationMode
		{
			get { return false; }
		}

		public void OnAfterLoaded()
		{
		}

		public virtual void Dispose()
		{
		}
	}
}
