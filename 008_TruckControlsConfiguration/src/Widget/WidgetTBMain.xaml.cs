/*
 * Creates the widget's view model and sets it as DataContext before InitializeComponent so
 * bindings resolve against it, then hands it the control's Dispatcher.
 */
using System.Windows.Controls;
using Truck.Controls.Configuration.Widget;
namespace Truck.Controls.Configuration.Widget
{
    /// <summary>
    /// WidgetTBMain.xaml 的交互逻辑
    /// </summary>
    public partial class WidgetTBMain : UserControl
    {
        public WidgetTBMain(ResizeWindowUnity resizeWindowUnity)
        {
            var vm = new WidgetTBMainViewModel(resizeWindowUnity);

            DataContext = vm;

            InitializeComponent();

            vm.Dispatcher = Dispatcher;
        }
    }
}
