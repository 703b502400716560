/*
 * Creates a WizardDeviceViewModel on this control's Dispatcher and publishes it as the "Data"
 * resource and as DataContext before InitializeComponent loads the XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace Truck.Main.Wizard
{
	/// <summary>
	/// WizardDevice.xaml 的交互逻辑
	/// </summary>
	public partial class WizardDevice : UserControl
    {
        public WizardDevice()
        {
            var deviceModel = new WizardDeviceViewModel(this.Dispatcher);

            this.Resources.Add("Data", deviceModel);
            this.DataContext = deviceModel;

            InitializeComponent();
        }
    }
}
