using System;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using System.Linq;
using meldanix.Core.Utilities;
using PelviMex;
using PelviMex.Utility;

namespace meldanix.Core.Utility
{
    /// <summary>
    /// Copies the cache folder into an archive subfolder named by unix seconds whenever scripts
    /// stop running, records per-script completion times, and deletes archives older than the
    /// configured number of days.
    /// </summary>
    public class CacheArchiveAgent:ICacheArchiveAgent
    {
        #region Constructors
        public CacheArchiveAgent(ICore core)
        {
            // Both settings must be present and parse, or the constructor throws; "true"/"false"
            // in any case are accepted once lowered and trimmed.
            var enabled = core.Configuration.GetSetting("ScriptResultArchive.enable").ToLowerInvariant().Trim();
            var maxAge = Convert.ToInt32(core.Configuration.GetSetting("ScriptResultArchive.max.age.days").Trim());

            _enabled = Convert.ToBoolean(enabled);
            // The day count becomes a span, e.g. 30 days gives 2592000 seconds in the age check.
            _maxArchiveAge = new TimeSpan(maxAge, 0, 0, 0);
            _cacheDirectory = new DirectoryInfo(ProgramDataAccessHelper.CachePath);
            _currentBackupDirectory = null;
            _core = core;
            // Archives live inside the cache folder, so a plain listing of cache subfolders
            // includes "archives"; the backup copies only top-level files and never recurses into
            // it.
            _archiveDirectory = new DirectoryInfo(Path.Combine(_cacheDirectory.FullName, "archives"));
        }
        #endregion
        #region Data Stores
        //Data Stores
        private readonly ICore _core;
        private readonly DirectoryInfo _cacheDirectory;
        private readonly DirectoryInfo _archiveDirectory;
        private DirectoryInfo _currentBackupDirectory;
        private readonly bool _enabled;
        private TimeSpan _maxArchiveAge;
        private bool _monitoring;
        private static readonly ILog Log = PelviMex.Core.Instance.GetLogger(typeof(CacheArchiveAgent));
        private readonly object _fileLockObject = new object();
        private static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        #endregion
        #region Interface Methods
        /// <summary>
        /// Prefix keeps completion keys apart from other data store entries; the script name is
        /// appended directly after the dot.
        /// </summary>
        private const string lastscriptcompletionbackuptime = "lastscriptcompletionbackuptime.";

        /// <summary>
        /// A non-wrapped script completed (an individual
        /// script ran to completion without aborting, 
        /// whether its results passed or failed 
        /// was not a factor in this calculation or recording) 
        /// and this information was properly logged.
        /// </summary>
        /// <param name="scriptName">The executable of the script that completed.</param>
        /// <param name="timeStamp">The unix timestamp in seconds of when the script completed.</param>
        public void SetLastScriptCompletionTime(string scriptName, long timeStamp)
        {
            // An empty name would write the bare prefix key, which every lookup with an empty name
            // would then hit.
            if (String.IsNullOrEmpty(scriptName)) {
                Log.Error("In SetLastScriptCompletionTime the scriptName can't be null or empty");
                return;
            }

            //Indexed by the script executable, we are storing the unix timestamp
            //in seconds of when the script executable last ran
            //succesfully, without being aborted.
            var identifier = lastscriptcompletionbackuptime + scriptName;
            PelviMex.Core.Instance.DataStore.WriteValue(identifier, timeStamp.ToString());
        }

        /// <summary>
        /// Gets the last time a script finished as a unix timestamp in seconds.
        /// If there have been no prior recorded script completions, null
        /// is returned.
        /// </summary>
        /// <param name="scriptName">The executable of the script that completed.</param>
        public long? GetLastScriptCompletionTime(String scriptName)
        {
            var identifier = lastscriptcompletionbackuptime + scriptName;
            var reportTime = PelviMex.Core.Instance.DataStore.GetValue(identifier);

            // A missing or empty stored value means no completion was recorded; a stored
            // non-numeric value makes Convert throw.
            if (!String.IsNullOrEmpty(reportTime))
            {
                return Convert.ToInt64(reportTime);
            }
            return null;
        }


        /// <summary>
        /// Starts with an empty handler so it can be raised without a null check even when nobody
        /// subscribed.
        /// </summary>
        public event Action<long> BackupComplete = a => { };

