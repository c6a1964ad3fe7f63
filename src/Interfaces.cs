using System;
using System.Collections.Generic;
using System.Reflection;

using PelviMex.Actions;
using PelviMex.AddOn;
using PelviMex.Data;
using PelviMex.DataStore;
using PelviMex.Internet;
using PelviMex.Loader;
using PelviMex.Notifications;
using PelviMex.SystemInformation;
using PelviMex.Utility;
using PelviMex.VersionInformation;
using PelviMex.View;

namespace PelviMex
{
	/// <summary>
	/// The core's services, as add-ons and the host reach them (Core.Instance).
	/// </summary>
	public interface ICore
	{
		int VersionMajor { get; }
		int VersionMinor { get; }
		bool IsCompatiableWithVersion(int major, int minor);

		IProviders Providers { get; }
		IAddOnLoader AddOnLoader { get; }
		IAssemblyAndAddonLoader AssemblyAndAddonLoader { get; }
		IGoals Goals { get; }
		ICategories<ILogicalCategory> LogicalCategories { get; }
		ICategories<IViewCategory> ViewCategories { get; }
		IDataRedistributor DataRedistributor { get; }
		INavigationLinksRegistry NavigationLinksRegistry { get; }

		IConfiguration Configuration { get; }
		IDataStore DataStore { get; }
		IInternet Internet { get; }
		ILocalization Localization { get; }
		ISystemInformation SystemInformation { get; }
		IActionFactory ActionFactory { get; }
		IActionRegistry ActionRegistry { get; }
		ICollectionNotifier TestFailureNotifier { get; }
		/// <summary>
		/// Set-once: later assignments are ignored.
		/// </summary>
		IScriptLogAppender ScriptLogAppender { get; set; }
		IStateManager StateManager { get; }
		IUISynchronization UISynchronization { get; }
		IPageRegistry PageRegistry { get; }
		IUIElementRegistry UIElementRegistry { get; }
		IActionManager ActionManager { get; }
		IAddOnInformations AddOnInformations { get; }
		IUIFramework UIFramework { get; }
		ILog GetLogger(Type type);
		IVersionInformation VersionInformation { get; }
		IApplication Application { get; }
		ISoftwareTweakLoader SoftwareTweakLoader { get; }
		IUtilityProvider UtilityProvider { get; }
		ICacheArchiveAgent CacheArchiveAgent { get; }
		Dictionary<string, bool> KillSwitches { get; }
		/// <summary>
		/// Set-once: the first non-null loader stays.
		/// </summary>
		INotificationLoader NotificationLoader { get; set; }
	}

	/// <summary>
	/// Given by the host to Core.BeginInitialization: the values of Core's properties and an
	/// initializer for every goal.
	/// </summary>
	public interface ICoreInitializer
	{
		/// <summary>
		/// Key: the Core property (matched by name). Value: the value to assign, or a
		/// ConstructorInfo whose parameterless constructor is invoked to make it.
		/// </summary>
		IEnumerable<KeyValuePair<PropertyInfo, object>> PreGoalPropertyTypes { get; }
		/// <summary>
		/// Key: a goal type with a public static InitializeInstance(IGoalInitializer).
		/// </summary>
		IEnumerable<KeyValuePair<Type, IGoalInitializer>> GoalInitializers { get; }
		ILog GetLogger(Type type);
	}

	public interface ILog
	{
		bool IsDebugEnabled { get; }
		void Debug(string message);
		void Warn(string message);
		void Error(string message);
	}

	public interface IApplication
	{
		string DataDirectory { get; }
	}

	public interface ILocalization
	{
	}

	public interface IScriptLogAppender
	{
	}

	public interface IApplicationManager
	{
	}

	public interface IStateManager
	{
		IApplicationManager SupportAssistAgentManager { get; }
		IStateMachine<bool> ScriptRunningStateMachine { get; }
	}

	public interface IStateMachine<T>
	{
		T State { get; }
		event ExecuteOperationDelegate OnStateChanged;
	}

	public interface ISoftwareTweak
	{
		bool CanRun { get; }
	}

