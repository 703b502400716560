/*
 * Checks rules that span several products across the selected devices and reports each broken rule
 * to ConfigCheckUnity as a message. CheckAllDeviceConfig drives the whole run: it takes a cloned
 * list of selected devices and has BuildDeviceList turn it into one IPRData entry per product,
 * holding the rule data that product's plugin declares. It then runs the network and per-product
 * configuration checks, and after them the rule checks, all of which read the shared _iprDataList.
 * Because that list is rebuilt on every run, the private checks only make sense after
 * BuildDeviceList has filled it.
 */
using Lib.Base;
using System;
using System.Collections.Generic;
using System.Linq;
using Truck.Model.Configuration;
using Truck.Unity.Configuration.Data;
using Truck.Unity.Configuration.Lib;

namespace Truck.Unity.Configuration.IPR
{
    /// <summary>
    /// Holds the rule data of the current check run in one shared list, so a single instance is
    /// exposed and the constructor is private.
    /// </summary>
    public class InterProductRuleEngine
    {
        public static readonly InterProductRuleEngine Instance = new InterProductRuleEngine();

        /// <summary>
        /// Filled by BuildDeviceList and read by every rule check; each call to BuildDeviceList
        /// replaces the whole contents.
        /// </summary>
        private readonly SyncListTruck<IPRData> _iprDataList = new SyncListTruck<IPRData>();

        private InterProductRuleEngine()
        {
        }

        #region Private Method

        #region Fill Data

        /// <summary>
        /// Clears the list first, so entries from an earlier run never mix with the new device set.
        /// </summary>
        public void BuildDeviceList(List<CommonData> deviceList)
        {
            _iprDataList.Clear();
            foreach (CommonData commonData in deviceList)
            {
                // Offline devices get no entries at all, so no rule checks them and no rule counts
                // their values.
                if (commonData.IsOnline == false)
                    continue;
                // Adds one entry per product, so a device with several products shows up several
                // times under the same DeviceGUID; later checks compare DeviceGUID so that a
                // device does not clash with itself.
                commonData.Products.ForEach(item =>
                {
                    var iprData = new IPRData
                    {
                        DeviceGUID = commonData.DeviceGuid,
                        Devicetype = commonData.CustomDeviceType,
                        Producttype = item.ProductType,
                        Data = commonData,
                        Plugin = item.Plugin

                    };
                    // A product without a plugin still gets an entry, but its rule fields stay
                    // unset, and every check filters on Plugin before reading them.
                    if (item.Plugin != null)
                    {
                        // The fields are set in order, so if a plugin call throws, the fields
                        // after it stay unset and the entry is still added below.
                        // RequiredGbeconnectRecorder is set last, so a non-null recorder value
                        // means the plain RequiredGbeconnect was set as well.
                        try
                        {
                            iprData.UniqueValues = item.Plugin.RemotePlugin.GetUniqueValues();
                            iprData.UniqueValuesPairs = item.Plugin.RemotePlugin.GetUniqueValuePairs();
                            iprData.RequiredValues = item.Plugin.RemotePlugin.GetRequiredValues();
                            iprData.MustAccessAllNetworks = item.Plugin.RemotePlugin.MustAccessAllNetworks();
                            iprData.RequiredGbeconnect = new RequiredGbeConnection()
                            {
                                HiResRequiredGbeConnection = item.Plugin.RemotePlugin.GetRequiredGbeConnectionsPerXTServer("HiRes"),
                                LoResRequiredGbeConnection = item.Plugin.RemotePlugin.GetRequiredGbeConnectionsPerXTServer("LoRes"),
                                UnreservedRequiredGbeConnection = item.Plugin.RemotePlugin.GetRequiredGbeConnectionsPerXTServer("Unreserved")
                            };
                            iprData.RequiredGbeconnectRecorder = new RequiredGbeConnection()
                            {
                                HiResRequiredGbeConnection = item.Plugin.RemotePlugin.GetRequiredGbeConnectionsPerXTServerRecorder("HiRes"),
                                LoResRequiredGbeConnection = item.Plugin.RemotePlugin.GetRequiredGbeConnectionsPerXTServerRecorder("LoRes"),
                                UnreservedRequiredGbeConnection = item.Plugin.RemotePlugin.GetRequiredGbeConnectionsPerXTServerRecorder("Unreserved")
                            };
                        }
                        catch (Exception ex)
                        {
                            Logger.Error("TruckManager.log", "Exception in BuildDeviceList() when IPR check.", ex);
                            ExceptionMessageUnity.DealWithPluginExceptionAction(null, commonData, ex, "InterProductRules");
                        }
                    }
                    // Runs even after a caught plugin error, so the entry still counts toward the
                    // list size checked in CheckAllDeviceConfig.
                    _iprDataList.Add(iprData);
                });
            }
        }

