using System;
using System.Collections.ObjectModel;
using System.Linq;
using NUnit.Framework;
using Truck.Configuration.TruckSetup;

namespace Truck.Configuration.IPlugin.Tests
{
    /// <summary>
    /// The host (019 TruckSetupGateway.GetSetup) builds a TruckSetup and serializes it; the plugin
    /// (006 MainViewModel.GetXTServerList) deserializes it and reads devices by type and first IP.
    /// </summary>
    [TestFixture]
    public class TruckSetupTests
    {
        [Test]
        public void Deserialize_GivesBackTheSetupTheGatewaySerialized()
        {
            var setup = new TruckSetup.TruckSetup
            {
                Networks = new ReadOnlyCollection<Network>(new[]
                {
                    new Network { Name = "LAN 1", SubnetMask = "255.255.255.0", DefaultGateway = "192.168.1.1" },
                    new Network { Name = "LAN <2> & more", SubnetMask = "255.255.0.0", DefaultGateway = "" }
                }),
                Devices = new ReadOnlyCollection<Device>(new[]
                {
                    new Device
                    {
                        DeviceFamily = "XT", DeviceType = "XT3-6U", Name = "xt-01", Guid = "aa:bb:cc",
                        IPAddresses = new ReadOnlyCollection<string>(new[] { "192.168.1.10", "10.0.0.10" }),
                        Products = new ReadOnlyCollection<Product>(new[]
                        {
                            new Product { Type = "Multicam", Version = new Version(16, 0, 3, 0), Guid = "p-1" },
                            new Product { Type = "MultiReview", Version = new Version(2, 1, 0, 7), Guid = "p-2" }
                        })
                    },
                    // A PC whose name was never set and that has no NIC or product yet.
                    new Device
                    {
                        DeviceFamily = "PC", DeviceType = "PC", Name = null, Guid = "dd",
                        IPAddresses = new ReadOnlyCollection<string>(new string[0]),
                        Products = new ReadOnlyCollection<Product>(new Product[0])
                    }
                })
            };

            var read = TruckSetup.TruckSetup.Deserialize(setup.Serialize());

            Assert.That(read.Networks.Select(n => new[] { n.Name, n.SubnetMask, n.DefaultGateway }),
                Is.EqualTo(setup.Networks.Select(n => new[] { n.Name, n.SubnetMask, n.DefaultGateway })));
            Assert.That(read.Devices.Select(d => new[] { d.DeviceFamily, d.DeviceType, d.Name, d.Guid }),
                Is.EqualTo(setup.Devices.Select(d => new[] { d.DeviceFamily, d.DeviceType, d.Name, d.Guid })));
            Assert.That(read.Devices[0].IPAddresses, Is.EqualTo(new[] { "192.168.1.10", "10.0.0.10" }));
            Assert.That(read.Devices[0].Products.Select(p => p.Type + "|" + p.Version + "|" + p.Guid),
                Is.EqualTo(new[] { "Multicam|16.0.3.0|p-1", "MultiReview|2.1.0.7|p-2" }));
            Assert.That(read.Devices[1].IPAddresses, Is.Empty);
            Assert.That(read.Devices[1].Products, Is.Empty);
        }
    }
}
