/*
 * Keeps devices that answered a request sent to a specific IP address, each stored with that
 * address, keyed by Guid and reached through the static Instance. KeepAliveReachCommand adds
 * entries as replies arrive and reads one back on timeout. DiscoverToDataCommand asks which cached
 * devices still answer a ping. All members are Synchronized on the instance, so a slow ping pass
 * holds up every other call until it ends.
 */
using Torbetor.Discovery;
using Lib.Base;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;

namespace Truck.Unity.Configuration.Discovery
{
    internal class DiscoveryCacheByIp
    {
        internal static DiscoveryCacheByIp Instance = new DiscoveryCacheByIp();
        private readonly SyncListTruck<TruckCacheDataByIp> _discoverySignatureDtosByIp;

        private DiscoveryCacheByIp()
        {
            _discoverySignatureDtosByIp = new SyncListTruck<TruckCacheDataByIp>();
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        internal void AddData(TruckCacheDataByIp data)
        {
            // The first entry for a Guid wins and later data for it is dropped, unlike
            // DiscoveryCache.AddData, which overwrites.
            if (_discoverySignatureDtosByIp.Any(item => item.Guid.Equals(data.Guid))) return;
            _discoverySignatureDtosByIp.Add(data);
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        internal bool Exists(string macAddress)
        {
            return _discoverySignatureDtosByIp.Any(item => item.Guid.Equals(macAddress));
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        internal void Remove(string macAddress)
        {
            var data = _discoverySignatureDtosByIp.FirstOrDefault(item => item.Guid.Equals(macAddress));
            if (data != null)
                _discoverySignatureDtosByIp.Remove(data);
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        internal void RemoveByIP(string IPAddress)
        {
            // Matches by address, not by id, and removes only the first entry with that address.
            var data = _discoverySignatureDtosByIp.FirstOrDefault(item => item.IPAddress.Equals(IPAddress));
            if (data != null)
                _discoverySignatureDtosByIp.Remove(data);
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        internal IEnumerable<string> GetOnlineDeviceMac()
        {
            var macs = new List<string>();
            // Pings each cached address with 200 as the second argument and keeps only the ids
            // whose ping returned true.
            macs.AddRange(_discoverySignatureDtosByIp.Where(item => PingUnity.Instance.Ping(item.IPAddress, 200))
                .Select(discoverySignatureDto => discoverySignatureDto.Guid));
            return macs;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        internal void ClearData()
        {
            _discoverySignatureDtosByIp.Clear();
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        internal TruckCacheDataByIp GetOneData(string deviceId)
        {
            return _discoverySignatureDtosByIp.FirstOrDefault(item => item.Guid.Equals(deviceId));
        }
    }

    /// <summary>
    /// Adds the address the request was sent to, so the entry can be pinged later.
    /// </summary>
    internal class TruckCacheDataByIp : TruckCacheData
    {
        internal string IPAddress { get; set; }
    }
}
