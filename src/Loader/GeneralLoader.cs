/*
 * Acts as the single entry point that orders the start-up phases of add-on loading and any later
 * additions. The first phase scans the add-on folder, loading and caching each assembly and
 * letting the add-on and view-category loaders read its metadata. The second phase walks the cache
 * and lets the add-on loader create add-ons. Three flags, read and written under a lock on the
 * instance, enforce the order: the skip list goes before the first phase, each phase runs once,
 * and new-folder loads come only after the second phase.
 */
using System;
using System.Collections.Generic;

namespace PelviMex.Loader
{
    internal class GeneralLoader : IAssemblyAndAddonLoaderPrivate, IAssemblyAndAddonLoader
    {
        private GeneralLoader() { }

        /// <summary>
        /// Set when the first phase starts, not when it finishes; AddOnLoadingHasBegun reports this
        /// flag.
        /// </summary>
        private bool metadataLoadingBegun;
        private bool isMetadataFromAssembliesLoaded;
        /// <summary>
        /// Set when the second phase starts; BeginLoadingAddonsFromNewAssemblies requires it.
        /// </summary>
        private bool assembliesProcessed;

        /// <summary>
        /// Callback for each newly cached assembly; it runs under that AssemblyInfo's lock, so both
        /// metadata readers finish with the assembly before any add-on processing of it can start.
        /// </summary>
        private static void OnAssemblyLoaded(AssemblyLoader.AssemblyInfo assemblyInfo)
        {
            AddOnLoader.Instance.LoadMetadataFromAssembly(assemblyInfo);
            ViewCategoryLoader.Instance.LoadMetadataFromAssembly(assemblyInfo);
        }

        void IAssemblyAndAddonLoaderPrivate.SetAddOnProcessUniqueIdentitiesToSkipLoading(IEnumerable<IProcessUniqueIdentification> addOnPUIDs)
        {
            lock (this)
            {
                if (metadataLoadingBegun)
                {
                    throw new InvalidOperationException("SetAddOnProcessUniqueIdentitiesToSkipLoading must be called before BeginLoadingMetadataFromAssemblies.");
                }
            }

            AddOnLoader.Instance.SetAddOnProcessUniqueIdentitiesToSkipLoading(addOnPUIDs);
        }

        void IAssemblyAndAddonLoaderPrivate.BeginLoadingMetadataFromAssemblies()
        {
            lock (this)
            {
                if (metadataLoadingBegun)
                {
                    throw new InvalidOperationException("BeginLoadingMetadataFromAssemblies should only be called one time.");
                }
                // The flag is set before the scan so that a repeat call, or a late skip-list call,
                // fails even while the scan is still running.
                metadataLoadingBegun = true;
            }

            // Runs synchronously; per-file load failures are logged inside the loader, so this
            // returns normally even if some add-ons did not load.
            AssemblyLoader.LoadAssembliesFromAddOnDirectory(OnAssemblyLoaded);

            // The event is raised while the lock is still held, so handlers run on the loading
            // thread and must not wait on another thread that reads IsMetadataFromAssembliesLoaded
            // or calls into this instance.
            lock (this)
            {
                isMetadataFromAssembliesLoaded = true;
                if (MetadataFromAssembliesLoaded != null)
                {
                    MetadataFromAssembliesLoaded();
                }
            }
        }

        internal delegate void MetadataFromAssembliesLoadedEventHandler();

        internal event MetadataFromAssembliesLoadedEventHandler MetadataFromAssembliesLoaded;

        internal bool IsMetadataFromAssembliesLoaded
        {
            get
            {
                lock (this)
                {
                    return isMetadataFromAssembliesLoaded;
                }
            }
        }

        void IAssemblyAndAddonLoaderPrivate.BeginLoadingAddOns()
        {
            lock (this)
            {
                if (!metadataLoadingBegun)
                {
                    throw new InvalidOperationException("BeginLoadingAddOns must be called after BeginLoadingMetadataFromAssemblies.");
                }
                if (assembliesProcessed)
                {
                    throw new InvalidOperationException("BeginLoadingAddOns should only be called one time.");
                }
                assembliesProcessed = true;
            }

            // Runs the add-on loader synchronously over every assembly the first phase cached.
            AssemblyLoader.ProcessAssemblies(AddOnLoader.Instance.LoadAddonsFromAssembly);
        }
        
        public bool AddOnLoadingHasBegun()
        {
            lock (this)
            {
                return (metadataLoadingBegun);
            }
        }   

        /// <summary>
        /// After start-up, loads the named files of one location and then creates their add-ons.
        /// Files in the test folder skip the signature checks; every other location requires them.
        /// It can be called repeatedly, and reloading a name replaces its cache entry.
        /// </summary>
        void IAssemblyAndAddonLoader.BeginLoadingAddonsFromNewAssemblies(AssemblyLocation assemblyLocation, IEnumerable<string> assemblyNames)
        {
            lock (this)
            {
                if (!assembliesProcessed)
                {
                    throw new InvalidOperationException("BeginLoadingAddonsFromNewAssemblies must be called after BeginLoadingAddOns.");
                }
            }

            AssemblyLoadingSignatureProtection protection =
                AssemblyLoadingSignatureProtection.Protected;

            if (assemblyLocation == AssemblyLocation.TestAddOns)
            {
                protection = AssemblyLoadingSignatureProtection.Unprotected;
            }

            // Load and cache addons in the new directory
            AssemblyLoader.LoadAssembliesFromAssemblyLocation(
                protection,
                OnAssemblyLoaded,
                assemblyLocation,
                assemblyNames
            );

            // Then load cached addons
            AssemblyLoader.ProcessAssemblies(
                AddOnLoader.Instance.LoadAddonsFromAssembly,
                assemblyLocation,
                assemblyNames
            );

            // Raised even when some or all files failed to load, because failures are logged
            // rather than thrown; handlers learn the location but not which files succeeded.
            if (AssembliesLoaded != null)
            {
                AssembliesLoaded(assemblyLocation);
            }
        }

        public string GetDirectory(AssemblyLocation assemblyLocation)
        {
            return AssemblyLoader.GetDirectory(assemblyLocation);
        }

        public event Action<AssemblyLocation> AssembliesLoaded;

        /// <summary>
        /// Forwards to the static flag on AssemblyLoader, so setting it here affects every
        /// AssemblyLoader call in the process.
        /// </summary>
        public bool ExitSignaled
        {
            get
            {
                return AssemblyLoader.ExitSignaled;
            }
            set
            {
                AssemblyLoader.ExitSignaled = value;
            }
        }

        internal static IAssemblyAndAddonLoaderPrivate Instance { get; private set; }

        /// <summary>
        /// With the private constructor, this makes Instance the only GeneralLoader, reached
        /// through the private interface.
        /// </summary>
        static GeneralLoader()
        {
            Instance = new GeneralLoader();
        }
    }
}
