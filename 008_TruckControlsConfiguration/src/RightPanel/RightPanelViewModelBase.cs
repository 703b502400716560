using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Lib.Common;
using Torbetor.Discovery;
using Truck.Controls.Configuration.RightPanel.Model;
using Truck.Model.Configuration;
using Truck.Unity;
using Truck.Unity.Configuration.Discovery;
using Truck.Unity.Configuration.Lib;

namespace Truck.Controls.Configuration.RightPanel
{
    /// <summary>
    /// Base of the right panel view models: the device's host name and network cards, one product
    /// model per product, the panel width, and the callbacks to the device's tile.
    /// </summary>
    public abstract class RightPanelViewModelBase : ViewModelBase, IDisposable
    {
        #region Fields

        private const double DefaultWidth = 480;
        private readonly List<MessageArgs> _messageList = new List<MessageArgs>();
        private GridLength _gridLength = new GridLength(DefaultWidth);
        private bool _canPaste;
        private bool _submenuIsOpen;
        private Visibility _isWindowsPC = Visibility.Collapsed;
        private ModifyItem _hostName = new ModifyItem(string.Empty);
        private List<NicModel> _nicList = new List<NicModel>();
        private bool _pluginChanged;

        #endregion

        #region Constructor

        protected RightPanelViewModelBase(CommonData dataInfo, Dispatcher dispatcher, ResizeWindowUnity resizeWindowUnity)
        {
            Dispatcher = dispatcher;
            ResizeWindowUnity = resizeWindowUnity;
            TempGridLength = _gridLength;
            Products = new ObservableCollection<ProductModelBase>();
            Messages = new ObservableCollection<string>();
            // Out-of-process plugin panels do not follow a splitter drag, so they are hidden while
            // the splitter moves.
            GridSplitDragStarted = () => SetPluginPanelsVisibility(Visibility.Hidden);
            GridSplitDragCompleted = () => SetPluginPanelsVisibility(Visibility.Visible);
            RightPanelCommand = new RelayCommand(() => ResizeWindowUnity.ToggleRightPanel());
            ApplyCommand = new RelayCommand(ApplyInfrastructure);
            CommonData = dataInfo;
            // The derived panel builds its products once the tile has set its callbacks.
            Dispatcher.BeginInvoke(new Action(() => InitData(dataInfo)));
        }

        #endregion

        #region Properties

        public CommonData CommonData { get; set; }

        public Dispatcher Dispatcher { get; set; }

        public ResizeWindowUnity ResizeWindowUnity { get; set; }

        public ObservableCollection<ProductModelBase> Products { get; private set; }

        /// <summary>
        /// Product messages as "product: text".
        /// </summary>
        public ObservableCollection<string> Messages { get; private set; }

        public ModifyItem HostName
        {
            get { return _hostName; }
            set
            {
                _hostName = value;
                RaisePropertyChanged("HostName");
            }
        }

        public List<NicModel> NicList
        {
            get { return _nicList; }
            set
            {
                _nicList = value;
                RaisePropertyChanged("NicList");
            }
        }

        public GridLength GridLength
        {
            get { return _gridLength; }
            set
            {
                _gridLength = value;
                RaisePropertyChanged("GridLength");
            }
        }

        /// <summary>
        /// Width restored when the collapsed panel opens again.
        /// </summary>
        public GridLength TempGridLength { get; set; }

        /// <summary>
        /// True once the products have been initialised.
        /// </summary>
        public bool IsInit { get; set; }

        public bool IsAdvanceMode { get; set; }

        public bool CanPaste
        {
            get { return _canPaste; }
            set
            {
                _canPaste = value;
                RaisePropertyChanged("CanPaste");
            }
        }

        public bool SubmenuIsOpen
        {
            get { return _submenuIsOpen; }
            set
            {
                _submenuIsOpen = value;
                RaisePropertyChanged("SubmenuIsOpen");
            }
        }

        public bool CanCloseMenuItem { get; set; }

        public MenuItem OpenMenuItem { get; set; }

        public Visibility IsWindowsPC
        {
            get { return _isWindowsPC; }
            set
            {
                _isWindowsPC = value;
                RaisePropertyChanged("IsWindowsPC");
            }
        }

