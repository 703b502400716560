using System.Windows;
using System.Windows.Controls;
using Truck.Controls.Validator;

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

        /// <summary>
        /// Hands the address box's validation result to the view model, which enables Deploy.
        /// </summary>
        private void IpAddress_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            var viewModel = (DeployDiscoveryServiceWindowViewModel)DataContext;
            var validator = ValidatorService.GetValidator((DependencyObject)sender);
            viewModel.IpAddressHasNoError = validator != null && validator.Validate();
            viewModel.IpAddressChangedCommand.Execute(null);
        }
    }
}
