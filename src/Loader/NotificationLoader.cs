/*
 * Loads notification plug-ins from one folder and keeps one process-wide map from type name to
 * instance. LoadNotifications scans the folder's .dll files. Each file that is new, or has a
 * higher version than last time, is loaded after a certificate check, and one instance is created
 * of every public concrete notification type, with the repository passed to its constructor.
 * Initialize starts a file watcher that reruns the same scan when a .dll in the folder is written.
 * The maps, logger and folder path are static, so all instances share them and the most recently
 * constructed instance sets the folder and logger.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using PelviMex.Notifications;

namespace PelviMex.Loader
{
    public class NotificationLoader : INotificationLoader
    {


        private static ILog _log;
        private static string _notificationsDirectory;
        private FileSystemWatcher _watcher;

        private static readonly Dictionary<string, INotification> NotificationsDictionary =
            new Dictionary<string, INotification>();

        /// <summary>
        /// Version last loaded per file name (not full path), used to skip files whose version has
        /// not risen; written only after a file's assembly has been loaded.
        /// </summary>
        private static readonly Dictionary<string, Version> LoadedAssemblyVersions = new Dictionary<string, Version>();

        /// <summary>
        /// Returns a copy taken under the lock, so callers can enumerate it while a reload runs;
        /// changes to the copy do not reach the loader.
        /// </summary>
        public Dictionary<string, INotification> Notifications
        {
            get
            {
                lock (NotificationsDictionary)
                {
                    return NotificationsDictionary.ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
                }
            }
        }

        /// <summary>
        /// Serialises whole scans across instances, so a watcher event and an explicit call cannot
        /// load the same file twice.
        /// </summary>
        private static readonly object LoadNotificationsLockObject = new object();
        private static readonly object WatcherInitializationLockObject = new object();
        private readonly IThreeStringDataRepository _repo;

        /// <summary>
        /// Starts with a logging handler, so the event can be raised without a null check.
        /// </summary>
        public event ExecuteOperationDelegate NotificationsReloaded = () => { _log.Debug("Notifications have been loaded."); };

        public NotificationLoader(ILog log, IThreeStringDataRepository repo, string notificationsDirectory)
        {
            _log = log;
            _repo = repo;
            _notificationsDirectory = notificationsDirectory;
        }

        private bool _watcherInitialized;

        /// <summary>
        /// Only starts watching and loads nothing, so LoadNotifications must also be called for
        /// files already present.
        /// </summary>
        public void Initialize()
        {
            WatchNotificationsDirectory();
        }

        public void LoadNotifications()
        {
            lock (LoadNotificationsLockObject)
            {
                // A null repository stops the scan because every notification type is constructed
                // with the repository as its argument.
                if (_repo == null)
                {
                    _log.Error("You must create the NotificationLoader with a valid repository before attempting to load Notifications!");
                    return;
                }

                foreach (string assemblyPath in Directory.GetFiles(_notificationsDirectory, "*.dll"))
                {
                    Version version = null;
                    try
                    {
                        version = AssemblyName.GetAssemblyName(assemblyPath).Version;
                        string assemblyPathFileName = Path.GetFileName(assemblyPath);
                        if (assemblyPathFileName == null)
                        {
                            _log.Error("AssemblyPath filename is null: " + assemblyPath);
                            continue;
                        }

                        if (!LoadedAssemblyVersions.Keys.Contains(assemblyPathFileName) || version > LoadedAssemblyVersions[assemblyPathFileName])
                        {
                            Assembly assembly;
                            // The file is held open for reading from the certificate check to the
                            // read, so that it cannot be changed in between.
                            using (new FileStream(assemblyPath, FileMode.Open, FileAccess.Read, FileShare.Read))
                            {
                                // A failed check skips the file without recording its version, so
                                // the next scan tries it again.
                                if (!AssemblyLoader.AssemblyHasValidCertificate(assemblyPath))
                                {
                                    _log.Error("Failed to load '" + assemblyPath + "'.");
                                    continue;
                                }

                                assembly = LoadDllAndReleaseHandle(assemblyPath);
                            }

                            // Runs after the stream is closed, because the assembly has already
                            // been read into memory.
                            InstantiateINotificationTypesFromAssembly(assembly, assemblyPath);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Only the message is logged, and one bad file does not stop the scan of
                        // the rest.
                        _log.Error("Error loading notification DLLs: " + ex.Message);
                    }
                }
            }

            // Raised after every completed scan, even when no file changed; the early return for a
            // missing repository skips it.
            NotificationsReloaded();
        }

        // Like AssemblyLoader.LoadProtectedAssemblyFromFile, but without any certificate verification.
        internal static Assembly LoadDllAndReleaseHandle(string assemblyPath)
        {
            return Assembly.Load(LoadFileAsByteArray(assemblyPath));
        }

        // Return the contents of the file as raw bytes instead of the framework actually opening the file, so that we release access
        // to file.  Therefore, .NET will not lock the underlying file.
        internal static byte[] LoadFileAsByteArray(string path)
        {
            return File.ReadAllBytes(path);
        }

        private void InstantiateINotificationTypesFromAssembly(Assembly assembly, string assemblyPath)
        {
            string assemblyPathFileName = Path.GetFileName(assemblyPath);
            if (assemblyPathFileName == null)
            {
                _log.Error("AssemblyPath filename is null: " + assemblyPath);
                return;
            }

            // The version is recorded before the types are created, so if construction fails the
            // file is not retried until its version rises.
            LoadedAssemblyVersions[assemblyPathFileName] = AssemblyName.GetAssemblyName(assemblyPath).Version;

            // Only public concrete types implementing INotification are picked; each needs a
            // public constructor taking the repository, or CreateInstance throws.
            List<Type> notifications = assembly.GetExportedTypes()
                .Where(t => !t.IsInterface && !t.IsAbstract)
                .Where(t => typeof(INotification).IsAssignableFrom(t))
                .ToList();
            foreach (Type notificationType in notifications)
            {
                try
                {
                    INotification notification = Activator.CreateInstance(notificationType, _repo) as INotification;
                    lock (NotificationsDictionary)
                    {
                        // Keyed by the simple type name, so a same-named type from another file,
                        // or a newer version of the same file, replaces the earlier instance.
                        NotificationsDictionary[notification.GetType().Name] = notification;
                    }
                }
                catch (NullReferenceException)
                {
                    _log.Error("Error instantiating notification: " + notificationType);
                    throw;
                }
            }
        }

        private void WatchNotificationsDirectory()
        {
            lock (WatcherInitializationLockObject)
            {
                // The flag keeps one watcher per instance even if Initialize is called more than
                // once.
                if (_watcherInitialized) { return; }

                _watcherInitialized = true;

                _watcher = new FileSystemWatcher
                    {
                        Path = _notificationsDirectory,
                        NotifyFilter = NotifyFilters.LastWrite,
                        Filter = "*.dll"
                    };
                // Runs on a watcher thread. One write can raise several Changed events, each of
                // which rescans, and the version check turns the extra scans into no-ops.
                _watcher.Changed += (a, b) =>
                {
                    LoadNotifications();
                };
                _watcher.EnableRaisingEvents = true;
            }
        }

        /// <summary>
        /// Each Notifications access copies the whole map; a missing id gives null with a debug log
        /// instead of throwing.
        /// </summary>
        public INotification GetNotificationById(string id)
        {
            if (Notifications.ContainsKey(id))
            {
                return Notifications[id];
            }
            _log.Debug("Notifications collection does not contain key " + id);
            return null;
        }
    }
}
