using System.Globalization;

namespace Truck.Controls.Validator
{
    /// <summary>
    /// Valid when the text is a whole number in Min..Max (both included). Until limits are set
    /// any whole number is valid; an empty text is invalid.
    /// </summary>
    public class RangeValidator : ValidatorBase
    {
        public RangeValidator()
        {
            IsTrim = true;
            IsRequired = true;
            Min = int.MinValue;
            Max = int.MaxValue;
        }

        public int Min { get; set; }

        public int Max { get; set; }

        protected override bool IsValidText(string text)
        {
            int value;
            return int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value) && value >= Min && value <= Max;
        }
    }
}
