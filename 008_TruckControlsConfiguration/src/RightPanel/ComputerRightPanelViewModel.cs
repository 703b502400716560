using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using GalaSoft.MvvmLight.Command;
using Truck.Controls.Common;
using Truck.Model.Configuration;
using Truck.Unity;

namespace Truck.Controls.Configuration.RightPanel
{
    /// <summary>
    /// Class ComputerRightPanelViewModel.
    /// </summary>
    /// <seealso cref="RightPanelViewModelBase" />
    public class ComputerRightPanelViewModel : RightPanelViewModelBase
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="ComputerRightPanelViewModel" /> class.
        /// </summary>
        /// <param name="dataInfo">The data information.</param>
        /// <param name="dispatcher">The dispatcher.</param>
        /// <param name="resizeWindowUnity">The resize window unity.</param>
        public ComputerRightPanelViewModel(CommonData dataInfo, Dispatcher dispatcher, ResizeWindowUnity resizeWindowUnity) :
            base(dataInfo, dispatcher, resizeWindowUnity)
        {
            InitCommand();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the REMOTE desk command.
        /// </summary>
        /// <value>The REMOTE desk command.</value>
        public ICommand RemoteDeskCommand { get; set; }

        #endregion

        #region Methods

        public override void InitData(CommonData dataInfo)
        {
            try
            {
                if (dataInfo == null)
                {
                    return;
                }
                CommonData = dataInfo;

                InitRight();
                InitProduct();

                // Visible only when the device family is exactly "Computer"; comparison is
                // case-sensitive and ordinal.
                IsWindowsPC = !string.IsNullOrEmpty(dataInfo.DeviceFamily) && dataInfo.DeviceFamily.Equals("Computer") ? Visibility.Visible : Visibility.Collapsed;

                base.InitData(dataInfo);
            }
            catch (Exception e)
            {
                Logger.Error("TruckManager.log", "Init data error", e);
            }
        }

        /// <summary>
        /// Initializes the products.
        /// </summary>
        public override void InitProduct()
        {
            Products.Clear();
            foreach (var product in CommonData.Products)
            {
                // When offline, only products that have a plugin are listed.
                if (!CommonData.IsOnline && product.Plugin == null)
                {
                    continue;
                }

                // Handlers and callbacks are attached before Init so messages raised during
                // initialisation are not lost.
                ProductModelBase productModelBase = new ComputerProductModel(CommonData, ResizeWindowUnity);
                productModelBase.Message += GotMessage;
                productModelBase.ClearMessages += ClearMessages;

                productModelBase.Init(product);
                productModelBase.Parent = this;
                productModelBase.Dispatcher = Dispatcher;
                productModelBase.UpdateIcon = UpdateIconHandler;
                productModelBase.NodifyCanPastAction = b => CanPaste = b;
                productModelBase.BusyAndReadyAction = BusyAndReadyAction;
                Products.Add(productModelBase);
            }
            // The base initialisation runs on a worker thread after the list is filled, so it must
            // not depend on UI thread affinity.
            Task.Factory.StartNew(() =>
            {
                base.InitProduct();
            });
        }

        /// <summary>
        /// Initializes the command.
        /// </summary>
        private void InitCommand()
        {
            try
            {
                RemoteDeskCommand = new RelayCommand(() =>
                {
                    try
                    {
                        // Short 200 ms ping before launching the remote desktop client, so
                        // unreachable devices are reported quickly.
                        if (PingUnity.Instance.Ping(CommonData.SourceNicDto.IPAddress, 200))
                        {
                            // A false result means no remote desktop client could be started.
                            if (!Extension.MSTSC(CommonData.SourceNicDto.IPAddress))
                            {
                                MessageBoxManager.ShowError("There is no application ....", MessageBoxButton.OK);
                            }
                        }
                        else
                        {
                            MessageBoxManager.ShowError($"The device with IP address '{CommonData.SourceNicDto.IPAddress}' cannot be reached", MessageBoxButton.OK);
                        }
                    }
                    catch (Exception e)
                    {
                        Logger.Error("TruckManager.log", "TextChanged command error", e);
                    }
                });
            }
            catch (Exception e)
            {
                Logger.Error("TruckManager.log", "ComputerRightPanelViewModel", e);
            }
        }

        #endregion
    }
}
