/*
 * Shared bindable state for device message entries: icon, text, device name and network name, each
 * raising a property-changed notification when set, plus a derived visibility for the network
 * name.
 */
using System.Windows;
using System.Windows.Media;
using GalaSoft.MvvmLight;

namespace Truck.Controls.Configuration.Messages.MessagesViews
{
    public class MessageViewModelBase : ViewModelBase
    {
        private ImageSource _icon;
        private string _message;
        private string _deviceName;
        private string _deviceNetName;

        public ImageSource Icon
        {
            get { return _icon; }
            set
            {
                _icon = value;
                // Setters notify on every assignment, even when the value is unchanged.
                RaisePropertyChanged(nameof(Icon));
            }
        }

        public string Message
        {
            get { return _message; }
            set
            {
                _message = value;
                RaisePropertyChanged(nameof(Message));
            }
        }

        public string DeviceName
        {
            get { return _deviceName; }
            set
            {
                _deviceName = value;
                RaisePropertyChanged(nameof(DeviceName));
            }
        }


        public string DeviceNetName
        {
            get { return _deviceNetName; }
            set
            {
                _deviceNetName = value;
                RaisePropertyChanged(nameof(DeviceNetName));
            }
        }

        /// <summary>
        /// Computed on each read but not announced when DeviceNetName changes, so a view keeps the
        /// value it first read. Example: null, "" or " " give Collapsed, while "NET1" gives
        /// Visible.
        /// </summary>
        public Visibility IsDeviceNetNameVisible => !string.IsNullOrWhiteSpace(DeviceNetName) ? Visibility.Visible : Visibility.Collapsed;
    }
}
