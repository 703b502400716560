/*
 * Drives two NetworkCheckEngine checks over lists of CommonData whose HostNicDtos hold per-NIC
 * IPAddress and DefaultGateway values. Each test judges the result only through the entries the
 * engine leaves in ConfigCheckUnity.Instance.CheckList, where an empty list means nothing was
 * reported. CheckGatewayConfiguration is tested with missing values, with distinct addresses, and
 * with a NIC whose IP address equals its own gateway. CheckGatewayNumberPerDevice is tested with
 * devices of type XT and PC that carry different numbers of real gateway values. Because the check
 * list is a shared singleton, SetUp empties it before each test.
 */
using NUnit.Framework;
using System.Collections.Generic;
using Truck.Model.Configuration;
using Truck.Unity.Configuration;
using Truck.Unity.Configuration.IPR;

namespace Truck.Unity.Configuration.IPR.Tests
{
    [TestFixture]
    public class NetworkCheckEngineTests
    {
        [SetUp]
        public void Init()
        {
            // Findings from the engine accumulate in the shared list, so clearing it here keeps
            // each Count assertion tied to the call made in that test alone.
            ConfigCheckUnity.Instance.CheckList.Clear();
        }

        [Test]
        public void CheckGateWayConfigurationEmptyIpAddressAndOrGateway()
        {
            // Every NIC lacks the IP address, the gateway, or both, each missing value given
            // either as null or as an empty string.
            var hostNicDtos = new SyncListTruck<HostNicDto>
            {
                new HostNicDto
                {
                    IPAddress = string.Empty,
                    DefaultGateway = "10.129.156.1"
                },
                new HostNicDto
                {
                    IPAddress = null,
                    DefaultGateway = "10.129.156.3"
                },
                new HostNicDto
                {
                    IPAddress = "10.129.156.1",
                    DefaultGateway = string.Empty
                },
                new HostNicDto
                {
                    IPAddress = "10.129.156.3",
                    DefaultGateway = null
                },
                new HostNicDto
                {
                    IPAddress = null,
                    DefaultGateway = null
                },
            };

            var data = new List<CommonData>
            {
                new CommonData
                {
                    HostNicDtos = hostNicDtos
                }
            };
            NetworkCheckEngine.Instance.CheckGatewayConfiguration(data);
            Assert.IsTrue(ConfigCheckUnity.Instance.CheckList.Count == 0);
        }

        [Test]
        public void CheckGatewayConfigurationSuccess()
        {
            var hostNicDtos = new SyncListTruck<HostNicDto>
            {
                new HostNicDto
                {
                    IPAddress = "10.129.156.2",
                    DefaultGateway = "10.129.156.1"
                }
            };

            var data = new List<CommonData>
            {
                new CommonData
                {
                    HostNicDtos = hostNicDtos
                }
            };
            NetworkCheckEngine.Instance.CheckGatewayConfiguration(data);
            Assert.IsTrue(ConfigCheckUnity.Instance.CheckList.Count == 0);
        }

        [Test]
        public void CheckGatewayConfigurationFail()
        {
            var hostNicDtos = new SyncListTruck<HostNicDto>
            {
                new HostNicDto
                {
                    // The NIC's IP address equals its own gateway, the case expected to be
                    // reported.
                    IPAddress = "10.129.156.1",
                    DefaultGateway = "10.129.156.1"
                }
            };

            var data = new List<CommonData>
            {
                new CommonData
                {
                    HostNicDtos = hostNicDtos
                }
            };
            NetworkCheckEngine.Instance.CheckGatewayConfiguration(data);
            // Asserts only that some entry exists, not how many, so the number of messages this
            // check adds is left open.
            Assert.IsFalse(ConfigCheckUnity.Instance.CheckList.Count == 0);
        }

