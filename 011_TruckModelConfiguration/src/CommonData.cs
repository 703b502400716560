/*
 * Serializable record for one configured device: identity, network cards, installed products, FTP
 * details and online state. The constructor seeds defaults. Derived getters map the device type
 * and family to a group, an image name and a widget name. Clone copies the record through a JSON
 * round trip. A full clone also copies the view panel, the online callback and each product's
 * plugin links by reference.
 */
using System;
using System.Windows;
using Truck.Unity;

namespace Truck.Model.Configuration
{
    [Serializable]
    public class CommonData
    {
        [NonSerialized]
        public FrameworkElement ViewPanel;

        /// <summary>
        /// Every new record gets fresh empty lists, a new UniqueGuid and Discovery as its source.
        /// DeviceFamily stays null, so it must be set before GetDeviceImageName or WidgetTypeName
        /// is read.
        /// </summary>
        public CommonData()
        {
            IsLoadInfrastructureData = true;
            HostNicDtos = new SyncListTruck<HostNicDto>();
            Products = new SyncListTruck<Product>();
            UniqueGuid = Guid.NewGuid().ToString();
            DeviceSourceType = DeviceSourceType.Discovery;
        }

        public string HostName { get; set; }
        public bool IsHostNameReadOnly { get; set; }
        public bool RebootRequiredForIPConfigChange { get; set; }
        public bool RebootRequiredForHostNameChange { get; set; }
        public string DeviceFamily { get; set; }
        public string DeviceType { get; set; }
        public string SerialNumber { get; set; }
        public int OrderID { get; set; }
        public DeviceType CustomDeviceType { get; set; }
        /// <summary>
        /// Collapses CustomDeviceType into three groups: XT, PC and TB map to themselves, MPC joins
        /// TB, and any other value falls back to XT.
        /// </summary>
        public DeviceType GroupType
        {
            get
            {
                switch (CustomDeviceType)
                {
                    case Model.Configuration.DeviceType.XT:
                    case Model.Configuration.DeviceType.PC:
                    case Model.Configuration.DeviceType.TB:
                        return CustomDeviceType;
                    case Model.Configuration.DeviceType.MPC:
                        return Model.Configuration.DeviceType.TB;
                    default:
                        return Model.Configuration.DeviceType.XT;
                }
            }
        }
        public SyncListTruck<Product> Products { get; set; }
        public SyncListTruck<HostNicDto> HostNicDtos { get; set; }
        public HostNicDto SourceNicDto { get; set; }
        public string DeviceGuid { get; set; }
        public string UniqueGuid { get; set; }
        public DeviceFtpInfo DeviceFtpInfo { get; set; }

        [NonSerialized]
        public Action<bool> IsOnlineAction;
        private bool _isOnline;
        public bool IsOnline
        {
            get { return _isOnline; }
            // The callback fires on every assignment, even when the value does not change.
            set
            {
                _isOnline = value;
                if (IsOnlineAction != null)
                {
                    IsOnlineAction(_isOnline);
                }
            }
        }

        public bool IsLoadConfigData { get; set; }
        public bool IsLoadInfrastructureData { get; set; }
        public DeviceSourceType DeviceSourceType { get; set; }
        /// <summary>
        /// Gets or sets the type of the inintrightpanel.
        /// Use to initialize the rightpanel of the model.
        /// </summary>
        /// <value>
        /// The type of the inintrightpanel.
        /// </value>
        public InintRightPanelType InintRightPanelType { get; set; }
        /// <summary>
        /// When set, CsvHelper.ExportToCsv writes this record in place of the one that holds it.
        /// </summary>
        public CommonData ModifyData { get; set; }
        public string Metadata { get; set; }

        /// <summary>
        /// The serialized copy shares no lists with this instance. With isFullClone the links are
        /// then reattached by reference. The loop pairs products by index, so it needs the clone to
        /// hold them in the same order and count.
        /// </summary>
        public CommonData Clone(bool isFullClone)
        {
            var clone = Extension.ToObjectInTM<CommonData>(Extension.ToJsonInTM<CommonData>(this));
            if (isFullClone)
            {
                for (var i = 0; i < Products.Count; i++)
                {
                    clone.Products[i].Plugin = Products[i].Plugin;
                    clone.Products[i].RemoteEvent = Products[i].RemoteEvent;
                }
                clone.IsOnlineAction = IsOnlineAction;
                clone.ViewPanel = ViewPanel;
            }

            return clone;
        }

        public string GetDeviceImageName
        {
            get
            {
                if (!IsMiniPC)
                {
                    return DeviceType;
                }
                return DeviceFamily;
            }
        }
        public string WidgetTypeName
        {
            get
            {
                if (!IsMiniPC)
                {
                    return CustomDeviceType.ToString();
                }
                return "TB";
            }
        }

        /// <summary>
        /// Exact, case-sensitive match on "Mini PC", the family CsvHelper assigns to MPC rows. For
        /// such devices the image name is the family and the widget name is TB.
        /// </summary>
        private bool IsMiniPC
        {
            get
            {
                return DeviceFamily.Equals("Mini PC");
            }
        }
    }
}
