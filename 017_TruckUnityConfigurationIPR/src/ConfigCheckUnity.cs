/*
 * Keeps one shared list of configuration check messages. A check run clears that list, calls the
 * inter-product rule engine, and then returns it. AddCheckList and RemoveCheckList change this
 * same list instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lib.Base;
using Truck.Model.Configuration;

namespace Truck.Unity.Configuration.IPR
{
    public class ConfigCheckUnity
    {
        private static ConfigCheckUnity _instance;

        public static ConfigCheckUnity Instance
        {
            // The instance is created on first access. Every later access returns that same
            // object, so CheckList is shared by all callers.
            get { return _instance ?? (_instance = new ConfigCheckUnity()); }
        }

        private ConfigCheckUnity()
        {
            CheckList = new SyncListTruck<CommonMessageModel>();
        }

        public SyncListTruck<CommonMessageModel> CheckList { get; private set; }

        /// <summary>
        /// Returns the live CheckList rather than a copy. What a caller holds changes on the next
        /// run or on later add and remove calls.
        /// </summary>
        public IEnumerable<CommonMessageModel> CheckAllDeviceConfig()
        {
            ((SyncList<CommonMessageModel>)CheckList).Clear();
            InterProductRuleEngine.Instance.CheckAllDeviceConfig();
            return CheckList;
        }

        internal bool RemoveCheckList(CommonMessageModel model)
        {
            return ((SyncList<CommonMessageModel>)CheckList).Remove(model);
        }

        internal void AddCheckList(CommonMessageModel model)
        {
            // A model is skipped when an entry with an equal device GUID and an equal message is
            // already listed. For example, two identical warnings for one device yield one entry.
            if (!CheckList.Any(item => item.Data.DeviceGuid.Equals(model.Data.DeviceGuid) && item.Message.Equals(model.Message)))
            {
                ((SyncList<CommonMessageModel>)CheckList).Add(model);
            }
        }

    }
}
