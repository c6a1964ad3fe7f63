using PelviMex;
using PelviMex.AddOn;

namespace LoaderSwap
{
	/// <summary>
	/// Built twice (LoaderSwap1.dll, LoaderSwap2.dll with V2) for loading later from TestAddOns/:
	/// Swapped's version rises, Kept's falls, Fixed's rises but it is not proxied; Refused's and
	/// Watching's rise, but their V2 refuses its host or observes.
	/// </summary>
	public abstract class Base : TestAddOns.PlainAddOn, ILabeled, IMutableContent
	{
		public bool Disposed;
		public event System.Action ContentChanged;

		public bool IsContentEmpty
		{
			get { return Label == "LoaderSwap1"; }
		}

		public string Label
		{
			get { return GetType().Assembly.GetName().Name; }
		}

		public override void Dispose()
		{
			Disposed = true;
		}
	}

#if V2
	[Singleton, SingletonVersion("2")] public class Swapped : Base {}
	[Singleton, SingletonVersion("1")] public class Kept : Base {}
	[Singleton, SingletonVersion("2"), ProxyRequirements(false)] public class Fixed : Base {}
	[Singleton, SingletonVersion("2")] public class Refused : Base, ISingleton { public new bool SetHost(IHost host) { return false; } }
	[Singleton, SingletonVersion("2")] public class Watching : Base, ISingleton { public new bool ObservationMode { get { return true; } } }
#else
	[Singleton, SingletonVersion("1")] public class Swapped : Base {}
	[Singleton, SingletonVersion("2")] public class Kept : Base {}
	[Singleton, SingletonVersion("1"), ProxyRequirements(false)] public class Fixed : Base {}
	[Singleton, SingletonVersion("1")] public class Refused : Base {}
	[Singleton, SingletonVersion("1")] public class Watching : Base {}
#endif
}
