namespace Truck.Controls.Configuration.Widget
{
    using System.Windows.Controls;

    /// <summary>
    /// WidgetTBListMain.xaml 的交互逻辑
    /// </summary>
    public partial class WidgetTBListMain : UserControl
    {
        public WidgetTBListMain(ResizeWindowUnity resizeWindowUnity)
        {
            // The view model gets the shared layout object and becomes DataContext before the XAML
            // loads.
            WidgetTBListMainViewModel viewModel = new WidgetTBListMainViewModel(resizeWindowUnity);
            this.DataContext = viewModel;
            InitializeComponent();
        }
    }
}
