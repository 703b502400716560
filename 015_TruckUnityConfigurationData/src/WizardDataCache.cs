/*
 * Holds the current wizard data for the process, shared by reference with whoever sets or reads
 * it. SetWizardData stores the object along with a JSON snapshot; the edit methods change the
 * device and Xnet lists in place; Clone hands out independent copies taken from either the live
 * object or that snapshot. UpdateWizardDataToOtherModule pushes the current data to subscribers of
 * UpdateMainSelectEvent.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using Truck.Model.Configuration;
using Truck.Model.Configuration.Wizard;

namespace Truck.Unity.Configuration.Data
{
    public class WizardDataCache
    {
        public static WizardDataCache Instance = new WizardDataCache();

        private WizardDataCache()
        {
        }

        /// <summary>
        /// Null until SetWizardData is called; any member that reads it, DefaultConfigName
        /// included, throws before then.
        /// </summary>
        private WizardData data { get; set; }
        private string dataJson { get; set; }

        public string DefaultConfigName => data.ConfigurationName;

        public event EventHandler<WizardData> UpdateMainSelectEvent;

        private void OnUpdateMainSelectEvent(WizardData e)
        {
            // Copying the delegate first stops an unsubscribe on another thread from nulling it
            // between the check and the call; handlers run while the instance lock is held.
            var handler = UpdateMainSelectEvent;
            handler?.Invoke(this, e);
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void SetWizardData(WizardData wizardData)
        {
            data = wizardData;
            if (FormatDataCache.UpdateFirstLevelAction != null) FormatDataCache.UpdateFirstLevelAction();
            // Taken after the first-level action runs and never refreshed by the edit methods
            // below, so Clone(false) returns the state as it was at this point.
            dataJson = data.ToJsonInTM();
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void UpdateWizardDataToOtherModule()
        {
            OnUpdateMainSelectEvent(data);
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public WizardData GetWizardData()
        {
            return data;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void RemoveWizardOfflineData(string deviceId)
        {
            var commonData = data.DeviceSelectList.FirstOrDefault(item => item.DeviceGuid.Equals(deviceId));
            if (commonData != null)
            {
                data.DeviceSelectList.Remove(commonData);
                // Only the first matching device is removed, and the list is re-sorted afterwards.
                data.DeviceSelectList.Sort(new CommonDataCompare());
            }
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void AddWizardDeviceData(CommonData commonData)
        {
            // There is no duplicate check by DeviceGuid, so adding the same device twice keeps
            // both.
            data.DeviceSelectList.Add(commonData);
            data.DeviceSelectList.Sort(new CommonDataCompare());
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void UpdateWizardXNetInfo(string offlineDeviceGuid, CommonData commonData)
        {
            foreach (var d in data.XnetList)
            {
                var offLineDevice = d.XnetList.FirstOrDefault(item => item.DeviceGuid.Equals(offlineDeviceGuid));
                if (offLineDevice != null)
                {
                    d.XnetList.Remove(offLineDevice);
                    // The replacement goes to the end rather than the old position, and the same
                    // commonData instance is added to every group that held the guid.
                    d.XnetList.Add(commonData);
                }
            }
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public WizardData Clone(bool isFullClone)
        {
            if (isFullClone)
            {
                return data.ToJsonInTM().ToObjectInTM<WizardData>();
            }

            return dataJson.ToObjectInTM<WizardData>();
        }
    }
}
