namespace Truck.Controls.Configuration.Widget
{
    using System.Windows.Controls;

    /// <summary>
    /// WidgetXTListMain.xaml 的交互逻辑
    /// </summary>
    public partial class WidgetXTListMain : UserControl
    {
        public WidgetXTListMain(ResizeWindowUnity resizeWindowUnity)
        {
            // The view model gets the shared layout object and becomes DataContext before the XAML
            // loads.
            WidgetXTListMainViewModel viewModel = new WidgetXTListMainViewModel(resizeWindowUnity);
            this.DataContext = viewModel;
            InitializeComponent();
        }
    }
}
