using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Truck.Controls.Common;
using Truck.Controls.Configuration;
using Truck.Model.Configuration;
using Truck.Model.Configuration.Wizard;
using Truck.Unity;
using Truck.Unity.Configuration.Data;
using Truck.Unity.Configuration.Lib;

namespace Truck.Main.Wizard
{
    /// <summary>
    /// ViewModel of the main interface of the wizard
    /// </summary>
    public class WizardViewModel : ViewModelBase, IDisposable
    {
        #region Property and Action, Command

        /// <summary>
        /// Properties from the main interface, and show in the parent interface
        /// </summary>
        public bool IsFromMainFrame { get; set; }

        /// <summary>
        /// Destruction of the interface action
        /// </summary>
        private Action _thisclosedAction;

        /// <summary>
        /// Properties of completion button
        /// </summary>
        private Visibility _finishButtonEnabled;

        /// <summary>
        /// Whether the interface is busy
        /// </summary>
        private bool _isBusy;

        /// <summary>
        /// Whether the user has the completion of the configuration
        /// </summary>
        private bool _isFinish;

        /// <summary>
        /// Whether the data is compilated or there is no data
        /// </summary>
        private bool _isNotError;

        /// <summary>
        /// Properties of the next step button
        /// </summary>
        private Visibility _nextButtonEnabled;

        /// <summary>
        /// Properties of the step button
        /// </summary>
        private Visibility _previousButtonEnabled;

        /// <summary>
        /// SelectIndex property
        /// </summary>
        private int _selectIndex;

        /// <summary>
        /// Minimum value of the SelectIndex property
        /// </summary>
        private readonly int _minIndex;

        /// <summary>
        /// Maximum value of the SelectIndex property
        /// </summary>
        private readonly int _maxIndex;

        /// <summary>
        /// SelectItem Property
        /// </summary>
        private TabItem _selectItem;

        /// <summary>
        /// New or Edit, handed to every page
        /// </summary>
        private readonly WizardNum _wizardNum = WizardNum.New;

        #endregion Property and Action, Command

        #region -- Constructive function --

        /// <summary>
        /// Constructor
        /// </summary>
        public WizardViewModel(Action closedAction)
        {
            // The wizard has five pages (devices, A/V, Ethernet, Xnet, summary), indexes 0 to 4;
            // the Finish button appears only on index 4.
            _minIndex = 0;
            _maxIndex = 4;
            // Assigning through the property runs SetButton, but IsNotError is still false here,
            // so the first page starts with Next and Previous hidden until a page reports its
            // state.
            SelectIndex = _minIndex;
            _thisclosedAction = closedAction;
            WizardData = new WizardData {isLoadData = false};
            InitCommand();
            // The notify timer is paused while the wizard is open and resumed on close only when
            // the wizard was not finished.
            if (ConfigurationActions.NotifyTimerAction != null)
                ConfigurationActions.NotifyTimerAction(false);
        }

        /// <summary>
        /// Edit wizard: the pages start from the given data (a copy of the session's) in Edit mode.
        /// </summary>
        public WizardViewModel(Action closedAction, WizardData wizardData) : this(closedAction)
        {
            WizardData = wizardData;
            _wizardNum = WizardNum.Edit;
            IsFromMainFrame = true;
        }

        #endregion -- Constructive function --

        #region -- Property --

        /// <summary>
        /// Properties of the step button
        /// </summary>
        public Visibility PreviousButtonEnabled
        {
            get => _previousButtonEnabled;

            set
            {
                _previousButtonEnabled = value;
                RaisePropertyChanged("PreviousButtonEnabled");
            }
        }

        /// <summary>
        /// Properties of the next step button
        /// </summary>
        public Visibility NextButtonEnabled
        {
            get => _nextButtonEnabled;

            set
            {
                _nextButtonEnabled = value;
                RaisePropertyChanged("NextButtonEnabled");
            }
        }

        /// <summary>
        /// Properties of completion button
        /// </summary>
        public Visibility FinishButtonEnabled
        {
            get => _finishButtonEnabled;

            set
            {
                _finishButtonEnabled = value;
                RaisePropertyChanged("FinishButtonEnabled");
            }
        }

        /// <summary>
        /// Whether the interface is busy
        /// </summary>
        public bool IsBusy
        {
            get => _isBusy;

            set
            {
                _isBusy = value;
                RaisePropertyChanged("IsBusy");
            }
        }

        /// <summary>
        /// Cancel command
        /// </summary>
        public ICommand CancelCommand { get; set; }

        /// <summary>
        /// Previous step button Command
        /// </summary>
        public ICommand PreviousCommand { get; set; }

        /// <summary>
        /// Next step button Command
        /// </summary>
        public ICommand NextCommand { get; set; }

