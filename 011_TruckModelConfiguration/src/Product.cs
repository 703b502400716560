/*
 * Serializable description of one product on a device. Each new instance gets its own UniqueGuid
 * and empty strings. Plugin and RemoteEvent are excluded from serialization, and CommonData.Clone
 * copies them onto a full clone by reference.
 */
using System;
using Truck.Configuration.IPlugin;

namespace Truck.Model.Configuration
{
    using Truck.Host;

    [Serializable]
    public class Product
    {
        public Product()
        {
            UniqueGuid = Guid.NewGuid().ToString();
            ProductType = string.Empty;
            ProductName = string.Empty;
            ProductVersion = string.Empty;
            ProductSerialNumber = string.Empty;
        }
        public string ProductType { get; set; }
        public string ProductSerialNumber { get; set; }
        public string ProductVersion { get; set; }
        public string ProductName { get; set; }
        public string UniqueGuid { get; set; }

        [NonSerialized]
        public Plugin Plugin;

        [NonSerialized]
        public RemoteEvent RemoteEvent;
    }
}
