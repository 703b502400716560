using System;
using System.Collections.ObjectModel;
using System.Net;
using Truck.Configuration.IPlugin;
using Truck.Configuration.IPlugin.InterProductRules;
using Truck.Configuration.Plugin.Events;
using Truck.Configuration.TruckSetup;

namespace Truck.Host
{
    /// <summary>
    /// The host's face of a plugin running in TruckPluginProcess. Every call goes over .NET
    /// Remoting to the plugin; a plugin whose process is gone throws RemotingException.
    /// </summary>
    public class RemotePlugin
    {
        /// <summary>
        /// A Remoting proxy: every member access below is a call into the plugin process.
        /// </summary>
        private readonly PluginBase _plugin;
        /// <summary>
        /// Guards each handler field together with its remove/add pair, so two concurrent Set calls
        /// cannot leave two handlers on the plugin.
        /// </summary>
        private readonly object _eventLock = new object();
        private ConfigurationChangedEventHandler _configurationChanged;
        private SwitchedToAdvancedViewEventHandler _switchedToAdvancedView;
        private SwitchedToBasicEventHandler _switchedToBasicView;
        private PluginIsBusyEventHandler _pluginIsBusy;
        private PluginIsReadyEventHandler _pluginIsReady;

        /// <summary>
        /// Internal, so only the host assembly wraps plugins.
        /// </summary>
        internal RemotePlugin(PluginBase plugin)
        {
            _plugin = plugin;
        }

        /// <summary>
        /// Set it to a MarshalByRefObject: the plugin calls back into the host through it.
        /// </summary>
        public ITruckSetupGateway TruckSetupGateway
        {
            get { return _plugin.TruckSetupGateway; }
            set { _plugin.TruckSetupGateway = value; }
        }

        public bool IsBusy
        {
            // Each read is a remote call, and the value can change between two reads.
            get { return _plugin.IsBusy; }
        }

        #region Events

        // Each Set* replaces the handler set before, so registering a product's events again does
        // not make the plugin call the host twice. The handlers' targets are RemoteEvent objects,
        // which the plugin reaches by reference.

        public void SetConfigurationChanged(ConfigurationChangedEventHandler handler)
        {
            lock (_eventLock)
            {
                // On the first call nothing is registered yet, so there is nothing to remove.
                if (_configurationChanged != null)
                {
                    // Removes the exact delegate added before. A new delegate with the same target
                    // would not match a different instance kept here.
                    _plugin.ConfigurationChanged -= _configurationChanged;
                }
                // The field is updated before the remote add. If the add throws, the next Set
                // still tries to remove this handler.
                _configurationChanged = handler;
                _plugin.ConfigurationChanged += handler;
            }
        }

        public void SetSwitchedToAdvancedView(SwitchedToAdvancedViewEventHandler handler)
        {
            lock (_eventLock)
            {
                if (_switchedToAdvancedView != null)
                {
                    _plugin.SwitchedToAdvancedView -= _switchedToAdvancedView;
                }
                _switchedToAdvancedView = handler;
                _plugin.SwitchedToAdvancedView += handler;
            }
        }

        public void SetSwitchedToBasicView(SwitchedToBasicEventHandler handler)
        {
            lock (_eventLock)
            {
                if (_switchedToBasicView != null)
                {
                    _plugin.SwitchedToBasicView -= _switchedToBasicView;
                }
                _switchedToBasicView = handler;
                _plugin.SwitchedToBasicView += handler;
            }
        }

        public void SetPluginIsBusy(PluginIsBusyEventHandler handler)
        {
            lock (_eventLock)
            {
                if (_pluginIsBusy != null)
                {
                    _plugin.PluginIsBusy -= _pluginIsBusy;
                }
                _pluginIsBusy = handler;
                _plugin.PluginIsBusy += handler;
            }
        }

        public void SetPluginIsReady(PluginIsReadyEventHandler handler)
        {
            lock (_eventLock)
            {
                if (_pluginIsReady != null)
                {
                    _plugin.PluginIsReady -= _pluginIsReady;
                }
                _pluginIsReady = handler;
                _plugin.PluginIsReady += handler;
            }
        }

        #endregion

        /// <summary>
        /// RemotePlugin does not implement IDisposable, so callers must call this themselves. It
        /// leaves the handlers set above registered.
        /// </summary>
        public void Dispose()
        {
            _plugin.Dispose();
        }

        public void SwitchToOnlineMode(IPAddress ipAddress, IPAddress subnetMask)
        {
            _plugin.SwitchToOnlineMode(ipAddress, subnetMask);
        }

