/*
 * Exercises the check list kept by the ConfigCheckUnity singleton. Tests add CommonMessageModel
 * entries through AddCheckList and take them out through RemoveCheckList, whose boolean result
 * reports whether anything was removed. Every test works on the same Instance, so entries would
 * carry over from one test to the next if the SetUp method did not empty CheckList first. Each
 * test then reads CheckList.Count to see what its add or remove call did.
 */
using NUnit.Framework;
using Truck.Model.Configuration;
using Truck.Unity.Configuration.IPR;

namespace Truck.Unity.Configuration.IPR.Tests
{
    [TestFixture]
    public class ConfigCheckUnityTests
    {
        /// <summary>
        /// Runs before every test. Instance is shared, so a list left non-empty by an earlier test
        /// would otherwise shift every Count assertion below.
        /// </summary>
        [SetUp]
        public void Init()
        {
            ConfigCheckUnity.Instance.CheckList.Clear();
        }

        [Test]
        public void RemoveCheckListSameModel()
        {
            var model = new CommonMessageModel
            {
                ConfigurationPart = "Network",
                Data = null,
                Message = "The Jumbo Frame isn't 9KB"
            };
            ConfigCheckUnity.Instance.AddCheckList(model);
            Assert.IsTrue(ConfigCheckUnity.Instance.CheckList.Count == 1);
            // Removing the very instance that was added returns true and brings the count from 1
            // back to 0.
            Assert.IsTrue(ConfigCheckUnity.Instance.RemoveCheckList(model));
            Assert.IsTrue(ConfigCheckUnity.Instance.CheckList.Count == 0);
        }

        [Test]
        public void RemoveCheckListNullModel()
        {
            var model = new CommonMessageModel
            {
                ConfigurationPart = "Network",
                Data = null,
                Message = "The Jumbo Frame isn't 9KB"
            };
            ConfigCheckUnity.Instance.AddCheckList(model);
            Assert.IsTrue(ConfigCheckUnity.Instance.CheckList.Count == 1);
            // A null argument is expected to return false rather than throw, and to leave the one
            // stored entry in place.
            Assert.IsFalse(ConfigCheckUnity.Instance.RemoveCheckList(null));
            Assert.IsTrue(ConfigCheckUnity.Instance.CheckList.Count == 1);
        }

        [Test]
        public void RemoveCheckListDifferentModel()
        {
            var model1 = new CommonMessageModel
            {
                ConfigurationPart = "Network",
                Data = null,
                Message = "The Jumbo Frame isn't 9KB"
            };
            // Differs from model1 only in its Message text, so this test checks that an entry
            // matching on ConfigurationPart and Data alone is not removed.
            var model2 = new CommonMessageModel
            {
                ConfigurationPart = "Network",
                Data = null,
                Message = "The Jumbo Frame isn't 10KB"
            };
            ConfigCheckUnity.Instance.AddCheckList(model1);
            Assert.IsTrue(ConfigCheckUnity.Instance.CheckList.Count == 1);
            Assert.IsFalse(ConfigCheckUnity.Instance.RemoveCheckList(model2));
            Assert.IsTrue(ConfigCheckUnity.Instance.CheckList.Count == 1);
        }

        [Test]
        public void RemoveCheckListEmptyCheckList()
        {
            var model = new CommonMessageModel
            {
                ConfigurationPart = "Network",
                Data = null,
                Message = "The Jumbo Frame isn't 9KB"
            };
            // With nothing stored, removal reports false and the list stays empty.
            Assert.IsFalse(ConfigCheckUnity.Instance.RemoveCheckList(model));
            Assert.IsTrue(ConfigCheckUnity.Instance.CheckList.Count == 0);
        }

        [Test]
        public void AddCheckListSameModel()
        {
            // The two CommonData objects are separate instances that carry the same DeviceGuid.
            var model1 = new CommonData
            {
                DeviceGuid = "abc"
            };
            var model2 = new CommonData
            {
                DeviceGuid = "abc"
            };
            var message1 = new CommonMessageModel
            {
                Data = model1,
                Message = "The Jumbo Frame isn't 9KB"
            };
            // Its Message text equals that of message1, and ConfigurationPart is left unset on
            // both.
            var message2 = new CommonMessageModel
            {
                Data = model2,
                Message = "The Jumbo Frame isn't 9KB"
            };
            ConfigCheckUnity.Instance.AddCheckList(message1);
            Assert.IsTrue(ConfigCheckUnity.Instance.CheckList.Count == 1);
            ConfigCheckUnity.Instance.AddCheckList(message2);
            // The second add is expected to leave the count at 1, so entries equal in these values
            // count as duplicates even though they are different objects.
            Assert.IsTrue(ConfigCheckUnity.Instance.CheckList.Count == 1);
        }
    }
}
