/*
 * Fills a ComboBox with device widgets of one device type and coordinates its selection with other
 * instances through the shared ManualAssociateHelper singleton. AddDevice() seeds the box from
 * DataCache, fetches Reach-source devices asynchronously through DiscoveryUnity, and preselects
 * the device whose serial number matches the constructor's data. Each selection change updates the
 * shared SelectDevices list under this instance's guid and runs the other instances' registered
 * actions, which reset a box to index 0 when it holds the same device. The IP commands add a
 * device by address, from the cache or by discovery, and route UI work through the Dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Lib.Base;
using Microsoft.Practices.ObjectBuilder2;
using Truck.Controls.Common;
using Truck.Controls.Common.Widget;
using Truck.Controls.Validator;
using Truck.Model.Configuration;
using Truck.Unity;
using Truck.Unity.Configuration.Data;
using Truck.Unity.Configuration.Discovery;

namespace Truck.Controls.Configuration.Associate
{
    public class DeviceComboxViewModel : ViewModelBase
    {
        #region variable
        /// <summary>
        /// Device type every added entry must match; AddDevice(CommonData) returns null for any
        /// other type.
        /// </summary>
        private readonly DeviceType _deviceType;
        private ObservableCollection<DeviceComboxModel> _deviceControls = new ObservableCollection<DeviceComboxModel>();
        private CommonData _selectData;
        /// <summary>
        /// The device being associated when the box was built; its serial number picks the
        /// preselected entry, and its type gates devices added by IP.
        /// </summary>
        private readonly CommonData _oldData;
        private ComboBoxItem _selectDevice;
        public readonly ComboBox _comBox;
        private bool _canAdd;
        private string _onlineIP;
        private Dispatcher Dispatcher { get; set; }

        /// <summary>
        /// Created lazily from the first TextBox that raises a text command, then reused for all
        /// later validation.
        /// </summary>
        private ValidatorBase validator { get; set; }
        /// <summary>
        /// Identifies this instance in the shared SelectDevices and Actions lists, so it can skip
        /// its own action and ignore its own selections when dimming.
        /// </summary>
        private readonly string guid = Guid.NewGuid().ToString();
        #endregion
        #region property
        public ObservableCollection<DeviceComboxModel> DeviceControls
        {
            get { return _deviceControls; }
            set { _deviceControls = value; RaisePropertyChanged("DeviceControls"); }
        }
        public CommonData SelectData
        {
            get { return _selectData; }
            set { _selectData = value; RaisePropertyChanged("SelectData"); }
        }
        public ComboBoxItem SelectDevice
        {
            get { return _selectDevice; }
            set
            {
                _selectDevice = value; RaisePropertyChanged("SelectDevice");
                // Maps the chosen ComboBoxItem back to its device data; an item not found in
                // DeviceControls yields null SelectData.
                var deviceComboxModel = DeviceControls.FirstOrDefault(item => item.DeviceControl.Equals(_selectDevice));
                SelectData = deviceComboxModel?.UserData;
                // Any selection ends add-by-IP mode, so IPAddCommand does nothing until the text
                // box gets focus again.
                IsAddDeviceByIP = false;
            }
        }
        /// <summary>
        /// Set by TextGotFocusCommand and required by IPAddCommand; as a plain auto-property it
        /// raises no change notification.
        /// </summary>
        public bool IsAddDeviceByIP { get; set; }
        public bool CanAdd
        {
            get { return _canAdd; }
            set { _canAdd = value; RaisePropertyChanged("CanAdd"); }
        }
        public string OnlineIP
        {
            get { return _onlineIP; }
            set { _onlineIP = value; RaisePropertyChanged("OnlineIP"); }
        }
        #endregion
        #region commands
        public ICommand IPAddCommand { get; set; }
        public ICommand TextChangedCommand { get; set; }
        public ICommand TextGotFocusCommand { get; set; }
        #endregion
        #region methods
        public DeviceComboxViewModel(CommonData data, ComboBox comBox, Dispatcher dispatcher)
        {
            _deviceType = data.CustomDeviceType;
            _oldData = data;
            _comBox = comBox;
            Dispatcher = dispatcher;
            InitCommand();
            // Opening and closing the drop-down both refresh the dimming of entries chosen in
            // other boxes.
            _comBox.DropDownOpened += _comBox_DropDownOpened;
            _comBox.DropDownClosed += _comBox_DropDownOpened;
            _comBox.SelectionChanged += _comBox_SelectionChanged;
            // Registers a callback that other instances invoke with the device they just selected;
            // if this box currently shows the same device, compared by DeviceGuid, it falls back
            // to index 0 so the device does not stay selected in two boxes.
            ManualAssociateHelper.Instance.Actions.Add(new DataClass()
            {
                Guid = guid,
                Action = (obj) =>
                {
                    var deviceComboxModel = DeviceControls.FirstOrDefault(item => item.DeviceControl.Equals(SelectDevice));
                    if (deviceComboxModel != null && deviceComboxModel.UserData.DeviceGuid.Equals(obj.DeviceGuid))
                    {
                        _comBox.SelectedIndex = 0;
                    }
                }
            });
        }

        private void _comBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBoxItem item = (ComboBoxItem) _comBox.SelectedItem;
            // The entry tagged "IP" is not a device choice, so the previous selection is restored
            // and the shared state is left as it was.
            if (item.Tag != null && item.Tag.ToString().Equals("IP"))
            {
                if (e.RemovedItems.Count > 0)
                    _comBox.SelectedItem = e.RemovedItems[0];
                return;
            }

            // Drops the deselected device's entry from the shared list, matched by its device
            // data.
            if (e.RemovedItems.Count > 0)
            {
                var removeItem = DeviceControls.FirstOrDefault(obj => obj.DeviceControl.Equals(e.RemovedItems[0]));
                if (removeItem != null)
                {
                    var dataClass = ManualAssociateHelper.Instance.SelectDevices.FirstOrDefault(obj => obj.Data.Equals(removeItem.UserData));
                    ManualAssociateHelper.Instance.SelectDevices.Remove(dataClass);
                }
            }

            // Records the new choice under this instance's guid, then runs every registered action
            // whose guid differs from this one, so any other box holding the same device resets.
            if (e.AddedItems.Count > 0)
            {
                var addItem = DeviceControls.FirstOrDefault(obj => obj.DeviceControl.Equals(e.AddedItems[0]));
                if (addItem != null)
                {
                    ManualAssociateHelper.Instance.SelectDevices.Add(new DataClass() {Data = addItem.UserData, Guid = guid});
                    foreach (DataClass dataClass in ManualAssociateHelper.Instance.Actions)
                    {
                        if (!dataClass.Guid.Equals(guid))
                        {
                            dataClass.Action(addItem.UserData);
                        }

                    }
                }

            }
        }

        /// <summary>
        /// Entries already chosen in another box (same DeviceGuid, different guid) get 0.45 opacity
        /// and all others get 1; this only dims them.
        /// </summary>
        private void _comBox_DropDownOpened(object sender, EventArgs e)
        {
            foreach (var deviceComboxModel in DeviceControls)
            {
                // Relies on each entry's content being a UserControl whose DataContext is a
                // WidgetViewModelBase, which is how AddDevice(CommonData) builds them.
                var widgetViewModel = (WidgetViewModelBase) ((UserControl) deviceComboxModel.DeviceControl.Content).DataContext;
                if (ManualAssociateHelper.Instance.SelectDevices.Any(item => item.Data.DeviceGuid.Equals(deviceComboxModel.UserData.DeviceGuid) && !item.Guid.Equals(guid)))
                {
                    widgetViewModel.SetGridOpacity(0.45);
                }
                else
                {
                    widgetViewModel.SetGridOpacity(1);
                }
            }

        }

        /// <summary>
        /// Seeds the box from the cache and skips devices for which IsOnlySelectCacheAndOnline
        /// returns true. Non-Reach devices are added at once, and Reach devices are discovered
        /// asynchronously. If no synchronously added entry matches the original serial number,
        /// index 0 is selected, but a Reach callback may still select the match later.
        /// </summary>
        public void AddDevice()
        {
            bool selectCurrent = false;
            foreach (var cacheData in DataCache.Instance.GetCacheDatas())
            {
                if (DataCache.Instance.IsOnlySelectCacheAndOnline(cacheData.DeviceGuid))
                {
                    continue;
                }
                if (cacheData.DeviceSourceType != DeviceSourceType.Reach)
                {
                    var comboBoxItem = AddDevice(cacheData);
                    if (comboBoxItem != null && cacheData.SerialNumber.Equals(_oldData.SerialNumber))
                    {
                        SelectDevice = comboBoxItem;
                        selectCurrent = true;
                    }
                }
                else
                {
                    Reach(cacheData);
                }
            }

            // The original device is queried too when it is Reach-sourced; if the cache loop
            // already added it, the DeviceGuid check in AddDevice returns the existing entry
            // instead of a duplicate.
            if (_oldData.DeviceSourceType == DeviceSourceType.Reach)
            {
                Reach(_oldData);
            }

            if (!selectCurrent)
            {
                _comBox.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Returns the entry for data and creates it when needed: null for another device type, the
        /// existing entry when one with the same DeviceGuid exists, otherwise a new widget item.
        /// </summary>
        private ComboBoxItem AddDevice(CommonData data)
        {
            if (data.CustomDeviceType != _deviceType)
                return null;
            if (DeviceControls.Any(item => item.UserData.DeviceGuid.Equals(data.DeviceGuid)))
            {
                // Returns the first match, so the loop never goes past one item.
                foreach (var item in DeviceControls.Where(deviceComboxModel => deviceComboxModel.UserData.DeviceGuid.Equals(data.DeviceGuid)))
                {
                    return item.DeviceControl;
                }
            }
            var widget = WidgetHelper.GetWidget(data);
            widget.Width = 320;
            var widgetViewModel = (WidgetViewModelBase)widget.DataContext;
            widgetViewModel.ModelType = 0;
            widgetViewModel.SetData(data);
            var comboBoxItem = new ComboBoxItem() { Content = widget, HorizontalAlignment = System.Windows.HorizontalAlignment.Left };
            Dispatcher.Invoke(new Action(() =>
            {
                // Inserts before the current last item, which stays last; with 3 items, for
                // example, the new entry goes to index 2. The box must already hold at least one
                // item, because Count - 1 on an empty box is -1 and Insert throws.
                _comBox.Items.Insert(_comBox.Items.Count - 1, comboBoxItem);
            }));
            // DeviceControls maps ComboBoxItem to device data for selection handling and dimming.
            DeviceControls.Add(new DeviceComboxModel() { DeviceControl = comboBoxItem, UserData = data });
            return comboBoxItem;
        }

        /// <summary>
        /// Discovers devices through a Reach-sourced device. Its source NIC address is pinged first
        /// (timeout argument 200), and the host NICs are tried in order only if that fails. The
        /// callback skips null results and devices IsOnlySelectCacheAndOnline reports, then adds
        /// and possibly selects on the UI thread. Nothing happens when no address answers.
        /// </summary>
        private void Reach(CommonData data)
        {
            if (data.DeviceSourceType != DeviceSourceType.Reach)
            {
                return;
            }
            string hostIp = null;
            if (PingUnity.Instance.Ping(data.SourceNicDto.IPAddress, 200))
            {
                DiscoveryUnity.ReachClient(data.SourceNicDto.IPAddress.ToStringIP(), (item) =>
                {
                    if (item != null)
                    {
                        if (DataCache.Instance.IsOnlySelectCacheAndOnline(item.DeviceGuid))
                        {
                            return;
                        }
                        Dispatcher.CheckBeginInvokeOnUI(() =>
                        {
                            var comboBoxItem = AddDevice(item);
                            if (comboBoxItem != null && item.SerialNumber.Equals(_oldData.SerialNumber))
                            {
                                SelectDevice = comboBoxItem;
                            }
                        });
                    }
                });
            }
            else if (data.HostNicDtos.Any(hostNicDto =>
            {
                if (!PingUnity.Instance.Ping(hostNicDto.IPAddress, 200))
                    return false;
                hostIp = hostNicDto.IPAddress.ToStringIP();
                return true;
            }))
            {
                // Any stopped at the first host NIC that answered and left that address in hostIp.
                DiscoveryUnity.ReachClient(hostIp, (item) =>
                {
                    if (item != null)
                    {
                        if (DataCache.Instance.IsOnlySelectCacheAndOnline(item.DeviceGuid))
                        {
                            return;
                        }
                        Dispatcher.CheckBeginInvokeOnUI(() =>
                        {
                            var comboBoxItem = AddDevice(item);
                            if (comboBoxItem != null && item.SerialNumber.Equals(_oldData.SerialNumber))
                            {
                                SelectDevice = comboBoxItem;
                            }
                        });
                    }
                });
            }
        }
        /// <summary>
        /// The two text commands keep CanAdd in step with validation, and IPAddCommand adds a
        /// device from a typed address.
        /// </summary>
        private void InitCommand()
        {
            TextGotFocusCommand = new RelayCommand<RoutedEventArgs>((e) =>
            {
                try
                {
                    // Entering the text box switches on add-by-IP mode, which any later
                    // SelectDevice assignment clears.
                    IsAddDeviceByIP = true;
                    var box = e.Source as TextBox;

                    if (validator == null)
                        validator = ValidatorService.GetValidator(box);

                    bool result = validator.Validate();
                    // On focus, an empty address also disables adding even when validation passes;
                    // TextChangedCommand relies on the validator alone.
                    if (string.IsNullOrEmpty(OnlineIP))
                    {
                        result = false;
                    }
                    CanAdd = result;
                }
                catch (Exception ex)
                {
                    // Any exception during validation is logged and disables adding.
                    Unity.Logger.Error(@"TruckManager.log", @"validate error", ex);
                    CanAdd = false;
                }
            });
            TextChangedCommand = new RelayCommand<RoutedEventArgs>((e) =>
            {
                try
                {
                    var box = e.Source as TextBox;

                    if (validator == null)
                        validator = ValidatorService.GetValidator(box);

                    CanAdd = validator.Validate();
                }
                catch (Exception ex)
                {
                    Unity.Logger.Error(@"TruckManager.log", @"validate error", ex);
                    CanAdd = false;
                }
            });
            // Acts only in add-by-IP mode with a non-empty address. A cached address selects the
            // existing entry, or adds the cached device after the assigned and type checks. An
            // unknown address must answer a ping (timeout argument 200) before discovery, whose
            // callback repeats the checks and then adds, selects and closes the drop-down.
            IPAddCommand = new RelayCommand(() =>
            {
                if (!IsAddDeviceByIP)
                {
                    return;
                }

                if (string.IsNullOrEmpty(OnlineIP))
                {
                    return;
                }
                string ip;
                try
                {
                    // An address that ToStringIP cannot convert is only logged, and the user sees
                    // no message.
                    ip = OnlineIP.Trim().ToStringIP();
                }
                catch (Exception e)
                {
                    Unity.Logger.Error(@"TruckManager.log", @"Input ip error", e);
                    return;
                }

                //Cache
                try
                {
                    if (DataCache.Instance.Exists(ip))
                    {
                        SelectData = DataCache.Instance.GetOneCacheDataByIp(ip);
                        // The device already has an entry, so the entry whose host NIC list
                        // contains the typed address is selected and the drop-down is closed.
                        if (DeviceControls.Any(item => item.UserData.DeviceGuid.Equals(SelectData.DeviceGuid)))
                        {
                            Dispatcher.CheckBeginInvokeOnUI(() =>
                            {
                                DeviceControls.ForEach(item =>
                                {
                                    if (item.UserData.HostNicDtos.Any(obj => obj.IPAddress.Equals(ip)))
                                    {
                                        SelectDevice = item.DeviceControl;
                                    }
                                    _comBox.IsDropDownOpen = false;
                                });
                            });
                        }
                        else
                        {
                            // Not listed yet: devices for which IsOnlySelectCache returns true are
                            // refused first, then devices of another type, before the device is
                            // added and selected.
                            if (DataCache.Instance.IsOnlySelectCache(SelectData.DeviceGuid))
                            {
                                MessageBoxManager.ShowError("The device was already assigned!", MessageBoxButton.OK);
                                return;
                            }
                            if (!SelectData.CustomDeviceType.Equals(_oldData.CustomDeviceType))
                            {
                                MessageBoxManager.ShowError("The device type doesn't match!", MessageBoxButton.OK);
                                return;
                            }

                            Dispatcher.CheckBeginInvokeOnUI(() =>
                            {
                                var comboBoxItem = AddDevice(SelectData);
                                SelectDevice = comboBoxItem;
                                _comBox.IsDropDownOpen = false;
                            });
                        }
                        return;
                    }
                    else
                    {
                        if (!PingUnity.Instance.Ping(ip, 200))
                        {
                            Dispatcher.CheckBeginInvokeOnUI(() =>
                            {
                                MessageBoxManager.ShowError("Can not conncet to the defined IP address. Please check if the IP address is correct!", MessageBoxButton.OK);
                            });
                            return;
                        }
                    }
                }
                catch (Exception e)
                {
                    // Exceptions from the cache lookup or the ping are logged and reported as an
                    // unreachable address.
                    Unity.Logger.Error(@"TruckManager.log", @"Add Device error", e);
                    Dispatcher.CheckBeginInvokeOnUI(() =>
                    {
                        MessageBoxManager.ShowError("Can not conncet to the defined IP address. Please check if the IP address is correct!", MessageBoxButton.OK);
                    });
                    return;
                }
                //back-end
                //Device Not In Cache
                DiscoveryUnity.ReachClient(ip, (data) =>
                {
                    // A null discovery result is reported as unreachable; the assigned check below
                    // uses IsOnlySelectCacheAndOnline, unlike the IsOnlySelectCache check in the
                    // cached branch.
                    if (data == null)
                    {
                        Dispatcher.CheckBeginInvokeOnUI(() =>
                        {
                            MessageBoxManager.ShowError("The device is not reachable!", MessageBoxButton.OK);
                        });
                        return;
                    }
                    if (DataCache.Instance.IsOnlySelectCacheAndOnline(data.DeviceGuid))
                    {
                        Dispatcher.CheckBeginInvokeOnUI(() =>
                        {
                            MessageBoxManager.ShowError("The device was already assigned!", MessageBoxButton.OK);
                        });
                            return;
                    }
                    if (!data.CustomDeviceType.Equals(_oldData.CustomDeviceType))
                    {
                        Dispatcher.CheckBeginInvokeOnUI(() =>
                        {
                            MessageBoxManager.ShowError("The device type doesn't match!", MessageBoxButton.OK);
                        });
                        return;
                    }
                    Dispatcher.CheckBeginInvokeOnUI(() =>
                    {
                        var comboBoxItem = AddDevice(data);
                        SelectDevice = comboBoxItem;
                        _comBox.IsDropDownOpen = false;
                    });
                });

            });

        }
        #endregion
    }
}
