using System.Windows;

namespace Truck.Controls.Configuration.PopWindow
{
    /// <summary>
    /// ApplyAll.xaml 的交互逻辑
    /// </summary>
    public partial class ApplyAll : System.Windows.Window
    {
        public ApplyAll()
        {
            var model = new ApplyAllViewModel(Close, Dispatcher);
            DataContext = model;
            // Added before InitializeComponent, so XAML that looks up the "Data" resource finds
            // the view model.
            Resources.Add("Data", model);
            InitializeComponent();
            Owner = Application.Current.MainWindow;
            Closing += model.ApplyAll_Closing;
        }
    }
}
