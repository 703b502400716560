/*
 * Tile for a tablet device; WidgetHelper maps DeviceType.MPC to this class. The constructor
 * follows the same order as the other tiles: view model, then the "Data" resource and DataContext,
 * then InitializeComponent. The view model adds only the name and IP on top of the base icon and
 * opacity handling.
 */
using System.Windows.Controls;
using Truck.Model.Configuration;
using Truck.Themes;
using Truck.Unity;

namespace Truck.Controls.Common.Widget
{
    /// <summary>
    /// WidgetTBDevice.xaml 的交互逻辑
    /// </summary>
    public partial class WidgetTBDevice : UserControl
    {
        public WidgetTBDevice()
        {
            WidgetViewModelBase viewModel = new WidgetTBDeviceViewModel(Dispatcher);
            this.Resources.Add("Data", viewModel);
            this.DataContext = viewModel;
            InitializeComponent();
        }
    }
    public class WidgetTBDeviceModel
    {
        public static string Image01 = @"..\images\64_ipad.png";
        public static string Image02 = @"..\images\64_ipad.png";
        public static string Image03 = @"..\images\64_ipad.png";

    }
    public class WidgetTBDeviceViewModel : WidgetViewModelBase
    {
        public WidgetTBDeviceViewModel(System.Windows.Threading.Dispatcher dispatcher) : base(dispatcher)
        {
        }

        public override void SetData(CommonData tablet)
        {
            base.SetData(tablet);

            // ModifyData, when set, overrides the record for the name and IP. Without a
            // SourceNicDto, the old DeviceIP stays.
            DeviceName = (tablet.ModifyData ?? tablet).HostName;
            if ((tablet.ModifyData ?? tablet).SourceNicDto != null)
            {
                DeviceIP = (tablet.ModifyData ?? tablet).SourceNicDto.IPAddress;
            }
        }
    }

}
