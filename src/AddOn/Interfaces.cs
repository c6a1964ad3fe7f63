using System;
using System.Collections.Generic;
using System.Xml.Linq;
using PelviMex.Actions;
using PelviMex.SystemInformation;
using PelviMex.View;

namespace PelviMex.AddOn
{
    /// <summary>
    /// What the core hands each add-on through ISingleton.SetHost: the core itself, and the way out
    /// of observation mode.
    /// </summary>
    public interface IHost
    {
        ICore Core { get; }

        /// <summary>
        /// Ends observation mode for the add-on this host was handed to.
        /// </summary>
        void LeaveObservationMode();
    }

    /// <summary>
    /// Implemented by every add-on type attributed with [Singleton]. The loader creates one
    /// instance, hands it its host, and calls OnAfterLoaded once it is loaded.
    /// </summary>
    public interface ISingleton
    {
        /// <summary>
        /// Hands the add-on its host; false tells the loader the add-on refused it.
        /// </summary>
        bool SetHost(IHost host);

        bool ObservationMode { get; }

        void OnAfterLoaded();

        void Dispose();
    }

    /// <summary>
    /// An add-on that supplies an action to perform.
    /// </summary>
    public interface IActionAddOn
    {
        IAction GetActionToPerform();
    }

    /// <summary>
    /// Holds one piece of content that can be read and replaced.
    /// </summary>
    public interface IContainer<T>
    {
        T Content { get; set; }
    }

    /// <summary>
    /// Has a current index that can be read and moved.
    /// </summary>
    public interface IIndexed<T>
    {
        T CurrentIndex { get; set; }
    }

    /// <summary>
    /// Parent of child items; ChildrenChanged is raised when the children change.
    /// </summary>
    public interface IParent<T>
    {
        void AddChild(T child);

        IEnumerable<T> Children { get; }

        void RemoveChild(T child);

        event ExecuteOperationDelegate ChildrenChanged;
    }

    public interface ILabeled
    {
        string Label { get; }
    }

    public interface INotificationLabeled
    {
        string NotificationLabel { get; }
    }

    public interface ISummaryLabeled
    {
        string SummaryLabel { get; }
    }

    public interface ISummaryProvider
    {
        string MiniSummary { get; }
    }

    public interface IPriority
    {
        double Priority { get; }
    }

    public interface IIcon
    {
        string IconPath { get; }
    }

    public interface ITimeout
    {
        int Timeout { get; }
    }

    public interface IExpirable
    {
        DateTime ExpirationDate { get; }
    }

    public interface INewInfo
    {
        bool CanBeNew { get; }
    }

    /// <summary>
    /// Points at another add-on or item by its identification.
    /// </summary>
    public interface ITarget
    {
        IProcessUniqueIdentification Target { get; }
    }

    public interface ITypedMessage
    {
        Type MessageType { get; }
    }

    public interface IScriptPage
    {
        string GetScriptName();
    }

    /// <summary>
    /// Writes a summary of the given add-ons.
    /// </summary>
    public interface ISummaryFile
    {
        void Write(Dictionary<ITypeProvider, string> addOns);
    }

    public interface IXmlProvider
    {
        XElement ToXml(string elementName);
    }

    public interface IDismissable
    {
        /// <summary>
        /// True dismisses, false takes a dismissal back.
        /// </summary>
        void Dismiss(bool shouldDismiss);

        [Obsolete("Use the Dismiss(bool) method with true to dismiss or false to un-dismiss")]
        void Dismiss();
    }

    /// <summary>
    /// An add-on the user can ignore.
    /// </summary>
    public interface IIgnoreable
    {
        bool IsIgnored { get; set; }

        event IsIgnoredChangedEventHandler IsIgnoredChanged;
    }

    public interface IDeletable
    {
        IAction DeleteAction { get; }
    }

    /// <summary>
    /// Content that can change; ContentChanged is raised when it does.
    /// </summary>
    public interface IMutableContent
    {
        event Action ContentChanged;

        bool IsContentEmpty { get; }
    }

    /// <summary>
    /// Lets the holder of an add-on proxy learn when the implementation behind the proxy is
    /// replaced.
    /// </summary>
    public interface IProxyAddOnReplacementNotifier
    {
        void SubscribeToReplacementNotification(ExecuteOperationDelegate subscriber);

        void UnsubscribeToReplacementNotification(ExecuteOperationDelegate subscriber);
    }

    /// <summary>
    /// A container an IView places its header or body into. What it is depends on the UI framework.
    /// </summary>
    public interface IViewContainer
    {
    }

    /// <summary>
    /// An add-on with a header and a body that the application places into view containers.
    /// </summary>
    public interface IView
    {
        /// <summary>
        /// True keeps the view out of the layout.
        /// </summary>
        bool OmitFromLayout { get; }

        void AddHeaderToContainer(IViewContainer viewContainer);

