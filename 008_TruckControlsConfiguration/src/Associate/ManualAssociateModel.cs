using System;
using System.Collections.Generic;
using System.Windows.Controls;
using Truck.Model.Configuration;

namespace Truck.Controls.Configuration.Associate
{
    /// <summary>
    /// An offline device of the setup and the discovered device it is to be associated with.
    /// </summary>
    public class ManualAssociateModel
    {
        public CommonData OfflineData { get; set; }
        public CommonData OnlineData { get; set; }
    }

    /// <summary>
    /// One entry of a device combo box: the tile item and its device.
    /// </summary>
    public class DeviceComboxModel
    {
        public ComboBoxItem DeviceControl { get; set; }
        public CommonData UserData { get; set; }
    }

    /// <summary>
    /// A combo box's callback (Action) or a device it picked (Data), keyed by the combo box's Guid.
    /// </summary>
    public class DataClass
    {
        public string Guid { get; set; }
        public Action<CommonData> Action { get; set; }
        public CommonData Data { get; set; }
    }

    /// <summary>
    /// State shared by the combo boxes of one manual association dialog, so that no device is
    /// picked twice.
    /// </summary>
    public class ManualAssociateHelper
    {
        public static readonly ManualAssociateHelper Instance = new ManualAssociateHelper();

        private ManualAssociateHelper()
        {
            Actions = new List<DataClass>();
            SelectDevices = new List<DataClass>();
        }

        public List<DataClass> Actions { get; private set; }
        public List<DataClass> SelectDevices { get; private set; }

        public void Clear()
        {
            Actions.Clear();
            SelectDevices.Clear();
        }
    }
}
