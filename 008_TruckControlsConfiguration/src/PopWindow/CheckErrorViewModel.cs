/*
 * Backs the check-error popup by turning the static SelectedList of messages into rows at
 * construction. It sorts those rows into two lists: devices whose reserved GbE connections can be
 * set, and other configuration errors. Four visibility properties, each derived from whether one
 * list has items, switch the window's sections. Commands close the window through the action
 * passed in, jump to a device through ConfigurationActions, or write GbE prioritisation parameters
 * to a device's first product plugin and report the outcome in that row's Message. SelectedList is
 * static and shared, so it must be set before each new instance is built.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Lib.Base;
using Truck.Model.Configuration;
using Truck.Unity;
using Truck.Unity.Configuration.Lib;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Truck.Themes;

namespace Truck.Controls.Configuration.PopWindow
{
    /// <summary>
    /// Check视图的数据上下文类
    /// </summary>
    public class CheckErrorViewModel : ViewModelBase
    {

        #region [Constructor]
        /// <summary>
        /// InitCommand runs before InitData. The close action may be null, in which case every
        /// closing command simply does nothing.
        /// </summary>
        public CheckErrorViewModel(Action colseAction,Dispatcher dispatcher)
        {
            Dispatcher = dispatcher;
            _colseAction = colseAction;
            InitCommand();
            InitData();
        }
        #endregion

        #region [Property]
        private readonly Action _colseAction;

        /// <summary>
        /// Check开始按钮
        /// </summary>
        public ICommand OKCommand { get; set; }

        /// <summary>
        /// Check放弃按钮
        /// </summary>
        public ICommand CancelCommand { get; set; }

        /// <summary>
        /// 前往设备删除按钮
        /// </summary>
        public ICommand GoToDeviceCommand { get; set; }

        public ICommand SetGbePrioritiesCommand { get; set; }

        private bool _isbusy = false;

        /// <summary>
        /// 获取该界面是否能进行其他操作
        /// </summary>
        public bool IsBusy
        {
            get
            {
                return _isbusy;
            }
            set
            {
                _isbusy = value;
                RaisePropertyChanged("IsBusy");
            }
        }

        private ObservableCollection<CheckErrorModel> _deviceList = new ObservableCollection<CheckErrorModel>();

        /// <summary>
        /// 该界面中显示的设备集合
        /// </summary>
        public ObservableCollection<CheckErrorModel> DeviceList
        {
            get
            {
                return _deviceList;
            }
            set
            {
                _deviceList = value;
                RaisePropertyChanged("DeviceList");
            }
        }

        private Visibility _setLoResErrorWindowsVisibility = Visibility.Collapsed;
      
		/// <summary>
		/// Time: 09.18, Associate property of "SetLoResErrorWindows" in the CheckError.xaml
		/// </summary>
		public Visibility SetLoResErrorWindowsVisibility
        {
            get
            {
                return _setLoResErrorWindowsVisibility;
            }
            set
            {
                _setLoResErrorWindowsVisibility = value;
                RaisePropertyChanged("SetLoResErrorWindowsVisibility");
            }
        }

        private Visibility _noSetLoResErrorWindowsVisibility = Visibility.Collapsed;
      
		/// <summary>
		/// Time: 09.18, Associate property of "NoSetLoResErrorWindows" in the CheckError.xaml
		/// </summary>
		public Visibility NoSetLoResErrorWindowsVisibility
        {
            get
            {
                return _noSetLoResErrorWindowsVisibility;
            }
            set
            {
                _noSetLoResErrorWindowsVisibility = value;
                RaisePropertyChanged("NoSetLoResErrorWindowsVisibility");
            }
        }

        private Visibility _configurationErrorWindowsVisibility = Visibility.Collapsed;
      
		/// <summary>
		/// Time: 09.18, Associate property of "ConfigurationErrorWindows" in the CheckError.xaml
		/// </summary>
		public Visibility ConfigurationErrorWindowsVisibility
        {
            get
            {
                return _configurationErrorWindowsVisibility;
            }
            set
            {
                _configurationErrorWindowsVisibility = value;
                RaisePropertyChanged("ConfigurationErrorWindowsVisibility");
            }
        }

        private Visibility _noConfigurationErrorWindowsVisibility = Visibility.Collapsed;
      
		/// <summary>
		/// Time: 09.18, Associate property of "NoConfigurationErrorWindows" in the CheckError.xaml
		/// </summary>
		public Visibility NoConfigurationErrorWindowsVisibility
        {
            get
            {
                return _noConfigurationErrorWindowsVisibility;
            }
            set
            {
                _noConfigurationErrorWindowsVisibility = value;
                RaisePropertyChanged("NoConfigurationErrorWindowsVisibility");
            }
        }

        private ObservableCollection<CheckErrorModel> _reservedConnectionsErrorList = new ObservableCollection<CheckErrorModel>();

        public ObservableCollection<CheckErrorModel> ReservedConnectionsErrorList
        {
            get
            {
                return _reservedConnectionsErrorList;
            }
            set
            {
                _reservedConnectionsErrorList = value;
                RaisePropertyChanged("ReservedConnectionsErrorList");
            }
        }

        #endregion

        #region [Method]

        public System.Windows.Threading.Dispatcher Dispatcher { get; set; }

        /// <summary>
        /// Static and read only by InitData, so whatever was assigned last is what the next
        /// instance shows. A null value makes the foreach throw, which the catch logs, leaving both
        /// lists empty and all four visibilities at their initial Collapsed.
        /// </summary>
        public static IEnumerable<CommonMessageModel> SelectedList { get; set; }

        private void InitData()
        {
            try
            {
                foreach (CommonMessageModel temp in SelectedList)
                {
                    var data = new CheckErrorModel();

                    // When the device has pending modifications, its name and address come from
                    // ModifyData rather than the stored values, so the row shows the edited
                    // identity.
                    if (temp.Data.ModifyData != null)
                    {
                        data.DeviceName = temp.Data.ModifyData.HostName;
                        data.IpAddress = temp.Data.ModifyData.SourceNicDto.IPAddress;
                    }
                    else
                    {
                        data.DeviceName = temp.Data.HostName;
                        data.IpAddress = temp.Data.SourceNicDto.IPAddress;
                    }
                    data.Data = temp.Data;
                    data.Message = temp.Message;
                    data.ConfigurationPart = temp.ConfigurationPart;

                    data.DesiredLoResConnections = temp.DesiredLoResConnections;
                    data.DesiredHiResConnections = temp.DesiredHiResConnections;
                    data.DesiredUnreservedConnections = temp.DesiredUnreservedConnections;

                    // The callback fills in the icon once the asynchronous load finishes, so a row
                    // can appear without an icon and gain it later through ICon's change
                    // notification.
                    ImageUnity.LoadDeviceIconAsync(data.Data, () =>
                        {
                            data.ICon = ImageUnity.LoadDeviceIconOnLocal(data.Data);
                        });
                    // A message flagged for either low- or high-resolution reservation goes to
                    // ReservedConnectionsErrorList with its set button shown. Every other message
                    // goes to DeviceList with the button hidden.
                    if (temp.SetLoRes || temp.SetHiRes)
                    {
                        data.SetReservedConnectionButtonVisibility = Visibility.Visible;
                        ReservedConnectionsErrorList.Add(data);
                    }
                    else
                    {
                        data.SetReservedConnectionButtonVisibility = Visibility.Collapsed;
                        DeviceList.Add(data);
                    }
                }

                // Each pair is complementary, so exactly one of the two sections per list is
                // visible. For example, two reserved-connection rows and no others give SetLoRes
                // Visible, NoSetLoRes Collapsed, ConfigurationError Collapsed and
                // NoConfigurationError Visible.
                SetLoResErrorWindowsVisibility = ReservedConnectionsErrorList.Any() ? Visibility.Visible : Visibility.Collapsed;
                NoSetLoResErrorWindowsVisibility = ReservedConnectionsErrorList.Any() ? Visibility.Collapsed : Visibility.Visible;
                ConfigurationErrorWindowsVisibility = DeviceList.Any() ? Visibility.Visible : Visibility.Collapsed;
                NoConfigurationErrorWindowsVisibility = DeviceList.Any() ? Visibility.Collapsed : Visibility.Visible;
            }
            catch (Exception ex)
            {
                Logger.Error("TruckManager.log", "InitData Error", ex);
            }
        }

        #region [InitCommand]

        private void InitCommand()
        {
            OKCommand = new RelayCommand(() =>
            {
                if (_colseAction != null)
                {
                    _colseAction();
                }
            });

            // The row parameter is ignored; cancelling only closes the window, the same as
            // OKCommand.
            CancelCommand = new RelayCommand<CheckErrorModel>(x =>
            {
                if (_colseAction != null)
                {
                    _colseAction();
                }
            });

            // Expects the row's CommonData as its parameter, not the CheckErrorModel, and selects
            // that device before closing.
            GoToDeviceCommand = new RelayCommand<CommonData>(data =>
            {
                ConfigurationActions.SelectDeviceAction(data);
                if (_colseAction != null)
                {
                    _colseAction();
                }
            });

            // Writes to the remote plugin of the device's first product in a fixed order: proxy
            // codecs enabled, prioritisation mode enabled, then each connection count that is
            // above zero. For example, DesiredLoResConnections 2 and DesiredHiResConnections 0
            // produce three writes, the last setting the lores count to "2".
            SetGbePrioritiesCommand = new RelayCommand<CheckErrorModel>((CheckErrorModel model) =>
                {

                    try
                    {
                        model.Data.Products[0].Plugin.RemotePlugin.SetParameterValue(
                                                    "/video/codecs/proxy/enabled", "true");
                        model.Data.Products[0].Plugin.RemotePlugin.SetParameterValue(
                                                    "/network/gbe/connections/prioritizationmode", "Enabled");
                        if (model.DesiredLoResConnections > 0)
                        {
                            // Invariant culture keeps the count as plain digits whatever the UI
                            // locale is.
                            model.Data.Products[0].Plugin.RemotePlugin.SetParameterValue(
                                                    "/network/gbe/connections/lores/count",
                                                    model.DesiredLoResConnections.ToString(
                                                        System.Globalization.CultureInfo.InvariantCulture));
                        }
                        if (model.DesiredHiResConnections > 0)
                        {
                            model.Data.Products[0].Plugin.RemotePlugin.SetParameterValue(
                                                    "/network/gbe/connections/hires/count",
                                                    model.DesiredHiResConnections.ToString(
                                                        System.Globalization.CultureInfo.InvariantCulture));
                        }
                        // Success hides the button so the same settings are not sent again from
                        // this row. A failure keeps it visible so the user can retry, with the
                        // exception text shown in Message.
                        model.Message = "Gbe priorities were set successfully";
                        model.SetReservedConnectionButtonVisibility = Visibility.Collapsed;
                    }
                    catch (Exception ex)
                    {
                        model.Message = string.Format("Set LoRes failed: {0}", ex.Message);
                        model.SetReservedConnectionButtonVisibility = Visibility.Visible;
                    }
                });
        }
        #endregion



        #endregion
    }

}