        void AddBodyToContainer(IViewContainer viewContainer);

        void OnViewableChanged(IViewContainer viewContainer, bool isViewable);
    }

    public interface IViewable
    {
        void OnViewed();
    }

    public interface IViewContainerFactory
    {
        IViewContainer CreateViewContainer(IMessageWrapper message);
    }

    /// <summary>
    /// An add-on that supplies a UI element; its type depends on the UI framework.
    /// </summary>
    public interface IViewElement
    {
        object UIElement { get; }
    }

    /// <summary>
    /// A page the page registry can show; UIElement is what is shown.
    /// </summary>
    public interface IViewPage
    {
        object UIElement { get; }
    }

    public interface IViewSettingPane
    {
        IApplicationSettingPane SettingsPane { get; }

        string Label { get; }

        double Priority { get; }
    }

    /// <summary>
    /// A navigation link an add-on offers: its text and image, the action it runs, and how it is
    /// drawn.
    /// </summary>
    public interface IViewNavigationLink
    {
        string Id { get; }

        string Name { get; }

        string Label { get; }

        string ImagePath { get; }

        IAction Action { get; }

        ICollection<IViewNavigationLinkStyleType> SuggestedStyles { get; }

        bool IsEnabled { get; }

        string ToolTip { get; }

        HorizontalPlacement HorizontalPlacement { get; set; }

        IMargin Margin { get; set; }
    }

    /// <summary>
    /// The navigation links of one add-on for one location, as kept by the navigation links
    /// registry.
    /// </summary>
    public interface IViewNavigationLinks
    {
        ITypeProvider AddOn { get; }

        IViewNavigationLinksLocationType LocationType { get; }
    }

    /// <summary>
    /// A view that reports a status for the user to act on. It can be ignored, deleted, and asked
    /// to evaluate its status again.
    /// </summary>
    public interface IActionItem : IView, IIgnoreable
    {
        ActionItemStatus Status { get; }

        string Reason { get; }

        event ActionItemStatusChangedEventHandler StatusChanged;

        void ReEvaluateStatus();

        bool IsDeleted { get; set; }

        event ExecuteOperationDelegate IsDeletedChanged;

        bool IsDeletable { get; set; }
    }

    /// <summary>
    /// An action item about one device.
    /// </summary>
    public interface IDeviceActionItem
    {
        IDevice Device { get; }
    }

    /// <summary>
    /// An action item about one type of device.
    /// </summary>
    public interface IDeviceTypeActionItem
    {
        string DeviceType { get; }
    }

    /// <summary>
    /// Creates action items for the devices of one device type.
    /// </summary>
    public interface IActionItemFactory
    {
        string DeviceType { get; }

        IEnumerable<ITypeProvider> GetActionItemsForAllDevices();

        ITypeProvider GetActionItemForSpecificDevice(IDevice device);
    }

    public interface IActionItemSummary
    {
    }

    public interface IMessageWrapper
    {
    }

    /// <summary>
    /// Keeps the application's messages and tells when messages are added, shown or removed.
    /// </summary>
    public interface IMessageManager
    {
        event Action<IEnumerable<IMessageWrapper>> MessagesAdded;

        event Action<IEnumerable<IMessageWrapper>> VisibleMessagesAdded;

        event Action<IEnumerable<IMessageWrapper>> MessagesRemoved;

        event ExecuteOperationDelegate NewMessageCountChanged;

        int NewMessageCount { get; }

        void ShowNotificationThenExit();

        void ShowNotification(string addonId);

        void ReEvaluateAllMessageStatuses();

        void UpdateMessageStatusById(string addonId);

        void BeginLoadingMessages();

        List<IMessageWrapper> AllMessages { get; }

        List<IMessageWrapper> VisibleMessages { get; }
    }

    public interface IMessageSummaryProvider
    {
        IEnumerable<IActionItemSummary> GetExternallyExposedActionItems();
    }

    public interface IStartMenuLinkDefinition
    {
    }

    public interface IStartMenuLinkDefinitions
    {
        IEnumerable<IStartMenuLinkDefinition> StartMenuLinkDefinitions();
    }

    public interface ISoftwareDiagResult
    {
    }

    public interface IFixAction
    {
    }

    /// <summary>
    /// One software diagnostic: scans the system and keeps its result.
    /// </summary>
    public interface ISoftwareDiag
    {
        string Id { get; }

        string Label { get; }

        ISoftwareDiagResult Result { get; }

        /// <summary>
        /// Null when it is not yet known whether the diagnostic applies to this system.
        /// </summary>
        bool? TargetsThisSystem { get; }

        void Scan(string sessionId);

        void Abort();

        int Progress { get; }

        event Action<RunEventType> RunStateChanged;

        string Name { get; }

        ISoftwareDiagResult GetResultFromSessionState(string xml);
    }

