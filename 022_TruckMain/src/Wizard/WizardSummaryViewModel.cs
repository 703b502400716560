/*
 * Builds a read-only summary of the wizard choices from WizardData. It shows a widget for each
 * selected device, the network rows, one line per Xnet, the video and audio labels, and a count of
 * XT devices not assigned to any Xnet. InitData calls SetData, which clears every collection
 * before refilling it, so revisiting the page does not duplicate entries. GetData writes nothing
 * back.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls;
using GalaSoft.MvvmLight.Ioc;
using Truck.Controls.Common.Widget;
using Truck.Model.Configuration;

namespace Truck.Main.Wizard
{
    /// <summary>
    /// One summary row per Xnet: its name, its number and how many entries its XnetList holds.
    /// </summary>
    public class XnetSummary
    {
        public int XnetsCount { get; set; }
        public string XnetName { get;  set; }
        public short XnetNumber { get; set; }
    }

    public class WizardSummaryViewModel : WizardViewModelBase
    {
        private ObservableCollection<UserControl> _deviceList = new ObservableCollection<UserControl>();
        private ObservableCollection<Model.Configuration.Wizard.WizardEthernetModel> _ethernets = new ObservableCollection<Model.Configuration.Wizard.WizardEthernetModel>();
        private string _standardFormate;
        private string _formate;
        private string _codecIntra;
        private string _lowresCodec;
        private string _bitrate;
        private string _lowresbitrate;
        private string _nbmono;
        private ObservableCollection<XnetSummary> _xnets = new ObservableCollection<XnetSummary>();
        /// <summary>
        /// Number of selected XT devices minus the total number of Xnet members; it is computed in
        /// SetData.
        /// </summary>
        private int _notXnetDeviceCount;
        private int _deviceCount;
        private string _notXNetText;

        public ObservableCollection<UserControl> DeviceList
        {
            get { return _deviceList; }
            set
            {
                _deviceList = value;
                RaisePropertyChanged("DeviceList");
            }
        }


        public ObservableCollection<Model.Configuration.Wizard.WizardEthernetModel> Ethernets
        {
            get { return _ethernets; }
            set
            {
                _ethernets = value;
                RaisePropertyChanged("Ethernets");
            }
        }

        public ObservableCollection<XnetSummary> Xnets
        {
            get { return _xnets; }
            set
            {
                _xnets = value;
                RaisePropertyChanged("Xnets");
            }
        }

        public string StandardFormate
        {
            get { return _standardFormate; }
            set
            {
                _standardFormate = value;
                RaisePropertyChanged("StandardFormate");
            }
        }

        public string Formate
        {
            get { return _formate; }
            set
            {
                _formate = value;
                RaisePropertyChanged("Formate");
            }
        }

        public string CodecIntra
        {
            get { return _codecIntra; }
            set
            {
                _codecIntra = value;
                RaisePropertyChanged("CodecIntra");
            }
        }

        public string LowResCodec
        {
            get { return _lowresCodec; }
            set
            {
                _lowresCodec = value;
                RaisePropertyChanged("LowResCodec");
            }
        }

        public string LowResBitrate
        {
            get { return _lowresbitrate; }
            set
            {
                _lowresbitrate = value;
                RaisePropertyChanged("LowResBitrate");
            }
        }

        public string Bitrate
        {
            get { return _bitrate; }
            set
            {
                _bitrate = value;
                RaisePropertyChanged("Bitrate");
            }
        }

        public string Nbmono
        {
            get { return _nbmono; }
            set
            {
                _nbmono = value;
                RaisePropertyChanged("Nbmono");
            }
        }

        public int NotXnetDeviceCount
        {
            get { return _notXnetDeviceCount; }
            set
            {
                _notXnetDeviceCount = value;
                RaisePropertyChanged("NotXnetDeviceCount");
            }
        }

        public string NotXNetText
        {
            get { return _notXNetText; }
            set
            {
                _notXNetText = value;
                RaisePropertyChanged("NotXNetText");
            }
        }

        public int DeviceCount
        {
            get { return _deviceCount; }
            set
            {
                _deviceCount = value; 
                RaisePropertyChanged("DeviceCount");
            }
        }

        /// <summary>
        /// Expects WizardData with DeviceSelectList, Ethernets, XnetList and AVSettingModel set,
        /// since each is dereferenced without a null check.
        /// </summary>
        public void SetData()
        {
            DeviceList.Clear();
            foreach (var item in WizardData.DeviceSelectList)
            {
                // Each widget's DataContext must be a WidgetViewModelBase, or the cast throws. The
                // mode is switched to Wizard before SetData(item), so the item is loaded in that
                // mode.
                var widget = WidgetHelper.GetWidget(item);
                var viewModel = (WidgetViewModelBase)widget.DataContext;
                //设置wizard模式
                viewModel.ModelType = WidgetViewModelBase.DataModelType.Wizard;
                viewModel.SetData(item);
                DeviceList.Add(widget);
            }

            // Counts the widgets built, one per selected device.
            DeviceCount = DeviceList.Count;

            Ethernets.Clear();
            foreach (var item in WizardData.Ethernets)
            {
                // Adds the same objects held in WizardData.Ethernets, not copies.
                Ethernets.Add(item);
            }

            Xnets.Clear();
            // Projects each Xnet into an XnetSummary, with XnetsCount set to its member count.
            foreach (var item in WizardData.XnetList.Select(xnet => new XnetSummary()
                                                                        {
                                                                            XnetName = xnet.XnetName,
                                                                            XnetNumber = xnet.XnetNumber,
                                                                            XnetsCount = xnet.XnetList.Count
                                                                        }))
            {
                Xnets.Add(item);
            }

            // Labels are copied once, so later changes in AVSettingModel show only after SetData
            // runs again.
            StandardFormate = WizardData.AVSettingModel.Video.ResolutionLabel;
            Formate = WizardData.AVSettingModel.Video.FiledLable;
            CodecIntra = WizardData.AVSettingModel.Video.CodecIntraLabel;
            Bitrate = WizardData.AVSettingModel.Video.Bitrate;
            LowResCodec = WizardData.AVSettingModel.Video.LowResCodec;
            LowResBitrate = WizardData.AVSettingModel.Video.LowResBitrate;

            Nbmono = WizardData.AVSettingModel.Audio.Nbmono;

            // For example, 5 selected XT devices and two Xnets holding 2 and 1 members give 5 - 3
            // = 2. Members of every Xnet are subtracted, whatever their device type.
            NotXnetDeviceCount = WizardData.DeviceSelectList.Count(item => item.CustomDeviceType == DeviceType.XT) - 
                                                            WizardData.XnetList.Sum(xnetModel => xnetModel.XnetList.Count);

            // Uses the singular wording for 0 or 1 and the plural for 2 or more; both texts begin
            // with a space.
            NotXNetText = NotXnetDeviceCount <= 1 ? " XT is not associated to Xnets." : " XT are not associated to Xnets.";
        }

        public override void InitData()
        {
            // Runs each time the page is initialised and rebuilds all summary data.
            SetData();
        }

        /// <summary>
        /// The summary page has nothing to write back.
        /// </summary>
        public override void GetData()
        {
        }

        public override void Dispose()
        {
            // Empties the collections but keeps the WizardData reference.
            _deviceList.Clear();
            _ethernets.Clear();
            _xnets.Clear();   
        }
    }
}
