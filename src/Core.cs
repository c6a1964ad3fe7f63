/*
 * Builds and holds the single application-wide core object, which exposes services, registries and
 * settings through ICore. BeginInitialization may run once. It creates the instance and publishes
 * it through Instance, which raises CoreChanged. It then fills public properties by reflection
 * from the initializer's pre-goal map and creates each goal through its static InitializeInstance
 * method. Last, it attaches the data redistributor, the failure notifier and the state manager.
 * Several services are created on first read, and two setters ignore new values once one is held.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

using PelviMex.Actions;
using PelviMex.DataStore;
using PelviMex.Exceptions;
using PelviMex.Internet;
using PelviMex.IO;
using PelviMex.Loader;
using PelviMex.Notifications;
using PelviMex.SystemInformation;
using PelviMex.SystemProcess;
using PelviMex.View;
using PelviMex.Utility;
using PelviMex.VersionInformation;
using PelviMex.Data;

namespace PelviMex
{
	public class Core : ICore
	{
        #region Data

        [Obsolete]
		private readonly IProviders providers = new Providers();
		
		private readonly IGoals goals = new Goals();
		
		private readonly ICategories<ILogicalCategory> logicalCategories = new Categories<ILogicalCategory>();
		private readonly ICategories<IViewCategory> viewCategories = new Categories<IViewCategory>();

	    /// <summary>
	    /// Backing field for Instance; because its setter ignores null, a published core is never
	    /// cleared.
	    /// </summary>
	    private static ICore instance;
	    private readonly ICoreInitializer initializer;

		private IDataRedistributor dataRedistributor;

		private XmlCollectionNotifier testFailureNotifier;
		private IScriptLogAppender _scriptLogAppender;
		private ISoftwareTweakLoader _softwareTweakLoader;
		private IUtilityProvider _utilityProvider;
		private ICacheArchiveAgent _cacheArchiveAgent;
		private Dictionary<string, bool> _killSwitches;
        
        private INotificationLoader _notificationLoader;

		#endregion

		private readonly INavigationLinksRegistry _navigationLinksRegistry = new NavigationLinksRegistry();

		#region Constructor/Destructor

		private Core(ICoreInitializer initializer)
		{
			this.initializer = initializer;
		}

		#endregion

		#region Core Initialization
		public static IAssemblyAndAddonLoaderPrivate BeginInitialization(ICoreInitializer initializer)
		{
			// Once an instance exists a second call throws, and null cannot be assigned to reset
			// it.
			if (Instance != null)
			{
				throw new InvalidOperationException("BeginInitialization can not be called more then once.");
			}

			CreateInstance(initializer);

			return GeneralLoader.Instance;
		}

		private static void CreateInstance(ICoreInitializer initializer)
		{
			var core = new Core(initializer);
			// Published before the properties below are filled, so initialization code that reads
			// Core.Instance finds this object, partly filled.
			Instance = core;

			var type = core.GetType();
			
			// Each entry pairs a property, of which only the name is used to find a public
			// instance property on Core, with either a value or a ConstructorInfo;
			// PropertyInfo.SetValue also reaches the private setters such as Configuration's, so
			// every name must match a public property of Core.
			foreach (var propertyInfoAndToDo in initializer.PreGoalPropertyTypes)
			{
				var piName = propertyInfoAndToDo.Key.Name;
				var property = type.GetProperty(piName, BindingFlags.Public | BindingFlags.FlattenHierarchy | BindingFlags.Instance);
				var val = propertyInfoAndToDo.Value;

				// A ConstructorInfo value means a fresh object is built with its parameterless
				// constructor, instead of assigning the ConstructorInfo itself.
				if (propertyInfoAndToDo.Value is ConstructorInfo)
				{
					val = (propertyInfoAndToDo.Value as ConstructorInfo).Invoke(null);
				}

				property.SetValue(core, val, null);
			}

			foreach (var goalTypeAndGoalInitializer in initializer.GoalInitializers)
			{
				// Each goal type must declare a public static InitializeInstance that takes the
				// paired initializer object.
				var method = goalTypeAndGoalInitializer.Key.GetMethod("InitializeInstance", 
					BindingFlags.Public | BindingFlags.FlattenHierarchy | BindingFlags.Static);

			    // A result that is not an IGoal becomes null through the as cast and is still
			    // added.
			    var goal = method.Invoke(null, new object[] {goalTypeAndGoalInitializer.Value}) as IGoal;

				Instance.Goals.Add(goal);
			}

			// Created after the pre-goal properties, because its field initializers read
			// Core.Instance.Configuration and GetLogger.
			core.dataRedistributor = new DataRedistributor();
			core.TestFailureNotifier = new XmlCollectionNotifier();
            core.StateManager = new meldanix.Core.State.StateManager();
		}
		#endregion
        
		#region ICore (Properties 'n stuff)
		
		/// <summary>
		/// Starts with an empty handler, so raising it needs no null check.
		/// </summary>
		public static event Action CoreChanged = () => {};

		public static ICore Instance
		{
			get { return instance; }
			// A null assignment is ignored and raises nothing; any non-null one, even the same
			// object, replaces the instance and raises CoreChanged.
			set
			{
				if (value == null)
				{
					return;
				}

				instance = value;

				CoreChanged();
			}
		}


        #endregion

	    public int VersionMajor
	    {
	        get { return 1; }
	    }

	    public int VersionMinor
	    {
	        get { return 20; }
	    }


        public bool IsCompatiableWithVersion(int major, int minor)
        {
            // Old torritix callers asking about 1.0 to 1.3 are always refused.
            if (Configuration.Customer == "torritix" && major == 1 && minor < 4)
            {
                //Torritix customizations were started before the framework version was tracked.
                //They query this to bail early if there is a big breaking change.  This
                //should exit this function though if it's false (negative circumstances
                //should bail fast) instead of continuing to evaluate more checks if it's true.
                return false;
            }
	        // The major version must match exactly and the requested minor must not exceed this
	        // core's. With core 1.20, (1, 15) is true, while (1, 21) and (2, 0) are false.
	        if(major != VersionMajor)
	        {
	            return false;
	        }
            return VersionMinor >= minor;
	    }
	    
	    #region ICore (Properties)
        
		
		[Obsolete]
		IProviders ICore.Providers
		{
			get { return providers; }
		}
		
		IAddOnLoader ICore.AddOnLoader
		{
			get { return AddOnLoader.Instance; }
		}

		IAssemblyAndAddonLoader ICore.AssemblyAndAddonLoader
		{
			get { return GeneralLoader.Instance; }
		}

		
        IGoals ICore.Goals
		{
			get { return goals; }
		}

		ICategories<ILogicalCategory> ICore.LogicalCategories
		{
			get { return logicalCategories; }
		}

		ICategories<IViewCategory> ICore.ViewCategories
		{
			get { return viewCategories; }
		}

		IDataRedistributor ICore.DataRedistributor
		{
			get { return dataRedistributor; }
		}

		INavigationLinksRegistry ICore.NavigationLinksRegistry
		{
			get { return _navigationLinksRegistry; }
		}

		#endregion

		#region ICore (Properties)
		public IConfiguration Configuration { get; private set; }
		public IDataStore DataStore { get; private set; }
		public IInternet Internet { get; private set; }
		public ILocalization Localization { get; private set; }
		public ISystemInformation SystemInformation { get; private set; }
		public IActionFactory ActionFactory { get; private set; }
		public IActionRegistry ActionRegistry { get; private set; }
		public ICollectionNotifier TestFailureNotifier
		{
			get { return testFailureNotifier; }
			// A value that is not an XmlCollectionNotifier is stored as null by the as cast.
			private set { testFailureNotifier = value as XmlCollectionNotifier; }
		}
		public IScriptLogAppender ScriptLogAppender
		{
			get { return _scriptLogAppender; }
			set
			{
				// Once an appender is held, later assignments are ignored.
				if (_scriptLogAppender != null)
				{
					return;
				}

				_scriptLogAppender = value;
			}
		}

        public IStateManager StateManager { get; private set; }

		public IUISynchronization UISynchronization { get; private set; }
		public IPageRegistry PageRegistry { get; private set; }
		public IUIElementRegistry UIElementRegistry { get; private set; }
		public IActionManager ActionManager { get; private set; }
		public IAddOnInformations AddOnInformations { get; private set; }
		public IUIFramework UIFramework { get; private set; }
		
		/// <summary>
		/// Delegates to the initializer, so logging works as soon as the instance exists.
		/// </summary>
		public ILog GetLogger(Type type)
		{
			return initializer.GetLogger(type);
		}

		public IVersionInformation VersionInformation { get; private set; }

		public IApplication Application { get; private set; }

		public ISoftwareTweakLoader SoftwareTweakLoader
		{
			// Created on first read and reused afterwards; the same pattern applies to the next
			// three members.
			get { return _softwareTweakLoader ?? (_softwareTweakLoader = new SoftwareTweakLoader()); }
		}

		public IUtilityProvider UtilityProvider
		{
			get { return _utilityProvider ?? (_utilityProvider = new UtilityProvider()); }
		}

		public ICacheArchiveAgent CacheArchiveAgent
		{
			// Built with this core; its constructor reads archive settings and the cache path.
			get { return _cacheArchiveAgent ?? (_cacheArchiveAgent = new meldanix.Core.Utility.CacheArchiveAgent(this)); }
		}

		public Dictionary<string, bool> KillSwitches
		{
			// The same dictionary is returned every time, so entries added through one caller are
			// seen by all.
			get { return _killSwitches ?? (_killSwitches = new Dictionary<string, bool>()); }
		}

		public INotificationLoader NotificationLoader
		{
			get { return _notificationLoader; }
			// The first non-null loader is kept and later ones are ignored.
			set { if (_notificationLoader == null) _notificationLoader = value; }
		}
		#endregion
	}
}
