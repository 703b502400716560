/*
 * Waits for a device that answers at one IP address, using a short timeout that grows. The first
 * wait is 2 s. On each expiry the request is resent through RetryAction with the reparsed
 * IpAddress, and the wait grows to 3 s and then 4 s. After about 9 s and two resends, the command
 * reports null. A reply that lists IpAddress on any NIC is recorded in the by-IP cache, tagged as
 * a Reach source and reported through RefreshAction, which also disposes the command.
 */
using System;
using System.Linq;
using System.Net;
using Torbetor.Discovery;
using Torbetor.Discovery.Server;
using Truck.Model.Configuration;
using Truck.Unity.Configuration.Data;
using Truck.Unity.Configuration.Discovery.Commands;

namespace Truck.Unity.Configuration.Discovery
{
    internal class ReachCommand : CommandBase
    {
        internal ReachCommand()
        {
            _timer = new System.Timers.Timer
            {
                Interval = 2000
            };
            _timer.Elapsed += _timer_Elapsed;
        }

        internal string IpAddress { get; set; }

        internal Action<CommonData> RefreshAction { get; set; }

        internal Action<IPAddress> RetryAction { get; set; }

        void _timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                _timer.Stop();
                // With _retryCount at 1, the interval becomes 3000 and the count 2. At 2, it
                // becomes 4000 and the count 3. At 3, the check fails and null is reported.
                if (_retryCount <= 2 && RetryAction != null)
                {
                    if (_retryCount == 1)
                    {
                        _timer.Interval = 3000;
                    }
                    else if (_retryCount == 2)
                    {
                        _timer.Interval = 4000;
                    }

                    _retryCount++;

                    Logger.Info("TruckManager.log", string.Format("time out! Retry request! retry times:{0}, IP:{1}", _retryCount, IpAddress));

                    IPAddress iP;
                    IPAddress.TryParse(IpAddress, out iP);
                    RetryAction(iP);
                    Start();
                }
                else
                {
                    Logger.Info("TruckManager.log", string.Format("time out! Start to respond device data which is null! IP:{0}", IpAddress));

                    RefreshData(null);
                    Dispose();
                }

            }
            catch (Exception ex)
            {
                Logger.Error("TruckManager.log", "time out! Discover device by ip error!", ex);

                RefreshData(null);
                Dispose();
            }
        }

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
            // The guid is ignored. Any device reporting this IP on one of its NICs matches,
            // compared as exact strings.
            return data.Host.NICs.Any(item => item.IPAddress.Equals(IpAddress));
        }

        internal override void Received(DiscoverySignatureDto deviceDto, string guid)
        {
            if (Exists(guid, deviceDto))
            {
                // The by-IP cache entry is added only the first time a guid is seen. Later replies
                // still update DataCache and are reported.
                if (!DiscoveryCacheByIp.Instance.Exists(guid))
                {
                    DiscoveryCacheByIp.Instance.AddData(new TruckCacheDataByIp()
                        {
                            IPAddress = IpAddress,
                            Guid = guid,
                            DiscoverySignatureDto = deviceDto
                        });
                }

                var commonData = DiscoveryHelper.ConverData(deviceDto, guid);
                commonData.DeviceSourceType = DeviceSourceType.Reach;
                DataCache.Instance.UpdateOneAvailableIP(commonData);

                RefreshData(commonData);
            }
        }
    }
}