        #endregion

        #region Check Method

        /// <summary>
        /// Returns true only when every check passes; each failure has already been added to
        /// ConfigCheckUnity by the check that found it. Any exception that escapes is logged and
        /// turned into false.
        /// </summary>
        public bool CheckAllDeviceConfig()
        {
            try
            {
                List<CommonData> deviceList = DataCache.Instance.CloneSelectDatas(true);
                BuildDeviceList(deviceList);
                // With no online product there is nothing to compare, so the run passes.
                if (_iprDataList.Count <= 0)
                    return true;
                // Uses the non-short-circuit & so both checks run and both can add messages, even
                // when the first one fails. The rule checks below run only when both pass.
                if ((NetworkCheck(deviceList) & ConfigurationCheck(deviceList)) == false)
                    return false;
                // Again uses &, so all five rule checks run and each reports its own problems in
                // one pass, instead of stopping at the first failure.
                return UniqueValuesCheck() & UniqueValuePairsCheck() & RequiredValuesCheck() & MustAccessAllNetworksCheck() & RequiredGbeConnectionsPerXtServerCheck();
            }
            catch (Exception ex)
            {
                Logger.Error("TruckManager.log", "Exception in CheckAllDeviceConfig() when IPR check.", ex);
                return false;
            }
        }

        /// <summary>
        /// Needs the sum asked for by all products plus a per-recorder sum scaled by the XT's input
        /// count. For example, a sum of 2, a per-recorder sum of 1 and 4 inputs give 6; if the XT
        /// has 5 HiRes connections, a message asking for 6 is added and false is returned.
        /// </summary>
        private bool CheckHiRes(IPRData iprData, int hiResconnectionSum,
            int hiResconnectionSumPerRec, int recCount)
        {

            int presentHiResConnection;

            try
            {
                // The per-recorder demand grows linearly with recCount, so a recCount of 0 leaves
                // only the plain sum.
                int completeHiResconnectionsum = hiResconnectionSum + hiResconnectionSumPerRec * recCount;
                presentHiResConnection = iprData.Plugin.RemotePlugin.GetParameterValue("/network/gbe/connections/hires/count").ToInt32();
                // A required total of 0 or less never fails, whatever count the device reports.
                if ((completeHiResconnectionsum > 0) && (presentHiResConnection < completeHiResconnectionsum))
                {
                    ConfigCheckUnity.Instance.AddCheckList(new CommonMessageModel
                    {
                        SetHiRes = true,
                        ConfigurationPart = "Gbe",
                        DesiredHiResConnections = ((completeHiResconnectionsum > 0) && (presentHiResConnection < completeHiResconnectionsum) ? completeHiResconnectionsum : 0),
                        Data = iprData.Data,
                        Message = string.Format("{0} has {1} HiRes connections, but the other devices need {2} HiRes connections at least", iprData.Producttype, presentHiResConnection, completeHiResconnectionsum)
                    });
                    return false;
                }

            }
            catch (Exception e)
            {
                // A plugin failure is reported as a plugin exception and the method still returns
                // true, so this XT does not fail the HiRes rule.
                ExceptionMessageUnity.DealWithPluginExceptionAction(null, iprData.Data, e, "GetParameterValue");

            }
            return true;
        }

