using System;

namespace PelviMex.Utility
{
    /// <summary>
    /// Archives script results and keeps the archive tidy.
    /// </summary>
    public interface ICacheArchiveAgent
    {
        void SetLastScriptCompletionTime(string scriptName, long timeStamp);

        long? GetLastScriptCompletionTime(string scriptName);

        event Action<long> BackupComplete;

        void StartMonitoring();

        long? PerformBackup();

        void AddFileToBackup(string filename);

        void CheckForOutdatedArchiveFolders(long unixTimestamp = 0);
    }

    /// <summary>
    /// Thread-safe copies of files and folders.
    /// </summary>
    public interface IUtilityProvider
    {
        void CopyFileThreadSafe(string sourceFileName, string destFileName, bool overwrite);

        void CopyDirectoryThreadSafe(string sourceDirName, string destDirName, bool overwrite);
    }
}
