/*
 * Creates the view model with this window's Close and the config file name, and sets it as
 * DataContext and resource "Data" before the markup loads.
 */
namespace Truck.Main.Wizard
{
    /// <summary>
    /// WizardQuestionView.xaml 的交互逻辑
    /// </summary>
    public partial class WizardQuestionView
    {
        public WizardQuestionView(string configFileName)
        {
            var vm = new WizardQuestionViewModel(Close, configFileName);
            DataContext = vm;
            Resources.Add("Data", vm);
            InitializeComponent();
        }
    }
}
