using NUnit.Framework;
using System;
using System.IO;
using System.Linq;
using Truck.Model.Configuration;
using Truck.Unity.Configuration.Data;

namespace Truck.Unity.Configuration.Lib.Tests
{
    /// <summary>
    /// The caches of Truck.Unity.Configuration.Data over the data files shipped with the program.
    /// Each test removes the installed copy first, so the cache installs the shipped one.
    /// </summary>
    [TestFixture]
    public class DataCachesTest
    {
        private static readonly string FormatFile = Path.Combine(FileUnity.XmlPath, "FirstLevelConfigurationValues.xml");

        [TearDown]
        public void RemoveInstalledFormatFile()
        {
            File.Delete(FormatFile);
        }

        [Test]
        public void SoftwareCacheLoadsShippedFile()
        {
            File.Delete(Path.Combine(FileUnity.WizardConfigurationPath, "TORBETORSoftware.xml"));

            var devices = SoftwareCache.Instance.GetData().Devices.DevicesList;

            var computer = devices.Single(d => d.DeviceFamily == "Computer");
            Assert.AreEqual(DeviceType.PC, (DeviceType)Enum.Parse(typeof(DeviceType), computer.CustomDeviceType));
        }

        /// <summary>
        /// A plugin's copy replaces the installed one only when its version is higher.
        /// </summary>
        [Test]
        public void PluginFileReplacesOnlyWhenNewer()
        {
            File.Delete(FormatFile);
            var shipped = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "XML", "FirstLevelConfigurationValues.xml"));
            FormatDataCache.Instance.GetFormatData();

            FormatDataCache.Instance.UpdateFirstLevelConfig(shipped.Replace("Version=\"1.0\"", "Version=\"2.0\""), "Multicam");
            FormatDataCache.Instance.UpdateFirstLevelConfig(shipped.Replace("Version=\"1.0\"", "Version=\"1.5\""), "Multicam");

            Assert.AreEqual(2.0m, FormatDataCache.Instance.GetFormatData().Version);
        }
    }
}
