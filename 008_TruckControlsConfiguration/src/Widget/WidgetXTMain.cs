/*
 * A WPF user control and view model for an XT server widget, showing recorder and player counts,
 * codec, version, LSM remotes, network name and number, and a clear-disk flag. SetData restores a
 * stored XTData object from WidgetData.Metadata and applies it to the bound properties. It then
 * calls UpdateWidgetStatus, which overwrites those values with live readings from the first
 * product's remote plugin when one is present. UpdateWidgetStatus ends by writing XTData back into
 * Metadata as JSON, so the saved data follows the last readings. XTLsm and Card are small bindable
 * models for the remote list and the card address.
 */
using GalaSoft.MvvmLight;
using System.Windows.Controls;
using Truck.Controls.Configuration.RightPanel;
using Truck.Model.Configuration;
using Truck.Model.Configuration.Wizard;
using Truck.Unity;
using Truck.Unity.Configuration.Data;
using System.Collections.ObjectModel;
using System.Windows;
using Truck.Controls.Configuration.Associate;
using System;
using Truck.Controls.Configuration.Controls;
using GalaSoft.MvvmLight.Command;
using System.Windows.Input;
using Microsoft.Practices.ObjectBuilder2;
using Lib.Base;
using System.IO;

namespace Truck.Controls.Configuration.Widget
{
    /// <summary>
    /// Interaction logic for WidgetXTMain.xaml
    /// </summary>
    public partial class WidgetXTMain : UserControl
    {
        /// <summary>
        /// The view model is built and set as DataContext before InitializeComponent, so bindings
        /// resolve against it when the XAML loads. The Dispatcher is handed over afterwards for the
        /// copy and paste commands.
        /// </summary>
        public WidgetXTMain(ResizeWindowUnity resizeWindowUnity)
        {
            WidgetXTMainViewModel widgetXTMainViewModel = new WidgetXTMainViewModel(resizeWindowUnity);
            DataContext = widgetXTMainViewModel;
            InitializeComponent();
            widgetXTMainViewModel.Dispatcher = Dispatcher;
        }
    }

    public class WidgetXTMainViewModel : WidgetViewModelBase
    {
        /// <summary>
        /// Makes ChangeIconOpacity run CheckPluginExist once before its first read of
        /// _bPluginExistBefore, so the offline branch never sees an unchecked value.
        /// </summary>
        private bool _bFirstCheckPlugin = true;
        /// <summary>
        /// Result of the most recent CheckPluginExist call. It is used for the icon opacity while
        /// the widget is offline.
        /// </summary>
        private bool _bPluginExistBefore;
        private string _codec;
        private Visibility _clearDiskVisibility = Visibility.Collapsed;
        private double _iconOpacity;
        private int _playerNumber;
        private double _recorderIconOpacity;
        private int _recorderNumber;
        private Visibility _slsmVisiable = Visibility.Hidden;
        private string _versionNum = string.Empty;
        private ObservableCollection<XTLsm> _xtLsms;
        private int _remoteCount;
        private int _lsmConnectCount;
        private string _card;
        /// <summary>
        /// Shared state between the stored metadata and the plugin readings. SetData loads it,
        /// UpdateWidgetStatus updates it, and it is serialized back into Metadata.
        /// </summary>
        private XTData _xtData;
        private string _xnetName;
        private short _xnetNumber;

        public WidgetXTMainViewModel(ResizeWindowUnity resizeWindowUnity)
            : base(resizeWindowUnity)
        {
            _xtLsms = new ObservableCollection<XTLsm>();
            _xtData = new XTData();
            AddEventHandler();
            InitCommand();
            // Codec follows the wizard's main selection. A null event argument or an empty
            // CodecIntra leaves the current Codec unchanged.
            WizardDataCache.Instance.UpdateMainSelectEvent += (sender, data) =>
            {
                if (null != data && !data.AVSettingModel.Video.CodecIntra.IsNullOrEmpty())
                    Codec = data.AVSettingModel.Video.CodecIntra;
            };
        }

        public Visibility SlsmVisiable
        {
            get { return _slsmVisiable; }
            set
            {
                _slsmVisiable = value;
                RaisePropertyChanged(() => SlsmVisiable);
            }
        }

        public Visibility ClearDiskVisibility
        {
            get { return _clearDiskVisibility; }
            set
            {
                _clearDiskVisibility = value;
                RaisePropertyChanged(() => ClearDiskVisibility);
            }
        }

        public double RecorderPlayerCodecIconOpacity
        {
            get { return _recorderIconOpacity; }
            set
            {
                _recorderIconOpacity = value;
                RaisePropertyChanged(() => RecorderPlayerCodecIconOpacity);
            }
        }

