using Truck.Model.Configuration;
using Truck.Unity;
using Truck.Unity.Configuration.Data;
using Truck.Unity.Configuration.Lib;

namespace Truck.Controls.Configuration.RightPanel
{
    /// <summary>
    /// TabletRightPanel.xaml 交互逻辑
    /// </summary>
    public partial class TabletRightPanel
    {

        public TabletRightPanel(CommonData dataInfo, ResizeWindowUnity resizeWindowUnity)
        {
            var viewModle = new TabletRightPanelViewModel(dataInfo, Dispatcher, resizeWindowUnity);
            DataContext = viewModle;
            // Registered before InitializeComponent so the "Data" resource already exists while
            // the XAML is parsed and bound.
            Resources.Add("Data", viewModle);
            InitializeComponent();
        }
    }
}
