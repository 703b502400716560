/*
 * Binds an injected view model as DataContext and as the "Data" resource before loading XAML, and
 * runs EditBoxAction's focus action on every left mouse down.
 */
using System.Windows;
using Truck.Main.Interfaces;

namespace Truck.Main
{
    public partial class MainWindow
    {
        public MainWindow(IMainWindowViewModel viewModel)
        {
            DataContext = viewModel;
            Resources.Add("Data", viewModel);
            InitializeComponent();
            MouseLeftButtonDown +=
                (sender, args) => Controls.Common.TextBox.EditBoxAction.Instance.FocusAction();
        }
    }
}
