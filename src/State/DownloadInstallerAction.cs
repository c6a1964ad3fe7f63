/*
 * Starts the installer download for the manager passed in. When called on the UI thread, it hands
 * the work to one shared background thread, which re-enters Execute to begin the download through
 * the background downloader. The worker reference and its lock are static, so the single-worker
 * check and StopBackgroundWork apply across every instance.
 */
using System.Threading;
using PelviMex.Actions;
using PelviMex.Internet;

namespace PelviMex.State
{
    public class DownloadInstallerAction : IAction
    {
        private static readonly ILog Log = Core.Instance.GetLogger(typeof(DownloadInstallerAction));
        /// <summary>
        /// Guards _workerThread so the check-then-start in Execute and the abort in
        /// StopBackgroundWork cannot interleave.
        /// </summary>
        private static readonly object WorkerLock = new object();
        private readonly SupportAssistAgentManager _manager;
        private static Thread _workerThread;

        public static void StopBackgroundWork()
        {
            lock (WorkerLock)
            {
                // Nothing to stop when no worker was ever started or it has already finished.
                if (_workerThread == null
                   || !_workerThread.IsAlive)
                {
                    return;
                }

                _workerThread.Abort();
            }
        }

        public DownloadInstallerAction(SupportAssistAgentManager manager)
        {
            _manager = manager;
        }

        public void Execute()
        {
            // When this flag is false, Execute starts a thread running Execute again and returns;
            // that thread takes the else branch when the flag reads true there.
            if(!Core.Instance.UISynchronization.IsCurrentThreadNotTheUIThread)
            {
                lock (WorkerLock)
                {

                    // Only a worker still running makes this call return without starting another.
                    if (_workerThread != null && _workerThread.IsAlive)
                    {
                        // worker thread already in progress
                        return;
                    }

                    // IsBackground keeps this thread from holding the process open at shutdown.
                    _workerThread = new Thread(Execute)
                    {
                        IsBackground = true
                    };
                    _workerThread.Start();
                }
            }
            else
            {
                // A null or empty URL returns before IsDownloading is set.
                if (string.IsNullOrEmpty(_manager.UrlToDownloadInstaller))
                {
                    Log.Debug("SupportAssistAgent Installer url could not be resolved");
                    return;
                }

                _manager.IsDownloading = true;
                Log.Debug("Beginning Support Assist Installer download...");

                // DownloadGuid stores the value returned by StartDownload.
                _manager.DownloadGuid = Core.Instance.Internet.BackgroundDownloader.StartDownload(_manager.UrlToDownloadInstaller, _manager.InstallerPath, _manager.DownloadCallBackHandler);
            }
        }

        public string HeaderString { get; private set; }

        public bool CanExecute()
        {
            return true;
        }
    }
}
