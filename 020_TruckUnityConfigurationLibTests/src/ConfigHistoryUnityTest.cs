using NUnit.Framework;
using System;
using System.Linq;

namespace Truck.Unity.Configuration.Lib.Tests
{
    [TestFixture]
    public class ConfigHistoryUnityTest
    {
        private static ConfigFileInfo NewInfo()
        {
            // Fresh names keep these entries apart from any already in the shared history.
            var name = Guid.NewGuid().ToString("N") + ".tm";
            return new ConfigFileInfo { ConfigName = name, ConfigPath = "/tmp/" + name };
        }

        /// <summary>
        /// A reused entry moves to the top instead of being listed twice, and only the five newest
        /// are kept.
        /// </summary>
        [Test]
        public void ReusedEntryMovesUpAndListKeepsFive()
        {
            var first = NewInfo();
            ConfigHistoryUnity.UpdateOneConfigHistory(first);
            for (var i = 0; i < 3; i++)
            {
                ConfigHistoryUnity.UpdateOneConfigHistory(NewInfo());
            }
            // This is a new instance with the same name and path, so the history must match
            // entries by value.
            ConfigHistoryUnity.UpdateOneConfigHistory(new ConfigFileInfo { ConfigName = first.ConfigName, ConfigPath = first.ConfigPath });

            var list = ConfigHistoryUnity.GetConfigHistoryList();
            Assert.AreEqual(first.ConfigName, list[0].ConfigName);
            Assert.AreEqual(1, list.Count(x => x.ConfigName == first.ConfigName));
            Assert.AreEqual(first.ConfigPath, ConfigHistoryUnity.LoadDataPath);

            // Four entries are listed at this point, so six more make ten, and only five must
            // remain.
            for (var i = 0; i < 6; i++)
            {
                ConfigHistoryUnity.UpdateOneConfigHistory(NewInfo());
            }
            Assert.AreEqual(5, ConfigHistoryUnity.GetConfigHistoryList().Count);
        }
    }
}
