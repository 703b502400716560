using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Linq;

namespace Truck.Configuration.TruckSetup
{
    /// <summary>
    /// The truck's networks and devices as the host hands them to plugins: an XML string made by
    /// Serialize and read back by Deserialize on the plugin side.
    /// </summary>
    public class TruckSetup
    {
        /// <summary>
        /// May be null; Serialize then writes an empty Networks element.
        /// </summary>
        public ReadOnlyCollection<Network> Networks { get; set; }

        public ReadOnlyCollection<Device> Devices { get; set; }

        /// <summary>
        /// A null collection is written as an empty one; a null value leaves its attribute out.
        /// </summary>
        public string Serialize()
        {
            // Networks comes before Devices, but Deserialize looks both up by name, so the order
            // is not relied on.
            var root = new XElement("TruckSetup",
                new XElement("Networks",
                    from network in Networks ?? Enumerable.Empty<Network>()
                    select new XElement("Network",
                        Attribute("Name", network.Name),
                        Attribute("SubnetMask", network.SubnetMask),
                        Attribute("DefaultGateway", network.DefaultGateway))),
                new XElement("Devices",
                    from device in Devices ?? Enumerable.Empty<Device>()
                    select new XElement("Device",
                        Attribute("DeviceFamily", device.DeviceFamily),
                        Attribute("DeviceType", device.DeviceType),
                        Attribute("Name", device.Name),
                        Attribute("Guid", device.Guid),
                        new XElement("IPAddresses",
                            from ipAddress in device.IPAddresses ?? Enumerable.Empty<string>()
                            select new XElement("IPAddress", ipAddress)),
                        new XElement("Products",
                            from product in device.Products ?? Enumerable.Empty<Product>()
                            select new XElement("Product",
                                Attribute("Type", product.Type),
                                Attribute("Version", product.Version),
                                Attribute("Guid", product.Guid))))));
            return root.ToString();
        }

        /// <summary>
        /// Reads what Serialize wrote; throws on null or text that is not XML.
        /// </summary>
        public static TruckSetup Deserialize(string truckSetupXml)
        {
            // A missing Networks, Devices, IPAddresses or Products element yields an empty
            // collection, never null. A null collection therefore comes back empty.
            var root = XElement.Parse(truckSetupXml);
            return new TruckSetup
            {
                Networks = ReadOnly(from element in root.Elements("Networks").Elements("Network")
                                    select new Network
                                    {
                                        // The string cast gives null for a missing attribute,
                                        // which matches Serialize leaving out null values.
                                        Name = (string)element.Attribute("Name"),
                                        SubnetMask = (string)element.Attribute("SubnetMask"),
                                        DefaultGateway = (string)element.Attribute("DefaultGateway")
                                    }),
                Devices = ReadOnly(from element in root.Elements("Devices").Elements("Device")
                                   select new Device
                                   {
                                       DeviceFamily = (string)element.Attribute("DeviceFamily"),
                                       DeviceType = (string)element.Attribute("DeviceType"),
                                       Name = (string)element.Attribute("Name"),
                                       Guid = (string)element.Attribute("Guid"),
                                       IPAddresses = ReadOnly(from ipAddress in element.Elements("IPAddresses").Elements("IPAddress")
                                                              select ipAddress.Value),
                                       Products = ReadOnly(from product in element.Elements("Products").Elements("Product")
                                                           let version = (string)product.Attribute("Version")
                                                           select new Product
                                                           {
                                                               Type = (string)product.Attribute("Type"),
                                                               Version = version == null ? null : new Version(version),
                                                               Guid = (string)product.Attribute("Guid")
                                                           })
                                   })
            };
        }

        /// <summary>
        /// XElement ignores null content, so returning null leaves the attribute out.
        /// </summary>
        private static XAttribute Attribute(string name, object value)
        {
            return value == null ? null : new XAttribute(name, value);
        }

        private static ReadOnlyCollection<T> ReadOnly<T>(IEnumerable<T> items)
        {
            // ToList runs the query now, so the collection holds fixed objects and does not
            // re-read the XML on each enumeration.
            return new ReadOnlyCollection<T>(items.ToList());
        }
    }
}
