using System.Collections.Generic;
using GalaSoft.MvvmLight;
using Truck.Model.Configuration;
using Truck.Unity;

namespace Truck.Controls.Configuration.RightPanel
{
    /// <summary>
    /// An editable value of the right panel that knows whether it differs from the value it was
    /// loaded with.
    /// </summary>
    public class ModifyItem : ViewModelBase
    {
        private string _value;

        public ModifyItem(string value)
        {
            OriginalValue = value ?? string.Empty;
            _value = OriginalValue;
        }

        public string OriginalValue { get; private set; }

        public string Value
        {
            get { return _value; }
            set
            {
                _value = value ?? string.Empty;
                RaisePropertyChanged("Value");
                RaisePropertyChanged("IsModify");
            }
        }

        public bool IsModify
        {
            get { return !Value.Equals(OriginalValue); }
        }
    }

    /// <summary>
    /// Address settings of one network card as shown in the right panel.
    /// </summary>
    public class EthernetModel
    {
        public ModifyItem IPAddress { get; set; }
        public ModifyItem SubnetMask { get; set; }
        public ModifyItem GatewayMask { get; set; }
    }

    /// <summary>
    /// One network card of the device in the right panel.
    /// </summary>
    public class NicModel
    {
        private readonly HostNicDto _nic;

        /// <summary>
        /// The card as the device reports it, showing the edited values.
        /// </summary>
        public NicModel(HostNicDto nic, HostNicDto edited)
        {
            _nic = nic;
            EthernetSelected = new EthernetModel
            {
                IPAddress = new ModifyItem(nic.IPAddress) { Value = edited.IPAddress },
                SubnetMask = new ModifyItem(nic.SubNetMask) { Value = edited.SubNetMask },
                GatewayMask = new ModifyItem(nic.DefaultGateway) { Value = edited.DefaultGateway }
            };
        }

        public string FriendlyName
        {
            get { return _nic.FriendlyName; }
        }

        public EthernetModel EthernetSelected { get; private set; }

        public bool IsModify
        {
            get { return EthernetSelected.IPAddress.IsModify || EthernetSelected.SubnetMask.IsModify || EthernetSelected.GatewayMask.IsModify; }
        }

        /// <summary>
        /// The cards as the panel shows them now: each card's other fields as loaded, with the
        /// panel's address values.
        /// </summary>
        public static SyncListTruck<HostNicDto> ConvertToHostNicDtosList(IEnumerable<NicModel> nicList)
        {
            var list = new SyncListTruck<HostNicDto>();
            foreach (var nicModel in nicList)
            {
                list.Add(new HostNicDto
                {
                    FriendlyName = nicModel._nic.FriendlyName,
                    MACAddress = nicModel._nic.MACAddress,
                    IsAvailable = nicModel._nic.IsAvailable,
                    MTU = nicModel._nic.MTU,
                    IPAddress = nicModel.EthernetSelected.IPAddress.Value,
                    SubNetMask = nicModel.EthernetSelected.SubnetMask.Value,
                    DefaultGateway = nicModel.EthernetSelected.GatewayMask.Value
                });
            }
            return list;
        }
    }
}
