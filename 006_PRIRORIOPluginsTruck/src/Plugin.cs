/*
 * Adapts the configuration view and its view model to the host's PluginBase contract. The
 * constructor builds MainView, takes its view model and turns the view model's TruckChanged flag
 * into isModify and the ConfigurationChanged event. Going online stores the target address and
 * starts the Ember adapter on a pool thread. ApplyConfiguration sends the pending ModifyData to
 * the device and, after a send, makes it the current Model. Copy, export and import move the model
 * as JSON. Clipboard work runs on a dedicated STA thread through ClipboardHelper, icons come from
 * embedded .resources entries, and the product version is parsed from a file name.
 */
using System.Net;
using System;
using PRIRORIO.Plugins.Truck.Core.Logger;
using Truck.Configuration.Plugin.Events;
using PRIRORIO.Plugins.Truck.Core;

using Truck.Configuration.IPlugin;
using InterProductRules = Truck.Configuration.IPlugin.InterProductRules;
using Truck.Configuration.TruckSetup;
using System.Windows;

using System.Net.NetworkInformation;
using GalaSoft.MvvmLight.Threading;
using PRIRORIO.Plugins.Truck.Core.Config;
using System.Threading;
using System.Windows.Controls;
using EmberLib.Glow;

using Newtonsoft.Json;
using TruckManagerPlugin.Common.Model;
using TruckManagerPlugin.Common.ResourceLoader;
using System.IO;
using System.Windows.Input;
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using PRIRORIO.Plugins.Truck.Core.Helper;
using System.Linq;
using System.Resources;
using System.Reflection;

namespace PRIRORIO.Plugins.Truck
{
    /// <summary>
    /// XT Plugin class.
    /// </summary>
    public class Plugin : PluginBase
    {   
        /// <summary>
        /// Gets the name of the plugin product.
        /// </summary>
        private string PluginProductName { get; set; }
        /// <summary>
        /// The product view
        /// </summary>
        public MainView _productView;
        /// <summary>
        /// The view's DataContext, so view and plugin share one view model instance.
        /// </summary>
        private MainViewModel _viewModel;
        /// <summary>
        /// Clipboard format name; CopyConfig and PasteConfig must use the same one.
        /// </summary>
        private const string key = "MRPluginTemplate";

        /// <summary>
        /// Returned by IsConfigurationModified; set from TruckChanged and cleared after a
        /// successful apply.
        /// </summary>
        private bool isModify;
        public Plugin()
        {
            // Runs outside the try so the catch below can log.
            LogWritter.Init(LogFileType.Common);
            try
            {
                // Must come before MainView is built, because the view's constructor reads
                // DispatcherHelper.UIDispatcher, which Initialize takes from the current thread.
                InitDispatcher();
                NativeMethods.FixPopup();

                _productView = new MainView { ApplaySetting = () => ApplyConfiguration(false) };
                _viewModel = _productView.DataViewModel;
                PluginProductName = RegistorHelper.ProductType;
                // The event argument is a bool modified flag; it is also passed to the host as its
                // string form.
                _viewModel.TruckChanged += (sender, e) =>
                {
                    try
                    {
                        isModify = e;
                        if (ConfigurationChanged != null)
                        {
                            ConfigurationChanged(isModify.ToString());
                        }
                    }
                    catch (Exception ex)
                    {
                        // Failures in the host's handler are logged here and do not reach the view
                        // model.
                        LogWritter.Error("Plugin TruckChanged:{0}", ex);
                    }
                };

                LogWritter.Info("PRIRORIO.Plugins.Truck.Plugin Start.");
            }
            catch (Exception e)
            {
                LogWritter.Error("Plugin Start Exception:{0}", e.ToString());
            }
        }

        [STAThread]
        private void InitDispatcher()
        {
            DispatcherHelper.Initialize();
        }
        public override void Dispose()
        {
            LogWritter.Info("Plugin Dispose.");
        }

        public override string GetUserFriendlyParameterName(string parmeterID)
        {
            return parmeterID;
        }

        public override void SwitchToOnlineMode(IPAddress ipAddress, IPAddress subnetMask)
        {
            try
            {
                // resetData ends up true only when Model or its ModifyData is null; otherwise it
                // is false.
                _viewModel.resetData = false;
                if ((_viewModel.Model == null) || (_viewModel.Model.ModifyData == null))
                {
                    _viewModel.resetData = true;
                }
                _viewModel.TargetIP = ipAddress;
                LogWritter.Info("PlugIn SwitchToOnlineMode TargetIP {0}, resetData={1}", ipAddress, _viewModel.resetData);
                // The adapter starts on a pool thread, so this returns before any connection
                // exists, and exceptions thrown there are not caught by this try.
                ThreadPool.QueueUserWorkItem(_viewModel.InitEmberPlusAdapter);

            }
            catch (Exception ex)
            {
                LogWritter.Error("PlugIn SwitchToOnlineMode Exception:{0}", ex.ToString());
            }
        }
        public override void SwitchToOfflineMode()
        {
        }
        #region PluginBase Override
        public override event ConfigurationChangedEventHandler ConfigurationChanged;
        public override event PluginIsBusyEventHandler PluginIsBusy;
        public override event PluginIsReadyEventHandler PluginIsReady;

