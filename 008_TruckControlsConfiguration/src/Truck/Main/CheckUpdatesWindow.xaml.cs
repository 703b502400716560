/*
 * Shows the update-check window bound to its view model, which gets the window's Close as
 * CloseAction so it can shut the window itself.
 */
using System.Windows;
using Truck.Controls.Configuration.Interfaces;

namespace Truck.Main
{
    /// <summary>
    /// Interaction logic for CheckUpdatesWindow.xaml
    /// </summary>
    public partial class CheckUpdatesWindow : Window
    {
        public CheckUpdatesWindow(ICheckUpdatesWindowViewModel viewModel)
        {
            viewModel.CloseAction = new System.Action(Close);
            DataContext = viewModel;
            Resources.Add("Data", viewModel);
            InitializeComponent();
        }
    }
}
