using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using EmberLib.Glow;
using EmberPlus.Core;
using NUnit.Framework;
using PRIRORIO.Plugins.Truck;
using TruckManagerPlugin.Common.Model;

namespace PRIRORIO.Plugins.Truck.Tests
{
    /// <summary>
    /// The plug-in's Ember+ model (023 MainModel) and consumer (029) against a device stand-in on
    /// 127.0.0.1.
    /// </summary>
    [TestFixture]
    public class EmberPlusTests
    {
        /// <summary>
        /// Every wait for a reply from the device gives up after 10 seconds.
        /// </summary>
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

        private static MainModel DeviceSettings()
        {
            // The numbers and strings all differ, so fields swapped in conversion show up in the
            // comparison.
            return new MainModel { OnLine = true, ClipDestinationPage = 3, ClipDestinationBank = 5, PlaylistDestinationPage = 2, AttachServerIp = "127.0.0.1", AttachServerName = "XT-1" };
        }

        /// <summary>
        /// Connects, reads the tree and hands the next complete tree to the caller.
        /// </summary>
        private static List<Element> NextTree(EmberPlusConsumer consumer, Action action)
        {
            List<Element> tree = null;
            var received = new ManualResetEventSlim();
            EventHandler<EmberDataEventArgs> handler = (sender, e) => { tree = (List<Element>)sender; received.Set(); };
            // The handler is attached before the action runs, so a reply that arrives at once is
            // not lost.
            consumer.EmberDataEvent += handler;
            action();
            Assert.That(received.Wait(Wait), Is.True, "no data from the device");
            // The handler is detached so the next call's reply does not land in this tree.
            consumer.EmberDataEvent -= handler;
            return tree;
        }

        [Test]
        public void GetData_ReadsTheDeviceSettings()
        {
            using (var device = new EmberDeviceStandIn(MainModel.ConvertToEmberData(DeviceSettings())))
            {
                var consumer = new EmberPlusConsumer("127.0.0.1", device.Port);
                Assert.That(consumer.Isconnected, Is.True);

                var model = MainModel.ConvertToModel(NextTree(consumer, consumer.GetData));

                Assert.That(model, Is.Not.Null);
                // Transitions is not set in DeviceSettings, yet "MIX" is expected after the round
                // trip through the device.
                Assert.That(new object[] { model.OnLine, model.ClipDestinationPage, model.ClipDestinationBank, model.PlaylistDestinationPage, model.AttachServerIp, model.AttachServerName, model.Transitions },
                    Is.EqualTo(new object[] { true, 3, 5, 2, "127.0.0.1", "XT-1", "MIX" }));
            }
        }

        private static GlowContainer DeviceTree(int number, string value)
        {
            var tree = (GlowRootElementCollection)MainModel.ConvertToEmberData(DeviceSettings());
            ((GlowParameter)tree.Elements.OfType<GlowQualifiedNode>().First(node => node.Path[0] == number).Children.Elements.First()).Description = value;
            return tree;
        }

        /// <summary>
        /// Apply sends the whole model: settings the panel does not edit must go back as the device
        /// had them (the panel's load and edit copies are made by CopyValueFromMainModel).
        /// </summary>
        [Test]
        public void Apply_SendsBackTheSettingsThePanelDoesNotEdit()
        {
            // Node 13 starts as "WIPE", a value the panel never edits here.
            using (var device = new EmberDeviceStandIn(DeviceTree(13, "WIPE")))
            {
                var consumer = new EmberPlusConsumer("127.0.0.1", device.Port);
                var loaded = new MainModelForUi();
                loaded.CopyValueFromMainModel(MainModel.ConvertToModel(NextTree(consumer, consumer.GetData)));
                var edit = new MainModelForUi();
                // The edit copy is made from the loaded one, not from defaults, so fields left
                // alone keep the device's values.
                edit.CopyValueFromMainModel(loaded);
                edit.ClipDestinationBank = 9;

                var echoed = MainModel.ConvertToModel(NextTree(consumer, () => consumer.SendData(MainModel.ConvertToEmberData(edit))));

                // Values travel as text: ClipDestinationBank 9 arrives at node 6 as "9", while
                // node 13 keeps "WIPE".
                Assert.That(new[] { device.Value(6), device.Value(13) }, Is.EqualTo(new[] { "9", "WIPE" }));
                Assert.That(echoed.ClipDestinationBank, Is.EqualTo(9));
            }
        }

        [Test]
        public void ConvertToModel_RefusesABadOrShortTree()
        {
            // "yes" at node 1 is not True/False, so OnLine cannot be read.
            using (var device = new EmberDeviceStandIn(DeviceTree(1, "yes")))
            {
                var consumer = new EmberPlusConsumer("127.0.0.1", device.Port);
                var tree = NextTree(consumer, consumer.GetData);

                Assert.That(MainModel.ConvertToModel(tree), Is.Null, "OnLine is not True/False");
                // Dropping one element leaves 16, so a full tree has 17.
                Assert.That(MainModel.ConvertToModel(tree.Skip(1).ToList()), Is.Null, "16 elements");
            }
        }
    }
}
