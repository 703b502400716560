/*
 * Runs the main configuration screen. It keeps one widget control for each selected device in
 * DataCache, builds or refreshes each control as device data arrives, and shows the selection
 * either as a thumbnail list or as a flat grid grouped by device group type. The constructor
 * installs callbacks on DataCache, DataModifyCache, ConfigurationActions, WizardDataCache and
 * XSecureUnity, so those shared objects drive this class. Loading works in stages.
 * Instance_DataChanged runs a background task for each device that downloads and loads its plugin,
 * then creates the widget on the UI thread. NotifyMainBusyAction(false) waits for those tasks,
 * polls until every right panel is initialised, reloads missing plugins, sorts the list and
 * restarts the keep-alive timer. The timer re-probes every device and updates online state, the
 * association buttons and Apply All.
 */
using Microsoft.Practices.ObjectBuilder2;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Lib.Base;
using Lib.Common;
using Lib.Drag;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Threading;
using Truck.Controls.Common;
using Truck.Controls.Common.TextBox;
using Truck.Controls.Configuration.Associate;
using Truck.Controls.Configuration.Interfaces;
using Truck.Controls.Configuration.Messages.Business;
using Truck.Controls.Configuration.PopWindow;
using Truck.Controls.Configuration.RightPanel;
using Truck.Controls.Configuration.Widget;
using Truck.Controls.Configuration.Widget.List;
using Truck.Controls.Configuration.Window;
using Truck.Model.Configuration;
using Truck.Model.Configuration.Wizard;
using Truck.Unity.Configuration.Lib;
using Truck.Unity.Configuration.Discovery;
using Truck.Unity.Configuration.Lib.Exceptions;
using Truck.Unity.Configuration.IPR;
using OpenFileDialog = System.Windows.Forms.OpenFileDialog;
using SaveFileDialog = System.Windows.Forms.SaveFileDialog;
using DialogResult = System.Windows.Forms.DialogResult;
using System.IO;
using Truck.Host;
using Truck.Configuration.IPlugin;
using Truck.Unity.Configuration.Data;
using Truck.Unity;

namespace Truck.Controls.Configuration
{
    /// <summary>
    /// Dispose stops the keep-alive timer, disposes the widget view models of the selected devices
    /// and detaches the busy and timer callbacks from ConfigurationActions.
    /// </summary>
    public class ConfigurationMainViewModel : ViewModelBase, IDisposable, IConfigurationMainViewModel
    {
        private const string _csvFilter = "Truck Manager Config Files|*.csv";
        private const string _csvTitle = "TruckManager save configuration";
        private const string _kewWordFilter = "Keyword Files|*.KWD";
        private const string _keywordTitle = "Keywords";
        /// <summary>
        /// The file name length check subtracts this value from SafeFileName before comparing with
        /// the maximum, which assumes a dot plus a three-letter extension such as ".KWD".
        /// </summary>
        private const int _extensionLength = 4;
        /// <summary>
        /// Example: "ABCDEFGH.KWD" has 12 characters, and 12 - 4 = 8, so it is accepted.
        /// "ABCDEFGHI.KWD" gives 13 - 4 = 9, which is above 8, so it is rejected.
        /// </summary>
        private const int _lengthOfKeywordsFileNameMax = 8;
        /// <summary>
        /// Used as the starting folder for the export, CSV and keyword dialogs. The .tm import
        /// dialog relies on RestoreDirectory instead.
        /// </summary>
        private readonly string _desktopDir = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
        /// <summary>
        /// The timer is always created, but its Elapsed handler is attached only when keep-alive is
        /// enabled in the configuration. NotifyTimerAction starts and stops it. The handler also
        /// stops it for the length of each pass, so two passes never overlap.
        /// </summary>
        private readonly System.Timers.Timer _timerKeepAlive;
        /// <summary>
        /// 480 is also the width the right panel snaps back to. The splitter-completed command and
        /// RightPanelCommand both reset MinWidth to this value when they reopen the panel.
        /// </summary>
        private double _minWidth = 480;
        private string _configNameInTitle;
        private bool _isBusy;
        private bool _configNameIsValid = true;
        private ObservableCollection<UserControl> _collectionControls;
        private double _maxWidth;
        private GridLength _rightGridLenth;
        private UserControl _selectItemControl;
        private bool _toggleChecked;
        private FrameworkElement _view;
        private Visibility _manualAssociateButtonVisibility;
        private Visibility _autoAssociateButtonVisibility;
        /// <summary>
        /// Holds the tasks started by Instance_DataChanged during a load.
        /// NotifyMainBusyAction(false) waits on all of them and then empties the list, and Dispose
        /// empties it without waiting.
        /// </summary>
        private SyncList<Task> _tasks;
        /// <summary>
        /// Guards only the reads and writes of the CollectionUserControls reference. Changes to the
        /// collection's contents are not done under this lock.
        /// </summary>
        private object objlock;
        /// <summary>
        /// Set by OnErrorStateChanged whenever a widget reports an error state.
        /// SetApplyAllIsEnabled reads it, so Apply All stays disabled while any widget shows an
        /// error icon.
        /// </summary>
        private bool _errorsInWidgets;
        private bool _applyAllIsEnabled;
        private Visibility _thrumbVisibility;
        private Visibility _flatVisibility;
        private Visibility _buttonLabelVisibility;
        private IMessagesService _messagesService;
        /// <summary>
        /// Static copy of IsBusy, updated by its setter, so code without a reference to this
        /// instance can check whether the main frame is loading.
        /// </summary>
        public static bool IsMainFrameBusy = false;

        #region ConfigList
        /// <summary>
        /// The grid of grouped list widgets that CreateFlatUserControl builds for flat mode. It
        /// stays null until flat mode is first shown or a load finishes.
        /// </summary>
        private Grid _flatListControl;
        #endregion

        /// <summary>
        /// Every later UI update is sent through the dispatcher given here. InitCommand runs before
        /// InitEvent and before anything sets IsBusy, because the busy callback and the IsBusy
        /// setter execute RightPanelCommand and the splitter commands. The task list and lock
        /// object are created last. The callbacks installed by InitEvent read them only when they
        /// are invoked later.
        /// </summary>
        public ConfigurationMainViewModel(System.Windows.Threading.Dispatcher dispatcher, IMessagesService messagesService)
        {
            _messagesService = messagesService;
            Dispatcher = dispatcher;
            // The screen starts in thumbnail mode. The flat grid is built only when the mode is
            // switched or a load completes.
            ThrumbVisibility = Visibility.Visible;
            FlatVisibility = Visibility.Collapsed;
            InitCommand();

            _collectionControls = new ObservableCollection<UserControl>();
            // The setter also forces the value to false when the configuration disables the Apply
            // button, so this initial false holds either way.
            ApplyAllIsEnable = false;

            // The interval comes from ConfigDataCache.KeepaliveTimeout. Without the Elapsed
            // subscription, starting the timer has no visible effect.
            _timerKeepAlive = new System.Timers.Timer(ConfigDataCache.KeepaliveTimeout);
            if (ConfigDataCache.EnableKeepalive)
            {
                _timerKeepAlive.Elapsed += _timerKeepAlive_Elapsed;
            }
            // InitEvent assigns the shared action properties rather than adding to them, so
            // creating a second instance replaces the callbacks of the first.
            InitEvent();
            _tasks = new SyncList<Task>();
            objlock = new object();
        }

