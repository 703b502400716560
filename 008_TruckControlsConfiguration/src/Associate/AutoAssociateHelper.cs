using System;
using System.Linq;
using Truck.Model.Configuration;
using Truck.Unity;
using Truck.Unity.Configuration.Data;
using Truck.Unity.Configuration.Discovery;

namespace Truck.Controls.Configuration.Associate
{
    /// <summary>
    /// Automatic association: discovers the LAN, then pairs each offline device of the setup with
    /// the discovered device of the same type and serial number that no other device holds.
    /// </summary>
    public class AutoAssociateHelper
    {
        private readonly Action<CommonData, CommonData> _associateAction;
        private readonly Action<bool> _busyAction;

        public AutoAssociateHelper(Action<CommonData, CommonData> associateAction, Action<bool> busyAction)
        {
            _associateAction = associateAction;
            _busyAction = busyAction;
        }

        public void Associate()
        {
            // Busy is set before discovery starts. It is cleared here when DisCoverToData returns
            // false. Otherwise it is cleared in the finally of AssociateDiscovered.
            _busyAction(true);
            DataCache.Instance.ClearCacheList();
            if (!DiscoveryUnity.DisCoverToData(found => AssociateDiscovered(), false, true))
            {
                _busyAction(false);
            }
        }

        private void AssociateDiscovered()
        {
            try
            {
                var offlineDatas = DataCache.Instance.GetSelectsCacheData().Where(item => !item.IsOnline).ToList();
                // Devices for which IsOnlySelectCacheAndOnline is true are left out, so they are
                // never offered as a match.
                var discovered = DataCache.Instance.GetCacheDatas()
                    .Where(item => !DataCache.Instance.IsOnlySelectCacheAndOnline(item.DeviceGuid)).ToList();
                foreach (var offlineData in offlineDatas)
                {
                    // A discovered device with an empty serial number never matches, even when the
                    // offline device's serial is empty too.
                    var onlineData = discovered.FirstOrDefault(item => item.CustomDeviceType == offlineData.CustomDeviceType
                        && !string.IsNullOrEmpty(item.SerialNumber) && item.SerialNumber.Equals(offlineData.SerialNumber));
                    if (onlineData == null)
                    {
                        continue;
                    }
                    // Removing the match means one discovered device pairs with at most one
                    // offline device. The first offline device in the list wins it.
                    discovered.Remove(onlineData);
                    Logger.Info("Associate.log", string.Format("Auto associate {0} with {1}", offlineData.HostName, onlineData.HostName));
                    _associateAction(offlineData, onlineData);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Associate.log", "Auto associate error", ex);
            }
            finally
            {
                _busyAction(false);
            }
        }
    }
}
