namespace Truck.Controls.Validator
{
    /// <summary>
    /// A required-field check: the text must not be empty and its length must lie in
    /// MinLength..MaxLength, where a MaxLength of 0 means no limit (as TextBox.MaxLength).
    /// </summary>
    public class LengthValidator : ValidatorBase
    {
        public LengthValidator()
        {
            IsRequired = true;
        }

        public int MinLength { get; set; }

        public int MaxLength { get; set; }

        protected override bool IsValidText(string text)
        {
            return text.Length >= MinLength && (MaxLength <= 0 || text.Length <= MaxLength);
        }
    }
}
