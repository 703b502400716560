/*
 * Pairs a discovered host with the network interface it was reported through, and displays as that
 * host's name.
 */
using System;

namespace Torbetor.Discovery
{
    [Serializable]
    public class DiscoverySignatureDto
    {
        public override string ToString()
        {
            return Host.HostName;
        }

        public DiscoveryHostDto Host { get; set; }

        public DiscoveryHostNicDto SourceNIC { get; set; }
    }
}