        public double IconTextOpacity
        {
            get
            {
                return _iconOpacity;
            }
            set
            {
                _iconOpacity = value;
                RaisePropertyChanged(() => IconTextOpacity);
            }
        }

        public string XnetName
        {
            get
            {
                return _xnetName;
            }
            set
            {
                _xnetName = value;
                RaisePropertyChanged(() => XnetName);
            }
        }

        public short XnetNumber
        {
            get
            {
                return _xnetNumber;
            }
            set
            {
                _xnetNumber = value;
                RaisePropertyChanged(() => XnetNumber);
            }
        }

        #region Commands

        public ICommand AssociateCommand { get; set; }

        public ICommand CopyCommand { get; set; }

        public ICommand PasteCommand { get; set; }

        public ICommand KeyDownCommand { get; set; }

        #endregion

        #region Properties

        public int RecorderNumber
        {
            get { return _recorderNumber; }
            set
            {
                _recorderNumber = value;
                RaisePropertyChanged(() => RecorderNumber);
            }
        }

        public int PlayerNumber
        {
            get { return _playerNumber; }
            set
            {
                _playerNumber = value;
                RaisePropertyChanged(() => PlayerNumber);
            }
        }

        public string Codec
        {
            get
            {
                return _codec;
            }
            set
            {
                _codec = value;
                RaisePropertyChanged(() => Codec);
            }
        }

        public string VersionNum
        {
            get
            {
                return _versionNum;
            }
            set
            {
                _versionNum = value;
                RaisePropertyChanged(() => VersionNum);
            }
        }

        public string Card
        {
            get { return _card; }
            set
            {
                _card = value;
                RaisePropertyChanged(() => Card);
            }
        }
        
        public ObservableCollection<XTLsm> XtLsms
        {
            get { return _xtLsms; }
            set
            {
                _xtLsms = value;
                RaisePropertyChanged(() => XtLsms);
            }
        }

        public int RemoteCount
        {
            get { return _remoteCount; }
            set
            {
                _remoteCount = value;
                RaisePropertyChanged(() => RemoteCount);
            }
        }

        public int LsmConnectCount
        {
            get { return _lsmConnectCount; }
            set
            {
                _lsmConnectCount = value;
                RaisePropertyChanged(() => LsmConnectCount);
            }
        }

        #endregion

        /// <summary>
        /// Empties the LSM collection before the base class releases the rest.
        /// </summary>
        public override void Dispose()
        {
            XtLsms.Clear();
            base.Dispose();
        }

        public override void SetData()
        {
            try
            {
                // When Metadata is null or empty, _xtData keeps its previous object, which is the
                // empty XTData from the constructor on first use.
                if (!string.IsNullOrEmpty(WidgetData.Metadata))
                {
                    _xtData = WidgetData.Metadata.ToObjectInTM<XTData>();
                }
                base.SetData();

                // A provisional value from the wizard label. Stored config or a live plugin
                // reading may replace it further down.
                Codec = WizardDataCache.Instance.GetWizardData().AVSettingModel.Video.CodecIntraLabel;

                try
                {
                    // The version comes from the first product's plugin when one is loaded, and
                    // otherwise from its ProductVersion text if that is not empty. A failure is
                    // logged and SetData carries on.
                    if (WidgetData.Products.Count > 0 && null != WidgetData.Products[0].Plugin)
                    {
                        VersionNum = WidgetData.Products[0].Plugin.RemotePlugin.GetProductVersion().ToVersionNum();
                    }
                    else if (WidgetData.Products.Count > 0)
                    {
                        string versionStr = WidgetData.Products[0].ProductVersion;
                        if (!string.IsNullOrEmpty(versionStr))
                        {
                            VersionNum = versionStr;
                        }
                    }
                }
                catch (Exception exception)
                {
                    Unity.Logger.Error("TruckManager.log", @"get icon from plugin error", exception);
                }

                ChangeIconOpacity();

                // Restores the saved layout. For example, RemoteCount 3 yields remotes with Index
                // 1, 2 and 3, all disconnected. A count of 0 or less leaves the list empty.
                if (WidgetData.IsLoadConfigData)
                {
                    RecorderNumber = _xtData.RecorderCount;
                    PlayerNumber = _xtData.PlayerCount;

                    XtLsms.Clear();
                    for (var i = 1; i <= _xtData.RemoteCount; i++)
                    {
                        XtLsms.Add(new XTLsm
                        {
                            Index = i,
                            IsConnect = false,
                            LsmImageUrl = @"..\images\64_lsm.png"
                        });
                    }

                    // Hidden for null, empty or exactly "None" (a case-sensitive comparison), and
                    // Visible for any other value.
                    SlsmVisiable = string.IsNullOrEmpty(_xtData.Isslsmrec) || _xtData.Isslsmrec.Equals("None") ? Visibility.Hidden : Visibility.Visible;

                    Codec = _xtData.Codec;


                    // Without infrastructure data, the IP and mac of every card are blanked.
                    if (!WidgetData.IsLoadInfrastructureData)
                    {
                        Cards.ForEach(item =>
                        {
                            item.IP = string.Empty;
                            item.mac = string.Empty;
                        });
                    }
                }

                // Runs last, so live plugin values win over the restored ones.
                UpdateWidgetStatus();
            }
            catch (Exception e)
            {
                Unity.Logger.Error("TruckManager.log", "SetData error", e);
            }
        }

