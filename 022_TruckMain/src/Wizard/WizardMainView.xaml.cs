using System;
using System.Windows;
using System.Windows.Controls;
using Truck.Model.Configuration.Wizard;

namespace Truck.Main.Wizard
{
    /// <summary>
    /// WizardMainView.xaml 的交互逻辑: the new-configuration wizard.
    /// </summary>
    public partial class WizardMainView
    {
        public WizardMainView() : this(null)
        {
        }

        /// <summary>
        /// With wizard data the pages edit it (the edit wizard); without, a new configuration.
        /// </summary>
        protected WizardMainView(WizardData editData)
        {
            DataContext = editData == null ? new WizardViewModel(Close) : new WizardViewModel(Close, editData);
            InitializeComponent();
        }

        /// <summary>
        /// The pages are released after the wizard's own ClosedCommand (raised with Closed).
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            foreach (TabItem page in Pages.Items)
            {
                var viewModel = ((FrameworkElement)page.Content).DataContext as IDisposable;
                if (viewModel != null)
                    viewModel.Dispose();
            }
        }
    }
}