        /// <summary>
        /// Finish the button Command
        /// </summary>
        public ICommand FinishCommand { get; set; }

        /// <summary>
        /// Destruction of command
        /// </summary>
        public ICommand ClosedCommand { get; set; }

        /// <summary>
        /// Get the currently selected subinterface
        /// </summary>
        public TabItem SelectItem
        {
            get => _selectItem;

            set
            {
                _selectItem = value;
                RaisePropertyChanged("SelectItem");
                // A null item is set during Dispose; returning here keeps InitData from running on
                // a page that is being torn down.
                if (_selectItem == null)
                    return;
                // The tab content must be a FrameworkElement whose DataContext is a
                // WizardViewModelBase, otherwise the cast throws.
                var obj = ((FrameworkElement) _selectItem.Content).DataContext;
                InitData(obj);
            }
        }

        public int SelectIndex
        {
            get => _selectIndex;

            set
            {
                // The value is clamped to the range _minIndex to _maxIndex, so Next on the last
                // page or Previous on the first leaves the index where it is. RaisePropertyChanged
                // still fires.
                _selectIndex = value;
                if (_selectIndex < _minIndex)
                    _selectIndex = _minIndex;
                if (_selectIndex > _maxIndex)
                    _selectIndex = _maxIndex;
                RaisePropertyChanged("SelectIndex");
                SetButton();
            }
        }

        private WizardData WizardData { get; set; }

        private bool IsNotError
        {
            get => _isNotError;

            set { _isNotError = value; }
        }

        #endregion -- Property --

        #region -- Released resource --

        /// <summary>
        /// Release of resources
        /// </summary>
        public void Dispose()
        {
            try
            {
                MainActions.Instance.WizardWindow = null;
                SelectItem = null;
                _thisclosedAction = null;
            }
            catch (Exception ex)
            {
                Logger.Error("TruckManager.log", "Dispose error", ex);
            }
        }

        #endregion -- Released resource --

        #region -- Private function --

        /// <summary>
        /// Set the button visibility
        /// </summary>
        private void SetButton()
        {
            // When the page has no error, Finish shows only on the last page and Next on every
            // other page.
            if (IsNotError)
            {
                FinishButtonEnabled = SelectIndex == _maxIndex ? Visibility.Visible : Visibility.Hidden;
                NextButtonEnabled = SelectIndex == _maxIndex ? Visibility.Hidden : Visibility.Visible;
                PreviousButtonEnabled = SelectIndex == _minIndex ? Visibility.Hidden : Visibility.Visible;
            }
            else
            {
                // This branch runs only when IsNotError is false, so Next is always hidden here
                // and Finish keeps its last value.
                NextButtonEnabled = IsNotError ? Visibility.Visible : Visibility.Hidden;
                PreviousButtonEnabled = SelectIndex == _minIndex ? Visibility.Hidden : Visibility.Visible;
            }
        }

        /// <summary>
        /// Initialize the data of the child interface
        /// </summary>
        /// <param name="obj">Subinterface</param>
        private void InitData(object obj)
        {
            try
            {
                if (obj == null)
                    return;
                var vm = (WizardViewModelBase) obj;
                // Every page shares the same WizardData instance, so settings entered on one page
                // can be seen by the next.
                vm.WizardData = WizardData;
                vm.BusyAction = b => { IsBusy = b; };
                vm.WizardNum = _wizardNum;

                // The handler is attached only while the event is still null, so revisiting a page
                // does not add a second handler.
                if (vm.ErrorNotifyEvent == null)
                    vm.ErrorNotifyEvent += (sender, args) => { ActionHandel(args); };

                vm.InitData();
            }
            catch (Exception e)
            {
                Logger.Error("TruckManager.log", "InitData error", e);
            }
        }

        /// <summary>
        /// Wizard interface data error callback function
        /// </summary>
        /// <param name="args"></param>
        private void ActionHandel(CustomEventArgs args)
        {
            // The page reports whether its data is valid, and the buttons are updated at once.
            IsNotError = args.IsNotError;
            SetButton();
        }

        /// <summary>
        /// Get the data of the wizard
        /// </summary>
        private void SetData()
        {
            // This throws if no tab is selected, because _selectItem is dereferenced before
            // anything is checked.
            var obj = ((FrameworkElement) _selectItem.Content).DataContext;
            if (obj == null)
                return;
            ((WizardViewModelBase) obj).GetData();
        }