    /// <summary>
    /// Loads and runs the software diagnostics and their fixes.
    /// </summary>
    public interface ISoftwareDiagnosticManager
    {
        void LoadDiagnostics();

        void RunFixActions(IEnumerable<IFixAction> fixes);

        void Abort();

        int Progress { get; }

        SoftwareDiagnosticState ManagerState { get; }

        bool AreDiagsRunning { get; }

        bool AreFixesRunning { get; }

        IEnumerable<ITypeProvider> Diagnostics { get; }

        IEnumerable<ITypeProvider> DiagnosticsThatTargetThisSystem { get; }

        IEnumerable<ISoftwareDiag> SoftwareDiagnostics { get; }

        IEnumerable<ISoftwareDiag> SoftwareDiagnosticsWithoutResults { get; }

        IEnumerable<ISoftwareDiagResult> CachedResults { get; }

        IEnumerable<ITypeProvider> GetDiagnosticsForName(string name);

        event Action<RunEventType> RunStateChanged;

        event Action<ITypeProvider> DiagAdded;

        IEnumerable<ISoftwareDiagResult> GetResultsFromSessionCache(string xmlsession);

        ITypeProvider GetDiagnosticById(string id);
    }

    public interface IDriverInstallConfig
    {
    }

    public interface IDriverInstaller
    {
        bool InstallationInProgress { get; }

        bool RebootRequired { get; }

        string ResultMessage { get; }

        void InstallDrivers(IDriverInstallConfig config);

        void ScanDrivers(bool refreshCatalog, bool toastDriven);
    }

    public interface IDriverScanAddOn
    {
        bool DriverScanEnabled();

        bool UpdatesAvailable();
    }

    public interface IWarrantyEntitlement
    {
    }

    /// <summary>
    /// The system's warranty as an add-on knows it.
    /// </summary>
    public interface IWarrantyInfo
    {
        DateTime EndDate { get; }

        DateTime LastCheckDate { get; }

        bool HasCachedWarranty { get; }

        bool HasExpired { get; }

        void SetGuid(string machineId);

        DateTime StartDate { get; }

        /// <summary>
        /// Updates the warranty data; onUpdate is called when that is done.
        /// </summary>
        void Update(ExecuteOperationDelegate onUpdate);

        /// <summary>
        /// Registers a callback for each change of the warranty data.
        /// </summary>
        void OnChanged(ExecuteOperationDelegate onChange);

        IEnumerable<IWarrantyEntitlement> Entitlements { get; }
    }

    /// <summary>
    /// Information the core keeps about an add-on, found through IAddOnInformations.FindById.
    /// </summary>
    public interface IAddOnInformation
    {
    }

    /// <summary>
    /// Information about an add-on that is shown to the user: whether it is ignored (dismissed),
    /// and when it was first loaded.
    /// </summary>
    public interface IViewableAddOnInformation : IAddOnInformation
    {
        bool IsIgnored { get; }

        event AddOnInformationIsIgnoredChanged IsIgnoredChanged;

        DateTime FirstLoadedTime { get; }
    }

    /// <summary>
    /// Tracking data an add-on submits, tagged with the add-on's name.
    /// </summary>
    public interface ITrackingData
    {
        string Data { get; }

        /// <summary>
        /// The name of the add-on that submitted the data.
        /// </summary>
        string Id { get; }
    }

    /// <summary>
    /// Tracking data already formed as XML.
    /// </summary>
    public interface IRawTrackingData
    {
        string XmlData { get; }
    }

    /// <summary>
    /// Tracks a status event of an action item.
    /// </summary>
    public interface IEventTrackingData
    {
        IProcessUniqueIdentification AddOn { get; }

        string PreviousEventId { get; }

        ActionItemStatus Status { get; }

        string Id { get; }
    }

    /// <summary>
    /// Tracks a click on a UI element.
    /// </summary>
    public interface IClickTrackingData
    {
        IUIElementInfo Element { get; }
    }

    /// <summary>
    /// Tracks the showing of a UI element.
    /// </summary>
    public interface IViewTrackingData
    {
        IUIElementInfo Element { get; }
    }

    /// <summary>
    /// Tracks a user setting change from Previous to Value.
    /// </summary>
    public interface IUserSettingData
    {
        string Key { get; }

        string Value { get; }

        string Previous { get; }
    }

    /// <summary>
    /// Tracks the warranty data; the values are kept as the raw strings given.
    /// </summary>
    public interface IWarrantyData
    {
        string EndDate { get; }

        string ShipDate { get; }

        string CountryCode { get; }
    }

    /// <summary>
    /// Tells who triggered an add-on, why, and whether a trigger caused the call.
    /// </summary>
    public interface ITriggerInfo
    {
        bool Triggers { get; }

        string Reason { get; }

        IContextUniqueIdentification Id { get; }
    }
}
