using System.Windows;

namespace Truck.Controls.Validator
{
    /// <summary>
    /// Attaches a validator to a TextBox, from code (SetValidator) or from XAML
    /// (validator:ValidatorService.Validator). The validator then checks that box's text.
    /// </summary>
    public static class ValidatorService
    {
        public static readonly DependencyProperty ValidatorProperty =
            DependencyProperty.RegisterAttached("Validator", typeof(ValidatorBase), typeof(ValidatorService), new PropertyMetadata(null, OnValidatorChanged));

        public static ValidatorBase GetValidator(DependencyObject obj)
        {
            return (ValidatorBase)obj.GetValue(ValidatorProperty);
        }

        public static void SetValidator(DependencyObject obj, ValidatorBase value)
        {
            obj.SetValue(ValidatorProperty, value);
        }

        /// <summary>
        /// Detaches the replaced validator before attaching the new one, so only the new validator
        /// keeps this element as its Source. A target that is not a FrameworkElement gives the new
        /// validator a null Source.
        /// </summary>
        private static void OnValidatorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var oldValidator = e.OldValue as ValidatorBase;
            if (oldValidator != null)
            {
                oldValidator.Source = null;
            }

            var newValidator = e.NewValue as ValidatorBase;
            if (newValidator != null)
            {
                newValidator.Source = d as FrameworkElement;
            }
        }
    }
}
