/*
 * Tracks one request to change a device's NIC settings and waits for the device to report those
 * settings back. A timer started by Start fires after 120 seconds, and each timeout resends
 * NicDtos through RetryAction until two retries are spent; after that it reports null through
 * RefreshAction. A matching signature passed to Received instead updates the available-IP cache
 * and reports the converted data. Either way RefreshData stops the timer and disposes the command,
 * which queues it for removal from the shared command list.
 */
using System;
using System.Collections.Generic;
using Torbetor.Discovery;
using Torbetor.Discovery.Server;
using Truck.Model.Configuration;
using Truck.Unity.Configuration.Data;
using Truck.Unity.Configuration.Discovery.Commands;

namespace Truck.Unity.Configuration.Discovery
{
    internal class ChangeClientsIPCommand : CommandBase
    {
        internal ChangeClientsIPCommand()
        {
            _timer = new System.Timers.Timer
                     {
                         Interval = 120L*1000
                     };
            _timer.Elapsed += _timer_Elapsed;
        }

        internal string DeviceId { get; set; }

        internal bool IsRoot { get; set; }

        internal List<DiscoveryHostNicDto> ExpectNicDtos { get; set; }

        /// <summary>
        /// Receives the converted device data, or null on timeout or error, together with IsRoot.
        /// </summary>
        internal Action<CommonData, bool> RefreshAction { get; set; }

        /// <summary>
        /// Holds the request that is resent on each retry. Dispose clears only this list, not
        /// ExpectNicDtos.
        /// </summary>
        internal List<DiscoveryHostNicDto> NicDtos { get; set; }

        internal Action<List<DiscoveryHostNicDto>> RetryAction { get; set; }

        private void _timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                _timer.Stop();
                // _retryCount starts at 1. The first timeout resends with the count going to 2,
                // the second resends with it going to 3, and the third fails this check and
                // reports null. That makes two resends and about 360 s in total. Without a
                // RetryAction, the first timeout reports null.
                if (_retryCount <= 2 && RetryAction != null)
                {
                    if (_retryCount == 1)
                    {
                        _timer.Interval = 120L*1000;
                    }
                    else if (_retryCount == 2)
                    {
                        _timer.Interval = 120L*1000;
                    }

                    _retryCount++;
                    Logger.Info("TruckManager.log", string.Format("time out! Start to retry request!retry times:{0}, DeviceId:{1}", _retryCount, DeviceId));

                    RetryAction(NicDtos);
                    Start();
                }
                else
                {
                    Logger.Info("TruckManager.log", string.Format("time out! Start to respond device data which is null!, DeviceId:{0}", DeviceId));

                    RefreshData(null);
                    Dispose();
                }
            }
            catch (Exception ex)
            {
                RefreshData(null);

                Logger.Error("TruckManager.log", "time out! Change device ip error!DeviceId:" + DeviceId, ex);

                RefreshData(null);
                Dispose();
            }
        }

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
                var commonData = DiscoveryHelper.ConverData(deviceDto, guid);
                DataCache.Instance.UpdateOneAvailableIP(commonData);

                RefreshData(commonData);
            }
        }

        internal override bool Exists(string guid, DiscoverySignatureDto data)
        {
            var same = false;
            // DeviceId must be set before this runs, since Equals is called on it. Any other guid
            // never matches.
            if (DeviceId.Equals(guid))
	        {
                foreach (var nicDto in ExpectNicDtos)
                {
                    foreach (var discoveryHostNicDto in data.Host.NICs)
                    {
                        // A match needs all four fields equal on one reported NIC. One such pair
                        // is enough for true, and an empty ExpectNicDtos gives false.
                        if (discoveryHostNicDto.MACAddress.Equals(nicDto.MACAddress) && discoveryHostNicDto.IPAddress.Equals(nicDto.IPAddress) && discoveryHostNicDto.DefaultGateway.Equals(nicDto.DefaultGateway) && discoveryHostNicDto.SubNetMask.Equals(nicDto.SubNetMask))
                        {
                            same = true;
                            break;
                        }
                    }
                }
	        }

            return same;
        }

        internal override void Dispose()
        {
            base.Dispose();
            if (NicDtos != null)
            {
                NicDtos.Clear();
            }
        }
    }
}
