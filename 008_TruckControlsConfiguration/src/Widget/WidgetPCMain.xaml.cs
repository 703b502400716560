namespace Truck.Controls.Configuration.Widget
{
    using System.Windows.Controls;
    using Truck.Controls.Common;
    using Truck.Model.Configuration;

    /// <summary>
    /// WidgetPCMain.xaml 的交互逻辑
    /// </summary>
    public partial class WidgetPCMain : UserControl
    {
        public WidgetPCMain(ResizeWindowUnity resizeWindowUnity)
        {
            WidgetPCMainViewModel viewModel = new WidgetPCMainViewModel(resizeWindowUnity);
            this.DataContext = viewModel;
            InitializeComponent();
            // The Dispatcher is handed to the view model after the XAML has loaded.
            viewModel.Dispatcher = this.Dispatcher;
        }
    }
}
