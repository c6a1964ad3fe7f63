using System;

namespace PelviMex.Internet
{
    /// <summary>
    /// What the user allows the application to download and upload.
    /// </summary>
    public interface IAccess
    {
        InternetAccessDownloadLevel DownloadLevelAllowed { get; }

        bool IsConnected { get; }

        InternetAccessUploadLevel UploadLevelAllowed { get; }

        event InternetAccessChangedDelegate DownloadLevelChanged;
    }

    /// <summary>
    /// Downloads files on a thread of its own.
    /// </summary>
    public interface IBackgroundDownloader
    {
        /// <summary>
        /// Starts downloading url to destinationPath and returns the download's id; the callback
        /// is told when the download completes or fails.
        /// </summary>
        Guid StartDownload(string url, string destinationPath, IBackgroundDownloaderCallback callback);
    }

    public interface IBackgroundDownloaderCallback
    {
        event ExecuteOperationDelegate downloadComplete;

        event ExecuteOperationDelegate downloadError;

        void OnDownloadComplete();

        void OnDownloadError();
    }

    public interface IInternet
    {
        IAccess Access { get; }

        IBackgroundDownloader BackgroundDownloader { get; }
    }

    public delegate void InternetAccessChangedDelegate();

    public enum InternetAccessDownloadLevel
    {
        Offline,
        Internet
    }

    public enum InternetAccessUploadLevel
    {
        None,
        ScriptletEvents,
        HashInformation,
        Unlimited
    }
}
