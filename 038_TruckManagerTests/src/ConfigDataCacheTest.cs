using NUnit.Framework;
using Truck.Unity.Configuration.Data;

namespace TruckManager.Tests
{
    /// <summary>
    /// TruckManager's App.config read through ConfigDataCache: a missing or malformed key stops
    /// the reading and leaves every later setting at its default.
    /// </summary>
    [TestFixture]
    public class ConfigDataCacheTest
    {
        [Test]
        public void ProgramSettingsAreAllRead()
        {
            Assert.AreEqual(5000, ConfigDataCache.DiscoveryDevicesTimeout);
            Assert.IsTrue(ConfigDataCache.EnableKeepalive);
            Assert.AreEqual(3, ConfigDataCache.KeepaliveCommandSendCount);
            Assert.AreEqual(2000, ConfigDataCache.KeepaliveFrequency);
            Assert.AreEqual(10000, ConfigDataCache.KeepaliveTimeout);
            Assert.AreEqual(30000, ConfigDataCache.BusyTimeOut);
            Assert.IsNotEmpty(ConfigDataCache.UserHelp);
            Assert.AreEqual("01.00.17", ConfigDataCache.DiscoveryCompatibleVersion);
            Assert.IsFalse(ConfigDataCache.IsHostNameReadOnly);
            Assert.IsFalse(ConfigDataCache.CanConfigHostName);
            Assert.IsFalse(ConfigDataCache.IsShowDetailInErrorMsgWindow);
            Assert.IsTrue(ConfigDataCache.EnableApplyButton);
        }
    }
}
