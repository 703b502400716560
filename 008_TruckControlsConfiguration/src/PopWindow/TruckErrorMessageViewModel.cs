/*
 * Collects error messages pushed from any thread and shows them as rows in an error window.
 * NotifyANewMsg only enqueues into a synchronised queue. SetData starts a background task that
 * polls the queue every 5 ms, takes one message per pass and builds its CheckErrorModel on the
 * Dispatcher, so Dispatcher must be set before SetData runs. Dispose stops the polling loop and
 * empties both the queue and the row list. Commands close the window through CloseAction, which
 * the owner assigns, and the closing handler refuses to close while IsBusy is true.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Truck.Unity;
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Truck.Model.Configuration;
using Truck.Themes;

namespace Truck.Controls.Configuration.PopWindow
{
    public class TruckErrorMessageViewModel : ViewModelBase, IDisposable
    {
        private bool _isbusy = false;
        private ObservableCollection<CheckErrorModel> _deviceList = new ObservableCollection<CheckErrorModel>();
        private readonly Queue list;

        public TruckErrorMessageViewModel()
        {
            // The synchronized wrapper lets NotifyANewMsg enqueue from other threads while the
            // background task dequeues.
            list = Queue.Synchronized(new Queue());
            InitCommand();
            // Starts busy, so TruckErrorMessage_Closing cancels every close attempt until IsBusy
            // is set to false.
            IsBusy = true;
            _isTask = true;
        }
        /// <summary>
        /// Loop flag for the task started by SetData. Dispose clears it, and the loop exits on its
        /// next pass.
        /// </summary>
        private bool _isTask = true;

        #region [Property]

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

        public Dispatcher Dispatcher { get; set; }

        public  Action CloseAction { get; set; }

        #endregion

        #region [Method]

        public void NotifyANewMsg(CommonMessageModel data)
        {
            list.Enqueue(data);
        }

        public void SetData()
        {
            // Each call starts another polling task, and all of them share the same queue and
            // flag.
            Task.Factory.StartNew(() =>
            {
                while (true)
                {
                    // The sleep comes before the flag check, so after Dispose the loop ends within
                    // roughly one 5 ms pause.
                    System.Threading.Thread.Sleep(5);

                    if (_isTask == false)
                    {
                        break;
                    }

                    try
                    {
                        if (list.Count > 0)
                        {
                            // The "as" cast turns any item that is not a CommonMessageModel into
                            // null, which is skipped without building a row.
                            var temp = list.Dequeue() as CommonMessageModel;
                            if (temp == null)
                            {
                                continue;
                            }
                            // Rows are built on the UI thread because DeviceList is bound to the
                            // view, and WPF expects changes to a bound ObservableCollection on the
                            // dispatcher thread that owns the binding.
                            Extension.CheckBeginInvokeOnUI(Dispatcher, () =>
                            {
                                Logger.Info("ErrorManageUnit.log", "start create data in the NotifyANewMsg");
                                var data = new CheckErrorModel();

                                // Pending ModifyData wins over the stored host name and address,
                                // matching the row-building rule in CheckErrorViewModel.InitData.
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

                                ImageUnity.LoadDeviceIconAsync(data.Data, () =>
                                    {
                                        data.ICon = ImageUnity.LoadDeviceIconOnLocal(data.Data);
                                    });
                                DeviceList.Add(data);

                                Logger.Info("ErrorManageUnit.log", "end create data in the NotifyANewMsg");
                            });
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Info("ErrorManageUnit.log", "create data error in the NotifyANewMsg",ex);
                    }
                }
            });
        }

        #region [InitCommand]

        private void InitCommand()
        {
            OKCommand = new RelayCommand(() =>
            {
                if (CloseAction != null)
                {
                    CloseAction.Invoke();
                }
            });

            CancelCommand = new RelayCommand<CheckErrorModel>(x =>
            {
                if (CloseAction != null)
                {
                    CloseAction.Invoke();
                }
            });

            GoToDeviceCommand = new RelayCommand<CommonData>(data =>
            {
                ConfigurationActions.SelectDeviceAction(data);
                if (CloseAction != null)
                {
                    CloseAction.Invoke();
                }
            });

        }
        #endregion

        #region  [Event]

        /// <summary>
        /// This is a plain method and is not subscribed here; it has to be attached to the window's
        /// Closing event to take effect.
        /// </summary>
        public void TruckErrorMessage_Closing(object sender, CancelEventArgs e)
        {
            if (IsBusy)
            {
                e.Cancel = true;
            }
        }
        #endregion
        /// <summary>
        /// Ends the SetData loop by clearing its flag, and drops both queued and displayed
        /// messages.
        /// </summary>
        public void Dispose()
        {
            list.Clear();
            _deviceList.Clear();
            _isTask = false;
        }
        #endregion
    }
}