	public interface IUISynchronization
	{
		bool IsCurrentThreadNotTheUIThread { get; }
		/// <summary>
		/// Runs the task later on the UI thread.
		/// </summary>
		void QueueTask(UITaskDelegate uitaskdelegate);
		/// <summary>
		/// Runs the task on the UI thread and returns once it has run.
		/// </summary>
		void Invoke(UITaskDelegate uitaskdelegate);
	}

	public interface IDataRedistributor
	{
		void SubmitData(object data);
		event DataCollatedEventHandler DataCollated;
	}

	public interface IDescriptionType
	{
		bool IsLocalized { get; }
	}

	public interface IAddOnInformations
	{
		I FindById<I>(IProcessUniqueIdentification puid) where I : IAddOnInformation;
		event AddOnInformationIsIgnoredChanged IsAnyDismissedChanged;
		void RegisterCountryChangedObserver(Action action);
		bool IsAnyDismissed { get; }
		string LocalizedCountryString { get; }
		void ResetIsDismissedOnAll();
	}

	public interface INavigationLinksRegistry
	{
		IViewNavigationLinks FindByTypeAndAddonId(IProcessUniqueIdentification addOnId, IViewNavigationLinksLocationType viewNavigationLinksLocationType);
		void Add(IViewNavigationLinks viewNavigationLinks);
		void ExecuteOrSubscribeToAddition(IProcessUniqueIdentification addOnId, IViewNavigationLinksLocationType viewNavigationLinksLocationType, ViewNavigationLinksDelegate onAdded);
	}

	#region Identification and type providers

	public interface IProcessUniqueIdentification
	{
		string Id { get; }
	}

	public interface IContextUniqueIdentification : IProcessUniqueIdentification
	{
		string Name { get; }
	}

	/// <summary>
	/// Marker: the object's type is its identity.
	/// </summary>
	public interface ITypeIsIdentity
	{
	}

	public interface ITypeProvider
	{
		/// <summary>
		/// The part of the object that has type T, or null.
		/// </summary>
		T ProvideType<T>() where T : class;
	}

	public interface IProviders
	{
		ITypeProvider FindById(IProcessUniqueIdentification id);
		void Add(ITypeProvider provider);
	}

	public interface IInstanceWrapper<TInstance, TWrapper>
	{
		TWrapper WrapInstance(TInstance instanceToWrap);
	}

	#endregion

	#region Goals and categories

	public interface IGoal
	{
		bool IsComplete { get; }
		bool IsAbandoned { get; }
		bool KeepAlive { get; }
		/// <summary>
		/// Returns whether the goal is already complete; if not, completed is subscribed.
		/// </summary>
		bool IfNotCompleteSubscribe(GoalEventHandler completed);
		bool IfNotCompleteSubscribe(GoalEventHandler completed, GoalEventHandler ignored);
		/// <summary>
		/// Returns whether the handlers were subscribed (false if complete or abandoned).
		/// </summary>
		bool IfNotCompleteAndNotAbandonedSubscribe(GoalEventHandler completed, GoalEventHandler abandoned);
		event GoalEventHandler Completed;
		event GoalEventHandler Abandoned;
	}

	public interface IGoalInitializer
	{
		bool IsAlreadyCompleted { get; }
		void Subscribe(OnCompleteEventHandler onComplete);
	}

	public interface IGoals
	{
		IGoal FindById(IProcessUniqueIdentification id);
		void Add(IGoal goal);
	}

	public interface ICategory
	{
	}

	public interface ICategoryGoal
	{
		ICategory Category { get; }
	}

	public interface ILogicalCategory
	{
	}

	public interface IViewCategory
	{
	}

	public interface ICategories<T>
	{
		void Add(T category, CategoryGoalOnComplete loadingCategoryGoalOnComplete, CategoryGoalOnComplete loadedCategoryGoalOnComplete);
		T FindById(IProcessUniqueIdentification id);
		T BeginLoading(IProcessUniqueIdentification categoryId);
		void BeginLoading(T category);
		void FinishLoading(IProcessUniqueIdentification categoryId);
		Dictionary<string, T> Get();
	}

	#endregion

	#region Images

	public interface IImageManager<TImage>
	{
	}

	public interface IImageManagerFactory<TImage>
	{
		IImageManager<TImage> CreateInstance(string imagePath);
	}

	#endregion
}
