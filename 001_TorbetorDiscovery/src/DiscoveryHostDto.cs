/*
 * Serializable data carriers that describe a discovered host: its name, whether a name or IP
 * change needs a reboot, its device identity, its network interfaces, its products and a
 * string-to-string map. DiscoveryServer fills them by deserializing native JSON events through
 * DiscoverySignatureDto. It also serializes NIC lists back out when it changes client IP settings.
 */
using System;
using System.Collections.Generic;

namespace Torbetor.Discovery
{
    [Serializable]
    public class DiscoveryHostDto
    {
        public string HostName { get; set; }
        public bool IsHostNameReadOnly { get; set; }
        public bool RebootRequiredForIPConfigChange { get; set; }
        public bool RebootRequiredForHostNameChange { get; set; }

        public string DeviceType { get; set; }
        public string DeviceFamily { get; set; }
        public string SerialNumber { get; set; }

        /// <summary>
        /// These have no initializer, so they stay null when the JSON leaves them out.
        /// </summary>
        public List<DiscoveryHostNicDto> NICs { get; set; }
        public List<DiscoveryHostProductDto> Products { get; set; }

        public Dictionary<string, string> FileTransferInfos { get; set; }

        /// <summary>
        /// List views show the host name, or null when it is unset.
        /// </summary>
        public override string ToString() => HostName;
    }

    [Serializable]
    public class DiscoveryHostProductDto
    {
        public string ProductType { get; set; }
        public string ProductSerialNumber { get; set; }
        public string ProductVersion { get; set; }
        public string ProductName { get; set; }

        public override string ToString() => ProductName;
    }

    [Serializable]
    public class DiscoveryHostNicDto
    {
        public string FriendlyName { get; set; }
        public string MACAddress { get; set; }
        public string IPAddress { get; set; }
        public string SubNetMask { get; set; }
        public string DefaultGateway { get; set; }
        public string MTU { get; set; }
        public override string ToString() => FriendlyName;
    }
}
