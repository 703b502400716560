/*
 * Refreshes one device for keep-alive by resending a request to MacAddress and, at the end,
 * reporting what DiscoveryCache holds for DeviceGuid. No replies are read here, because Received
 * is empty and Exists accepts everything; the reported entry comes from DiscoveryCache.AddData
 * rather than from this command. Each expiry either retries while the count is below
 * KeepaliveCommandSendCount, or converts the cached entry, updates DataCache and passes it to
 * RefreshAction, with null when the device is absent.
 */
using System;
using System.Timers;
using Torbetor.Discovery;
using Truck.Model.Configuration;
using Truck.Unity.Configuration.Data;
using Truck.Unity.Configuration.Discovery.Commands;

namespace Truck.Unity.Configuration.Discovery
{
    internal class KeepAliveRefreshClientCommand : CommandBase
    {
        internal KeepAliveRefreshClientCommand()
        {
            _timer = new Timer
            {
                Interval = ConfigDataCache.KeepaliveFrequency
            };
            _timer.Elapsed += _timer_Elapsed;
        }

        internal string DeviceGuid { get; set; }

        internal string DeviceName { get; set; }

        internal Action<CommonData> RefreshAction { get; set; }

        internal Action<string> RetryAction { get; set; }

        internal string MacAddress { get; set; }

        private void _timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                _timer.Stop();
                // Each expiry adds one to the count until it reaches KeepaliveCommandSendCount.
                // The result is never reported early, even if an entry appears in the cache
                // between rounds.
                if ((_retryCount < ConfigDataCache.KeepaliveCommandSendCount &&
                    RetryAction != null))
                {
                    _retryCount++;
                    Logger.Info("KeepAlive.log",
                        $"Retry request!retry times:[{_retryCount}], Mac:{DeviceGuid}, DeviceName:{DeviceName}");
                    // The request goes to MacAddress while the lookup below uses DeviceGuid; these
                    // two properties are set separately.
                    RetryAction(MacAddress);
                    Start();
                }
                else
                {
                    Logger.Info("KeepAlive.log",
                        $"Start to respond device data, Mac:{DeviceGuid}, DeviceName: {DeviceName}");
                    // Reads the entry as it stands at this moment. A missing entry takes the else
                    // branch, and RefreshAction receives null.
                    var devDto = DiscoveryCache.Instance.GetOneData(DeviceGuid);
                    if (devDto != null)
                    {
                        Logger.Info("KeepAlive.log", $"Update data, Mac:{DeviceGuid}, DeviceName: {DeviceName}");
                        var data = DiscoveryHelper.ConverData(devDto.DiscoverySignatureDto, DeviceGuid);
                        DataCache.Instance.UpdateOneAvailableIP(data);
                        RefreshData(data);
                    }
                    else
                    {
                        Logger.Info("KeepAlive.log",
                            $"Have no data in DiscoveryCache, Mac:{DeviceGuid}, DeviceName: {DeviceName}");
                        RefreshData(null);
                    }

                    Logger.Info("KeepAlive.log", "End keep alive." + DeviceName);
                    Dispose();
                }
            }
            catch (Exception exception)
            {
                Logger.Error("KeepAlive.log", "time out! Refresh device for KeepAlive by Mac error!" + DeviceName,
                    exception);
                RefreshData(null);
                Dispose();
            }
        }

        /// <summary>
        /// Stops the timer before handing over the result so no further expiry runs. A null
        /// argument means the device had no cache entry or an error occurred.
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

        internal override void Received(DiscoverySignatureDto deviceDto, string guid)
        {
        }

        /// <summary>
        /// Always true, so this command accepts every reply, although Received ignores them.
        /// </summary>
        internal override bool Exists(string guid, DiscoverySignatureDto data)
        {
            return true;
        }
    }
}
