using System.Windows;

namespace Truck.Controls.Configuration.Window
{
    /// <summary>
    /// Interaction logic for DeployDiscoveryServiceWindow.xaml
    /// </summary>
    public partial class DeployDiscoveryServiceWindow
    {
        public DeployDiscoveryServiceWindow()
        {
            // Close and Dispatcher are passed before InitializeComponent so the XAML bindings find
            // the view model on first load.
            var viewModel = new DeployDiscoveryServiceWindowViewModel(Close, Dispatcher);
            // For binding
            DataContext = viewModel;
            // For exe binding
            Resources.Add("Data", viewModel);

            InitializeComponent();
        }
    }
}