        /// <summary>
        /// Each parameter path is read inside its own try block. A failed read or conversion is
        /// logged and leaves that value as it was, while the remaining reads still run. Successful
        /// readings go both into the bound property and into _xtData.
        /// </summary>
        public override void UpdateWidgetStatus()
        {
            try
            {
                if (WidgetData.Products.Count > 0 && null != WidgetData.Products[0].Plugin)
                {
                    //1.codec
                    try
                    {
                        var intraVideoCodec = WidgetData.Products[0].Plugin.RemotePlugin.GetParameterValue("/video/codecs/intra/codec");
                        Truck.Unity.Logger.Info("TruckManager.log", string.Format("Get IntraVideoCodec from {0},value {1}", WidgetData.HostName, intraVideoCodec));
                        // An empty codec reading keeps the previous Codec.
                        if (!intraVideoCodec.IsNullOrEmpty())
                        {
                            _xtData.Codec = Codec = intraVideoCodec;
                        }
                    }
                    catch (Exception e)
                    {
                        Unity.Logger.Error("TruckManager.log", "get parameter from plugin error => IntraVideoCodec", e);
                    }

                    //3.numbers of inputs
                    try
                    {
                        var inputs = WidgetData.Products[0].Plugin.RemotePlugin.GetParameterValue("/channels/inputs/count").ToInt32();
                        Truck.Unity.Logger.Info("TruckManager.log", string.Format("Get NumbersOfInputs from {0},value {1}", WidgetData.HostName, inputs));
                        _xtData.RecorderCount = RecorderNumber = inputs;
                    }
                    catch (Exception e)
                    {
                        Unity.Logger.Error("TruckManager.log", "get parameter from plugin error => NumbersOfInputs", e);
                    }
                    //4.numbers of outputs
                    try
                    {
                        var outputs =
                            WidgetData.Products[0].Plugin.RemotePlugin.GetParameterValue("/channels/outputs/count")
                                .ToInt32();
                        Truck.Unity.Logger.Info("TruckManager.log", string.Format("Get NumbersOfOutputs from {0},value {1}", WidgetData.HostName, outputs));
                        _xtData.PlayerCount = PlayerNumber = outputs;
                    }
                    catch (Exception e)
                    {
                        Unity.Logger.Error("TruckManager.log", "get parameter from plugin error => NumbersOfOutputs", e);
                    }

                    //lsm remote count
                    try
                    {
                        // The chained assignment gives the local variable, _xtData.RemoteCount and
                        // RemoteCount the same value. The remote list is then rebuilt from 1 to
                        // that count.
                        var remoteCount = _xtData.RemoteCount = RemoteCount = WidgetData.Products[0].Plugin.RemotePlugin.GetParameterValue("/channels/rs422/remotecount").ToInt32();
                        Truck.Unity.Logger.Info("TruckManager.log", string.Format("Get numberOfLsmRemote from {0},value {1}", WidgetData.HostName, remoteCount));
                        XtLsms.Clear();
                        for (var i = 1; i <= remoteCount; i++)
                        {
                            XtLsms.Add(new XTLsm
                            {
                                Index = i,
                                IsConnect = false,
                                LsmImageUrl = @"..\images\64_lsm.png"
                            });
                        }
                    }
                    catch (Exception e)
                    {
                        Unity.Logger.Error("TruckManager.log", "get parameter from plugin error => NumberOfRemotesDefinedOnRs422", e);
                    }

                    //if type of an Sony lightweight simultaneous recording remote controller (RM-LSM1) is configured as in . RemoteControllerType <> NONE, the remote controller can be used on this XT server. 
                    try
                    {
                        // The raw type string is stored before visibility is derived from it, so
                        // the offline branch can derive it again later.
                        var slsmRecType = _xtData.Isslsmrec = WidgetData.Products[0].Plugin.RemotePlugin.GetParameterValue("/channels/inputs/slsmrec");
                        Truck.Unity.Logger.Info("TruckManager.log", string.Format("Get TypeOfSLSMRec from {0},value {1}", WidgetData.HostName, slsmRecType));
                        SlsmVisiable = string.IsNullOrEmpty(slsmRecType) || slsmRecType.Equals("None") ? Visibility.Hidden : Visibility.Visible;


                    }
                    catch (Exception e)
                    {
                        Unity.Logger.Error("TruckManager.log", "get parameter from plugin error => TypeOfSLSMRec", e);
                    }

                    //clear disk description
                    try
                    {
                        var retValue = WidgetData.Products[0].Plugin.RemotePlugin.GetParameterValue("/status/disks/video/clearrequest");
                        Truck.Unity.Logger.Info("TruckManager.log", string.Format("Get ClearDisksStatus from {0},value {1}", WidgetData.HostName, retValue));

                        // The clear-disk hint is shown only when the reading converts to true.
                        ClearDiskVisibility = retValue.ToBoolean() ? Visibility.Visible : Visibility.Collapsed;


                    }
                    catch (Exception e)
                    {
                        Unity.Logger.Error("TruckManager.log", "get parameter from plugin error => ClearDisksStatus", e);
                    }


                    try
                    {
                        var retValue =
                            WidgetData.Products[0].Plugin.RemotePlugin.GetParameterValue("/network/sdti/name");
                        Truck.Unity.Logger.Info("TruckManager.log", string.Format("Get NetName from {0}, value {1}", WidgetData.HostName, retValue));

                        // Assigned even when the reading is empty. The name is not stored in
                        // _xtData.
                        XnetName = retValue;

                    }
                    catch (Exception e)
                    {
                        Unity.Logger.Error("TruckManager.log", "get parameter from plugin error => XNetName", e);
                    }

                    try
                    {
                        var retValue = WidgetData.Products[0].Plugin.RemotePlugin.GetParameterValue("/network/sdti/number");
                        Truck.Unity.Logger.Info("TruckManager.log", string.Format("Get NeNumber from {0}, value {1}", WidgetData.HostName, retValue));

                        short intResult;
                        // Non-numeric or out-of-range text, such as "40000", which exceeds the
                        // short maximum of 32767, leaves XnetNumber unchanged.
                        if (short.TryParse(retValue, out intResult))
                        {
                            XnetNumber = intResult;
                        }
                    }
                    catch (Exception e)
                    {
                        Unity.Logger.Error("TruckManager.log", "get parameter from plugin error => XNetNumber", e);
                    }
                }
                else
                {
                    // Without a plugin, values come from the stored data. The remote list is
                    // emptied rather than rebuilt, and RemoteCount is not touched.
                    ClearDiskVisibility = Visibility.Collapsed;

                    RecorderNumber = _xtData.RecorderCount;
                    PlayerNumber = _xtData.PlayerCount;

                    XtLsms.Clear();

                    SlsmVisiable = string.IsNullOrEmpty(_xtData.Isslsmrec) || _xtData.Isslsmrec.Equals("None")
                        ? Visibility.Hidden
                        : Visibility.Visible;

                }

                // Runs on both branches, so Metadata always holds the current _xtData after a
                // successful pass.
                WidgetData.Metadata = _xtData.ToJsonInTM();
            }
            catch (Exception e)
            {
                Unity.Logger.Error("TruckManager.log", "get parameter from plugin error", e);
            }
        }

