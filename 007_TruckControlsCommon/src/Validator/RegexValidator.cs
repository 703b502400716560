using System.Text.RegularExpressions;

namespace Truck.Controls.Validator
{
    /// <summary>
    /// Valid when the text matches Expression (no Expression accepts any text).
    /// </summary>
    public class RegexValidator : ValidatorBase
    {
        public string Expression { get; set; }

        protected override bool IsValidText(string text)
        {
            return string.IsNullOrEmpty(Expression) || Regex.IsMatch(text, Expression);
        }
    }
}
