/*
 * Downloads plugin zip archives over FTP from a device into the local plugin folder, unpacks them
 * and makes sure a main DLL named after plugin type and version is present, and also checks and
 * uploads keyword files to the device. The public DownloadPlugin(CommonData) picks a reachable
 * network card and builds a "type_version" name for each missing product. It then calls the
 * lower-level overload, which coordinates concurrent callers through a shared table of per-plugin
 * statuses before it calls DownloadPluginZip, unzips the archive and runs CheckPluginMainFile.
 * Uploads choose the remote folder and credentials from the major version of the device's first
 * product. The status table lives in the single shared instance and keeps its entries across calls
 * until Dispose clears them.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.IO;
using System.Linq;
using System.Net;
using FluentFTP;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Lib.Base;
using Truck.Model.Configuration;
using Truck.Unity.Configuration.Lib.Exceptions;

namespace Truck.Unity.Configuration.Lib
{
    /// <summary>
    /// Reached through Instance; the private constructor builds the status table and tries to
    /// create the local plugin folder.
    /// </summary>
    public class FtpClientHelper
    {
        #region Fileds
        /// <summary>
        /// A valid keyword line is an id from 1 to 200, an equals sign with optional spaces around
        /// it, then 1 to 12 letters, digits, underscores or whitespace, and nothing more; for
        /// example "12 = ROUTE_A" matches, while "0=A", "05=A" and "201=A" do not.
        /// </summary>
        private const string KeywordPattern = @"(^(([1-9]|[1-9][0-9]|1[0-9][0-9]|200)\s*=\s*(?:[a-zA-Z0-9]|\s|_){1,12})$)";
        /// <summary>
        /// Upper bound on non-blank lines in a keyword file, equal to the largest id the pattern
        /// accepts.
        /// </summary>
        private const int MaxNumberOfKeywordsPerFile = 200;

        /// <summary>
        /// Remote keyword folders: the first is used for major version 14 and below, the second for
        /// any later version.
        /// </summary>
        private const string M14UploadPath = "/C/LSMCE/DATA/KWD";
        private const string M15UploadPath = "/data/kwd/";
        /// <summary>
        /// Fixed credentials that replace the device's stored FTP login when the major version is
        /// 15 or more.
        /// </summary>
        private const string M15Login = "<M15_FTP_LOGIN>";
        private const string M15Password = "<M15_FTP_PASSWORD>";

        private readonly object _downloadLock = new object();
        private static FtpClientHelper _instance;
        /// <summary>
        /// Maps a plugin folder name ("type_version") to its FileDownloadStatus; every caller
        /// shares it, so one thread downloads a given plugin while the others wait for the outcome.
        /// </summary>
        private readonly Hashtable _keys;
        public static FtpClientHelper Instance
        {
            // Created on first access; later accesses return the same object, so every caller
            // shares one status table.
            get { return _instance ?? (_instance = new FtpClientHelper()); }
        }
        #endregion Fileds
               
        #region Constructor
        private FtpClientHelper()
        {
            // The synchronized wrapper covers single reads and writes; check-then-set sequences
            // below also take SyncRoot so they run as one step.
            _keys = Hashtable.Synchronized(new Hashtable());
        
            try
            {
                // A failure here is only logged, so the instance is still built; DownloadPluginZip
                // checks and creates the folder again before each download.
                if (!Directory.Exists(FileUnity.PluginPath))
                    Directory.CreateDirectory(FileUnity.PluginPath);
            }
            catch (Exception exception)
            {
                Logger.Error("TruckManager.log", "Init class LoadPluginUnity error ", exception);
            }
        }
        #endregion Constructor

        #region Members
        /// <summary>
        /// Returns true when every product of the device is either already present locally or
        /// downloaded now. With null device data, no FTP info or no products, isDownload stays
        /// false and the result is false; an exception returns whatever the flags held when it was
        /// thrown.
        /// </summary>
        public bool DownloadPlugin(CommonData dataInfo)
        {
            var isDownload = false;
            var allDownloaded = true;
            try
            {
                // Download all products (plugins) not onto the device/headend
                if (dataInfo != null && dataInfo.DeviceFtpInfo != null && dataInfo.Products.Count > 0)
                {
                    // Products are processed one after another; the lambda's return only skips the
                    // current product, and the network card check is repeated for each missing
                    // plugin.
                    dataInfo.Products.ForEach(item =>
                    {
                        if (PluginIsMissing(item.ProductType, item.ProductVersion))
                        {

                            // A reachable source card is needed only when something actually has
                            // to be downloaded.
                            if (!SetSourceNIC(dataInfo))
                            {
                                Logger.Error("FTPLib.log", string.Format("[{0},{1}]download error, there is no available ip address", item.ProductType, dataInfo.HostName));
                                allDownloaded = false;
                                return;
                            }

                            // A null folder becomes empty so the remote listing and path
                            // combination receive a string.
                            if (string.IsNullOrEmpty(dataInfo.DeviceFtpInfo.FtpDirPath))
                                dataInfo.DeviceFtpInfo.FtpDirPath = "";

                            // Append product version number to product type to get plugin folder name
                            var pluginName = string.Format("{0}_{1}", item.ProductType, item.ProductVersion);

                            isDownload = DownloadPlugin(dataInfo.DeviceFtpInfo.FtpDirPath,
                            pluginName,
                            item.ProductType,
                            dataInfo.DeviceFtpInfo.IPAddress,
                            dataInfo.DeviceFtpInfo.FtpPort,
                            dataInfo.DeviceFtpInfo.FtpLogin,
                            dataInfo.DeviceFtpInfo.FtpPassword);
                            // isDownload holds only the last product's result, so failures are
                            // also collected here; products A failed and B succeeded give
                            // isDownload true but allDownloaded false, and the method returns
                            // false.
                            allDownloaded &= isDownload;

                        }
                        else
                        {
                            isDownload = true;
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                Logger.Error("FTPLib.log", "download error", ex);
            }
            return isDownload && allDownloaded;
        }

        /// <summary>
        /// Returns true only when the plugin's status ends as Succeed. The first caller for a name
        /// takes the token by adding InProgress, and a caller that finds InProgress polls once a
        /// second until the status changes. It returns true on Succeed or takes over the download
        /// on Failed.
        /// </summary>
        public bool DownloadPlugin(string remotePath, string pluginName, string pluginType, string ftpIp, string port,
            string login, string password)
        {
            try
            {
                bool isProgress = false;

                // Determine whether a download is already in progress or someone is waiting for the download
                lock (_keys.SyncRoot)
                {
                    // Check and insert run under SyncRoot so two threads cannot both add the same
                    // key, which Hashtable.Add would reject.
                    if (!_keys.ContainsKey(pluginName))
                    {
                        Logger.Info("FTPLib.log", string.Format("Taking token for plugin {0}", pluginName));
                        _keys.Add(pluginName, FileDownloadStatus.InProgress);
                    }
                    else
                    {
                        Logger.Info("FTPLib.log",
                            string.Format("Plugin {0} found in the download list. Checking status {1}",
                                pluginName, _keys[pluginName]));

                        // Check that the download is actually in progress, and not failed
                        isProgress = _keys[pluginName].Equals(FileDownloadStatus.InProgress);
                        // Any status other than InProgress, Succeed included, is reset here, so
                        // this caller goes on to download.
                        if (!isProgress) // A download has been failed for sure before
                            _keys[pluginName] = FileDownloadStatus.InProgress;
                    }
                }

                // Waiting loop if someone already downloading and the plugin hasn't been downloaded yet
                while (isProgress)
                {
                    // Polls without holding the lock; the thread that owns the download changes
                    // the status when it ends.
                    while (_keys[pluginName].Equals(FileDownloadStatus.InProgress))
                    {
                        Thread.Sleep(1000);
                        Logger.Info("FTPLib.log", string.Format(".................{0} wait", pluginName));
                    }

                    lock (_keys.SyncRoot)
                    {
                        Logger.Info("FTPLib.log",
                                string.Format("End of waiting for the plugin {0}. Current status is {1}", pluginName, _keys[pluginName]));

                        // Rechecked under the lock because another waiter may already have reset
                        // Failed to InProgress; then isProgress stays true and this thread waits
                        // again.
                        if (!_keys[pluginName].Equals(FileDownloadStatus.InProgress))
                        {
                            isProgress = false;
                            if (_keys[pluginName].Equals(FileDownloadStatus.Failed))
                                _keys[pluginName] = FileDownloadStatus.InProgress; // Try to download again
                            if (_keys[pluginName].Equals(FileDownloadStatus.Succeed))
                                return true; // Another thread download the plugin successfully, so, good to go
                        }
                    }
                }

                // After downloading when status is in progress or failed
                if (!_keys[pluginName].Equals(FileDownloadStatus.Succeed))
                {
                    // Download the plugin. Direct call to FTP and download
                    var localPath = DownloadPluginZip(remotePath, pluginName, pluginType, ftpIp, port, login, password);

                    // DownloadPluginZip signals failure with an empty string, not an exception.
                    if (!string.IsNullOrEmpty(localPath)) // DownloPlugin return '' is failed
                    {
                        Logger.Info("FTPLib.log", string.Format("[{0},{1}]. local file:{2}", pluginName, ftpIp,
                            localPath));
                        // Extracts into PluginPath/pluginName, the same folder that
                        // PluginIsMissing inspects.
                        if (!localPath.UnZipFile(Path.Combine(FileUnity.PluginPath, pluginName)))  // UnzipFile return false is failed
                        {
                            // Failed => delete file
                            Logger.Error("FTPLib.log", string.Format("[{0},{1}]. unzip plugin files failed", localPath, ftpIp));
                            Directory.Delete(Path.Combine(FileUnity.PluginPath, pluginName));
                            _keys[pluginName] = FileDownloadStatus.Failed;
                            Logger.Error("FTPLib.log", string.Format("[{0},{1}]. delete zip file", pluginName, ftpIp));
                            File.Delete(localPath);
                        }
                        else
                        {
                            // Extraction alone is not enough: the status becomes Succeed only if
                            // the main DLL is found, possibly after CheckPluginMainFile renames
                            // it.
                            var fileDownloadSuccess = CheckPluginMainFile(Path.Combine(FileUnity.PluginPath, pluginName), pluginName, pluginType);
                            _keys[pluginName] = fileDownloadSuccess ? FileDownloadStatus.Succeed : FileDownloadStatus.Failed;
                            Logger.Info("FTPLib.log", fileDownloadSuccess ? string.Format("[{0},{1}]. unzip plugin files success", localPath, ftpIp) : string.Format("[{0},{1}]. unzip plugin files failed", localPath, ftpIp));

                            var deleteSuccess = false;

                            // Tries up to three times (i = 0, 1, 2) to delete the zip; failures
                            // are only logged and leave the status already set unchanged.
                            for (var i = 0; deleteSuccess == false && i <= 2; i++)
                            {
                                try
                                {
                                    Logger.Info("FTPLib.log", string.Format("[{0},{1}]. delete zip file", pluginName, ftpIp));
                                    File.Delete(localPath);
                                    deleteSuccess = true;
                                }
                                catch (Exception exception)
                                {
                                    deleteSuccess = false;
                                    Logger.Error("FTPLib.log", string.Format("Error when trying to delete de plugin's zip file ({0} - {1}) : {2}", pluginName, ftpIp, exception.Message));
                                }
                            }
                        }
                    }
                    else
                    {
                        // Reached when no matching archive was found or its transfer failed.
                        _keys[pluginName] = FileDownloadStatus.Failed;
                        Logger.Error("FTPLib.log",
                            string.Format("[{0},{1}]. download plugin files failed", pluginName, ftpIp));
                    }
                }
            }
            catch (Exception exception)
            {
                // Any exception marks the plugin Failed so that waiting threads stop polling and
                // one of them retries.
                Logger.Error("FTPLib.log", string.Format("[{0},{1}]. download plugin files error:", pluginName, ftpIp), exception);

                // Error
                if (_keys.ContainsKey(pluginName))
                    _keys[pluginName] = FileDownloadStatus.Failed;
            }
            return _keys[pluginName].Equals(FileDownloadStatus.Succeed);
        }

        /// <summary>
        /// A plugin counts as missing when its folder is absent, has no files at its top level, or
        /// lacks the main DLL. The last check may rename a DLL on disk as a side effect.
        /// </summary>
        public bool PluginIsMissing(string productType, string productVersion)
        {
            var pluginName = string.Format("{0}_{1}", productType, productVersion);
            return !Directory.Exists(Path.Combine(FileUnity.PluginPath, pluginName))
                   || !Directory.GetFiles(Path.Combine(FileUnity.PluginPath, pluginName)).Any()
                   || !CheckPluginMainFile(Path.Combine(FileUnity.PluginPath, pluginName), pluginName, productType);
        }

        /// <summary>
        /// Chooses the source network card and returns true when a card answered a ping. A stored
        /// card is pinged only when it is marked unavailable. If that ping fails, or none was
        /// tried, each host card is pinged in turn.
        /// </summary>
        private bool SetSourceNIC(CommonData dataInfo)
        {
            var succeed = false;
            // Ping sourcenic if it has been set only
            if (dataInfo.SourceNicDto != null && !dataInfo.SourceNicDto.IsAvailable)
            {
                succeed = PingUnity.Instance.Ping(dataInfo.SourceNicDto.IPAddress, 1000);
            }

            if (dataInfo.HostNicDtos.Count > 0)
            {
                if (!succeed || dataInfo.HostNicDtos == null)
                {
                    // First host card that answers; if none answers, the stored source card, or
                    // else the first host card, is still copied but marked unavailable below.
                    var hostNicDto = dataInfo.HostNicDtos.FirstOrDefault(dto => PingUnity.Instance.Ping(dto.IPAddress, 1000));
                    if (hostNicDto != null)
                        succeed = true;
                    else
                        hostNicDto = dataInfo.SourceNicDto ?? dataInfo.HostNicDtos[0];

                    // A new object is stored, so setting IsAvailable below does not change the
                    // entry in HostNicDtos.
                    dataInfo.SourceNicDto = new HostNicDto
                    {
                        IPAddress = hostNicDto.IPAddress,
                        DefaultGateway = hostNicDto.DefaultGateway,
                        FriendlyName = hostNicDto.FriendlyName,
                        MACAddress = hostNicDto.MACAddress,
                        SubNetMask = hostNicDto.SubNetMask
                    };
                }
            }
            if (dataInfo.SourceNicDto != null)
            {
                // The outcome is recorded so the next call skips the stored-card ping when it is
                // already marked available.
                dataInfo.SourceNicDto.IsAvailable = succeed;
            }
            return succeed;
        }

        /// <summary>
        /// Uploads a local file to the device's keyword folder under its own file name; unless
        /// overWrite is set, an existing file of that name raises FileExistsException.
        /// </summary>
        public void UploadFile(CommonData device, string sourceFilePath, bool overWrite = false)
        {
            var mVersion = GetMulticamMajorVersionNumber(device);

            var ipAddress = device.DeviceFtpInfo.IPAddress;
            var portNumber = device.DeviceFtpInfo.FtpPort;
            // Major version 15 or later uses the fixed credentials whatever login the device
            // stores.
            var login = mVersion >= 15 ? M15Login : device.DeviceFtpInfo.FtpLogin;
            var password = mVersion >= 15 ? M15Password : device.DeviceFtpInfo.FtpPassword;
            var fileName = Path.GetFileName(sourceFilePath);

            UploadFile(sourceFilePath, fileName, ipAddress, portNumber, login, password, overWrite, mVersion);
        }

        private int GetMulticamMajorVersionNumber(CommonData device)
        {
            foreach (var version in device.Products.Select(product => new Version(product.ProductVersion)))
            {
                return version.Major;
            }

            throw new Exception(
                string.Format(
                    "No product found for the device {0} during the upload of the keyword files",
                    device.HostName));
        }

        /// <summary>
        /// Returns the integer before the first '=', or -1 when '=' is missing, is the first
        /// character, or the prefix is not an integer; int.TryParse allows surrounding spaces, so
        /// "12 = A" gives 12.
        /// </summary>
        private int ExtractIdFromLine(string line)
        {
            var indexOfEquals = line.IndexOf('=');

            if (indexOfEquals <= 0)
                return -1;

            int result;

            return int.TryParse(line.Substring(0, indexOfEquals), out result) ? result : -1;
        }

        /// <summary>
        /// A file is valid when it has at least one and at most 200 non-blank lines, each matching
        /// KeywordPattern, with no id repeated; "1=A", "2=B", "1=C" fails at the third line. Read
        /// errors are logged and rethrown.
        /// </summary>
        public bool CheckKeywordsFileContent(string sourceFilePath)
        {
            try
            {
                using (var sr = new StreamReader(sourceFilePath, Encoding.ASCII))
                {
                    var regex = new Regex(KeywordPattern);
                    var numberOfLinesNotEmpty = 0;
                    var keywordIds = new List<int>();

                    while (!sr.EndOfStream)
                    {
                        var currentLine = sr.ReadLine();
                        if (string.IsNullOrWhiteSpace(currentLine))
                        {
                            continue;
                        }

                        // Duplicates are detected by id, not by the whole line, so "3=A" and "3 =
                        // B" clash.
                        var idFromLine = ExtractIdFromLine(currentLine);

                        if (!regex.Match(currentLine).Success || keywordIds.Contains(idFromLine))
                        {
                            return false;
                        }

                        keywordIds.Add(idFromLine);
                        numberOfLinesNotEmpty++;
                    }

                    // A file with only blank lines returns false here.
                    return numberOfLinesNotEmpty > 0 && numberOfLinesNotEmpty <= MaxNumberOfKeywordsPerFile;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(
                    "FTPLib.log",
                    string.Format(
                        "Errors have been found during the checking of the keywords file '{0}'.",
                        sourceFilePath),
                        ex);

                throw;
            }
        }

        /// <summary>
        /// Opens a client for the device, refuses an existing file unless overWrite is set,
        /// requires the target folder to exist, then streams the local file up; every failure is
        /// thrown to the caller.
        /// </summary>
        private void UploadFile(string sourceFilePath, string fileName, string ipAddress,
            string portNumber, string login, string password, bool overWrite, int mVersion = 14)
        {
            var ftpClient = new FtpClient
            {
                Host = ipAddress,
                Port = int.Parse(portNumber),
                Credentials = new NetworkCredential(login, password),
                EnableThreadSafeDataConnections = false,
                SocketKeepAlive = true,
                ConnectTimeout = 10000,
            };

            try
            {
                var uploadPath = M14UploadPath;

                // Any major version above 14 switches to the later folder.
                if (mVersion > 14)
                {
                    uploadPath = M15UploadPath;
                }

                // Existence is checked with a case-insensitive listing of the folder; with
                // overWrite the check is skipped.
                if (!overWrite && FileExists(uploadPath, fileName, ftpClient))
                {
                    throw new FileExistsException(
                        string.Format("The file '{0}' already exists on the device with IP address '{1}'",
                                      fileName,
                                      ipAddress));
                }

                // The inner catch logs only failures from the folder check onward;
                // FileExistsException goes straight to the finally block.
                try
                {
                    if (!ftpClient.DirectoryExists(uploadPath))
                    {
                        throw new MissingFTPDirectoryException(
                            string.Format(
                                "The directory '{0}' is missing on the server",
                                uploadPath));
                    }

                    using (var file = new FileStream(sourceFilePath, FileMode.Open))
                    {
                        var uploadFilePath = Path.Combine(uploadPath, fileName);

                        using (var outputStream = ftpClient.OpenWrite(uploadFilePath))
                        {
                            if (outputStream == null)
                            {
                                throw new FtpStreamException(
                                    string.Format(
                                        "Cannot create the file '{0}' on the device with IP address '{1}'",
                                        uploadFilePath,
                                        ipAddress));
                            }
                            // Copies in 2048-byte chunks until Read returns 0.
                            var buffer = new byte[2048];

                            var readBytes = file.Read(buffer, 0, 2048);

                            while (readBytes > 0)
                            {
                                outputStream.Write(buffer, 0, readBytes);

                                readBytes = file.Read(buffer, 0, 2048);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error("FTPLib.log", string.Format("The upload of the file '{0}' failed.", fileName), ex);
                    throw;
                }
            }
            finally
            {
                // The client is disposed whether the upload succeeds or throws.
                if (ftpClient != null)
                    ftpClient.Dispose();
            }
        }

        /// <summary>
        /// Returns true when "type_version.dll" exists or "type.dll" could be renamed to that name.
        /// Because of the rename, callers that only check, such as PluginIsMissing, can change
        /// files on disk.
        /// </summary>
        private bool CheckPluginMainFile(string pluginPath, string pluginName, string pluginType)
        {
            // Check RouteRequest_1.0.0.98.dll exists - OK
            if (File.Exists(Path.Combine(pluginPath, pluginName + ".dll")))
                return true;

            // Check RouteRequest.dll exists - rename to RouteRequest_1.0.0.98 - OK
            if (File.Exists(Path.Combine(pluginPath, pluginType + ".dll")))
            {
                File.Move(Path.Combine(pluginPath, pluginType + ".dll"), Path.Combine(pluginPath, pluginName + ".dll"));
                return true;
            }

            return false;
        }

        /// <summary>
        /// Connects, finds the archive on the device, saves it as PluginPath/pluginName.zip and
        /// returns that path. Any failure returns an empty string, and an exception outside the
        /// file transfer also marks the plugin Failed.
        /// </summary>
        private string DownloadPluginZip(string remotePath, string pluginName, string pluginType, string ftpIp,
            string port, string login,
            string password)
        {
            try
            {
                Logger.Info("FTPLib.log", string.Format("[{0}]. Start Ftp download file list " +
                                                                "Open FTP connection" +
                                                                "[{1},{2},{3},{4},{5},{6}]",
                                                                 pluginName,
                                                                 remotePath,
                                                                 pluginType,
                                                                 ftpIp, port, login, "******"));

                if (!Directory.Exists(FileUnity.PluginPath))
                    Directory.CreateDirectory(FileUnity.PluginPath);

                var ftpClient = new FtpClient
                {
                    Host = ftpIp,
                    Port = int.Parse(port),
                    Credentials = new NetworkCredential(login, password),
                    EnableThreadSafeDataConnections = false,
                    SocketKeepAlive = true,
                    ConnectTimeout = 10000,
                };
                try
                {
                    ftpClient.Connect();

                    var pluginFileName = string.Empty;

                    // Prefers "type_version.zip" and falls back to "type.zip"; an empty result
                    // means neither exists.
                    pluginFileName = FilterFolderByPluginName(pluginName, pluginType, remotePath, ftpClient);

                    if (!string.IsNullOrWhiteSpace(pluginFileName))
                    {
                        var localPath = Path.Combine(FileUnity.PluginPath, string.Format("{0}.zip", pluginName));
                        var remoteFilePath = Path.Combine(remotePath, pluginFileName);
                        try
                        {
                            // A transfer failure returns an empty string after DownloadFile's
                            // cleanup; the finally block still disposes the client.
                            DownloadFile(remoteFilePath, localPath, ftpClient);
                        }
                        catch (Exception ex)
                        {
                            Logger.Error("FTPLib.log", string.Format("[{0}][{1}]. Download file {2} failed.", pluginName, ftpIp, localPath), ex);
                            return string.Empty;
                        }
                        return localPath;
                    }
                    // No matching archive: the method falls through and returns an empty string.
                    Logger.Error("FTPLib.log", string.Format("[{0}]. Download plugin error", pluginName));
                }
                finally
                {
                    if (ftpClient != null)
                        ftpClient.Dispose();
                }
            }
            catch (Exception ex)
            {
                _keys[pluginName] = FileDownloadStatus.Failed;
                // The password is written masked in the log.
                Logger.Error("FTPLib.log", "ftp download error:" + string.Format("[{4}][{1}]. local File Path:[{0}]. ftpUserName:{2},ftpPwd:{3}", FileUnity.PluginPath, ftpIp, login, "******", pluginName), ex);
            }
            return string.Empty;
        }

        /// <summary>
        /// Streams the remote file in binary mode in 2048-byte chunks; the local file is created
        /// only after OpenRead returns a stream and the first chunk is read.
        /// </summary>
        private static void DownloadFile(string sourceFilePath, string destinationFilePath, FtpClient ftpClient)
        {
            try
            {
                using (var inputStream = ftpClient.OpenRead(sourceFilePath, FtpDataType.Binary))
                {
                    var buffer = new byte[2048];

                    if (inputStream != null)
                    {
                        var readBytes = inputStream.Read(buffer, 0, 2048);

                        using (var outputStream = new FileStream(destinationFilePath, FileMode.Create))
                        {
                            while (readBytes > 0)
                            {
                                outputStream.Write(buffer, 0, readBytes);

                                readBytes = inputStream.Read(buffer, 0, 2048);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("FTPLib.log", "Download file failed. Delete this file.", ex);
                // Passes the destination to FileUnity.DeleteFileSizeIsZero, then rethrows so
                // DownloadPluginZip returns an empty path.
                FileUnity.DeleteFileSizeIsZero(destinationFilePath);
                throw;
            }
        }

        private static string FilterFolderByPluginName(string pluginName, string pluginType, string remotePath,
            FtpClient ftpClient)
        {
            // This listing only feeds the logged count; each FileExists call below lists the
            // folder again.
            var items = ftpClient.GetListing(remotePath);

            Logger.Info("FTPLib.log",
                string.Format("[{0}]. Ready to  download file lists. File count :{1}", pluginName,
                    items.Count()));

            var fileName = string.Format("{0}.zip", pluginName);
            if (FileExists(remotePath, fileName, ftpClient))
                return fileName;

            fileName = string.Format("{0}.zip", pluginType);
            if (FileExists(remotePath, fileName, ftpClient))
                return fileName;

            return string.Empty;
        }

        private static bool FileExists(string remotePath, string fileName, FtpClient ftpClient)
        {
            // Compares upper-cased names, so case does not matter, and counts only files, so a
            // folder with the same name is ignored.
            return ftpClient.GetListing(remotePath).Any(item => item.Name.ToUpper().Equals(fileName.ToUpper(), StringComparison.InvariantCulture) && item.Type == FtpFileSystemObjectType.File);
        }

        /// <summary>
        /// Clears every status, so the next download of any plugin starts as if none had been
        /// tried; the shared instance itself remains.
        /// </summary>
        public void Dispose()
        {
            _keys.Clear();
        }
        #endregion Members
    }
}
