using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Newtonsoft.Json;
using NUnit.Framework;
using Torbetor.Discovery;

namespace Truck.Unity.Configuration.Discovery.Tests
{
    /// <summary>
    /// DiscoveryUnity against the native discovery stand-in (stubs/DiscoveryServer.ExtC), whose
    /// devices are the lines of the file named by DISCOVERY_STUB_DEVICES.
    /// </summary>
    [TestFixture]
    public class DiscoveryUnityTests
    {
        [Test]
        public void DiscoveredDeviceIsOnlineUnderAllItsMacs()
        {
            var nics = new List<DiscoveryHostNicDto>
            {
                new DiscoveryHostNicDto { FriendlyName = "eth0", MACAddress = "AA-00-00-00-00-01", IPAddress = "127.0.0.11", SubNetMask = "255.0.0.0", MTU = "1500" },
                new DiscoveryHostNicDto { FriendlyName = "eth1", MACAddress = "AA-00-00-00-00-02", IPAddress = "127.0.0.12", SubNetMask = "255.0.0.0", MTU = "1500" }
            };
            var device = new DiscoverySignatureDto
            {
                Host = new DiscoveryHostDto { HostName = "XT-1", DeviceFamily = "Server", NICs = nics, Products = new List<DiscoveryHostProductDto>() },
                SourceNIC = nics[0]
            };
            string file = Path.Combine(TestContext.CurrentContext.WorkDirectory, "discovery-unity-devices.json");
            // The stub reads one device per line. SerializeObject's default unindented output
            // keeps the device on a single line.
            File.WriteAllText(file, JsonConvert.SerializeObject(device));
            // Process-wide, and must be set before discovery starts.
            Environment.SetEnvironmentVariable("DISCOVERY_STUB_DEVICES", file);

            // The device key is its NICs' MAC addresses joined by '#', in NIC order.
            const string guid = "AA-00-00-00-00-01#AA-00-00-00-00-02";
            // The found callback is ignored. The test polls IsOnline instead.
            Assert.IsTrue(DiscoveryUnity.DisCoverToData(found => { }, true, false));
            var watch = Stopwatch.StartNew();
            // Polls every 50 ms for at most 5 seconds.
            while (!DiscoveryUnity.IsOnline(guid) && watch.ElapsedMilliseconds < 5000)
            {
                Thread.Sleep(50);
            }

            Assert.IsTrue(DiscoveryUnity.IsOnline(guid));
            // A single MAC of a multi-NIC device is not a key.
            Assert.IsFalse(DiscoveryUnity.IsOnline("AA-00-00-00-00-01"));
        }
    }
}
