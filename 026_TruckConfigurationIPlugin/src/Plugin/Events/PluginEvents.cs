using System;

namespace Truck.Configuration.Plugin.Events
{
    /// <summary>
    /// Raised with "True" or "False" when the plugin's configuration has or no longer has pending
    /// edits.
    /// </summary>
    public delegate void ConfigurationChangedEventHandler(string sender);

    public delegate void PluginIsBusyEventHandler(string sender);

    public delegate void PluginIsReadyEventHandler(string sender);

    public delegate void SwitchedToBasicEventHandler(string sender);

    public delegate void SwitchedToAdvancedViewEventHandler(string sender, SwitchedToAdvancedViewEventArgs e);

    /// <summary>
    /// The size the plugin wants its panel to have in the advanced view; passed by value to the
    /// host.
    /// </summary>
    [Serializable]
    public class SwitchedToAdvancedViewEventArgs : EventArgs
    {
        public double DesiredWidth { get; set; }

        public double DesiredHeight { get; set; }
    }
}
