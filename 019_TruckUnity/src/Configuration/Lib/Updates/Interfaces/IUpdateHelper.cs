using System;

namespace Truck.Unity.Configuration.Lib.Updates.Interfaces
{
    /// <summary>
    /// Checks for and installs newer plugin packages and TruckManager versions.
    /// </summary>
    public interface IUpdateHelper
    {
        /// <summary>
        /// The newest plugin package version when it is newer than currentVersion, else null.
        /// </summary>
        Version CheckPluginUpdate(Version currentVersion);

        /// <summary>
        /// The newest TruckManager version when it is newer than currentVersion, else null.
        /// </summary>
        Version CheckApplicationUpdate(Version currentVersion);

        /// <summary>
        /// Downloads the newest plugin package; progress reports the status and percent, and a
        /// cancelled flag set while it runs stops the download.
        /// </summary>
        void InstallLatestPluginPackage(Action<DownloadStatus, int> progress, ref bool cancelled);

        /// <summary>
        /// Downloads the newest TruckManager installer, as InstallLatestPluginPackage.
        /// </summary>
        void InstallLatestApplicationPackage(Action<DownloadStatus, int> progress, ref bool cancelled);

        /// <summary>
        /// Starts the TruckManager installer that InstallLatestApplicationPackage downloaded.
        /// </summary>
        void RunApplicationPackage();
    }

    /// <summary>
    /// State of a download as reported with its progress.
    /// </summary>
    public class DownloadStatus
    {
        public bool Done { get; set; }

        public bool Cancelled { get; set; }
    }
}
