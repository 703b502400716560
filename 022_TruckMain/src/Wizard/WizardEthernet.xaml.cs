using System.Windows.Controls;


namespace Truck.Main.Wizard {
/// <summary>
/// Interaction logic for WizardEthernet.xaml
/// </summary>
public partial class WizardEthernet : UserControl {
  public WizardEthernet() {
    // Named elements such as LocalNetworksComboBox stay null until this runs.
    InitializeComponent();
  }
}
}
