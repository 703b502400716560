/*
 * Tile whose class name WidgetHelper builds from a device type named XT. The constructor uses the
 * same resource-then-InitializeComponent order as the other tiles, and WidgetXTDeviceModel holds
 * three static relative image paths that all name the same file.
 */
using System.Windows.Controls;

namespace Truck.Controls.Common.Widget
{
    /// <summary>
    /// WidgetXTDevice.xaml 的交互逻辑
    /// </summary>
    public partial class WidgetXTDevice : UserControl
    {
        public WidgetXTDevice()
        {
            WidgetViewModelBase viewModel = new WidgetXTDeviceViewModel(Dispatcher);
            this.Resources.Add("Data", viewModel);
            this.DataContext = viewModel;
            InitializeComponent();
        }
    }
    public class WidgetXTDeviceModel
    {
        public static string Image01 = @"..\images\xt3_6u_64.png";
        public static string Image02 = @"..\images\xt3_6u_64.png";
        public static string Image03 = @"..\images\xt3_6u_64.png";

    }
}
