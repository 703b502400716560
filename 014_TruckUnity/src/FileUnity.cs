/*
 * Resolves the folders where the program keeps its data, all under a publisher and application
 * folder in the machine-wide application data directory, and answers questions about plugin
 * folders on disk. Each path property combines its folder name with DataRootPath and creates the
 * folder on first read, so callers can write into the returned path without checking.
 * PluginWorkingPath also seeds a new working folder with StyleConfig.xml from the application
 * directory. ExistFile and ExistFileForImport scan PluginPath for folders named by type and
 * version joined with an underscore.
 */
using System;
using System.IO;
using System.Linq;

// ReSharper disable once CheckNamespace
namespace Truck.Unity
{
    /// <summary>
    /// 文件处理类
    /// </summary>
    public static class FileUnity
    {
        private static readonly string _discoveryClient = "DiscoveryClient";
        private const string IconDirName = "Icon";
        private const string Publisher = "TORBETOR Broadcast Equipment";
        private const string ApplicationName = "TruckManager";
        private const string PluginDirName = "Plugins";
        private const string PluginWorkingDirectory = "WorkingDirectory"; 
        private const string ConfigurationDirName = "Configurations";
        private const string WizardConfiguationDirName = "Wizard";

        /// <summary>
        /// Computed once at type initialization; the folder itself is created only when
        /// DataRootPath is read.
        /// </summary>
        private static readonly string _dataRootPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), Publisher, ApplicationName);

        public static string DataRootPath
        {
            get
            {
                if (!Directory.Exists(_dataRootPath))
                {
                    Directory.CreateDirectory(_dataRootPath);
                }
                return _dataRootPath;
            }
        }

        public static string IconPath
        {
            get
            {
                string tempPath = Path.Combine(DataRootPath, IconDirName);
                if (!Directory.Exists(tempPath))
                {
                    Directory.CreateDirectory(tempPath);
                }
                return tempPath;
            }
        }

        public static string PluginPath
        {
            get
            {
                string tempPath = Path.Combine(DataRootPath, PluginDirName);
                // The existence check and the creation run under LockObject, one thread at a time.
                lock (LockObject)
                {
                    if (!Directory.Exists(tempPath))
                    {
                        Directory.CreateDirectory(tempPath);
                    }
                }

                return tempPath;
            }
        }

        public static string ConfigurationPath
        {
            get
            {
                string tempPath = Path.Combine(DataRootPath, ConfigurationDirName);
                if (!Directory.Exists(tempPath))
                {
                    Directory.CreateDirectory(tempPath);
                }
                return tempPath;
            }
        }

        public static string WizardConfigurationPath
        {
            get
            {
                string tempPath = Path.Combine(DataRootPath, WizardConfiguationDirName);
                if (!Directory.Exists(tempPath))
                {
                    Directory.CreateDirectory(tempPath);
                }
                return tempPath;
            }
        }

        public static string XmlPath
        {
            get
            {
                string tempPath = Path.Combine(DataRootPath, "XML");
                if (!Directory.Exists(tempPath))
                {
                    Directory.CreateDirectory(tempPath);
                }
                return tempPath;
            }
        }

        public static string PluginWorkingPath
        {
            get
            {
                var tempPath = Path.Combine(PluginPath, PluginWorkingDirectory);
                if (!Directory.Exists(tempPath))
                {
                    Directory.CreateDirectory(tempPath);
                    var sourceStlyeConfig = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"StyleConfig.xml");
                    var destStyleConfig = Path.Combine(tempPath, @"StyleConfig.xml");
                    // The style file is copied only when the folder is first created; File.Copy
                    // throws if the source is absent from the application directory.
                    File.Copy(sourceStlyeConfig, destStyleConfig);
                }
                return tempPath;
            }
        }

        public static string DiscoveryClientPath
        {
            // Unlike the other paths, this one depends on the process's current directory, which
            // can change at run time, and the folder is not created.
            get { return Path.Combine(Environment.CurrentDirectory, _discoveryClient); }
        }

        public static void DeleteFileSizeIsZero(string fileName)
        {
            // A missing file is left alone and a file with content is kept; only an existing empty
            // file is deleted.
            if (!Exists(fileName)) return;
            if (FileSizeIsZero(fileName))
            {
                File.Delete(fileName);
            }
        }

        public static bool FileSizeIsZero(string fileName)
        {
            // A missing file counts as empty and returns true.
            if (!Exists(fileName)) return true;

            var objFileInfo = new FileInfo(fileName);// 获取文件信息
            return (objFileInfo.Length == 0);
        }

        public static bool Exists(string fileName)
        {
            return File.Exists(fileName);
        }

        /// <summary>
        /// Lock shared by PluginPath. All static fields are initialized before any member of the
        /// class runs, so this one is set even though it is declared after its first use.
        /// </summary>
        private static readonly object LockObject = new object();
        /// <summary>
        /// Synchronized on a static method locks on the FileUnity type, so this method and
        /// ExistFileForImport never run at the same time.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public static Tuple<bool, string, string> ExistFile(string type, string version)
        {
            string directoryName = string.Format("{0}_{1}", type, version);
            return Directory.GetDirectories(PluginPath)
                .Where(item => item.Contains(directoryName))
                .Any(s => Directory.GetFiles(s).Any(item => item.Contains(directoryName)))
                ? new Tuple<bool, string, string>(true, version, type)
                : new Tuple<bool, string, string>(false, version, type);
        }

        /// <summary>
        /// 解决磁盘中有多个版本插件文件的问题，需要动态计算最大版本，追加该方法
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public static Tuple<bool, string, string> ExistFileForImport(string type, string version = "1.0.0.0")
        {
            // Collects the names of plugin folders that start with type and hold at least one file
            // whose name also starts with type.
            var pluginInfo = new DirectoryInfo(PluginPath).GetDirectories().Where(item => item.Name.StartsWith(type))
                .Where(directoryInfo => directoryInfo.GetFiles().Any(item => item.Name.StartsWith(type)))
                .Select(t => t.Name).ToList();

            if (!pluginInfo.Any())
            {
                return new Tuple<bool, string, string>(false, version, type);
            }
            // An exact version match takes precedence over picking the highest, and the requested
            // version is returned as given.
            if (pluginInfo.Any(item => item.Contains(version)))
            {
                return new Tuple<bool, string, string>(true, version, type);
            }
            try
            {
                var maxVersions = pluginInfo.Select(t => new Version(t.Substring(t.LastIndexOf("_", StringComparison.Ordinal) + 1))).ToList();
                string[] plugin = pluginInfo[maxVersions.IndexOf(maxVersions.Max())].Split('_');
                return new Tuple<bool, string, string>(true, plugin[1], plugin[0]);
            }
            catch (Exception ex)
            {
                Logger.Error(Logger.TruckManager, "ExistFile error,[Get max version],Tuple<bool, string, string> ExistFile(string type)", ex);
                // If any suffix is not a valid version, the first folder found is used instead.
                string[] plugin = pluginInfo[0].Split('_');
                return new Tuple<bool, string, string>(true, plugin[1], plugin[0]);
            }
        }
    }
}
