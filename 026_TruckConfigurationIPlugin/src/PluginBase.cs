using System;
using System.Collections.ObjectModel;
using System.Net;
using System.Windows;
using Truck.Configuration.IPlugin.InterProductRules;
using Truck.Configuration.Plugin.Events;
using Truck.Configuration.TruckSetup;

namespace Truck.Configuration.IPlugin
{
    /// <summary>
    /// Base of every product plugin. TruckPluginProcess creates the plugin's one public subclass
    /// (parameterless constructor) on its UI thread and serves it to the host over .NET Remoting,
    /// so calls from the host arrive on remoting threads and every argument and result crosses the
    /// process boundary.
    /// </summary>
    public abstract class PluginBase : MarshalByRefObject
    {
        /// <summary>
        /// An unlimited lease: the host may leave a plugin untouched for a long time.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }

        public abstract event ConfigurationChangedEventHandler ConfigurationChanged;

        public abstract event PluginIsBusyEventHandler PluginIsBusy;

        public abstract event PluginIsReadyEventHandler PluginIsReady;

        public abstract event SwitchedToAdvancedViewEventHandler SwitchedToAdvancedView;

        public abstract event SwitchedToBasicEventHandler SwitchedToBasicView;

        /// <summary>
        /// Host callbacks (the truck setup and other products' parameters).
        /// </summary>
        public abstract ITruckSetupGateway TruckSetupGateway { get; set; }

        public abstract bool IsBusy { get; }

        public abstract void Dispose();

        public abstract void SwitchToOnlineMode(IPAddress ipAddress, IPAddress subnetMask);

        public abstract void SwitchToOfflineMode();

        public abstract void RefreshConfiguration();

        public abstract int GetHeartBeatCount();

        public abstract void ApplyConfiguration(bool rebootIfNeeded);

        public abstract void ApplyConfiguration(bool rebootIfNeeded, IProgress<ConfigurationApplyProgressState> progress);

        public abstract bool CheckConfiguration(out string errorMessage);

        public abstract bool CanCopyPaste();

        public abstract void CopyConfig();

        public abstract void PasteConfig(Collection<string> pasteOptions);

        public abstract Collection<string> GetPasteOptions();

        public abstract ReadOnlyCollection<CustomCommand> GetPluginCustomCommands();

        public abstract ReadOnlyCollection<CustomCommand> GetSetupCustomCommands();

        public abstract void ExecuteCustomCommand(CustomCommand customCommand);

        public abstract void ImportConfigFile(string filePath, bool importInfrastructureParameters);

        public abstract void ExportConfigFile(string filePath);

        /// <summary>
        /// The first-level parameter values file (XML text), or null.
        /// </summary>
        public abstract string GetFirstLevelParameterValuesFile();

        /// <summary>
        /// The plugin's panel; TruckPluginProcess hands it to the host across the process
        /// boundary.
        /// </summary>
        public abstract FrameworkElement GetConfigurationPanel();

        public abstract byte[] GetProductIcon();

        public abstract byte[] GetFileIcon();

        public abstract void OnConfigurationPanelVisible();

        public abstract void OnConfigurationPanelHidden();

        public abstract bool HasAdvancedView();

        public abstract ReadOnlyCollection<string> GetUniqueValues();

        public abstract ReadOnlyDictionary<string, string> GetUniqueValuePairs();

        public abstract ReadOnlyCollection<RequiredValue> GetRequiredValues();

        public abstract bool MustAccessAllNetworks();

        /// <param name="connectionType">"HiRes", "LoRes" or "Unreserved".</param>
        public abstract int GetRequiredGbeConnectionsPerXTServer(string connectionType);

        /// <param name="connectionType">"HiRes", "LoRes" or "Unreserved".</param>
        public abstract int GetRequiredGbeConnectionsPerXTServerRecorder(string connectionType);

        public abstract string GetProductType();

        public abstract Version GetProductVersion();

        public abstract bool IsConfigurationModified();

        public abstract string GetParameterValue(string parameterID);

        public abstract void SetParameterValue(string parameterID, string parameterValue);

        public abstract void SetConfiguration(FirstLevelConfiguration firstLevelConfiguration);

        public abstract string GetUserFriendlyParameterName(string parmeterID);
    }
}