        private void InitEvent()
        {
            // DataCache calls this once for each device it wants shown, which starts the plugin
            // download and creates the control. The uninit action removes and disposes that
            // device's control.
            DataCache.Instance.InitMainAction = Instance_DataChanged;
            DataCache.Instance.UnInitMainWidgetAction = UnInstance_DataChanged;
            // DataModifyCache reports through this whether there are changes to apply. The enabled
            // flag is still combined with widget errors and online devices before it reaches the
            // button.
            DataModifyCache.Instance.IsEnableApplyAllAction = SetApplyAllIsEnabled;


            // true starts the keep-alive timer and false stops it. Commands that reopen the wizard
            // call it with false so no keep-alive pass runs while the device cache is cleared.
            ConfigurationActions.NotifyTimerAction = obj =>
            {
                if (_timerKeepAlive == null)
                {
                    return;
                }
                if (obj)
                {
                    _timerKeepAlive.Start();
                }
                else
                {
                    _timerKeepAlive.Stop();
                }
            };
            // Callers raise this with true when a load begins and with false when every device has
            // been handed to Instance_DataChanged. The true branch toggles the right panel through
            // RightPanelCommand on the UI thread, marks the screen busy and stops the keep-alive
            // timer.
            ConfigurationActions.NotifyMainBusyAction = (obj) =>
            {
                if (obj)
                {
                    Extension.CheckBeginInvokeOnUI(Dispatcher, new Action(() =>
                    {
                        RightPanelCommand.Execute(null);
                    }));
                    IsBusy = true;

                    if (ConfigurationActions.NotifyTimerAction != null)
                    {
                        ConfigurationActions.NotifyTimerAction(false);
                    }
                }
                else
                {
                    // This blocks the calling thread until every queued load has finished. Each
                    // stored task is the ContinueWith continuation, which only posts
                    // CreateOrUpdateControl to the dispatcher, so the controls may not exist yet
                    // when the wait returns. That is why the polling loop below follows.
                    Task.WaitAll(_tasks.ToArray());
                    _tasks.Clear();
                    Task.Factory.StartNew(() =>
                    {
                        Logger.Info("TruckManager.log", "waiting all device to be finished");
                        var isAllInit = false;
                        // Checks every 2 seconds, on the UI thread, until every control's right
                        // panel reports IsInit. With no controls at all, All returns true, so the
                        // loop ends after the first 2-second wait.
                        while (!isAllInit)
                        {
                            Thread.Sleep(2000);
                            Dispatcher.Invoke(new Action(() =>
                                {
                                    isAllInit = CollectionUserControls.Select(GetRightViewModelBase).All(item => item.IsInit);
                                }));
                        }

                        //All init finish
                        Logger.Info("TruckManager.log", "reload device which plugin is null");
                        // Devices whose products still lack a plugin after the first pass get
                        // their plugin loaded again here on the background thread. Their control
                        // is then updated with isReInit true, which makes the right panel call
                        // InitProduct again.
                        DataCache.Instance.GetSelectsCacheData().ForEach(item =>
                            {
                                if (item.Products.Any(pro => pro.Plugin == null))
                                {
                                    Logger.Info("TruckManager.log", "re-loadPlugin, hostName:" + item.HostName);
                                    LoadPluginUnity.LoadPlugin(item);
                                    Extension.CheckBeginInvokeOnUI(Dispatcher, () =>
                                    {
                                        CreateOrUpdateControl(item, true);
                                    });
                                }
                            });

                        // The final UI step clears View when no device is left. Otherwise it sorts
                        // the widgets, keeps or chooses a selection, rebuilds the flat grid and
                        // clears the busy state. It then sets the right width to 0 and runs
                        // RightPanelCommand, which takes the reopen branch and restores each
                        // panel's saved width.
                        Extension.CheckBeginInvokeOnUI(Dispatcher, () =>
                            {
                                if (CollectionUserControls.Count <= 0)
                                {
                                    View = null;
                                    Logger.Info("TruckManager.log", "there are not device in main frame");
                                }
                                else
                                {
                                    // Only the last control's OrderID decides the sort. The drop
                                    // handler numbers every control from 1 after a reorder, so a
                                    // positive value means the user order is kept. A value of 0 or
                                    // less means the default comparer is used.
                                    var commonData = CollectionUserControls[CollectionUserControls.Count - 1].Tag as CommonData;
                                    if (commonData != null)
                                    {
                                        var userControl = SelectItemControl;
                                        if (commonData.OrderID <= 0)
                                        {
                                            CollectionUserControls.Sort(new UserControlCompare());
                                        }
                                        else
                                        {
                                            CollectionUserControls.Sort(new UserControlOrderIDCompare());
                                        }

                                        // The selection from before the sort is kept when there
                                        // was one. Otherwise the first widget after sorting
                                        // becomes selected, which also shows its panel in View.
                                        SelectItemControl = userControl ?? CollectionUserControls[0];
                                    }
                                }
                                CreateFlatUserControl();
                                IsBusy = false;
                                RightGridLenth = new GridLength(0);
                                RightPanelCommand.Execute(null);
                                Logger.Info("ErrorManageUnit.log", "Error Manager  stop");
                            });


                        //Before enable ipgrade time ,enlarge the the receiving device message time.
                        TruckErrorMessageUnity.Instance.StopReceiveMsg(5000);
                        Logger.Info("TruckManager.log", "Sort all device");
                        // The keep-alive timer restarts only after the whole post-load sequence
                        // has been posted, so a keep-alive pass never probes a half-built widget
                        // list.
                        if (ConfigurationActions.NotifyTimerAction != null)
                        {
                            ConfigurationActions.NotifyTimerAction(true);
                        }
                    });
                }
                // Manual association is offered while any device is offline. Auto association also
                // requires an offline device that was not added by hand.
                ManualAssociateButtonVisibility = DataCache.Instance.GetSelectsCacheData().Any(item => !item.IsOnline) ? Visibility.Visible : Visibility.Collapsed;
                // These two lines run right away in both branches. After a load they reflect
                // online state from before the background reload, and later keep-alive passes or
                // associations refresh them.
                AutoAssociateButtonVisibility = DataCache.Instance.GetSelectsCacheData().Any(item => !item.IsOnline && item.DeviceSourceType != DeviceSourceType.Manual) ? Visibility.Visible : Visibility.Collapsed;
            };


            // Selects the widget whose Tag has the given device's DeviceGuid. Requests are ignored
            // while the screen is busy. Every control's Tag must be a CommonData, because it is
            // cast directly.
            ConfigurationActions.SelectDeviceAction = obj =>
            {
                CollectionUserControls.ForEach(x =>
                {
                    if (IsBusy)
                    {
                        return;
                    }
                    if (((CommonData)x.Tag).DeviceGuid.Equals(obj.DeviceGuid))
                    {
                        SelectItemControl = x;
                    }
                });
            };

            // Saves the selected devices to the given file without a dialog or message box, and
            // does nothing when no device is selected. LoadDataPath is set before saving, so a
            // later SaveCommand writes to the same file. Failures are only logged.
            ConfigurationActions.SaveConfigFileAction = (fileName) =>
            {
                try
                {
                    # region save Config
                    List<CommonData> commonDatas = DataCache.Instance.CloneSelectDatas(true);
                    if (commonDatas.Count <= 0)
                    {
                        return;
                    }
                    ConfigHistoryUnity.LoadDataPath = fileName;
                    SaveConfigUnity.Instance.SaveConfig(commonDatas);
                    SaveConfigUnity.Instance.Zip(fileName);

                    // The config history entry records the file name as the display name and the
                    // full path as the location, as Export does.
                    ConfigHistoryUnity.UpdateOneConfigHistory(new ConfigFileInfo()
                    {
                        ConfigName = Path.GetFileName(fileName),
                        ConfigPath = fileName,
                    });
                    # endregion
                }
                catch (Exception e)
                {
                    Logger.Error("TruckManager.log", "SaveConfigFileAction error", e);
                }
            };

            // The wizard raises this when its data changes. The title is updated on the UI thread,
            // and the setter writes the same name back into the wizard data.
            WizardDataCache.Instance.UpdateMainSelectEvent += (sender, data) =>
            {
                Extension.CheckBeginInvokeOnUI(Dispatcher, new Action(() =>
                {
                    ConfigNameInTitle = data.ConfigurationName;
                }));
            };

            // Two handlers are added to the key validation event. One sets whether the offline
            // buttons are editable, the other clears the association menu tooltip when the key is
            // valid. The association visibility setters also recompute OfflineButtonEditable from
            // the key type, so the value set last is the one that holds.
            XSecureUnity.instance.KeyValidateEvt += b =>
            {
                OfflineButtonEditable = b;
            };
            XSecureUnity.instance.KeyValidateEvt += b =>
            {
                AssociateMenuTooltip = b ? null : "license \"Connected\" is requested";
            };
        }

        #region ConfigListAction

        private Dispatcher Dispatcher { get; set; }

        /// <summary>
        /// Toggles between thumbnail and flat mode. The flat grid is built the first time it is
        /// needed. The selected widget of the mode being left is hidden before the one of the new
        /// mode is shown, because showing a widget replaces View with that widget's panel. Errors
        /// are logged and the visibilities stay as already set.
        /// </summary>
        private void SwitchMode()
        {
            try
            {
                //why not use ModeEnable property?Because can not bind two controls at once
                if (ThrumbVisibility == Visibility.Visible)
                {
                    ThrumbVisibility = Visibility.Collapsed;
                    FlatVisibility = Visibility.Visible;
                    //Create Flat
                    if (FlatUserControl == null)
                    {
                        CreateFlatUserControl();
                    }

                    SetDataParm(SelectItemControl, false);
                    SetDataParm(SelectedCommonData, true);
                }
                else
                {
                    ThrumbVisibility = Visibility.Visible;
                    FlatVisibility = Visibility.Collapsed;
                    SetDataParm(SelectedCommonData, false);
                    SetDataParm(SelectItemControl, true);
                }

            }
            catch (Exception e)
            {
                Logger.Error("TruckManager.log", "switch mode error", e);
            }

        }


        public ICommand ModeSelectionChangedCommand { get; set; }

        public ICommand ItemPreviewMouseDown { get; set; }

        public ICommand ItemDragOver { get; set; }

        public ICommand ListBoxOnLoaded { get; set; }

        #endregion

        public ICommand SplitterDragStartedCommand { get; set; }

        public ICommand SplitterDragCompletedCommand { get; set; }

        public ICommand ApplyAllCommand { get; private set; }

        public ICommand OpenSetupMenu { get; set; }

        public ICommand SaveCommand { get; private set; }
        public ICommand ExportCommand { get; private set; }
        public ICommand ExportToCsvCommand { get; private set; }
        public ICommand ImportFromCsvCommand { get; private set; }
        public ICommand ImportCommand { get; private set; }

        public ICommand EditConfigCommand { get; set; }

        public ICommand CheckConfigCommand { get; set; }

        public ICommand RightPanelCommand { get; set; }


        public ICommand NewConfigCommand { get; set; }


        public ICommand ExecuteCustomCommand { get; set; }
        public ICommand AutoAssociateCommand { get; set; }
        public ICommand ManualAssociateCommand { get; set; }

        public ICommand MouseEnterCommand { get; set; }

        public ICommand MouseLeaveCommand { get; set; }

        public ICommand UploadKeywordFileCommand { get; set; }

        public PopWindow.ApplyAll ApplyAllWindow { get; set; }

        public ICommand AdaptButtonsIconsCommand { get; set; }
        public ICommand DeployDiscoveryServiceCommand { get; set; }

        public ResizeWindowUnity ResizeWindowUnity { get; set; }

        private bool _modeEnable;
        /// <summary>
        /// CreateFlatUserControl sets this to false while it rebuilds the grid and back to true at
        /// the end. If the build throws, it stays false.
        /// </summary>
        public bool ModeEnable
        {
            get { return _modeEnable; }
            set
            {
                _modeEnable = value;
                RaisePropertyChanged(() => ModeEnable);
            }
        }

        /// <summary>
        /// The configuration setting wins over the value passed in: with the Apply button disabled
        /// in the configuration, the property always ends up false.
        /// </summary>
        public bool ApplyAllIsEnable
        {
            get { return _applyAllIsEnabled; }
            set
            {
                _applyAllIsEnabled = value;
                if (!ConfigDataCache.EnableApplyButton)
                {
                    _applyAllIsEnabled = false;
                }
                RaisePropertyChanged(() => ApplyAllIsEnable);
            }
        }

        public bool ConfigNameIsValid
        {
            get { return _configNameIsValid; }
            set
            {
                _configNameIsValid = value;
                RaisePropertyChanged(() => ConfigNameIsValid);
            }
        }

        /// <summary>
        /// The getter reads the wizard data on every call, so the backing field only matters when
        /// GetWizardData returns null. The setter writes the new name through to the wizard data as
        /// well.
        /// </summary>
        public string ConfigNameInTitle
        {
            get
            {
                var wizardData = WizardDataCache.Instance.GetWizardData();
                if (wizardData != null)
                {
                    _configNameInTitle = wizardData.ConfigurationName;
                }
                return _configNameInTitle;
            }
            set
            {
                _configNameInTitle = value;
                var wizardData = WizardDataCache.Instance.GetWizardData();
                if (wizardData != null)
                {
                    wizardData.ConfigurationName = _configNameInTitle;
                }
                RaisePropertyChanged(() => ConfigNameInTitle);
            }
        }

