/*
 * Locates, checks and loads plug-in assemblies from a fixed set of folders, and keeps a
 * process-wide cache of loaded assemblies keyed by full path. The static constructor maps each
 * AssemblyLocation to a folder under either the application base directory or the application data
 * directory, and adds each folder to the probing path. Caching loads go through
 * LoadAssemblyByFullPath. It can require a signature whose certificate is found in a local-machine
 * certificate store, then stores the result in the cache and passes it to a callback.
 * ProcessAssemblies later walks that cache. Both paths hold a lock on each AssemblyInfo while a
 * callback runs, so per-assembly work does not interleave.
 * LoadAssembliesFromAssemblyLocationWithoutCaching loads from bytes and leaves the cache
 * untouched.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using appupdatercommon.utilities;

namespace PelviMex.Loader
{
    internal sealed class AssemblyLoader
    {
        /// <summary>
        /// Callback for an assembly that has just been loaded or is being processed; the caching
        /// paths call it while holding the lock on that AssemblyInfo.
        /// </summary>
        public delegate void OnAssemblyDelegate(AssemblyInfo assemblyInfo);
        /// <summary>
        /// Variant that also receives the full path; the non-caching load calls it without taking
        /// any lock.
        /// </summary>
        public delegate void OnAssemblyDelegateWithPath(AssemblyInfo assemblyInfo, string assemblyPath);

        /// <summary>
        /// This reflects both boundary/user exit and an unexpected process exit.  This is so we can suppress exceptions and related
        /// expected errors during the shutdown period.
        /// </summary>
        /// <remarks>
        /// If assembly loading/caching ever occurs outside DalvoTo UI, then this process-wide static flag may need to be
        /// revised (unless we decide that we want this behavior).
        /// </remarks>
        public static bool ExitSignaled { get; set; }

        /// <summary>
        /// Passed as the first argument of FindCertificateInStore, naming the store that must hold
        /// a protected assembly's signing certificate; error messages print it followed by
        /// CERT_STORE_NAME in parentheses.
        /// </summary>
        private const string CERT_STORE_LOCATION = "PC-Doctor, Inc.";
        /// <summary>
        /// Passed as the store location, so the machine-wide stores are searched rather than the
        /// current user's.
        /// </summary>
        private const StoreLocation CERT_STORE_NAME = StoreLocation.LocalMachine;

        /// <summary>
        /// Holds every assembly loaded through LoadAssemblyByFullPath, keyed by the path exactly as
        /// the caller built it (folder + "\\" + file name), so ProcessAssemblies must build keys
        /// the same way to find an entry. A later load of the same path replaces the entry. It is
        /// guarded by locking the dictionary itself.
        /// </summary>
        private static readonly Dictionary<string, AssemblyInfo> CachedAssembliesByAssemblyPath =
            new Dictionary<string, AssemblyInfo>();

        /// <summary>
        /// Folder for each AssemblyLocation, filled once in the static constructor and only read
        /// afterwards, which is why it is read without a lock. Paths have no trailing separator, so
        /// callers append "\\" and a file name.
        /// </summary>
        private static readonly Dictionary<AssemblyLocation, string> addOnDirectories =
            new Dictionary<AssemblyLocation, string>();

        private static readonly ILog Log;

        /// <summary>
        /// Readonly and set to false in the static constructor, so ProcessAssemblies runs the cache
        /// walk synchronously on the caller's thread.
        /// </summary>
        private static readonly bool useThreadPoolForProcessingAssemblies;

        /// <summary>
        /// Runs before the first use of the class and needs Core.Instance to already supply a
        /// logger and an application data directory; an exception here makes every later use of the
        /// class fail.
        /// </summary>
        static AssemblyLoader()
        {
            Log = Core.Instance.GetLogger(typeof(AssemblyLoader));

            useThreadPoolForProcessingAssemblies = false;
            string DalvoToPath = AppDomain.CurrentDomain.BaseDirectory;
            // Both base paths are made to end in a backslash so folder names can be appended
            // directly, e.g. a base of C:\App becomes C:\App\ and AddOns then gives C:\App\AddOns.
            if (!DalvoToPath.EndsWith("\\")) DalvoToPath += "\\";

            string appDataPath = Core.Instance.Application.DataDirectory;
            if (!appDataPath.EndsWith("\\")) appDataPath += "\\";

            // AddOns and TestAddOns sit beside the executable; the other four are folders under
            // the application data directory.
            addOnDirectories.Add(AssemblyLocation.AddOns, DalvoToPath + "AddOns");
            addOnDirectories.Add(AssemblyLocation.AddOnDownloaderCache, appDataPath + "AddOnDownloaderCache");
            addOnDirectories.Add(AssemblyLocation.AddonDownloadContent, appDataPath + "AddOnContent");
            addOnDirectories.Add(AssemblyLocation.AddOnDownloaded, appDataPath + "AddOnDownloaded");
            addOnDirectories.Add(AssemblyLocation.TestAddOns, DalvoToPath + "TestAddOns");
            addOnDirectories.Add(AssemblyLocation.SoftwareTweaks, appDataPath + "SoftwareTweaks");

            foreach (string addonDirectory in addOnDirectories.Values)
            {
                // Adds each folder to the application domain's private probing path so the runtime
                // can resolve dependencies of assemblies kept in these folders.
                AppDomain.CurrentDomain.AppendPrivatePath(addonDirectory);
            }
        }

        /// <summary>
        /// Loads one file, either directly or after the signature checks, caches it under fullPath
        /// and passes it to the callback. Load failures are logged, at debug level once exit is
        /// signalled, and swallowed, so the callback is not called for that file. An exception
        /// thrown by the callback itself is not caught here.
        /// </summary>
        private static void LoadAssemblyByFullPath(AssemblyLoadingSignatureProtection protection, string fullPath, OnAssemblyDelegate onAssemblyLoaded)
        {
            Assembly assembly;
            try
            {
                if (protection == AssemblyLoadingSignatureProtection.Unprotected)
                {
                    // Unprotected loads go straight to the runtime with no signature checks.
                    assembly = Assembly.LoadFile(fullPath);
                }
                else
                {
                    assembly = LoadProtectedAssemblyFromFile(fullPath);
                }
            }
            catch (Exception ex)
            {
                if (ExitSignaled)
                {
                    Log.Debug("Assembly " + fullPath + " failed to load: " + ex);
                    Log.Debug("This can be expected during process exit");
                }
                else
                {
                    Log.Error("Assembly " + fullPath + " failed to load: " + ex);
                }

                return;
            }

            // A protected load that failed during process exit gives no assembly.
            if (assembly == null) { return; }

            AssemblyInfo assemblyInfo = new AssemblyInfo(assembly);
            // The new AssemblyInfo is locked before it becomes visible in the cache, so a
            // concurrent ProcessAssemblies that finds it waits until this load callback has
            // finished.
            lock (assemblyInfo)
            {
                lock (CachedAssembliesByAssemblyPath)
                {
                    // Indexer assignment, so loading the same path again replaces the earlier
                    // entry instead of throwing.
                    CachedAssembliesByAssemblyPath[fullPath] = assemblyInfo;
                }

                onAssemblyLoaded(assemblyInfo);
            }
        }

        /// <summary>
        /// Validate the digital signature on a file and load it while the file is held open for reading,
        /// so that it cannot be changed in between.
        /// </summary>
        /// <param name="filename">a fully qualified path to an assmbly</param>
        /// <returns>the assembly loaded from the file, or null if loading failed during process exit.</returns>
        private static Assembly LoadProtectedAssemblyFromFile(string filename)
        {
            try
            {
                // verify the file can be accessed at this point or an exception will be thrown
                using (FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    // Three checks must pass in order: the file carries a certificate, the
                    // signature on the file verifies, and that certificate is present in the
                    // configured store. Each failure throws, and the catch below decides whether
                    // the exception reaches the caller.
                    X509Certificate2 cert = ContentValidationUtility.LoadCertificateFromSignedFile(filename);
                    if (cert == null)
                    {
                        throw new Exception("Dll is not signed");
                    }
                    else if (!ContentValidationUtility.VerifyCertificateOnFile(filename))
                    {
                        throw new CryptographicException("Certificate on dll is not valid");
                    }
                    else if (!ContentValidationUtility.FindCertificateInStore(CERT_STORE_LOCATION, CERT_STORE_NAME, cert))
                    {
                        throw new CryptographicException("Certificate on dll is not in the " + CERT_STORE_LOCATION + "(" + CERT_STORE_NAME + ") cert store.");
                    }

                    // The load happens while the FileShare.Read stream is still open, which admits
                    // readers but keeps writers out between the checks and the load.
                    return Assembly.LoadFile(filename);
                }
            }
            catch (Exception ex)
            {
                // During exit, or while the thread is being aborted, the failure is only logged at
                // debug level and null is returned. Otherwise it is logged and rethrown, and
                // LoadAssemblyByFullPath logs it again and skips the file. A ThreadAbortException
                // is still re-raised by the runtime at the end of the catch block.
                if (ExitSignaled || ex is ThreadAbortException)
                {
                    Log.Debug("LoadProtectedAssemblyFromFile(" + filename + ") failed: " + ex);
                    Log.Debug("This can be expected during process exit");
                }
                else
                {
                    Log.Error("LoadProtectedAssemblyFromFile(" + filename + ") failed: " + ex);
                    throw;
                }
            }

            return null;
        }

        /// <summary>
        /// Runs the same three checks as LoadProtectedAssemblyFromFile but reports the outcome as a
        /// boolean and loads nothing. Any failed check, or any exception such as a file that cannot
        /// be opened for reading, gives false.
        /// </summary>
        public static bool AssemblyHasValidCertificate(string assemblyPath)
        {
            try
            {
                // verify the file can be accessed at this point or an exception will be thrown
                using (FileStream fs = new FileStream(assemblyPath, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    X509Certificate2 cert = ContentValidationUtility.LoadCertificateFromSignedFile(assemblyPath);
                    if (cert == null)
                    {
                        Log.Debug("Dll is not signed");
                        return false;
                    }
                    else if (!ContentValidationUtility.VerifyCertificateOnFile(assemblyPath))
                    {
                        Log.Debug("Certificate on dll is not valid");
                        return false;
                    }
                    else if (!ContentValidationUtility.FindCertificateInStore(CERT_STORE_LOCATION, CERT_STORE_NAME, cert))
                    {
                        Log.Debug("Certificate on dll is not in the " + CERT_STORE_LOCATION + "(" + CERT_STORE_NAME + ") cert store.");
                        return false;
                    }

                    return true;
                }
            }
            catch (Exception ex)
            {
                Log.Error("Exception when loading dll '" + assemblyPath + "': " + ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Loads every .dll in the AddOns folder without signature checks, except files whose name
        /// contains an excluded fragment. An exception that escapes, such as from a missing folder
        /// or from the callback, is logged and ends the rest of the scan.
        /// </summary>
        public static void LoadAssembliesFromAddOnDirectory(OnAssemblyDelegate onAssemblyLoaded)
        {
            try
            {
                string[] addOnFileNames = Directory.GetFiles(addOnDirectories[AssemblyLocation.AddOns], "*.dll");
                List<string> notAllowedNames = new List<string>();
                // The excluded fragment depends on the configured customer: one fragment for that
                // customer, another for all other customers, plus one fragment excluded for
                // everyone.
                if (Core.Instance.Configuration.Customer == "dell")
                {
                    notAllowedNames.Add("inc");
                }
                else 
                {
                    notAllowedNames.Add("dsc");
                }
                notAllowedNames.Add("ltt");
                IEnumerable<string> addOnFilePaths = addOnFileNames.Where(fileName =>
                {
                    // Matching is a case-insensitive substring test on the file name only, e.g.
                    // with "ltt" excluded, both Ltt.dll and MyLttTools.dll are skipped.
                    return !notAllowedNames.Any(notAllowed => Path.GetFileName(fileName).ToLowerInvariant().Contains(notAllowed.ToLowerInvariant()));
                });
                foreach (string addOnFilePath in addOnFilePaths)
                {
                    LoadAssemblyByFullPath(AssemblyLoadingSignatureProtection.Unprotected, addOnFilePath, onAssemblyLoaded);
                }
            }
            catch (Exception ex)
            {
                Log.Error("Failed to load addon assemblies: " + ex);
            }
        }

        /// <summary>
        /// Loads and caches the named files from one location's folder. Each name is joined to the
        /// folder with a backslash, giving the same key that ProcessAssemblies looks up. A failure
        /// for one file is logged and the loop moves on. A thread abort is logged at debug level,
        /// but the runtime re-raises it after the catch, which ends the loop.
        /// </summary>
        public static void LoadAssembliesFromAssemblyLocation(
            AssemblyLoadingSignatureProtection protection,
            OnAssemblyDelegate onAssemblyLoaded,
            AssemblyLocation assemblyLocation,
            IEnumerable<string> assemblyNames)
        {
            // Throws KeyNotFoundException for a location that is not in the map.
            string assemblyDirectory = addOnDirectories[assemblyLocation];

            foreach (string assemblyName in assemblyNames)
            {
                string fullPath = assemblyDirectory + "\\" + assemblyName;
                try
                {
                    LoadAssemblyByFullPath(protection, fullPath, onAssemblyLoaded);
                }
                catch (ThreadAbortException threadAbortException)
                {
                    Log.Debug("Failed to load assembly due to thread aborting " + fullPath + ": " + threadAbortException);
                }
                catch (Exception ex)
                {
                    Log.Error("Failed to load assembly " + fullPath + ": " + ex);
                }
            }
        }

        /// <remarks>
        /// Convenience method that calls ProcessCachedAssemblies, optionally in a pool thread.
        /// </remarks>
        public static void ProcessAssemblies(OnAssemblyDelegate onProcessAssembly)
        {
            // The same work item can be queued to the thread pool or run directly; because the
            // switch is false it runs inline, so the call returns only after every cached assembly
            // has been processed.
            WaitCallback backgroundCall = ignored => ProcessCachedAssemblies(onProcessAssembly);

            if (useThreadPoolForProcessingAssemblies)
            {
                ThreadPool.QueueUserWorkItem(backgroundCall);
            }
            else
            {
                backgroundCall(null);
            }
        }

        /// <remarks>
        /// This is intended to fix concurrency issues that occur when UI references are set in a secondary
        /// thread while the AddOn fields are (at the same time) read to assign wiring.
        /// </remarks>
        private static void ProcessCachedAssemblies(OnAssemblyDelegate onProcessAssembly)
        {
            // The cache lock is held for the whole walk, so no assembly can be added while
            // callbacks run. Each AssemblyInfo is also locked so its callback cannot overlap a
            // load callback still running on it.
            lock (CachedAssembliesByAssemblyPath)
            {
                foreach (AssemblyInfo assemblyInfo in CachedAssembliesByAssemblyPath.Values)
                {
                    lock (assemblyInfo)
                    {
                        onProcessAssembly(assemblyInfo);
                    }
                }
            }
        }

        /// <summary>
        /// Runs the callback only for the named files of one location that are already cached;
        /// names never loaded, or whose load failed, are logged at debug level and skipped.
        /// Checking ExitSignaled before each file stops the loop early during shutdown. The cache
        /// lock is released before the callback runs, so only the per-assembly lock is held at that
        /// point.
        /// </summary>
        public static void ProcessAssemblies(
            OnAssemblyDelegate onProcessAssembly,
            AssemblyLocation assemblyLocation,
            IEnumerable<string> assemblyNames)
        {
            string assemblyDirectory = addOnDirectories[assemblyLocation];

            foreach (string assemblyName in assemblyNames)
            {
                if (ExitSignaled) return;

                string fullPath = assemblyDirectory + "\\" + assemblyName;

                AssemblyInfo assemblyInfo;

                lock (CachedAssembliesByAssemblyPath)
                {
                    if (!CachedAssembliesByAssemblyPath.TryGetValue(fullPath, out assemblyInfo))
                    {
                        Log.Debug("Assembly path not cached: " + fullPath);
                        // Leaving the lock block with continue still releases the cache lock.
                        continue;
                    }
                }

                lock (assemblyInfo)
                {
                    onProcessAssembly(assemblyInfo);
                }
            }
        }

        /// <summary>
        /// Unlike the other lookups, an unmapped location gives null instead of throwing.
        /// </summary>
        internal static string GetDirectory(AssemblyLocation assemblyLocation)
        {
            string directory;
            addOnDirectories.TryGetValue(assemblyLocation, out directory);
            return directory;
        }

        /// <summary>
        /// Loads the named files of one location from their bytes and passes each to the callback
        /// with its full path, without touching the cache or taking locks. Protected is the
        /// default, so a file that fails the certificate check is skipped with a debug log. A
        /// missing file or a load failure is not caught, so it throws out of the loop and the
        /// remaining names are not loaded.
        /// </summary>
        internal static void LoadAssembliesFromAssemblyLocationWithoutCaching(OnAssemblyDelegateWithPath onAssemblyLoaded, AssemblyLocation assemblyLocation, IEnumerable<string> assemblyNames, AssemblyLoadingSignatureProtection protection = AssemblyLoadingSignatureProtection.Protected)
        {
            string assemblyDirectory = addOnDirectories[assemblyLocation];

            foreach (string assemblyName in assemblyNames)
            {
                string fullPath = assemblyDirectory + "\\" + assemblyName;

                byte[] rawAssembly;
                // The file is held open for reading from the certificate check to the read, so that
                // it cannot be changed in between.
                using (new FileStream(fullPath, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    if ( ( protection == AssemblyLoadingSignatureProtection.Protected ) && (!AssemblyHasValidCertificate(fullPath) ) )
                    {
                        Log.Debug("File not loaded: '" + fullPath + "'");
                        continue;
                    }

                    rawAssembly = File.ReadAllBytes(fullPath);
                }

                // Loading from a byte array leaves the file on disk unlocked once it has been
                // read, so it can be replaced later; each call loads a separate copy.
                Assembly assembly = Assembly.Load(rawAssembly);

                onAssemblyLoaded(new AssemblyInfo(assembly), fullPath);
            }
        }

        /// <summary>
        /// Wraps one loaded assembly together with a cache of TypeInfo keyed by full type name. The
        /// dictionary has no lock of its own; the loader runs each callback while holding a lock on
        /// this instance, and that is what serialises access on those paths.
        /// </summary>
        internal class AssemblyInfo
        {
            private readonly Dictionary<string, TypeInfo> InstanceInfoByFullTypeName =
                new Dictionary<string, TypeInfo>();

            public readonly Assembly Assembly;

            public AssemblyInfo(Assembly assembly)
            {
                Assembly = assembly;
            }

            public IEnumerable<TypeInfo> CachedTypeInfo
            {
                // Returns the live value collection rather than a copy, so enumerating it while
                // another thread caches a type throws; enumerate it under the instance lock.
                get { return InstanceInfoByFullTypeName.Values; }
            }

            public bool HasCachedTypeInfoForFullName(string fullTypeName)
            {
                return InstanceInfoByFullTypeName.ContainsKey(fullTypeName);
            }

            public void CacheTypeInfoByFullTypeName(string fullTypeName, TypeInfo typeInfo)
            {
                InstanceInfoByFullTypeName[fullTypeName] = typeInfo;
            }

            /// <summary>
            /// Same effect as CacheTypeInfoByFullTypeName: the indexer adds a missing key or
            /// overwrites an existing one.
            /// </summary>
            public void UpdateCachedTypeInfoByFullTypeName(string fullTypeName, TypeInfo typeInfo)
            {
                InstanceInfoByFullTypeName[fullTypeName] = typeInfo;
            }
        }

        /// <summary>
        /// Pairs a type with the AssemblyInfo it was found in; UpdateMetadata repoints an existing
        /// entry without replacing the object.
        /// </summary>
        internal class TypeInfo
        {
            public AssemblyInfo AssemblyInfo { get; private set; }
            public Type Type { get; private set; }

            public TypeInfo(AssemblyInfo assemblyInfo, Type type)
            {
                AssemblyInfo = assemblyInfo;
                Type = type;
            }

            public void UpdateMetadata(AssemblyInfo assemblyInfo, Type type)
            {
                AssemblyInfo = assemblyInfo;
                Type = type;
            }
        }
    }
}