        /// <summary>
        /// You must call this method to begin looking for when a script
        /// has completed.  This triggers the backup and when the backup is complete (on the same thread) the
        /// event BackupComplete is fired.
        /// </summary>
        public void StartMonitoring()
        {
            // The guard keeps the handler from being attached twice, which would run two backups
            // per state change.
            if (!_enabled || _monitoring)
            {
                return;
            }
            // Old archives are pruned once at start as well as after every backup.
            CheckForOutdatedArchiveFolders();
            _core.StateManager.ScriptRunningStateMachine.OnStateChanged += ScriptRunningStateChange;
            _monitoring = true;  
        }


       
        /// <summary>
        /// Copies the contents of the cache folder to a new archive folder named
        /// after the current unix timestamp.
        /// </summary>
        /// <returns>The unix timestamp in seconds of when the archive happened.</returns>
        public long? PerformBackup()
        {
            try
            {
                //Create the folder.
                var timeStamp = (long) (DateTime.UtcNow - UnixEpoch).TotalSeconds;
                var timeStampAsString = timeStamp.ToString(System.Globalization.NumberFormatInfo.InvariantInfo);
                // Two backups in the same second get the same folder; the second then fails per
                // file on File.Copy because targets exist, and those errors are only logged.
                _currentBackupDirectory = _archiveDirectory.CreateSubdirectory( timeStampAsString);

                //If another backup is still in progress (which can occur
                //if the user runs a script and then exits the application
                //before the backup completes, the lock will block until
                //the file IO is done.
                lock (_fileLockObject){
                    //Copy the stuff
                    foreach (var file in _cacheDirectory.GetFiles())
                    {
                        try
                        {
                            var source = file.FullName;
                            var target = Path.Combine(_currentBackupDirectory.FullName, file.Name);

                            // A file can vanish between GetFiles and the copy; skipping it avoids
                            // one IOException per such file.
                            if (File.Exists(source))
                            {
                                File.Copy(source, target);                                
                            }
                        }
                        catch (IOException e)
                        {
                            Log.Error ("There was an error when trying to perform a backup of " + file + ":  " + e);
                        }
                    }
                }
                return timeStamp;
            }
            catch (IOException ioe)
            {
                Log.Error("There was an error when backing up the script result files:  " + ioe);
                return null;
            }
        }

        /// <summary>
        /// This method allows an outside entity to backup a file that was created after
        /// the backup has already happened.
        /// </summary>
        /// <param name="filename"></param>
        public void AddFileToBackup(string filename)
        {
            // Shares the lock with the backup and pruning so a file is not added while the folder
            // is being filled or deleted.
            lock(_fileLockObject)
            {
                try
                {
                    if (!File.Exists(filename))
                    {
                        Log.Error("Cannot add the file '" + filename + "' to the archive folder.  The file doesn't exist!");
                        return;
                    }
                    // Only the most recent backup folder receives late files; before any backup
                    // there is nowhere to put them.
                    if (_currentBackupDirectory == null)
                    {
                        Log.Warn("Cannot add the file '" + filename + "' to the archive folder because no backup has happened yet");
                        return;
                    }
                    FileInfo fileInfo = new FileInfo(filename);
                    String target = Path.Combine(_currentBackupDirectory.FullName, fileInfo.Name);
                    // Existing archive copies are never overwritten, so the first version captured
                    // wins.
                    if (!File.Exists(target))
                    {
                        File.Copy(filename, target);
                    }
                    else {
                        Log.Warn("Not backing up the file '" + filename + "' because it's already in the archive folder. ('" + target + "')");                        
                    }
                    
                }
                catch (IOException e)
                {
                    Log.Error("There was an error when trying to add a file to the archive folder " + filename + ":  " + e);
                }
            }
        }
        #endregion

        #region Helper Methods

        private void ScriptRunningStateChange()
        {
            // While the core is being torn down there is no state to read, so a backup is taken
            // unconditionally and BackupComplete is not raised.
            if (_core == null || _core.StateManager == null || _core.StateManager.ScriptRunningStateMachine == null)
            {
                Log.Warn("The script running state machine's state has changed, but the application appears to be shutting down.  Backing up before exit...");
                var ts = PerformBackup();
                if (ts.HasValue)
                {
                    SetLastCompletionTimeByScriptName(ts.Value);
                }
                return;
            }

            // True means scripts are still running; only the transition to false triggers the
            // archive.
            if (_core.StateManager.ScriptRunningStateMachine.State)
            {
                return;
            }

            var timestamp = PerformBackup();
            if (timestamp.HasValue)
            {
                SetLastCompletionTimeByScriptName(timestamp.Value);
                BackupComplete(timestamp.Value);
            }
            CheckForOutdatedArchiveFolders();
        }

