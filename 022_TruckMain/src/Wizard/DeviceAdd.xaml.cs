/*
 * Opens the add-device dialog with a DeviceAddViewModel whose completion action is this window's
 * Close, set as DataContext and as the "Data" resource before XAML loads.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;

namespace Truck.Main.Wizard
{
    /// <summary>
    ///     DeviceAdd.xaml 的交互逻辑
    /// </summary>
    public partial class DeviceAdd
    {
        public DeviceAdd()
        {
            var deviceAddViewModel = new DeviceAddViewModel(Close);
            DataContext = deviceAddViewModel;
            Resources.Add("Data", deviceAddViewModel);
            InitializeComponent();
        }
    }
}
