using System;
using System.IO;
using System.Net;
using System.Threading;

namespace PelviMex.Internet
{
	/// <summary>
	/// Downloads each file on a background thread of its own and tells the callback how it ended.
	/// </summary>
	sealed class BackgroundDownloader : IBackgroundDownloader
	{
		private static readonly ILog Log = Core.Instance.GetLogger(typeof(BackgroundDownloader));

		public Guid StartDownload(string url, string destinationPath, IBackgroundDownloaderCallback callback)
		{
			Guid id = Guid.NewGuid();
			// A background thread does not keep the process alive at exit.
			Thread thread = new Thread(() => Download(id, url, destinationPath, callback))
			{
				IsBackground = true
			};
			thread.Start();
			return id;
		}

		private static void Download(Guid id, string url, string destinationPath, IBackgroundDownloaderCallback callback)
		{
			try
			{
				Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(destinationPath)));
				using (WebClient client = new WebClient())
				{
					client.DownloadFile(url, destinationPath);
				}
			}
			catch (Exception e)
			{
				Log.Error("Download " + id + " of " + url + " failed: " + e.Message);
				callback.OnDownloadError();
				return;
			}
			// Called outside the try, so a failing completion handler is not reported as a
			// download error.
			callback.OnDownloadComplete();
		}
	}
}
