/*
 * View model for the XNET wizard tile. It adds a name, a number and a backup flag on top of the
 * base tile fields. SetData takes the host name and IP directly from the record and clears the
 * XNET name when the device is offline.
 */
using Truck.Model.Configuration;
using System.Windows.Threading;
using System.Xml.Serialization;

namespace Truck.Controls.Common.Widget
{
    public class WidgetXNETWizardViewModel : WidgetViewModelBase
    {
        /// <summary>
        /// Starts at 0; SetData never changes it.
        /// </summary>
        private short _xnetNumber;
        private string _xnetName = "Xnet Name";
        /// <summary>
        /// Defaults to true; SetData never changes it.
        /// </summary>
        private bool _isServerBackup = true;

        public WidgetXNETWizardViewModel(Dispatcher dispatcher) : base(dispatcher)
        {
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
                RaisePropertyChanged("XnetName");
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
                RaisePropertyChanged("XnetNumber");
            }
        }
        public bool IsServerBackup
        {
            get { return _isServerBackup; }
            set
            {
                _isServerBackup = value;
                RaisePropertyChanged("IsServerBackup");
            }
        }
        public override void SetData(CommonData xtService)
        {
            base.SetData(xtService);
            // Unlike the PC and tablet tiles, this ignores ModifyData and reads the record itself.
            DeviceName = xtService.HostName;

            if (xtService.SourceNicDto != null)
            {
                DeviceIP = xtService.SourceNicDto.IPAddress;
            }

            // Online keeps the current name, so once an offline call blanks it, later online calls
            // keep it blank until XnetName is set again.
            XnetName = !xtService.IsOnline ? "" : XnetName;

        }
    }
}
