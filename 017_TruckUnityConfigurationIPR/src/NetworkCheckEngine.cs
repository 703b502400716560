/*
 * Checks the network settings of a list of devices and reports each problem as a "Network" message
 * through ConfigCheckUnity.Instance.AddCheckList. CheckNetworkConfig is the entry point: it
 * filters the devices, then runs five checks in a fixed order, and each check returns false when
 * it has reported something. Nearly every check reads the pending settings in ModifyData when
 * present and falls back to the device itself, while messages point at the original device.
 * CheckGatewayNumberPerDevice is not part of that chain; it only adds messages and returns
 * nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Lib.Base;
using Truck.Model.Configuration;
using Truck.Unity.Configuration.Lib;

namespace Truck.Unity.Configuration.IPR
{
    public class NetworkCheckEngine
    {
        public string NullIpAdressPattern = @"^((?:0|00|000)\.){3}(?:0|00|000){1}$";
        /// <summary>
        /// Shared instance; the only per-instance state is the pattern string above.
        /// </summary>
        public static readonly NetworkCheckEngine Instance = new NetworkCheckEngine();
        public bool CheckNetworkConfig(CommonData device, bool checkOfflineDevices = false)
        {
            // Wraps the single device in a list so it goes through the same checks as a batch.
            return CheckNetworkConfig(new List<CommonData> { device }, checkOfflineDevices);
        }

        public bool CheckNetworkConfig(List<CommonData> deviceList, bool checkOfflineDevices = false)
        {
            // Starts false so that an exception thrown by any check, or a null list, makes the
            // method return false after logging.
            bool success = false;
            try
            {
                // Offline devices are skipped unless checkOfflineDevices is true; they also drop
                // out of the duplicate comparisons, so an offline device's address cannot clash
                // with an online one.
                var devicesToCheck = deviceList.Where(x => checkOfflineDevices || x.IsOnline).ToList();
                success = CheckIpAddressDuplicate(devicesToCheck);
                // The && chain short-circuits: a later check runs only when every earlier one
                // passed, so its messages appear only once the earlier problems are gone.
                success = success && CheckGatewayValidity(devicesToCheck);
                success = success && CheckResetOfMask(devicesToCheck);
                success = success && CheckJumboFrame(devicesToCheck);
                success = success && CheckGatewayConfiguration(devicesToCheck);
            }
            catch (Exception ex)
            {
                Logger.Error("TruckManager.log", "Error during the network configuration check", ex);
            }

            return success;
        }

        /// <summary>
        /// Flags every NIC whose default gateway is the same address as the NIC's own IP, one
        /// message per such NIC; NICs with a blank IP or gateway are left out of the pairs.
        /// </summary>
        internal bool CheckGatewayConfiguration(List<CommonData> dataList)
        {
            bool result = true;
            foreach (var device in dataList)
            {
                var ipGatewayPairs = ((device.ModifyData ?? device).HostNicDtos ?? new List<HostNicDto>()).Where(h => !string.IsNullOrWhiteSpace(h.IPAddress) && !string.IsNullOrWhiteSpace(h.DefaultGateway)).Select(n => new { Ip1 = n.IPAddress, Ip2 = n.DefaultGateway });
                foreach (var nw in ipGatewayPairs)
                {
                    if (EqualsIps(nw.Ip1, nw.Ip2))
                    {
                        result = false;
                        ConfigCheckUnity.Instance.AddCheckList(
                            new CommonMessageModel
                            {
                                ConfigurationPart = "Network",
                                Data = device,
                                Message = $"The default gateway IP address {nw.Ip2} must be different from the device IP address"
                            });
                    }
                }
            }

            return result;
        }

        private bool EqualsIps(string ip1, string ip2)
        {
            var splittedIp1 = ip1.Split('.');
            var splittedIp2 = ip2.Split('.');
            if (splittedIp1.Length != splittedIp2.Length)
            {
                return false;
            }

            // True only when no position differs, that is, all parts are equal in order.
            return !splittedIp1.Where((t, i) => t != splittedIp2[i]).Any();
        }

        /// <summary>
        /// For each XT device, takes the network of its first NIC, then requires every NIC of a
        /// non-XT device on that same network to have an MTU of "9000" or "unknown". XT devices
        /// without a valid first IP and mask are skipped.
        /// </summary>
        private bool CheckJumboFrame(List<CommonData> dataList)
        {
            bool result = true;
            List<CommonData> pickedDeviceList = (from oneDevice in dataList where oneDevice.CustomDeviceType == DeviceType.XT select oneDevice).Select(device => device).ToList();
            foreach (CommonData objectDevice in pickedDeviceList)
            {
                CommonData mainDevice = objectDevice.ModifyData ?? objectDevice;
                if (mainDevice.HostNicDtos == null || mainDevice.HostNicDtos.Count == 0)
                {
                    continue;
                }

                if (!NetworkValidators.IsValidIpAddress(mainDevice.HostNicDtos[0].IPAddress, false))
                {
                    continue;
                }

                var mainDeviceIpArray = mainDevice.HostNicDtos[0].IPAddress.Split('.');

                if (!NetworkValidators.IsValidIpAddress(mainDevice.HostNicDtos[0].SubNetMask, false))
                {
                    continue;
                }

                var subnetMaskArray = mainDevice.HostNicDtos[0].SubNetMask.Split('.');

                var compareIp = string.Format("{0}.{1}.{2}.{3}",
                    mainDeviceIpArray[0].ToInt32() & subnetMaskArray[0].ToInt32(),
                    mainDeviceIpArray[1].ToInt32() & subnetMaskArray[1].ToInt32(),
                    mainDeviceIpArray[2].ToInt32() & subnetMaskArray[2].ToInt32(),
                    mainDeviceIpArray[3].ToInt32() & subnetMaskArray[3].ToInt32());
                // Every non-XT device in the list is compared, whichever XT device found it, so a
                // NIC on a network shared by two XT devices is reported once for each.
                foreach (var objectDataToPick in dataList.Where(oneDevice => oneDevice.CustomDeviceType != DeviceType.XT))
                {
                    CommonData dataToPick = objectDataToPick.ModifyData ?? objectDataToPick;
                    if (dataToPick.HostNicDtos == null)
                    {
                        continue;
                    }

                    foreach (HostNicDto hostNicDto in dataToPick.HostNicDtos)
                    {
                        if (!NetworkValidators.IsValidIpAddress(hostNicDto.IPAddress, false))
                        {
                            continue;
                        }

                        var ipArray = hostNicDto.IPAddress.Split('.');

                        if (!NetworkValidators.IsValidIpAddress(hostNicDto.SubNetMask, false))
                        {
                            continue;
                        }

                        var subnetMaskArrayDataToPick = hostNicDto.SubNetMask.Split('.');

                        var compareIpDataToPick = string.Format("{0}.{1}.{2}.{3}",
                            ipArray[0].ToInt32() & subnetMaskArrayDataToPick[0].ToInt32(),
                            ipArray[1].ToInt32() & subnetMaskArrayDataToPick[1].ToInt32(),
                            ipArray[2].ToInt32() & subnetMaskArrayDataToPick[2].ToInt32(),
                            ipArray[3].ToInt32() & subnetMaskArrayDataToPick[3].ToInt32());

                        // Only NICs whose network address text equals the XT device's one go on to
                        // the MTU test.
                        if (!compareIp.Equals(compareIpDataToPick))
                        {
                            continue;
                        }

                        // The MTU is read from the NIC with the same MAC address in the device's
                        // own HostNicDtos, not from ModifyData; if no NIC there has that MAC, Find
                        // returns null, the access throws, and CheckNetworkConfig logs it and
                        // returns false.
                        var storedNic = objectDataToPick.HostNicDtos.Find(t => hostNicDto.MACAddress.Equals(t.MACAddress));

                        // "unknown" is compared ignoring case, "9000" must match exactly.
                        if (storedNic.MTU.Equals("unknown", StringComparison.CurrentCultureIgnoreCase) || storedNic.MTU.Equals("9000"))
                        {
                            continue;
                        }

                        // One message per offending NIC, so a device can be listed several times.
                        result = false;
                        ConfigCheckUnity.Instance.AddCheckList(
                            new CommonMessageModel
                            {
                                ConfigurationPart = "Network",
                                Data = objectDataToPick,
                                Message = "The Jumbo Frame isn't 9KB"
                            });
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// For each non-XT device with NICs, exactly one NIC must carry a gateway; zero gateways or
        /// two or more both produce the message.
        /// </summary>
        internal void CheckGatewayNumberPerDevice(List<CommonData> dataList)
        {
            foreach (CommonData objectDevice in dataList)
            {
                CommonData mainDevice = objectDevice.ModifyData ?? objectDevice;
                if (mainDevice.HostNicDtos == null || objectDevice.CustomDeviceType == DeviceType.XT)
                {
                    continue;
                }

                if (mainDevice.HostNicDtos.Count(nic => !nic.DefaultGateway.IsNullOrEmpty() && !nic.DefaultGateway.Equals("0.0.0.0")) != 1)
                {
                    ConfigCheckUnity.Instance.AddCheckList(new CommonMessageModel
                    {
                        ConfigurationPart = "Network",
                        Data = objectDevice,
                        Message = "The gateway number is incorrect. Only one gateway IP per computer"
                    });
                }
            }
        }

        /// <summary>
        /// Method responsible for check if don't have any mask reset (ex.: "0.0.0.0")
        /// </summary>
        public bool CheckResetOfMask(List<CommonData> dataList)
        {
            bool success = true;
            foreach (var device in dataList)
            {
                // Pending mask values come from ModifyData when present; they are compared with
                // the device's own NICs below.
                var commonDataToCheck = device.ModifyData ?? device;
                if (commonDataToCheck.HostNicDtos == null)
                {
                    continue;
                }

                // The original device: messages point at it and its NICs are the reference for the
                // comparison.
                var data = device;
                commonDataToCheck.HostNicDtos.ForEach(nicInfo =>
                {
                    if (nicInfo == null)
                    {
                        return;
                    }

                    // Built per NIC from the field's current value, so a changed pattern applies
                    // on the next call.
                    Regex maskValidator = new Regex(NullIpAdressPattern);
                    if (maskValidator.Match(nicInfo.SubNetMask).Success)
                    {
                        // A report needs a NIC on the original device with the same FriendlyName
                        // whose mask is set and not all zeros, meaning a mask that had a value is
                        // being zeroed. When ModifyData is null both sides are the same list, so
                        // the NIC compares with itself and another NIC of that name would be
                        // needed.
                        if (data.HostNicDtos != null && data.HostNicDtos.Any(
                            h => h.FriendlyName.Equals(nicInfo.FriendlyName) && !string.IsNullOrWhiteSpace(h.SubNetMask) &&
                                 !maskValidator.Match(h.SubNetMask).Success))
                        {
                            success = false;
                            ConfigCheckUnity.Instance.AddCheckList(new CommonMessageModel
                            {
                                ConfigurationPart = "Network",
                                Data = data,
                                Message = "A mask cannot be reset (i.e. '0.0.0.0')"
                            });
                        }
                    }
                });
            }

            return success;
        }

        private bool CheckIpAddressDuplicate(List<CommonData> dataList)
        {
            bool success = true;
            foreach (var currentDevice in dataList)
            {

                // Same pending-versus-original split as in CheckResetOfMask, here applied to IP
                // addresses.
                var commonDataToCheck = currentDevice.ModifyData ?? currentDevice;

                if (commonDataToCheck.HostNicDtos == null)
                {
                    continue;
                }

                var data = currentDevice;
                commonDataToCheck.HostNicDtos.ForEach(nicInfo =>
                {
                    if (nicInfo == null)
                    {
                        return;
                    }

                    Regex ipValidator = new Regex(NullIpAdressPattern);
                    // Regex.Match throws ArgumentNullException on a null IPAddress, which ends the
                    // whole check through the catch in CheckNetworkConfig.
                    if (ipValidator.Match(nicInfo.IPAddress).Success)
                    {
                        if (data.HostNicDtos != null && data.HostNicDtos.Any(h => h.FriendlyName.Equals(nicInfo.FriendlyName) && !string.IsNullOrWhiteSpace(h.IPAddress) && !ipValidator.Match(h.IPAddress).Success))
                        {
                            success = false;
                            ConfigCheckUnity.Instance.AddCheckList(new CommonMessageModel
                            {
                                ConfigurationPart = "Network",
                                Data = data,
                                Message = "An IP address cannot be reset (i.e. '0.0.0.0')"
                            });
                        }
                    }

                    if (dataList.Any(device => !device.DeviceGuid.Equals(commonDataToCheck.DeviceGuid) && (device.ModifyData ?? device).HostNicDtos != null && (device.ModifyData ?? device).HostNicDtos.Any(nic => NetworkValidators.IsValidIpAddress(nicInfo.IPAddress, true) && NetworkValidators.IsValidIpAddress(nic.IPAddress, true) && nic.IPAddress.Equals(nicInfo.IPAddress) && !nic.IPAddress.Equals("0.0.0.0"))))
                    {
                        success = false;
                        ConfigCheckUnity.Instance.AddCheckList(new CommonMessageModel
                        {
                            ConfigurationPart = "Network",
                            Data = data,
                            Message = $"IP address {nicInfo.IPAddress} is duplicated"
                        });
                    }
                });
            }

            // Pairs each XT device with the GBE1 and GBE2 addresses read from its plugin.
            List<Tuple<CommonData, List<string>>> xt = new List<Tuple<CommonData, List<string>>>();
            // Only XT devices whose first product has a plugin are read.
            foreach (CommonData device in dataList.Where(t => t.CustomDeviceType == DeviceType.XT && t.Products != null && t.Products[0].Plugin != null).Select(t => t).ToList())
            {
                List<string> gbes = new List<string>();
                try
                {
                    var ipExtractedGbe1 = device.Products[0].Plugin.RemotePlugin.GetParameterValue("/network/gbe/1/ipaddress");
                    string gbe1 = string.Format("{0}.{1}.{2}.{3}",
                        ipExtractedGbe1.ToInt32() & 0x000000ff,
                        (ipExtractedGbe1.ToInt32() & 0x0000ff00) >> 8,
                        (ipExtractedGbe1.ToInt32() & 0x00ff0000) >> 16,
                        (ipExtractedGbe1.ToInt32() & 0xff000000) >> 24);
                    gbes.Add(gbe1);

                    var ipExtractedGbe2 = device.Products[0].Plugin.RemotePlugin.GetParameterValue("/network/gbe/2/ipaddress");
                    string gbe2 = string.Format("{0}.{1}.{2}.{3}",
                        ipExtractedGbe2.ToInt32() & 0x000000ff,
                        (ipExtractedGbe2.ToInt32() & 0x0000ff00) >> 8,
                        (ipExtractedGbe2.ToInt32() & 0x00ff0000) >> 16,
                        (ipExtractedGbe2.ToInt32() & 0xff000000) >> 24);
                    gbes.Add(gbe2);
                }
                catch (Exception ex)
                {
                    // A failed read is passed to the plugin exception handler; the device is still
                    // added below with whatever addresses were read before the failure, possibly
                    // none.
                    ExceptionMessageUnity.DealWithPluginExceptionAction.Invoke(null, device, ex, "GetParameterValue");
                }
                xt.Add(new Tuple<CommonData, List<string>>(device, gbes));
            }

            foreach (var oneXT in xt)
            {
                // i is the GBE slot, shown as i + 1 in the message.
                for (int i = 0; i < oneXT.Item2.Count; ++i)
                {
                    // Any slot of another XT device counts, so GBE1 of one device matching GBE2 of
                    // another is a duplicate; the two slots of the same device are never compared
                    // with each other, nor with host NIC addresses.
                    if (xt.Any(xtData => !xtData.Item1.DeviceGuid.Equals(oneXT.Item1.DeviceGuid) && xtData.Item2.Any(gbe => gbe.Equals(oneXT.Item2[i]))))
                    {
                        success = false;
                        ConfigCheckUnity.Instance.AddCheckList(new CommonMessageModel
                        {
                            ConfigurationPart = "Network",
                            Data = oneXT.Item1,
                            Message = $"GBE{i + 1} IP {oneXT.Item2[i]} is duplicated"
                        });
                    }
                }
            }
            return success;
        }

        private bool CheckGatewayValidity(List<CommonData> dataList)
        {
            bool success = true;
            foreach (var commonData in dataList)
            {
                var commonDataToCheck = commonData.ModifyData ?? commonData;
                if (commonDataToCheck.HostNicDtos == null)
                {
                    continue;
                }

                // Each NIC can raise up to three format messages and then, if all its values are
                // usable, one subnet message.
                commonDataToCheck.HostNicDtos.ForEach(nicInfo =>
                {
                    // Cleared by any format failure below so that the subnet comparison only
                    // splits strings the validators accepted.
                    var isIpAdressValid = true;
                    if (!NetworkValidators.IsValidIpAddress(nicInfo.IPAddress, true))
                    {
                        success = false;
                        ConfigCheckUnity.Instance.AddCheckList(new CommonMessageModel
                        {
                            ConfigurationPart = "Network",
                            Data = commonData,
                            Message = $"IP address {nicInfo.IPAddress} isn't a valid IP address"
                        });
                        isIpAdressValid = false;
                    }

                    if (!NetworkValidators.IsValidMask(nicInfo.SubNetMask))
                    {
                        success = false;
                        ConfigCheckUnity.Instance.AddCheckList(new CommonMessageModel
                        {
                            ConfigurationPart = "Network",
                            Data = commonData,
                            Message = $"Subnet mask {nicInfo.SubNetMask} isn't a valid mask"
                        });
                        isIpAdressValid = false;
                    }

                    // An empty gateway is allowed and raises no message here.
                    if (!NetworkValidators.IsValidIpAddress(nicInfo.DefaultGateway, false) && !nicInfo.DefaultGateway.IsNullOrEmpty())
                    {
                        success = false;
                        ConfigCheckUnity.Instance.AddCheckList(new CommonMessageModel
                        {
                            ConfigurationPart = "Network",
                            Data = commonData,
                            Message = $"Gateway {nicInfo.DefaultGateway} isn't a valid IP address"
                        });
                        isIpAdressValid = false;
                    }

                    // With no gateway there is nothing to compare against the IP's network.
                    if (!isIpAdressValid || nicInfo.DefaultGateway.IsNullOrEmpty())
                    {
                        return;
                    }

                    var arrayNetworkIp = nicInfo.IPAddress.Split('.');
                    var arrayNetworkMask = nicInfo.SubNetMask.Split('.');
                    var arrayNetworkGateway = nicInfo.DefaultGateway.Split('.');
                    for (int i = 0; i < 4; i++)
                    {
                        if ((arrayNetworkIp[i].ToInt32() & arrayNetworkMask[i].ToInt32()) != (arrayNetworkGateway[i].ToInt32() & arrayNetworkMask[i].ToInt32()))
                        {
                            success = false;
                            ConfigCheckUnity.Instance.AddCheckList(new CommonMessageModel
                            {
                                ConfigurationPart = "Network",
                                Data = commonData,
                                Message = $"Gateway IP address {nicInfo.DefaultGateway} must be consistent with device’s IP address and subnet mask or left empty"
                            });
                            // Leaves the lambda for this NIC only, so at most one subnet message
                            // per NIC, and the loop goes on with the next NIC.
                            return;
                        }
                    }

                });
            }

            return success;
        }
    }
}