        public override void ApplyConfiguration(bool rebootIfNeeded)
        {
            // The Progress here has no handler, so its reports go nowhere.
            ApplyConfiguration(rebootIfNeeded, new Progress<ConfigurationApplyProgressState>());
        }

        public override void ApplyConfiguration(bool rebootIfNeeded, IProgress<ConfigurationApplyProgressState> progress)
        {
            // With no pending edit there is nothing to send, and the method returns without any
            // progress report.
            if ( _viewModel.Model.ModifyData == null)
            {
                return;
            }
            var newSetting = _viewModel.Model.ModifyData;
            var resultStr = JsonConvert.SerializeObject(newSetting);
            LogWritter.Info("PlugIn ApplyConfiguration,send data to service:{0}", resultStr);

            // Localized text placed in ApplayError on the failure paths below.
            string strError = LanguageResourceManager.Instance.LocalizationResource(
                    "ApplayFailed_Exception",
                    "Configuration apply failed!");
            try
            {

                // When disconnected, the view is cleared and the host receives -1 with the product
                // type and IP.
                if (!_viewModel.EmberAdapter.Isconnected)
                {
                    _viewModel.ClearPluginView();
                    _viewModel.ApplayError = strError;
                    string info = string.Format("Can't connect to the Product:{0} IP:{1}", GetProductType(), _viewModel.TargetIP);
                    LogWritter.Error(info);
                    progress.Report(new ConfigurationApplyProgressState(-1, info));
                    LogWritter.Info("progress.Report:{0}", -1);
                    return;
                }


                // If the view model rejects the data, the method stops with no report, and
                // isModify stays as it was.
                if (!_viewModel.ApplyData())
                {
                    return;
                }
                // When the conversion gives null, nothing is sent and no 100 is reported, yet the
                // steps after this block still run.
                var newSettingGlowData = MainModel.ConvertToEmberData(newSetting);
                if (newSettingGlowData != null)
                {
                    _viewModel.EmberAdapter.SendData(newSettingGlowData);
                    progress.Report(new ConfigurationApplyProgressState(100, PluginProductName + " Send Data"));
                    LogWritter.Info("progress.Report:{0}", 100);
                }


                // After sending, the edit becomes the current Model and the UI is refilled from
                // it.
                isModify = false;
                LogWritter.Error(string.Format("Configuration has been applied successfully. IP:{0}", _viewModel.TargetIP));
                _viewModel.ApplayError = "";
                _viewModel.Model = _viewModel.Model.ModifyData;
                _viewModel.SetUiData(_viewModel.Model);
            }
            catch (Exception ex)
            {
                // Any exception reports -1 together with the exception message.
                progress.Report(new ConfigurationApplyProgressState(-1, PluginProductName + " Failed." + ex.Message));
                LogWritter.Info("progress.Report:{0}", -1);
                LogWritter.WriteLog(ex, string.Format("Plugin ApplyConfiguration Exception.IP:{0}", _viewModel.TargetIP),
                     System.Diagnostics.TraceEventType.Error);
                _viewModel.ApplayError = strError;
            }


        }

        public override bool CheckConfiguration(out string errorMessage)
        {
            // The view model supplies the message; null or empty means the configuration is valid.
            errorMessage = _viewModel.PlugInCheckConfigurationError;
            return string.IsNullOrEmpty(errorMessage);
        }

        public override bool CanCopyPaste()
        {
            return false;
        }

        public override void CopyConfig()
        {
            // Serialized on the calling thread; only the clipboard call moves to the STA thread.
            var strCopy = JsonConvert.SerializeObject(_viewModel.Model);
            ClipboardHelper.instance.ThreadHelper(delegate()
            {
                // Clipboard access needs an STA thread, which ThreadHelper provides and waits on.
                Clipboard.SetData(key, strCopy);
                LogWritter.Info("CopyConfig:{0}", strCopy);
            });
        }

        public override void PasteConfig(Collection<string> pasteOptions)
        {
            ClipboardHelper.instance.ThreadHelper(delegate()
            {
                var data = Clipboard.GetData(key);

                LogWritter.Info("PasteConfig:{0}", data);
                // With nothing stored under key, the paste ends quietly.
                if (data == null)
                {
                    return;
                }
                var setting = JsonConvert.DeserializeObject<MainModel>(data.ToString());
                if (setting == null) return;
            });
        }