        /// <summary>
        /// Same idea as CheckHiRes for unreserved connections, but an error is reported as a
        /// check-list message rather than a plugin exception. The method still returns true after
        /// an error.
        /// </summary>
        private bool CheckUnreserved(IPRData iprData, int unreservedconnectionSum,
            int unreservedconnectionSumPerRec, int recCount)
        {
            // Skips the plugin query when neither sum asks for anything; this test adds the raw
            // per-recorder sum without scaling it by recCount.
            if (unreservedconnectionSum + unreservedconnectionSumPerRec == 0)
            {
                return true;
            }

            int completeUnreservedconnectionsum = 0;
            try
            {
                // For example, a sum of 0, a per-recorder sum of 2 and 3 inputs give 6, which the
                // device must meet or exceed.
                completeUnreservedconnectionsum = unreservedconnectionSum + unreservedconnectionSumPerRec * recCount;

                // A recCount of 0 with a plain sum of 0 lands here, so no plugin read is made.
                if (completeUnreservedconnectionsum <= 0)
                {
                    return true;
                }

                var presentUnreservedConnectionNum =
                    iprData.Plugin.RemotePlugin.GetParameterValue("/network/gbe/connections/unreserved/count").ToInt32();

                if ((completeUnreservedconnectionsum > 0) && (presentUnreservedConnectionNum < completeUnreservedconnectionsum))
                {
                    ConfigCheckUnity.Instance.AddCheckList(new CommonMessageModel
                    {
                        DesiredUnreservedConnections = completeUnreservedconnectionsum,
                        ConfigurationPart = "Gbe",
                        Data = iprData.Data,
                        Message = string.Format("The device doesn't have enough unreserved connections left ({0} connections available/{1} requested)",
                            presentUnreservedConnectionNum, completeUnreservedconnectionsum)
                    });
                    return false;
                }

            }
            catch (Exception)
            {
                // The message carries whatever total was computed before the exception, which is 0
                // if the failure came before that line.
                ConfigCheckUnity.Instance.AddCheckList(new CommonMessageModel
                {
                    DesiredUnreservedConnections = completeUnreservedconnectionsum,
                    ConfigurationPart = "Gbe",
                    Data = iprData.Data,
                    Message = "An error occured during the check of the unreserved connections"
                });
            }
            // Reached both on success and after the catch block, so an unreserved read error adds
            // a message without failing the result.
            return true;
        }

        /// <summary>
        /// When LoRes connections are needed at all, this also requires the video proxy codec to be
        /// enabled and gigabit prioritization mode to be "Enabled", besides having enough LoRes
        /// connections.
        /// </summary>
        private bool CheckLoRes(IPRData iprData, int loResconnectionSum,
            int loResconnectionSumPerRec, int recCount)
        {

            int completeLoResConnectionSum = 0;
            try
            {
                completeLoResConnectionSum = loResconnectionSum + loResconnectionSumPerRec * recCount;
                // All three parameters are read before the test, so a failure in any of them goes
                // to the catch block, which counts as a failed check.
                bool lowResProxy =
                    iprData.Plugin.RemotePlugin.GetParameterValue("/video/codecs/proxy/enabled").ToBoolean();
                bool gigabithPrioritization =
                    (iprData.Plugin.RemotePlugin.GetParameterValue("/network/gbe/connections/prioritizationmode").Equals("Enabled", StringComparison.CurrentCultureIgnoreCase));
                int presentLoResconnectionsNum =
                    iprData.Plugin.RemotePlugin.GetParameterValue("/network/gbe/connections/lores/count").ToInt32();

                // Fails if any one of the three conditions is missing. For example, with 4
                // required, 6 present and the proxy off, the check still fails.
                if ((completeLoResConnectionSum > 0) && (!lowResProxy || !gigabithPrioritization || (presentLoResconnectionsNum < completeLoResConnectionSum)))
                {
                    ConfigCheckUnity.Instance.AddCheckList(new CommonMessageModel
                    {
                        SetLoRes = true,
                        DesiredLoResConnections = ((completeLoResConnectionSum > 0) && (presentLoResconnectionsNum < completeLoResConnectionSum)) ? completeLoResConnectionSum : 0,
                        ConfigurationPart = "Gbe",
                        Data = iprData.Data,
                        Message = string.Format("{0} has {1} LoRes connections, but the other devices need {2} LoRes connections at least", iprData.Producttype, presentLoResconnectionsNum, completeLoResConnectionSum)
                    });
                    return false;
                }
            }
            catch (Exception)
            {
                // Unlike CheckHiRes and CheckUnreserved, an error here adds a message and returns
                // false.
                ConfigCheckUnity.Instance.AddCheckList(new CommonMessageModel
                {
                    SetLoRes = true,
                    DesiredLoResConnections = completeLoResConnectionSum,
                    ConfigurationPart = "Gbe",
                    Data = iprData.Data,
                    Message = "Gigabit priorities configuration does not meet some product needs"
                });
                return false;
            }
            return true;
        }

