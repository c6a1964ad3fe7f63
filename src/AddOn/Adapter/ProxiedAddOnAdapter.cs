/*
 * Wraps an ITypeProvider in a proxy whose interface adapters can be pointed at a new underlying
 * provider while callers keep the adapter objects they already hold. The static constructor
 * registers with the base class which proxied type stands in for each requested interface.
 * ProvideType hands out those adapters, and builds the replacement-notifier adapter itself when
 * the base returns none. ProxiedAddOnAdapterFactory.GetProxy gives one proxy per wrapped object.
 * UpdateAdapter later swaps the wrapped provider and passes it to each cached sub-adapter that
 * implements IProxy.
 */
using System;
using System.Collections.Generic;

using PelviMex.SystemInformation;

namespace PelviMex.AddOn.Adapter
{
    /// <summary>
    /// Gets its adapter table and the wrapped provider from AutomaticAdapterBase; both are read and
    /// replaced under a lock on this instance.
    /// </summary>
    internal class ProxiedAddOnAdapter : AutomaticAdapterBase<ProxiedAddOnAdapter>, ITypeProvider
    {
        /// <summary>
        /// Kept internal so that instances come from ProxiedAddOnAdapterFactory.GetProxy, which
        /// caches one per wrapped object.
        /// </summary>
        internal ProxiedAddOnAdapter(ITypeProvider adapterToProxy) : base(adapterToProxy)
        {}

        /// <summary>
        /// Runs once, before the class is first used, so every instance shares one
        /// interface-to-proxy table. Each call repeats the interface as both the generic argument
        /// and the first Type. A requested interface that is not listed here, or in the special
        /// case in ProvideType, gets no proxied adapter from this class.
        /// </summary>
        static ProxiedAddOnAdapter()
        {
            AddAdapter<IProcessUniqueIdentification>(
                typeof(IProcessUniqueIdentification),        typeof(ProxiedIProcessUniqueIdentification));
            AddAdapter<IContextUniqueIdentification>(
                typeof(IContextUniqueIdentification),        typeof(ProxiedIContextUniqueIdentification));
            AddAdapter<ILabeled>(
                typeof(ILabeled),                            typeof(ProxiedILabeled));
            AddAdapter<IDismissable>(
                typeof(IDismissable),                        typeof(ProxiedIDismissable));
            AddAdapter<INotificationLabeled>(
                typeof(INotificationLabeled),                typeof(ProxiedINotificationLabeled));
            AddAdapter<IPriority>(
                typeof(IPriority),                           typeof(ProxiedIPriority));
            AddAdapter<IView>(
                typeof(IView),                               typeof(ProxiedIView));
            AddAdapter<IIgnoreable>(
                typeof(IIgnoreable),                         typeof(ProxiedIIgnoreable));
            AddAdapter<IActionItem>(
                typeof(IActionItem),                         typeof(ProxiedIActionItem));
            AddAdapter<IDeviceActionItem>(
                typeof(IDeviceActionItem),                   typeof(ProxiedIDeviceActionItem));
            AddAdapter<IDeviceTypeActionItem>(
                typeof(IDeviceTypeActionItem),               typeof(ProxiedIDeviceTypeActionItem));
            AddAdapter<IActionItemFactory>(
                typeof(IActionItemFactory),                  typeof(ProxiedIActionItemFactory));
            AddAdapter<IViewNavigationLink>(
                typeof(IViewNavigationLink),                 typeof(ProxiedIViewNavigationLink));
            AddAdapter<IViewSettingPane>(
                typeof(IViewSettingPane),                    typeof(ProxiedIViewSettingPane));
            AddAdapter<ITarget>(
                typeof(ITarget),                             typeof(ProxiedITarget));
            AddAdapter<ISummaryProvider>(
                typeof(ISummaryProvider),                    typeof(ProxiedISummaryProvider));
            AddAdapter<IMutableContent>(
                typeof(IMutableContent),                     typeof(ProxiedIMutableContent));
            AddAdapter<IDeletable>(
                typeof(IDeletable),                          typeof(ProxiedIDeletable));
            AddAdapter<IViewElement>(
                typeof(IViewElement),                        typeof(ProxiedIViewElement));
            AddAdapter<IViewPage>(
                typeof(IViewPage),                           typeof(ProxiedIViewPage));
            AddAdapter<Actions.IUrlProxy>(
                typeof(Actions.IUrlProxy),                   typeof(ProxiedIUrlProxy));
            AddAdapter<INewInfo>(
                typeof(INewInfo),                            typeof(ProxiedINewInfo));
            AddAdapter<IWarrantyInfo>(
                typeof(IWarrantyInfo),                       typeof(ProxiedIWarrantyInfo));
            AddAdapter<IDriverInstaller>(
                typeof(IDriverInstaller),                    typeof(ProxiedIDriverInstaller));                
            AddAdapter<IStartMenuLinkDefinitions>(
                typeof(IStartMenuLinkDefinitions),           typeof(ProxiedIStartMenuLinkDefinitions));                
            // The registered key is the closed generic IParent<ITypeProvider>, so a request for
            // IParent with any other type argument does not match this entry.
            AddAdapter<IParent<ITypeProvider>>(
                typeof(IParent<ITypeProvider>),                typeof(ProxiedITypeProviderParent));                
            AddAdapter<ITimeout>(
                typeof(ITimeout),                            typeof(ProxiedITimeout));
            AddAdapter<ISummaryFile>(
                typeof(ISummaryFile),                        typeof(ProxiedISummaryFile));
            AddAdapter<ISummaryLabeled>(
                typeof(ISummaryLabeled),                     typeof(ProxiedISummaryLabeled));
            AddAdapter<IContainer<IProcessUniqueIdentification>> (
                typeof(IContainer<IProcessUniqueIdentification>),   typeof(ProxiedIAddOnContainer));
            AddAdapter<IContainer<Actions.IAction>> (
                typeof(IContainer<Actions.IAction>),         typeof(ProxiedIActionContainer));
            AddAdapter<IIndexed<string>> (
                typeof(IIndexed<string>),                    typeof(ProxiedStringIndexed));
            AddAdapter<IIndexed<IProcessUniqueIdentification>> (
                typeof(IIndexed<IProcessUniqueIdentification>),   typeof(ProxiedIProcessUniqueIndexed));
            AddAdapter<IExpirable>(
                typeof(IExpirable),                          typeof(ProxiedIExpirable));
            AddAdapter<ITypedMessage>(
                typeof(ITypedMessage),                       typeof(ProxiedITypedMessage));
            AddAdapter<IIcon>(
                typeof(IIcon),                               typeof(ProxiedIIcon));
            AddAdapter<IViewContainerFactory>(
                typeof(IViewContainerFactory),               typeof(ProxiedViewContainerFactory));
            AddAdapter<ITaskFactory>(
                typeof(ITaskFactory),                        typeof(ProxiedTaskFactory));
            AddAdapter<IMessageManager>(
                typeof(IMessageManager),                      typeof(ProxiedIMessageManager));
            AddAdapter<ISoftwareDiagnosticManager>(
                typeof(ISoftwareDiagnosticManager),           typeof(ProxiedISoftwareDiagnosticManager));
            AddAdapter<ISoftwareDiag>(
                typeof(ISoftwareDiag),                      typeof(ProxiedISoftwareDiag));
            AddAdapter<IActionAddOn>(
                typeof(IActionAddOn),                       typeof(ProxiedIActionAddOn));
            AddAdapter<IScriptPage>(
                typeof(IScriptPage),                        typeof(ProxiedIScriptPage));
            AddAdapter<IViewable>(
                typeof(IViewable),                          typeof(ProxiedIViewable));
            AddAdapter<IDriverScanAddOn>(
                typeof(IDriverScanAddOn),                   typeof(ProxiedIDriverScanAddOn));
            
        }

