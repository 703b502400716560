/*
 * Shows a value as plain text that becomes an editable box on a left click, and turns back into
 * plain text once the entry is valid. The Text property and the edit box mirror each other. Typing
 * copies the text into Text and reruns the validator attached to the edit box, which sets IsValid.
 * Setting Text from outside writes both the edit box and the view box. Return, Escape and losing
 * focus close editing only when IsValid is true, or when the box is empty, in which case the
 * placeholder text is put back first.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Truck.Controls.Validator;
using Truck.Unity;
using Lib.Base;

namespace Truck.Controls.Common.TextBox
{
    /// <summary>
    /// Interaction logic for ClickEditBox.xaml
    /// </summary>
    public partial class ClickEditBox : UserControl
    {

        #region Base
        #region TextProperty
        /// <summary>
        /// A non-null new value is copied into both inner text boxes; a null value leaves them as
        /// they are. Writing the edit box raises its TextChanged, which sets Text to the same
        /// string, so the round trip stops there.
        /// </summary>
        public static DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(ClickEditBox), new PropertyMetadata(TextPropertyChangedCallBack));
        public static void TextPropertyChangedCallBack(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                sender.SetValue(TextProperty, e.NewValue);

                var ctrl = sender as ClickEditBox;
                if (ctrl != null && e.NewValue != null)
                {
                    ctrl.txtEditConfig.Text = e.NewValue.ToString();
                    ctrl.txtViewConfig.Text = e.NewValue.ToString();
                }
            }
            catch
            {
                sender.SetValue(TextProperty, null);
            }
        }

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        #endregion TextProperty        
        #region IsValidProperty
        public static DependencyProperty IsValidProperty = DependencyProperty.Register("IsValid", typeof(bool), typeof(ClickEditBox), new PropertyMetadata(IsValidChangedCallBack));
        public static void IsValidChangedCallBack(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                var ctrl = sender as ClickEditBox;
                if (ctrl != null && e.NewValue != null)
                {
                    ctrl.IsValid = e.NewValue.ToBoolean();
                }
            }
            catch
            {
            }
        }

        public bool IsValid
        {
            get => (bool)GetValue(IsValidProperty);
            set => SetValue(IsValidProperty, value);
        }
        #endregion IsValidProperty
        #endregion Base

        public ClickEditBox()
        {
            InitializeComponent();

            // EditBoxAction.Instance is shared, so each new ClickEditBox replaces FocusAction, and
            // a later call moves focus to the button of the control constructed last.
            EditBoxAction.Instance.FocusAction = () =>
            {
                Dispatcher.CheckBeginInvokeOnUI(() =>
                {
                    btnFocus.Focus();
                });
            };
        }

        private void UIElement_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            txtEditConfig.Visibility = Visibility.Visible;
            txtViewConfig.Visibility = Visibility.Hidden;
            txtEditConfig.Focus();
            // Marking the event handled stops it from routing further up the element tree.
            e.Handled = true;
        }

        private void TxtEditConfig_OnKeyDown(object sender, KeyEventArgs e)
        {
            // Return and Escape are handled alike; neither brings back the earlier text.
            if (Key.Return == e.Key || Key.Escape == e.Key)
            {
                if (IsValid)
                {
                    txtViewConfig.Visibility = Visibility.Visible;
                    txtEditConfig.Visibility = Visibility.Hidden;
                    btnFocus.Focus();
                }
                else
                {
                    // Invalid text that is not empty keeps the editor open so it can be corrected.
                    // Empty text gets the placeholder, which through TextChanged also becomes Text
                    // and is validated again.
                    if (txtEditConfig.Text.IsNullOrEmpty())
                    {
                        txtEditConfig.Text = "Configuration Name";
                        txtViewConfig.Visibility = Visibility.Visible;
                        txtEditConfig.Visibility = Visibility.Hidden;
                        btnFocus.Focus();
                    }
                }
            }
        }

        /// <summary>
        /// Follows the same rules as the key handler but does not move focus, since focus has
        /// already left the edit box.
        /// </summary>
        private void TxtEditConfig_OnLostFocus(object sender, RoutedEventArgs e)
        {
            if (IsValid)
            {
                txtViewConfig.Visibility = Visibility.Visible;
                txtEditConfig.Visibility = Visibility.Hidden;
            }
            else
            {
                if (txtEditConfig.Text.IsNullOrEmpty())
                {
                    txtEditConfig.Text = "Configuration Name";
                    txtViewConfig.Visibility = Visibility.Visible;
                    txtEditConfig.Visibility = Visibility.Hidden;
                }
            }
        }

        private void TxtEditConfig_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            Text = txtEditConfig.Text;

            var validator = ValidatorService.GetValidator(txtEditConfig);
            // With no validator attached, IsValid keeps whatever value it last had.
            if (validator != null)
            {
                IsValid = validator.Validate();
            }

        }
    }
}
