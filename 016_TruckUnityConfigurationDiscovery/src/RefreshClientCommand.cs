/*
 * Waits for one device, identified by its guid, to reply after a refresh request sent to its MAC
 * address. Timeouts run 2 s, 3 s and 4 s, with a resend of MacAddress after each of the first two,
 * and then null is reported through RefreshAction. A reply with the matching guid updates the
 * available-IP cache and is reported instead. Both outcomes stop the timer and dispose the
 * command.
 */
using System;
using Torbetor.Discovery;
using Torbetor.Discovery.Server;
using Truck.Model.Configuration;
using Truck.Unity.Configuration.Data;
using Truck.Unity.Configuration.Discovery.Commands;

namespace Truck.Unity.Configuration.Discovery
{
    internal class RefreshClientCommand : CommandBase
    {
        internal RefreshClientCommand()
        {
            _timer=new System.Timers.Timer
                   {
                       Interval = 2000
                   };
            _timer.Elapsed += _timer_Elapsed;
        }

        internal string DeviceGuid { get; set; }

        internal Action<CommonData> RefreshAction { get; set; }

        internal Action<string> RetryAction { get; set; }

        internal string MacAddress { get; set; }

        private void _timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                _timer.Stop();
                // Uses the same two-retry schedule as ReachCommand: _retryCount goes from 1 to 2
                // to 3, and the third expiry reports null.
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
                    Logger.Info("TruckManager.log", string.Format("time out! Start to retry request! retry times:{0}, Mac:{1}", _retryCount, DeviceGuid));

                    RetryAction(MacAddress);
                    Start();
                }
                else
                {
                    Logger.Info("TruckManager.log", string.Format("time out! Start to respond device data which is null! Mac:{0}", DeviceGuid));

                    RefreshData(null);
                    Dispose();
                }
            }
            catch (Exception ex)
            {
                Logger.Error("TruckManager.log", "time out! Refresh device by Mac error!", ex);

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
            // Matching uses only the guid, so the device's NIC details are not checked. DeviceGuid
            // must be non-null here.
            return DeviceGuid.Equals(guid);
        }

        internal override void Received(DiscoverySignatureDto deviceDto, string guid)
        {
            if (Exists(guid, deviceDto))
            {
                // The converted data is written to DataCache before RefreshAction receives it.
                var commonData = DiscoveryHelper.ConverData(deviceDto, guid);
                DataCache.Instance.UpdateOneAvailableIP(commonData);

                RefreshData(commonData);
            }
        }
    }
}
