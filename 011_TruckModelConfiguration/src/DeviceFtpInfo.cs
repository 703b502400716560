/*
 * Serializable FTP access details for a device, all held as strings: directory, port, login,
 * password, address and download protocol. The constructor sets each to empty, so none starts
 * null.
 */
using System;

namespace Truck.Model.Configuration
{
    [Serializable]
    public class DeviceFtpInfo
    {
        public DeviceFtpInfo()
        {
            FtpDirPath = string.Empty;
            FtpPort = string.Empty;
            IPAddress = string.Empty;
            FtpLogin = string.Empty;
            FtpPassword = string.Empty;
            DownloadProtocol = string.Empty;
        }

        public string FtpDirPath { get; set; }
        public string FtpPort { get; set; }
        public string FtpLogin { get; set; }
        public string FtpPassword { get; set; }
        public string IPAddress { get; set; }
        public string DownloadProtocol { get; set; }
    }
}