        /// <summary>
        /// The right panel is created only once and cached on WidgetData.ViewPanel. Its DataContext
        /// becomes RightPanelViewModel before Register runs. Later calls reuse the cached panel and
        /// only call InitProduct.
        /// </summary>
        public override FrameworkElement InitViewPanel()
        {
            if (WidgetData.ViewPanel == null)
            {
                var xtServerRightPanel = new XTServerRightPanel(WidgetData, ResizeWindowUnity);
                RightPanelViewModel = (RightPanelViewModelBase)xtServerRightPanel.DataContext;
                WidgetData.ViewPanel = xtServerRightPanel;
                Register();
            }
            else
            {
                InitProduct();
            }
            return WidgetData.ViewPanel;
        }

        /// <summary>
        /// Mirrors the right panel's busy state onto this widget.
        /// </summary>
        public override void rightPanel_NotifyBusy(object sender, bool e)
        {
            IsBusy = e;
        }

        private void InitCommand()
        {

            // Opens the discovery window modally and reads its result after it closes. A null
            // CommonData ends the command without associating. Any exception is logged.
            AssociateCommand = new RelayCommand(() =>
            {
                try
                {
                    var discoveryWindow = new DiscoveryDevice(DeviceType.XT);
                    discoveryWindow.ShowDialog();

                    var model = ((DiscoveryDeviceViewModel)discoveryWindow.DataContext).CommonData;

                    if (model == null)
                        return;

                    IsBusy = true;
                    Associate(model);

                    IsBusy = false;
                }
                catch (Exception e)
                {
                    Unity.Logger.Error("TruckManager.log", "associate command error", e);
                }
            });

            // Copy and paste pass the Dispatcher and this widget's data to CopyPasteHelper. Paste
            // also passes the right-panel model.
            CopyCommand = new RelayCommand(() =>
            {
                CopyPasteHelper.Copy(Dispatcher, WidgetData);
            });

            PasteCommand = new RelayCommand(() =>
            {
                CopyPasteHelper.Paste(Dispatcher, WidgetData, RightPanelViewModel);
            });
        }

