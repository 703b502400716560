using System.Windows;
using Truck.Controls.Configuration;
using Truck.Controls.Configuration.Interfaces;
using Truck.Main.Interfaces;

namespace Truck.Main
{
    /// <summary>
    /// The configuration panel (device tiles and the plug-in's panel) as the main window's
    /// content.
    /// </summary>
    public class ConfigurationView : IMainPanel
    {
        private readonly IConfigurationMainViewModel _viewModel;
        private readonly ConfigurationMainView _view;

        public ConfigurationView(IConfigurationMainViewModel viewModel)
        {
            _viewModel = viewModel;
            _view = new ConfigurationMainView(viewModel);
        }

        public FrameworkElement GetFrameworkElement()
        {
            return _view;
        }

        public void Dispose()
        {
            _viewModel.Dispose();
        }
    }
}
