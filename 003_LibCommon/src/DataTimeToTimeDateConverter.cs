/*
 * Converts between a DateTime and the date-only TimeDate for WPF bindings: the time of day is
 * dropped going one way, and midnight is produced going back.
 */
using System;
using System.Windows.Data;
using System.Globalization;

namespace Lib.Common
{
    public class DataTimeToTimeDateConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var dt = value as DateTime?;
            if (dt.HasValue)
            {
                var ts = dt.Value;
                return new TimeDate(ts.Year, ts.Month,ts.Day);
            }
            // A null or non-DateTime value falls through to the default TimeDate, which reads as
            // 0001-01-01 through its getters.
            return default(TimeDate);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var td = (TimeDate)value;
            return new DateTime(td.Year, td.Month, td.Day);
        }
    }
}
