/*
 * Turns discovery replies from networked devices into cached CommonData records and keeps the
 * software, discovery and data caches up to date. DiscoverHandle is the entry point for each
 * reply. It derives a key from the device's MAC addresses, passes the reply to every registered
 * command, stores it in DiscoveryCache unless the device is being added by IP, and registers the
 * device and its products in SoftwareCache. The ConverData overloads use DataCache state to choose
 * between UpdateData, which refreshes an existing record in place, and NewData, which builds a
 * fresh one. DownloadPlugin fetches missing plugins per product in parallel after SetSourceNIC
 * picks a reachable network card. All shared state lives in the singleton caches and helpers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Torbetor.Discovery;
using Lib.Base;
using Truck.Model.Configuration;
using Truck.Unity.Configuration.Data;
using Truck.Unity.Configuration.Discovery.Commands;
using Truck.Unity.Configuration.Lib;

namespace Truck.Unity.Configuration.Discovery
{
    internal static class DiscoveryHelper
    {
        /// <summary>
        /// Registers the reporting device in SoftwareCache, then registers each reported product
        /// under the family and type chosen here, with product type and name trimmed. When no
        /// cached device shares the reply's DeviceFamily, a generic PC entry is used instead, so
        /// that device's software is filed under family "Computer" and type PC.
        /// </summary>
        private static void AddDeviceAndSoftware(DiscoverySignatureDto deviceDto)
        {
            string deviceType = null;
            string deviceFamily = null;
            string deviceModel = null;

            // The match is an exact, case-sensitive Equals on DeviceFamily, and the first matching
            // cached device wins.
            var device = SoftwareCache.Instance.GetData().Devices.DevicesList.FirstOrDefault(item => item.DeviceFamily.Equals(deviceDto.Host.DeviceFamily));
            if (device == null)
            {
                deviceType = DeviceType.PC.ToString();
                deviceModel = "Unknown device";
                deviceFamily = "Computer";
                SoftwareCache.Instance.AddDevice(deviceModel, deviceType, deviceFamily, "Windows PC", "1.0.0.0");
            }
            else
            {
                deviceType = device.CustomDeviceType;
                deviceFamily = device.DeviceFamily;
                deviceModel = device.Name;
                SoftwareCache.Instance.AddDevice(deviceModel, deviceType, deviceFamily, device.Type, device.Version);
            }

            foreach (DiscoveryHostProductDto item in deviceDto.Host.Products)
            {
                SoftwareCache.Instance.AddSoftware(deviceFamily, deviceType, item.ProductType.Trim(), item.ProductName.Trim());
            }
        }
        
        /// <summary>
        /// Copies the cached device's CustomDeviceType string onto commonData as a DeviceType
        /// value, and leaves commonData unchanged when no cached device has this family. Enum.Parse
        /// throws if the cached string is not a DeviceType name, and the exception goes to the
        /// caller.
        /// </summary>
        private static void UpdateDeviceFamily(string deviceFamily, CommonData commonData)
        {
            var device = SoftwareCache.Instance.GetData().Devices.DevicesList.FirstOrDefault(item => item.DeviceFamily.Equals(deviceFamily));
            if (device == null)
            {
                return;
            }

            commonData.CustomDeviceType = (DeviceType)Enum.Parse(typeof(DeviceType), device.CustomDeviceType);
        }
        
        /// <summary>
        /// Returns without downloading anything when the reply, its host, its file transfer
        /// dictionary or its product list is null. Otherwise the five transfer settings are read
        /// once and shared by all product downloads.
        /// </summary>
        internal static void DownloadPlugin(DiscoverySignatureDto deviceDto)
        {
            if (deviceDto == null || deviceDto.Host == null || deviceDto.Host.FileTransferInfos == null)
            {
                return;
            }

            if (deviceDto.Host.Products == null)
            {
                return;
            }

            // TryGetValue leaves an out string null when its key is absent. Only DirPath is later
            // replaced by an empty string.
            deviceDto.Host.FileTransferInfos.TryGetValue("DirPath", out string ftpDirPath);
            deviceDto.Host.FileTransferInfos.TryGetValue("Port", out string ftpPort);
            deviceDto.Host.FileTransferInfos.TryGetValue("Login", out string ftpUserName);
            deviceDto.Host.FileTransferInfos.TryGetValue("Password", out string ftpPassword);
            deviceDto.Host.FileTransferInfos.TryGetValue("Protocol", out string fileDownloadProtocol);

            // Products are handled concurrently. Only a product whose trimmed type and version
            // FtpClientHelper reports as missing triggers any network work.
            Parallel.ForEach(deviceDto.Host.Products, item =>
            {
                if (FtpClientHelper.Instance.PluginIsMissing(item.ProductType.Trim(), item.ProductVersion.Trim()))
                {
                    // SetSourceNIC pings the host's cards and rewrites deviceDto.SourceNIC. A
                    // false result means no card answered, so this product is logged and skipped,
                    // even though SourceNIC was still set to a fallback card.
                    if (!DiscoveryHelper.SetSourceNIC(deviceDto))
                    {
                        Logger.Error("FTPLib.log", string.Format("[{0},{1}]download error, there have no available ip address", item.ProductType, deviceDto.Host.HostName));
                        return;
                    }

                    if (string.IsNullOrEmpty(ftpDirPath))
                    {
                        ftpDirPath = "";
                    }

                    // The download directory joins trimmed type and version with an underscore.
                    // For example, type " Camera " and version "2.1" give "Camera_2.1".
                    string directoryName = string.Format("{0}_{1}", item.ProductType.Trim(), item.ProductVersion.Trim());
                    FtpClientHelper.Instance.DownloadPlugin(ftpDirPath, directoryName, item.ProductType.Trim(),
                        deviceDto.SourceNIC.IPAddress, ftpPort, ftpUserName, ftpPassword);
                }
            });
        }
        
        /// <summary>
        /// Decides from the cache state for the key. If only the discovery cache holds it, the
        /// existing record is refreshed and nothing is re-added. If only the selection cache holds
        /// it and isNew is false, the record is refreshed and re-added. Otherwise a new record is
        /// built and added. Exceptions are logged and swallowed.
        /// </summary>
        internal static void ConverData(TruckCacheData deviceDto, bool isNew)
        {
            try
            {
                if (DataCache.Instance.IsOnlyDiscCached(deviceDto.Guid))
                {
                    UpdateData(deviceDto.DiscoverySignatureDto, deviceDto.Guid, false);
                    return;
                }

                CommonData commonData;
                if (DataCache.Instance.IsOnlySelectCache(deviceDto.Guid) && !isNew)
                {
                    commonData = UpdateData(deviceDto.DiscoverySignatureDto, deviceDto.Guid, false);
                }
                else
                {
                    commonData = NewData(deviceDto.DiscoverySignatureDto, deviceDto.Guid, false);
                }
                // UpdateData returns null when DataCache has no record for the key, so nothing is
                // added in that case.
                if (commonData != null)
                {
                    DataCache.Instance.AddCacheData(commonData);
                }                
            }
            catch (Exception e)
            {
                Logger.Error("TruckManager.log", " Conver data error!", e);
            }
        }

        /// <summary>
        /// Refreshes the record only when both cache checks hold for the key, then hands the result
        /// to UpdateOneAvailableIP. That result is null if DataCache holds no record. Errors are
        /// logged and swallowed.
        /// </summary>
        internal static void ConverDataForKeepAlive(TruckCacheData deviceDto)
        {
            try
            {
                /// Last time payload IP is available(keep alive half time). So when keepAlive coming, there are need update data.
                if (DataCache.Instance.IsOnlySelectCache(deviceDto.Guid) && DataCache.Instance.IsDiscoverSelectCache(deviceDto.Guid))
                {
                    CommonData commonData = UpdateData(deviceDto.DiscoverySignatureDto, deviceDto.Guid, false);
                    DataCache.Instance.UpdateOneAvailableIP(commonData);
                }
            }
            catch (Exception e)
            {
                Logger.Error("TruckManager.log", " Conver data error!", e);
            }
        }

        /// <summary>
        /// Returns the refreshed record when the key is already cached. Otherwise it returns a new
        /// record that has already been added to DataCache. After logging any exception it returns
        /// null.
        /// </summary>
        internal static CommonData ConverData(DiscoverySignatureDto deviceDto, string guid)
        {
            try
            {
                if (DataCache.Instance.IsCached(guid))
                {
                    return UpdateData(deviceDto, guid, false);
                }

                CommonData commonData = NewData(deviceDto, guid, false);
                DataCache.Instance.AddCacheData(commonData);
                return commonData;
            }
            catch (Exception e)
            {
                Logger.Error("TruckManager.log", " Conver data error!", e);
            }
            return null;
        }
        
        internal static bool SetSourceNIC(DiscoverySignatureDto deviceDto)
        {
            bool isSetSourceNIC = false;
            if (deviceDto.Host.NICs.Count > 0)
            {
                // FirstOrDefault pings in list order and stops at the first reply, so cards are
                // probed one at a time.
                DiscoveryHostNicDto sourceNic = deviceDto.Host.NICs
                    .FirstOrDefault(dto =>
                        PingUnity.Instance.Ping(dto.IPAddress, 200));
                if (sourceNic != null)
                {
                    isSetSourceNIC = true;
                }
                else
                {
                    sourceNic = deviceDto.SourceNIC ??
                                deviceDto.Host.NICs.FirstOrDefault(dto => !dto.IPAddress.Equals("0.0.0.0")) ??
                                deviceDto.Host.NICs[0];
                }
                // SourceNIC is replaced by a copy, so later changes to it do not touch the chosen
                // entry in Host.NICs. The copy carries address, gateway, name, MAC and mask, but
                // not MTU.
                deviceDto.SourceNIC = new DiscoveryHostNicDto()
                {
                    IPAddress = sourceNic.IPAddress,
                    DefaultGateway = sourceNic.DefaultGateway,
                    FriendlyName = sourceNic.FriendlyName,
                    MACAddress = sourceNic.MACAddress,
                    SubNetMask = sourceNic.SubNetMask
                };
            }

            return isSetSourceNIC;
        }

        /// <summary>
        /// Refreshes the cached record in place. It sets host flags and identity, reconciles the
        /// product list, replaces the card list, reselects the source card when needed, rebuilds
        /// the file transfer info, and then raises the update event. It returns null without
        /// raising the event when the key has no cached record.
        /// </summary>
        internal static CommonData UpdateData(DiscoverySignatureDto deviceDto, string deviceGuid, bool ipIsAvailable)
        {
            CommonData commonData = DataCache.Instance.GetOneCacheData(deviceGuid);
            if (commonData == null)
            {
                return null;
            }

            UpdateDeviceFamily(deviceDto.Host.DeviceFamily, commonData);
            commonData.IsOnline = true;
            commonData.IsHostNameReadOnly = deviceDto.Host.IsHostNameReadOnly;
            commonData.RebootRequiredForIPConfigChange = deviceDto.Host.RebootRequiredForIPConfigChange;
            commonData.RebootRequiredForHostNameChange = deviceDto.Host.RebootRequiredForHostNameChange;
            commonData.DeviceFamily = deviceDto.Host.DeviceFamily;
            // A missing serial number is stored as an empty string. HostName is stored as
            // reported, without the trimming NewData applies.
            commonData.SerialNumber = deviceDto.Host.SerialNumber ?? "";
            commonData.DeviceGuid = deviceGuid;
            commonData.HostName = deviceDto.Host.HostName;
            commonData.DeviceType = deviceDto.Host.DeviceType;

            for (int i = 0; i < commonData.Products.Count; i++)
            {
                Product localProduct = commonData.Products[i];
                // This pass drops local products whose trimmed ProductType and ProductVersion pair the
                // device no longer reports. Each plugin is disposed and its reference cleared before
                // the product is removed, so nothing keeps a disposed plugin.
                if (!deviceDto.Host.Products.Exists(item => item.ProductType.Trim().Equals(localProduct.ProductType.Trim()) && item.ProductVersion.Trim().Equals(localProduct.ProductVersion.Trim())))
                {
                    if (localProduct.Plugin != null)
                    {
                        Logger.Info("PluginLib.log", String.Format("Prepare to dispose one product when UpdateData. HotsName: {0}, ProductType: {1}, ProductVersion: {2}",
                            commonData.HostName, localProduct.ProductType, localProduct.ProductVersion));
                        localProduct.Plugin.Dispose(false, parentNeedReset: true);
                        localProduct.Plugin = null;
                    }
                    if (commonData.Products.Remove(localProduct))
                    {
                        // Setting i to -1 makes the loop's i++ bring it back to 0, so the scan
                        // restarts from the first product after every removal. Without the reset,
                        // the item that shifted into slot i would be skipped. A product is only
                        // removed when the device no longer reports its ProductType and version.
                        i = -1;
                    }
                }
            }

            foreach (DiscoveryHostProductDto discoveryHostProduct in deviceDto.Host.Products)
            {
                // Existing products are matched on trimmed type and version. The untrimmed values
                // from the reply are then stored. If only the version changed, the old product was
                // removed above and a new one is added here.
                Product localProduct = commonData.Products.FirstOrDefault(item => item.ProductType.Trim().Equals(discoveryHostProduct.ProductType.Trim()) && item.ProductVersion.Trim().Equals(discoveryHostProduct.ProductVersion.Trim()));
                if (localProduct != null)
                {
                    localProduct.ProductType = discoveryHostProduct.ProductType;
                    localProduct.ProductVersion = discoveryHostProduct.ProductVersion;
                    localProduct.ProductName = discoveryHostProduct.ProductName;
                    localProduct.ProductSerialNumber = discoveryHostProduct.ProductSerialNumber;
                    continue;
                }

                Product product = new Product()
                {
                    ProductType = discoveryHostProduct.ProductType,
                    ProductVersion = discoveryHostProduct.ProductVersion,
                    ProductName = discoveryHostProduct.ProductName,
                    ProductSerialNumber = discoveryHostProduct.ProductSerialNumber
                };
                commonData.Products.Add(product);
            }
            // Select is lazy and runs only when AddRange enumerates it after Clear, so the card
            // list becomes exactly what the reply reports.
            IEnumerable<HostNicDto> hostNicDto = deviceDto.Host.NICs.Select(card => new HostNicDto()
            {
                FriendlyName = card.FriendlyName,
                IPAddress = card.IPAddress,
                SubNetMask = card.SubNetMask,
                DefaultGateway = card.DefaultGateway,
                MACAddress = card.MACAddress,
                MTU = card.MTU
            });
            commonData.HostNicDtos.Clear();
            commonData.HostNicDtos.AddRange(hostNicDto);

            if (commonData.HostNicDtos.Count > 0)
            {
                if (!commonData.HostNicDtos.Any(item => item.IPAddress.Equals(commonData.SourceNicDto.IPAddress)) || 
                    !commonData.SourceNicDto.IsAvailable)
                {
                    commonData.SourceNicDto = commonData.HostNicDtos.FirstOrDefault(item => !item.IPAddress.Equals("0.0.0.0")) ?? commonData.HostNicDtos[0];
                    commonData.SourceNicDto.IsAvailable = ipIsAvailable;
                }
            }
            else
            {
                // With no cards reported, the source becomes an empty placeholder that carries
                // only the availability flag.
                commonData.SourceNicDto = new HostNicDto() { IsAvailable = ipIsAvailable };
            }

            // File transfer info is rebuilt only when the reply carries it, otherwise the previous
            // DeviceFtpInfo stays. Its address comes from the reply's SourceNIC, for example one
            // set by SetSourceNIC, and is empty when none was set.
            if (deviceDto.Host.FileTransferInfos != null)
            {
                deviceDto.Host.FileTransferInfos.TryGetValue("DirPath", out string dirPath);
                deviceDto.Host.FileTransferInfos.TryGetValue("Port", out string port);
                deviceDto.Host.FileTransferInfos.TryGetValue("Login", out string login);
                deviceDto.Host.FileTransferInfos.TryGetValue("Password", out string password);
                deviceDto.Host.FileTransferInfos.TryGetValue("Protocol", out string protocol);

                commonData.DeviceFtpInfo = new DeviceFtpInfo()
                {
                    FtpDirPath = dirPath,
                    FtpLogin = login,
                    FtpPassword = password,
                    FtpPort = port,
                    IPAddress = deviceDto.SourceNIC?.IPAddress??string.Empty,
                    DownloadProtocol = protocol
                };
            }

            // Subscribers are notified only on this refresh path. NewData raises no event.
            DataCacheEvent.Instance.OnUpdateDataEvnt(commonData);

            return commonData;
        }

        /// <summary>
        /// Builds a fresh, online record keyed by the given string, which callers pass as the
        /// device key. Unlike UpdateData, it trims the host name, raises no event and does not add
        /// the record to DataCache, so callers must add it themselves.
        /// </summary>
        internal static CommonData NewData(DiscoverySignatureDto deviceDto, string macAddress, bool ipIsAvailable)
        {
            CommonData commonData = new CommonData
            {
                DeviceGuid = macAddress,
                IsOnline = true
            };

            UpdateDeviceFamily(deviceDto.Host.DeviceFamily, commonData);
            // "Mini PC" is forced to MPC after the cache lookup, which overrides any type set
            // from the cache.
            if (deviceDto.Host.DeviceFamily == "Mini PC")
            {
                commonData.CustomDeviceType = DeviceType.MPC;
            }
            commonData.IsHostNameReadOnly = deviceDto.Host.IsHostNameReadOnly;
            commonData.RebootRequiredForIPConfigChange = deviceDto.Host.RebootRequiredForIPConfigChange;
            commonData.RebootRequiredForHostNameChange = deviceDto.Host.RebootRequiredForHostNameChange;
            commonData.DeviceFamily = deviceDto.Host.DeviceFamily;
            commonData.SerialNumber = deviceDto.Host.SerialNumber ?? "";
            commonData.HostName = deviceDto.Host.HostName.Trim();
            commonData.DeviceType = deviceDto.Host.DeviceType;

            foreach (var discoveryHostProduct in deviceDto.Host.Products)
            {
                Product product = new Product
                {
                    ProductType = discoveryHostProduct.ProductType,
                    ProductVersion = discoveryHostProduct.ProductVersion,
                    ProductName = discoveryHostProduct.ProductName,
                    ProductSerialNumber = discoveryHostProduct.ProductSerialNumber
                };
                commonData.Products.Add(product);
            }

            IEnumerable<HostNicDto> hostNicDto = deviceDto.Host.NICs.Select(card => new HostNicDto()
            {
                FriendlyName = card.FriendlyName,
                IPAddress = card.IPAddress,
                SubNetMask = card.SubNetMask,
                DefaultGateway = card.DefaultGateway,
                MACAddress = card.MACAddress,
                MTU = card.MTU
            });
            commonData.HostNicDtos.AddRange(hostNicDto);

            if (commonData.HostNicDtos.Count > 0)
            {
                commonData.SourceNicDto = commonData.HostNicDtos.FirstOrDefault(item => !item.IPAddress.Equals("0.0.0.0")) ?? commonData.HostNicDtos[0];
                commonData.SourceNicDto.IsAvailable = ipIsAvailable;
            }
            else
            {
                commonData.SourceNicDto = new HostNicDto() { IsAvailable = ipIsAvailable };
            }
            
            if (deviceDto.Host.FileTransferInfos != null)
            {
                deviceDto.Host.FileTransferInfos.TryGetValue("DirPath", out string dirPath);
                deviceDto.Host.FileTransferInfos.TryGetValue("Port", out string port);
                deviceDto.Host.FileTransferInfos.TryGetValue("Login", out string login);
                deviceDto.Host.FileTransferInfos.TryGetValue("Password", out string password);
                deviceDto.Host.FileTransferInfos.TryGetValue("Protocol", out string protocol);

                commonData.DeviceFtpInfo = new DeviceFtpInfo()
                {
                    FtpDirPath = dirPath,
                    FtpLogin = login,
                    FtpPassword = password,
                    FtpPort = port,
                    IPAddress = deviceDto.SourceNIC?.IPAddress ?? string.Empty,
                    DownloadProtocol = protocol
                };
            }
            return commonData;
        }
        
        /// <summary>
        /// Handles one discovery reply. The key joins all MAC addresses with "#": for MACs A and B,
        /// Aggregate yields "#A#B" and Remove(0, 1) drops the leading "#" to give "A#B". The reply
        /// must list at least one card, because Remove runs outside the try block and needs a
        /// character to drop.
        /// </summary>
        internal static void DiscoverHandle(DiscoverySignatureDto deviceDto)
        {
            string guid = deviceDto.Host.NICs.Aggregate("",
                (current, discoveryHostNicDto) => current + "#" + discoveryHostNicDto.MACAddress).Remove(0, 1);

            try
            {
                //Override the hostname to be read only at the base level if the device does not support it. Addresses issue with some devices that don't actually report ReadOnly correctly.
                if (ConfigDataCache.CanConfigHostName)
                {
                    deviceDto.Host.IsHostNameReadOnly = ConfigDataCache.IsHostNameReadOnly;
                }

                // Every registered command sees the reply and its key before any caching happens
                // here.
                CommandUnity.Instance.ForEach((command) =>
                {
                    command.Received(deviceDto, guid);
                });

                //If this is actually a device that is first seen by IP (first install most likely)..
                if (!CommandUnity.Instance.CheckAddDeviceByIP(deviceDto))
                    DiscoveryCache.Instance.AddData(guid, deviceDto);//Only add to the cache if we aren't updating by IP.

                // Device and software registration runs for every reply, whether or not it was
                // stored in DiscoveryCache above.
                AddDeviceAndSoftware(deviceDto);
            }
            catch (Exception e)
            {
                // Any failure in the steps above is logged and swallowed, so one bad reply does
                // not stop the caller.
                Logger.Error("TruckManager.log", " handle message error!", e);
            }
        }
    }
}
