/*
 * Tracks devices whose settings were modified, and keeps an apply-all control in step through
 * IsEnableApplyAllAction, which receives true while any online modified device is listed.
 * _modifyList holds modified devices that are online. _tempModifyList parks modified devices that
 * went offline so they can return when they reconnect. Every public method takes one private lock,
 * and callbacks run while it is held.
 */
using System;
using System.Linq;
using Lib.Base;
using Truck.Model.Configuration;
using System.Collections.Generic;

namespace Truck.Unity.Configuration.Data
{
    public class DataModifyCache
    {

        public static DataModifyCache Instance = new DataModifyCache();

        private readonly SyncListTruck<CommonData> _modifyList;

        private readonly SyncListTruck<CommonData> _tempModifyList;

        private readonly object obj;

        private DataModifyCache()
        {
            _modifyList = new SyncListTruck<CommonData>(); ;
            _tempModifyList = new SyncListTruck<CommonData>();
            obj = new object();
        }

        public Action<bool> IsEnableApplyAllAction { get; set; }

        public void AddData(CommonData dataInfo)
        {
            lock (obj)
            {
                // Offline devices and devices already listed by DeviceGuid are ignored, and the
                // callback fires only when an entry is actually added.
                if (dataInfo.IsOnline && !_modifyList.Any(item => item.DeviceGuid.Equals(dataInfo.DeviceGuid)))
                {
                    _modifyList.Add(dataInfo);
                    SetApplyAllButton();
                }

                // When no online modified device remains, parked offline entries are discarded as
                // well. RemoveData applies the same rule, so a parked device's entry is lost once
                // the online list empties.
                if (_modifyList.Count <= 0)
                {
                    _tempModifyList.Clear();
                }
            }
        }

        public void RemoveData(CommonData dataInfo)
        {
            lock (obj)
            {
                CommonData tempData = GetOneModifyCacheData(dataInfo.DeviceGuid);
                if (tempData != null)
                {
                    _modifyList.Remove(tempData);
                }

                if (_modifyList.Count <= 0)
                {
                    _tempModifyList.Clear();
                }
                SetApplyAllButton();
            }
        }

        public void ClearModifyDeviceList()
        {
            lock (obj)
            {
                _modifyList.Clear();
                _tempModifyList.Clear();

                if (IsEnableApplyAllAction != null)
                {
                    IsEnableApplyAllAction(false);
                }
            }
        }

        public SyncListTruck<CommonData> GetModifyAllCacheData()
        {
            lock (obj)
            {
                // The live list is returned; the lock covers only the return, not the caller's
                // later use of the list.
                return _modifyList;
            }
        }

        /// <summary>
        /// Moves the device's entry between the two lists according to its current IsOnline.
        /// Example: device X in _modifyList goes offline, moves to _tempModifyList, and the
        /// callback gets false. When X is refreshed online again it moves back and the callback
        /// gets true.
        /// </summary>
        public void RefreshModifyData(CommonData data)
        {
            lock (obj)
            {
                if (data.IsOnline)
                {
                    CommonData tempData = GetOneModifyCacheDataFromTemp(data.DeviceGuid);

                    if (tempData != null)
                    {
                        _modifyList.Add(tempData);
                        _tempModifyList.Remove(tempData);
                    }
                }
                else
                {
                    CommonData tempData = GetOneModifyCacheData(data.DeviceGuid);
                    if (tempData != null)
                    {
                        _tempModifyList.Add(tempData);
                        _modifyList.Remove(tempData);
                    }
                }

                SetApplyAllButton();
            }
        }

        private void SetApplyAllButton()
        {
            if (IsEnableApplyAllAction != null)
            {
                IsEnableApplyAllAction(_modifyList.Count > 0);
            }
        }

        private CommonData GetOneModifyCacheData(string deviceId)
        {
            return _modifyList.FirstOrDefault(item => item.DeviceGuid.Equals(deviceId));
        }

        private CommonData GetOneModifyCacheDataFromTemp(string deviceId)
        {
            return _tempModifyList.FirstOrDefault(item => item.DeviceGuid.Equals(deviceId));
        }
    }
}
