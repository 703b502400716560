/*
 * Tile for an XNET entry in the wizard, wired the same way as the device tiles: view model first,
 * then the "Data" resource and DataContext, then InitializeComponent.
 */
using System.Windows.Controls;

namespace Truck.Controls.Common.Widget
{
    /// <summary>
    /// WidgetXNETWizard.xaml 的交互逻辑
    /// </summary>
    public partial class WidgetXNETWizard : UserControl
    {
        public WidgetXNETWizard()
        {
            WidgetViewModelBase viewModel = new WidgetXNETWizardViewModel(Dispatcher);
            this.Resources.Add("Data", viewModel);
            this.DataContext = viewModel;
            InitializeComponent();
        }
    }
}