        /// <summary>
        /// Only XT devices are checked, but the demand sums cover every entry that has plugin rule
        /// data, XT entries included. Each XT is then checked against the same totals, scaled by
        /// its own input count.
        /// </summary>
        private bool RequiredGbeConnectionsPerXtServerCheck()
        {
            // Without an XT there is no server to hold connections, so the rule passes without
            // reading any plugin.
            if (_iprDataList.Count(t => t.Devicetype == DeviceType.XT) == 0)
            {
                return true;
            }

            // Every sum filters on RequiredGbeconnectRecorder, which is only set when both
            // connection records were filled in BuildDeviceList, so the plain record is never read
            // as null here.
            var xtServerHiResConnectionSumRec = _iprDataList.Where(iprData => iprData.Plugin != null && iprData.RequiredGbeconnectRecorder != null).Sum(iprData => iprData.RequiredGbeconnectRecorder.HiResRequiredGbeConnection);

            var xtServerHiResConnectionSum = _iprDataList.Where(iprData => iprData.Plugin != null && iprData.RequiredGbeconnectRecorder != null).Sum(iprData => iprData.RequiredGbeconnect.HiResRequiredGbeConnection);

            var xtServerUnreservedConnectionSumRec = _iprDataList.Where(iprd => iprd.Plugin != null && iprd.RequiredGbeconnectRecorder != null).Sum(iprd => iprd.RequiredGbeconnectRecorder.UnreservedRequiredGbeConnection);

            var xtServerUnreservedConnectionSum =
            _iprDataList.Where(iprd => iprd.Plugin != null && iprd.RequiredGbeconnectRecorder != null).Sum(iprd => iprd.RequiredGbeconnect.UnreservedRequiredGbeConnection);

            var xtServerLoResConnectionSumRec =
            _iprDataList.Where(iprData => iprData.Plugin != null && iprData.RequiredGbeconnectRecorder != null).Sum(iprData => iprData.RequiredGbeconnectRecorder.LoResRequiredGbeConnection);

            var xtServerLoResConnectionSum =
            _iprDataList.Where(iprData => iprData.Plugin != null && iprData.RequiredGbeconnectRecorder != null).Sum(iprData => iprData.RequiredGbeconnect.LoResRequiredGbeConnection);

            bool res = true;
            // ToList takes a snapshot of the XT entries before plugin calls are made inside the
            // loop.
            foreach (var iprData in _iprDataList.Where(t => t.Devicetype == DeviceType.XT && t.Plugin != null).Select(t => t).ToList())
            {
                // The input count reported by the XT is used as the multiplier for the
                // per-recorder sums.
                var recCount = iprData.Plugin.RemotePlugin.GetParameterValue("/channels/inputs/count").ToInt32();
                // The && short-circuits, so once one check fails, the later checks for this XT and
                // for all the remaining XTs are skipped and add no messages.
                res = res && CheckHiRes(iprData, xtServerHiResConnectionSum, xtServerHiResConnectionSumRec, recCount);
                res = res && CheckLoRes(iprData, xtServerLoResConnectionSum, xtServerLoResConnectionSumRec, recCount);
                res = res && CheckUnreserved(iprData, xtServerUnreservedConnectionSum, xtServerUnreservedConnectionSumRec, recCount);
            }
            return res;
        }

        /// <summary>
        /// Get a GBE subnet with the format x.x.x.x (x = 0 to 255)
        /// </summary>
        /// <param name="plugin">The plugin identifying the GBE</param>
        /// <param name="gbeIpParameterName">The GBE IP address parameter name</param>
        /// <param name="gbeSubnetMaskParameterName">The GBE subnet mask parameter name</param>
        /// <returns>The subnet associated to the plugin and GBE names</returns>
        private static string GetGbeSubnetFromPlugin(Host.RemotePlugin plugin, string gbeIpParameterName, string gbeSubnetMaskParameterName)
        {
            string ipAddress = plugin.GetParameterValue(gbeIpParameterName);
            string ipSubnet = plugin.GetParameterValue(gbeSubnetMaskParameterName);

            return string.Format("{0}.{1}.{2}.{3}",
                (ipAddress.ToInt32() & 0xFF & (ipSubnet.ToInt32() & 0xFF)),
                (ipAddress.ToInt32() >> 8 & 0xFF & (ipSubnet.ToInt32() >> 8 & 0xFF)),
                (ipAddress.ToInt32() >> 16 & 0xFF & (ipSubnet.ToInt32() >> 16 & 0xFF)),
                (ipAddress.ToInt32() >> 24 & 0xFF & (ipSubnet.ToInt32() >> 24 & 0xFF)));
        }

