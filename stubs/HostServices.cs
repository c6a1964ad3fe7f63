// Stand-in for the host application's services that it hands to the add-on core at start-up:
// the core initializer, the logger, the application object, the action factory and manager,
// the notification repository and the completion source of the goals that the host itself
// completes. The real application is a WPF desktop program; these do the same small work here.
using System;
using System.Collections.Generic;
using System.Reflection;
using meldanix.helpers.externalinterfaces;
using meldanix.helpers.utilityclasses;
using meldanix.models.properties;
using PelviMex;
using PelviMex.Actions;
using PelviMex.Goal;
using PelviMex.Notifications;

namespace meldanix
{
	/// <summary>
	/// Hands the core its services and a goal initializer for every goal.
	/// </summary>
	public class CoreInitializer : ICoreInitializer
	{
		public static readonly HostGoalInitializer SettingsInformation = new HostGoalInitializer();
		public static readonly HostGoalInitializer WarrantyInfo = new HostGoalInitializer();

		public IEnumerable<KeyValuePair<PropertyInfo, object>> PreGoalPropertyTypes
		{
			get
			{
				yield return Created("Configuration", typeof(PelviMex.Configuration));
				yield return Created("DataStore", typeof(PelviMex.DataStore.DataStore));
				yield return Created("Internet", typeof(PelviMex.Internet.Internet));
				yield return Created("SystemInformation", typeof(PelviMex.SystemInformation.SystemInformation));
				yield return Created("UISynchronization", typeof(UISynchronization));
				yield return Created("PageRegistry", typeof(PageRegistery));
				yield return Created("AddOnInformations", typeof(AddOnInformations));
				yield return Given("Application", new Application());
				yield return Given("ActionFactory", new ActionFactory());
				yield return Given("ActionManager", new ActionManager());
				var presentation = UIFrameworkPresentationWhereItLoads();
				if (presentation != null)
				{
					yield return Given("UIFramework", presentation);
				}
			}
		}

		public IEnumerable<KeyValuePair<Type, IGoalInitializer>> GoalInitializers
		{
			get
			{
				yield return Goal(typeof(PreEnumerationCompleted), new PreEnumerationCompletedInitializer());
				yield return Goal(typeof(SystemInformationGathered), new SystemInformationGatheredInitializer());
				yield return Goal(typeof(SystemInformationRealTimeStarted), new SystemInformationRealTimeStartedInitializer());
				yield return Goal(typeof(SettingsInformationInitialized), SettingsInformation);
				yield return Goal(typeof(WarrantyInfoReady), WarrantyInfo);
				yield return Goal(typeof(ApplicationInitialized), new ApplicationInitializedInitializer());
				yield return Goal(typeof(GUIInitialized), new GUIInitializedInitializer());
				yield return Goal(typeof(GUIFrameRenderedAMomentAgo), new GUIFrameRenderedAMomentAgoInitializer());
				yield return Goal(typeof(GUIDisplayed), new GUIDisplayedInitializer());
				yield return Goal(typeof(ApplicationExitInitiated), new ApplicationExitInitiatedInitializer());
			}
		}

		public ILog GetLogger(Type type)
		{
			return new ConsoleLog(type);
		}

		private static KeyValuePair<PropertyInfo, object> Created(string property, Type type)
		{
			return Given(property, type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null));
		}

		private static KeyValuePair<PropertyInfo, object> Given(string property, object value)
		{
			return new KeyValuePair<PropertyInfo, object>(typeof(ICore).GetProperty(property), value);
		}

		private static KeyValuePair<Type, IGoalInitializer> Goal(Type goal, IGoalInitializer initializer)
		{
			return new KeyValuePair<Type, IGoalInitializer>(goal, initializer);
		}

		/// <summary>
		/// The presentation layer is WPF; where WPF's assemblies are missing (Mono) it is left out.
		/// </summary>
		private static object UIFrameworkPresentationWhereItLoads()
		{
			try
			{
				return Activator.CreateInstance(typeof(PelviMex.View.UIFrameworkPresentation), true);
			}
			catch (Exception ex)
			{
				Console.WriteLine("host: UI framework presentation not loaded (WPF is missing): " + ex.GetBaseException().Message);
				return null;
			}
		}
	}

	/// <summary>
	/// Initializer of a goal that the host completes itself (settings read, warranty fetched).
	/// </summary>
	public class HostGoalInitializer : IGoalInitializer
	{
		private OnCompleteEventHandler completed = () => { };

		public void Subscribe(OnCompleteEventHandler onComplete)
		{
			completed += onComplete;
		}

		public bool IsAlreadyCompleted { get; private set; }

		public void Complete()
		{
			if (IsAlreadyCompleted)
			{
				return;
			}
			IsAlreadyCompleted = true;
			completed();
		}
	}

	/// <summary>
	/// Writes the core's log lines to the console; debug lines only when the setting log.debug is true.
	/// </summary>
	public class ConsoleLog : ILog
	{
		private readonly string name;

		public ConsoleLog(Type type)
		{
			name = type.Name;
		}

		public bool IsDebugEnabled
		{
			get { return AppSetting.GetSetting("log.debug").ToLowerInvariant() == "true"; }
		}

		public void Debug(string message)
		{
			if (IsDebugEnabled)
			{
				Write("DEBUG", message);
			}
		}

		public void Warn(string message)
		{
			Write("WARN", message);
		}

		public void Error(string message)
		{
			Write("ERROR", message);
		}

		private void Write(string level, string message)
		{
			Console.WriteLine("{0} {1}: {2}", level, name, message);
		}
	}

	/// <summary>
	/// The application: its data directory comes from the setting data.directory (relative to the
	/// program's folder) and is created when missing.
	/// </summary>
	public class Application : IApplication
	{
		public Application()
		{
			DataDirectory = HostFiles.DataDirectory;
		}

		public string DataDirectory { get; private set; }
	}

	/// <summary>
	/// Creates the host's actions.
	/// </summary>
	public class ActionFactory : IActionFactory
	{
		public IAction CreateRunStartMenuLink(string folder, string name)
		{
			return new StartMenuLink(folder, name);
		}
	}

	/// <summary>
	/// Runs actions that can run.
	/// </summary>
	public class ActionManager : IActionManager
	{
		public void Execute(IAction action)
		{
			if (action.CanExecute())
			{
				action.Execute();
			}
		}
	}

	/// <summary>
	/// The host's repository that notification plug-ins are created with.
	/// </summary>
	public class NotificationRepository : IThreeStringDataRepository
	{
	}
}
