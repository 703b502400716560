/*
 * Holds the bindable settings of one network interface on a wizard page: a name, subnet mask,
 * gateway, IP address and length limit, with defaults for the name, mask and gateway. Each setter
 * except Lannum raises a property-changed notification through MvvmLight's ViewModelBase so that
 * bound views refresh. Three WPF text boxes for the name, mask and gateway can be attached as
 * references.
 */
using GalaSoft.MvvmLight;

namespace Truck.Main.Wizard
{
    public class EthernetModel : ViewModelBase
    {
        /// <summary>
        /// Auto-property with no change notification, so a view bound to it does not see later
        /// assignments.
        /// </summary>
        public int Lannum { get; set; }

        private string _lanName = "Lan";
        public string LanName
        {
            get { return _lanName; }
            set
            {
                _lanName = value;
                RaisePropertyChanged("LanName");
            }
        }

        private string _subnetMask = "255.255.255.0";
        public string SubnetMask
        {
            get { return _subnetMask; }
            set
            {
                _subnetMask = value;
                RaisePropertyChanged("SubnetMask");
            }
        }

        private string _gatewayMask = "192.168.0.1";
        public string GatewayMask
        {
            get { return _gatewayMask; }
            set
            {
                _gatewayMask = value;
                RaisePropertyChanged("GatewayMask");
            }
        }

        /// <summary>
        /// Has no default, so it reads null until a value is assigned.
        /// </summary>
        private string _ipAddress;
        public string IpAddress
        {
            get { return _ipAddress; }
            set
            {
                _ipAddress = value;
                RaisePropertyChanged("IpAddress");
            }
        }

        private int _maxLength;
        public int MaxLength
        {
            get { return _maxLength; }
            set
            {
                _maxLength = value;
                RaisePropertyChanged("MaxLength");
            }
        }

        /// <summary>
        /// Plain references that callers assign; nothing in this class fills or reads them.
        /// </summary>
        public System.Windows.Controls.TextBox LanNameTextBox { get; set; }
        public System.Windows.Controls.TextBox SubnetMaskTextBox { get; set; }
        public System.Windows.Controls.TextBox GatewayTextBox { get; set; }
    }
}