        /// <summary>
        /// Initialize the data of the command
        /// </summary>
        private void InitCommand()
        {
            // This runs when the window closes by any path, including after Finish, which sets
            // _isFinish so the unsaved-close cleanup is skipped.
            ClosedCommand = new RelayCommand(() =>
            {
                try
                {
                    if (FormatDataCache.UpdateFirstLevelAction != null)
                        FormatDataCache.UpdateFirstLevelAction();
                    // Dispose clears SelectItem and the close action before the rest runs, so none
                    // of the steps below may call _thisclosedAction.
                    Dispose();
                    if (!_isFinish)
                    {
                        NameEnginesUnity.Confirm();
                        if (ConfigurationActions.NotifyTimerAction != null)
                            ConfigurationActions.NotifyTimerAction(true);
                        NameEnginesUnity.Restore();
                        DataCache.Instance.ClearCacheList();
                        //Whether to open the main interface
                        if (!IsFromMainFrame)
                            MainActions.Instance.ShowWizardWelcomeAction();
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error("TruckManager.log", "ClosedCommand error", ex);
                }
            });

            CancelCommand = new RelayCommand(() =>
            {
                try
                {
                    if (FormatDataCache.UpdateFirstLevelAction != null)
                        FormatDataCache.UpdateFirstLevelAction();
                    NameEnginesUnity.Restore();
                    DataCache.Instance.ClearCacheList();
                    // This throws if Dispose has already cleared the action. The error is caught
                    // and logged.
                    _thisclosedAction();
                }
                catch (Exception ex)
                {
                    Logger.Error("TruckManager.log", "CancelCommand error", ex);
                }
            });

            NextCommand = new RelayCommand(() =>
            {
                try
                {
                    SetData();
                    // The current page's data is saved into WizardData before the index moves, so
                    // the next page sees it in its InitData.
                    SelectIndex++;
                 }
                catch (Exception ex)
                {
                    Logger.Error("TruckManager.log", "NextCommand error", ex);
                }
            });

            PreviousCommand = new RelayCommand(() =>
            {
                try
                {
                    // Going back is always allowed, so the error flag is reset before the index
                    // changes and SetButton runs.
                    IsNotError = true;
                    SetData();
                    SelectIndex--;
                }
                catch (Exception ex)
                {
                    Logger.Error("TruckManager.log", "PreviousCommand error", ex);
                }
            });

            FinishCommand = new RelayCommand(() =>
            {
                try
                {
                    if (IsNotError)
                    {
                        TruckErrorMessageUnity.Instance.StartReceiveMsg(ErrorMessageScene.NewConfigurationError);
                        // This must be set before the window closes, so that ClosedCommand does
                        // not restore the name engines or reopen the welcome window.
                        _isFinish = true;
                        //For export Config file
                        var path = FileUnity.ConfigurationPath;
                        WizardData.SaveJsonToFileInTM(path, "wizardData.dat");

                        //If manually clicking OK,Clear the Json to load last time
                        ConfigHistoryUnity.LoadDataPath = string.Empty;
                        // WizardData is dropped after every attempt, whether or not the load threw.
                        ShowWizardData(WizardData, () => WizardData = null);
                        //Turn off the Wizard interface
                        if (_thisclosedAction != null)
                            _thisclosedAction();
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error("TruckManager.log", "Finish of edit error", ex);
                }
            });
        }

        /// <summary>
        /// Makes wizardData the session's data and opens the main interface. Device registration
        /// runs off the UI thread while the main window shows busy; the busy flag is cleared inside
        /// the thread once every device is confirmed or registration fails, and loaded runs at the
        /// thread's end.
        /// </summary>
        internal static void ShowWizardData(WizardData wizardData, Action loaded)
        {
            WizardDataCache.Instance.SetWizardData(wizardData);
            FirstLevelUnity.SetFirstlevelSettingToPlugin(wizardData);
            //Open the main interface
            MainActions.Instance.ShowMainElementAction(true);
            ConfigurationActions.NotifyMainBusyAction(true);
            var registerThread = new Thread(() =>
            {
                try
                {
                    NameEnginesUnity.Clear();
                    DataCacheEvent.Instance.Dispose();
                    DataCache.Instance.ClearSelectCache();
                    DataModifyCache.Instance.ClearModifyDeviceList();
                    // Each selected device is added to the select cache and confirmed
                    // by family and host name, then one general Confirm runs after the
                    // loop.
                    wizardData.DeviceSelectList.ForEach(item =>
                    {
                        DataCache.Instance.AddSelectCacheData(item);
                        NameEnginesUnity.Confirm(item.DeviceFamily, item.HostName);
                    });
                    NameEnginesUnity.Confirm();
                    ConfigurationActions.NotifyMainBusyAction(false);
                    WizardDataCache.Instance.UpdateWizardDataToOtherModule();
                    DataCache.Instance.ClearCacheList();
                }
                catch (Exception e)
                {
                    Logger.Error("TruckManager.log", "Task.Factory.StartNew method error", e);
                    ConfigurationActions.NotifyMainBusyAction(false);
                }
                loaded?.Invoke();
            }) {Priority = ThreadPriority.Highest};
            registerThread.Start();
        }

        #endregion private function
    }
}
