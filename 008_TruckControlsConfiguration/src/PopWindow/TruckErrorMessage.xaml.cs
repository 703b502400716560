using System.Windows;

namespace Truck.Controls.Configuration.PopWindow
{
    /// <summary>
    /// TruckErrorMessage.xaml 的交互逻辑
    /// </summary>
    public partial class TruckErrorMessage : System.Windows.Window
    {
        public TruckErrorMessage(TruckErrorMessageViewModel model)
        {
            DataContext = model;
            Resources.Add("Data", model);
            InitializeComponent();
            // Owner is set only to a main window that is shown, because WPF refuses an owner
            // window that has not been shown yet.
            if (Application.Current.MainWindow != null && Application.Current.MainWindow.IsVisible)
            {
                Owner = Application.Current.MainWindow;
            }
            Closing += model.TruckErrorMessage_Closing;
        }
    }
}
