using Truck.Model.Configuration;

namespace Truck.Controls.Configuration.RightPanel
{
    /// <summary>
    /// Interaction logic for ComputerRightPanel.xaml
    /// </summary>
    public partial class ComputerRightPanel
    {
        #region Methods

        /// <summary>
        /// Initializes a new instance of the <see cref="ComputerRightPanel" /> class.
        /// </summary>
        /// <param name="dataInfo">The data information.</param>
        /// <param name="resizeWindowUnity">The resize window unity.</param>
        public ComputerRightPanel(CommonData dataInfo, ResizeWindowUnity resizeWindowUnity)
        {
            // The view model is created before InitializeComponent so XAML resolving the "Data"
            // resource finds it during load.
            var viewModel = new ComputerRightPanelViewModel(dataInfo, Dispatcher, resizeWindowUnity);
            // For binding
            DataContext = viewModel;
            // For exe binding
            Resources.Add("Data", viewModel);

            InitializeComponent();
        }

        #endregion
    }
}
