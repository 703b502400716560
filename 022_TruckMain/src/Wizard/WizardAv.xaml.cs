using System.Windows;
using System.Windows.Controls;

namespace Truck.Main.Wizard
{
    /// <summary>
    /// WizardAv.xaml 的交互逻辑
    /// </summary>
    public partial class WizardAv : UserControl
    {
        public WizardAv()
        {
            // Added as the "Data" resource before InitializeComponent so the XAML can resolve it
            // while loading.
            var viewModel = new WizardAvViewModel();
            Resources.Add("Data", viewModel);
            DataContext = viewModel;
            InitializeComponent();
            // The wizard sets the page up when it selects it, before the bitrate box is loaded, so
            // the box's validator is handed over now and Loaded only validates again.
            viewModel.LoadCommand.Execute(new RoutedEventArgs(LoadedEvent, BitrateBox));
        }
    }
}
