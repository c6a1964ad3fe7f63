using System;
using PelviMex.Internet;

namespace PelviMex.AddOn
{
    /// <summary>
    /// Helper to access user setting data
    /// </summary>
    public class TrackingUserSettingData
    {
        /// <summary>
        /// Wheather or not we have tracking data enabled
        /// </summary>
        public Boolean TrackUsageData { get; set; }

        /// <summary>
        /// Wheather marketing pages are to be downloaded.
        /// </summary>
        public Boolean DownloadMarketingContent { get; set; }

        /// <summary>
        /// Internet upload level
        /// </summary>
        public InternetAccessUploadLevel UploadData { get; set; }

        /// <summary>
        /// Wheather support pages are to be downloaded.
        /// </summary>
        public Boolean DownloadSupportContent { get; set; }

        /// <summary>
        /// Internet download level.
        /// </summary>
        public InternetAccessDownloadLevel DownloadContent { get; set; }

        /// <summary>
        /// Toolbar enabled
        /// </summary>
        public Boolean ToolbarEnabled { get; set; }

        /// <summary>
        /// Monthly scan enabled
        /// </summary>
        public Boolean MonthlyScanEnabled { get; set; }

        /// <summary>
        /// Constructor.
        /// </summary>
        public TrackingUserSettingData() {}
    }
}
