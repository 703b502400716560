/*
 * Singleton cache of devices kept in two lists, _syncList for discovered devices and _selectList
 * for selected ones, with DeviceGuid as the identity throughout. AddCacheData fills the first list
 * and raises the DataCacheEvent add event. AddSelectCacheData moves an entry into the second list
 * and runs InitMainAction. RemoveOffline, RemoveSelectData and ClearSelectCache drop entries, and
 * the last two release product plugins through DisposeOne. Members marked Synchronized share one
 * lock on the instance, and callbacks and events run while it is held.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Lib.Base;
using Truck.Model.Configuration;

namespace Truck.Unity.Configuration.Data
{

    public class DataCache:IDisposable
    {
        public static DataCache Instance = new DataCache();

        private readonly SyncListTruck<CommonData> _syncList;

        private readonly SyncListTruck<CommonData> _selectList;

        private DataCache()
        {
            _syncList = new SyncListTruck<CommonData>();
           _selectList = new SyncListTruck<CommonData>();
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public bool Exists(string ipAddress)
        {
            // Matches on any NIC of a discovered entry, with both sides normalized through
            // ToStringIP; selected entries are not searched.
            return _syncList.Exists(item => item.HostNicDtos.Any(nic => nic.IPAddress.ToStringIP().Equals(ipAddress.ToStringIP())));
        }


        [MethodImpl(MethodImplOptions.Synchronized)]
        public void AddCacheData(CommonData dataInfo)
        {
            // The panel type is reset before the duplicate check, so even a rejected duplicate
            // ends up with None.
            dataInfo.InintRightPanelType = InintRightPanelType.None;

            // An entry with the same DeviceGuid already in the discovered list is dropped and no
            // event is raised; a match only in the selected list does not block it.
            if (IsOnlyDiscCached(dataInfo.DeviceGuid))
                return;

            _syncList.Add(dataInfo);
            DataCacheEvent.Instance.OnAddDataEvent(dataInfo);
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public bool IsOnlyDiscCached(string deviceId) 
        {
            return _syncList.Any(item => item.DeviceGuid.Equals(deviceId));
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public bool IsCached(string deviceId)
        {
            // True for any discovered entry, or for a selected one whose IsLoadConfigData is
            // false.
            return _syncList.Any(item => item.DeviceGuid.Equals(deviceId)) || _selectList.Any(item => item.DeviceGuid.Equals(deviceId) && !item.IsLoadConfigData);
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public CommonData GetOneCacheData(string deviceId)
        {
            // The discovered list wins; the selected list is searched only when it has no match.
            return _syncList.FirstOrDefault(item => item.DeviceGuid.Equals(deviceId)) ?? _selectList.FirstOrDefault(item => item.DeviceGuid.Equals(deviceId));
        }


        [MethodImpl(MethodImplOptions.Synchronized)]
        public CommonData GetOneCacheDataByIp(string ip)
        {
            return _syncList.FirstOrDefault(item => item.HostNicDtos.Any(nic => nic.IPAddress.ToStringIP().Equals(ip.ToStringIP())));
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void ClearCacheList()
        {
            _syncList.Clear();
        }


        /// <summary>
        /// Sorts the shared list in place with CommonDataCompare and returns that same list, not a
        /// copy; this method takes no lock.
        /// </summary>
        public SyncListTruck<CommonData> GetCacheDatas()
        {
            _syncList.Sort(new CommonDataCompare());
            return _syncList;
        }

        public System.Action<CommonData> InitMainAction { get; set; }


        [MethodImpl(MethodImplOptions.Synchronized)]
        public void AddSelectCacheData(CommonData dataInfo)
        {
            // A device already selected by DeviceGuid is not added again, and InitMainAction does
            // not run for it.
            if (_selectList.Any(item => item.DeviceGuid.Equals(dataInfo.DeviceGuid)))
                return;

            _syncList.Remove(dataInfo);
            _selectList.Add(dataInfo);

            if (InitMainAction != null)
            {
                InitMainAction(dataInfo);
            }
        }


        /// <summary>
        /// Swaps oldData for newdata in the selected list; when isSame is true, plugins are first
        /// carried over product by product.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void Replace(CommonData newdata, CommonData oldData, bool isSame)
        {
            if (newdata.Equals(oldData))
                return;
            if (isSame)
            {
                foreach (Product oldProduct in oldData.Products)
                {
                    // Matches on type and version, falling back to type alone. Example: old A v1
                    // has plugin P and new A v2 has plugin Q; there is no version match, so A v2
                    // is used, Q is disposed, and P moves over and takes A v2's UniqueGuid and
                    // ProductType.
                    Product newProduct = newdata.Products.Find(item => item.ProductType.Equals(oldProduct.ProductType) && item.ProductVersion.Equals(oldProduct.ProductVersion)) ??
                                         newdata.Products.Find(item => item.ProductType.Equals(oldProduct.ProductType));

                    if (newProduct != null)
                    {
                        if (oldProduct.Plugin != null)
                        {
                            if (newProduct.Plugin != null)
                            {
                                newProduct.Plugin.Dispose(false, true);
                            }
                            newProduct.Plugin = oldProduct.Plugin;
                            newProduct.Plugin.ObjGuid = newProduct.UniqueGuid;
                            newProduct.Plugin.ProductType = newProduct.ProductType;
                            // Clearing the old reference keeps a later disposal of oldData from
                            // disposing the plugin that newProduct now holds.
                            oldProduct.Plugin = null;
                        }
                        else
                        {
                            if (newProduct.Plugin != null)
                            {
                                newProduct.Plugin.ObjGuid = newProduct.UniqueGuid;
                                newProduct.Plugin.ProductType = newProduct.ProductType;
                            }
                        }
                    }
                    else
                    {
                        if (oldProduct.Plugin != null)
                        {
                            oldProduct.Plugin.Dispose(false, true);
                        }
                    }
                }
            }
            // Also runs when isSame is false, without touching any plugin; newdata is appended, so
            // its position in the list changes.
            _selectList.Remove(oldData);
            _selectList.Add(newdata);
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public bool IsOnlySelectCache(string deviceId)
        {
            return _selectList.Any(item => item.DeviceGuid.Equals(deviceId));
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public bool IsDiscoverSelectCache(string deviceId)
        {
            return _selectList.Any(item => item.DeviceGuid.Equals(deviceId) && !item.IsLoadConfigData);
        }

        /// <summary>
        /// Same test as IsDiscoverSelectCache.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public bool IsOnlySelectCacheAndOnline(string deviceId)
        {
            return _selectList.Any(item => item.DeviceGuid.Equals(deviceId) && !item.IsLoadConfigData);
        }


        /// <summary>
        /// Keeps only the selected entries whose DeviceGuid appears in list and tears down the
        /// rest. Example: with a, b and c selected and list holding b, both a and c are removed.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void RemoveSelectData(List<CommonData> list)
        {
            // Entries are gathered first because removing them inside _selectList.ForEach would
            // change the list being walked.
            List<CommonData> temp = new List<CommonData>();

            _selectList.ForEach(item =>
                {
                    if(list.Any(obj=>obj.DeviceGuid.Equals(item.DeviceGuid)))
                        return;
                    temp.Add(item);
                }
            );

            temp.ForEach(item =>
                {
                    _selectList.Remove(item);
                    // DataModifyCache takes its own lock here while this one is still held.
                    DataModifyCache.Instance.RemoveData(item);
                    DisposeOne(item);
                    UnInitMainWidgetAction(item);
                });
            temp.Clear();
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public CommonData GetOneSelectCacheData(string deviceId)
        {
            return _selectList.FirstOrDefault(item => item.DeviceGuid.Equals(deviceId));
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public SyncListTruck<CommonData> GetSelectsCacheData()
        {
            return _selectList;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public List<CommonData> CloneSelectDatas(bool isFullClone)
        {
            // Builds a new list under the lock; how deep each copy goes is left to Clone through
            // isFullClone.
            return _selectList.Select(t => t.Clone(isFullClone)).ToList();
        }

        /// <summary>
        /// Remove temporary device from selected device cache
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void ClearSelectCache()
        {
            // Unlike RemoveSelectData, this does not remove the devices from DataModifyCache.
            _selectList.ForEach(item =>
            {
                DisposeOne(item);
                UnInitMainWidgetAction(item);
            });
            _selectList.Clear();
        }


        [MethodImpl(MethodImplOptions.Synchronized)]
        public void RemoveOffline(IEnumerable<string> macs)
        {
            List<CommonData> tempList = new List<CommonData>();
            // Entries whose DeviceGuid is not in macs count as offline; macs is enumerated once
            // for each cached entry.
            _syncList.ForEach(item =>
                {
                    if (!macs.Any(mac => mac.Equals(item.DeviceGuid)))
                    {
                        tempList.Add(item);
                    }
                }
                );
            foreach (CommonData t in tempList)
            {
                // Entries marked Manual stay in the discovered list even when they are offline.
                if (t.DeviceSourceType != DeviceSourceType.Manual)
                {
                    if (_syncList.Contains(t))
                    {
                        _syncList.Remove(t);
                    }
                    // The remove event fires for each offline entry that is not manual, after that
                    // entry has left the list.
                    DataCacheEvent.Instance.OnRemoveDataEvent(t);
                }
            }
            tempList.Clear();
        }

        /// <summary>
        /// clear unmangaged data
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void Dispose()
        {
           // Callbacks are cleared first, and plugins are disposed with isHandle false, so
           // UnInitMainWidgetAction never runs here. The singleton stays usable, with empty lists.
           InitMainAction = null;
           UnInitMainWidgetAction = null;

            _syncList.ForEach(item =>
                {
                    DisposeOne(item, false);
                });
            _syncList.Clear();

            _selectList.ForEach(item =>
                {
                    DisposeOne(item, false);
                });
            _selectList.Clear();
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void DisposeOne(CommonData commonData, bool isHandle = true)
        {
            // Every product's Plugin ends up null whether or not it had one; isHandle is passed
            // through to each plugin's Dispose.
            commonData.Products.ForEach(item =>
                {
                    if (item.Plugin != null)
                    {
                        Logger.Info("PluginLib.log", "dispose plugin in DataCache." + commonData.HostName);
                        item.Plugin.Dispose(false, isHandle);
                    }
                    item.Plugin = null;
                });
        }

        public void UpdateOneAvailableIP(CommonData commonData)
        {

            if (commonData.SourceNicDto == null || !commonData.SourceNicDto.IsAvailable)
            {
                if (commonData.SourceNicDto != null && PingUnity.Instance.Ping(commonData.SourceNicDto.IPAddress, 200))
                {
                    commonData.SourceNicDto.IsAvailable = true;
                }
                else
                {
                    commonData.SourceNicDto = commonData.HostNicDtos.FirstOrDefault(item => PingUnity.Instance.Ping(item.IPAddress, 200)) ??
                        commonData.HostNicDtos.FirstOrDefault(item => item.IPAddress!= null &&!item.IPAddress.Equals("0.0.0.0")) ?? 
                       commonData.HostNicDtos[0];
                }
                commonData.DeviceFtpInfo.IPAddress = commonData.SourceNicDto.IPAddress;
            }            
        }

        /// <summary>
        /// Invoked for each selected device removed by RemoveSelectData or ClearSelectCache;
        /// Dispose clears it.
        /// </summary>
        public System.Action<CommonData> UnInitMainWidgetAction;
    }
}