        /// <summary>
        /// Takes three subnets from each XT: its two GBE networks and the subnet of its first host
        /// NIC. Each non-XT product that declares MustAccessAllNetworks must then have network
        /// adapters that match at least two of them, and this is tested against each XT in turn.
        /// </summary>
        private bool MustAccessAllNetworksCheck()
        {
            var res = true;
            var networkAdresses = new List<Tuple<IPRData, List<string>>>();

            // A failure while reading one XT is reported and only that XT is left out of
            // networkAdresses; the others are still gathered.
            foreach (var item in _iprDataList.Where(t => t.Devicetype == DeviceType.XT && t.Plugin != null).Select(t => t).ToList())
            {
                try
                {
                    var networkAddress = new List<string>();

                    // The lan subnet
                    networkAddress.Add(GetGbeSubnetFromPlugin(item.Plugin.RemotePlugin, "/network/gbe/1/ipaddress", "/network/gbe/1/subnetmask"));

                    // The PC Lan subnet
                    networkAddress.Add(GetGbeSubnetFromPlugin(item.Plugin.RemotePlugin, "/network/gbe/2/ipaddress", "/network/gbe/2/subnetmask"));

                    // Prefers the pending modified data when present, so edits not yet applied are
                    // what get checked.
                    var connection = item.Data.ModifyData ?? item.Data;
                    // An XT whose first host NIC has an invalid address or mask is skipped without
                    // a message, so it places no demand on the other products.
                    if (NetworkValidators.IsValidIpAddress(connection.HostNicDtos[0].IPAddress, false) == false)
                    {
                        continue;
                    }
                    var capoIP = connection.HostNicDtos[0].IPAddress.Split('.');
                    if (NetworkValidators.IsValidIpAddress(connection.HostNicDtos[0].SubNetMask, false) == false)
                    {
                        continue;
                    }
                    var capoSubnet = connection.HostNicDtos[0].SubNetMask.Split('.');
                    //The XT SystemControler subnet
                    var subnet = string.Format("{0}.{1}.{2}.{3}", capoIP[0].ToInt32() & capoSubnet[0].ToInt32(), capoIP[1].ToInt32() & capoSubnet[1].ToInt32(), capoIP[2].ToInt32() & capoSubnet[2].ToInt32(), capoIP[3].ToInt32() & capoSubnet[3].ToInt32());
                    networkAddress.Add(subnet);

                    networkAdresses.Add(new Tuple<IPRData, List<string>>(item, networkAddress));
                }
                catch (Exception ex)
                {
                    ExceptionMessageUnity.DealWithPluginExceptionAction(null, item.Data, ex, "GetParameterValue");
                }
            }

            // With no usable XT subnets there is nothing to reach, so the rule passes.
            if (networkAdresses.Count == 0)
            {
                return true;
            }

            // Only entries that declare the need are tested, and XT entries are left out.
            foreach (var item in _iprDataList.Where(t => t.Devicetype != DeviceType.XT && t.Plugin != null && t.MustAccessAllNetworks).Select(t => t).ToList())
            {
                foreach (var networkAdress in networkAdresses)
                {
                    // The count restarts for each XT, so a product must reach the required subnets
                    // of every XT, not just one of them.
                    var nbIpFoundInSubnets = 0;
                    foreach (var nic in (item.Data.ModifyData ?? item.Data).HostNicDtos)
                    {
                        // Adapters with an invalid address or mask are ignored and never count
                        // toward the match.
                        if (NetworkValidators.IsValidIpAddress(nic.IPAddress, false) == false)
                        {
                            continue;
                        }
                        var ip = nic.IPAddress.Split('.');
                        if (NetworkValidators.IsValidIpAddress(nic.SubNetMask, false) == false)
                        {
                            continue;
                        }
                        var ipSub = nic.SubNetMask.Split('.');
                        string subnetIP = string.Format("{0}.{1}.{2}.{3}", ip[0].ToInt32() & ipSub[0].ToInt32(), ip[1].ToInt32() & ipSub[1].ToInt32(), ip[2].ToInt32() & ipSub[2].ToInt32(), ip[3].ToInt32() & ipSub[3].ToInt32());

                        // Counts every entry in the XT's list equal to this adapter's subnet, so
                        // if two of the XT subnets are the same string, one adapter can add 2 on
                        // its own.
                        nbIpFoundInSubnets += networkAdress.Item2.Count(t => t.Equals(subnetIP));

                        // Enough network adapters found in the required subnets => stop searching
                        if (nbIpFoundInSubnets >= 2)
                            break;
                    }

                    // A product that falls short gets one message per XT it cannot reach, and the
                    // whole rule fails.
                    if (nbIpFoundInSubnets < 2)
                    {
                        ConfigCheckUnity.Instance.AddCheckList(new CommonMessageModel
                        {
                            ConfigurationPart = item.Producttype,
                            Data = item.Data,
                            Message = string.Format("{0} requires an access to the PC Lan and Gigabit networks", item.Producttype)
                        });
                        res = false;
                    }
                }
            }

            return res;
        }

