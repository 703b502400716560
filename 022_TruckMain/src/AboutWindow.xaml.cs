/*
 * Builds the About dialog: one view model serves as both its DataContext and its "Data" resource,
 * and the window's Close is handed to it so a command can close the dialog.
 */
using System.Windows.Controls;

namespace Truck.Main
{
    /// <summary>
    /// Interaction logic for AboutWindow.xaml
    /// </summary>
    public partial class AboutWindow
    {
        public AboutWindow()
        {
            var viewModel = new AboutWindowViewModel(Close);
            DataContext = viewModel;
            Resources.Add("Data", viewModel);
            InitializeComponent();

            Owner = System.Windows.Application.Current.MainWindow;
        }
    }
}
