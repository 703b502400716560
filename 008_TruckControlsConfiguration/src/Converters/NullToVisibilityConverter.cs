/*
 * Turns a bound value into a Visibility based only on whether it is null.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Truck.Controls.Configuration.Converters
{
    public class NullToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The sense is inverted: null gives Visible, and any non-null value, even an empty
            // string, gives Collapsed.
            return value == null ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
