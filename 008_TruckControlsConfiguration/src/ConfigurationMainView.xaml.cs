/*
 * Binds the configuration view to its view model, registered as both data context and the "Data"
 * resource, and toggles button labels as the grid's width crosses 620.
 */
using System.Windows;
using System.Windows.Controls;
using Truck.Controls.Configuration.Interfaces;

namespace Truck.Controls.Configuration
{
    /// <summary>
    /// Interaction logic for ConfigurationMainView.xaml
    /// </summary>
    public partial class ConfigurationMainView : UserControl
    {
        #region Construction

        /// <summary>
        /// Construct.
        /// </summary>
        public ConfigurationMainView(IConfigurationMainViewModel viewModel)
        {
            viewModel.ResizeWindowUnity = new ResizeWindowUnity(this);
            DataContext = viewModel;
            // Added before InitializeComponent so XAML references to the "Data" resource can
            // resolve while the markup loads.
            Resources.Add("Data", viewModel);
            InitializeComponent();
        }

        #endregion Construction

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
        }

        private void FrameworkElement_OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            var viewModel = (ConfigurationMainViewModel)DataContext;
            var actualWidth = ((Grid)sender).ActualWidth;
            const int cutOf = 620;
            // Each branch sets the property only when it would flip, so repeated resize events
            // change nothing; width 600 collapses visible labels, and 620 shows them again.
            if (actualWidth < cutOf && viewModel.ButtonLabelVisibility == Visibility.Visible)
                viewModel.ButtonLabelVisibility = Visibility.Collapsed;

            if (actualWidth >= cutOf && viewModel.ButtonLabelVisibility == Visibility.Collapsed)
                viewModel.ButtonLabelVisibility = Visibility.Visible;
        }
    }
}
