using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Truck.Unity.Configuration.Lib.Updates.Interfaces;

namespace Truck.Unity.Configuration.Lib.Updates.Business
{
    /// <summary>
    /// Stand-in for the update server (stubs/UpdateServer): the update source for the Check for
    /// updates window. The maker's update server is not known, so the folder "Updates" beside the
    /// program stands in for it: plug-in packages are Plugins_&lt;version&gt;.zip, TruckManager installers TruckManager_&lt;version&gt;.exe. Installing
    /// copies the newest package: plug-ins into the plug-in folder (the window unpacks them
    /// there), the installer into the program's data folder, from where it runs as TruckManager
    /// closes.
    /// </summary>
    public class UpdateHelper : IUpdateHelper
    {
        private const string PluginPackage = "Plugins_";
        private const string ApplicationPackage = "TruckManager_";
        private static readonly string SourcePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Updates");

        public Version CheckPluginUpdate(Version currentVersion)
        {
            return Newer(GetLatest(PluginPackage, ".zip"), currentVersion);
        }

        public Version CheckApplicationUpdate(Version currentVersion)
        {
            return Newer(GetLatest(ApplicationPackage, ".exe"), currentVersion);
        }

        public void InstallLatestPluginPackage(Action<DownloadStatus, int> progress, ref bool cancelled)
        {
            Copy(GetLatest(PluginPackage, ".zip"), FileUnity.PluginPath, progress, ref cancelled);
        }

        public void InstallLatestApplicationPackage(Action<DownloadStatus, int> progress, ref bool cancelled)
        {
            Copy(GetLatest(ApplicationPackage, ".exe"), FileUnity.DataRootPath, progress, ref cancelled);
        }

        public void RunApplicationPackage()
        {
            var latest = GetLatest(ApplicationPackage, ".exe");
            if (latest != null)
            {
                Process.Start(Path.Combine(FileUnity.DataRootPath, Path.GetFileName(latest.Item2)));
            }
        }

        private static Version Newer(Tuple<Version, string> latest, Version currentVersion)
        {
            return latest != null && (currentVersion == null || latest.Item1 > currentVersion) ? latest.Item1 : null;
        }

        /// <summary>
        /// The newest package of one kind as (version, path); null when there is none.
        /// </summary>
        private static Tuple<Version, string> GetLatest(string prefix, string extension)
        {
            if (!Directory.Exists(SourcePath)) return null;
            return Directory.GetFiles(SourcePath, prefix + "*" + extension)
                .Select(file =>
                {
                    Version version;
                    var name = Path.GetFileNameWithoutExtension(file).Substring(prefix.Length);
                    return Version.TryParse(name, out version) ? Tuple.Create(version, file) : null;
                })
                .Where(item => item != null)
                .OrderByDescending(item => item.Item1)
                .FirstOrDefault();
        }

        /// <summary>
        /// Copies in blocks, reporting the percentage; a cancel stops it and removes the part
        /// copied.
        /// </summary>
        private static void Copy(Tuple<Version, string> package, string targetDirectory, Action<DownloadStatus, int> progress, ref bool cancelled)
        {
            if (package == null)
            {
                Logger.Error(Logger.TruckManager, "No update package in " + SourcePath);
                progress(new DownloadStatus { Cancelled = true }, 0);
                return;
            }
            var target = Path.Combine(targetDirectory, Path.GetFileName(package.Item2));
            using (var source = File.OpenRead(package.Item2))
            using (var destination = File.Create(target))
            {
                var buffer = new byte[81920];
                int read;
                while ((read = source.Read(buffer, 0, buffer.Length)) > 0)
                {
                    if (cancelled)
                        break;
                    destination.Write(buffer, 0, read);
                    progress(new DownloadStatus(), (int)(destination.Length * 100 / Math.Max(1, source.Length)));
                }
            }
            if (cancelled)
            {
                File.Delete(target);
                progress(new DownloadStatus { Cancelled = true }, 0);
                return;
            }
            progress(new DownloadStatus { Done = true }, 100);
        }
    }
}
