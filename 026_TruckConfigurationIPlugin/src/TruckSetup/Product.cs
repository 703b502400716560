using System;

namespace Truck.Configuration.TruckSetup
{
    /// <summary>
    /// A product (plugin) installed on a device.
    /// </summary>
    public class Product
    {
        public string Type { get; set; }

        public Version Version { get; set; }

        public string Guid { get; set; }
    }
}
