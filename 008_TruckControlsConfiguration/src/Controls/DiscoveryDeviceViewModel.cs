/*
 * A view model for a dialog that lists discovered devices of one DeviceType and lets the user pick
 * one from the list or type an IP address. The constructor subscribes to the DataCacheEvent add
 * and remove events, builds the commands and runs RefreshCommand. Refresh starts discovery on a
 * background task, and the added data arrives through InitData and SetData, which filter it and
 * add a widget per device. Selecting a widget or entering an IP fills CommonData. Ok and Cancel
 * end in CloseDispose, which clears the discovery cache and invokes the action handed in by the
 * owner.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Truck.Controls.Common;
using Truck.Controls.Common.Widget;
using Truck.Controls.Validator;
using Truck.Model.Configuration;
using Truck.Unity;
using Truck.Unity.Configuration.Data;
using Truck.Unity.Configuration.Discovery;

namespace Truck.Controls.Configuration.Controls
{
    public class DiscoveryDeviceViewModel : ViewModelBase
    {
        /// <summary>
        /// Given by the constructor; changes to the widget list and the busy flags made from event
        /// or background callbacks are passed to Extension.CheckBeginInvokeOnUI with this
        /// dispatcher.
        /// </summary>
        private Dispatcher Dispatcher { set; get; }
        /// <summary>
        /// Backing field for DisCoverCount, written at the end of every SetData call.
        /// </summary>
        private int _disCoverCount;
        private readonly Action _actionHandle;
        private ObservableCollection<UserControl> _userControlsDisCover = new ObservableCollection<UserControl>();
        private UserControl _selectItem;
        private bool _refreshEnable;
        /// <summary>
        /// Only devices whose CustomDeviceType equals this value are listed by SetData or accepted
        /// by OkCommand.
        /// </summary>
        private readonly DeviceType _deviceType;
        /// <summary>
        /// Set to true by CancelCommand and CloseDispose and never reset in this class;
        /// ClosedCommand checks it so that a close from Ok or Cancel keeps CommonData, while any
        /// other close clears it.
        /// </summary>
        private bool isClickButton;
        /// <summary>
        /// The event handlers are attached before RefreshCommand.Execute runs, so devices found by
        /// the first discovery reach SetData. InitCommand must come before Execute because
        /// RefreshCommand is null until it runs.
        /// </summary>
        public DiscoveryDeviceViewModel(Action action, DeviceType deviceType, Dispatcher dispatcher)
        {
            Dispatcher = dispatcher;
            _deviceType = deviceType;
            DataCacheEvent.Instance.AddDataEvent += (sender, data) => {
                InitData(data);
            };
            DataCacheEvent.Instance.RemoveDataEvent += (sender, data) => {
                UnInitData(data);
            };
            _actionHandle = action;
            InitCommand();
            RefreshCommand.Execute(null);
        }

        /// <summary>
        /// Handles the add event by passing the data to SetData through the dispatcher, so the
        /// bound collection is changed on the dispatcher's thread.
        /// </summary>
        private void InitData(CommonData dataInfo)
        {
            Extension.CheckBeginInvokeOnUI(Dispatcher,()=> { SetData(dataInfo); });
        }

        /// <summary>
        /// Handles the remove event by finding the first widget whose Tag holds a CommonData with
        /// the same DeviceGuid and removing it. A Tag that is not CommonData makes the cast throw;
        /// the exception is caught and logged.
        /// </summary>
        private void UnInitData(CommonData obj)
        {
            Extension.CheckBeginInvokeOnUI(Dispatcher, () => {
                try
                {
                    var deleteControl =
                        UserControlsDisCover.FirstOrDefault(item => ((CommonData)item.Tag).DeviceGuid.Equals(obj.DeviceGuid));
                    if (deleteControl!=null)
                    {
                        UserControlsDisCover.Remove(deleteControl);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error("TruckManager.log", "UnInitData error, Catch Exception:", ex);
                }
            });
        }

        /// <summary>
        /// Applies three guards in order: wrong device type, a GUID for which
        /// DataCache.IsOnlySelectCacheAndOnline is true, and a GUID already in the list. Only a
        /// device that passes all three gets a widget from WidgetHelper. That widget is added
        /// first, then its view model is switched to DisCover mode and given the data.
        /// </summary>
        public void SetData(CommonData dataInfo,bool isAdd=false)
        {
            try
            {
                if (dataInfo.CustomDeviceType != _deviceType)
                {
                    return;
                }
                if (DataCache.Instance.IsOnlySelectCacheAndOnline(dataInfo.DeviceGuid))
                {
                    return;
                }
                if (UserControlsDisCover.Any(item => ((CommonData)item.Tag).DeviceGuid.Equals(dataInfo.DeviceGuid)))
                {
                    return;
                }
                var widget = WidgetHelper.GetWidget(dataInfo);
                UserControlsDisCover.Add(widget);
                var widgetViewModelBase = (WidgetViewModelBase)widget.DataContext;
                widgetViewModelBase.ModelType = WidgetViewModelBase.DataModelType.DisCover;
                widgetViewModelBase.SetData(dataInfo);
            }
            catch (Exception e)
            {
                Logger.Error("TruckManager.log", "refresh data error", e);
            }
            // This line is outside the try, so it runs after a guard return or a caught exception
            // as well; for example, a duplicate GUID leaves the count unchanged but still raises
            // the DisCoverCount notification.
            DisCoverCount = UserControlsDisCover.Count;
        }

        public ObservableCollection<UserControl> UserControlsDisCover
        {
            get { return _userControlsDisCover; }
            set
            {
                _userControlsDisCover = value;
                RaisePropertyChanged("UserControlsDisCover");
            }
        }

        /// <summary>
        /// A non-null selection puts the dialog into list mode. CommonData is taken from the
        /// widget's Tag (null if the Tag is not CommonData), CanAdd becomes true, the IP validator
        /// style is reset and IsAddDeviceByIP is cleared. A null selection clears only CommonData
        /// and leaves CanAdd unchanged.
        /// </summary>
        public UserControl SelectItem
        {
            get
            {
                return _selectItem;
            }
            set
            {
                _selectItem = value;
                RaisePropertyChanged("SelectItem");
                if (_selectItem == null)
                {
                    CommonData = null;
                    return;
                }
                CommonData = SelectItem.Tag as CommonData;
                CanAdd = true;
                validator?.SetValidStyle();
                IsAddDeviceByIP = false;
            }
        }

        /// <summary>
        /// The dialog's result: the device picked from the list or found by IP, or null after
        /// Cancel.
        /// </summary>
        public CommonData CommonData { set; get; }

        private bool _canAdd;
        public bool CanAdd
        {
            get { return _canAdd; }
            set
            {
                _canAdd = value;
                RaisePropertyChanged("CanAdd");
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

        public bool RefreshEnable
        {
            get { return _refreshEnable; }
            set
            {
                _refreshEnable = value;
                RaisePropertyChanged("RefreshEnable");
            }
        }

        private bool _isBusy;
        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                _isBusy = value;
                RaisePropertyChanged("IsBusy");
            }
        }
        public ICommand RefreshCommand { set; get; }
        public ICommand CancelCommand { set; get; }
        public ICommand OkCommand { set; get; }
        public ICommand TextChangedCommand { set; get; }
        public ICommand TextGotFocusCommand { set; get; }
        public ICommand ItemGotFocusCommand { set; get; }
        public ICommand ClosedCommand { set; get; }

        /// <summary>
        /// Created on first use from the TextBox that raised TextGotFocus or TextChanged, then
        /// reused for every later check.
        /// </summary>
        private Truck.Controls.Validator.ValidatorBase validator { get; set; }

        /// <summary>
        /// True after the IP text box takes focus, false after a list item is selected or focused;
        /// OkCommand uses it to choose between the IP lookup and the selected item.
        /// </summary>
        private bool IsAddDeviceByIP { set; get; }
        private string _onlineIP;
        public string OnlineIP
        {
            get
            {
                return _onlineIP;
            }
            set {
                _onlineIP = value;
                RaisePropertyChanged("OnlineIP");
            }
        }

        /// <summary>
        /// 命令初始化
        /// </summary>
        private void InitCommand()
        {
            // When the dialog closes without going through Ok or Cancel, the selection and the
            // result are both cleared.
            ClosedCommand = new RelayCommand(() =>
            {
                if (!isClickButton)
                {
                    SelectItem = null;
                    CommonData = null;
                }
            });
            // Focus on the list is ignored while the list is empty, so CanAdd is not turned on
            // with nothing to pick.
            ItemGotFocusCommand = new RelayCommand<RoutedEventArgs>((e) =>
            {
                try
                {
                    if (UserControlsDisCover.Count <= 0)
                    {
                        return;
                    }
                    if (validator != null)
                    {
                        validator.SetValidStyle();
                    }
                    IsAddDeviceByIP = false;
                    CanAdd = true;
                }
                catch (Exception ex)
                {
                    Logger.Error("TruckManager.log", "validate error", ex);
                    CanAdd = false;
                }
            });
            // An empty OnlineIP forces CanAdd to false even when the validator passes, so Ok stays
            // disabled until an address has been typed.
            TextGotFocusCommand = new RelayCommand<RoutedEventArgs>((e) =>
            {
                try
                {
                    IsAddDeviceByIP = true;
                    var sender = e.Source as TextBox;
                    if (validator == null)
                    {
                        validator = ValidatorService.GetValidator(sender);
                    }
                    var validate = validator.Validate();
                    if (string.IsNullOrEmpty(OnlineIP))
                    {
                        validate = false;
                    }
                    CanAdd = validate;
                }
                catch (Exception ex)
                {
                    Logger.Error("TruckManager.log", "validate error", ex);
                    CanAdd = false;
                }
            });
            // Here CanAdd comes from the validator alone; OkCommand still returns early when
            // OnlineIP is empty.
            TextChangedCommand = new RelayCommand<RoutedEventArgs>((e) =>
            {
                try
                {
                    var sender = e.Source as TextBox;
                    if (validator == null)
                    {
                        validator = ValidatorService.GetValidator(sender);
                    }
                    CanAdd = validator.Validate();
                }
                catch (Exception ex)
                {
                    Logger.Error("TruckManager.log", "validate error", ex);
                    CanAdd = false;
                }
            });
            // Disables refresh and shows busy, then clears the cache and starts discovery on a
            // thread-pool task. The completion callback ignores its argument and only restores the
            // two flags through the dispatcher; the list itself is filled by the AddDataEvent
            // handler.
            RefreshCommand = new RelayCommand(() =>
            {
                RefreshEnable = false;
                IsBusy = true;
                System.Threading.Tasks.Task.Factory.StartNew(() => {
                    DataCache.Instance.ClearCacheList();
                    DiscoveryUnity.DisCoverToData((obj)=> {
                        Extension.CheckBeginInvokeOnUI(Dispatcher,()=> {
                            RefreshEnable = true;
                            IsBusy = false;
                        });
                        
                    }, false, true);
                });
            });
            // Clears the selection and the result before CloseDispose, so the owner's action runs
            // with CommonData null.
            CancelCommand = new RelayCommand(() =>
            {
                isClickButton = true;
                SelectItem = null;
                CommonData = null;
                CloseDispose();
            });
            // Has three paths. A list selection closes at once with the CommonData set by
            // SelectItem. An IP found in the cache is checked for assignment and type, then closes
            // right away. Any other IP is pinged and then resolved asynchronously through
            // ReachClient.
            OkCommand = new RelayCommand(() =>
            {
                if (!CanAdd)
                {
                    return;
                }
                // The flag is set in CloseDispose, so only an add that closes the dialog counts as
                // a button close for ClosedCommand.
                if (IsAddDeviceByIP)
                {
                    if (string.IsNullOrEmpty(OnlineIP))
                    {
                        return;
                    }
                    string ipaddr;
                    try
                    {
                        // The trimmed text is converted by ToStringIP; if that throws, the input
                        // is logged as invalid and the dialog stays open.
                        ipaddr = Extension.ToStringIP(OnlineIP.Trim());
                    }
                    catch (Exception e)
                    {
                        Logger.Error("TruckManager.log", "Input ip error", e);
                        return;
                    }
                    try
                    {
                        // CommonData is set to the cached entry before the checks. An
                        // already-assigned device leaves it set and keeps the dialog open; a type
                        // mismatch clears it.
                        if (DataCache.Instance.Exists(ipaddr))
                        {
                            CommonData = DataCache.Instance.GetOneCacheDataByIp(ipaddr);
                            if (DataCache.Instance.IsOnlySelectCache(CommonData.DeviceGuid))
                            {
                                MessageBoxManager.ShowError("The device was already assigned!", System.Windows.MessageBoxButton.OK);
                                return;
                            }
                            if (!_deviceType.Equals(CommonData.CustomDeviceType))
                            {
                                MessageBoxManager.ShowError("The device type doesn't match!", System.Windows.MessageBoxButton.OK);
                                CommonData = null;
                                return;
                            }
                            CloseDispose();
                            return;
                        }
                        // Pinged with the value 200. A failed ping and any exception from the
                        // cache lookup or the ping both show the same connection error and keep
                        // the dialog open.
                        var isOnline = PingUnity.Instance.Ping(ipaddr, 200);
                        if (!isOnline)
                        {
                            MessageBoxManager.ShowError("Can not conncet to the defined IP address. Please check if the IP address is correct!", System.Windows.MessageBoxButton.OK);
                            return;
                        }
                    }
                    catch (Exception e)
                    {
                        Logger.Error("TruckManager.log", "Add Device error", e);
                        MessageBoxManager.ShowError("Can not conncet to the defined IP address. Please check if the IP address is correct!", System.Windows.MessageBoxButton.OK);
                        return;
                    }
                    // Cleared before the asynchronous lookup, so a timeout or a rejected device
                    // leaves the result null when CloseDispose runs.
                    CommonData = null;
                    // A null result means the lookup timed out. A device reported as assigned and
                    // online returns without closing. Every other outcome closes the dialog
                    // through the dispatcher, with CommonData set only when the device type
                    // matches.
                    DiscoveryUnity.ReachClient(ipaddr, (data) => {
                        if (data == null)
                        {
                            Extension.CheckBeginInvokeOnUI(Dispatcher, () => {
                                MessageBoxManager.ShowError("Find online device time out. Please check if the IP address is correct!", System.Windows.MessageBoxButton.OK);
                            });
                        }
                        else
                        {
                            if (DataCache.Instance.IsOnlySelectCacheAndOnline(data.DeviceGuid))
                            {
                                Extension.CheckBeginInvokeOnUI(Dispatcher, () => {
                                    MessageBoxManager.ShowError("The device was already assigned!", System.Windows.MessageBoxButton.OK);
                                });
                                return;
                            }
                            if (!_deviceType.Equals(data.CustomDeviceType))
                            {
                                MessageBoxManager.ShowError("The device type doesn't match!", System.Windows.MessageBoxButton.OK);
                            }
                            else
                            {
                                CommonData = data;   
                            }
                        }
                        Extension.CheckBeginInvokeOnUI(Dispatcher, CloseDispose);
                    });
                    // Returning here stops the fall-through CloseDispose below from closing the
                    // dialog before the lookup answers.
                    return;
                }
                // List path: CommonData was already taken from the selected widget by the
                // SelectItem setter.
                CloseDispose();
            });
        }

        /// <summary>
        /// isClickButton is set first so a later ClosedCommand keeps CommonData. The discovery
        /// cache is then cleared, and only after that is the owner's action invoked.
        /// </summary>
        private void CloseDispose()
        {
            isClickButton = true;
            DataCache.Instance.ClearCacheList();
            _actionHandle.Invoke();
        }
    }
}