        /// <summary>
        /// Besides the static mirror, each change runs a splitter command on the UI thread. Busy
        /// runs SplitterDragStarted and not busy runs SplitterDragCompleted, which informs the
        /// selected right panel. The queued action reads _isBusy when it runs, so quick true/false
        /// changes can both run the command for the final value.
        /// </summary>
        public bool IsBusy
        {
            get
            {
                return _isBusy;
            }
            set
            {
                _isBusy = value;
                IsMainFrameBusy = _isBusy;
                Extension.CheckBeginInvokeOnUI(Dispatcher, () =>
                {
                    if (_isBusy)
                    {
                        SplitterDragStartedCommand.Execute(null);
                    }
                    else
                    {
                        SplitterDragCompletedCommand.Execute(null);
                    }
                });
                RaisePropertyChanged(() => IsBusy);
            }
        }

        public FrameworkElement View
        {
            get { return _view; }
            set
            {
                _view = value;
                RaisePropertyChanged(() => View);
            }
        }

        public double MaxWidth
        {
            get { return _maxWidth; }
            set
            {
                _maxWidth = value;
                RaisePropertyChanged(() => MaxWidth);
            }
        }

        /// <summary>
        /// Reset to 480 whenever the right panel reopens and to 0 when it collapses, so the panel
        /// can only be narrowed below 480 through the collapse toggle.
        /// </summary>
        public double MinWidth
        {
            get { return _minWidth; }
            set
            {
                _minWidth = value;
                RaisePropertyChanged(() => MinWidth);
            }
        }

        /// <summary>
        /// A width of 0 means the right panel is collapsed. RightPanelCommand uses exactly that
        /// value to decide whether to open or close it.
        /// </summary>
        public GridLength RightGridLenth
        {
            get
            {
                return _rightGridLenth;
            }
            set
            {
                _rightGridLenth = value;
                RaisePropertyChanged(() => RightGridLenth);
            }


        }

        /// <summary>
        /// True while the right panel is collapsed. Both RightPanelCommand and the
        /// splitter-completed command clear it when they restore a width.
        /// </summary>
        public bool ToggleChecked
        {
            get
            {
                return _toggleChecked;
            }
            set
            {
                _toggleChecked = value;
                RaisePropertyChanged(() => ToggleChecked);
            }
        }

        /// <summary>
        /// The setter hides the previous widget before storing the new one and then shows it, which
        /// rebuilds View from the new widget's panel and sets its hook. Assigning the same control
        /// again still hides it and shows it again.
        /// </summary>
        public UserControl SelectItemControl
        {
            get
            {
                return _selectItemControl;
            }
            set
            {
                SetDataParm(_selectItemControl, false);
                _selectItemControl = value;
                RaisePropertyChanged(() => SelectItemControl);
                SetDataParm(_selectItemControl, true);
            }
        }

        /// <summary>
        /// The getter and setter lock only while the reference is read or replaced. Callers
        /// enumerate and change the collection itself outside the lock, on the UI thread.
        /// </summary>
        public ObservableCollection<UserControl> CollectionUserControls
        {
            get
            {
                lock (objlock)
                {
                    return _collectionControls;
                }
            }
            set
            {
                lock (objlock)
                {
                    _collectionControls = value;
                    RaisePropertyChanged(() => CollectionUserControls);
                }
            }
        }

        #region ConfigList
        public Grid FlatUserControl
        {
            get
            {
                return _flatListControl;
            }
            set
            {
                _flatListControl = value;
                RaisePropertyChanged(() => FlatUserControl);
            }
        }
        #endregion
        private bool _offlineButtonEditable;

        public bool OfflineButtonEditable
        {
            get { return _offlineButtonEditable; }
            set
            {
                _offlineButtonEditable = value;
                RaisePropertyChanged(() => OfflineButtonEditable);
            }
        }

        private string _associateMenuTooltip;

        public string AssociateMenuTooltip
        {
            get { return _associateMenuTooltip; }
            set
            {
                _associateMenuTooltip = value;
                RaisePropertyChanged(() => AssociateMenuTooltip);
            }
        }

        /// <summary>
        /// Every change also recomputes OfflineButtonEditable from the current key type, overriding
        /// whatever the key validation handler set last.
        /// </summary>
        public Visibility ManualAssociateButtonVisibility
        {
            get { return _manualAssociateButtonVisibility; }
            set
            {
                _manualAssociateButtonVisibility = value;
                OfflineButtonEditable = XSecureUnity.instance.KeyType == KeyTypeEnum.Offline;
                RaisePropertyChanged(() => ManualAssociateButtonVisibility);
            }
        }

        /// <summary>
        /// Same as the manual button: a visibility change also recomputes OfflineButtonEditable
        /// from XSecureUnity's key type.
        /// </summary>
        public Visibility AutoAssociateButtonVisibility
        {
            get { return _autoAssociateButtonVisibility; }
            set
            {
                _autoAssociateButtonVisibility = value;
                OfflineButtonEditable = XSecureUnity.instance.KeyType == KeyTypeEnum.Offline;
                RaisePropertyChanged(() => AutoAssociateButtonVisibility);
            }
        }

        #region ConfigListAction

        public Visibility ThrumbVisibility
        {
            get { return _thrumbVisibility; }
            set
            {
                _thrumbVisibility = value;
                RaisePropertyChanged(() => ThrumbVisibility);
            }
        }



        public Visibility FlatVisibility
        {
            get { return _flatVisibility; }
            set
            {
                _flatVisibility = value;
                RaisePropertyChanged(() => FlatVisibility);
            }
        }



        public Visibility ButtonLabelVisibility
        {
            get { return _buttonLabelVisibility; }
            set
            {
                _buttonLabelVisibility = value;
                RaisePropertyChanged(() => ButtonLabelVisibility);
            }
        }

        #endregion
        private WidgetViewModelBase _selectedCommonData;

        /// <summary>
        /// The flat-mode selection, set by the list widgets' SelectChangedAction. Like
        /// SelectItemControl it hides the old widget and shows the new one, but it raises no
        /// property change.
        /// </summary>
        public WidgetViewModelBase SelectedCommonData
        {
            get { return _selectedCommonData; }
            set
            {
                SetDataParm(_selectedCommonData, false);
                _selectedCommonData = value;
                SetDataParm(_selectedCommonData, true);
            }
        }
        /// <summary>
        /// Groups the selected devices by GroupType in ascending key order and creates one list
        /// widget per group from the group's first device. It then fills that list with the view
        /// models of the devices' existing thumbnail widgets, found by DeviceGuid. Devices without
        /// a thumbnail control are left out, so a group can give an empty list. FlatManager is
        /// cleared first so it holds only the lists of this build.
        /// </summary>
        private void CreateFlatUserControl()
        {
            try
            {
                ModeEnable = false;
                Logger.Info("TruckManager.log", "Start create FlatUserControl");
                FlatManager.Clear();
                var grouped = DataCache.Instance.GetSelectsCacheData().GroupBy(item => item.GroupType).OrderBy(item => item.Key).ToList();
                Grid grid = new Grid();

                var index = 0;
                for (int i = 0; i < grouped.Count; i++)
                {
                    var data = grouped[i];
                    var userControl = WidgetHelper.CreateListWidget(data.First(), ResizeWindowUnity);
                    var viewModel = (WidgetListViewModelBase)userControl.DataContext;
                    viewModel.ControlType = data.Key.ToString();
                    viewModel.SelectChangedAction = (item) =>
                        {
                            SelectedCommonData = item;
                        };
                    data.Select(GetWidgetViewModelBase).Where(widgetBase => widgetBase != null).ForEach(viewModel.CreateData);
                    // All list rows use the same star weight, so the groups share the height
                    // equally and can shrink to 30.
                    var rowDefinition = new RowDefinition()
                    {
                        Height = new GridLength(300, GridUnitType.Star),
                        MinHeight = 30
                    };
                    grid.RowDefinitions.Add(rowDefinition);
                    var usrGride = new Grid() { Margin = new Thickness(0, 0, 0, 0) };
                    usrGride.Children.Add(userControl);
                    grid.Children.Add(usrGride);
                    // Rows alternate between list and splitter. With 3 groups, index runs 0 to 4:
                    // list, splitter, list, splitter, list. No splitter follows the last group.
                    Grid.SetRow(usrGride, index++);
                    //removed splitters that cannot be moved
                    if (i != grouped.Count - 1)
                    {
                        var rowDefinision1 = new RowDefinition()
                        {
                            Height = new GridLength(0, GridUnitType.Auto),
                        };
                        grid.RowDefinitions.Add(rowDefinision1);

                        // The splitter sits in an Auto-height row and is 10 high but fully
                        // transparent, so it can be dragged without being seen.
                        var splitter = new GridSplitter
                        {
                            Margin = new Thickness(0, 0, 0, 0),
                            VerticalAlignment = VerticalAlignment.Center,
                            HorizontalAlignment = HorizontalAlignment.Stretch,
                            Height = 10,
                            Opacity = 0
                        };
                        grid.Children.Add(splitter);
                        Grid.SetRow(splitter, index++);
                    }
                    FlatManager.Add(viewModel);
                }
                FlatUserControl = grid;
                Logger.Info("TruckManager.log", "End create FlatUserControl");
                ModeEnable = true;
            }
            catch (Exception ex)
            {
                Logger.Error("TruckManager.log", "Create FlatUserControl error", ex);
            }


        }


        /// <summary>
        /// Showing a widget first sets View to null and then builds its panel, so if InitViewPanel
        /// throws, View stays empty rather than showing the previous widget. Hiding only calls
        /// SetVisibleOrHidden. A null view model is ignored.
        /// </summary>
        private void SetDataParm(WidgetViewModelBase widgetViewModelBase, bool isVisible)
        {
            if (widgetViewModelBase == null)
            {
                return;
            }
            try
            {
                if (isVisible)
                {
                    View = null;
                    View = widgetViewModelBase.InitViewPanel();
                    widgetViewModelBase.SetHook();
                }
                widgetViewModelBase.SetVisibleOrHidden(isVisible);

            }
            catch (Exception e)
            {
                Logger.Error("TruckManager.log", "select device,set data parm error", e);
            }

        }

        /// <summary>
        /// Whether any selected device is online is read on the calling thread. The UI then enables
        /// Apply All only when no widget shows an error, the caller passes true and at least one
        /// device is online. Example: with isEnabled true but every device offline, the button
        /// stays disabled.
        /// </summary>
        private void SetApplyAllIsEnabled(bool isEnabled)
        {
            var onlineDevices = DataCache.Instance.GetSelectsCacheData().Any(d => d.IsOnline);
            Extension.CheckBeginInvokeOnUI(Dispatcher, new Action(() =>
            {
                ApplyAllIsEnable = !_errorsInWidgets && isEnabled && onlineDevices;
            }));
        }

