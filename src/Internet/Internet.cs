/*
 * Provides the internet interface. Internet builds one Access and one BackgroundDownloader when it
 * is constructed. Access turns the InternetAccess settings into a download level, a connected flag
 * and an upload level, and it raises DownloadLevelChanged from an observer it registers with
 * InternetAccess in its constructor.
 */
using meldanix.models.properties;
namespace PelviMex.Internet
{
	sealed class Internet : IInternet
	{
		internal Internet()
		{
			this.Access = new Access();
			this.BackgroundDownloader = new BackgroundDownloader();
		}

		#region Implementation of IInternet

		public IAccess Access
		{
			get; private set;
		}

		public IBackgroundDownloader BackgroundDownloader
		{
			get; private set;
		}

		#endregion
	}

	sealed class Access : IAccess
	{
		#region Construction

		public Access()
		{
			InternetAccessChangedDelegate realDelegate = new InternetAccessChangedDelegate(delegate()
			{
				// Checks for subscribers because the observer is registered before anyone can
				// subscribe, and it may fire while none are attached.
				if ((null != DownloadLevelChanged))
				{
					DownloadLevelChanged();
				}
			});
			InternetAccess.RegisterIsAllowedObserver(realDelegate);
		}

		#endregion

		#region Implementation of IAccess

		public InternetAccessDownloadLevel DownloadLevelAllowed
		{
			get
			{
				return InternetAccess.IsAllowed ? InternetAccessDownloadLevel.Internet : InternetAccessDownloadLevel.Offline;
			}
		}

		public bool IsConnected
		{
			get
			{
				// Connected means only that downloads are allowed, and it is derived from the same
				// InternetAccess.IsAllowed flag.
				return (InternetAccessDownloadLevel.Offline == DownloadLevelAllowed) ? false : true;
			}
		}

		public InternetAccessUploadLevel UploadLevelAllowed
		{
			get
			{
				// Maps each InternetAccess upload level to its public counterpart: Safe becomes
				// ScriptletEvents and SearchData becomes HashInformation. Any other value gives
				// None.
				switch (InternetAccess.UploadLevelAllowed)
				{
					case InternetAccess.UploadLevel.None:
						return InternetAccessUploadLevel.None;
					case InternetAccess.UploadLevel.Safe:
						return InternetAccessUploadLevel.ScriptletEvents;
					case InternetAccess.UploadLevel.SearchData:
						return InternetAccessUploadLevel.HashInformation;
					case InternetAccess.UploadLevel.Unlimited:
						return InternetAccessUploadLevel.Unlimited;
					default:
						return InternetAccessUploadLevel.None;
				}
			}
		}

		public event InternetAccessChangedDelegate DownloadLevelChanged;

		#endregion
	}
}
