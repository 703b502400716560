/*
 * Waits for a device to report a given host name and hands the outcome, with IsRoot, to
 * RefreshAction. Received accepts a reply only when both the guid and the reported host name match
 * DeviceGuid and HostName; it then stores the converted data in DataCache and finishes. If no such
 * reply arrives, the timer expiry resends the request through RetryAction with HostName and
 * MacAddress and calls Start again. Once the retry guard fails, RefreshAction receives null. The
 * properties should be set before any reply or expiry can arrive.
 */
using System;
using System.Timers;
using Torbetor.Discovery;
using Truck.Model.Configuration;
using Truck.Unity.Configuration.Data;
using Truck.Unity.Configuration.Discovery.Commands;

namespace Truck.Unity.Configuration.Discovery
{
    internal class ChangeClientHostNameCommand : CommandBase
    {
        internal ChangeClientHostNameCommand()
        {
            // 1000*120 ms is 120000 ms, so each round waits two minutes.
            _timer = new Timer
            {
                Interval = 1000*120
            };
            _timer.Elapsed += _timer_Elapsed;
        }

        internal string DeviceGuid { get; set; }

        internal string HostName { get; set; }

        internal string MacAddress { get; set; }

        internal bool IsRoot { get; set; }

        internal Action<CommonData, bool> RefreshAction { get; set; }

        internal Action<string, string> RetryAction { get; set; }

        private void _timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                _timer.Stop();
                // Retries go on while _retryCount is at most 2. For example, at 2 the guard passes
                // and the count becomes 3, so the next expiry takes the else branch and reports
                // null.
                if ((_retryCount <= 2 && RetryAction != null))
                {
                    if (_retryCount == 1)
                    {
                        _timer.Interval = 1000*120;
                    }
                    else if (_retryCount == 2)
                    {
                        _timer.Interval = 1000*120;
                    }
                    _retryCount++;

                    Logger.Info("TruckManager.log",
                        $"time out! Start to retry request!retry times:{_retryCount}, DeviceId:{DeviceGuid}");
                    RetryAction(HostName, MacAddress);
                    Start();
                }
                else
                {
                    Logger.Info("TruckManager.log",
                        $"time out! Start to respond device data which is null!, DeviceId:{DeviceGuid}");
                    RefreshData(null);
                    Dispose();
                }
            }
            catch (Exception exception)
            {
                RefreshData(null);
                Logger.Error("TruckManager.log", $"time out! Change device name error ! DeviceId:{DeviceGuid}", exception);
                RefreshData(null);
                Dispose();
            }
        }

        /// <summary>
        /// Both success and timeout end here. The timer is stopped first so no late expiry runs
        /// after the result is handed over. A null argument means no matching reply came.
        /// </summary>
        private void RefreshData(CommonData data)
        {
            _timer.Stop();
            if (RefreshAction != null)
            {
                RefreshAction(data, IsRoot);
            }
            Dispose();
        }

        internal override void Received(DiscoverySignatureDto deviceDto, string guid)
        {
            if (Exists(guid, deviceDto))
            {
                var data = DiscoveryHelper.ConverData(deviceDto, guid);
                DataCache.Instance.UpdateOneAvailableIP(data);
                RefreshData(data);
            }
        }

        internal override bool Exists(string guid, DiscoverySignatureDto data)
        {
            // Matching on the host name as well means a reply that still carries another name is
            // ignored and the wait goes on. Throws if DeviceGuid, HostName or data.Host is null.
            return DeviceGuid.Equals(guid) && HostName.Equals(data.Host.HostName);
        }
    }
}
