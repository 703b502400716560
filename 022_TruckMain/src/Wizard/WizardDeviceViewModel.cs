/*
 * Drives the wizard page where the user chooses the devices for a setup, keeping an observable
 * list of WizardDeviceModel widgets. Devices enter the list from data-cache add events, from a
 * manual add by IP that pings and then reaches the device, and from an offline-device dialog;
 * cache remove events take them out again. Each item's IsChecked is kept in step with the
 * ListBox's SelectedItems once that list box has been captured on load. License rules hide the
 * list and block refresh under a non-official key and cap the number of checked XT devices.
 * GetData writes the checked items back to WizardData.DeviceSelectList, and callbacks from other
 * threads are marshalled onto the UI dispatcher first.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using GalaSoft.MvvmLight.Command;
using Lib.Base;
using Microsoft.Practices.ObjectBuilder2;
using Truck.Controls.Common;
using Truck.Controls.Common.Widget;
using Truck.Main.Wizard.Pages;
using Truck.Model.Configuration;
using Truck.Unity;
using Truck.Unity.Configuration.Data;
using Truck.Unity.Configuration.Discovery;
using Truck.Unity.Configuration.Lib;

namespace Truck.Main.Wizard
{
    public class WizardDeviceViewModel : WizardViewModelBase
    {
        #region Member

        private bool _refreshEnable = true;
        /// <summary>
        /// Tri-state summary of the list: true when all items are checked, false when none are,
        /// null when mixed; RefreshSelectionCheckboxStatus keeps it current.
        /// </summary>
        private bool? _deviceSelectionStatus = true;
        private ObservableCollection<WizardDeviceModel> _userControlsDisCover;
        private int _disCoverCount;
        /// <summary>
        /// Makes sure the automatic discovery in InitData starts only once; RefreshCommand also
        /// sets it.
        /// </summary>
        private bool isRefreshed = false;
        /// <summary>
        /// Captured on the first ListBoxLoadedCommand and null before that, which is why most paths
        /// test it before touching SelectedItems.
        /// </summary>
        private ListBox _listBox;
        /// <summary>
        /// UI dispatcher; event and discovery callbacks go through CheckBeginInvokeOnUI so list and
        /// selection changes happen on the UI thread.
        /// </summary>
        private readonly Dispatcher Dispatcher;

        private string _onlineIP;
        private bool _addDeviceEnable;
        private Visibility _deveviceListVisibility;
        private Visibility _limitedKeyTextVisibility;
        /// <summary>
        /// Per-category cap on offline devices, enforced by CanAddOfflineDevice.
        /// </summary>
        private const int MaxDeviceCount = 30;
        #endregion

        public WizardDeviceViewModel(Dispatcher dispatcher)
        {
            Dispatcher = dispatcher;

            // Cache add and remove events are forwarded to InitData(CommonData) and UnInitData;
            // Dispose releases these subscriptions through the DataCacheEvent dispose calls.
            DataCacheEvent.Instance.AddDataEvent += (sender, data) => { InitData(data); };
            DataCacheEvent.Instance.RemoveDataEvent += (sender, data) => { UnInitData(data); };

            InitCommand();
            // A non-official key hides the device list, shows the limited-license text and
            // disables adding; an official key does the reverse.
            if (XSecureUnity.instance.KeyType != KeyTypeEnum.Official)
            {
                DevicesListVisibility = Visibility.Hidden;
                LimitedKeyTextVisibility = Visibility.Visible;
                AddDeviceEnable = false;
            }
            else
            {
                DevicesListVisibility = Visibility.Visible;
                LimitedKeyTextVisibility = Visibility.Hidden;
                AddDeviceEnable = true;
            }
            _userControlsDisCover = new ObservableCollection<WizardDeviceModel>();
        }

        #region Dispose

        /// <summary>
        /// Releases the cache event handlers, empties the list and drops the wizard data. Only
        /// AddCommand, RefreshCommand and SelectionChangedCommand are nulled; the other commands
        /// keep their instances.
        /// </summary>
        public override void Dispose()
        {
            DataCacheEvent.Instance.DisposeAddDataEvent();
            DataCacheEvent.Instance.DisposeRemoveDataEvent();

            BusyAction = null;
            _userControlsDisCover.Clear();
            AddCommand = null;
            RefreshCommand = null;
            SelectionChangedCommand = null;
            WizardData = null;
        }

        #endregion

        #region Property

        public string OnlineIP
        {
            get { return _onlineIP; }
            set
            {
                _onlineIP = value;
                RaisePropertyChanged("OnlineIP");
            }
        }
        public ObservableCollection<WizardDeviceModel> UserControlsDisCover
        {
            get { return _userControlsDisCover; }
            set
            {
                _userControlsDisCover = value;
                RaisePropertyChanged("UserControlsDisCover");
            }
        }
        public bool AddDeviceEnable
        {
            get { return _addDeviceEnable; }
            set
            {
                _addDeviceEnable = value;
                RaisePropertyChanged("AddDeviceEnable");
            }
        }

        /// <summary>
        /// The setter forces false under a non-official key, so even the discovery completion
        /// callback cannot turn Refresh back on.
        /// </summary>
        public bool RefreshEnable
        {
            get { return _refreshEnable; }
            set
            {
                _refreshEnable = value;
                if (XSecureUnity.instance.KeyType != KeyTypeEnum.Official)
                {
                    _refreshEnable = false;
                }
                RaisePropertyChanged("RefreshEnable");
            }
        }

        public int DisCoverCount
        {
            get { return _disCoverCount; }
            set
            {
                _disCoverCount = value;
                RaisePropertyChanged("DisCoverCount");
            }
        }
        public Visibility DevicesListVisibility
        {
            get { return _deveviceListVisibility; }
            set
            {
                _deveviceListVisibility = value;
                RaisePropertyChanged("DevicesListVisibility");
            }
        }

        public Visibility LimitedKeyTextVisibility
        {
            get { return _limitedKeyTextVisibility; }
            set
            {
                _limitedKeyTextVisibility = value;
                RaisePropertyChanged("LimitedKeyTextVisibility");
            }
        }

        /// <summary>
        /// Nullable so a three-state "select all" box can show the mixed state as null.
        /// </summary>
        public bool? DeviceSelectionStatus
        {
            get
            {
                return _deviceSelectionStatus;
            }
            set
            {
                _deviceSelectionStatus = value;
                RaisePropertyChanged("DeviceSelectionStatus");
            }
        }

        public string LimitedLicenseTxt
        {
            get
            {
                return "Upgrade your Truck Manager license to include connected devices to your setup,\r\n or add unconnected devices via the Add Unconnected Device button";
            }
        }

        #region ICommand

        public ICommand AddCommand { get; set; }
        public ICommand RefreshCommand { get; set; }
        public ICommand SelectionChangedCommand { get; set; }
        public ICommand KeyDownCommand { get; set; }
        public ICommand AddOfflineCommand { get; set; }
        public ICommand UncheckedBoxCommand { get; set; }
        public ICommand CheckedBoxCommand { get; set; }
        public ICommand ListBoxLoadedCommand { get; set; }
        public ICommand DeviceSelectionCommand { get; set; }

        #endregion

        #endregion

        #region Method

        /// <summary>
        /// Ignores cache additions under a non-official key. Otherwise, on the UI thread it creates
        /// the widget, checking it automatically only in New mode, and then recomputes the
        /// select-all state.
        /// </summary>
        private void InitData(CommonData dataInfo)
        {
            if (XSecureUnity.instance.KeyType != KeyTypeEnum.Official)
            { 
                return;
            }
            Dispatcher.CheckBeginInvokeOnUI(() =>
            {
                CreateViewControl(dataInfo, WizardNum == Truck.Model.Configuration.Wizard.WizardNum.New);
                RefreshSelectionCheckboxStatus();
            });
        }
        /// <summary>
        /// Finds the widget by DeviceGuid, removes it from both the list and the selection, and
        /// lets Sort update the count and the error state. A guid that is not listed changes
        /// nothing, and any exception is logged rather than rethrown.
        /// </summary>
        private void UnInitData(CommonData obj)
        {
            Dispatcher.CheckBeginInvokeOnUI(() =>
            {
                try
                {
                    WizardDeviceModel userControl = UserControlsDisCover.FirstOrDefault(item => item.DeviceGuid.Equals(obj.DeviceGuid));
                    if (userControl != null)
                    {
                        UserControlsDisCover.Remove(userControl);
                        _listBox.SelectedItems.Remove(userControl);
                        Sort();
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error("TruckManager.log", "UnInitData error", ex);
                }
            });
        }
        /// <summary>
        /// Adds one device widget unless its DeviceGuid is already listed. Devices reached by IP
        /// are accepted only when isAddByIp is set, so discovery never adds them.
        /// </summary>
        private void CreateViewControl(CommonData dataInfo, bool autoCheck = false, bool isAddByIp = false)
        {
            try
            {
                if (UserControlsDisCover.Any(item => item.DeviceGuid.Equals(dataInfo.DeviceGuid)))
                {
                    return;
                }
                if (!isAddByIp && dataInfo.DeviceSourceType == DeviceSourceType.Reach)
                {
                    return;
                }
                WizardDeviceModel wizardDevice = new WizardDeviceModel
                {
                    ViewControl = WidgetHelper.GetWidget(dataInfo),
                    DeviceGuid = dataInfo.DeviceGuid,
                    Data = dataInfo,
                    DeviceType = dataInfo.CustomDeviceType.ToString()
                };
                // Auto-checks only while the XT cap is not reached, with offset 0 and no message.
                // For example, with MaxXTNumber 2 and two checked XT items, a third XT is added
                // unchecked; non-XT devices are always checked.
                if (autoCheck)
                {
                    if (!CheckXTNumber(wizardDevice.Data, 0, false))
                    {
                        wizardDevice.IsChecked = true;
                    }
                    else
                    {
                        wizardDevice.IsChecked = false;
                    }
                }
                else
                {
                    wizardDevice.IsChecked = false;
                }

                // The widget's DataContext must be a WidgetViewModelBase; it is switched to Design
                // mode before it receives the device data.
                WidgetViewModelBase deviceWidgetViewModel = (WidgetViewModelBase)wizardDevice.ViewControl.DataContext;
                deviceWidgetViewModel.ModelType = WidgetViewModelBase.DataModelType.Design;
                deviceWidgetViewModel.SetData(dataInfo);

                UserControlsDisCover.Add(wizardDevice);
                // The selection mirrors IsChecked only when the list box has already been
                // captured.
                if (wizardDevice.IsChecked && _listBox != null)
                {
                    _listBox.SelectedItems.Add(wizardDevice);
                }

                // Any successful add shows the device list and hides the limited-license text,
                // whatever the key type.
                DevicesListVisibility = Visibility.Visible;
                LimitedKeyTextVisibility = Visibility.Hidden;
            }
            catch (Exception ex)
            {
                Logger.Error("TruckManager.log", "refresh data error", ex);
            }
            // Reached after a successful add or a logged exception; the early returns for a
            // duplicate or a Reach device skip it.
            Sort();
        }
        /// <summary>
        /// Returns true when adding another checked XT would exceed the license. It counts checked
        /// XT items and compares the count with MaxXTNumber + offset. For example, with MaxXTNumber
        /// 2, offset 0 blocks at two checked items and offset 1 blocks only at three. Non-XT
        /// devices always return false, and showMsg controls the error box.
        /// </summary>
        private bool CheckXTNumber(CommonData device, int offset, bool showMsg = true)
        {
            if (device.CustomDeviceType == DeviceType.XT)
            {
                if (UserControlsDisCover.Count(deviceModel => deviceModel.Data.CustomDeviceType == DeviceType.XT && deviceModel.IsChecked) >= XSecureUnity.instance.MaxXTNumber + offset)
                {
                    string tips = String.Format("The truck manager is limited to {0} XT/XS per setup, please contact the support to upgrade your licence.", XSecureUnity.instance.MaxXTNumber);
                    if (showMsg)
                    {
                        MessageBoxManager.ShowError(tips, MessageBoxButton.OK);
                    }
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }
        void InitCommand()
        {
            AddCommand = new RelayCommand(() =>
            {
                // Empty input is ignored silently.
                if (string.IsNullOrEmpty(OnlineIP))
                {
                    return;
                }
                string ip;
                try
                {
                    // Trims the input and converts it with ToStringIP; if that throws, the error
                    // is logged and the command ends before the busy indicator is turned on.
                    ip = OnlineIP.Trim().ToStringIP();
                }
                catch (Exception e)
                {
                    Logger.Error("TruckManager.log", "Input ip error", e);
                    return;
                }

                if (BusyAction != null)
                    BusyAction(true);
                try
                {
                    // The IP is already cached: the command looks for a listed device with a NIC
                    // at that address, tells the user, and checks and selects it if it is
                    // unchecked and under the XT cap.
                    if (DataCache.Instance.Exists(ip))
                    {
                        WizardDeviceModel userControl = UserControlsDisCover.FirstOrDefault(obj => obj.Data.HostNicDtos.Any(item => item.IPAddress.Equals(ip)));
                        if (userControl != null)
                        {
                            // 提示用户该设备已存在
                            MessageBoxManager.ShowInfo("This device is already in device list.", MessageBoxButton.OK);
                            if (!userControl.IsChecked && !CheckXTNumber(userControl.Data,0))
                            {
                                userControl.IsChecked = true;
                                _listBox.SelectedItems.Add(userControl);
                            }
                        }
                        if (BusyAction != null)
                            BusyAction(false);
                    }
                    else
                    {
                        // An unreachable IP shows an error over the wizard window for the current
                        // mode, then throws so the catch below logs it and clears the busy state.
                        if (!PingUnity.Instance.Ping(ip, 5000))
                        {
                            MessageBoxManager.ShowError(WizardNum == Truck.Model.Configuration.Wizard.WizardNum.Edit ? MainActions.Instance.WizardEditWindow : MainActions.Instance.WizardWindow, "Can not connect to the defined IP address. Please check if the IP address is correct!", MessageBoxButton.OK);
                            throw new Exception("Can not connect to the defined IP address. Please check if the IP address is correct:" + ip);
                        }

                        // ReachClient reports through a callback that is marshalled to the UI
                        // thread. A null result means a timeout message; any other result is added
                        // with autoCheck and isAddByIp set, so CreateViewControl accepts the Reach
                        // source.
                        DiscoveryUnity.ReachClient(ip, (CommonData data) => Dispatcher.CheckBeginInvokeOnUI(() =>
                        {
                            if (data == null)
                            {
                                MessageBoxManager.ShowError(
                                    WizardNum == Truck.Model.Configuration.Wizard.WizardNum.Edit
                                        ? MainActions.Instance.WizardEditWindow
                                        : MainActions.Instance.WizardWindow,
                                    "Find online device time out,Please check if the IP address is correct!",
                                    MessageBoxButton.OK);
                            }
                            else
                            {
                                CreateViewControl(data, true, true);
                            }
                            // On the reach path the busy state is cleared only here, when the
                            // callback arrives.
                            if (BusyAction != null)
                                BusyAction(false);
                            this.OnErrorNotifyEvent(_userControlsDisCover.Any(item => item.IsChecked), 0);
                        }));
                    }
                    // Runs right away on both paths, so on the reach path the error state is sent
                    // once now and again from the callback.
                    this.OnErrorNotifyEvent(_userControlsDisCover.Any(item => item.IsChecked), 0);
                }
                catch (Exception ex)
                {
                    Logger.Error("TruckManager.log", "Add Device error", ex);
                    if (BusyAction != null)
                        BusyAction(false);
                }
            });

            // Applies the select-all value to every item and mirrors it in the list box selection;
            // a null (mixed) value changes no item but still re-sends the error state and
            // recomputes the summary.
            DeviceSelectionCommand = new RelayCommand(() =>
            {
                if (_deviceSelectionStatus != null)
                {
                    UserControlsDisCover.ForEach(item =>
                    {
                        item.IsChecked = (bool)_deviceSelectionStatus;
                        if (_listBox != null)
                        {
                            if (!item.IsChecked)
                            {
                                _listBox.SelectedItems.Remove(item);
                            }
                            else if (!_listBox.SelectedItems.Contains(item))
                            {
                                _listBox.SelectedItems.Add(item);
                            }
                        }
                    });
                }
                this.OnErrorNotifyEvent(_userControlsDisCover.Any(item => item.IsChecked), 0);
                RefreshSelectionCheckboxStatus();
            });

            // Marks discovery as started, disables Refresh and shows busy, then runs discovery on
            // a background task. The callback carries only a bool: true re-enables Refresh and
            // clears busy, false keeps both as they are. The last argument tells discovery whether
            // the wizard is in New mode.
            RefreshCommand = new RelayCommand(() =>
            {
                isRefreshed = true;
                RefreshEnable = false;
                if (BusyAction != null)
                    BusyAction(!RefreshEnable);
                Task.Factory.StartNew(() =>
                {
                    DiscoveryUnity.DisCoverToData(obj =>
                    {
                        Dispatcher.CheckBeginInvokeOnUI(() =>
                        {
                            if (BusyAction != null)
                                BusyAction(!obj);
                            RefreshEnable = obj;
                        });
                    }, true, WizardNum == Truck.Model.Configuration.Wizard.WizardNum.New);
                });
            });

            // Copies list box selection changes onto IsChecked, so clicking rows and ticking boxes
            // stay in agreement.
            SelectionChangedCommand = new RelayCommand<SelectionChangedEventArgs>((SelectionChangedEventArgs obj) =>
            {
                foreach (var item in obj.AddedItems)
                {
                    ((WizardDeviceModel)item).IsChecked = true;
                }
                foreach (var item in obj.RemovedItems)
                {
                    ((WizardDeviceModel)item).IsChecked = false;
                }

                this.OnErrorNotifyEvent(_userControlsDisCover.Any(item => item.IsChecked), 0);
                RefreshSelectionCheckboxStatus();
            });

            // Keeps the first list box it receives, so later loads do not replace it; the license
            // check runs on every load.
            ListBoxLoadedCommand = new RelayCommand<ListBox>(obj =>
            {
                if (_listBox == null)
                {
                    _listBox = obj;
                }
                XSecureUnity.instance.CheckLicense();
            });
            UncheckedBoxCommand = new RelayCommand<WizardDeviceModel>(obj =>
            {
                if (_listBox == null)
                    return;
                _listBox.SelectedItems.Remove(obj);
            });
            // Offset 1 lets the count go one past MaxXTNumber before blocking. When the cap is
            // hit, the tick is reverted and a message is shown; otherwise the item joins the
            // selection if the list box is known.
            CheckedBoxCommand = new RelayCommand<WizardDeviceModel>(obj =>
            {
                if (CheckXTNumber(obj.Data, 1))
                {
                    obj.IsChecked = false;
                }
                else
                {
                    if (_listBox == null)
                        return;
                    _listBox.SelectedItems.Add(obj);
                }
                this.OnErrorNotifyEvent(_userControlsDisCover.Any(item => item.IsChecked), 0);
            });
            // Return in the IP box runs the same add as the button.
            KeyDownCommand = new RelayCommand<KeyEventArgs>(e =>
            {
                if (e.Key == Key.Return)
                {
                    AddCommand.Execute(null);
                }
            });
            // Opens the offline-device dialog modally, owned by the wizard window for the current
            // mode. After it closes, each returned device is checked in order: XT devices over the
            // cap are skipped with a message, and the first device over its per-category limit
            // stops the loop, keeping the devices already added.
            AddOfflineCommand = new RelayCommand(() =>
            {
                DeviceAdd deviceAdd = new DeviceAdd
                {
                    Owner = WizardNum == Truck.Model.Configuration.Wizard.WizardNum.Edit ? MainActions.Instance.WizardEditWindow : MainActions.Instance.WizardWindow
                };
                DeviceAddViewModel devcieAddViewModel = (DeviceAddViewModel)deviceAdd.DataContext;
                devcieAddViewModel.InitData();
                deviceAdd.ShowDialog();
                if (devcieAddViewModel.CommonDatas != null)
                {
                    foreach (CommonData commonData in devcieAddViewModel.CommonDatas)
                    {
                        if (CheckXTNumber(commonData, 0))
                        {
                            continue;
                        }
                        if (!CanAddOfflineDevice(commonData))
                        {
                            MessageBoxManager.ShowError(WizardNum == Truck.Model.Configuration.Wizard.WizardNum.Edit ? MainActions.Instance.WizardEditWindow : MainActions.Instance.WizardWindow, "Truck Manager can only support " + MaxDeviceCount + " offline devices.", MessageBoxButton.OK);
                            return;
                        }
                        CreateViewControl(commonData, true);
                    }
                }
            });
        }

        /// <summary>
        /// An empty list satisfies the first All test, so it reports true rather than false.
        /// </summary>
        void RefreshSelectionCheckboxStatus()
        {
            if (_userControlsDisCover.All(item => item.IsChecked))
            { 
                DeviceSelectionStatus = true;
                return;
            }
            if (_userControlsDisCover.All(item => !item.IsChecked))
            {
                DeviceSelectionStatus = false;
                return;
            }
            DeviceSelectionStatus = null;
        }

        /// <summary>
        /// Counts offline devices already listed, per category; TB and MPC share one count. Each
        /// category allows at most MaxDeviceCount (30).
        /// </summary>
        bool CanAddOfflineDevice(CommonData commonData)
        {
            int xtCount = 0;
            int pcCount = 0;
            int tabletCount = 0;
            // Counts only items whose data is not online, comparing the stored DeviceType string
            // with the enum names.
            foreach (WizardDeviceModel deviceModel in _userControlsDisCover.Where(wizardDeviceModel => !wizardDeviceModel.Data.IsOnline))
            {
                if (deviceModel.DeviceType == DeviceType.XT.ToString())
                {
                    xtCount++;
                }
                if (deviceModel.DeviceType == DeviceType.PC.ToString())
                {
                    pcCount++;
                }
                if (deviceModel.DeviceType == DeviceType.TB.ToString() || deviceModel.DeviceType == DeviceType.MPC.ToString())
                {
                    tabletCount++;
                }
            }

            // && binds tighter than ||, so each pair is one category test. For example, with 30
            // offline PCs listed, a new PC is refused while a new XT is still allowed.
            if (xtCount >= MaxDeviceCount &&
                commonData.CustomDeviceType == DeviceType.XT ||

                pcCount >= MaxDeviceCount &&
                commonData.CustomDeviceType == DeviceType.PC ||

                tabletCount >= MaxDeviceCount && (commonData.CustomDeviceType == DeviceType.TB || commonData.CustomDeviceType == DeviceType.MPC))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Publishes the current item count, adds a descending DeviceType sort description to the
        /// list box when it exists, and re-sends whether any item is checked.
        /// </summary>
        private void Sort()
        {
            DisCoverCount = UserControlsDisCover.Count;
            if (_listBox != null && _listBox.Items != null)
            {
                _listBox.Items.SortDescriptions.Add(new SortDescription("DeviceType", ListSortDirection.Descending));
            }
            this.OnErrorNotifyEvent(_userControlsDisCover.Any(item => item.IsChecked), 0);
        }

        #endregion

        #region Override

        public override void InitData()
        {
            if (WizardNum == Truck.Model.Configuration.Wizard.WizardNum.Edit)
            {
                // Creation is queued on the dispatcher, so the restored items appear after this
                // method returns.
                foreach (var commonData in WizardData.DeviceSelectList)
                {
                    var data = commonData;
                    // In Edit mode the previous selection is restored checked. Entries reached by IP
                    // pass isAddByIp so CreateViewControl does not drop them.
                    Dispatcher.CheckBeginInvokeOnUI(() => CreateViewControl(data, true, data.DeviceSourceType == DeviceSourceType.Reach));
                }
            }
            // Only the first call starts discovery; later calls, and calls after a manual refresh,
            // skip it.
            if (!isRefreshed)
            {
                isRefreshed = true;
                RefreshCommand.Execute(null);
            }
        }

        /// <summary>
        /// Rebuilds DeviceSelectList from scratch with the checked items that have data, in list
        /// order, and then sorts it with CommonDataCompare.
        /// </summary>
        public override void GetData()
        {
            WizardData.DeviceSelectList.Clear();
            foreach (var item in UserControlsDisCover)
            {
                if (item.IsChecked && item.Data != null)
                {
                    WizardData.DeviceSelectList.Add(item.Data);
                }
            }
            WizardData.DeviceSelectList.Sort(new CommonDataCompare());
        }

        #endregion
    }
}
