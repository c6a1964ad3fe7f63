// Stand-in for the host application's start (the real one is a WPF desktop program): it creates
// the main controller, starts the add-on core, loads the add-ons, raises the start-up milestones,
// places the views of loaded add-ons, then runs its UI queue until standard input ends.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using meldanix.controllers;
using meldanix.models.properties;
using meldanix.models.sysinfo;
using PelviMex;
using PelviMex.AddOn;
using PelviMex.Loader;

namespace meldanix
{
	public static class Program
	{
		/// <summary>
		/// Set once the start is over and the UI queue runs.
		/// </summary>
		public static readonly ManualResetEvent Started = new ManualResetEvent(false);

		/// <summary>
		/// The containers the host placed views into, by add-on id.
		/// </summary>
		public static readonly Dictionary<string, ViewContainer> Containers = new Dictionary<string, ViewContainer>();

		public static int Main(string[] args)
		{
			Run(Console.In);
			return 0;
		}

		/// <summary>
		/// Runs the host on this thread, which becomes its UI thread, until the input ends.
		/// </summary>
		public static void Run(TextReader input)
		{
			Step("creating the main controller");
			var controller = new MainController();

			Step("starting the add-on core");
			var loader = PelviMex.Core.BeginInitialization(new CoreInitializer());
			var core = PelviMex.Core.Instance;

			Step("creating the notification loader");
			var notificationsDirectory = Path.Combine(core.Application.DataDirectory, AppSetting.GetSetting("notifications.directory"));
			Directory.CreateDirectory(notificationsDirectory);
			core.NotificationLoader = new NotificationLoader(core.GetLogger(typeof(NotificationLoader)), new NotificationRepository(), notificationsDirectory);
			core.NotificationLoader.LoadNotifications();
			core.NotificationLoader.Initialize();

			Step("loading software tweaks");
			core.SoftwareTweakLoader.LoadSoftwareTweaks();

			Step("starting the cache archive agent");
			core.CacheArchiveAgent.StartMonitoring();

			Step("subscribing to tracking data");
			core.DataRedistributor.DataCollated += datas =>
			{
				foreach (var data in datas)
				{
					Console.WriteLine("host: tracking data at " + data.TimeStamp.ToString("u") + ": " + data.Data);
				}
			};

			Step("reading the state manager's agent manager: " + (core.StateManager.SupportAssistAgentManager == null ? "none" : "started"));

			core.AddOnLoader.AddOnLoaded += addOn =>
			{
				Console.WriteLine("host: add-on loaded: " + MissingInterfaceHandler2.GetProcessUniqueId(addOn));
				if (addOn.ProvideType<IView>() != null)
				{
					controller.QueueAsynchronousProcess(() => PlaceView(core, addOn));
				}
			};

			Step("loading add-on metadata");
			loader.SetAddOnProcessUniqueIdentitiesToSkipLoading(AppSetting.GetSetting("skip.addons")
				.Split(new[] {','}, StringSplitOptions.RemoveEmptyEntries)
				.Select(id => new StringToIProcessUniqueIdentification(id.Trim())));
			loader.BeginLoadingMetadataFromAssemblies();

			Step("loading add-ons");
			loader.BeginLoadingAddOns();

			Step("pre-enumeration finished");
			controller.EnumerationManager.RaisePreEnumerationFinished();
			Step("enumeration finished");
			PropertyUtility.OnEnumerated();
			controller.EnumerationManager.RaiseEnumerationFinished(EnumerationState.Success);
			Step("real time started");
			controller.EnumerationManager.RaiseRealTimeStarted();
			Step("settings information initialized");
			CoreInitializer.SettingsInformation.Complete();
			Step("warranty information ready");
			CoreInitializer.WarrantyInfo.Complete();
			Step("application initialized");
			controller.InitializationManager.RaiseApplicationInitialized();
			Step("GUI initialized");
			controller.InitializationManager.RaiseGUIInitialized();
			Step("GUI frame rendered");
			controller.InitializationManager.RaiseGUIFrameRenderedAMomentAgo();
			Step("GUI displayed");
			controller.InitializationManager.RaiseGUIDisplayed();

			new Thread(() =>
			{
				while (input.ReadLine() != null)
				{
				}
				controller.QueueAsynchronousProcess(() =>
				{
					Step("input ended: exiting");
					loader.ExitSignaled = true;
					controller.InitiateExit();
					controller.ViewController.StopQueue();
				});
			}) {IsBackground = true}.Start();

			Step("running the UI queue");
			Started.Set();
			controller.ViewController.RunQueue();
			Step("exited");
		}

		/// <summary>
		/// Places a loaded add-on that is a view into a container of its own.
		/// </summary>
		private static void PlaceView(ICore core, ITypeProvider addOn)
		{
			var id = MissingInterfaceHandler2.GetProcessUniqueId(addOn);
			var container = new ViewContainer(id);
			Containers[id] = container;
			Console.WriteLine("host: placing view " + id);
			core.AddOnLoader.AddAddOnToContainer(addOn, container);
		}

		private static void Step(string step)
		{
			Console.WriteLine("host: " + step);
		}
	}

	/// <summary>
	/// A place in the host's window that a view's header and body go into.
	/// </summary>
	public class ViewContainer : IViewContainer
	{
		public ViewContainer(string name)
		{
			Name = name;
		}

		public string Name { get; private set; }

		public override string ToString()
		{
			return Name;
		}
	}
}