        public override Collection<string> GetPasteOptions()
        {
            // The only paste option offered.
            return new Collection<string>() { "All" };
        }

        public override ReadOnlyCollection<CustomCommand> GetPluginCustomCommands()
        {
            // No custom commands; an empty read-only list is returned.
            var commands = new List<CustomCommand>();
            return new ReadOnlyCollection<CustomCommand>(commands);
        }

        public override ReadOnlyCollection<CustomCommand> GetSetupCustomCommands()
        {
            var commands = new List<CustomCommand>();
            return new ReadOnlyCollection<CustomCommand>(commands);
        }

        public override void ExecuteCustomCommand(CustomCommand customCommand)
        {
        }

        public override void ImportConfigFile(string filePath, bool importInfrastructureParameters)
        {
            try
            {
                // Read or parse errors are logged and swallowed; a null result leaves the view
                // unchanged.
                var content = File.ReadAllText(filePath);
                var data = JsonConvert.DeserializeObject<MainModelForUi>(content);
                if (data != null)
                {
                    _viewModel.SetUiData(data);
                }
            }
            catch (Exception e)
            {
                LogWritter.Error("Plugin ImportConfigFile Exception:", e.Message);
            }
        }

        public override void ExportConfigFile(string filePath)
        {
            try
            {
                // A bare file name such as "config.json" has an empty directory part, so the
                // method returns below without writing.
                if (String.IsNullOrEmpty(filePath))
                {
                    return;
                }
                var directory = Path.GetDirectoryName(filePath);
                if (String.IsNullOrEmpty(directory))
                {
                    return;
                }

                // Missing folders on the path are created before writing.
                if (!Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }
                File.WriteAllText(filePath, JsonConvert.SerializeObject(_viewModel.Model));
            }
            catch (Exception e)
            {
                LogWritter.Error("Plugin ExportConfigFile Exception:", e.Message);
            }
        }

        public override FrameworkElement GetConfigurationPanel()
        {
            return _productView;
        }

        public override byte[] GetProductIcon()
        {
            return GetResource("Resource/images/multireview_in_64.png");

        }

        public override byte[] GetFileIcon()
        {
            return GetResource("Resource/images/MultiReview.ico");
        }

        private Byte[] GetResource(string fileName)
        {

            // Every manifest resource is read as a .resources file, looking for an entry whose key
            // equals fileName, ignoring case.
            var executingAssembly = typeof(Plugin).Assembly;
            var data = new Byte[] { };
            // Select is lazy, so each stream opens only as the loop reaches it.
            IEnumerable<Stream> streams = executingAssembly.GetManifestResourceNames().Select(
                executingAssembly.GetManifestResourceStream).Where(stream => stream != null);
            foreach (var stream in streams)
            {
                using (var resourceReader = new ResourceReader(stream))
                {
                    foreach (var resourceStream in (from resourceEntry in resourceReader.Cast<DictionaryEntry>()
                                                    where resourceEntry.Key.ToString().ToLower().Equals(fileName.ToLower())
                                                    select resourceEntry.Value as Stream))
                    {
                        if (resourceStream != null)
                        {
                            // The first matching entry wins; the buffer is sized to its stream
                            // length.
                            data = new Byte[resourceStream.Length];
                            resourceStream.Read(data, 0, data.Length);
                            resourceStream.Seek(0, SeekOrigin.Begin);
                            resourceStream.Close();
                            LogWritter.Info(string.Format("GetProductIcon data Length:{0}", data.Length));
                            break;
                        }
                    }
                }
                stream.Close();
                // Scanning stops at the first resource stream that held a match.
                if (data.Length != 0)
                    break;
            }
            // Not found gives null rather than an empty array.
            if (data.Length == 0)
            {
                return null;
            }
            return data;
        }
        public override void OnConfigurationPanelVisible()
        {
            // The server list is refreshed each time the panel is shown.
            DispatcherHelper.RunAsync(_viewModel.GetXTServerList);
        }

        public override void OnConfigurationPanelHidden()
        {
        }

        public override ReadOnlyCollection<string> GetUniqueValues()
        {
            return null;
        }

        public override ReadOnlyDictionary<string, string> GetUniqueValuePairs()
        {
            return null;
        }

        public override ReadOnlyCollection<InterProductRules.RequiredValue> GetRequiredValues()
        {
            // Inter-product rule: product "multicam" must have the value "true" at the given path.
            var listRequiredValue = new List<InterProductRules.RequiredValue> { 
                new InterProductRules.RequiredValue("multicam", @"/video/codecs/proxy/enabled", "true")
            };

            return new ReadOnlyCollection<InterProductRules.RequiredValue>(listRequiredValue);
        }



        public override bool IsBusy
        {
            get { return false; }
        }

