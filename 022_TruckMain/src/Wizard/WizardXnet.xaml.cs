using System.Windows.Controls;

namespace Truck.Main.Wizard
{
    /// <summary>
    /// WizardXnet.xaml 的交互逻辑
    /// </summary>
    public partial class WizardXnet : UserControl
    {
        public WizardXnet()
        {
            // Added as the "Data" resource before InitializeComponent so the XAML can resolve it
            // while loading.
            var viewModel = new WizardXnetViewModel();
            Resources.Add("Data", viewModel);
            DataContext = viewModel;
            InitializeComponent();
        }
    }
}
