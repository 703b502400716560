using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Newtonsoft.Json;
using NUnit.Framework;
using Torbetor.Discovery.Server;

namespace Torbetor.Discovery.Tests
{
    /// <summary>
    /// DiscoveryServer against the native stand-in (stubs/DiscoveryServer.ExtC), whose devices are
    /// the lines of the file named by DISCOVERY_STUB_DEVICES.
    /// </summary>
    [TestFixture]
    public class DiscoveryServerTests
    {
        private static string Device(string hostName, string mac, string ip, string productName)
        {
            var nic = new DiscoveryHostNicDto { FriendlyName = "eth0", MACAddress = mac, IPAddress = ip, SubNetMask = "255.0.0.0", MTU = "1500" };
            return JsonConvert.SerializeObject(new DiscoverySignatureDto
            {
                Host = new DiscoveryHostDto
                {
                    HostName = hostName,
                    DeviceFamily = "Server",
                    NICs = new List<DiscoveryHostNicDto> { nic },
                    Products = new List<DiscoveryHostProductDto> { new DiscoveryHostProductDto { ProductType = "XT", ProductName = productName, ProductVersion = "01.00.17" } }
                },
                SourceNIC = nic
            });
        }

        private static DiscoverySignatureDto Take(BlockingCollection<DiscoverySignatureDto> replies)
        {
            DiscoverySignatureDto dto;
            Assert.IsTrue(replies.TryTake(out dto, 5000), "no reply");
            return dto;
        }

        [Test]
        public void DiscoverReachAndRenameThroughTheStandIn()
        {
            string file = Path.Combine(TestContext.CurrentContext.WorkDirectory, "discovery-devices.json");
            File.WriteAllLines(file, new[]
            {
                Device("XT-1", "AA-00-00-00-00-01", "127.0.0.11", "Server One"),
                Device("XT-2", "AA-00-00-00-00-02", "127.0.0.12", "Server Two")
            });
            Environment.SetEnvironmentVariable("DISCOVERY_STUB_DEVICES", file);

            var hellos = new BlockingCollection<DiscoverySignatureDto>();
            var signatures = new BlockingCollection<DiscoverySignatureDto>();
            var server = new DiscoveryServer("DiscoveryLib.log", LogLevel.Debug);
            try
            {
                server.SetHelloMessageReceivedEventCallBack(hellos.Add);
                server.SetClientSignatureReceivedEventCallBack(signatures.Add);
                server.Start();

                server.Discover();
                var found = new[] { Take(hellos), Take(hellos) }.OrderBy(dto => dto.Host.HostName).ToList();
                Assert.AreEqual(new[] { "XT-1", "XT-2" }, found.Select(dto => dto.Host.HostName));
                Assert.AreEqual("127.0.0.12", found[1].Host.NICs.Single().IPAddress);
                Assert.AreEqual("AA-00-00-00-00-02", found[1].SourceNIC.MACAddress);
                Assert.AreEqual("Server Two", found[1].Host.Products.Single().ProductName);

                server.ReachClient(IPAddress.Parse("127.0.0.11"));
                Assert.AreEqual("XT-1", Take(signatures).Host.HostName);
                server.ReachClient(IPAddress.Parse("127.0.0.99"));
                DiscoverySignatureDto unexpected;
                Assert.IsFalse(signatures.TryTake(out unexpected, 300), "an unknown address answered");

                server.ChangeClientHostName("XT-1-renamed", "AA-00-00-00-00-01");
                Assert.AreEqual("XT-1-renamed", Take(signatures).Host.HostName);
            }
            finally
            {
                server.Dispose();
            }
        }
    }
}
