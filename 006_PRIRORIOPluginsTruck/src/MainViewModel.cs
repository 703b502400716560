/*
 * Backs the truck plugin's settings panel. It loads device settings over Ember+ into Model and
 * offers choices for network mode, server, clip destination and playlist destination. Each user
 * choice is recorded into Model.ModifyData so it can be compared with what was loaded. The
 * constructor builds fixed destination trees and runs SetUiData once; only after that call sets
 * Inited do the selection setters write into ModifyData and raise TruckChanged. Setting
 * TruckSetupGateway queues GetXTServerList on the UI dispatcher, InitEmberPlusAdapter starts a
 * consumer whose data event replaces Model while resetData is true, and ApplyData reports whether
 * the current choices pass validation.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using EmberPlus.Core;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Threading;
using Truck.Configuration.TruckSetup;
using System.Diagnostics;
using System.Net;
using PRIRORIO.Plugins.Truck.Core;
using Logger = PRIRORIO.Plugins.Truck.Core.Logger;
using TruckManagerPlugin.Common;
using TruckManagerPlugin.Common.Model;
using TruckManagerPlugin.Common.ResourceLoader;

namespace PRIRORIO.Plugins.Truck
{
    public class MainViewModel : GalaSoft.MvvmLight.ViewModelBase
    {
        // MvvmLight's net45 build has no RaisePropertyChanging, and nothing listens for a change
        // before it happens.
        private void RaisePropertyChanging<T>(System.Linq.Expressions.Expression<Func<T>> propertyExpression)
        {
        }

        #region 布局相关      
       
        private global::Truck.Configuration.TruckSetup.ITruckSetupGateway _truckSetupGateway;
        public global::Truck.Configuration.TruckSetup.ITruckSetupGateway TruckSetupGateway 
        {
            get { return _truckSetupGateway; }
            set
            {
                // The log records only whether a gateway was given. The RunAsync below queues
                // GetXTServerList on the UI dispatcher each time this setter runs; with a null
                // gateway, the GetSetup call there throws inside that method's own try and is only
                // logged.
                Logger.LogWritter.Info("MainViewModel: Set TruckSetupGateway has value ." + (value!=null),"");
                _truckSetupGateway = value;
                DispatcherHelper.RunAsync((GetXTServerList));
            }
        }

        #region ember plus data        

        /// <summary>
        /// Address the Ember+ consumer connects to; InitEmberPlusAdapter does nothing while it is
        /// null.
        /// </summary>
        public IPAddress TargetIP { get; set; }        
        public EmberPlusConsumer EmberAdapter { get; set; }
        /// <summary>
        /// Holds the values loaded from the device, with the user's pending edits in
        /// Model.ModifyData. AdapterEmberDataEvent replaces the whole instance.
        /// </summary>
        public MainModelForUi Model { get; set; }
        #endregion

        /// <summary>
        /// Raised with the Message of each notification the Ember+ consumer reports.
        /// </summary>
        public event EventHandler<string> Notification;
        /// <summary>
        /// Carries true when any of the four Changed properties differs from the loaded values, as
        /// computed in RaiseTruckChanged.
        /// </summary>
        public event EventHandler<bool > TruckChanged;
        /// <summary>
        /// Set as a side effect of reading AttachSeverIsIncorrect.
        /// </summary>
        public string PlugInCheckConfigurationError;
        /// <summary>
        /// False until the end of the first SetUiData call. Until then the selection setters only
        /// store and notify, so the constructor's defaults never reach ModifyData.
        /// </summary>
        private bool Inited = false;
      

        private Type _netWorkSourceType;
        private NetWorkMode _selectedNetWorkMode;
        private ObservableCollection<XtServer> _xtServers;
        private XtServer _selectedServer;
        private ObservableCollection<DestinationNodeItem> _clipDestinationSource;
        private ObservableCollection<DestinationNodeItem> _playListDestinationSource;
        private DestinationNodeItem _selectedClipDestination;
        private DestinationNodeItem _selectedPlayListDestination;
        private string _attachSeverIncorrectMessage;
        private string _clipDestinationIncorrectMessage;
        private string _playListDestinationIncorrectMessage;

        /// <summary>
        /// Only OnLine counts as online, while SelectSource and OffLine both give false. Every
        /// Changed and IsIncorrect property below reads this first.
        /// </summary>
        public bool SelectedOnLineMode
        {
            get { return SelectedNetWorkMode == NetWorkMode.OnLine; }
        }

        public Type NetWorkSourceType
        {
            get { return _netWorkSourceType; }
            set
            {
                if (_netWorkSourceType == value) return;
                RaisePropertyChanging(() => NetWorkSourceType);
                _netWorkSourceType = value;
                RaisePropertyChanged(() => NetWorkSourceType);
            }
        }

        public NetWorkMode SelectedNetWorkMode
        {
            get { return _selectedNetWorkMode; }
            set
            {
                _selectedNetWorkMode = value;
                RaisePropertyChanged(() => SelectedOnLineMode);
                RaisePropertyChanged(() => SelectedNetWorkMode);
                // Runs before the Inited check because all six flags depend on the mode, so they
                // refresh even during construction.
                ReCheckAndValidate();
                if (!Inited) return;
                CheckModifyDataInstance();
                // The mode is stored as a bool, so switching between OffLine and SelectSource
                // leaves OnLine false and counts as no change.
                Model.ModifyData.OnLine = SelectedOnLineMode;
                RaisePropertyChanged(() => SelectedNetWorkModeChanged);
                RaiseTruckChanged();
            }
        }
        public bool SelectedNetWorkModeChanged
        {
            get
            {
                // False until the first edit creates ModifyData.
                return Model.ModifyData != null && Model.OnLine != Model.ModifyData.OnLine;
            }
        }

        public ObservableCollection<XtServer> XtServers
        {
            get { return _xtServers; }
            set
            {
                if (_xtServers == value) return;
                _xtServers = value;
                RaisePropertyChanged(() => XtServers);
            }
        }

        public XtServer SelectedServer
        {
            get { return _selectedServer; }
            set
            {
                _selectedServer = value;
                RaisePropertyChanged(() => SelectedServer);
                if (!Inited) return;
                CheckModifyDataInstance();
                // A cleared selection stores an empty IP rather than null.
                Model.ModifyData.AttachServerIp = value == null ? string.Empty : value.Ip;
                RaisePropertyChanged(() => SelectedServerChanged);
                RaisePropertyChanged(() => AttachSeverIsIncorrect);
                RaiseTruckChanged();
            }
        }

        public bool SelectedServerChanged
        {
            get
            {
                // Offline, the server choice is ignored, so an edited IP does not count as a
                // change.
                if (!SelectedOnLineMode) return false;
                return Model.ModifyData !=null && Model.AttachServerIp != Model.ModifyData.AttachServerIp;
            }
        }

        public bool AttachSeverIsIncorrect 
        {
            get
            {
                // Each read also refreshes PlugInCheckConfigurationError: it is empty when offline
                // or when a server is chosen, and otherwise holds the localized minimum-server
                // message.
                if (!SelectedOnLineMode)
                {
                    PlugInCheckConfigurationError = "";
                    return false;
                }
                var res = SelectedServer == null;
                PlugInCheckConfigurationError = res
                    ? LanguageResourceManager.Instance.LocalizationResource("Minimum_One_Server", "Multireview needs 1 TORBETOR server minimum.", "")
                    : "";
                return res;
            }
        }
       
        public string AttachSeverIncorrectMessage
        {
            get { return _attachSeverIncorrectMessage; }
            set
            {
                if (_attachSeverIncorrectMessage == value) return;
                RaisePropertyChanging(() => AttachSeverIncorrectMessage);
                _attachSeverIncorrectMessage = value;
                RaisePropertyChanged(() => AttachSeverIncorrectMessage);
            }
        }
               
        public ObservableCollection<DestinationNodeItem> ClipDestinationSource
        {
            get { return _clipDestinationSource; }
            set
            {
                if (_clipDestinationSource == value) return;
                _clipDestinationSource = value;
                RaisePropertyChanged(() => ClipDestinationSource);
            }
        }

        public DestinationNodeItem SelectedClipDestination
        {
            get { return _selectedClipDestination; }
            set
            {
                _selectedClipDestination = value; 
                RaisePropertyChanged(() => SelectedClipDestination);
                if (!Inited) return;
                CheckModifyDataInstance();
                // Both values are reset first so that a null selection, or a node without a
                // parent, never keeps numbers from the previous choice. Example: picking a bank
                // with SequnceId 4 under a page with SequnceId 2 stores page 2, bank 4. Picking
                // page 3 itself stores page 0, bank 3 and turns ClipDestinationIsIncorrect true.
                Model.ModifyData.ClipDestinationPage = 0;
                Model.ModifyData.ClipDestinationBank = 0;
                if (SelectedClipDestination != null)
                {
                    if (SelectedClipDestination.ParentNodeId != null)
                    {
                        Model.ModifyData.ClipDestinationPage = SelectedClipDestination.ParentNodeId.SequnceId;
                    }
                    Model.ModifyData.ClipDestinationBank = SelectedClipDestination.SequnceId;
                }               
                RaisePropertyChanged(() => SelectedClipDestinationChanged);
                RaisePropertyChanged(() => ClipDestinationIsIncorrect);
                RaiseTruckChanged();               
            }
        }

        public bool SelectedClipDestinationChanged
        {
            get
            {
                if (!SelectedOnLineMode) return false;
                // Page and bank are compared separately, so choosing the same bank number on
                // another page still counts as a change.
                return Model.ModifyData!=null && ( Model.ClipDestinationPage != Model.ModifyData.ClipDestinationPage
                                                  || Model.ClipDestinationBank != Model.ModifyData.ClipDestinationBank);
            }
        }

        public bool ClipDestinationIsIncorrect
        {
             get
             {
                 if (!SelectedOnLineMode)
                     return false;
                // Only bank nodes get a ParentNodeId from IniteItemsSource, so choosing a page
                // node in the clip tree is rejected.
                return SelectedClipDestination == null || SelectedClipDestination.ParentNodeId == null;
             }
        }

        public string ClipDestinationIncorrectMessage
        {
            get { return _clipDestinationIncorrectMessage; }
            set
            {
                if (_clipDestinationIncorrectMessage == value) return;
                RaisePropertyChanging(() => ClipDestinationIncorrectMessage);
                _clipDestinationIncorrectMessage = value;
                RaisePropertyChanged(() => ClipDestinationIncorrectMessage);
            }
        }

        public ObservableCollection<DestinationNodeItem> PlayListDestinationSource
        {
            get { return _playListDestinationSource; }
            set
            {
                if (_playListDestinationSource == value) return;
                _playListDestinationSource = value;
                RaisePropertyChanged(() => PlayListDestinationSource);
            }
        }

        public DestinationNodeItem SelectedPlayListDestination
        {
            get { return _selectedPlayListDestination; }
            set
            {
                _selectedPlayListDestination = value; 
                RaisePropertyChanged(() => SelectedPlayListDestination);
                if (!Inited) return;
                CheckModifyDataInstance();
                // Playlist pages have no child banks, so only the page number is stored; 0 stays
                // when nothing is chosen.
                Model.ModifyData.PlaylistDestinationPage = 0;
                if (SelectedPlayListDestination != null)
                {
                    Model.ModifyData.PlaylistDestinationPage = SelectedPlayListDestination.SequnceId;
                }               
                RaisePropertyChanged(() => SelectedPlayListDestinationChanged);
                RaisePropertyChanged(() => PlayListDestinationIsIncorrect);
                RaiseTruckChanged();               
            }
        }

        public bool SelectedPlayListDestinationChanged
        {
            get
            {
                if (!SelectedOnLineMode) return false;
                return Model.ModifyData != null && (Model.PlaylistDestinationPage != Model.ModifyData.PlaylistDestinationPage);
            }
        }

        public bool PlayListDestinationIsIncorrect
        {
            get
            {
                if (!SelectedOnLineMode)
                    return false;                
                // Any chosen playlist node passes, since that tree holds only page nodes.
                return SelectedPlayListDestination == null;
            }
        }

        public string PlayListDestinationIncorrectMessage
        {
            get { return _playListDestinationIncorrectMessage; }
            set
            {
                if (_playListDestinationIncorrectMessage == value) return;
                RaisePropertyChanging(() => PlayListDestinationIncorrectMessage);
                _playListDestinationIncorrectMessage = value;
                RaisePropertyChanged(() => PlayListDestinationIncorrectMessage);
            }
        }

        public MainViewModel()
        {
            // Model keeps default values until an Ember+ data event replaces it.
            Model = new MainModelForUi {};
            XtServers = new ObservableCollection<XtServer>();           
            PlayListDestinationSource = new ObservableCollection<DestinationNodeItem>();
            ClipDestinationSource = new ObservableCollection<DestinationNodeItem>();
            // Builds 9 playlist pages with no children (bank count 0) and 10 clip pages with 9
            // banks each. Ids start at 1, so a stored 0 matches no node.
            IniteItemsSource(PlayListDestinationSource, 9, 0, DestinationNodeType.PlayList, DestinationTypes.TreeType);
            IniteItemsSource(ClipDestinationSource, 10, 9, DestinationNodeType.Bank,DestinationTypes.TreeType | DestinationTypes.ListType);
            NetWorkSourceType = typeof(NetWorkMode);
            // Inited is still false here, so this only refreshes the flags and does not create
            // ModifyData.
            SelectedNetWorkMode = NetWorkMode.SelectSource;            
            AttachSeverIncorrectMessage = LanguageResourceManager.Instance.LocalizationResource("AttachSeverIncorrectMessage", "This item is required", "");
            ClipDestinationIncorrectMessage = LanguageResourceManager.Instance.LocalizationResource("ClipDestinationIncorrectMessage", "This item is required", "");
            PlayListDestinationIncorrectMessage = LanguageResourceManager.Instance.LocalizationResource("PlayListDestinationIncorrectMessage", "This item is required", "");
            // Selects from Model's defaults and then sets Inited, which arms the setters for later
            // edits.
            SetUiData(Model);
        }

        /// <summary>
        /// Appends pageNumber page nodes and, under each, banckNumber children linked back through
        /// ParentNodeId. nodeType goes to every node, while childNodeType goes only to the
        /// children.
        /// </summary>
        private void IniteItemsSource(ObservableCollection<DestinationNodeItem> destinationSource, int pageNumber, int banckNumber, DestinationNodeType childNodeType, DestinationTypes nodeType)
        {
            var pageId = 0;
            // The increment runs before the test, so pageId takes 1 through pageNumber. The inner
            // loop counts banks the same way, and a count of 0 adds nothing.
            while ((pageId = pageId + 1) < (pageNumber + 1))
            {
                var page = new DestinationNodeItem(pageId, DestinationNodeType.Page, nodeType);                                
                var bankId = 0;               
                while ((bankId = bankId + 1) < (banckNumber + 1))
                {
                    page.ItemsSource.Add(new DestinationNodeItem(bankId, childNodeType, nodeType) { ParentNodeId = page });
                }             
                destinationSource.Add(page);                
            }
        }

        public void GetXTServerList()
        {
            Logger.LogWritter.Info("GetXTServerList IN.");
            try
            {
                // The previous choice is kept because the list is cleared and rebuilt with new
                // XtServer objects.
                var tempSelected = SelectedServer;
                Logger.LogWritter.Info("Selected Server {0}.", SelectedServer == null ? "NULL" : string.Format("IP:{0},NetName:{1}", SelectedServer.Ip, SelectedServer.NetName));
                var s = TruckSetupGateway.GetSetup();
                Logger.LogWritter.Info("GetSetup:{0}", s);
                // Fetching and parsing happen before Clear, so a failure in either leaves the old
                // list and selection in place.
                var ts = TruckSetup.Deserialize(s);
                XtServers.Clear();
                // When the setup lists no devices, the list stays empty and the selection is not
                // touched.
                if (ts.Devices != null)
                {
                    foreach (var d in ts.Devices)
                    {
                        if (!string.IsNullOrEmpty(d.DeviceType))
                        {                            
                            // Matching is case-insensitive against two device type names; other
                            // devices are left out.
                            if (d.DeviceType.ToUpper().Equals("XT3-6U")
                                ||d.DeviceType.ToUpper().Equals("XT"))
                            {
                                var xtDevice = new XtServer() { DeviceType = d.DeviceType, NetName = d.Name };
                                // A device with no address keeps the XtServer's default Ip.
                                if (d.IPAddresses != null && d.IPAddresses.Count > 0 )
                                {
                                    xtDevice.Ip = d.IPAddresses[0];
                                }
                                XtServers.Add(xtDevice);
                            }
                        }
                    }
                    if (tempSelected != null)
                    {
                        // Rebinds by IP to the new object. If that server is gone this sets null,
                        // and once Inited that writes an empty IP into ModifyData.
                        SelectedServer = XtServers.FirstOrDefault(x => x.Ip == tempSelected.Ip);
                        Logger.LogWritter.Info("Set Selected Server {0} {1}.", tempSelected.Ip, tempSelected.NetName);
                    }
                    else
                    {
                        // With no previous choice, it falls back to the edited IP if an edit
                        // exists, or else the loaded one. If nothing matches, SelectedServer is
                        // left as it was.
                        var data = Model.ModifyData ?? Model;
                        var loaded = XtServers.FirstOrDefault(x => x.Ip == data.AttachServerIp);
                        if (loaded != null)
                        {
                            SelectedServer = loaded;
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                Logger.LogWritter.WriteLog(ex, "GetXTServerList Exception:", TraceEventType.Error);
            }
            Logger.LogWritter.Info("GetXTServerList OUT.");
        }

        public void ClearPluginView()
        {

        }
        #endregion       

        
        #region emer plus
        /// <summary>
        /// The object parameter is not used. Each call builds a consumer for TargetIP on the
        /// configured port, forwards its notifications' Message through Notification, and requests
        /// data, which arrives in AdapterEmberDataEvent. Any exception is logged.
        /// </summary>
        public void InitEmberPlusAdapter(Object state)
        {
            if (TargetIP != null)
            {
                try
                {
                    EmberAdapter = new EmberPlusConsumer(TargetIP.ToString(), EmberHelper.instance.ReadPortByConfigure());
                    EmberAdapter.EmberDataEvent += AdapterEmberDataEvent;
                    EmberAdapter.Notification += (sender, args) =>
                    {
                        if (Notification != null)
                        {
                            Notification(sender, args.Message);
                        }
                    };
                    EmberAdapter.GetData();
                }
                catch (Exception ex)
                {
                    Logger.LogWritter.Error("MainViewModel InitEmberPlusAdapter Exception:", ex.Message); 
                }
            }
        }

         
        #endregion
     
        /// <summary>
        /// While true, the next data event replaces Model. It is cleared after one replacement, so
        /// later events are ignored until it is set back to true.
        /// </summary>
        public bool resetData = true;
        void AdapterEmberDataEvent(object sender, EmberDataEventArgs args)
        {                    
            // Handled on the UI dispatcher because it replaces Model and sets bound properties.
            // Sender is read as the element list; anything else reaches ConvertToModel as null.
            DispatcherHelper.RunAsync(()=>
                {
                    var model = MainModel.ConvertToModel(sender as List<Element>);
                    if (model == null)
                    { 
                        Logger.LogWritter.Info("MainViewModel AdapterEmberDataEvent ConvertToModel return NULL");
                        return;
                    }                                        
                    Logger.LogWritter.Info("MainViewModel AdapterEmberDataEvent ConvertToModel return: {0}", Model.ToJson());
                    Logger.LogWritter.Info("AdapterEmberDataEvent set resetData={0}",resetData);        
                    if (resetData)
                    {
                        // A fresh instance drops ModifyData. Because Inited is already true,
                        // SetUiData's mode setter then creates ModifyData as a copy of the new
                        // values, so every Changed flag starts false.
                        Model = new MainModelForUi();
                        Model.CopyValueFromMainModel(model); 
                        SetUiData(Model);
                        resetData = false;
                    }
                });
        }
       
        public void SetUiData(MainModelForUi modelUi )
        {
            // Pending edits take precedence, so reapplying keeps the user's choices over the
            // loaded values.
            var model = modelUi.ModifyData ?? modelUi ;
            SelectedNetWorkMode = model.OnLine ? NetWorkMode.OnLine : NetWorkMode.OffLine;
            // With no servers listed yet, the server is left for GetXTServerList to pick from
            // AttachServerIp.
            if (XtServers != null && XtServers.Any())
            {
                SelectedServer = XtServers.FirstOrDefault(x => x.Ip == model.AttachServerIp);
            }
            // When a page matches, it is marked and routed through the setter, which writes its
            // page back into ModifyData once Inited. When none matches, the previous selection
            // stays.
            var selectedList = PlayListDestinationSource.FirstOrDefault(o => o.SequnceId == model.PlaylistDestinationPage);
            if (selectedList!=null)
            {
                selectedList.IsSelected = true;
                SelectedPlayListDestination = selectedList ;
            }                                                          
            // The bank is searched only under the matching page. If the page exists but the bank
            // does not, the selection becomes null; if the page itself is missing, the old
            // selection stays.
            var parentNode = ClipDestinationSource.FirstOrDefault(o => o.SequnceId == model.ClipDestinationPage);
            if (parentNode != null)
            {
                var node = parentNode.ItemsSource.FirstOrDefault(o => o.SequnceId == model.ClipDestinationBank);
                if (node != null)
                {
                    parentNode.Expand = true;
                    node.IsSelected = true;
                }
                SelectedClipDestination = node;
            }

            Inited = true;
        }

        public bool ApplyData()
        {
            // Offline, all three checks return false, so offline settings always pass. Online, a
            // server, a clip bank and a playlist page must all be chosen.
            return !AttachSeverIsIncorrect && !ClipDestinationIsIncorrect && !PlayListDestinationIsIncorrect;
        }

        #region private function
        /// <summary>
        /// Notifies the six flags that depend on the network mode; their getters recompute each
        /// time they are read.
        /// </summary>
        private void ReCheckAndValidate()
        {
            RaisePropertyChanged(() => SelectedServerChanged);
            RaisePropertyChanged(() => AttachSeverIsIncorrect);
            RaisePropertyChanged(() => SelectedClipDestinationChanged);
            RaisePropertyChanged(() => ClipDestinationIsIncorrect);
            RaisePropertyChanged(() => SelectedPlayListDestinationChanged);
            RaisePropertyChanged(() => PlayListDestinationIsIncorrect);
        }

        /// <summary>
        /// Creates the edit copy lazily as a separate instance from Model with all its settings.
        /// </summary>
        private void CheckModifyDataInstance()
        {
            if (Model.ModifyData == null)
            {
                Model.ModifyData = new MainModelForUi();
                // Copying every setting first means fields the panel never edits keep Model's
                // values, so the Changed comparisons differ only where an edit was made.
                Model.ModifyData.CopyValueFromMainModel(Model);
            }
        }

        private string _applayError;
        public string ApplayError
        {
            get { return _applayError; }
            set
            {
                _applayError = value;
                RaisePropertyChanged(()=> ApplayError);
            }
        }

        private void RaiseTruckChanged()
        {
            // The flag is computed only when someone listens. Offline, three of the flags return
            // false, so only the mode comparison can report a change, even if the server or
            // destinations were edited earlier.
            if (TruckChanged != null)
            {
                var isChanged = SelectedServerChanged
                    || SelectedNetWorkModeChanged
                    || SelectedClipDestinationChanged
                    || SelectedPlayListDestinationChanged;                       
                TruckChanged(this, isChanged);
            }
        }

        private bool ValidateConfig()
        {
            var result = false;
            if (SelectedNetWorkMode == NetWorkMode.OnLine && SelectedServer == null)
            {
                result = true;
            }
            if (SelectedClipDestination == null || SelectedClipDestination.DestinationNodeType != DestinationNodeType.Bank)
            {
                if (!result)
                {
                    result = true;
                }
            }

            if (SelectedPlayListDestination == null || SelectedPlayListDestination.DestinationNodeType != DestinationNodeType.Page)
            {
                if (!result)
                {
                    result = true;
                }
            }
            return result;
        }
        #endregion        
    }
}
