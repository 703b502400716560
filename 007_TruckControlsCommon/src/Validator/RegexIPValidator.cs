namespace Truck.Controls.Validator
{
    /// <summary>
    /// An IPv4 address check for an input box that shows a hint text (DefaultText) until the user
    /// types. The hint and an empty box are never valid but are not marked as errors; a wrong
    /// address is marked only while IsLostFocus is set, i.e. once the user has left the box.
    /// </summary>
    public class RegexIPValidator : RegexValidator
    {
        private bool _isLostFocus;

        public RegexIPValidator()
        {
            Expression = Truck.Unity.NetworkValidators.IpAddressPattern;
            IsTrim = true;
            IsRequired = true;
        }

        public string DefaultText { get; set; }

        /// <summary>
        /// Setting it marks or unmarks the box at once according to the last Validate.
        /// </summary>
        public bool IsLostFocus
        {
            get { return _isLostFocus; }
            set
            {
                _isLostFocus = value;
                UpdateStyle();
            }
        }

        private bool IsDefaultText(string text)
        {
            return !string.IsNullOrEmpty(DefaultText) && text == (IsTrim ? DefaultText.Trim() : DefaultText);
        }

        protected override bool IsValidText(string text)
        {
            return !IsDefaultText(text) && base.IsValidText(text);
        }

        protected override void UpdateStyle()
        {
            var text = Text;
            if (IsValid || !IsLostFocus || string.IsNullOrEmpty(text) || IsDefaultText(text))
            {
                SetValidStyle();
            }
            else
            {
                SetErrorStyle();
            }
        }
    }
}
