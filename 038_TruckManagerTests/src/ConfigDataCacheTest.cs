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
            // The last key read: it is set only when no key before it stopped the reading.
            Assert.IsTrue(ConfigDataCache.EnableApplyButton);
        }
    }
}