        /// <summary>
        /// Each product can demand that a parameter on other products has a fixed value. A target
        /// matches when its product type or its device type name equals the requirement's
        /// ProductType, ignoring case, so the demanding entry can also be one of its own targets.
        /// </summary>
        private bool RequiredValuesCheck()
        {
            bool check = true;
            // Grouping by product type only changes the order in which entries are visited; every
            // entry with required values is still processed.
            foreach (var iprData in _iprDataList.GroupBy(x => x.Producttype).Select(t => t).ToList())
            {
                foreach (var item in iprData.ToList().Where(x => x.Plugin != null && x.RequiredValues != null && x.RequiredValues.Count > 0))
                {
                    foreach (var requiredValue in item.RequiredValues)
                    {
                        foreach (var iprValue in _iprDataList.Where(t =>
                                                (t.Producttype.Equals(requiredValue.ProductType, StringComparison.CurrentCultureIgnoreCase) ||
                                                t.Devicetype.ToString().Equals(requiredValue.ProductType, StringComparison.CurrentCultureIgnoreCase)) && t.Plugin != null).Select(t => t).ToList())
                        {
                            try
                            {
                                var parameterValue = iprValue.Plugin.RemotePlugin.GetParameterValue(requiredValue.ParameterID);
                                // A null parameter value is not treated as a mismatch, so a target
                                // that lacks the parameter passes. The comparison ignores case.
                                if (parameterValue != null && parameterValue.Equals(requiredValue.Value, StringComparison.CurrentCultureIgnoreCase) == false)
                                {
                                    // Falls back to the raw parameter ID when the friendly-name
                                    // lookup fails, so the message can still be built.
                                    var parameterDesc = requiredValue.ParameterID;
                                    try
                                    {
                                        parameterDesc = iprValue.Plugin.RemotePlugin.GetUserFriendlyParameterName(requiredValue.ParameterID);
                                    }
                                    catch (Exception ex)
                                    {
                                        ExceptionMessageUnity.DealWithPluginExceptionAction(null, iprValue.Data, ex, "GetUserFriendlyParameterName");
                                    }

                                    ConfigCheckUnity.Instance.AddCheckList(new CommonMessageModel
                                    {
                                        ConfigurationPart = iprValue.Producttype,
                                        Data = iprValue.Data,
                                        Message = string.Format("{0} requires {1} for {2} to be: {3}", item.Producttype, parameterDesc, iprValue.Producttype, requiredValue.Value)
                                    });
                                    check = false;
                                }
                            }
                            catch (Exception ex)
                            {
                                // A read failure on one target is reported and the loop goes on
                                // with the next target, leaving check unchanged.
                                ExceptionMessageUnity.DealWithPluginExceptionAction(null, iprValue.Data, ex, "GetParameterValue");
                            }
                        }
                    }
                }
            }
            return check;

        }

