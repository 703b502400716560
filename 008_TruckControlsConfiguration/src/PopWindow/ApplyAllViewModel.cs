using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Truck.Configuration.IPlugin;
using Truck.Controls.Common;
using Truck.Controls.Configuration.RightPanel;
using Truck.Model.Configuration;
using Truck.Unity;
using Truck.Unity.Configuration.Data;
using Truck.Unity.Configuration.Lib;

namespace Truck.Controls.Configuration.PopWindow
{
    /// <summary>
    /// One device in the Apply All list.
    /// </summary>
    public class ApplyAllModel : ViewModelBase
    {
        private ApplyState? _state;
        private string _message;

        public CommonData Data { get; set; }
        public string DeviceName { get; set; }
        public string IpAddress { get; set; }

        /// <summary>
        /// Null until the device's apply starts.
        /// </summary>
        public ApplyState? State
        {
            get { return _state; }
            set
            {
                _state = value;
                RaisePropertyChanged("State");
            }
        }

        public string Message
        {
            get { return _message; }
            set
            {
                _message = value;
                RaisePropertyChanged("Message");
            }
        }
    }

    /// <summary>
    /// Applies the configuration of every modified online device, one device after the other:
    /// its host name and card edits, then each product through its plugin.
    /// </summary>
    public class ApplyAllViewModel : ViewModelBase
    {
        private readonly Action _closeAction;
        private bool _isBusy;

        public ApplyAllViewModel(Action closeAction, Dispatcher dispatcher)
        {
            _closeAction = closeAction;
            Dispatcher = dispatcher;
            // Only online devices are listed. The name shown is the modified host name when
            // ModifyData exists.
            DeviceList = new ObservableCollection<ApplyAllModel>(DataModifyCache.Instance.GetModifyAllCacheData()
                .Where(data => data.IsOnline)
                .Select(data => new ApplyAllModel
                {
                    Data = data,
                    DeviceName = (data.ModifyData ?? data).HostName,
                    IpAddress = data.SourceNicDto == null ? string.Empty : data.SourceNicDto.IPAddress
                }));
            // Runs on a worker task. The command is disabled while busy or when no device is
            // listed.
            ApplyCommand = new RelayCommand(() => Task.Factory.StartNew(ApplyAllDevices), () => !IsBusy && DeviceList.Count > 0);
            CloseCommand = new RelayCommand(() => _closeAction(), () => !IsBusy);
        }

        public Dispatcher Dispatcher { get; set; }

        public ObservableCollection<ApplyAllModel> DeviceList { get; private set; }

        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                _isBusy = value;
                RaisePropertyChanged("IsBusy");
                // IsBusy is set from the worker task. The requery is therefore posted to the UI
                // thread, so that Apply and Close are re-evaluated.
                Extension.CheckBeginInvokeOnUI(Dispatcher, CommandManager.InvalidateRequerySuggested);
            }
        }

        public ICommand ApplyCommand { get; set; }

        public ICommand CloseCommand { get; set; }

        private void ApplyAllDevices()
        {
            IsBusy = true;
            // Plugin errors are shown in the list, not in message boxes.
            TruckErrorMessageUnity.Instance.StartReceiveMsg(ErrorMessageScene.ApplyAllError);
            // The mouse hook is off for the whole run. The finally below restarts it on the UI
            // thread.
            MouseHook.Instance.Stop();
            try
            {
                foreach (var item in DeviceList)
                {
                    ApplyDevice(item);
                }
            }
            finally
            {
                // The finally restores the error message scene, the mouse hook and IsBusy even
                // when a device's infrastructure apply throws out of the loop.
                TruckErrorMessageUnity.Instance.StopReceiveMsg(0);
                Extension.CheckBeginInvokeOnUI(Dispatcher, () => MouseHook.Instance.Start());
                IsBusy = false;
            }
        }

        private void ApplyDevice(ApplyAllModel item)
        {
            item.State = ApplyState.Applying;
            // The host name and card edits kept by the device's right panel go to the device too.
            Dispatcher.Invoke(new Action(() =>
            {
                var panel = item.Data.ViewPanel == null ? null : item.Data.ViewPanel.DataContext as RightPanelViewModelBase;
                if (panel != null)
                {
                    panel.ApplyInfrastructure();
                }
            }));
            var failures = 0;
            var products = item.Data.Products.Where(p => p.Plugin != null && p.Plugin.RemotePlugin != null).ToList();
            foreach (var product in products)
            {
                try
                {
                    Logger.Info("Apply.log", string.Format("Device Name{0} Start Apply All {1}", item.DeviceName, product.ProductType));
                    try
                    {
                        product.Plugin.RemotePlugin.ApplyConfiguration(false);
                    }
                    catch (ApplicationRestartRequiredException ex)
                    {
                        var restart = false;
                        Dispatcher.Invoke(new Action(() =>
                        {
                            restart = MessageBoxManager.ShowWarning(string.Format("{0}: {1}", item.DeviceName, ex.Message), MessageBoxButton.YesNo);
                        }));
                        if (!restart)
                        {
                            throw;
                        }
                        item.State = ApplyState.Rebooting;
                        product.Plugin.RemotePlugin.ApplyConfiguration(true);
                    }
                    Logger.Info("Apply.log", string.Format("Device Name{0} End Apply All {1}", item.DeviceName, product.ProductType));
                }
                catch (Exception ex)
                {
                    failures++;
                    // Only the last failing product's message is kept.
                    item.Message = string.Format("{0}: {1}", product.ProductType, ex.Message);
                    Logger.Error("Apply.log", string.Format("Device Name{0} Apply All error {1}", item.DeviceName, product.ProductType), ex);
                    ExceptionMessageUnity.DealWithPluginExceptionAction(Dispatcher, item.Data, ex, "ApplyConfiguration");
                }
            }
            // With 3 products, 0 failures gives Finished, 1 gives CompletedWithError and 3 gives
            // Failed. A device with no plugin products ends Finished.
            item.State = failures == 0 ? ApplyState.Finished : failures < products.Count ? ApplyState.CompletedWithError : ApplyState.Failed;
        }

        /// <summary>
        /// The window stays open while the apply runs.
        /// </summary>
        public void ApplyAll_Closing(object sender, CancelEventArgs e)
        {
            if (IsBusy)
            {
                e.Cancel = true;
            }
        }
    }
}
