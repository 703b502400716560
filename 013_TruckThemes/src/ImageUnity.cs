using Truck.Model.Configuration;
using Truck.Unity;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows.Media.Imaging;

namespace Truck.Themes
{
    /// <summary>
    /// this about all image unity utility and operate methods
    /// </summary>
    public static class ImageUnity
    {
        /// <summary>
        /// Names of device types whose image download has started. Entries are never removed, so a
        /// type is fetched at most once per process even if its download fails.
        /// </summary>
        private static readonly List<string> taskList = new List<string>();

        /// <summary>
        /// Callbacks of callers that found a download already running or no image on the server.
        /// They are all invoked after a later download completes, and the list is never cleared, so
        /// they run again on each later successful download.
        /// </summary>
        private static readonly List<Action> actions = new List<Action>();

        /// <summary>
        /// Checked the ftp resource has been existed
        /// </summary>
        /// <param name="ftpUrl">ftpUrl</param>
        /// <param name="usreName">usreName</param>
        /// <param name="pwd">pwd</param>
        /// <returns>resource exist status</returns>
        public static bool CheckFtpExist(Uri ftpUrl, string usreName, string pwd)
        {
            // Only opening the stream proves the path exists; any failure, including wrong
            // credentials or an unreachable server, counts as missing.
            Stream st = null;
            try
            {
                var webClient = new WebClient();
                webClient.Credentials = new NetworkCredential(usreName, pwd);
                using (webClient)
                {
                    st = webClient.OpenRead(ftpUrl);
                }
            }
            catch (Exception)
            {
                return false;
            }

            if (st != null)
            {
                st.Close();
            }

            return true;
        }

