namespace Truck.Configuration.TruckSetup
{
    /// <summary>
    /// A LAN of the truck as the wizard defines it.
    /// </summary>
    public class Network
    {
        public string Name { get; set; }

        public string SubnetMask { get; set; }

        public string DefaultGateway { get; set; }
    }
}
