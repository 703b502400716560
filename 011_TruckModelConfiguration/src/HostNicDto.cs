/*
 * Serializable description of one network card. The constructor sets every string property to
 * empty, so a new card reads as blank; CsvHelper adds such a card when a row lists no addresses.
 */
using System;

namespace Truck.Model.Configuration
{
    [Serializable]
    public class HostNicDto
    {
        public HostNicDto()
        {
            FriendlyName = string.Empty;
            MACAddress = string.Empty;
            IPAddress = string.Empty;
            SubNetMask = string.Empty;
            DefaultGateway = string.Empty;
            MTU = string.Empty;
        }

        public string FriendlyName { get; set; }
        public string MACAddress { get; set; }
        public string IPAddress { get; set; }
        public string SubNetMask { get; set; }
        public string DefaultGateway { get; set; }
        public bool IsAvailable { get; set; }
        public string MTU { get; set; }
    }
}
