/*
 * Turns the devices found in a discovery round into common data once the round times out. Replies
 * are not handled here, since Received is empty; the timer expiry reads DiscoveryCache instead.
 * While that cache is empty and retries remain, RetryAction runs again and the wait is doubled.
 * Otherwise, DataCache is pruned against the ids still seen, every cached device is converted with
 * isNewConfig, and NotifyAction is given true.
 */
using System;
using System.Collections.Generic;
using System.Timers;
using Torbetor.Discovery;
using Truck.Unity.Configuration.Data;
using Truck.Unity.Configuration.Discovery.Commands;

namespace Truck.Unity.Configuration.Discovery
{
    internal class DiscoverToDataCommand : CommandBase
    {
        internal DiscoverToDataCommand()
        {
            Logger.Info("TruckManager.log", " Start to Discovery Data Cmd!");
            _timer = new Timer
            {
                Interval = ConfigDataCache.DiscoveryDevicesTimeout
            };
            _timer.Elapsed += _timer_Elapsed;
        }

        internal Action RetryAction { get; set; }

        internal Action<bool> NotifyAction { get; set; }
        internal bool isNewConfig { get; set; }

        private void _timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                _timer.Stop();
                // Retries happen only while nothing has been discovered. Once any device is
                // cached, the round ends on this expiry, whatever the retry count.
                if ((DiscoveryCache.Instance.ExistsObj() <= 0 &&
                    _retryCount <= 2 && RetryAction != null))
                {
                    if (_retryCount == 1)
                    {
                        // Doubles the wait. With a starting timeout T, the round after count 1
                        // waits 2T and the round after count 2 waits 4T.
                        _timer.Interval += _timer.Interval;
                    }
                    else if (_retryCount == 2)
                    {
                        _timer.Interval += _timer.Interval;
                    }
                    _retryCount++;

                    Logger.Info("TruckManager.log", $" Retry request,retry times:{_retryCount}");
                    RetryAction();
                    Start();
                }
                else
                {
                    var allhostanme = "";
                    var num = 0;
                    // The host list and count are built only for the log line below.
                    DiscoveryCache.Instance.ForEach(d =>
                    {
                        allhostanme += d.DiscoverySignatureDto.Host.HostName + ",";
                        num++;
                    });
                    Logger.Info("TruckManager.log",
                        $"Start to convert devices data to common!,total number:{num}, hostList:{allhostanme}");
                    // GetMacs returns a new list, so adding the IP-based devices that answer a
                    // ping leaves DiscoveryCache unchanged. This combined id list is what
                    // DataCache.RemoveOffline receives.
                    var macAddress = DiscoveryCache.Instance.GetMacs();
                    macAddress.AddRange(DiscoveryCacheByIp.Instance.GetOnlineDeviceMac());
                    DataCache.Instance.RemoveOffline(macAddress);
                    // The lambda runs while DiscoveryCache holds its lock, so other threads
                    // calling the cache wait until every conversion is done.
                    DiscoveryCache.Instance.ForEach(item =>
                    {
                        DiscoveryHelper.ConverData(item, isNewConfig);
                    });
                    if (NotifyAction != null)
                    {
                        NotifyAction(true);
                    }
                    Dispose();
                }
            }
            catch (Exception exception)
            {
                Logger.Error("TruckManager.log", " Discover devcie and handle message error!", exception);
                Dispose();
            }
        }

        internal override void Received(DiscoverySignatureDto deviceDto, string guid)
        {
        }

        internal override bool Exists(string guid,
            DiscoverySignatureDto data)
        {
            // Always true, so this command accepts every reply.
            return true;
        }
    }
}
