/*
 * Backs a modal dialog owned by the application's main window, using a DiscoveryDeviceViewModel
 * that gets this window's Close method, Dispatcher and the device type; pressing Return moves
 * focus to the OK button and then runs the view model's OK command.
 */
using System.Windows;
using System.Windows.Input;
using Truck.Model.Configuration;

namespace Truck.Controls.Configuration.Controls
{
    /// <summary>
    /// Interaction logic for DiscoveryDevice.xaml
    /// </summary>
    public partial class DiscoveryDevice : System.Windows.Window
    {
        private readonly DiscoveryDeviceViewModel viewModel;
        public DiscoveryDevice(DeviceType deviceType)
        {
            viewModel = new DiscoveryDeviceViewModel(Close, deviceType, Dispatcher);
            DataContext = viewModel;
            // Added before InitializeComponent so the markup can find the view model under the key
            // "Data" while it loads.
            Resources.Add("Data", viewModel);
            Owner = Application.Current.MainWindow;
            InitializeComponent();
        }

        private void DiscoveryDevice_OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Moving focus first makes the focused input lose focus, so any binding that
                // updates on LostFocus writes its value before the command reads it.
                btnOk.Focus();
                viewModel.OkCommand.Execute(null);
            }
        }
    }
}
