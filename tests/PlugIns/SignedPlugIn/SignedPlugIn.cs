using System;
using PelviMex;
using PelviMex.AddOn;
using PelviMex.Notifications;

namespace SignedPlugIn
{
	/// <summary>
	/// Plug-ins that load only when signed: an add-on, a notification, software tweaks. Each
	/// says when it is created, so a run's output shows which loaded.
	/// </summary>
	[Singleton]
	[Dependencies(typeof(ApplicationInitialized))]
	public class SignedAddOn : ISingleton, ITypeIsIdentity
	{
		public bool SetHost(IHost host) { return true; }
		public bool ObservationMode { get { return false; } }
		public void OnAfterLoaded() { }
		public void Dispose() { }
	}

	public class SignedNotification : INotification
	{
		public readonly IThreeStringDataRepository Repository;

		public SignedNotification(IThreeStringDataRepository repository)
		{
			Repository = repository;
			Console.WriteLine("plug-in: created SignedNotification");
		}
	}

	public class SignedTweak : ISoftwareTweak
	{
		public SignedTweak() { Console.WriteLine("plug-in: created " + GetType().Name); }
		public virtual bool CanRun { get { return true; } }
	}

	public class IdleTweak : SignedTweak
	{
		public override bool CanRun { get { return false; } }
	}
}
