namespace Truck.Controls.Configuration.Widget
{
    using System.Windows.Controls;

    /// <summary>
    /// WidgetPCListMain.xaml 的交互逻辑
    /// </summary>
    public partial class WidgetPCListMain : UserControl
    {
        public WidgetPCListMain(ResizeWindowUnity resizeWindowUnity)
        {
            // The view model gets the shared layout object and becomes DataContext before the XAML
            // loads.
            WidgetPCListMainViewModel viewModel = new WidgetPCListMainViewModel(resizeWindowUnity);
            this.DataContext = viewModel;
            InitializeComponent();
        }
    }
}
