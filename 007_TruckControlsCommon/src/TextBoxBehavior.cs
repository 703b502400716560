/*
 * Extends the WPF TextBox so that each change of its text, of the OldText baseline, or of the
 * IsIP, IsMask or IsRequired switches runs one evaluation in OnTextChanged. The switches attach a
 * validator to the control through ValidatorService: a regex validator for an IP address or a
 * subnet mask, or a length validator when only IsRequired is set. Each evaluation compares the
 * text with OldText to set IsModified and runs the attached validator into IsVolatile. It then
 * clears IsModified unless IsVolatile is true, and finally executes NofifyCommand.
 */
namespace Truck.Controls.Common
{
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Input;

    using Truck.Controls.Validator;

    using Truck.Unity;

    using Lib.Base;

    public class TextBoxBehavior : System.Windows.Controls.TextBox
    {
        static TextBoxBehavior()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(
                typeof(TextBoxBehavior), new FrameworkPropertyMetadata(typeof(TextBoxBehavior)));
            // Overriding Text's metadata sends every text change, whether typed or bound, into
            // OnTextChanged. The default style key lets a theme style target this subclass.
            TextProperty.OverrideMetadata(typeof(TextBoxBehavior), new FrameworkPropertyMetadata(OnTextChanged));
        }

        #region IsModified
        public static readonly DependencyProperty IsModifiedProperty =
            DependencyProperty.Register(
                "IsModified", typeof(bool), typeof(TextBoxBehavior), new PropertyMetadata(false));

        public bool IsModified
        {
            get { return (bool)GetValue(IsModifiedProperty); }
            set { this.SetValue(IsModifiedProperty, value); }
        }
        #endregion

        #region ShowModifications
        /// <summary>
        /// When false, IsModified always ends an evaluation as false, because the comparison at the
        /// start of the evaluation is short-circuited.
        /// </summary>
        public static readonly DependencyProperty ShowModificationsProperty =
            DependencyProperty.Register("ShowModifications", typeof(bool), typeof(TextBoxBehavior), new PropertyMetadata(true));

        [DefaultValue("true")]
        public bool ShowModifications
        {
            get { return (bool)GetValue(ShowModificationsProperty); }
            set { this.SetValue(ShowModificationsProperty, value); }
        }
        #endregion

        #region IsVolatile
        /// <summary>
        /// Holds the last result of the attached validator's Validate. It is written only when a
        /// validator is attached.
        /// </summary>
        public static readonly DependencyProperty IsVolatileProperty =
            DependencyProperty.Register(
                "IsVolatile", typeof(bool), typeof(TextBoxBehavior), new PropertyMetadata(false));

        public bool IsVolatile
        {
            get { return (bool)GetValue(IsVolatileProperty); }
            set { this.SetValue(IsVolatileProperty, value); }
        }
        #endregion

        #region NofifyCommand
        public static DependencyProperty NofifyCommandProperty =
            DependencyProperty.Register("NofifyCommand", typeof(ICommand), typeof(TextBoxBehavior));

        public ICommand NofifyCommand
        {
            get { return (ICommand)GetValue(NofifyCommandProperty); }
            set { this.SetValue(NofifyCommandProperty, value); }
        }
        #endregion

