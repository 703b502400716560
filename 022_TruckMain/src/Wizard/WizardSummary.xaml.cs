using System.Windows.Controls;

namespace Truck.Main.Wizard
{
    /// <summary>
    /// WizardSummary.xaml 的交互逻辑
    /// </summary>
    public partial class WizardSummary : UserControl
    {
        public WizardSummary()
        {
            // Added as the "Data" resource before InitializeComponent so the XAML can resolve it
            // while loading.
            var viewModel = new WizardSummaryViewModel();
            Resources.Add("Data", viewModel);
            DataContext = viewModel;
            InitializeComponent();
        }
    }
}