        /// <summary>
        /// Replaces the wrapped provider, then retargets the sub-adapters already handed out, so
        /// existing references follow the new implementation.
        /// </summary>
        internal void UpdateAdapter(ITypeProvider adapterToProxy)
        {
            List<object> currentAdapters;
            lock (this)
            {
                adapted = adapterToProxy;
                // The values are copied into a list while the lock is held, so the loop below can
                // run outside the lock without reading the live collection.
                currentAdapters = new List<object>(adapters.Values);
            }

            // Cannot call this in the lock or silverlight will throw an exception.
            foreach (object subAdapter in currentAdapters)
            {
                // Sub-adapters that do not implement IProxy are skipped and keep their old target.
                if (subAdapter is IProxy)
                {
                    (subAdapter as IProxy).UpdateImplementation(adapterToProxy);
                }
            }
        }

        #region ITypeProvider Members
        /// <summary>
        /// Implemented explicitly, so it is reachable only through an ITypeProvider reference.
        /// </summary>
        T ITypeProvider.ProvideType<T>()
        {
            T adapter = GetOrCreateType<T>();
            // Only a null result for exactly IProxyAddOnReplacementNotifier reaches the fallback;
            // any other unknown type returns null.
            if (adapter == null && typeof(IProxyAddOnReplacementNotifier).Equals(typeof(T)))
            {
                // Need to handle this separately because it is located in a different assembly, which would create a circular reference.
                // Under the lock taken in UpdateAdapter, a notifier that another caller cached
                // meanwhile is returned rather than added a second time.
                lock (this)
                {
                    object cached;
                    // Checking again inside the lock means that of two racing callers, only the
                    // first creates the notifier and both get the same instance, rather than Add
                    // throwing on a duplicate key.
                    if (adapters.TryGetValue(typeof(IProxyAddOnReplacementNotifier), out cached)) { return cached as T; }
                    adapter = new ProxiedProxyAddOnReplacementNotifier() as T;
                    adapters.Add(typeof(IProxyAddOnReplacementNotifier), adapter);
                }
            }
            return adapter;
        }
        #endregion
    }

    /// <summary>
    /// Keeps one proxy per wrapped provider, so repeated requests for the same object share the
    /// adapters that UpdateAdapter retargets.
    /// </summary>
    internal static class ProxiedAddOnAdapterFactory
    {
        /// <summary>
        /// Keyed by the wrapped provider. Nothing in this class removes entries, so each wrapped
        /// object and its proxy stay referenced for the life of the process.
        /// </summary>
        static readonly Dictionary<Object, ITypeProvider> adaptersByObj = new Dictionary<Object, ITypeProvider>();
        internal static ITypeProvider GetProxy(ITypeProvider obj)
        {
            // Passing in a proxy returns it as-is, so a proxy is never wrapped a second time.
            if (obj is ProxiedAddOnAdapter) return obj; // Do not proxy a proxied adapter
            ITypeProvider adapter;
            // The lookup and the insert share one lock, so two threads asking for the same object
            // get the same proxy.
            lock (adaptersByObj)
            {
                if (adaptersByObj.TryGetValue(obj, out adapter))
                {
                    return adapter;
                }
                adapter = new ProxiedAddOnAdapter(obj);
                adaptersByObj[obj] = adapter;
            }
            return adapter;
        }
    }

    /// <summary>
    /// Implemented by proxied sub-adapters that can be given a new underlying implementation after
    /// creation.
    /// </summary>
    internal interface IProxy
    {
        void UpdateImplementation(object implementation);
    }
}