        /// <summary>
        /// Returns null only for a null control. A control whose DataContext is not a
        /// WidgetViewModelBase throws on the cast.
        /// </summary>
        private RightPanelViewModelBase GetRightViewModelBase(UserControl control)
        {
            if (control == null)
            {
                return null;
            }
            var widgetBase = (WidgetViewModelBase)control.DataContext;
            return widgetBase.RightPanelViewModel;
        }

        /// <summary>
        /// Returns null when no control exists yet for the device's guid. The Associate methods
        /// call Associate directly on the result, so the offline device must already have a widget.
        /// </summary>
        private WidgetViewModelBase GetWidgetViewModelBase(CommonData data)
        {
            var control = GetDevice(data.DeviceGuid);
            if (control != null)
            {
                return (WidgetViewModelBase)control.DataContext;
            }
            return null;
        }

        /// <summary>
        /// The callback given to AutoAssociateHelper. The association runs on the UI thread, and
        /// both association buttons are recomputed afterwards because the offline device may now be
        /// online.
        /// </summary>
        private void Associate(CommonData offlineData, CommonData onlineData)
        {
            Extension.CheckBeginInvokeOnUI(Dispatcher, new Action(() =>
             {
                 try
                 {
                     GetWidgetViewModelBase(offlineData).Associate(onlineData);
                     ManualAssociateButtonVisibility = DataCache.Instance.GetSelectsCacheData().Any(item => !item.IsOnline) ? Visibility.Visible : Visibility.Collapsed;
                     AutoAssociateButtonVisibility = DataCache.Instance.GetSelectsCacheData().Any(item => !item.IsOnline && item.DeviceSourceType != DeviceSourceType.Manual) ? Visibility.Visible : Visibility.Collapsed;
                 }
                 catch (Exception e)
                 {
                     Logger.Error("TruckManager.log", "Associate error", e);
                 }
             }));
        }

        /// <summary>
        /// Called by the manual association dialog with the pairs the user chose. Busy is set on
        /// the calling thread before the work is queued. Each pair is associated inside its own
        /// try, so one failure is logged and the rest still run. Error messages for the
        /// manual-association scene are collected while the loop runs.
        /// </summary>
        private void Associate(object sender, List<ManualAssociateModel> list)
        {
            IsBusy = true;
            Extension.CheckBeginInvokeOnUI(Dispatcher, new Action(() =>
            {
                TruckErrorMessageUnity.Instance.StartReceiveMsg(ErrorMessageScene.ManualAssignError);
                foreach (ManualAssociateModel item in list)
                {
                    try
                    {
                        GetWidgetViewModelBase(item.OfflineData).Associate(item.OnlineData, () =>
                        {
                            ManualAssociateButtonVisibility = DataCache.Instance.GetSelectsCacheData().Any(d => !d.IsOnline) ? Visibility.Visible : Visibility.Collapsed;
                            AutoAssociateButtonVisibility = DataCache.Instance.GetSelectsCacheData().Any(d => !d.IsOnline && d.DeviceSourceType != DeviceSourceType.Manual) ? Visibility.Visible : Visibility.Collapsed;
                        });
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("TruckManager.log", "Associate error", ex);
                    }
                }

                IsBusy = false;
                TruckErrorMessageUnity.Instance.StopReceiveMsg(10000);
            }));
        }

        /// <summary>
        /// Creates every command the view binds to. It must run before anything executes them,
        /// including the IsBusy setter and the busy callback.
        /// </summary>
        private void InitCommand()
        {
            // Forwards the start of a splitter drag to the selected widget's right panel. It uses
            // DispatcherHelper's UI dispatcher with a blocking Invoke, so the caller waits until
            // the panel has been told.
            SplitterDragStartedCommand = new RelayCommand(() =>
            {
                try
                {
                    DispatcherHelper.UIDispatcher.Invoke(new Action(() =>
                        {
                            var viewModelBase = GetRightViewModelBase(SelectItemControl);
                            if (viewModelBase != null && viewModelBase.GridSplitDragStarted != null)
                            {
                                viewModelBase.GridSplitDragStarted();
                            }
                        }
                    ));
                }
                catch (Exception e)
                {
                    Logger.Error("TruckManager.log", "GridSplit_DragStarted error", e);
                }

            });
            // After informing the selected panel, the new width decides what happens. Below 480,
            // every panel gets back its saved TempGridLength and the main width is taken from the
            // selected panel. Otherwise the new width is copied to every panel and to each
            // product's TempBasicGridLength. Example: dragging to 300 snaps back to the saved
            // width, while dragging to 600 makes all panels 600 wide.
            SplitterDragCompletedCommand = new RelayCommand(() =>
            {
                try
                {
                    DispatcherHelper.UIDispatcher.Invoke(new Action(() =>
                    {
                        var viewModelBase = GetRightViewModelBase(SelectItemControl);
                        if (viewModelBase == null) return;
                        if (viewModelBase.GridSplitDragCompleted != null)
                        {
                            viewModelBase.GridSplitDragCompleted();
                        }

                        if (RightGridLenth.Value < 480)
                        {
                            MinWidth = 480;
                            CollectionUserControls.Select(GetRightViewModelBase).ForEach(item =>
                                {
                                    item.GridLength = item.TempGridLength;
                                });
                            if (viewModelBase.RightPanelCommand != null)
                            {
                                // The selected panel's RightPanelCommand is only checked for null
                                // here before its saved width becomes the main right width.
                                RightGridLenth = new GridLength(viewModelBase.TempGridLength.Value);
                            }
                            ToggleChecked = false;
                        }
                        else
                        {
                            CollectionUserControls.Select(GetRightViewModelBase).ForEach(item =>
                                {
                                    item.GridLength = RightGridLenth;
                                    item.Products.ForEach(product =>
                                        {
                                            product.TempBasicGridLength = RightGridLenth;
                                        });
                                });
                        }
                    }));
                }
                catch (Exception e)
                {
                    Logger.Error("TruckManager.log", "GridSplit_DragCompleted error", e);
                }
            });

            // Entering the main area stops the global mouse hook. Leaving it restarts the hook
            // only when the pointer is inside the selected widget's plugin area.
            MouseEnterCommand = new RelayCommand(() =>
            {
                MouseHook.Instance.Stop();
            });

            MouseLeaveCommand = new RelayCommand(() =>
            {
                if (SelectItemControl != null)
                {
                    var viewModel = SelectItemControl.DataContext as WidgetViewModelBase;
                    if (viewModel != null && viewModel.RightPanelViewModel != null)
                    {
                        if (viewModel.RightPanelViewModel.IsMouseInPlugin())
                        {
                            // Focus is moved to the edit box before the hook starts, so keyboard
                            // input reaches the plugin area while the mouse is over it.
                            EditBoxAction.Instance.FocusAction();
                            MouseHook.Instance.Start();
                        }
                        else
                        {
                            MouseHook.Instance.Stop();
                        }

                    }
                }
            });
            // Error messages for the auto-association scene are collected from the start. The
            // helper gets the two-device Associate callback and a busy callback. That callback
            // sets the busy state, recomputes both association buttons and stops collecting
            // messages once the helper reports it is no longer busy.
            AutoAssociateCommand = new RelayCommand(() =>
            {
                TruckErrorMessageUnity.Instance.StartReceiveMsg(ErrorMessageScene.AutoAssignError);
                var autoAssociateHelper = new AutoAssociateHelper(Associate,
                    (isBusy) =>
                    {
                        IsBusy = isBusy;
                        ManualAssociateButtonVisibility = DataCache.Instance.GetSelectsCacheData().Any(item => !item.IsOnline) ? Visibility.Visible : Visibility.Collapsed;
                        AutoAssociateButtonVisibility = DataCache.Instance.GetSelectsCacheData().Any(item => !item.IsOnline && item.DeviceSourceType != DeviceSourceType.Manual) ? Visibility.Visible : Visibility.Collapsed;
                        if (!IsBusy)
                        {
                            TruckErrorMessageUnity.Instance.StopReceiveMsg(10000);

                        }

                    });
                IsBusy = true;
                autoAssociateHelper.Associate();

            });

            // Opens the manual association dialog as a modal window. It calls back into the list
            // overload of Associate with the chosen pairs.
            ManualAssociateCommand = new RelayCommand(() =>
            {
                var manual = new ManualAssociate(Associate);
                manual.ShowDialog();
            });

            // Before Apply All opens, the XT devices in a cloned selection are checked. For each,
            // the first product with a remote plugin is asked for the disk clear-request
            // parameter. If any returns true, the user must confirm, and answering No cancels the
            // command.
            ApplyAllCommand = new RelayCommand(() =>
            {

                #region Verify whether the action exist in the ccdp device.
                if (DataCache.Instance.CloneSelectDatas(true)
                .Where(d => d.CustomDeviceType == DeviceType.XT && d.Products.Any(p => p.Plugin != null && p.Plugin.RemotePlugin != null))
                .Select(xtDevice => xtDevice.Products.First(p => p.Plugin != null && p.Plugin.RemotePlugin != null).Plugin.RemotePlugin.GetParameterValue("/status/disks/video/clearrequest").ToBoolean())
                .Any(clearDiskActivatedParameterValue => clearDiskActivatedParameterValue))
                    if (!MessageBoxManager.ShowWarning("Clear disks will be performed on the multicam devices. Are you sure you want to continue?", MessageBoxButton.YesNo))
                        return;
                #endregion

                // A new window is created when there is none or when the stored one reports
                // IsInitialized. Otherwise the stored window is shown again.
                if (ApplyAllWindow == null || ApplyAllWindow.IsInitialized)
                {
                    ApplyAllWindow = new PopWindow.ApplyAll();
                    ApplyAllWindow.ShowDialog();
                }
                else
                {
                    ApplyAllWindow.ShowDialog();
                }
            });

            // Lets the user pick a .tm configuration file and passes its path to
            // ShowWizardQuestionAction. That action is called without a null check, so it must be
            // set before this command runs.
            ImportCommand = new RelayCommand(() =>
           {
               var dialog = new OpenFileDialog()
               {
                   Title = "Open File",
                   Filter = "Truck Manager Config Files|*.tm",
                   FileName = string.Empty,
                   FilterIndex = 1,
                   RestoreDirectory = true,
                   DefaultExt = ".tm"
               };
               if (dialog.ShowDialog() == DialogResult.OK)
               {
                   ConfigurationActions.ShowWizardQuestionAction(dialog.FileName);
               }
           });

            // With a known LoadDataPath, saving exports straight to that file with no dialog. With
            // no path and no loaded data, it falls back to the Export dialog. With loaded data but
            // no path, it does nothing.
            SaveCommand = new RelayCommand(() =>
                {
                    var isLoadData = WizardDataCache.Instance.GetWizardData().isLoadData;
                    if ((!string.IsNullOrEmpty(ConfigHistoryUnity.LoadDataPath)) | isLoadData)
                    {
                        //When load data from history, it will save data in available path default...
                        if (!string.IsNullOrEmpty(ConfigHistoryUnity.LoadDataPath))
                        {
                            Export(ConfigHistoryUnity.LoadDataPath);
                        }
                    }
                    else
                    {
                        ExportCommand.Execute(null);
                    }
                });

            // Suggests the wizard's default configuration name with a .tm extension. An empty file
            // name from the dialog is ignored.
            ExportCommand = new RelayCommand(() =>
            {
                var dialog = new SaveFileDialog()
                {
                    InitialDirectory = _desktopDir,
                    Filter = "Truck Manager Config Files|*.tm",
                    Title = _csvTitle,
                    FileName = WizardDataCache.Instance.DefaultConfigName + ".tm"
                };
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    if (string.IsNullOrEmpty(dialog.FileName))
                    {
                        return;
                    }
                    Export(dialog.FileName);
                }

            });

