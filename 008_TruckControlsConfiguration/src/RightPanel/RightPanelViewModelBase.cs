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
using Truck.Controls.Configuration.RightPanel.Model;
using Truck.Model.Configuration;
using Truck.Unity;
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
            CommonData = dataInfo;
            // The derived panel builds its products for the device at once.
            InitData(dataInfo);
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
        /// Host name and cards as last edited (ModifyData), else as the device reports them.
        /// </summary>
        public void InitRight()
        {
            var data = CommonData.ModifyData ?? CommonData;
            HostName = new ModifyItem(data.HostName);
            NicList = data.HostNicDtos.Select(nic => new NicModel(nic)).ToList();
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
        /// A product reports whether its configuration changed; the tile shows it with the host
        /// name and card edits.
        /// </summary>
        public void UpdateIconHandler(object sender, bool isChanged)
        {
            var infrastructureChanged = HostName.IsModify || NicList.Any(nic =>
                nic.EthernetSelected.IPAddress.IsModify || nic.EthernetSelected.SubnetMask.IsModify || nic.EthernetSelected.GatewayMask.IsModify);
            if (UpdateIcon != null)
            {
                UpdateIcon(this, new DataState(isChanged || infrastructureChanged, string.Empty));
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
