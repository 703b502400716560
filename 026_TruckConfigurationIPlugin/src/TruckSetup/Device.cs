using System.Collections.ObjectModel;

namespace Truck.Configuration.TruckSetup
{
    /// <summary>
    /// A device of the truck with its IP addresses and products.
    /// </summary>
    public class Device
    {
        public string DeviceFamily { get; set; }

        public string DeviceType { get; set; }

        public string Name { get; set; }

        public string Guid { get; set; }

        public ReadOnlyCollection<string> IPAddresses { get; set; }

        public ReadOnlyCollection<Product> Products { get; set; }
    }
}
