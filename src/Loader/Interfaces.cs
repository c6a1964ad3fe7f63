/*
 * Declares how the application drives add-on loading. IAssemblyAndAddonLoaderPrivate adds the
 * start-up calls to the public assembly loader; the host's start calls them as skip list, then
 * metadata, then add-ons. IAddOnLoader hands out loaded add-ons by id and raises AddOnLoaded for
 * each add-on as it loads.
 */
using System;
using System.Collections.Generic;
using PelviMex.AddOn;

namespace PelviMex.Loader
{
    /// <summary>
    /// Loads the singleton add-ons and hands out the loaded ones.
    /// </summary>
    public interface IAddOnLoader
    {
        /// <summary>
        /// The handler has the AddOnLoadedEventHandler type, the same type as the AddOnLoaded
        /// event, so it receives one add-on per call.
        /// </summary>
        IEnumerable<ITypeProvider> GetLoadedAndSubscribeToNotLoadedAddonsForLogicalCategoryIds(IEnumerable<IProcessUniqueIdentification> logicalCategoryIds, AddOnLoadedEventHandler addOnLoadedHandler);

        void AddAddOnToContainer(ITypeProvider addOn, IViewContainer viewContainer);

        void EnsureLogicalCategoryInstanceForType(IProcessUniqueIdentification logicalCategoryid, Type logicalCategoryType);

        event AddOnLoadedEventHandler AddOnLoaded;

        List<IProcessUniqueIdentification> GetAllLoadedAddonIds();

        ITypeProvider GetLoadedAddOnById(IProcessUniqueIdentification id);

        ISingleton GetLoadedAddOnSingletonById(IProcessUniqueIdentification id);

        /// <summary>
        /// The callback takes the add-on itself as an ITypeProvider.
        /// </summary>
        void ExecuteOrSubscribeToAddition(IProcessUniqueIdentification id, Action<ITypeProvider> onAdded);

        string GetAddOnVersionStringById(IProcessUniqueIdentification id);

        IProcessUniqueIdentification AttemptGetIdFromClassName(string className);
    }

    /// <summary>
    /// Loads assemblies and the add-ons in them.
    /// </summary>
    public interface IAssemblyAndAddonLoader
    {
        void BeginLoadingAddonsFromNewAssemblies(AssemblyLocation assemblyLocation, IEnumerable<string> assemblyNames);

        bool AddOnLoadingHasBegun();

        string GetDirectory(AssemblyLocation assemblyLocation);

        /// <summary>
        /// The argument tells listeners which AssemblyLocation finished loading.
        /// </summary>
        event Action<AssemblyLocation> AssembliesLoaded;

        /// <summary>
        /// The host's start sets this to true on its UI thread once standard input ends, just
        /// before it initiates the exit.
        /// </summary>
        bool ExitSignaled { get; set; }
    }

    /// <summary>
    /// The loader's start, driven by the application.
    /// </summary>
    public interface IAssemblyAndAddonLoaderPrivate : IAssemblyAndAddonLoader
    {
        /// <summary>
        /// The host builds this list from the skip.addons setting: it splits on commas, drops empty
        /// entries and trims each id, so " a, b,," becomes the ids "a" and "b".
        /// </summary>
        void SetAddOnProcessUniqueIdentitiesToSkipLoading(IEnumerable<IProcessUniqueIdentification> addOnPUIDs);

        void BeginLoadingMetadataFromAssemblies();

        void BeginLoadingAddOns();
    }

    /// <summary>
    /// Loads the software tweak plug-ins.
    /// </summary>
    public interface ISoftwareTweakLoader
    {
        Dictionary<string, ISoftwareTweak> Tweaks { get; }

        void LoadSoftwareTweaks();

        void ReLoadSoftwareTweaks();

        ISoftwareTweak GetSoftwareTweakById(string id);
    }

    public delegate void AddOnLoadedEventHandler(ITypeProvider addOn);

    /// <summary>
    /// Where assemblies are loaded from.
    /// </summary>
    public enum AssemblyLocation
    {
        /// <summary>
        /// GetDirectory takes one of these values and returns the directory for it.
        /// </summary>
        AddOns,
        AddOnDownloaderCache,
        AddonDownloadContent,
        AddOnDownloaded,
        TestAddOns,
        SoftwareTweaks
    }
}
