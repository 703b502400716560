/*
 * Base view model for one product's panel, wrapping a remote plugin reached through
 * Plugin.RemotePlugin and exposing bindable state plus commands for apply, reset, reload, export,
 * import, copy, paste and plugin-defined menu commands. Init builds the commands, reads the icon
 * and copy/paste support from the plugin, subscribes to the plugin's crash notification and
 * reports a missing plugin through Message. Remote callbacks push busy state and the
 * "configuration modified" flag to the owner through the BusyAndReadyAction and UpdateIcon
 * delegates. The command actions stop the global MouseHook around their work and queue its restart
 * on the dispatcher, and they pass failures to the logger and to ExceptionMessageUnity. After a
 * plugin crash the panel shows an error text and a reload button, and ReloadCommand rebuilds the
 * plugin and runs Init again.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using Lib.Base;
using Microsoft.Win32;
using Truck.Configuration.IPlugin;
using Truck.Configuration.Plugin.Events;
using Truck.Controls.Common;
using Truck.Controls.Configuration.PopWindow;
using Truck.Host;
using Truck.Model.Configuration;
using Truck.Themes;
using Truck.Unity;
using Truck.Unity.Configuration.Data;
using Truck.Unity.Configuration.Lib;

namespace Truck.Controls.Configuration.RightPanel
{
    /// <summary>
    /// Subclasses supply the concrete product view; the owner must set Dispatcher, Parent, Plugin
    /// and the action delegates before the commands or remote callbacks run, because several paths
    /// use them without a null check.
    /// </summary>
    public abstract class ProductModelBase : ViewModelBase, IDisposable
    {
        #region Fields

        /// <summary>
        /// Extension given to the plugin's own config file inside the temporary folder; export
        /// writes it and import looks for it inside the unpacked archive.
        /// </summary>
        private const string ProductConfigFileSuffix = ".dat";
        /// <summary>
        /// Used only when the plugin switches to its advanced view, to resize the hosting window to
        /// the size the plugin asks for.
        /// </summary>
        protected ResizeWindowUnity ResizeWindowUnity;
        private ImageSource _con;
        private string _productName;
        private bool _isExpanded;
        private bool _canCopyPaste;
        private bool _enableMenu;
        private bool _resetenable;
        private bool _enableApply;
        private FrameworkElement _pluginPanel;
        /// <summary>
        /// Menu entries built from the plugin's custom commands; entries are told apart by their
        /// Command value, so repeated menu openings add nothing twice.
        /// </summary>
        private SyncListTruck<MenuCommand> _customCommands = new SyncListTruck<MenuCommand>();
        /// <summary>
        /// Starts collapsed, so no icon shows until something replaces or reveals it.
        /// </summary>
        private Image _pluginPanelIcon = new Image { Visibility = Visibility.Collapsed };
        /// <summary>
        /// Raised by Init when the plugin or its panel is missing, carrying the product name and a
        /// plugin-error type.
        /// </summary>
        internal EventHandler<MessageArgs> Message;
        /// <summary>
        /// Raised by Init when plugin and panel are both present, so earlier plugin-error messages
        /// for this product can be removed.
        /// </summary>
        internal EventHandler<MessageType> ClearMessages;
        /// <summary>
        /// Records whether a submenu has been opened at least once; it is set once and never reset.
        /// </summary>
        private bool _submenuOpenedBefore;
        /// <summary>
        /// Backs the reload button's visibility; it becomes Visible after a plugin crash or a
        /// failed reload.
        /// </summary>
        private Visibility _reloadVisibility;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Reset starts enabled and the reload button starts hidden; the other flags keep their
        /// default of false.
        /// </summary>
        protected ProductModelBase(CommonData data, ResizeWindowUnity resizeWindowUnity)
        {
            // The window helper and the shared device data are kept for the lifetime of the model
            // and used by the commands built later in Init.
            ResizeWindowUnity = resizeWindowUnity;
            CommonData = data;
            ResetEnable = true;
            ReloadVisibility = Visibility.Collapsed;
        }

        #endregion Constructors

        #region Methods
        /// <summary>
        /// Plain property with no change notification, so the view does not update when it is
        /// reassigned.
        /// </summary>
        public GridLength TempBasicGridLength { get; set; }

        public int PluginPercentage { get; set; }
        #endregion Methods

        #region Props

        /// <summary>
        /// The stored value is forced to false whenever there is no plugin or the device is
        /// offline, so the menu can only be enabled for a loaded plugin on an online device. For
        /// example, setting true while CommonData.IsOnline is false stores and reports false.
        /// </summary>
        public bool EnableMenu
        {
            get { return _enableMenu; }
            set
            {
                _enableMenu = value;
                // CommonData is read here, so this setter must not run after Dispose has cleared
                // it.
                if (Plugin == null || !CommonData.IsOnline)
                {
                    _enableMenu = false;
                }
                // Change notification is raised even when the forced value equals the old one,
                // which also refreshes the menu items bound to this property.
                RaisePropertyChanged("EnableMenu");
            }
        }

        public bool EnableApply
        {
            get { return _enableApply; }
            set
            {
                _enableApply = value;
                RaisePropertyChanged("EnableApply");
            }
        }

        public bool ResetEnable
        {
            get { return _resetenable; }
            set
            {
                _resetenable = value;
                RaisePropertyChanged("ResetEnable");
            }
        }

        public CommonData CommonData { get; set; }
        public RightPanelViewModelBase Parent { get; set; }
        public Dispatcher Dispatcher { get; set; }
        /// <summary>
        /// Replacing the list raises a change notification, but the menu items already built keep
        /// pointing at their own MenuCommand objects.
        /// </summary>
        public SyncListTruck<MenuCommand> CustomCommands
        {
            get { return _customCommands; }
            set
            {
                _customCommands = value;
                RaisePropertyChanged("CustomCommands");
            }
        }

        public bool CanCopyPaste
        {
            get { return _canCopyPaste; }
            set
            {
                _canCopyPaste = value;
                RaisePropertyChanged("CanCopyPaste");
            }
        }

        public string ProductType { get; set; }

        public string ProductName
        {
            get { return _productName; }
            set
            {
                _productName = value;
                RaisePropertyChanged("ProductName");
            }
        }

        public string ProductVersion { get; set; }

        public Visibility ReloadVisibility
        {
            get { return _reloadVisibility; }
            set
            {
                _reloadVisibility = value;
                RaisePropertyChanged("ReloadVisibility");
            }
        }

        public ImageSource Icon
        {
            get { return _con; }
            set
            {
                _con = value;
                RaisePropertyChanged("Icon");
            }
        }

        public Plugin Plugin { get; set; }

        public Image PluginPanelIcon
        {
            get { return _pluginPanelIcon; }
            set
            {
                _pluginPanelIcon = value;
                RaisePropertyChanged("PluginPanelIcon");
            }
        }

        public FrameworkElement PluginPanel
        {
            get { return _pluginPanel; }
            set
            {
                _pluginPanel = value;
                RaisePropertyChanged("PluginPanel");
            }
        }

        /// <summary>
        /// Expanding or collapsing also drives EnableMenu, so the menu follows the expander state
        /// but still obeys the plugin and online checks in the EnableMenu setter.
        /// </summary>
        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                _isExpanded = value;
                EnableMenu = _isExpanded;
                RaisePropertyChanged("IsExpanded");
            }
        }

        public string ProductGUID { get; set; }

        /// <summary>
        /// Set from the plugin's busy state in the remote callbacks and by the restart-required
        /// apply path; it is private and not bound.
        /// </summary>
        private bool IsBusy { get; set; }

        public ICommand ApplyCommand { get; set; }

        public ICommand ReloadCommand { get; set; }

        public ICommand ResetCommand { get; set; }

        public ICommand ExportCommand { get; set; }

        public ICommand ImportCommand { get; set; }

        public ICommand CopyCommand { get; set; }

        public ICommand PasteCommand { get; set; }

        public ICommand ExecuteCustomCommand { get; set; }

        public ICommand MenuLoadedCommand { get; set; }

        public ICommand SubmenuOpenedCommand { get; set; }

        public ICommand SubmenuClosedCommand { get; set; }

        /// <summary>
        /// Called with the product GUID and a busy flag; the remote busy and ready callbacks and
        /// the reload path call it without a null check.
        /// </summary>
        public Action<string, bool> BusyAndReadyAction { get; set; }

        /// <summary>
        /// Called with true after a successful copy, so the owner can enable paste on other panels.
        /// </summary>
        public Action<bool> NodifyCanPastAction { get; set; }

        /// <summary>
        /// Invoked with a null sender and the plugin's "configuration modified" result.
        /// </summary>
        public EventHandler<bool> UpdateIcon { get; set; }

        #endregion Props

        /// <summary>
        ///     Init Product Data
        /// </summary>
        /// <param name="product"></param>
        public virtual void Init(Product product)
        {
            // Commands are rebuilt before the data is read, so a second Init after a reload
            // replaces every command object.
            InitProductCommand();
            InitProductData();
            if (Plugin != null)
            {
                // The reload callback is set only when the plugin has none, so the first model
                // initialised with a plugin keeps that callback.
                if (Plugin.ReloadPluginAction == null)
                {
                    Plugin.ReloadPluginAction = ReloadPluginAction;
                }
                // Removing before adding keeps one subscription even when Init runs again for the
                // same plugin on reload.
                Plugin.PluginDisposeHandler -= ProPlugin_PluginDisposeHandler;
                Plugin.PluginDisposeHandler += ProPlugin_PluginDisposeHandler;
            }

            // Either part missing counts as a load failure; the local file check picks the
            // message, blaming the download when the plugin file is absent and the loading step
            // otherwise.
            if (PluginPanel == null || Plugin == null)
            {
                Logger.Info("TruckManager.log",
                    string.Format("Check existence of local file. ProductType: {0}, ProductVersion: {1}", ProductType, ProductVersion));
                var message = !FileUnity.ExistFile(ProductType, ProductVersion).Item1
                    ? "Plugin download failed. Please check the device’s network card configuration."
                    : "The loading of the plugin failed";
                if (Message != null)
                {
                    Message(this, new MessageArgs
                    {
                        Message = message,
                        MessageType = MessageType.PluginError,
                        ProductName = ProductName
                    });
                }
                // These two assignments only raise notifications; the assignment after the branch
                // decides the final EnableMenu value, which the setter still forces to false
                // without a plugin or when offline.
                EnableMenu = false;
            }
            else
            {
                EnableMenu = true;
                if (ClearMessages != null)
                {
                    ClearMessages(this, MessageType.PluginError);
                }
            }
            EnableMenu = CommonData.IsOnline;
            // Apply's enabled state is copied from the shared configuration cache, not from this
            // plugin's state.
            EnableApply = ConfigDataCache.EnableApplyButton;
        }

        /// <summary>
        ///     Remote Plugin ConfigurationChanged Event
        /// </summary>
        /// <param name="sender"></param>
        public virtual void RemotePlugin_ConfigurationChanged(string sender)
        {
            // All remote callbacks return early when no plugin is attached, for example after a
            // crash has cleared it.
            if (Plugin == null)
            {
                return;
            }
            try
            {
                Logger.Info("TruckManager.log", string.Format("Notify t.m plugin configuration is change. {0}, {1}", ProductType, ProductVersion));
                // The remote call may throw when the plugin process fails; the catch below only
                // logs, so the icon simply keeps its previous state.
                var pluginIsChanged = Plugin.RemotePlugin.IsConfigurationModified();
                Logger.Info("TruckManager.log", string.Format("RemotePlugin.IsConfigurationModified() => pluginIsChanged: {0}, HostName: {1}", pluginIsChanged, CommonData.HostName));
                // The sender argument is only a label for callers and is not read here.
                if (UpdateIcon != null) UpdateIcon(null, pluginIsChanged);
            }
            catch (Exception ex)
            {
                Logger.Error("TruckManager.log", string.Format("RemotePlugin_ConfigurationChanged error. {0}, {1}", ProductType, ProductVersion), ex);
            }
        }

        /// <summary>
        ///     Remote Plugin PluginIsBusy Event
        /// </summary>
        /// <param name="sender"></param>
        public virtual void RemotePlugin_PluginIsBusy(string sender)
        {
            if (Plugin == null)
            {
                return;
            }
            try
            {                
                Logger.Info("Refreshlib.log", string.Format("PluginIsBusy !!!! sender:{0},HostName:{1} ProductID:{2},busy {3}",
                    sender, CommonData.HostName, ProductGUID, Plugin.RemotePlugin.IsBusy));
                // The busy flag is read back from the plugin rather than taken from the callback,
                // so busy and ready notifications both report the plugin's current state.
                IsBusy = Plugin.RemotePlugin.IsBusy;
                BusyAndReadyAction(ProductGUID, IsBusy);
                // After a busy change the modified state is queried again, so the icon reflects
                // any change the plugin made while busy.
                RemotePlugin_ConfigurationChanged("RemotePlugin_PluginIsReady");
            }
            catch (Exception ex)
            {
                Logger.Error("TruckManager.log", string.Format("RemotePlugin_PluginIsBusy error. {0}, {1}", ProductType, ProductVersion), ex);
            }
        }

        /// <summary>
        ///     Remote Plugin PluginIsReady Event
        /// </summary>
        /// <param name="sender"></param>
        public virtual void RemotePlugin_PluginIsReady(string sender)
        {
            if (Plugin == null)
            {
                return;
            }
            try
            {
                Logger.Info("Refreshlib.log", string.Format("PluginIsReady !!!! sender:{0},HostName:{1} ProductID:{2},busy {3}",
                    sender, CommonData.HostName, ProductGUID, Plugin.RemotePlugin.IsBusy));
                // Same sequence as the busy callback: store the plugin's current busy flag, tell
                // the owner, then refresh the modified-state icon.
                IsBusy = Plugin.RemotePlugin.IsBusy;
                BusyAndReadyAction(ProductGUID, IsBusy);
                RemotePlugin_ConfigurationChanged("RemotePlugin_PluginIsReady");
            }
            catch (Exception ex)
            {
                Logger.Error("TruckManager.log", string.Format("RemotePlugin_PluginIsReady error. {0}, {1}", ProductType, ProductVersion), ex);
            }
        }

        /// <summary>
        ///     Remote Plugin SwitchedToAdvancedView Event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public virtual void RemotePlugin_SwitchedToAdvancedView(string sender, SwitchedToAdvancedViewEventArgs e)
        {
            // Remote callbacks may arrive on a non-UI thread, so the resize is marshalled to the
            // dispatcher before any window size is touched.
            Extension.CheckBeginInvokeOnUI(Dispatcher, () =>
            {
                try
                {
                    ResizeWindowUnity.UpdateWindowSize(e.DesiredWidth, e.DesiredHeight);
                }
                catch (Exception ex)
                {
                    Logger.Error("TruckManager.log", string.Format("SwitchedToAdvancedView error. {0}, {1}", ProductType, ProductVersion), ex);
                }
            });
        }

        /// <summary>
        ///     Remote Plugin SwitchedToBasicView Event
        /// </summary>
        /// <param name="sender"></param>
        public virtual void RemotePlugin_SwitchedToBasicView(string sender)
        {
            Extension.CheckBeginInvokeOnUI(Dispatcher, () =>
            {

            });
        }

        public virtual void UpdatePluginSize()
        {
        }

        #region Private

        /// <summary>
        /// Runs for every plugin dispose notification; the GUID comparison makes sure only the
        /// panel that owns the crashed plugin is replaced with an error message.
        /// </summary>
        private void ProPlugin_PluginDisposeHandler(object sender, Plugin e)
        {
            // The UI part is queued, while the product list loop after it runs at once on the
            // calling thread, so the shared list can be cleared before the panel changes.
            Extension.CheckBeginInvokeOnUI(Dispatcher, () =>
            {
                try
                {
                    Logger.Error("TruckManager.log", "Device Name{" + CommonData.HostName + "} plugin crashed." + ProductType);
                    if (Plugin.ObjGuid.Equals(e.ObjGuid))
                    {
                        // The handler is detached before Plugin is cleared, because after this
                        // line the plugin reference is no longer available to unsubscribe from.
                        Plugin.PluginDisposeHandler -= ProPlugin_PluginDisposeHandler;
                        // Clearing the panel first and assigning the error text afterwards raises
                        // two notifications, so the view drops the crashed plugin's control before
                        // showing the message.
                        PluginPanel = null;
                        ReloadVisibility = Visibility.Visible;
                        Plugin = null;
                        var textBlock = new TextBlock
                        {
                            Text = "An error occured with this plugin. Please reload it",
                            Margin = new Thickness(0, 20, 0, 300),
                            FontSize = 13,
                            FontFamily = new FontFamily("./Fonts/#Segoe UI")
                        };
                        // The foreground comes from the "ErrorColor" resource by reference, so a
                        // theme change also updates the message.
                        textBlock.SetResourceReference(TextBlock.ForegroundProperty, "ErrorColor");
                        PluginPanel = textBlock;
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error("TruckManager.log", "Device Name{" + CommonData.HostName + "} Remove plugin error", ex);
                }
            });
            // Every product that shares the crashed plugin's GUID loses its plugin and remote
            // event reference, so later lookups treat it as unloaded.
            CommonData.Products.ForEach(item =>
            {
                if (item.Plugin != null && item.Plugin.ObjGuid.Equals(e.ObjGuid))
                {
                    item.RemoteEvent = null;
                    item.Plugin = null;
                }
            });
        }

        /// <summary>
        /// Installed as the plugin's reload callback by Init; when asked to reload it reports a
        /// plugin error through the shared exception handler on the UI thread and does nothing else
        /// here.
        /// </summary>
        private void ReloadPluginAction(Plugin plugin, bool isReloadPlugin)
        {
            if (isReloadPlugin)
            {
                Extension.CheckBeginInvokeOnUI(Dispatcher, () =>
                ExceptionMessageUnity.DealWithPluginExceptionAction(Dispatcher, CommonData, new Exception("An error occured with this plugin. Please reload it."), ProductType));
            }
        }
        /// <summary>
        ///     Reload Single Plugin
        /// </summary>
        private void ReloadPlugin()
        {
            try
            {
                // The product is looked up by type, so the first product with a matching
                // ProductType is the one rebuilt.
                var product = CommonData.Products.FirstOrDefault(item => item.ProductType.Equals(ProductType));
                if (product == null)
                {
                    return;
                }
                // The owner is told the product is busy before the potentially slow import or
                // load.
                BusyAndReadyAction(ProductGUID, true);
                // When configuration data is being loaded, the product is rebuilt by importing its
                // saved data; otherwise the plugin is loaded again directly.
                if (CommonData.IsLoadConfigData)
                {
                    SaveConfigUnity.Instance.ImportSingle(CommonData, product);
                }
                else
                {
                    LoadPluginUnity.LoadPluginSigle(CommonData, product, null);
                }

                // Init and the property changes must run on the UI thread; Invoke waits, so this
                // worker only finishes after the view has been rebuilt.
                Dispatcher.Invoke(new Action(() =>
                {
                    try
                    {
                        ReloadVisibility = Visibility.Collapsed;
                        // Init is virtual and receives the product; the plugin check after it
                        // decides whether the reload worked.
                        Init(product);
                        if (Plugin == null)
                        {
                            // With no plugin after Init, the reload button returns and the busy
                            // notification sent earlier is not followed by a ready notification.
                            ReloadVisibility = Visibility.Visible;
                        }
                        else
                        {
                            BusyAndReadyAction(ProductGUID, false);
                            if (CommonData.IsOnline)
                            {
                                // Plugin initialisation through the parent runs on another task
                                // and only when the device is online.
                                Task.Factory.StartNew(new Action(() => Parent.InitPlugin(product)));
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        ReloadVisibility = Visibility.Visible;
                        Logger.Error("TruckManager.log", "Device Name{" + CommonData.HostName + "} CreateView or InitData error", ex);
                    }
                }));
            }
            catch (Exception ex)
            {
                ReloadVisibility = Visibility.Visible;
                Logger.Error("TruckManager.log", "Device Name{" + CommonData.HostName + "} data changed and create control error", ex);
            }
        }        

        /// <summary>
        ///     Init data
        /// </summary>
        private void InitProductData()
        {
            // Without a plugin nothing is read, so Icon and CanCopyPaste keep their previous
            // values.
            if (Plugin == null)
            {
                Logger.Info("TruckManager.log", string.Format("Plugin is null. {0}, {1}", ProductType, ProductVersion));
                return;
            }
            try
            {
                // IconPath\product
                var imgDirPath = Path.Combine(FileUnity.IconPath, "product");
                // The product icon folder under the icon path is created on demand before the icon
                // is saved into it.
                if (!Directory.Exists(imgDirPath))
                {
                    Directory.CreateDirectory(imgDirPath);
                }

                Icon = ImageUnity.GetImage(Plugin.RemotePlugin.GetProductIcon());
                // The cast yields null when the plugin returns another ImageSource type;
                // SaveIconByProduct receives that null as is.
                ImageUnity.SaveIconByProduct(Icon as System.Windows.Media.Imaging.BitmapImage, ProductType, ProductVersion);
            }
            catch (Exception ex)
            {
                Logger.Error("TruckManager.log", string.Format("GetProductIcon error. {0}, {1}", ProductType, ProductVersion), ex);
                ExceptionMessageUnity.DealWithPluginExceptionAction(Dispatcher, CommonData, ex, "GetProductIcon");
            }
            // A separate try block means a failure while fetching the icon does not stop the
            // copy/paste check.
            try
            {
                CanCopyPaste = Plugin.RemotePlugin.CanCopyPaste();
            }
            catch (Exception ex)
            {
                Logger.Error("TruckManager.log", string.Format("CanCopyPaste error. {0}, {1}", ProductType, ProductVersion), ex);
                ExceptionMessageUnity.DealWithPluginExceptionAction(Dispatcher, CommonData, ex, "CanCopyPaste");
            }
        }

        /// <summary>
        ///     Update Custom Commands
        /// </summary>
        private void UpdataPluginCustomCommands(MenuItem menuItem)
        {
            // Called when the menu loads and whenever the submenu opens, so new plugin commands
            // show up without a restart.
            try
            {
                if (Plugin == null || menuItem == null) return;
                foreach (var customCommand in Plugin.RemotePlugin.GetPluginCustomCommands())
                {
                    // All returns true on an empty list, so the first command is always taken;
                    // later ones are added only when no stored entry has the same Command value.
                    if (CustomCommands.All(x => customCommand != null && x.Command != customCommand.Command))
                    {
                        var menuCommand = new MenuCommand { Command = customCommand.Command, Text = customCommand.Text };
                        CustomCommands.Add(menuCommand);

                        // Check for existing menu item
                        if (menuItem.Items.OfType<MenuItem>().Any(z => z.Header.ToString() == customCommand.Text))
                        {
                            // This leaves the method, not just this command, so commands after a
                            // duplicate header are not looked at on this call even though the
                            // current one was already added to CustomCommands.
                            return;
                        }

                        var itemCustomCommands = new MenuItem
                        {
                            Header = menuCommand.Text,
                            Command = ExecuteCustomCommand,
                            CommandParameter = menuCommand
                        };
                        // The item is enabled through a binding to EnableMenu on this model, so it
                        // follows the online and plugin checks like the other menu entries.
                        itemCustomCommands.SetBinding(UIElement.IsEnabledProperty, new Binding("EnableMenu")
                        {
                            Mode = BindingMode.TwoWay,
                            Source = this
                        });
                        menuItem.Items.Add(itemCustomCommands);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("TruckManager.log", string.Format("GetPluginCustomCommands error. {0}, {1}", ProductType, ProductVersion), ex);
                ExceptionMessageUnity.DealWithPluginExceptionAction(Dispatcher, CommonData, ex, "GetPluginCustomCommands");
            }
        }
        #endregion Private

        #region InitProductCommand

        protected void InitProductCommand()
        {
            // Reload runs on a worker task; the button is hidden at once so it cannot be pressed
            // again while the rebuild runs.
            ReloadCommand = new RelayCommand(() =>
            {
                Task.Factory.StartNew(() =>
                {
                    ReloadVisibility = Visibility.Collapsed;
                    MouseHook.Instance.Stop();
                    ReloadPlugin();
                    // The hook is started again on the dispatcher after the reload has finished,
                    // since ReloadPlugin waits for its UI work.
                    Extension.CheckBeginInvokeOnUI(Dispatcher, () => MouseHook.Instance.Start());
                });
            });
            ApplyCommand = new RelayCommand(() =>
            {
                Task.Factory.StartNew(() =>
                {
                    try
                    {
                        // Only custom devices check for a pending disk clear before applying;
                        // other device types go straight to the apply call.
                        if (this.CommonData.CustomDeviceType == DeviceType.XT) //对于自定义设备
                        {
                            // For custom devices, the clear-disk request parameter is read from
                            // the first product that has a plugin.
                            if (this.CommonData.Products.Any(p => p.Plugin != null && p.Plugin.RemotePlugin != null))
                            {
                                // The clear-request parameter is read from the first product that
                                // has a live remote plugin, which may not be this product.
                                var parameterResult = this.CommonData.Products.First(p => p.Plugin != null && p.Plugin.RemotePlugin != null).Plugin.RemotePlugin.GetParameterValue("/status/disks/video/clearrequest");
                                // Defaults to true, so the apply goes ahead when the parameter is
                                // empty, unreadable as true, or when no warning is shown.
                                var clearDisks = true;
                                if (!string.IsNullOrWhiteSpace(parameterResult) && parameterResult.ToBoolean())
                                {
                                    // Invoke blocks the worker until the user answers the warning
                                    // on the UI thread.
                                    this.Dispatcher.Invoke(new Action(() =>
                                    {
                                        clearDisks = MessageBoxManager.ShowWarning("Clear disks will be performed on the device. Are you sure you want to continue?", MessageBoxButton.YesNo);
                                    }));
                                    // Returning here happens before MouseHook is stopped, so
                                    // skipping its restart at the end leaves the hook state
                                    // unchanged.
                                    if (!clearDisks) // 不清空
                                    {
                                        // 退出Apply操作。
                                        return;
                                    }
                                }
                            }
                        }
                        MouseHook.Instance.Stop();
                        Logger.Info("Apply.log", string.Format("Device Name{0} Start Apply Configuration", CommonData.HostName));
                        // The first attempt passes false; a restart-required exception leads to
                        // the second attempt below with true.
                        Plugin.RemotePlugin.ApplyConfiguration(false);
                        Logger.Info("Apply.log", string.Format("Device Name{0} End Apply Configuration", CommonData.HostName));
                    }
                    catch (ApplicationRestartRequiredException ex)
                    {
                        Extension.CheckBeginInvokeOnUI(Dispatcher, () =>
                        {
                            // The generic text is shown when the exception name appears in the
                            // message after its first character; otherwise the message itself is
                            // shown, for example when the name is absent.
                            if (MessageBoxManager.ShowWarning(ex.Message.IndexOf("ApplicationRestartRequiredException", StringComparison.Ordinal) > 0
                                ? "An application restart is required to perform this operation"
                                : ex.Message, MessageBoxButton.YesNo))
                            {
                                // The flag is cleared only when the retried apply throws, so after
                                // a successful retry it stays true until a remote busy or ready
                                // callback reads it again.
                                IsBusy = true;
                                // The retry starts only after the user confirms with Yes, on a new
                                // task so the dispatcher is not blocked during the apply.
                                Task.Factory.StartNew(() =>
                                {
                                    try
                                    {
                                        Logger.Info("Apply.log", string.Format("Device Name{0} Start Apply Configuration", CommonData.HostName));
                                        Plugin.RemotePlugin.ApplyConfiguration(true);
                                        Logger.Info("Apply.log", string.Format("Device Name{0} End Apply Configuration", CommonData.HostName));
                                    }
                                    catch (Exception e)
                                    {
                                        IsBusy = false;
                                        Logger.Error("Apply.log", string.Format("Device Name{0} ApplyConfiguration[product]", CommonData.HostName), e);
                                        ExceptionMessageUnity.DealWithPluginExceptionAction(Dispatcher, CommonData, e, "ApplyConfiguration");
                                    }
                                });
                            }
                        });
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("Apply.log", string.Format("Device Name{0} ApplyConfiguration[product]", CommonData.HostName), ex);
                        ExceptionMessageUnity.DealWithPluginExceptionAction(Dispatcher, CommonData, ex, "ApplyConfiguration");
                    }
                    // Reached after both catch blocks too, so a failed apply still restarts the
                    // mouse hook.
                    Extension.CheckBeginInvokeOnUI(Dispatcher, () => MouseHook.Instance.Start());
                });
            });

            ResetCommand = new RelayCommand(() =>
            {
                Task.Factory.StartNew(() =>
                {
                    try
                    {
                        MouseHook.Instance.Stop();
                        Logger.Info("TruckManager.log", string.Format("Begin Reset command. [{0}, {1}]", ProductType, ProductName));
                        // After the plugin reloads its configuration, the modified-state check
                        // below updates the icon to match.
                        Plugin.RemotePlugin.RefreshConfiguration();
                        Logger.Info("TruckManager.log", string.Format("End Reset command. [{0}, {1}]", ProductType, ProductName));
                        RemotePlugin_ConfigurationChanged("ResetCommand");
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("TruckManager.log", string.Format("Reset command error[product]"), ex);
                        ExceptionMessageUnity.DealWithPluginExceptionAction(Dispatcher, CommonData, ex, "RefreshConfiguration");
                    }
                    Extension.CheckBeginInvokeOnUI(Dispatcher, () => MouseHook.Instance.Start());
                });
            });

            // Export runs its dialog on the calling thread; only the plugin export and the archive
            // step go to a worker task.
            ExportCommand = new RelayCommand(() =>
            {
                MouseHook.Instance.Stop();

                try
                {
                    var productType = ProductType;
                    // With host name "H1" and product type "Video Wall", the suggested name is
                    // "H1-Video_Wall.cnf"; with no host name the product type replaces it.
                    var fileName = "-" + productType.Replace(" ", "_") + ".cnf";
                    if (string.IsNullOrEmpty(ConfigHistoryUnity.ExportDataPath))
                    {
                        // An unset export folder falls back to the root of drive C so the dialog
                        // always has a starting folder.
                        ConfigHistoryUnity.ExportDataPath = "C:\\";
                    }
                    var saveFileSysDialog = new SaveFileDialog
                    {
                        InitialDirectory = ConfigHistoryUnity.ExportDataPath,
                        Filter = string.Format("{0} Config Files|*.cnf", string.IsNullOrEmpty(productType) ? "TM Product" : productType),
                        FileName = (CommonData.HostName.IsNullOrEmpty() ? productType : CommonData.HostName) + fileName
                    };
                    if (saveFileSysDialog.ShowDialog() == true)
                    {
                        if (string.IsNullOrEmpty(saveFileSysDialog.FileName))
                        {
                            return;
                        }

                        // The export runs on a worker thread with its own catch, and the MouseHook
                        // restart below runs before the export is done.
                        Task.Factory.StartNew(() =>
                        {
                            // A fresh, empty folder per plugin GUID, so the archive holds only
                            // what this export writes.
                            var tempPath = GetTempDir();
                            try
                            {
                                // Removing the file name leaves the folder with its trailing
                                // separator, for example "D:\cfg\H1-Video_Wall.cnf" gives
                                // "D:\cfg\", which later exports start from.
                                ConfigHistoryUnity.ExportDataPath = saveFileSysDialog.FileName.Replace(saveFileSysDialog.SafeFileName, "");
                                // The plugin writes its config into the temporary folder under the
                                // chosen name with ".dat" instead of ".cnf", for example
                                // "H1-Video_Wall.dat".
                                Plugin.RemotePlugin.ExportConfigFile(tempPath + saveFileSysDialog.SafeFileName.Replace(".cnf", ProductConfigFileSuffix));
                                // 压缩临时文件夹下文件到选定的路径下
                                if (!new DirectoryInfo(tempPath).GetFiles().Any())
                                {
                                    MessageBoxManager.ShowError("Export failed: the product plugin don't export any config files.", MessageBoxButton.OK);
                                }
                                else
                                {
                                    // The dialog has confirmed overwriting an existing file.
                                    File.Delete(saveFileSysDialog.FileName);
                                    // The whole temporary folder is packed into the chosen .cnf
                                    // path, so the archive can carry several files if the plugin
                                    // writes them.
                                    Extension.ZipFile(tempPath, saveFileSysDialog.FileName);
                                }
                                // The temporary folder is removed after a successful export, and
                                // the catch below also removes it when any step fails.
                                Directory.Delete(tempPath, true);
                            }
                            catch (Exception ex)
                            {
                                Logger.Error("TruckManager.log", string.Format("Export command error[product]"), ex);
                                ExceptionMessageUnity.DealWithPluginExceptionAction(Dispatcher, CommonData, ex, "ExportConfigFile");
                                if (Directory.Exists(tempPath)) Directory.Delete(tempPath, true);
                            }
                        });
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error("TruckManager.log", string.Format("Export command error[product]"), ex);
                    ExceptionMessageUnity.DealWithPluginExceptionAction(Dispatcher, CommonData, ex, "ExportConfigFile");
                }
                Extension.CheckBeginInvokeOnUI(Dispatcher, () => MouseHook.Instance.Start());
            });

            ImportCommand = new RelayCommand(() =>
            {
                // Import, like export, runs its dialog on the calling thread and moves unpacking
                // and the plugin import to a worker task.
                MouseHook.Instance.Stop();
                try
                {
                    var openFileDialog = new OpenFileDialog
                    {
                        Title = "Open File",
                        Filter = "TM Product Config Files|*.cnf",
                        FileName = string.Empty,
                        FilterIndex = 1,
                        RestoreDirectory = true,
                        DefaultExt = ".cnf"
                    };

                    if (openFileDialog.ShowDialog() == true)
                    {
                        if (string.IsNullOrEmpty(openFileDialog.FileName))
                        {
                            return;
                        }
                        // As with export, exceptions thrown in this task are caught in the task.
                        Task.Factory.StartNew(() =>
                        {
                            // The unpacked archive goes into the same per-plugin temporary folder
                            // export uses, emptied first by GetTempDir.
                            var tempPath = GetTempDir();
                            try
                            {
                                // 解压选定的文件到plugin临时文件夹中
                                Extension.UnZipFile(openFileDialog.FileName, tempPath);
                                var files = new DirectoryInfo(tempPath).GetFiles();
                                if (!files.Any())
                                {
                                    MessageBoxManager.ShowError("Import failed: Invalid product config file, the content are empty!", MessageBoxButton.OK);
                                }
                                else
                                {
                                    var configFileName = string.Empty;
                                    // The first file whose extension exactly matches ".dat" is
                                    // imported; the comparison is case-sensitive, and other files
                                    // in the archive are ignored.
                                    foreach (var info in files)
                                    {
                                        if (info.Extension == ProductConfigFileSuffix)
                                        {
                                            configFileName = info.Name;
                                            break;
                                        }
                                    }
                                    // With no matching file, nothing is imported but the
                                    // modified-state check and the log line below still run.
                                    if (!string.IsNullOrEmpty(configFileName))
                                    {
                                        // 导入配置文件。在临时目录中找到相应product的文件进行导入，手动刷新
                                        Plugin.RemotePlugin.ImportConfigFile(tempPath + configFileName, false);
                                    }
                                    // Asks the plugin whether its configuration changed, so the
                                    // icon reflects the import.
                                    RemotePlugin_ConfigurationChanged("ImportCommand");
                                    Logger.Info("TruckManager.log", "Plugin import file path[" + tempPath + configFileName + "]");
                                }
                                // On success the unpacked files are removed; the catch below
                                // removes them when the import fails.
                                Directory.Delete(tempPath, true);
                            }
                            catch (Exception ex)
                            {
                                Logger.Error("TruckManager.log", string.Format("Import command error[product]"), ex);
                                ExceptionMessageUnity.DealWithPluginExceptionAction(Dispatcher, CommonData, ex, "ImportConfigFile");
                                if (Directory.Exists(tempPath)) Directory.Delete(tempPath, true);
                            }
                        });
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error("TruckManager.log", string.Format("Import command error[product]"), ex);
                    ExceptionMessageUnity.DealWithPluginExceptionAction(Dispatcher, CommonData, ex, "ImportConfigFile");
                }
                Extension.CheckBeginInvokeOnUI(Dispatcher, () => MouseHook.Instance.Start());
            });

            CopyCommand = new RelayCommand(() =>
            {
                // 方法为 copy相应plugin的objet，存在静态变量中，在paste时调用
                try
                {
                    MouseHook.Instance.Stop();
                    // Copy only happens when the plugin supports it; the copied product type and
                    // flag are kept in shared static state so another panel can paste.
                    if (Plugin.RemotePlugin.CanCopyPaste())
                    {
                        Plugin.RemotePlugin.CopyConfig();
                        SaveConfigUnity.CopyDeviceType = ProductType;
                        SaveConfigUnity.HadCopy = true;
                        // The owner is told a paste is now possible; this runs on the thread that
                        // executed the command.
                        NodifyCanPastAction(true);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error("TruckManager.log", string.Format("Copy command error[product]"), ex);
                    ExceptionMessageUnity.DealWithPluginExceptionAction(Dispatcher, CommonData, ex, "CopyConfig");
                }
                Extension.CheckBeginInvokeOnUI(Dispatcher, () => MouseHook.Instance.Start());
            });

            PasteCommand = new RelayCommand(() =>
            {
                // 方法为 paste相应plugin的objet，真实paste动作在plugin的objrct中执行。
                try
                {
                    MouseHook.Instance.Stop();
                    // Paste is offered only between products of the same type as the last copy;
                    // the modal window gets this model to carry out the paste.
                    if (Plugin.RemotePlugin.CanCopyPaste() && SaveConfigUnity.CopyDeviceType.Equals(ProductType))
                    {
                        var copyPasteWindow = new CopyPaste(this);
                        copyPasteWindow.ShowDialog();
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error("TruckManager.log", string.Format("Paste command error[product]"), ex);
                    ExceptionMessageUnity.DealWithPluginExceptionAction(Dispatcher, CommonData, ex, "PasteConfig");
                }
                Extension.CheckBeginInvokeOnUI(Dispatcher, () => MouseHook.Instance.Start());
            });
            #region Custom 
            // Runs the chosen menu entry on a worker task; a null entry or a missing plugin does
            // nothing but restart the hook.
            ExecuteCustomCommand = new RelayCommand<MenuCommand>(obj =>
            {
                Task.Factory.StartNew(() =>
                {
                    MouseHook.Instance.Stop();
                    try
                    {
                        if (obj != null && Plugin != null)
                        {
                            // The stored command value and text are wrapped back into a
                            // CustomCommand for the remote call.
                            Plugin.RemotePlugin.ExecuteCustomCommand(new CustomCommand(obj.Command, obj.Text));
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("TruckManager.log", string.Format("ExecuteCustomCommand command error[product]"), ex);
                        ExceptionMessageUnity.DealWithPluginExceptionAction(Dispatcher, CommonData, ex, "ExecuteCustomCommand");
                    }
                    Extension.CheckBeginInvokeOnUI(Dispatcher, () => MouseHook.Instance.Start());
                });
            });
            // Loading the menu fills it with the plugin's custom commands through the same method
            // the submenu uses.
            MenuLoadedCommand = new RelayCommand<MenuItem>(UpdataPluginCustomCommands);
            // Every submenu opening refreshes the custom commands and records the open submenu on
            // the parent, if one is set.
            SubmenuOpenedCommand = new RelayCommand<MenuItem>(sender =>
            {
                UpdataPluginCustomCommands(sender);

                if (Parent != null)
                {
                    Parent.OpenMenuItem = sender;
                    Parent.SubmenuIsOpen = true;
                    // The first opening tells the parent the submenu may not be closed yet; every
                    // later opening allows closing.
                    if (!_submenuOpenedBefore)
                    {
                        Parent.CanCloseMenuItem = false;
                        _submenuOpenedBefore = true;
                    }
                    else
                        Parent.CanCloseMenuItem = true;
                }
            });
            SubmenuClosedCommand = new RelayCommand<MenuItem>(sender =>
            {
                if (Parent != null)
                {
                    // Closing clears the parent's record of the open submenu, and the next opening
                    // sets it again.
                    Parent.OpenMenuItem = null;
                    Parent.SubmenuIsOpen = false;
                }
            });
            #endregion Custom
        }
        
        /// <summary>
        /// 获取通过plugin的object创建temp文件夹 C:\ProgramData\temp\ObjectGuid\
        /// </summary>
        /// <returns></returns>
        private string GetTempDir()
        {
            // Builds CommonApplicationData\temp\<plugin GUID>\ with colons replaced by dots, for
            // example a GUID "a:b" gives "...\temp\a.b\"; the trailing separator lets callers
            // append a file name directly.
            string tempPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),"temp", Plugin.ObjGuid.Replace(':', '.') + "\\");
            if (!Directory.Exists(tempPath))
            {
                Directory.CreateDirectory(tempPath);
            }
            else
            {
                // An existing folder is deleted with its contents and created again, so every
                // caller starts with an empty folder.
                Directory.Delete(tempPath,true);
                Directory.CreateDirectory(tempPath);
            }
            return tempPath;
        }

        /// <summary>
        /// Drops references and callbacks so the remote plugin and views can be collected. The
        /// plugin's dispose handler is detached first, so a later crash of the plugin no longer
        /// reaches this model; other events that arrive later find null delegates.
        /// </summary>
        public void Dispose()
        {
            try
            {
                // The null check covers a plugin already cleared by the crash handler, which has
                // detached this handler itself.
                if (Plugin != null) Plugin.PluginDisposeHandler -= ProPlugin_PluginDisposeHandler;
                Plugin = null;
                CustomCommands.Clear();
                // Shared data and callbacks are dropped after the plugin, so any later remote
                // callback returns early on the missing plugin before it reaches them.
                CommonData = null;
                BusyAndReadyAction = null;
                NodifyCanPastAction = null;
                UpdateIcon = null;
                PluginPanel = null;
            }
            catch (Exception ex)
            {
                // Any failure while releasing references is only logged, so Dispose does not throw
                // to its caller.
                Logger.Error("TruckManager.log", "Plugin Dispose Error", ex);
            }
        }

        #endregion InitProductCommand
    }

}
