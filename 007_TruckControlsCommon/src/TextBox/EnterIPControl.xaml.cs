/*
 * Collects an IP address in a text box and hands it to bound commands. The Add button runs
 * AddCommand and Return in the box runs KeyDownCommand, each with the routed event args as
 * parameter. A validator attached to the text box through ValidatorService decides after each text
 * change whether Add is enabled. When that validator is a RegexIPValidator, the control keeps its
 * IsLostFocus flag current. The flag is false while the pointer is over the control, while busy,
 * and during an add, and true once the pointer leaves. Loading seeds the box and the validator
 * with DefaultText and starts with Add disabled.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Truck.Controls.Validator;
using Lib.Base;

namespace Truck.Controls.Common.TextBox
{
    /// <summary>
    /// Interaction logic for EnterIPControl.xaml
    /// </summary>
    public partial class EnterIPControl : UserControl
    {

        #region Base
        #region AddCommandProperty
        /// <summary>
        /// Runs from the Add button click with the click's RoutedEventArgs as parameter; CanExecute
        /// is not checked first.
        /// </summary>
        public static DependencyProperty AddCommandProperty = DependencyProperty.Register("AddCommand", typeof(ICommand), typeof(EnterIPControl), new PropertyMetadata());

        public ICommand AddCommand
        {
            get => (ICommand)GetValue(AddCommandProperty);
            set => SetValue(AddCommandProperty, value);
        }
        #endregion AddCommandProperty

        #region KeyDownCommandProperty
        /// <summary>
        /// Runs only for the Return key, with the KeyEventArgs as parameter.
        /// </summary>
        public static DependencyProperty KeyDownCommandProperty = DependencyProperty.Register("KeyDownCommand", typeof(ICommand), typeof(EnterIPControl), new PropertyMetadata());

        public ICommand KeyDownCommand
        {
            get => (ICommand)GetValue(KeyDownCommandProperty);
            set => SetValue(KeyDownCommandProperty, value);
        }
        #endregion KeyDownCommandProperty

        #region TextProperty
        public static DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(EnterIPControl), new PropertyMetadata(TextPropertyChangedCallBack));
        /// <summary>
        /// A non-null new value is copied into txtInput. That raises TextChanged, which sets Text
        /// to the same string and validates again.
        /// </summary>
        public static void TextPropertyChangedCallBack(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                sender.SetValue(TextProperty, e.NewValue);

                var ctrl = sender as EnterIPControl;
                if (ctrl != null && e.NewValue != null)
                {
                    ctrl.txtInput.Text = e.NewValue.ToString();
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

        #region DefaultTextProperty
        /// <summary>
        /// Read only once, when the control loads; later changes reach neither the text box nor the
        /// validator.
        /// </summary>
        public static DependencyProperty DefaultTextProperty = DependencyProperty.Register("DefaultText", typeof(string), typeof(EnterIPControl), new PropertyMetadata());
        public string DefaultText
        {
            get => (string)GetValue(DefaultTextProperty);
            set => SetValue(DefaultTextProperty, value);
        }
        #endregion DefaultTextProperty

        #region IsBusyProperty
        public static DependencyProperty IsBusyProperty = DependencyProperty.Register("IsBusy", typeof(bool), typeof(EnterIPControl), new PropertyMetadata(IsBusyPropertyCallBack));
        /// <summary>
        /// Busy true sets IsLostFocus to false and busy false sets it to true; validators of other
        /// types are left alone.
        /// </summary>
        public static void IsBusyPropertyCallBack(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                sender.SetValue(IsBusyProperty, e.NewValue);

                var ctrl = sender as EnterIPControl;
                if (ctrl != null)
                {
                    var ipValidator = ValidatorService.GetValidator(ctrl.txtInput) as RegexIPValidator;
                    if (ipValidator != null && e.NewValue != null)
                    {
                        ipValidator.IsLostFocus = !e.NewValue.ToBoolean();
                    }
                }
            }
            catch
            {
                sender.SetValue(IsBusyProperty, null);
            }
        }

        public bool IsBusy
        {
            get => (bool)GetValue(IsBusyProperty);
            set => SetValue(IsBusyProperty, value);
        }
        #endregion IsBusyProperty
        #endregion Base

        public EnterIPControl()
        {
            InitializeComponent();

            Loaded += EnterIPControl_Loaded;
        }

        private void EnterIPControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The TextChanged raised here validates before the validator receives DefaultText. The
            // button is then disabled whatever that result was, so Add stays off until the next
            // edit.
            txtInput.Text = DefaultText;

            RegexIPValidator validator = ValidatorService.GetValidator(txtInput) as RegexIPValidator;
            if (validator != null)
            {
                validator.DefaultText = DefaultText;
            }
            this.btnAdd.IsEnabled = false;
        }

        private void UIElement_OnMouseEnter(object sender, MouseEventArgs e)
        {
            var validator = ValidatorService.GetValidator(this.txtInput) as RegexIPValidator;
            if (validator != null)
            {
                validator.IsLostFocus = false;
            }
        }

        private void UIElement_OnMouseLeave(object sender, MouseEventArgs e)
        {
            var validator = ValidatorService.GetValidator(this.txtInput) as RegexIPValidator;
            if (validator == null)
                return;
            var pos = Mouse.GetPosition(this);
            // The bounds test is strict. With ActualWidth 200, X values of 0 and 200 count as
            // outside and set IsLostFocus to true, while X from 1 to 199 keeps it false.
            if (pos.X > 0 && pos.X < this.ActualWidth && pos.Y > 0 && pos.Y < this.ActualHeight)
            {
                validator.IsLostFocus = false;
            }
            else
            {
                validator.IsLostFocus = true;
            }
        }

        private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
        {
            // IsLostFocus is cleared before AddCommand runs, and the command is skipped when none
            // is bound.
            var validator = ValidatorService.GetValidator(this.txtInput) as RegexIPValidator;
            if (validator != null)
            {
                validator.IsLostFocus = false;
            }

            if (AddCommand != null)
            {
                AddCommand.Execute(e);
            }
        }

        private void TxtInput_OnKeyDown(object sender, KeyEventArgs e)
        {
            // Other keys pass through untouched; only Return clears IsLostFocus and runs
            // KeyDownCommand.
            if (e.Key == Key.Return)
            {
                var validator = ValidatorService.GetValidator(this.txtInput) as RegexIPValidator;
                if (validator != null)
                {
                    validator.IsLostFocus = false;
                }
                if (KeyDownCommand != null)
                {
                    KeyDownCommand.Execute(e);
                }
            }
        }

        private void TxtInput_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            Text = this.txtInput.Text;

            ValidatorBase validator = ValidatorService.GetValidator(txtInput);
            // The button follows validator.IsValid after Validate, not Validate's return value.
            // With no validator or no button, the button keeps its current state.
            if (this.btnAdd != null && validator != null)
            {
                validator.Validate();
                this.btnAdd.IsEnabled = validator.IsValid;
            }
        }
    }
}
