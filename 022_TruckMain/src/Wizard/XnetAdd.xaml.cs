/*
 * Modal dialog that asks for one Xnet name. Showx shows it and returns the text box contents,
 * which are cleared on close unless Add was chosen, so an empty string means no name. Add is
 * enabled only for validated, non-blank text, and Return triggers it when enabled.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Truck.Controls.Validator;
using Truck.Unity.Configuration.Lib;

namespace Truck.Main.Wizard
{
    /// <summary>
    /// XnetAdd.xaml 的交互逻辑
    /// </summary>
    public partial class XnetAdd
    {
        public XnetAdd()
        {
            InitializeComponent();

            Closing += XnetAdd_Closing;
            Loaded += XnetAdd_Loaded;
        }

        /// <summary>
        /// Whether the user selects the Add button
        /// </summary>
        private bool _isAdd;

        private void XnetAdd_Loaded(object sender, RoutedEventArgs e)
        {
            TbXnetName.Focus();
        }

        private void XnetAdd_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Any close not started by Add clears the text, so Showx returns an empty string.
            if (!_isAdd)
            {
                TbXnetName.Text = "";
            }
        }

        //Add the current device type to the history list
        private void ButtonBase_OnClick_Add(object sender, RoutedEventArgs e)
        {
            // Set before Close so the Closing handler keeps the typed name.
            _isAdd = true;
            Close();
        }

        //Cancel the addition of device types
        private void ButtonBase_OnClick_Cancel(object sender, RoutedEventArgs e)
        {
            Close();
            TbXnetName.Text = "";
        }

        public string Showx()
        {
            // ShowDialog blocks until the window closes, so the text read next is already final.
            ShowDialog();
            return TbXnetName.Text;
        }

        private void TbXnetName_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            var textBox = (TextBox) sender;
            // Whitespace-only text such as "   " trims to empty and keeps Add disabled even when
            // the validator passes.
            if (ValidatorService.GetValidator(textBox).Validate() && !string.IsNullOrEmpty(textBox.Text.Trim()))
                BtnAdd.IsEnabled = true;
            else
                BtnAdd.IsEnabled = false;
        }

        private void XnetAdd_OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                BtnAdd.Focus();
                // Return adds the name only when BtnAdd is enabled.
                if (BtnAdd.IsEnabled)
                    ButtonBase_OnClick_Add(null, null);
            }
        }
    }
}
