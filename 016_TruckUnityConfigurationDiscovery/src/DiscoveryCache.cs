/*
 * Holds discovered device signatures in one shared list keyed by a Guid string, reached through
 * the static Instance. Every member is Synchronized, so calls are serialized by a lock on the
 * instance. Because that lock is re-entrant, AddData and Remove can call Exists and GetOneData
 * without blocking themselves. DiscoverToDataCommand reads all entries on timeout, and
 * KeepAliveRefreshClientCommand looks up a single entry by id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Torbetor.Discovery;
using Lib.Base;

namespace Truck.Unity.Configuration.Discovery
{
    internal class DiscoveryCache
    {
        internal static DiscoveryCache Instance = new DiscoveryCache();


        private readonly SyncListTruck<TruckCacheData> _discoverySignatureDtos;

        private DiscoveryCache()
        {
            _discoverySignatureDtos = new SyncListTruck<TruckCacheData>();
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        internal void ClearData()
        {
            _discoverySignatureDtos.Clear();
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        internal void ForEach(Action<TruckCacheData> action)
        {
            _discoverySignatureDtos.ForEach(action);
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        internal TruckCacheData GetOneData(string guid)
        {
            return _discoverySignatureDtos.FirstOrDefault(item => item.Guid.Equals(guid));
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public bool Exists(string guid)
        {
            return _discoverySignatureDtos.Any(item => item.Guid.Equals(guid));
        }

        /// <summary>
        /// A second add for the same guid overwrites the stored signature rather than adding a
        /// duplicate, so this method keeps each guid at most once.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        internal void AddData(string guid, DiscoverySignatureDto deviceDto)
        {
            if (Exists(guid))
            {
                var data = GetOneData(guid);
                if (data != null)
                {
                    data.DiscoverySignatureDto = deviceDto;
                    data.Guid = guid;
                }

                return;
            }

            _discoverySignatureDtos.Add(new TruckCacheData
            {
                Guid = guid,
                DiscoverySignatureDto = deviceDto
            });
        }

        /// <summary>
        /// Returns a fresh copy of the ids, so the caller can extend the list without touching the
        /// cache.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        internal List<string> GetMacs()
        {
            var macs = new List<string>();
            macs.AddRange(_discoverySignatureDtos.Select(discoverySignatureDto => discoverySignatureDto.Guid));
            return macs;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        internal int ExistsObj()
        {
            // Returns the entry count. Zero means nothing has been discovered yet, which
            // DiscoverToDataCommand uses to decide whether to retry.
            return _discoverySignatureDtos.Count;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        internal void Remove(string guid)
        {
            // Removes only the first entry with this guid; an unknown guid is ignored.
            var item = GetOneData(guid);
            if (item != null)
                _discoverySignatureDtos.Remove(item);
        }
    }

    internal class TruckCacheData
    {
        internal DiscoverySignatureDto DiscoverySignatureDto { get; set; }

        internal string Guid { get; set; }
    }
}