        public void SwitchToOfflineMode()
        {
            _plugin.SwitchToOfflineMode();
        }

        public void RefreshConfiguration()
        {
            _plugin.RefreshConfiguration();
        }

        /// <summary>
        /// Throws ApplicationRestartRequiredException when the configuration needs a restart and
        /// rebootIfNeeded is false.
        /// </summary>
        public void ApplyConfiguration(bool rebootIfNeeded)
        {
            _plugin.ApplyConfiguration(rebootIfNeeded);
        }

        public bool CheckConfiguration(out string errorMessage)
        {
            // errorMessage comes back from the plugin process along with the result.
            return _plugin.CheckConfiguration(out errorMessage);
        }

        public bool CanCopyPaste()
        {
            return _plugin.CanCopyPaste();
        }

        public void CopyConfig()
        {
            _plugin.CopyConfig();
        }

        public void PasteConfig(Collection<string> pasteOptions)
        {
            // The options passed are expected to come from GetPasteOptions.
            _plugin.PasteConfig(pasteOptions);
        }

        public Collection<string> GetPasteOptions()
        {
            return _plugin.GetPasteOptions();
        }

        /// <summary>
        /// Plugin commands and setup commands are separate lists. ExecuteCustomCommand takes an
        /// entry from either.
        /// </summary>
        public ReadOnlyCollection<CustomCommand> GetPluginCustomCommands()
        {
            return _plugin.GetPluginCustomCommands();
        }

        public ReadOnlyCollection<CustomCommand> GetSetupCustomCommands()
        {
            return _plugin.GetSetupCustomCommands();
        }

        public void ExecuteCustomCommand(CustomCommand customCommand)
        {
            _plugin.ExecuteCustomCommand(customCommand);
        }

        /// <summary>
        /// importInfrastructureParameters is passed through unchanged; what it covers is up to the
        /// plugin.
        /// </summary>
        public void ImportConfigFile(string filePath, bool importInfrastructureParameters)
        {
            _plugin.ImportConfigFile(filePath, importInfrastructureParameters);
        }

        public void ExportConfigFile(string filePath)
        {
            _plugin.ExportConfigFile(filePath);
        }

        public string GetFirstLevelParameterValuesFile()
        {
            return _plugin.GetFirstLevelParameterValuesFile();
        }

        public byte[] GetProductIcon()
        {
            return _plugin.GetProductIcon();
        }

        public byte[] GetFileIcon()
        {
            return _plugin.GetFileIcon();
        }

        public void OnConfigurationPanelVisible()
        {
            _plugin.OnConfigurationPanelVisible();
        }

        public void OnConfigurationPanelHidden()
        {
            _plugin.OnConfigurationPanelHidden();
        }

        public ReadOnlyCollection<string> GetUniqueValues()
        {
            return _plugin.GetUniqueValues();
        }

        public ReadOnlyDictionary<string, string> GetUniqueValuePairs()
        {
            return _plugin.GetUniqueValuePairs();
        }

        public ReadOnlyCollection<RequiredValue> GetRequiredValues()
        {
            return _plugin.GetRequiredValues();
        }

        public bool MustAccessAllNetworks()
        {
            return _plugin.MustAccessAllNetworks();
        }

        public int GetRequiredGbeConnectionsPerXTServer(string connectionType)
        {
            return _plugin.GetRequiredGbeConnectionsPerXTServer(connectionType);
        }

        public int GetRequiredGbeConnectionsPerXTServerRecorder(string connectionType)
        {
            return _plugin.GetRequiredGbeConnectionsPerXTServerRecorder(connectionType);
        }

        public string GetProductType()
        {
            return _plugin.GetProductType();
        }

        public Version GetProductVersion()
        {
            return _plugin.GetProductVersion();
        }

        public bool IsConfigurationModified()
        {
            return _plugin.IsConfigurationModified();
        }

        public string GetParameterValue(string parameterID)
        {
            return _plugin.GetParameterValue(parameterID);
        }

        public void SetParameterValue(string parameterID, string parameterValue)
        {
            _plugin.SetParameterValue(parameterID, parameterValue);
        }

        public void SetConfiguration(FirstLevelConfiguration firstLevelConfiguration)
        {
            _plugin.SetConfiguration(firstLevelConfiguration);
        }

        public string GetUserFriendlyParameterName(string parameterID)
        {
            return _plugin.GetUserFriendlyParameterName(parameterID);
        }
    }
}