        /// <summary>
        /// Two devices clash when they read the same pair of values, ignoring case, across all
        /// product types. Only the values are compared, not the parameter IDs, and pairs with an
        /// empty value are never collected.
        /// </summary>
        private bool UniqueValuePairsCheck()
        {
            var check = true;
            var parameterList = new List<Tuple<IPRData, KeyValuePair<string, string>, string, string>>();
            // Reads both parameters of every declared pair up front, so the comparison below works
            // on plain strings with no further plugin calls.
            foreach (var item in _iprDataList)
            {
                if (item.UniqueValuesPairs != null && item.UniqueValuesPairs.Count != 0 && item.Plugin != null)
                {
                    foreach (var kvp in item.UniqueValuesPairs)
                    {
                        try
                        {
                            var valueA = item.Plugin.RemotePlugin.GetParameterValue(kvp.Key);
                            var valueB = item.Plugin.RemotePlugin.GetParameterValue(kvp.Value);
                            if (!valueA.IsNullOrEmpty() && !valueB.IsNullOrEmpty())
                            {
                                parameterList.Add(new Tuple<IPRData, KeyValuePair<string, string>, string, string>(item, kvp, valueA, valueB));
                            }
                        }
                        catch (Exception ex)
                        {
                            ExceptionMessageUnity.DealWithPluginExceptionAction(null, item.Data, ex, "GetParameterValue");
                        }
                    }
                }
            }

            // Entries with the same DeviceGUID are excluded, so products on one device never clash
            // with each other. For example, if devices A and B both read ("1","5") for their
            // pairs, both tuples are kept, and each gets its own message.
            var nonUniqueValuesPair = parameterList.Where(tupleItem => parameterList.Any(item => item.Item1.DeviceGUID.Equals(tupleItem.Item1.DeviceGUID) == false
                                                                && item.Item3 != null && item.Item4 != null
                                                                && item.Item3.Equals(tupleItem.Item3, StringComparison.CurrentCultureIgnoreCase)
                                                                && item.Item4.Equals(tupleItem.Item4, StringComparison.CurrentCultureIgnoreCase)))
                                                                .Select(item => item).ToList();
            foreach (var item in nonUniqueValuesPair)
            {
                // Raw parameter IDs are the fallback text when the friendly-name lookup fails.
                var firstParameterDesc = item.Item2.Key;
                var secondParameterDesc = item.Item2.Value;
                try
                {
                    firstParameterDesc = item.Item1.Plugin.RemotePlugin.GetUserFriendlyParameterName(item.Item2.Key);
                    secondParameterDesc = item.Item1.Plugin.RemotePlugin.GetUserFriendlyParameterName(item.Item2.Value);
                }
                catch (Exception ex)
                {
                    ExceptionMessageUnity.DealWithPluginExceptionAction(null, item.Item1.Data, ex, "GetUserFriendlyParameterName");
                }
                ConfigCheckUnity.Instance.AddCheckList(new CommonMessageModel
                {
                    ConfigurationPart = item.Item1.Producttype,
                    Data = item.Item1.Data,
                    Message = string.Format("{0} requires uniqueness for [{1}, {2}] parameter pair", item.Item1.Producttype, firstParameterDesc, secondParameterDesc)
                });

                check = false;
            }

            return check;
        }