        [Test]
        public void CheckGatewayNumberPerDeviceSuccess()
        {
            var data = new List<CommonData>();
            data.Add(new CommonData
            {
                CustomDeviceType = DeviceType.XT,
                HostNicDtos = new SyncListTruck<HostNicDto>
                {
                    new HostNicDto
                    {
                        DefaultGateway = null
                    },
                    new HostNicDto
                    {
                        DefaultGateway = string.Empty
                    },
                    new HostNicDto
                    {
                        DefaultGateway = "0.0.0.0"
                    },
                    new HostNicDto
                    {
                        DefaultGateway = "10.196.20.25"
                    },
                    new HostNicDto
                    {
                        DefaultGateway = "10.196.20.25"
                    },
                }
            });
            data.Add(new CommonData
            {
                CustomDeviceType = DeviceType.PC,
                HostNicDtos = new SyncListTruck<HostNicDto>
                {
                    new HostNicDto
                    {
                        DefaultGateway = null
                    },
                    new HostNicDto
                    {
                        DefaultGateway = string.Empty
                    },
                    new HostNicDto
                    {
                        DefaultGateway = "0.0.0.0"
                    },
                    new HostNicDto
                    {
                        DefaultGateway = "10.196.20.25"
                    },
                }
            });
            data.Add(new CommonData
            {
                CustomDeviceType = DeviceType.PC,
                HostNicDtos = new SyncListTruck<HostNicDto>
                {
                    new HostNicDto
                    {
                        DefaultGateway = null
                    },
                    new HostNicDto
                    {
                        DefaultGateway = string.Empty
                    },
                    new HostNicDto
                    {
                        DefaultGateway = "0.0.0.0"
                    },
                    new HostNicDto
                    {
                        DefaultGateway = "10.196.20.25"
                    },
                }
            });
            NetworkCheckEngine.Instance.CheckGatewayNumberPerDevice(data);
            Assert.IsTrue(ConfigCheckUnity.Instance.CheckList.Count == 0);
        }

        [Test]
        public void CheckGatewayNumberPerDeviceFail()
        {
            var data = new List<CommonData>();
            // Unlike the success test, the XT now keeps only one real gateway.
            data.Add(new CommonData
            {
                CustomDeviceType = DeviceType.XT,
                HostNicDtos = new SyncListTruck<HostNicDto>
                {
                    new HostNicDto
                    {
                        DefaultGateway = null
                    },
                    new HostNicDto
                    {
                        DefaultGateway = string.Empty
                    },
                    new HostNicDto
                    {
                        DefaultGateway = "0.0.0.0"
                    },
                    new HostNicDto
                    {
                        DefaultGateway = "10.196.20.25"
                    },
                }
            });
            data.Add(new CommonData
            {
                CustomDeviceType = DeviceType.PC,
                HostNicDtos = new SyncListTruck<HostNicDto>
                {
                    new HostNicDto
                    {
                        DefaultGateway = null
                    },
                    new HostNicDto
                    {
                        DefaultGateway = string.Empty
                    },
                    new HostNicDto
                    {
                        DefaultGateway = "0.0.0.0"
                    },
                    new HostNicDto
                    {
                        DefaultGateway = "10.196.20.25"
                    },
                }
            });
            // This PC carries a second NIC with 10.196.20.25. Compared with the success test, the
            // duplicated gateway has moved from the XT to a PC.
            data.Add(new CommonData
            {
                CustomDeviceType = DeviceType.PC,
                HostNicDtos = new SyncListTruck<HostNicDto>
                {
                    new HostNicDto
                    {
                        DefaultGateway = null
                    },
                    new HostNicDto
                    {
                        DefaultGateway = string.Empty
                    },
                    new HostNicDto
                    {
                        DefaultGateway = "0.0.0.0"
                    },
                    new HostNicDto
                    {
                        DefaultGateway = "10.196.20.25"
                    },
                    new HostNicDto
                    {
                        DefaultGateway = "10.196.20.25"
                    },
                }
            });
            NetworkCheckEngine.Instance.CheckGatewayNumberPerDevice(data);
            // Exactly one entry is expected for these three devices. The only change from the
            // success test is which device holds the two real gateways, so the device type
            // carrying the duplicate decides the outcome.
            Assert.IsTrue(ConfigCheckUnity.Instance.CheckList.Count == 1);
        }
    }
}