            // The CSV is parsed first. ImportFromCsv only reports failures in a message box, so
            // the steps that follow run whether or not data was loaded. When the edit-window
            // action is set, the keep-alive timer is stopped and the device cache is cleared
            // before the wizard edit window opens.
            ImportFromCsvCommand = new RelayCommand(() =>
            {
                var dialog = new OpenFileDialog()
                {
                    InitialDirectory = _desktopDir,
                    Filter = _csvFilter,
                    Title = _csvTitle,
                    FileName = WizardDataCache.Instance.DefaultConfigName + ".csv"
                };
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    if (string.IsNullOrWhiteSpace(dialog.FileName))
                    {
                        return;
                    }
                    ImportFromCsv(dialog.FileName);
                    if (ConfigurationActions.ShowWizardEditwindowAction != null)
                    {
                        ConfigurationActions.NotifyTimerAction(false);
                        DataCache.Instance.ClearCacheList();
                        ConfigurationActions.ShowWizardEditwindowAction();
                    }
                }

            });

            // Suggests the default configuration name with a .csv extension. ExportToCsv reports
            // the outcome in a message box.
            ExportToCsvCommand = new RelayCommand(() =>
            {
                var dialog = new SaveFileDialog()
                {
                    InitialDirectory = _desktopDir,
                    Filter = _csvFilter,
                    Title = _csvTitle,
                    FileName = WizardDataCache.Instance.DefaultConfigName + ".csv"
                };
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    if (string.IsNullOrEmpty(dialog.FileName))
                    {
                        return;
                    }
                    ExportToCsv(dialog.FileName);
                }

            });

            // Uploads a keywords file to every selected XT device. The name length is checked
            // first, then the file content through FtpClientHelper, and either failure shows an
            // error and stops. Each device's upload is queued separately at Background priority,
            // so the dispatcher can handle other work between uploads.
            UploadKeywordFileCommand = new RelayCommand(() =>
            {
                var dialog = new OpenFileDialog()
                {
                    InitialDirectory = _desktopDir,
                    Filter = _kewWordFilter,
                    Title = _keywordTitle
                };
                if (dialog.ShowDialog() != DialogResult.OK)
                {
                    return;
                }
                var filePath = dialog.FileName;

                if (dialog.SafeFileName != null && (dialog.SafeFileName.Length - _extensionLength) > _lengthOfKeywordsFileNameMax)
                {
                    MessageBoxManager.ShowError($"The maximum length for the name of a keywords file is {_lengthOfKeywordsFileNameMax} characters. Please rename the file and try again.");
                    return;
                }

                if (!FtpClientHelper.Instance.CheckKeywordsFileContent(filePath))
                {
                    MessageBoxManager.ShowError("It seems that the keywords file contains some errors. Please check that the file respects the following rules:\n\tEach line has to contain only one keyword.\n\tA keyword has to be written this way: 'xx = keyword' where 'xx' is a number between 1 and 200.\n\tTwo keywords cannot have the same number.\n\tThe maximum length of a keyword is 12 characters.\n\tOnly alphabetic and numeric characters (plus underscores and whitespaces) can be used for a keyword. Accentuated and special characters are not allowed.\n\tThe file can contain up to 200 keywords maximum.");
                    return;
                }

                foreach (var device in DataCache.Instance.GetSelectsCacheData().Where(d => d.CustomDeviceType == DeviceType.XT))
                {
                    Dispatcher.BeginInvoke(DispatcherPriority.Background, (Action)(() => UploadKeywordFile(device, filePath)));
                }
            });

            // Stops keep-alive, clears the device cache and opens the wizard edit window. It calls
            // NotifyTimerAction without a null check, and Dispose sets it to null.
            EditConfigCommand = new RelayCommand(() =>
            {
                if (ConfigurationActions.ShowWizardEditwindowAction != null)
                {
                    ConfigurationActions.NotifyTimerAction(false);
                    DataCache.Instance.ClearCacheList();
                    ConfigurationActions.ShowWizardEditwindowAction();
                }
            });

            // The found errors are stored in CheckErrorViewModel's static SelectedList, which the
            // error dialog reads. An empty result shows an information box instead.
            CheckConfigCommand = new RelayCommand(() =>
            {
                CheckErrorViewModel.SelectedList = ConfigCheckUnity.Instance.CheckAllDeviceConfig();
                if (CheckErrorViewModel.SelectedList.Any())
                {
                    var checkError = new CheckError();
                    checkError.ShowDialog();
                }
                else
                {
                    MessageBoxManager.ShowInfo("No errors have been detected by Truck Manager.", MessageBoxButton.OK);
                }
            });

            // Like EditConfigCommand, but it also removes the naming engine's temporary data and
            // opens the wizard with true.
            NewConfigCommand = new RelayCommand(() =>
            {
                if (ConfigurationActions.ShowWizardwindowAction != null)
                {
                    ConfigurationActions.NotifyTimerAction(false);
                    DataCache.Instance.ClearCacheList();
                    NameEnginesUnity.RemoveTemp();
                    ConfigurationActions.ShowWizardwindowAction(true);
                }
            });

            // Toggles the right panel and uses an exact width of 0 as the collapsed state.
            // Reopening restores each panel's TempGridLength and takes the main width from the
            // selected panel. Collapsing first saves each panel's GridLength into TempGridLength
            // and then sets it to 0. Example: a panel 520 wide is saved as 520 on collapse and
            // comes back as 520 on reopen.
            RightPanelCommand = new RelayCommand(() =>
            {
                try
                {
                    if (RightGridLenth.Value.Equals(0))
                    {
                        MinWidth = 480;
                        CollectionUserControls.Select(GetRightViewModelBase).ForEach(item =>
                            {
                                item.GridLength = item.TempGridLength;
                            });
                        var viewModelBase = GetRightViewModelBase(SelectItemControl);
                        if (viewModelBase != null && viewModelBase.RightPanelCommand != null)
                        {
                            viewModelBase.GridSplitDragCompleted();
                            RightGridLenth = new GridLength(viewModelBase.TempGridLength.Value);
                        }
                        ToggleChecked = false;
                    }
                    else
                    {
                        MinWidth = 0;
                        RightGridLenth = new GridLength(0);
                        CollectionUserControls.Select(GetRightViewModelBase).ForEach(item =>
                            {
                                item.TempGridLength = item.GridLength;
                                item.GridLength = RightGridLenth;
                            });
                        var viewModelBase = GetRightViewModelBase(SelectItemControl);
                        if (viewModelBase != null && viewModelBase.RightPanelCommand != null)
                        {
                            viewModelBase.GridSplitDragStarted();
                            // Besides the general 0 set in the loop, the selected panel also gets
                            // the zero width after it is told a drag started.
                            viewModelBase.GridLength = RightGridLenth;
                        }
                        ToggleChecked = true;
                    }
                }
                catch (Exception e)
                {
                    Logger.Error("TruckManager.log", "RightPanelCommand command error[product]", e);
                }
            });

            // After the user confirms, the menu's command is sent on a background task to every
            // product of the same type on every online device. Each product's failure is logged
            // and reported through ExceptionMessageUnity, and the loop continues with the next
            // product.
            ExecuteCustomCommand = new RelayCommand<MenuCommand>(obj =>
                {
                    if (obj != null && MessageBoxManager.Show(string.Format("The action {0} will be performed on every {1}. Continue?", obj.Text, obj.Product.ProductType),
                                                              obj.Text, MessageBoxImage.Asterisk,
                                                              MessageBoxButton.OKCancel))
                    {
                        Task.Factory.StartNew(() =>
                        {
                            foreach (var data in DataCache.Instance.GetSelectsCacheData().Where(x => x.IsOnline))
                            {
                                data.Products.ForEach(item =>
                                {
                                    try
                                    {
                                        if (item.ProductType.Equals(obj.Product.ProductType))
                                        {
                                            item.Plugin.RemotePlugin.ExecuteCustomCommand(new CustomCommand(obj.Command, obj.Text));
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        Logger.Error("TruckManager.log", "ExecuteCustomCommand command error[product]", e);
                                        ExceptionMessageUnity.DealWithPluginExceptionAction(Dispatcher, data, e,
                                                                                            "ExecuteCustomCommand");
                                    }
                                });
                            }
                        });
                    }
                });

            // Runs only for the top-level setup menu item that raised the event. The first pass
            // adds custom-command submenus for the products of the selected device. The second
            // pass looks only at submenus with a Tag, which UpdateSetupCustomCommands adds. It
            // removes those whose product the selected device lacks and enables the rest only when
            // a device with that product is online.
            OpenSetupMenu = new RelayCommand<RoutedEventArgs>(ev =>
                {
                    var menuItem = ev.Source as MenuItem;
                    if (menuItem == null || menuItem.Role != MenuItemRole.TopLevelHeader) return;
                    var selectedDeviceGuid = GetSelectedDeviceGuid();
                    var selectedDevices = DataCache.Instance.GetSelectsCacheData().Where(s => s.DeviceGuid == selectedDeviceGuid).Select(s => s).ToList();
                    foreach (var dc in selectedDevices)
                    {
                        foreach (var product in dc.Products)
                        {
                            try
                            {
                                UpdateSetupCustomCommands(product, menuItem);
                            }
                            catch (Exception e)
                            {
                                Logger.Error("TruckManager.log", "Update Setup Custom command error[product]", e);
                            }
                        }
                    }

                    // Items are collected first and removed after the loop because menuItem.Items
                    // cannot change while it is being enumerated.
                    var itemRemove = new List<MenuItem>();
                    foreach (MenuItem productMenuItem in menuItem.Items.OfType<MenuItem>())
                    {
                        var devicesWithProduct = selectedDevices.Where(device => device.Products.Any(product => product.ProductType.Equals(productMenuItem.Header.ToString(), StringComparison.CurrentCultureIgnoreCase))).ToList();

                        //Initial state
                        if (productMenuItem.Tag != null)
                        {
                            if (!devicesWithProduct.Any())
                            {
                                itemRemove.Add(productMenuItem);
                            }
                            else
                            {
                                productMenuItem.IsEnabled = devicesWithProduct.Any(device => device.IsOnline);
                            }
                        }
                    }

                    itemRemove.ForEach(item => menuItem.Items.Remove(item));
                    itemRemove.Clear();
                });

            ListBoxOnLoaded = new RelayCommand<RoutedEventArgs>(ListBox_Loaded);
            ItemDragOver = new RelayCommand<DragEventArgs>(ListBox_ItemDragOver);
            ItemPreviewMouseDown = new RelayCommand(ListBox_ItemPreviewMouseDown);
            #region ConfigListAction

            ModeSelectionChangedCommand = new RelayCommand(SwitchMode);
            #endregion

            DeployDiscoveryServiceCommand = new RelayCommand(() =>
            {
                    var deployWindow = new DeployDiscoveryServiceWindow();
                    deployWindow.ShowDialog();
            });
        }

        private string GetSelectedDeviceGuid()
        {
            // In thumbnail mode the selected control is used; with none selected no device is. In
            // flat mode the flat selection is used.
            if (ThrumbVisibility == Visibility.Visible)
            {
                return _selectItemControl == null ? string.Empty : ((WidgetViewModelBase)_selectItemControl.DataContext).WidgetData.DeviceGuid;

            }
            if (SelectedCommonData != null)
            {
                return SelectedCommonData.WidgetData.DeviceGuid;
            }
            return string.Empty;
        }

        protected static string GetDeviceNetName(CommonData device)
        {
            // Returns an empty name for devices that are not CCDP, or that have no product with a
            // loaded plugin. Otherwise it reads the name from the first such product's plugin.
            if (device.CustomDeviceType != DeviceType.XT || device.Products == null || device.Products.Count == 0)
                return string.Empty;

            return device.Products.FirstOrDefault(p => p.Plugin != null)?.Plugin.RemotePlugin.GetParameterValue("/network/sdti/name") ?? string.Empty;
        }

        /// <summary>
        /// Every failure shows a message whose retry action calls this method again with the same
        /// arguments. The message object passed to that action is given back as previousMessage on
        /// the next attempt. An offline device fails before any FTP call. An existing file instead
        /// gets an overwrite prompt whose action retries with overWrite set to true.
        /// </summary>
        private void UploadKeywordFile(CommonData device, string filePath, bool overWrite = false, IMessage previousMessage = null)
        {
            if (!device.IsOnline)
            {
                _messagesService.ShowErrorMessage(device.DeviceType, device.HostName, GetDeviceNetName(device), $"The device '{device.HostName}' is offline", retryAction => UploadKeywordFile(device, filePath, overWrite, retryAction), previousMessage);
                return;
            }

            var fileName = Path.GetFileName(filePath);
            var deviceNetName = GetDeviceNetName(device);
            try
            {
                FtpClientHelper.Instance.UploadFile(device, filePath, overWrite);
                _messagesService.ShowSuccessMessage(device.DeviceType, device.HostName, deviceNetName, $"Keywords file {fileName} successfully uploaded", previousMessage);
            }
            catch (MissingFTPDirectoryException ex)
            {
                _messagesService.ShowErrorMessage(device.DeviceType, device.HostName, deviceNetName, ex.Message, retryAction => UploadKeywordFile(device, filePath, overWrite, retryAction), previousMessage);
                Logger.Error("TruckManager.log", ex.Message, ex);
            }
            catch (FileExistsException)
            {
                _messagesService.ShowOverWriteMessage(device.DeviceType, device.HostName, deviceNetName, $"The device '{device.HostName}' already has a file with the name '{fileName}'. Would you like to overwrite it?", retryAction => UploadKeywordFile(device, filePath, true, retryAction), previousMessage);
            }
            catch (Exception ex)
            {
                var deviceString = $"An error occured during the upload of the file '{filePath}' on the device '{device.HostName}' : {ex.Message}";
                Logger.Error("TruckManager.log", deviceString, ex);
                _messagesService.ShowErrorMessage(device.DeviceType, device.HostName, deviceNetName, deviceString, retryAction => UploadKeywordFile(device, filePath, overWrite, retryAction), previousMessage);
            }
        }

        /// <summary>
        /// Controls whose DataContext is not a WidgetViewModelBase resolve to null and are ignored
        /// by the other overload.
        /// </summary>
        private void SetDataParm(FrameworkElement userControl, bool isVisible)
        {
            if (userControl == null)
            {
                return;
            }
            var viewModel = userControl.DataContext as WidgetViewModelBase;
            SetDataParm(viewModel, isVisible);
        }
        /// <summary>
        /// The background part first updates the device's available IP. Data loaded from a config
        /// file is imported from the saved package. Otherwise the device is pinged for 200 ms, and
        /// the plugin download is tried even when the ping fails. The continuation runs whether or
        /// not the task failed, and creates or updates the control on the UI thread. The
        /// surrounding try only covers starting the task.
        /// </summary>
        private void Instance_DataChanged(CommonData data)
        {

            try
            {
                var task = Task.Factory.StartNew(() =>
                {
                    DataCache.Instance.UpdateOneAvailableIP(data);
                    if (data.IsLoadConfigData)
                    {
                        SaveConfigUnity.Instance.Import(data);
                    }
                    else
                    {
                        var redownloadIfEmpty = false;
                        // The ping error is queued only for an online device with no plugin
                        // already present locally. The flag then stops a second message about the
                        // failed download for the same device.
                        if (!PingUnity.Instance.Ping(data.SourceNicDto.IPAddress, 200) && !LoadPluginUnity.CheckPluginExist(data) && data.IsOnline)
                        {
                            Logger.Error("TruckManager.log", "Truck manager is failed to ping the device, please check the device’s network settings." + data.HostName);
                            TruckErrorMessageUnity.Instance.AddErrorMsg(new CommonMessageModel()
                            {
                                Data = data,
                                Message =
                                    "Truck manager did not succeed to download plugin, please check the device’s network settings."
                            });


                            redownloadIfEmpty = true;
                        }
                        if (FtpClientHelper.Instance.DownloadPlugin(data))
                        {
                            // Download success
                            Logger.Info("TruckManager.log", "Download sucesss, hostName:" + data.HostName + "  Online deivce:" + data.IsOnline);
                            LoadPluginUnity.LoadPlugin(data);
                        }
                        else
                        {
                            // Download error 
                            Logger.Error("TruckManager.log", "Download error, hostName:" + data.HostName + "  Online deivce:" + data.IsOnline);
                            if ((data.ViewPanel != null) && !redownloadIfEmpty)
                            {
                                TruckErrorMessageUnity.Instance.AddErrorMsg(new CommonMessageModel()
                                {
                                    Data = data,
                                    Message =
                                        "Truck manager did not succeed to download plugin, please check the device’s network settings and Ftp service. "
                                });
                            }
                        }
                    }
                }).ContinueWith(item =>
                {
                    Logger.Info("TruckManager.log", "data changed and create control ,hostName:" + data.HostName);
                    Extension.CheckBeginInvokeOnUI(Dispatcher, new Action(() =>
                    {
                        CreateOrUpdateControl(data);
                    }));
                });

                // The stored task is the continuation, so waiting on _tasks waits until the
                // control creation has been posted to the UI thread.
                _tasks.Add(task);

            }
            catch (Exception e)
            {
                Logger.Error("TruckManager.log", "data changed and create control error", e);
            }
        }

        /// <summary>
        /// Adds a submenu with the product's custom commands under the setup menu. Products without
        /// a plugin or without custom entries are skipped, as is a product type equal to the top
        /// header's text. The Tag holds the product type and marks the submenu as added here, which
        /// OpenSetupMenu and the dispose handler rely on.
        /// </summary>
        private void UpdateSetupCustomCommands(Product product, MenuItem menuItem)
        {
            if (product.Plugin == null) return;

            var list = MenuCommand.GetSetupCustomList(product);
            if (list.Count <= 0) return;
            var setupCustomCommand = new SetupCustomCommand() { MenuList = list, Plugin = product.Plugin, ProductTypeName = product.ProductType, ProductVersion = product.ProductVersion };
            if (setupCustomCommand.ProductTypeName.Equals(menuItem.Header.ToString())) return;

            try
            {
                // This query is lazy and is evaluated again at each Any call against the current
                // menu items. The new item is added only after the loop, so the result stays the
                // same throughout this call.
                var existingProductMenus = menuItem.Items.OfType<MenuItem>().Where(
                    obj => obj.Header.ToString().Equals(product.ProductType));

                var item = new MenuItem { Header = setupCustomCommand.ProductTypeName, Tag = product.ProductType };
                setupCustomCommand.MenuList.ForEach(x =>
                {
                    var childItem = new MenuItem { Header = x.Text, Command = ExecuteCustomCommand, CommandParameter = x };
                    if (!existingProductMenus.Any())
                    {
                        item.Items.Add(childItem);
                    }
                    else
                    {
                        var menuItems = menuItem.Items.OfType<MenuItem>();
                        foreach (var m in menuItems)
                        {
                            if (m.Header.ToString().Equals(product.ProductType))
                            {
                                // An existing submenu gets only commands whose text it does not
                                // already have. Matching is by displayed text, so two commands
                                // with the same text keep only the first.
                                var isNewCommand = m.Items.OfType<MenuItem>().All(existingChild => !existingChild.Header.ToString().Equals(x.Text));
                                if (!isNewCommand)
                                {
                                    break;
                                }
                                m.Items.Add(childItem);
                                break;
                            }
                        }

                    }
                });

                //add product
                if (!existingProductMenus.Any())
                {
                    menuItem.Items.Add(item);
                }
            }
            catch (Exception e)
            {
                Logger.Error("TruckManager.log", "SetTMSetupCustomCommand when add menu, Catch Exception:", e);
            }


            //remove setup custom menu Info 
            product.Plugin.PluginDisposeHandler += (o, plugin) =>
            {
                Extension.CheckBeginInvokeOnUI(Dispatcher, new Action(() =>
                {
                    try
                    {
                        var itemRemove = new List<MenuItem>();
                        itemRemove.AddRange(menuItem.Items.OfType<MenuItem>().Where(item => item.Tag != null && plugin.ProductType.Equals(item.Tag.ToString())));
                        //find the setup custom command item which need to be removed 
                        itemRemove.ForEach(item =>
                        {

                            // The submenu is removed only when no cached device, selected or not,
                            // still has a product of that type. The type may still be in use after
                            // one plugin is disposed.
                            if (!DataCache.Instance.GetCacheDatas().Any(commonData => commonData.Products.Any(obj => obj.ProductType.Equals(item.Tag.ToString()))))
                            {

                                item.Items.Clear();
                                menuItem.Items.Remove(item);
                            }

                        });
                        itemRemove.Clear();
                    }
                    catch (Exception e)
                    {
                        Logger.Error("TruckManager.log", "PluginDisposeHandler when remove menu ,  catch exception:", e);
                    }

                }));
            };
        }

        /// <summary>
        /// On the UI thread the device's control is found, its view model disposed and the control
        /// removed. View is cleared only when no control is left. A device without a control is
        /// ignored.
        /// </summary>
        private void UnInstance_DataChanged(CommonData data)
        {
            Extension.CheckBeginInvokeOnUI(Dispatcher, new Action(() =>
            {
                try
                {
                    var userControl = GetDevice(data.DeviceGuid);
                    if (userControl == null)
                    {
                        return;
                    }
                    var viewData = GetWidgetViewModelBase(data);
                    if (viewData != null)
                    {
                        viewData.Dispose();
                    }
                    CollectionUserControls.Remove(userControl);
                    if (CollectionUserControls.Count <= 0)
                    {
                        View = null;
                    }
                }
                catch (Exception e)
                {
                    Logger.Error("TruckManager.log", "data changed and dispose control error", e);
                }
            }));
        }

        /// <summary>
        /// Returns the first control whose Tag's DeviceGuid equals guid, or null. guid must not be
        /// null, and every Tag must be a CommonData because it is cast directly.
        /// </summary>
        private UserControl GetDevice(string guid)
        {
            return CollectionUserControls.Select(userControl => new
            {
                userControl,
                dataInfo = (CommonData)userControl.Tag
            }).Select(@t => new
            {
                @t,
                deviceguid = @t.dataInfo.DeviceGuid
            }).Where(@t => guid.Equals(@t.deviceguid)).Select(@t => @t.t.userControl).FirstOrDefault();
        }

        private void ImportFromCsv(string fileName)
        {
            string message;
            // CsvHelper returns null and fills message when the file cannot be read. Otherwise the
            // parsed wizard data is passed to LoadWizardDataAction.
            var wizardData = new CsvHelper(Dispatcher).ImportFromCsv(fileName, out message);
            if (wizardData == null)
            {
                MessageBoxManager.ShowError(message);
            }
            else
            {
                ConfigurationActions.LoadWizardDataAction(wizardData);
            }



        }

        /// <summary>
        /// Exports a clone of the selected devices. With no device selected it returns without a
        /// message. Otherwise CsvHelper's message is shown as information or as an error depending
        /// on the result.
        /// </summary>
        private void ExportToCsv(string fileName)
        {
            var commonDatas = DataCache.Instance.CloneSelectDatas(true);
            if (commonDatas.Count <= 0)
            {
                return;
            }
            string message;
            var result = new CsvHelper(Dispatcher).ExportToCsv(commonDatas, fileName, out message);
            if (result)
            {
                MessageBoxManager.ShowInfo(message, MessageBoxButton.OK);
            }
            else
            {
                MessageBoxManager.ShowError(message);
            }


        }


        /// <summary>
        /// LoadDataPath is set before the export is queued, so later Save commands target this file
        /// even if the export fails. On the UI thread the configuration is saved, an existing file
        /// at that path is deleted, and the package is zipped. Success is shown only when Zip
        /// returns true, but the history entry is written either way. Exceptions are logged.
        /// </summary>
        private void Export(string packageName)
        {
            List<CommonData> commonDatas = DataCache.Instance.CloneSelectDatas(true);
            if (commonDatas.Count <= 0)
            {
                return;
            }
            ConfigHistoryUnity.LoadDataPath = packageName;
            Extension.CheckBeginInvokeOnUI(Dispatcher, new Action(() =>
             {
                 try
                 {
                     SaveConfigUnity.Instance.SaveConfig(commonDatas);

                     if (File.Exists(packageName))
                     {
                         File.Delete(packageName);
                     }

                     if (SaveConfigUnity.Instance.Zip(packageName))
                     {
                         MessageBoxManager.ShowInfo("Export Successfully", MessageBoxButton.OK);
                     }
                     ConfigHistoryUnity.UpdateOneConfigHistory(new ConfigFileInfo()
                     {
                         ConfigName = Path.GetFileName(packageName),
                         ConfigPath = packageName,
                     });
                 }
                 catch (Exception e)
                 {
                     Logger.Info("TruckManager.log", "Export error", e);
                 }

             }));
        }

        /// <summary>
        /// Stops the timer for the pass and clears the discovery cache. It then handles the
        /// selected devices one at a time, 200 ms apart. Each device adds exactly one to count,
        /// either right away or from its probe callback. The thread then polls every 2 seconds
        /// until count equals the device total, and restarts the timer whether or not the pass
        /// threw.
        /// </summary>
        private void _timerKeepAlive_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            Logger.Info("KeepAlive.log", "[MonitorDevice]_timerKeepAlive Stop");
            _timerKeepAlive.Stop();
            try
            {
                Logger.Info("KeepAlive.log", "[MonitorDevice]Begin keep alive");
                DiscoveryUnity.ClearDiscoveryCache();
                // A one-element array holds the counter that the probe callbacks increment from
                // their own threads.
                int[] count = { 0 };
                var datas = DataCache.Instance.GetSelectsCacheData();

                foreach (var data in datas)
                {
                    Thread.Sleep(200);
                    // Entries loaded from a config file, and entries added by hand,
                    // are only counted here. Their state is not probed in this branch.
                    if (data.IsLoadConfigData || data.DeviceSourceType == DeviceSourceType.Manual)
                    {
                        count[0]++;
                        continue;
                    }
                    if (data.DeviceSourceType == DeviceSourceType.Reach)
                    {
                        // Reach devices try their NICs in order with a 1000 ms ping each, and the
                        // first one that answers is probed. If none answers, the device is counted
                        // at once and its online state is refreshed from discovery.
                        var ipDto = data.HostNicDtos.FirstOrDefault(item => PingUnity.Instance.Ping(item.IPAddress, 1000));
                        if (ipDto != null)
                        {
                            // A probe that cannot start never calls back, so it is counted here.
                            if (!DiscoveryUnity.KeepAliveReachClient(ipDto.IPAddress, data.DeviceGuid, data.HostName, obj =>
                                {
                                    count[0]++;
                                    Extension.CheckBeginInvokeOnUI(Dispatcher, new Action(() =>
                                        {
                                            RefreshDeviceOnline(data);
                                        }));

                                }))
                            {
                                count[0]++;
                            }
                        }
                        else
                        {
                            count[0]++;
                            var currentData = data;
                            Extension.CheckBeginInvokeOnUI(Dispatcher, new Action(() =>
                            {
                                RefreshDeviceOnline(currentData);
                            }));
                        }
                        continue;
                    }
                    // Other devices are probed by the MAC address of their source NIC. A probe
                    // that cannot start is counted immediately, since its callback will never run.
                    if (!DiscoveryUnity.KeepAliveRefreshClient(data.SourceNicDto.MACAddress, data.DeviceGuid, data.HostName, (obj) =>
                        {
                            count[0]++;
                            Extension.CheckBeginInvokeOnUI(Dispatcher, new Action(() =>
                                {
                                    RefreshDeviceOnline(data);
                                }));

                        }))
                    {
                        count[0]++;
                    }
                }
                // Example with three devices: one manual counts at once, one probe that could not
                // start counts at once, one probe counts when it calls back. The loop ends at 3.
                // The wait ends only when every device has been counted.
                var dataCount = datas.Count;
                if (dataCount > 0)
                {
                    while (count[0] < dataCount)
                    {
                        Thread.Sleep(2000);
                    }
                }
                Logger.Info("KeepAlive.log", "[MonitorDevice]End keep alive");
                _timerKeepAlive.Start();
                Logger.Info("KeepAlive.log", "[MonitorDevice]_timerKeepAlive Start");
            }
            catch (Exception ex)
            {
                Logger.Error("KeepAlive.log", "Refresh data error", ex);
                _timerKeepAlive.Start();
                Logger.Info("KeepAlive.log", "[MonitorDevice]_timerKeepAlive start");
            }
        }

        /// <summary>
        /// Online state comes from the discovery results, except that devices loaded from a config
        /// file are always treated as offline. The widget is notified, both association buttons are
        /// recomputed and DataModifyCache refreshes that device's pending changes.
        /// </summary>
        private void RefreshDeviceOnline(CommonData dataInfo)
        {
            try
            {
                Logger.Info("KeepAlive.log", "[MonitorDevice]start RefreshDeviceOnline." + dataInfo.HostName);
                dataInfo.IsOnline = DiscoveryUnity.IsOnline(dataInfo.DeviceGuid);
                if (dataInfo.IsLoadConfigData)
                {
                    dataInfo.IsOnline = false;
                }
                var widgetViewModelBase = GetWidgetViewModelBase(dataInfo);
                if (widgetViewModelBase != null)
                {
                    widgetViewModelBase.SetIsOnline();
                }

                ManualAssociateButtonVisibility = DataCache.Instance.GetSelectsCacheData().Any(item => !item.IsOnline) ? Visibility.Visible : Visibility.Collapsed;
                AutoAssociateButtonVisibility = DataCache.Instance.GetSelectsCacheData().Any(item => !item.IsOnline && item.DeviceSourceType != DeviceSourceType.Manual) ? Visibility.Visible : Visibility.Collapsed;
                DataModifyCache.Instance.RefreshModifyData(dataInfo);
                Logger.Info("KeepAlive.log", "[MonitorDevice]end RefreshDeviceOnline." + dataInfo.HostName);
            }
            catch (Exception ex)
            {
                Logger.Error("KeepAlive.log", "Refresh device online error." + dataInfo.HostName, ex);
            }
        }


        private void OnErrorStateChanged(object sender, bool error)
        {
            // An error from one widget sets the flag. A cleared error rescans every widget's error
            // icon, so another widget's error keeps it set. The result is then passed on as the
            // enabled state for Apply All.
            _errorsInWidgets = error || CollectionUserControls.Select(userControl => (WidgetViewModelBase)userControl.DataContext).Any(viewModel => viewModel.ShowErrorIcon == Visibility.Visible);
            // This dispatch posts a call to SetApplyAllIsEnabled, which reads the online state and
            // posts to the dispatcher again before setting the button.
            Extension.CheckBeginInvokeOnUI(Dispatcher, new Action(() =>
            {
                SetApplyAllIsEnabled(!_errorsInWidgets);
            }));
        }

        /// <summary>
        /// Online state is set with the same rule as in RefreshDeviceOnline. A device without a
        /// control gets a new widget, an association handler and an error-state subscription, and
        /// the widget is added to the list. An existing control keeps its view panel: the old
        /// data's ViewPanel is copied onto the new data before it replaces the widget's data.
        /// </summary>
        private void CreateOrUpdateControl(CommonData dataInfo, bool isReInit = false)
        {
            try
            {


                dataInfo.IsOnline = DiscoveryUnity.IsOnline(dataInfo.DeviceGuid);
                if (dataInfo.IsLoadConfigData)
                {
                    dataInfo.IsOnline = false;
                }
                var userControl = GetDevice(dataInfo.DeviceGuid);
                if (userControl == null)
                {
                    userControl = WidgetHelper.CreateWidget(dataInfo, ResizeWindowUnity);
                    var viewModel = (WidgetViewModelBase)userControl.DataContext;
                    viewModel.WidgetData = dataInfo;
                    viewModel.InitViewPanel();
                    viewModel.AssociateHandler = (sender, data) =>
                    {
                        // After an association the control's Tag is replaced with the new data, so
                        // GetDevice and the sort find it by the associated device's guid.
                        userControl.Tag = data;
                        ManualAssociateButtonVisibility = DataCache.Instance.GetSelectsCacheData().Any(item => !item.IsOnline) ? Visibility.Visible : Visibility.Collapsed;
                        AutoAssociateButtonVisibility = DataCache.Instance.GetSelectsCacheData().Any(item => !item.IsOnline && item.DeviceSourceType != DeviceSourceType.Manual) ? Visibility.Visible : Visibility.Collapsed;
                    };
                    viewModel.ErrorStateChanged += OnErrorStateChanged;
                    CollectionUserControls.Add(userControl);
                }
                else
                {
                    var viewModel = (WidgetViewModelBase)userControl.DataContext;
                    dataInfo.ViewPanel = viewModel.WidgetData.ViewPanel;
                    viewModel.WidgetData = dataInfo;
                    viewModel.InitViewPanel();
                    if (isReInit)
                    {
                        viewModel.RightPanelViewModel.InitProduct();
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Info("TruckManager.log", "create control error", e);
            }
        }

        /// <summary>
        /// The list box can raise Loaded more than once. This flag limits the drag-and-drop
        /// registration to the first time.
        /// </summary>
        private bool _isReg = false;

        #region  drag



        /// <summary>
        /// The list box is registered both as provider and as consumer under the same
        /// "dataProvider" key, so it accepts drops only from its own items, as moves.
        /// </summary>
        private void ListBox_Loaded(RoutedEventArgs eventArgs)
        {
            if (_isReg)
            {
                return;
            }

            ListBox listBox = eventArgs.Source as ListBox;
            DataProviderBase<ListBox, ListBoxItem> dataProvider = new DataProviderBase<ListBox, ListBoxItem>("dataProvider", null, null, DragDropEffects.Move);
            DragDropLib.Reg(listBox, null, dataProvider);
            var consumer = new DataConsumerBase<ListBoxItem>(new[]
                {
                    "dataProvider"
                });
            consumer.Droped += dcLeft_Droped;
            DragDropLib.Reg(listBox, consumer);
            _isReg = true;
        }

        /// <summary>
        /// A drag counts only after the cursor moves more than 20 pixels on either axis from the
        /// mouse-down point. The target is the widget under the cursor, and the drop side depends
        /// on whether the cursor is in its left half. The insertion adorner is rebuilt on every
        /// drag-over so it follows the current target. Below the threshold, the drop is refused and
        /// any adorner is removed.
        /// </summary>
        private void ListBox_ItemDragOver(DragEventArgs e)
        {
            try
            {
                var currentMousePosition = Win32Api.Win32GetCursorPos();
                if (Math.Abs(currentMousePosition.X - mousedownPoint.X) > 20 || Math.Abs(currentMousePosition.Y - mousedownPoint.Y) > 20)
                {
                    e.Effects = DragDropEffects.Move;
                    targetControl = (UserControl)e.Source;

                    Point relativePos = e.GetPosition(targetControl);
                    IsInFirstHalf = relativePos.X < targetControl.ActualWidth / 2;

                    if (insertionAdorner == null)
                    {
                        this.insertionAdorner = new InsertionAdorner(targetControl, true, System.Windows.Documents.AdornerLayer.GetAdornerLayer(targetControl));
                    }
                    else
                    {
                        this.insertionAdorner.Detach();
                        this.insertionAdorner = null;
                        this.insertionAdorner = new InsertionAdorner(targetControl, true, System.Windows.Documents.AdornerLayer.GetAdornerLayer(targetControl));
                    }
                    insertionAdorner.IsInFirstHalf = IsInFirstHalf;
                    insertionAdorner.InvalidateVisual();
                }
                else
                {
                    e.Effects = DragDropEffects.None;

                    if (insertionAdorner != null)
                    {
                        this.insertionAdorner.Detach();
                    }
                    this.insertionAdorner = null;
                }
            }
            catch (Exception ex)
            {
                Logger.Error("TruckManager.log", "OnListBoxItemPreviewDragOver error.", ex);
            }
        }

        /// <summary>
        /// Records the cursor's screen position, which ListBox_ItemDragOver compares against for
        /// its 20-pixel threshold.
        /// </summary>
        private void ListBox_ItemPreviewMouseDown()
        {
            mousedownPoint = Win32Api.Win32GetCursorPos();
        }

        /// <summary>
        /// The dropped widget is removed before the target's index is read, so the index refers to
        /// the shortened list. Example: in [A,B,C,D], dropping A on C's right half removes A to
        /// give [B,C,D]. C is at index 1, plus 1 gives 2, and the result is [B,C,A,D]. OrderID is
        /// then renumbered from 1, and the post-load sort keeps that order. Drag state is cleared
        /// at the end in every case.
        /// </summary>
        private void dcLeft_Droped(object sender, ConsumerDropedEventArgs<ListBoxItem> e)
        {
            try
            {
                //Process the drop
                if (targetControl != null)
                {
                    UserControl droppedWidget = (UserControl)e.SourceObject.DataContext;
                    if (!droppedWidget.Equals(targetControl))
                    {
                        int currentWidgetIndex = CollectionUserControls.IndexOf(droppedWidget);
                        CollectionUserControls.RemoveAt(currentWidgetIndex);

                        int targetWidgetIndex = CollectionUserControls.IndexOf(targetControl);
                        if (IsInFirstHalf == false)
                        {
                            ++targetWidgetIndex;
                        }
                        CollectionUserControls.Insert(targetWidgetIndex, droppedWidget);
                        SelectItemControl = droppedWidget;
                    }
                    if (droppedWidget.Tag is CommonData)
                    {
                        for (var i = 0; i < CollectionUserControls.Count; i++)
                        {
                            var data = CollectionUserControls[i].Tag as CommonData;
                            if (data != null)
                            {
                                data.OrderID = i + 1;
                            }
                        }
                    }
                }
                targetControl = null;
                if (insertionAdorner != null)
                {
                    this.insertionAdorner.Detach();
                }
                this.insertionAdorner = null;
            }
            catch (Exception ex)
            {
                Logger.Error("TruckManager.log", "OnListBoxItemPreviewDrop error.", ex);
            }
        }



        //Adorner for the drag over
        private InsertionAdorner insertionAdorner = null;
        /// <summary>
        /// Set during drag-over from the cursor's position in the target. When it is false, the
        /// drop inserts after the target rather than before.
        /// </summary>
        private bool IsInFirstHalf;
        private Point mousedownPoint;
        private UserControl targetControl;
        #endregion

        /// <summary>
        /// The timer is stopped first so no keep-alive pass starts during teardown. Pending load
        /// tasks are forgotten, not awaited. The widget view models of all selected devices are
        /// disposed before the controls are cleared. Only the busy and timer actions are detached
        /// from ConfigurationActions; the other callbacks installed by InitEvent remain. Errors are
        /// logged.
        /// </summary>
        public void Dispose()
        {
            try
            {
                Logger.Info("Dispose.log", "Begin dispose");
                if (_timerKeepAlive != null)
                {
                    _timerKeepAlive.Stop();
                    _timerKeepAlive.Dispose();
                }
                _tasks.Clear();
                DataCache.Instance.GetSelectsCacheData().Select(GetWidgetViewModelBase).ForEach(
                    item =>
                    {
                        if (item != null)
                        {
                            item.Dispose();
                        }
                    });
                CollectionUserControls.Clear();
                View = null;
                ConfigurationActions.NotifyMainBusyAction = null;
                ConfigurationActions.NotifyTimerAction = null;
                ResizeWindowUnity.Dispose();
                Logger.Info("Dispose.log", "End dispose");
            }
            catch (Exception e)
            {
                Logger.Error("TruckManager.log", "Dispose error", e);

            }

        }


        /// <summary>
        /// Exposes MvvmLight's IsInDesignMode through the interface, which lets callers using
        /// IConfigurationMainViewModel check for design mode.
        /// </summary>
        bool IConfigurationMainViewModel.IsInDesignMode
        {
            get { return IsInDesignMode; }
        }
    }
}
