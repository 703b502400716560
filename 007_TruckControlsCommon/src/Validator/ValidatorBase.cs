using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Truck.Controls.Validator
{
    /// <summary>
    /// Checks the text of the TextBox it is attached to. An invalid text gives the box the theme's
    /// "ErrorColor" border and ErrorMessage as its tooltip; a valid one clears both.
    /// </summary>
    public abstract class ValidatorBase
    {
        /// <summary>
        /// The element the validator is attached to; set by ValidatorService.
        /// </summary>
        public FrameworkElement Source { get; internal set; }

        public string ErrorMessage { get; set; }

        /// <summary>
        /// An empty text is invalid when set, valid otherwise.
        /// </summary>
        public bool IsRequired { get; set; }

        /// <summary>
        /// Checks the text without its leading and trailing white space.
        /// </summary>
        public bool IsTrim { get; set; }

        /// <summary>
        /// The result of the last Validate.
        /// </summary>
        public bool IsValid { get; protected set; }

        public bool Validate()
        {
            var text = Text;
            IsValid = string.IsNullOrEmpty(text) ? !IsRequired : IsValidText(text);
            UpdateStyle();
            return IsValid;
        }

        /// <summary>
        /// The text to check, trimmed when IsTrim is set; empty when the source is no TextBox.
        /// </summary>
        protected string Text
        {
            get
            {
                var textBox = Source as System.Windows.Controls.TextBox;
                if (textBox == null || textBox.Text == null)
                {
                    return string.Empty;
                }

                return IsTrim ? textBox.Text.Trim() : textBox.Text;
            }
        }

        /// <summary>
        /// Checks a text that is not empty.
        /// </summary>
        protected abstract bool IsValidText(string text);

        protected virtual void UpdateStyle()
        {
            if (IsValid)
            {
                SetValidStyle();
            }
            else
            {
                SetErrorStyle();
            }
        }

        public void SetValidStyle()
        {
            var control = Source as Control;
            if (control == null)
            {
                return;
            }

            control.ClearValue(Control.BorderBrushProperty);
            control.ClearValue(FrameworkElement.ToolTipProperty);
        }

        protected void SetErrorStyle()
        {
            var control = Source as Control;
            if (control == null)
            {
                return;
            }

            control.BorderBrush = control.TryFindResource("ErrorColor") as Brush ?? Brushes.Red;
            if (string.IsNullOrEmpty(ErrorMessage))
            {
                control.ClearValue(FrameworkElement.ToolTipProperty);
            }
            else
            {
                control.ToolTip = ErrorMessage;
            }
        }
    }
}