        public override ITruckSetupGateway TruckSetupGateway
        {
            get
            {
                
                // The gateway is kept in the view model, which both get and set use.
                return _viewModel.TruckSetupGateway;
            }
            set { _viewModel.TruckSetupGateway = value; }
        }

        public override event SwitchedToAdvancedViewEventHandler SwitchedToAdvancedView;
        public override event SwitchedToBasicEventHandler SwitchedToBasicView;

        public override string GetProductType()
        {
            return RegistorHelper.ProductType.Trim();
        }

        public override Version GetProductVersion()
        {
            LogWritter.Info("Call GetProductVersion.");
            try
            {
                // The version is taken from a file name in the application base directory: for
                // example, a name ending in "_1.2.3.xml" yields Version 1.2.3.
                var files = Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "MultiReview_*.xml");
                string findStr = "MultiReview_";
                foreach (var path in files)
                {
                    // Everything after the last case-insensitive match of findStr is kept, then
                    // ".xml" is removed.
                    var versionStr = path.Substring(path.LastIndexOf(findStr, StringComparison.CurrentCultureIgnoreCase) + findStr.Length);
                    versionStr = versionStr.ToLower().Replace(".xml", "");
                    Version getVersion;
                    // Names that don't parse are skipped; the first one that does is returned, and
                    // null is returned when none does.
                    if (Version.TryParse(versionStr, out getVersion))
                    {
                        LogWritter.Info("GetProductVersion:Find the file: {0},Return {1}", path, getVersion);
                        return getVersion;
                    }
                }
            }
            catch (Exception e)
            {
                LogWritter.Error("GetProductVersion:Can not find the file MultiReview_*.xml,{0}", e);
            }
            LogWritter.Info("GetProductVersion:Return null.");
            return null;
        }

        public override bool HasAdvancedView()
        {
            return false;
        }

        public override bool IsConfigurationModified()
        {
            return isModify;
        }

        public override string GetParameterValue(string parameterID)
        {
            return String.Empty;
        }

        public override void SetParameterValue(string parameterID, string parameterValue)
        {
        }

        public override void SetConfiguration(FirstLevelConfiguration firstLevelConfiguration)
        {
        }

        public override void RefreshConfiguration()
        {
            
            try
            {
                // A refresh throws away the pending edit and asks the view model to reset.
                _viewModel.resetData = true;
                LogWritter.Info("PlugIn SwitchToOnlineMode resetData={0}", _viewModel.resetData);
                _viewModel.Model.ModifyData = null;

                // When connected, the data is re-read from the device; otherwise the view is
                // cleared.
                if (_viewModel.EmberAdapter.Isconnected)
                {
                    _viewModel.EmberAdapter.GetData();
                }else
                    _viewModel.ClearPluginView();
            }
            catch (System.Exception e)
            {
                LogWritter.WriteLog(e, "PlugIn RefreshConfiguration Exception:", System.Diagnostics.TraceEventType.Error);
            }
        }

        public override int GetHeartBeatCount()
        {
            // Reports the view's one-second UI timer count.
            return _productView.GetHeartBeatCount();
        }

        public override string GetFirstLevelParameterValuesFile()
        {
            try
            {
                // The file sits beside the plugin assembly; if it is missing or unreadable, the
                // error is logged and null is returned.
                return File.ReadAllText(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "FirstLevelConfigurationValues.xml")); 
            } catch(Exception e) {
                LogWritter.Error("Plugin GetFirstLevelParameterValuesFile Exception:", e);
                return null;
            }
        }

        public override bool MustAccessAllNetworks()
        {
            return true;
        }

        public override int GetRequiredGbeConnectionsPerXTServer(string connectionType)
        {
            if (String.IsNullOrEmpty(connectionType))
            {
                return 0;
            }

            // "Unreserved", in any letter case, needs 1 connection; null, empty or any other type
            // gives 0.
            if (connectionType.Equals("Unreserved", StringComparison.CurrentCultureIgnoreCase))
            {
                return 1;//Encode\StreamingStereo
            }
            return 0;
        }

        public override int GetRequiredGbeConnectionsPerXTServerRecorder(string connectionType)
        {
            return 0;
        }

        #endregion
    }


    public class ClipboardHelper
    {
        /// <summary>
        /// One shared instance that holds no state.
        /// </summary>
        public static ClipboardHelper instance = new ClipboardHelper();
        public void ThreadHelper(Action action)
        {
            if (action != null)
            {
                // A new thread is used so its apartment can be set to STA before it starts; Join
                // makes the caller wait until the action finishes.
                var staThread = new Thread(() =>
                {
                    action();
                });
                staThread.SetApartmentState(ApartmentState.STA);
                staThread.Start();
                staThread.Join();
            }
        }
    }
}