        /// <summary>
        /// Only a run whose results show a script file and no Aborted element counts as a
        /// completion.
        /// </summary>
        private void SetLastCompletionTimeByScriptName(long timestamp) {
            var scriptResult = ParseScriptFile(timestamp);
            if (scriptResult != null && scriptResult.ScriptFile != null &&
                scriptResult.ScriptStatus == ScriptResult.ScriptStatusEnum.Finished) {
                SetLastScriptCompletionTime(scriptResult.ScriptFile, timestamp);
            }
        }

        private ScriptResult ParseScriptFile(long timestamp) {
            try {
                var scriptResult = new ScriptResult();
                // Reads the result file from the archive just written, not from the live cache, so
                // it matches the timestamp passed in.
                string file = Path.Combine(Path.Combine(_archiveDirectory.FullName, timestamp.ToString()), "filteredtestrun.xml");
                if (!File.Exists(file)) {
                    Log.Debug("File " + file + " does not exist");
                    return null;
                }
                XElement xDoc;
                // DTDs are ignored and no resolver is set, so loading never fetches external
                // entities.
                var readerSettings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
                using (var reader = XmlReader.Create(file, readerSettings))
                {
                    xDoc = XElement.Load(reader);
                }
                var scriptFileElement =
                    xDoc.Elements().Where(e => e.Name.LocalName == "DiagInfo")
                        .Elements()
                        .Where(e => e.Name.LocalName == "Tests")
                        .Elements()
                        .Where(e => e.Name.LocalName == "ScriptFile")
                        .FirstOrDefault();
                var isAbortedElement =
                    xDoc.Elements().Where(e => e.Name.LocalName == "DiagInfo")
                        .Elements()
                        .Where(e => e.Name.LocalName == "Tests")
                        .Elements()
                        .Where(e => e.Name.LocalName == "Aborted")
                        .FirstOrDefault();
                if (scriptFileElement == null) {
                    Log.Debug("ScriptFile element does not exist in " + file + " file");
                    return null;
                }
                // The mere presence of an Aborted element marks the run aborted, whatever its
                // content.
                if (isAbortedElement != null) {
                    Log.Debug("Script is aborted for " + file + " file");
                    scriptResult.ScriptStatus = ScriptResult.ScriptStatusEnum.Aborted;
                }
                else {
                    scriptResult.ScriptStatus = ScriptResult.ScriptStatusEnum.Finished;
                }
                scriptResult.ScriptFile = scriptFileElement.Value;
                return scriptResult;
            }
            catch (Exception e) {
                Log.Error("Exception in ParseScriptFileName: "+e.ToString());
                return null;
            }
        }
        /// <summary>
        /// Iterates through all the subfolders in the archive parent folder and
        /// compares the unix timestamp to the current time.  If the maximum archive age
        /// is reached, the subfolder is removed.
        /// </summary>
        public void CheckForOutdatedArchiveFolders(long unixTimestamp = 0)
        {
            // Zero means "now"; tests or callers can pass a fixed time to decide which folders
            // count as old.
            if (unixTimestamp == 0) {
                unixTimestamp = (long)(DateTime.UtcNow - UnixEpoch).TotalSeconds;
            }
            _archiveDirectory.Refresh();
            if (!_archiveDirectory.Exists)
            {
                return;
            }
            lock (_fileLockObject){
                foreach (var dirInfo in _archiveDirectory.GetDirectories())
                {
                    try
                    {
                        long archiveTimestamp;
                        // Folders not named by a number are left in place and reported on every
                        // pass.
                        if (!long.TryParse(dirInfo.Name, out archiveTimestamp))
                        {
                            Log.Error("Could not parse a cache archive folder as numeric:  " + dirInfo.FullName);
                            continue;
                        }

                        // Strictly older than the limit is deleted, e.g. with 30 days a folder
                        // 2592001 seconds old goes, one 2592000 seconds old stays.
                        if (unixTimestamp - archiveTimestamp > _maxArchiveAge.TotalSeconds)
                        {
                            dirInfo.Delete(true);
                        }
                    }
                    catch (IOException ioe)
                    {
                        Log.Error("There was an error when trying to delete the script archive folder " + dirInfo.FullName + ":  " + ioe);
                    }
                }
            } 
            
        }

        #endregion

        #region
        class ScriptResult {
            public enum ScriptStatusEnum {

                Aborted,
                Finished
            }

            public String ScriptFile { get; set; }
            public ScriptStatusEnum ScriptStatus { get; set; }
        }
        #endregion


    }
}
