/*
 * Loads software-tweak plug-ins from the SoftwareTweaks data folder and keeps the runnable ones in
 * a map keyed by type name; the first time, it seeds that folder from the application's own copy.
 * LoadSoftwareTweaks copies the defaults if needed, starts a watcher and loads every .dll. Each
 * write in the folder then triggers ReLoadSoftwareTweaks, which loads only new files or files with
 * a higher version. Both paths use AssemblyLoader's non-caching byte load, which calls back into
 * OnAssemblyLoaded, and both run under a lock on the tweak map.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace PelviMex.Loader
{
    internal sealed class SoftwareTweakLoader : ISoftwareTweakLoader
    {
        private const AssemblyLocation Location = AssemblyLocation.SoftwareTweaks;
        private readonly string _directory;
        private static readonly ILog Log = Core.Instance.GetLogger(typeof(SoftwareTweakLoader));
        private FileSystemWatcher watcher;

        private readonly Dictionary<string, ISoftwareTweak> _tweaks =
            new Dictionary<string, ISoftwareTweak>();
        /// <summary>
        /// Returns the live map rather than a copy; lock on the returned object while enumerating
        /// it to avoid racing a reload.
        /// </summary>
        public Dictionary<string, ISoftwareTweak> Tweaks
        {
            get { return _tweaks; }
        }

        /// <summary>
        /// Version last loaded per file name; a file is loaded again only when its version is
        /// higher.
        /// </summary>
        private readonly Dictionary<string, Version> LoadedAssemblyVersions = new Dictionary<string, Version>();

        public SoftwareTweakLoader()
        {
            try
            {

                // The first use of AssemblyLoader runs its static constructor, so a failure there
                // is caught and logged here and _directory stays null.
                _directory = AssemblyLoader.GetDirectory(Location);
            }
            catch (Exception ex)
            {
                Log.Error("Exception instantiating SoftwareTweakLoader: " + ex);
            }
        }

        /// <summary>
        /// Called by the byte loader once per file with its full path. The certificate is checked
        /// again here, and the version is recorded before any tweak is created.
        /// </summary>
        private void OnAssemblyLoaded(AssemblyLoader.AssemblyInfo assemblyInfo, string assemblyPath)
        {
            string assemblyPathFileName = Path.GetFileName(assemblyPath);
            if (assemblyPathFileName == null)
            {
                Log.Error("AssemblyPath filename is null: " + assemblyPath);
                return;
            }

            if (!AssemblyLoader.AssemblyHasValidCertificate(assemblyPath))
            {
                Log.Error("Failed to load '" + assemblyPath + "'.");
                return;
            }

            LoadedAssemblyVersions[assemblyPathFileName] = AssemblyName.GetAssemblyName(assemblyPath).Version;

            List<Type> tweaks = assemblyInfo.Assembly.GetExportedTypes()
                .Where(t => !t.IsInterface && !t.IsAbstract)
                .Where(t => typeof(ISoftwareTweak).IsAssignableFrom(t)).ToList();
            // Each public concrete ISoftwareTweak is created with its parameterless constructor
            // and kept only if CanRun is true, replacing any entry of the same type name; if it is
            // false, a tweak of that name loaded earlier stays in the map.
            tweaks.ForEach(t =>
            {
                ISoftwareTweak tweak = Activator.CreateInstance(t) as ISoftwareTweak;
                try
                {
                    if (tweak.CanRun)
                    {
                        _tweaks[tweak.GetType().Name] = tweak;
                    }
                }
                catch (NullReferenceException)
                {
                    Log.Error("Error instantiating tweak: " + t);
                    throw;
                }
            });
        }

        public void LoadSoftwareTweaks()
        {
            try
            {
                // If the SoftwareTweaks folder does not exist yet, copy the default tweaks from the application folder.
                CopyTweaksIfNecessary();

                // The watcher starts before the load, so a file written during the first load also
                // triggers a reload.
                WatchSoftwareTweaksDirectory();
                // Only file names are passed; the loader joins them back onto this location's
                // folder.
                IEnumerable<string> dlls = Directory
                    .GetFiles(_directory, "*.dll")
                    .Select(Path.GetFileName);

                // Loads, and the reloads that the watcher starts on pool threads, take turns.
                lock (_tweaks)
                {
                    // A file that fails to load throws out of the loader; the catch below logs it,
                    // and the remaining files are not loaded.
                    AssemblyLoader.LoadAssembliesFromAssemblyLocationWithoutCaching(OnAssemblyLoaded, Location, dlls);
                }
            }
            catch (Exception ex)
            {
                Log.Error("Error loading tweak DLLs: " + ex.Message);
            }
        }

        /// <summary>
        /// Builds the list of new or newer files under the map lock and loads only those, so
        /// concurrent watcher events are handled one at a time.
        /// </summary>
        public void ReLoadSoftwareTweaks()
        {
            try
            {
                lock (_tweaks)
                {
                    // Determine list of files which have changed or been added and their version numbers.
                    List<string> filesUpdated = new List<string>();
                    foreach (string assemblyPath in Directory.GetFiles(_directory, "*.dll"))
                    {
                        // Reading the version opens each file's metadata; if that throws, for
                        // example for a file still being written, the whole reload stops and is
                        // only logged.
                        Version version = AssemblyName.GetAssemblyName(assemblyPath).Version;
                        string assemblyPathFileName = Path.GetFileName(assemblyPath);
                        if (assemblyPathFileName == null)
                        {
                            Log.Error("AssemblyPath filename is null: " + assemblyPath);
                            continue;
                        }

                        if (!LoadedAssemblyVersions.Keys.Contains(assemblyPathFileName) || version > LoadedAssemblyVersions[assemblyPathFileName])
                        {
                            filesUpdated.Add(assemblyPathFileName);
                        }
                    }

                    AssemblyLoader.LoadAssembliesFromAssemblyLocationWithoutCaching(OnAssemblyLoaded, Location, filesUpdated);
                }
            }
            catch (Exception ex)
            {
                Log.Error("Error loading tweak DLLs: " + ex.Message);
            }
        }

        private void CopyTweaksIfNecessary()
        {
            // The copy happens only when the data folder is missing, so later changes to the
            // defaults do not reach an existing folder.
            if (!Directory.Exists(_directory)) {
                string defaultAssetsDirectory = AppDomain.CurrentDomain.BaseDirectory + "SoftwareTweaks\\";
                Directory.CreateDirectory(_directory);
                Core.Instance.UtilityProvider.CopyDirectoryThreadSafe(defaultAssetsDirectory, _directory, false);
            }
        }

        /// <summary>
        /// Takes the map lock so the lookup cannot race a reload; a missing id gives null with a
        /// debug log.
        /// </summary>
        public ISoftwareTweak GetSoftwareTweakById(string id)
        {
            lock (_tweaks)
            {
                if (Tweaks.ContainsKey(id))
                {
                    return Tweaks[id];
                }
            }
            Log.Debug("Tweaks collection does not contain key " + id);
            return null;
        }

        private void WatchSoftwareTweaksDirectory()
        {
            watcher = new FileSystemWatcher();
            // Mono watches only a path with its own separators (MONO_IOMAP does not reach the watcher).
            watcher.Path = _directory.Replace('\\', Path.DirectorySeparatorChar);
            watcher.NotifyFilter = NotifyFilters.LastWrite;
            // Any file name raises Changed, so writing a non-.dll file also starts a reload, which
            // then loads only .dll files that are new or newer.
            watcher.Filter = "*.*";
            watcher.Changed += (sender, args) =>
            {
                ReLoadSoftwareTweaks();
            };
            watcher.EnableRaisingEvents = true;
        }
    }
}
