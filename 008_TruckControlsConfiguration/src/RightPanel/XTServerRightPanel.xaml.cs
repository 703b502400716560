namespace Truck.Controls.Configuration.RightPanel
{
    using System.Windows;
    using System.Windows.Controls;
    using Truck.Configuration.Plugin.Events;
    using Truck.Model.Configuration;

    public partial class XTServerRightPanel : UserControl
    {
        /// <summary>
        /// Right panel view for an XT server device. Its view model is built with this control's
        /// Dispatcher.
        /// </summary>
        public XTServerRightPanel(CommonData dataInfo, ResizeWindowUnity resizeWindowUnity)
        {
            XTServerRightPanelViewModel xtProductPanelViewModel = new XTServerRightPanelViewModel(dataInfo, this.Dispatcher, resizeWindowUnity);
            this.DataContext = xtProductPanelViewModel;
            // Registered under "Data" before InitializeComponent, so XAML that looks up that key
            // can resolve it while loading.
            this.Resources.Add("Data", xtProductPanelViewModel);
            InitializeComponent();
        }
    }
}
