/*
 * Hosts the check-error popup window and defines the row model it lists. The window builds its
 * CheckErrorViewModel with its own Close method and Dispatcher, so the view model's commands can
 * close it. It registers that view model both as DataContext and as the resource "Data" before
 * InitializeComponent. Each CheckErrorModel carries one device's name, address, icon, message and
 * reserved-connection counts, and its settable properties raise change notifications so rows
 * refresh after a command edits them.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Truck.Controls.Common;
using System.Windows;
using Truck.Model.Configuration;
using Truck.Themes;
using Truck.Unity;
using Truck.Unity.Configuration.Lib;
using System.Windows.Threading;
using Truck.Controls.Configuration.RightPanel;
using Truck.Configuration.IPlugin;

namespace Truck.Controls.Configuration.PopWindow
{
    /// <summary>
    /// CheckError.xaml 的交互逻辑
    /// </summary>
    public partial class CheckError : System.Windows.Window
    {
        public CheckError()
        {
            // The view model reads the static CheckErrorViewModel.SelectedList while it is being
            // constructed, so that list must be assigned before this window is created.
            var model = new CheckErrorViewModel(Close, Dispatcher);
            DataContext = model;
            // Added before InitializeComponent so that markup looking up the key "Data" during
            // loading can resolve it.
            Resources.Add("Data", model);
            InitializeComponent();
            Owner = Application.Current.MainWindow;
        }
    }

    public class CheckErrorModel : ViewModelBase
    {
        private string _deviceName;
        private string _IpAddress;
        private string _message;
        private string _configurationPart;
        private System.Windows.Media.ImageSource _con;
        /// <summary>
        /// These are plain fields, not properties, so they raise no change notification. InitData
        /// copies them from the message and SetGbePrioritiesCommand reads them back in code.
        /// </summary>
        public int DesiredHiResConnections;
        public int DesiredLoResConnections;
        public int DesiredUnreservedConnections;
        private Visibility _setReservedConnectionButtonVisibility;

        public System.Windows.Media.ImageSource ICon
        {
            get
            {
                return _con;
            }
            set
            {
                _con = value;
                RaisePropertyChanged("ICon");
            }
        }
        public string DeviceName
        {
            get
            {
                return _deviceName;
            }
            set
            {
                _deviceName = value;
                RaisePropertyChanged("DeviceName");
            }
        }


        public string IpAddress
        {
            get
            {
                return _IpAddress;
            }
            set
            {
                _IpAddress = value;
                RaisePropertyChanged("IpAddress");
            }
        }
        public string Message
        {
            get
            {
                return _message;
            }
            set
            {
                _message = value;
                RaisePropertyChanged("Message");
            }
        }

        public Visibility SetReservedConnectionButtonVisibility
        {
            get
            {
                return _setReservedConnectionButtonVisibility;
            }
            set
            {
                _setReservedConnectionButtonVisibility = value;
                RaisePropertyChanged("SetReservedConnectionButtonVisibility");
            }
        }
        public string ConfigurationPart
        {
            get
            {
                return _configurationPart;
            }
            set
            {
                _configurationPart = value;
                RaisePropertyChanged("ConfigurationPart");
            }
        }
        public CommonData Data { get; set; }

        public CheckErrorModel()
        {
        }

    }
}