        /// <summary>
        /// Load as the async image if resource existed into ftp
        /// </summary>
        /// <param name="data">device models include device image path into ftp</param>
        /// <param name="action">ui thread action : ui need do something</param>
        public static void LoadDeviceIconAsync(CommonData data, Action action)
        {
            try
            {
                // Check the resource path on local has been existed
                var path = Path.Combine(FileUnity.IconPath, "device");
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }

                // Media carousels are cached under their device family, while the FTP path below
                // still uses the device type.
                var imagePath = Path.Combine(path, string.Format("{0}.png", data.CustomDeviceType == DeviceType.MPC ? data.DeviceFamily : data.DeviceType));

                // the resource has been existed on local
                if (FileUnity.Exists(imagePath) && !FileUnity.FileSizeIsZero(imagePath))
                {
                    // A zero-size file is treated as absent, so an empty leftover from a failed
                    // download is fetched again.
                    action.Invoke();
                }
                else
                {
                    // the resource has not been existed on local, we need load it from online
                    if (data.IsOnline)
                    {
                        var deviceFtpInfo = data.DeviceFtpInfo;
                        var ftpUrl = new Uri(string.Format(
                            "ftp://{0}:{1}/{2}",
                            deviceFtpInfo.IPAddress,
                            deviceFtpInfo.FtpPort,
                            deviceFtpInfo.FtpDirPath + "/" + data.DeviceType + ".png"));

                        // Check the task list, if existed same device resource downloading, then don't download again
                        // Check the ftp resource path, if do not existed ftp path, then don't download it
                        var hasExisted = taskList.Any(x => x.Equals(data.DeviceType));
                        // The existence check is a blocking FTP call made before the asynchronous
                        // download starts.
                        if (hasExisted || !CheckFtpExist(ftpUrl, deviceFtpInfo.FtpLogin, deviceFtpInfo.FtpPassword))
                        {
                            // The action is deferred rather than dropped, so the caller still gets
                            // a callback once any download finishes.
                            actions.Add(action);
                        }
                        else
                        {
                            // Marked before the download starts so a second call for the same type
                            // does not start a second download.
                            taskList.Add(data.DeviceType);
                            var webClient = new WebClient();
                            webClient.Credentials = new NetworkCredential(data.DeviceFtpInfo.FtpLogin, data.DeviceFtpInfo.FtpPassword);
                            using (webClient)
                            {
                                webClient.DownloadFileCompleted += (_o, _e) =>
                                {
                                    // On a failed download neither this action nor the deferred
                                    // ones run, and the type stays in the task list.
                                    if (_e.Error == null)
                                    {
                                        // This runs on the completion callback of the web client
                                        // rather than on the caller's thread, so the action must
                                        // marshal any UI work itself.
                                        action.Invoke();
                                        actions.ForEach(x => x.Invoke());
                                    }
                                };

                                webClient.DownloadFileAsync(ftpUrl, imagePath);
                            }
                        }
                    }
                    else
                    {
                        // An offline device gets its callback at once and must fall back to the
                        // built-in image.
                        action.Invoke();
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Load image as the BitmapImage
        /// </summary>
        /// <param name="data">device item data</param>
        /// <returns>as the BitmapImage</returns>
        public static BitmapImage LoadDeviceIcon(CommonData data)
        {
            try
            {
                var path = Path.Combine(FileUnity.IconPath, "device");
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }

                var imagePath = Path.Combine(path, data.DeviceType + ".png");
                // Unlike the asynchronous loader, a zero-size file counts as present here; the
                // load then returns null rather than downloading again.
                if (File.Exists(imagePath))
                {
                    return LoadIconByPath(imagePath);
                }
                if (!data.IsOnline)
                {
                    return GetDefaultDeviceImage(data.DeviceType);
                }

                var webClient = new WebClient();
                webClient.Credentials = new NetworkCredential(data.DeviceFtpInfo.FtpLogin, data.DeviceFtpInfo.FtpPassword);
                using (webClient)
                {
                    var deviceFtpInfo = data.DeviceFtpInfo;
                    var ftpUrl = new Uri(string.Format(
                        "ftp://{0}:{1}/{2}",
                        deviceFtpInfo.IPAddress,
                        deviceFtpInfo.FtpPort,
                        deviceFtpInfo.FtpDirPath + "/" + data.DeviceType + ".png"));

                    // Blocks the calling thread until the FTP download finishes; any failure makes
                    // the method return null.
                    webClient.DownloadFile(ftpUrl, imagePath);

                    return LoadIconByPath(imagePath);
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Load product image by file
        /// </summary>
        /// <param name="productType">productType</param>
        /// <param name="productversion">productversion</param>
        /// <returns>as the BitmapImage</returns>
        public static BitmapImage LoadIconByProduct(string productType, string productversion)
        {
            try
            {
                var path = Path.Combine(FileUnity.IconPath, "product");
                var file = string.Format("{0}-{1}.png", productType, productversion);
                file = Path.Combine(path, file);
                return LoadIconByPath(file);
            }
            catch (Exception)
            {
            }

            return null;
        }

        /// <summary>
        /// Save the image of product information
        /// </summary>
        /// <param name="img">as the BitmapImage stream</param>
        /// <param name="productType">productType</param>
        /// <param name="productversion">productversion</param>
        public static void SaveIconByProduct(BitmapImage img, string productType, string productversion)
        {
            try
            {
                var path = Path.Combine(FileUnity.IconPath, "product");
                var file = string.Format("{0}-{1}.png", productType, productversion);
                file = Path.Combine(path, file);
                // if existed, got it
                if (File.Exists(file))
                {
                    // An existing file is never overwritten, so a changed image for the same type
                    // and version is not saved.
                    return;
                }

                SaveBitmapImageOnfile(img, file);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Load image by image path given.
        /// </summary>
        /// <param name="iconPath">iconPath The path of image file existed in local</param>
        /// <returns>as the BitmapImage</returns>
        public static BitmapImage LoadIconByPath(string iconPath)
        {
            try
            {
                // Empty files are rejected because Image.FromFile throws on them.
                if (!File.Exists(iconPath) || new FileInfo(iconPath).Length == 0)
                {
                    return null;
                }

                var bitmapImage = new BitmapImage();

                using (var image = Image.FromFile(iconPath))
                using (var stream = new MemoryStream())
                {
                    // Re-encoding to a memory stream with OnLoad caching decodes all pixels before
                    // the stream is disposed, so the returned image needs no open stream.
                    image.Save(stream, ImageFormat.Png);
                    stream.Position = 0;
                    bitmapImage.BeginInit();
                    bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                    bitmapImage.UriSource = null;
                    bitmapImage.StreamSource = stream;
                    bitmapImage.EndInit();
                }

                return bitmapImage;
            }
            catch (Exception)
            {
            }

            return null;
        }

        /// <summary>
        /// Load current image from local file or default pack uri
        /// </summary>
        /// <param name="deviceType">deviceType defined</param>
        /// <param name="deviceImageName">device image name</param>
        /// <returns>as the class BitmapImage</returns>
        public static BitmapImage LoadDeviceIconOnLocal(string deviceType, string deviceImageName)
        {
            try
            {
                var path = Path.Combine(Path.Combine(FileUnity.IconPath, "device"), deviceImageName + ".png");
                if (File.Exists(path))
                {
                    return LoadIconByPath(path);
                }

                // Falls back to the built-in image named by device type, not by image name.
                return GetDefaultDeviceImage(deviceType);
            }
            catch (Exception)
            {
            }

            return null;
        }

        /// <summary>
        /// Load device image from device information models
        /// </summary>
        /// <param name="device">device information models</param>
        /// <returns>as the BitmapImage stream</returns>
        public static BitmapImage LoadDeviceIconOnLocal(CommonData device)
        {
            return ImageUnity.LoadDeviceIconOnLocal(device.DeviceType, device.GetDeviceImageName);
        }

        /// <summary>
        /// Loaod default product type image
        /// </summary>
        /// <returns>BitmapImage stream</returns>
        public static BitmapImage GetDefaultProductImage()
        {
            return new BitmapImage(new Uri("/Truck.Themes;component/images/flex_in_64.png", UriKind.Relative));
        }

        /// <summary>
        /// Loaod default product image for unknown
        /// </summary>
        /// <returns>BitmapImage stream</returns>
        public static BitmapImage GetDefaultProductImageForUnknown()
        {
            return new BitmapImage(new Uri("/Truck.Themes;component/images/torbetor_unknow.ico", UriKind.Relative));
        }

        /// <summary>
        /// Get Default device iamge by device type
        /// </summary>
        /// <param name="deviceType">device type defined</param>
        /// <returns>as BitmapImage stream</returns>
        public static BitmapImage GetDefaultDeviceImage(this string deviceType)
        {
            // The pack URI is not checked, so an unknown device type gives an image that fails
            // only when it is decoded.
            return new BitmapImage(new Uri(string.Format("/Truck.Themes;component/images/{0}.png", deviceType), UriKind.Relative));
        }

        /// <summary> 
        /// Convert bytes to bitmap images
        /// </summary>
        /// <param name="bytes">bytes given</param>
        /// <returns>BitmapImage stream</returns>
        public static BitmapImage GetImage(this byte[] bytes)
        {
            if (bytes == null || bytes.Length == 0)
            {
                return null;
            }

            var image = new BitmapImage();
            image.BeginInit();
            // No cache option is set, so decoding may be deferred and the memory stream stays in
            // use by the image.
            image.StreamSource = new MemoryStream(bytes);
            image.EndInit();
            return image;
        }

        /// <summary>
        /// Save bitmap into file as the path given
        /// </summary>
        /// <param name="pic">As the BitmapImage stream avaiable to save image </param>
        /// <param name="filePath">File saved path</param>
        public static void SaveBitmapImageOnfile(BitmapImage pic, string filePath)
        {
            // FileMode.Create truncates any existing file at this path.
            using (var fileStream = new FileStream(filePath, FileMode.Create))
            {
                var encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(pic));
                encoder.Save(fileStream);
            }
        }
    }
}