        public ICommand RightPanelCommand { get; set; }

        /// <summary>
        /// Sends the host name and card edits to the device.
        /// </summary>
        public ICommand ApplyCommand { get; set; }

        public Action GridSplitDragStarted { get; set; }

        public Action GridSplitDragCompleted { get; set; }

        public EventHandler<bool> NotifyBusy { get; set; }

        public EventHandler<DataState> UpdateIcon { get; set; }

        public EventHandler UpdateData { get; set; }

        public EventHandler<CommonData> CallBackEventHandler { get; set; }

        public EventHandler AssociateHandle { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Called by the derived panels after they have set CommonData and built the products.
        /// </summary>
        public virtual void InitData(CommonData dataInfo)
        {
            if (UpdateData != null)
            {
                UpdateData(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Brings the plugins of an online device online, then marks the panel initialised.
        /// </summary>
        public virtual void InitProduct()
        {
            if (CommonData.IsOnline)
            {
                foreach (var product in CommonData.Products.ToArray())
                {
                    InitPlugin(product);
                }
            }
            IsInit = true;
        }

        /// <summary>
        /// Host name and cards as the device reports them, showing the last edits (ModifyData).
        /// Each edit is kept in ModifyData and marks the device as modified.
        /// </summary>
        public void InitRight()
        {
            var data = CommonData.ModifyData ?? CommonData;
            HostName = new ModifyItem(CommonData.HostName) { Value = data.HostName };
            NicList = CommonData.HostNicDtos.Select((nic, i) => new NicModel(nic, i < data.HostNicDtos.Count ? data.HostNicDtos[i] : nic)).ToList();
            foreach (var item in NicList.SelectMany(nic => new[] { nic.EthernetSelected.IPAddress, nic.EthernetSelected.SubnetMask, nic.EthernetSelected.GatewayMask }).Concat(new[] { HostName }))
            {
                item.PropertyChanged += (sender, e) =>
                {
                    if (e.PropertyName != "Value")
                    {
                        return;
                    }
                    var modifyData = CommonData.ModifyData ?? (CommonData.ModifyData = CommonData.Clone(false));
                    modifyData.HostName = HostName.Value;
                    modifyData.HostNicDtos = NicModel.ConvertToHostNicDtosList(NicList);
                    UpdateIconHandler(this, _pluginChanged);
                };
            }
        }

        /// <summary>
        /// An online device gets the edited host name and cards; its next report refreshes the
        /// panel and the tile, and resumes an association waiting for the change. An offline
        /// device keeps the edits in ModifyData until it is associated.
        /// </summary>
        public void ApplyInfrastructure()
        {
            if (!CommonData.IsOnline)
            {
                return;
            }
            if (HostName.IsModify)
            {
                DiscoveryUnity.ChangeClientHostName(HostName.Value, CommonData.SourceNicDto.MACAddress, CommonData.DeviceGuid, InfrastructureChanged, true);
            }
            var nics = NicModel.ConvertToHostNicDtosList(NicList).Where((nic, i) => NicList[i].IsModify).Select(nic => new DiscoveryHostNicDto
            {
                FriendlyName = nic.FriendlyName,
                MACAddress = nic.MACAddress,
                IPAddress = nic.IPAddress,
                SubNetMask = nic.SubNetMask,
                DefaultGateway = nic.DefaultGateway,
                MTU = nic.MTU
            }).ToList();
            if (nics.Count > 0)
            {
                DiscoveryUnity.ChangeClientsIPConfigurations(nics, CommonData.DeviceGuid, InfrastructureChanged, true);
            }
        }

        /// <summary>
        /// Null data means the device did not report the change in time; the edits stay.
        /// </summary>
        private void InfrastructureChanged(CommonData data, bool isRoot)
        {
            if (data == null)
            {
                return;
            }
            Extension.CheckBeginInvokeOnUI(Dispatcher, () =>
            {
                InitRight();
                UpdateIconHandler(this, _pluginChanged);
                if (CallBackEventHandler != null)
                {
                    CallBackEventHandler(this, CommonData);
                }
                if (AssociateHandle != null)
                {
                    AssociateHandle(this, EventArgs.Empty);
                }
            });
        }

        /// <summary>
        /// Switches the product's plugin to online mode on the device's source address; loaded
        /// configuration data stays offline.
        /// </summary>
        public void InitPlugin(Product product)
        {
            if (product.Plugin == null || product.Plugin.RemotePlugin == null || CommonData.IsLoadConfigData
                || CommonData.SourceNicDto == null || string.IsNullOrEmpty(CommonData.SourceNicDto.IPAddress))
            {
                return;
            }
            try
            {
                product.Plugin.RemotePlugin.SwitchToOnlineMode(
                    System.Net.IPAddress.Parse(CommonData.SourceNicDto.IPAddress.ToStringIP()),
                    System.Net.IPAddress.Parse(CommonData.SourceNicDto.SubNetMask.ToStringIP()));
            }
            catch (Exception ex)
            {
                Logger.Error("TruckManager.log", "SwitchToOnlineMode error", ex);
                ExceptionMessageUnity.DealWithPluginExceptionAction(Dispatcher, CommonData, ex, "SwitchToOnlineMode");
            }
        }

        internal void GotMessage(object sender, MessageArgs e)
        {
            Extension.CheckBeginInvokeOnUI(Dispatcher, () =>
            {
                _messageList.Add(e);
                Messages.Add(string.Format("{0}: {1}", e.ProductName, e.Message));
            });
        }

        internal void ClearMessages(object sender, MessageType messageType)
        {
            Extension.CheckBeginInvokeOnUI(Dispatcher, () =>
            {
                _messageList.RemoveAll(item => item.MessageType == messageType);
                Messages.Clear();
                _messageList.ForEach(item => Messages.Add(string.Format("{0}: {1}", item.ProductName, item.Message)));
            });
        }

        /// <summary>
        /// A product reports whether its configuration changed; the tile and the save prompt count
        /// it with the host name and card edits.
        /// </summary>
        public void UpdateIconHandler(object sender, bool isChanged)
        {
            _pluginChanged = isChanged;
            var changed = isChanged || HostName.IsModify || NicList.Any(nic => nic.IsModify);
            SaveConfigUnity.Instance.UpdateDeviceModificationStatus(CommonData.DeviceGuid, changed);
            if (UpdateIcon != null)
            {
                UpdateIcon(this, new DataState(changed, string.Empty));
            }
        }

        /// <summary>
        /// A product is busy or ready again; the tile gets the product's guid as sender.
        /// </summary>
        public void BusyAndReadyAction(string productGuid, bool isBusy)
        {
            if (NotifyBusy != null)
            {
                NotifyBusy(productGuid, isBusy);
            }
        }

        /// <summary>
        /// True when the mouse pointer is over one of the plugin panels.
        /// </summary>
        public bool IsMouseInPlugin()
        {
            var point = Win32Api.Win32GetCursorPos();
            return Products.Any(product =>
            {
                var panel = product.PluginPanel;
                if (panel == null || !panel.IsVisible)
                {
                    return false;
                }
                var position = panel.PointFromScreen(point);
                return position.X >= 0 && position.Y >= 0 && position.X <= panel.ActualWidth && position.Y <= panel.ActualHeight;
            });
        }

        /// <summary>
        /// Mouse wheel turns caught by the mouse hook (plugin panels live in another process)
        /// scroll this panel.
        /// </summary>
        public void RegisterMouseWheelAction()
        {
            MouseHook.Instance.MouseWheelAction = delta =>
            {
                var view = CommonData == null ? null : CommonData.ViewPanel;
                if (view == null)
                {
                    return;
                }
                var scrollViewer = view as ScrollViewer ?? view.FindInVisualTree<ScrollViewer>().FirstOrDefault();
                if (scrollViewer != null)
                {
                    scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset - delta);
                }
            };
        }

        private void SetPluginPanelsVisibility(Visibility visibility)
        {
            foreach (var product in Products)
            {
                if (product.PluginPanel != null)
                {
                    product.PluginPanel.Visibility = visibility;
                }
            }
        }

        public virtual void Dispose()
        {
            foreach (var product in Products)
            {
                product.Dispose();
            }
            Products.Clear();
            NotifyBusy = null;
            UpdateIcon = null;
            UpdateData = null;
            CallBackEventHandler = null;
            AssociateHandle = null;
        }

        #endregion
    }
}
