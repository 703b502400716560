/*
 * Creates the welcome view model with this window's Close and Dispatcher, then sets it as
 * DataContext and resource "Data" before InitializeComponent so the markup can use it.
 */
using System.Windows;
using System.Windows.Controls;
using Truck.Controls.Configuration;
using Truck.Model.Configuration;
using Truck.Unity;
using Truck.Unity.Configuration.Data;
using Truck.Unity.Configuration.Lib;

namespace Truck.Main.Wizard
{
    /// <summary>
    /// WizardWelcomeView.xaml interactive logic
    /// </summary>
    public partial class WizardWelcomeView
    {
        public WizardWelcomeView()
        {
            var vm = new WizardWelcomeViewModel(Close, Dispatcher);
            DataContext = vm;
            Resources.Add("Data", vm);
            InitializeComponent();
        }
    }
}
