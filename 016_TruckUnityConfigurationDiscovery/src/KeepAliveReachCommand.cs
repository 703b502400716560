/*
 * Keeps a device alive by sending requests to its IP address and then reporting the reply that is
 * cached for it. Received stores a matching reply in DiscoveryCacheByIp but does not end the
 * command; only the timer produces the result. Each expiry either resends through RetryAction and
 * calls Start again, or, once the count reaches KeepaliveCommandSendCount, reports. Reporting
 * converts the cached reply for DeviceGuid, tags it as Reach, updates DataCache and passes it to
 * RefreshAction. If nothing is cached, RefreshAction receives null.
 */
using System;
using System.Net;
using System.Timers;
using Torbetor.Discovery;
using Truck.Model.Configuration;
using Truck.Unity.Configuration.Data;
using Truck.Unity.Configuration.Discovery.Commands;

namespace Truck.Unity.Configuration.Discovery
{
    internal class KeepAliveReachCommand : CommandBase
    {
        internal KeepAliveReachCommand()
        {
            _timer = new Timer
            {
                Interval = ConfigDataCache.KeepaliveFrequency
            };
            _timer.Elapsed += _timer_Elapsed;
        }

        internal string IpAddress { get; set; }

        internal string DeviceGuid { get; set; }

        internal string DeviceName { get; set; }

        internal Action<CommonData> RefreshAction { get; set; }

        internal Action<IPAddress> RetryAction { get; set; }

        private void _timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                _timer.Stop();
                // The count rises by one per expiry. For example, with KeepaliveCommandSendCount
                // of 3 and a count starting at 0, three retries are sent and the fourth expiry
                // reports.
                if ((_retryCount < ConfigDataCache.KeepaliveCommandSendCount &&
                    RetryAction != null))
                {
                    _retryCount++;
                    Logger.Info("KeepAlive.log",
                        $"Retry request!,retry times:[{_retryCount}], IP:{IpAddress}, DeviceName:{DeviceName}");
                    // If IpAddress does not parse, TryParse leaves iPAddress null, and that null
                    // is what RetryAction receives.
                    IPAddress.TryParse(IpAddress, out var iPAddress);
                    RetryAction(iPAddress);
                    Start();
                }
                else
                {
                    Logger.Info("KeepAlive.log",
                        $"Start to respond device data! IP:{IpAddress}, DeviceName : {DeviceName}");
                    // This command never removes entries, so the cached reply may have been stored
                    // by an earlier run for the same device.
                    var cacheData = DiscoveryCacheByIp.Instance.GetOneData(DeviceGuid);
                    if (cacheData != null)
                    {
                        Logger.Info("KeepAlive.log", $"Update data, Mac:{DeviceGuid}, DeviceName: {DeviceName}");
                        var data = DiscoveryHelper.ConverData(cacheData.DiscoverySignatureDto, DeviceGuid);
                        // Tags the data with the Reach source type, which the other commands do
                        // not set.
                        data.DeviceSourceType = DeviceSourceType.Reach;
                        DataCache.Instance.UpdateOneAvailableIP(data);
                        RefreshData(data);
                    }
                    else
                    {
                        Logger.Info("KeepAlive.log",
                            $"Have no data in DiscoveryCacheByIp, Mac:{DeviceGuid}, DeviceName: {DeviceName}");
                        RefreshData(null);
                    }

                    Logger.Info("KeepAlive.log", "End keep alive." + DeviceName);
                    Dispose();
                }
            }
            catch (Exception exception)
            {
                Logger.Error("KeepAlive.log", "time out! Discover device by ip error!" + DeviceName,
                    exception);
                RefreshData(null);
                Dispose();
            }
        }

        /// <summary>
        /// Stops the timer before handing over the result so no further expiry runs. A null
        /// argument means no cached reply.
        /// </summary>
        private void RefreshData(CommonData data)
        {
            _timer.Stop();
            if (RefreshAction != null)
            {
                RefreshAction(data);
            }
            Dispose();
        }

        internal override bool Exists(string guid, DiscoverySignatureDto data)
        {
            return DeviceGuid.Equals(guid);
        }

        internal override void Received(DiscoverySignatureDto deviceDto, string guid)
        {
            // Only the first reply for a guid is kept. If an entry already exists, even one from
            // an earlier run, the new reply and this IpAddress are not stored.
            if (Exists(guid, deviceDto) && !DiscoveryCacheByIp.Instance.Exists(guid))
            {
                DiscoveryCacheByIp.Instance.AddData(new TruckCacheDataByIp
                {
                    IPAddress = IpAddress,
                    Guid = guid,
                    DiscoverySignatureDto = deviceDto
                });
            }
        }
    }
}