        /// <summary>
        /// Compares values only between entries of the same product type, so a group with just one
        /// entry is never checked. Each declared parameter is compared either within each Xnet or
        /// across the whole group.
        /// </summary>
        private bool UniqueValuesCheck()
        {
            bool check = true;
            foreach (var iprDataGroup in _iprDataList.GroupBy(x => x.Producttype).Select(t => t).ToList())
            {
                var iprDataInOneGroupList = iprDataGroup.ToList();
                if (iprDataInOneGroupList.Count > 1)
                {
                    // The comparison for a parameter runs once for each entry in the group that
                    // declares it, so one duplicate can add messages more than once.
                    foreach (IPRData data in iprDataInOneGroupList)
                    {
                        if (data.UniqueValues != null && data.UniqueValues.Count != 0 && data.Plugin != null)
                        {
                            foreach (var uniqueValue in data.UniqueValues)
                            {
                                // The Xnet number only has to be unique among devices in the same
                                // Xnet, so this parameter is compared per Xnet from the wizard
                                // data, not across the whole group.
                                if (uniqueValue.Equals("/network/sdti/number", StringComparison.CurrentCultureIgnoreCase))
                                {
                                    foreach (Model.Configuration.Wizard.XnetModel xnetModel in WizardDataCache.Instance.GetWizardData().XnetList)
                                    {
                                        var iprDataListInOneXnet = new List<IPRData>();
                                        xnetModel.XnetList.ForEach(commonData =>
                                        {
                                            // Collects the group's entries whose device belongs to
                                            // this Xnet; group members outside every Xnet are
                                            // never compared for this parameter.
                                            iprDataListInOneXnet.AddRange(iprDataInOneGroupList.Where(item => item.DeviceGUID == commonData.DeviceGuid && item.Plugin != null).Select(t => t).ToList());
                                        });
                                        Dictionary<IPRData, int> iprDataDic = new Dictionary<IPRData, int>(); ;
                                        foreach (IPRData item in iprDataListInOneXnet)
                                        {
                                            try
                                            {
                                                // Values are compared as integers, and an entry
                                                // whose read fails is left out of the comparison.
                                                iprDataDic.Add(item, item.Plugin.RemotePlugin.GetParameterValue(uniqueValue).ToInt32());
                                            }
                                            catch (Exception ex)
                                            {
                                                ExceptionMessageUnity.DealWithPluginExceptionAction(null, item.Data, ex, "GetParameterValue");
                                            }
                                        }

                                        foreach (KeyValuePair<IPRData, int> item in iprDataDic)
                                        {
                                            // Each entry that shares its number with a different
                                            // device gets a message, so two clashing devices give
                                            // two messages.
                                            if (iprDataDic.Any(oneIPRData => item.Key.DeviceGUID.Equals(oneIPRData.Key.DeviceGUID) == false && oneIPRData.Value == item.Value))
                                            {
                                                check = false;
                                                ConfigCheckUnity.Instance.AddCheckList(new CommonMessageModel
                                                {
                                                    ConfigurationPart = item.Key.Producttype,
                                                    Data = item.Key.Data,
                                                    Message = "Xnet number duplicated"
                                                });
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // All other unique parameters are compared as strings across
                                    // the whole product-type group, and entries with a null or
                                    // empty value are left out.
                                    Dictionary<IPRData, string> iprDataDic = new Dictionary<IPRData, string>(); ;
                                    foreach (IPRData item in iprDataInOneGroupList)
                                    {
                                        try
                                        {
                                            var parameterValue = item.Plugin.RemotePlugin.GetParameterValue(uniqueValue);
                                            if (parameterValue.IsNullOrEmpty() == false)
                                            {
                                                iprDataDic.Add(item, parameterValue);
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            ExceptionMessageUnity.DealWithPluginExceptionAction(null, item.Data, ex, "GetParameterValue");
                                        }
                                    }

                                    foreach (KeyValuePair<IPRData, string> item in iprDataDic)
                                    {
                                        // Uses == here, so this comparison is case-sensitive,
                                        // unlike the pair and required-value checks.
                                        if (iprDataDic.Any(oneIPRData => item.Key.DeviceGUID.Equals(oneIPRData.Key.DeviceGUID) == false && oneIPRData.Value == item.Value))
                                        {
                                            var uniqueValueDesc = uniqueValue;
                                            try
                                            {
                                                uniqueValueDesc = item.Key.Plugin.RemotePlugin.GetUserFriendlyParameterName(uniqueValue);
                                            }
                                            catch (Exception ex)
                                            {
                                                ExceptionMessageUnity.DealWithPluginExceptionAction(null, item.Key.Data, ex, "GetUserFriendlyParameterName");
                                            }
                                            check = false;
                                            ConfigCheckUnity.Instance.AddCheckList(new CommonMessageModel
                                            {
                                                ConfigurationPart = item.Key.Producttype,
                                                Data = item.Key.Data,
                                                Message = string.Format("{0} requires uniqueness for {1} parameter", item.Key.Producttype, uniqueValueDesc)
                                            });
                                        }
                                    }
                                }

                            }
                        }
                    }
                }
            }
            return check;
        }

        /// <summary>
        /// Asks each product's plugin to check its own configuration, and turns every refusal into
        /// a message for that product.
        /// </summary>
        private bool ConfigurationCheck(IEnumerable<CommonData> deviceList)
        {
            bool check = true;
            foreach (CommonData commonData in deviceList)
            {
                // The try covers the whole device, so a plugin exception stops the checks of that
                // device's remaining products, but the loop goes on with the next device. The
                // exception alone does not set check to false.
                try
                {
                    foreach (var item in commonData.Products)
                    {
                        string checkMessage;
                        if (item.Plugin != null && item.Plugin.RemotePlugin.CheckConfiguration(out checkMessage) == false)
                        {
                            check = false;
                            ConfigCheckUnity.Instance.AddCheckList(new CommonMessageModel
                            {
                                ConfigurationPart = item.ProductType,
                                Data = commonData,
                                Message = checkMessage.IsNullOrEmpty() ? "Configuration is invalid" : checkMessage
                            });
                        }
                    }
                }
                catch (Exception ex)
                {
                    ExceptionMessageUnity.DealWithPluginExceptionAction(null, commonData, ex, "CheckConfiguration");
                }
            }
            return check;
        }

        /// <summary>
        /// Hands network validation to NetworkCheckEngine, using the same cloned device list that
        /// BuildDeviceList received.
        /// </summary>
        private bool NetworkCheck(List<CommonData> deviceList)
        {
            return NetworkCheckEngine.Instance.CheckNetworkConfig(deviceList, false);
        }

        #endregion

        #endregion
    }
}
