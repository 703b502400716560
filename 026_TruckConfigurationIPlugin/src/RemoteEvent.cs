using System;
using Truck.Configuration.Plugin.Events;

namespace Truck.Configuration.IPlugin
{
    /// <summary>
    /// Lives in the host and is handed by reference to the plugin process, where its methods are
    /// subscribed to the plugin's events. Each event is passed on to the delegate the host has set
    /// for it; an event with no delegate set is dropped.
    /// </summary>
    public class RemoteEvent : MarshalByRefObject
    {
        public ConfigurationChangedEventHandler ConfigurationChanged { get; set; }

        public PluginIsBusyEventHandler PluginIsBusy { get; set; }

        public PluginIsReadyEventHandler PluginIsReady { get; set; }

        public SwitchedToAdvancedViewEventHandler SwitchedToAdvancedView { get; set; }

        public SwitchedToBasicEventHandler SwitchedToBasicView { get; set; }

        /// <summary>
        /// An unlimited lease, so the plugin can still raise events after a long quiet spell.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }

        public void RemotePlugin_ConfigurationChanged(string sender)
        {
            var handler = ConfigurationChanged;
            if (handler != null)
            {
                handler(sender);
            }
        }

        public void RemotePlugin_PluginIsBusy(string sender)
        {
            var handler = PluginIsBusy;
            if (handler != null)
            {
                handler(sender);
            }
        }

        public void RemotePlugin_PluginIsReady(string sender)
        {
            var handler = PluginIsReady;
            if (handler != null)
            {
                handler(sender);
            }
        }

        public void RemotePlugin_SwitchedToAdvancedView(string sender, SwitchedToAdvancedViewEventArgs e)
        {
            var handler = SwitchedToAdvancedView;
            if (handler != null)
            {
                handler(sender, e);
            }
        }

        public void RemotePlugin_SwitchedToBasicView(string sender)
        {
            var handler = SwitchedToBasicView;
            if (handler != null)
            {
                handler(sender);
            }
        }
    }
}