        private static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((TextBoxBehavior)d).OnTextChanged(e, true);
        }

        private void OnTextChanged(DependencyPropertyChangedEventArgs e, bool isNew)
        {
            var text = e.NewValue == null || string.IsNullOrEmpty(e.NewValue.ToString())
                           ? this.Text
                           : e.NewValue.ToString();

            // For an OldText change, NewValue is the new baseline rather than the text, so the
            // current Text is used instead.
            if (!isNew)
            {
                text = this.Text;
            }

            // OldText is null until it is set, and string.Equals(null) is false, so before a
            // baseline exists any text counts as modified.
            this.IsModified = ShowModifications && !text.Equals(this.OldText);

            var validator = ValidatorService.GetValidator(this);

            if (validator != null)
            {
                // A non-empty ErrorMessage is pushed onto the validator on every evaluation. An
                // empty one leaves the validator's message as it was.
                if (!string.IsNullOrEmpty(this.ErrorMessage))
                {
                    validator.ErrorMessage = this.ErrorMessage;
                }

                this.IsVolatile = validator.Validate();
            }

            // With no validator attached, IsVolatile keeps its previous value, which is false by
            // default, so IsModified is cleared here.
            if (!IsVolatile)
            {
                this.IsModified = false;
            }

            if (NofifyCommand != null)
            {
                // Runs after every evaluation with the parameter true. CanExecute is not
                // consulted.
                NofifyCommand.Execute(true);
            }
        }

        #region OldText
        /// <summary>
        /// This metadata has no default value, so OldText stays null until it is set, whatever the
        /// DefaultValue attribute says.
        /// </summary>
        public static DependencyProperty OldTextProperty =
            DependencyProperty.Register(
                "OldText", typeof(string), typeof(TextBoxBehavior), new PropertyMetadata(OnOldTextChanged));

        private static void OnOldTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((TextBoxBehavior)d).OnTextChanged(e, false);
        }

        [DefaultValue("")]
        public string OldText
        {
            get { return (string)GetValue(OldTextProperty); }
            set { SetValue(OldTextProperty, value); }
        }
        #endregion

        #region IsIP
        public static DependencyProperty IsIPProperty =
            DependencyProperty.Register(
                "IsIP", typeof(bool), typeof(TextBoxBehavior), new PropertyMetadata(OnIsIPChanged));

        /// <summary>
        /// Turning IsIP on replaces whatever validator the control had. Turning it off leaves the
        /// current validator attached and only re-evaluates.
        /// </summary>
        private void OnIsIPChanged(DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue.ToBoolean())
            {
                var iPValidator = new RegexValidator { IsTrim = true };

                // IsRequired is read once, when this runs. A later change of IsRequired to false
                // does not update this validator.
                if (this.IsRequired)
                {
                    iPValidator.IsRequired = true;
                }

                iPValidator.Expression = Truck.Unity.NetworkValidators.IpAddressPattern;
                iPValidator.ErrorMessage = this.ErrorMessage;
                ValidatorService.SetValidator(this, iPValidator);
            }

            // The empty args carry a null NewValue, so the evaluation falls back to the current
            // Text.
            this.OnTextChanged(new DependencyPropertyChangedEventArgs(), true);
        }

        private static void OnIsIPChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((TextBoxBehavior)d).OnIsIPChanged(e);
        }

        public bool IsIP
        {
            get { return (bool)GetValue(IsIPProperty); }
            set { SetValue(IsIPProperty, value); }
        }
        #endregion

        #region IsMask
        public static DependencyProperty IsMaskProperty =
            DependencyProperty.Register(
                "IsMask", typeof(bool), typeof(TextBoxBehavior), new PropertyMetadata(OnIsMaskChanged));

        /// <summary>
        /// Mirrors OnIsIPChanged with the subnet mask pattern: it copies IsRequired once and
        /// replaces any attached validator when turned on.
        /// </summary>
        private void OnIsMaskChanged(DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue.ToBoolean())
            {
                var maskValidator = new RegexValidator { IsTrim = true };

                if (this.IsRequired)
                {
                    maskValidator.IsRequired = true;
                }

                maskValidator.Expression = Truck.Unity.NetworkValidators.SubnetMaskPattern;
                maskValidator.ErrorMessage = this.ErrorMessage;
                ValidatorService.SetValidator(this, maskValidator);
            }

            this.OnTextChanged(new DependencyPropertyChangedEventArgs(), true);
        }

        private static void OnIsMaskChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((TextBoxBehavior)d).OnIsMaskChanged(e);
        }

        public bool IsMask
        {
            get { return (bool)GetValue(IsMaskProperty); }
            set { SetValue(IsMaskProperty, value); }
        }
        #endregion

        #region Required
        public static DependencyProperty RequiredProperty =
            DependencyProperty.Register(
                "IsRequired", typeof(bool), typeof(TextBoxBehavior), new PropertyMetadata(OnIsRequiredChanged));

        public bool IsRequired
        {
            get { return (bool)GetValue(RequiredProperty); }
            set { SetValue(RequiredProperty, value); }
        }

        private void OnIsRequiredChanged(DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue.ToBoolean())
            {
                // The length validator is built before the branch below but is attached only in
                // the else branch. MaxLength copies the TextBox's limit at this moment, so a later
                // MaxLength change is not picked up.
                var lengthValidator = new LengthValidator
                    {
                        IsTrim = true,
                        ErrorMessage = this.ErrorMessage,
                        MaxLength = this.MaxLength,
                        MinLength = 0
                    };

                var regexValidator = ValidatorService.GetValidator(this) as RegexValidator;

                // The result is the same whichever order the switches are set in. If IsIP comes
                // first, its regex validator is kept and marked required here. If IsRequired comes
                // first, the length validator is attached, then the IP handler replaces it with a
                // regex validator that copies IsRequired.
                if ((this.IsIP || this.IsMask) && regexValidator != null)
                {
                    regexValidator.IsRequired = true;
                }
                else
                {
                    // When neither IsIP nor IsMask is true, or the attached validator is not a
                    // RegexValidator, any existing validator is replaced by the length validator.
                    ValidatorService.SetValidator(this, lengthValidator);
                }
            }

            this.OnTextChanged(new DependencyPropertyChangedEventArgs(), true);
        }

        private static void OnIsRequiredChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((TextBoxBehavior)d).OnIsRequiredChanged(e);
        }
        #endregion

        #region InfoMsg
        public static DependencyProperty ErrorMessageProperty =
            DependencyProperty.Register(
                "ErrorMessage", typeof(string), typeof(TextBoxBehavior), new PropertyMetadata(""));

        /// <summary>
        /// Copied into each validator when it is built, and pushed onto the attached validator
        /// during an evaluation when it is non-empty.
        /// </summary>
        public string ErrorMessage
        {
            get { return (string)GetValue(ErrorMessageProperty); }
            set { this.SetValue(ErrorMessageProperty, value); }
        }
        #endregion
    }
}
