/*
 * Forwards background downloader completion and error callbacks to subscribers as events; each
 * event starts with an empty delegate, so raising it needs no null check.
 */
using PelviMex.Internet;

namespace PelviMex.State
{
    public class CallBackHandler : IBackgroundDownloaderCallback
    {
		public event ExecuteOperationDelegate downloadComplete = delegate { };

		public event ExecuteOperationDelegate downloadError = delegate { };

        public void OnDownloadComplete()
        {
            downloadComplete();
        }

        public void OnDownloadError()
        {
            downloadError();
        }
    }
}