        /// <summary>
        /// After the loop, Card holds the IP of the last card in Cards. An empty Cards leaves Card
        /// unchanged.
        /// </summary>
        public override void SetCards()
        {
            base.SetCards();
            Cards.ForEach(item =>
            {
                Card = item.IP;
            });
        }

        #region
        /// <summary>
        /// When online, plugin files are checked again on every call. When offline, the cached
        /// result is used. Both opacities become 1 when every plugin file exists and 0 otherwise.
        /// </summary>
        private void ChangeIconOpacity()
        {
            if (_bFirstCheckPlugin)
            {
                CheckPluginExist();
                _bFirstCheckPlugin = false;
            }
            if (WidgetData.IsOnline)
            {
                RecorderPlayerCodecIconOpacity = CheckPluginExist() ? 1 : 0;
                IconTextOpacity = RecorderPlayerCodecIconOpacity;
            }
            else
            {
                RecorderPlayerCodecIconOpacity = _bPluginExistBefore ? 1 : 0;
                IconTextOpacity = RecorderPlayerCodecIconOpacity;
            }
        }

        /// <summary>
        /// For each product it looks for PluginPath\Type_Version\Type_Version.dll. For example,
        /// ProductType "XT" with version "1.2" gives folder "XT_1.2" and file "XT_1.2.dll". The
        /// first missing file returns false, and no products also returns false. Every path updates
        /// _bPluginExistBefore.
        /// </summary>
        private bool CheckPluginExist()
        {
            if (WidgetData.Products.Count > 0)
            {
                foreach (var item in WidgetData.Products)
                {
                    var pluginFolder = Path.Combine(FileUnity.PluginPath, item.ProductType + "_" + item.ProductVersion);
                    var pluginFileName = item.ProductType + "_" + item.ProductVersion + ".dll";
                    if (!File.Exists(Path.Combine(pluginFolder, pluginFileName)))
                    {
                        _bPluginExistBefore = false;
                        return false;
                    }
                }
                _bPluginExistBefore = true;
                return true;
            }
            _bPluginExistBefore = false;
            return false;
        }
        #endregion
    }

    /// <summary>
    /// A bindable entry in the LSM remote list.
    /// </summary>
    public class XTLsm : ViewModelBase
    {
        private bool _isConnect;
        private int _index;
        private Visibility _connectShow;

        public int Index
        {
            get
            {
                return _index;
            }
            set
            {
                _index = value;
                RaisePropertyChanged(() => Index);
            }
        }

        public string LsmName { get; set; }

        public bool IsConnect
        {
            get
            {
                return _isConnect;
            }
            set
            {
                _isConnect = value;
                // ConnectShow is derived here, so setting IsConnect alone updates both bindings.
                ConnectShow = _isConnect ? Visibility.Visible : Visibility.Collapsed;
                RaisePropertyChanged(() => IsConnect);
            }
        }

        public Visibility ConnectShow
        {
            get
            {
                return _connectShow;
            }
            set
            {
                _connectShow = value;
                RaisePropertyChanged(() => ConnectShow);
            }
        }

        public string LsmImageUrl { get; set; }

        public string TableImageUrl { get; set; }
    }

    /// <summary>
    /// A bindable card address. Only IP raises change notifications.
    /// </summary>
    public class Card : ViewModelBase
    {
        private string _ip;
        public string FriendlyName { get; set; }

        public string IP
        {
            get { return _ip; }
            set
            {
                _ip = value;
                RaisePropertyChanged(() => IP);
            }
        }

        public string mac { get; set; }
    }
}
