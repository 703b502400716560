/*
 * Presents a TransitionDuration as a DateTime for time-style editors, placing Second in the minute
 * field and Frame in the second field, and reverses that mapping when converting back.
 */
using System;
using TruckManagerPlugin.Common.SessionEntity;
using System.Globalization;
using System.Windows.Data;

namespace TruckManagerPlugin.Common.Convertor
{
    [ValueConversion(typeof(TransitionDuration), typeof(DateTime))]
    public class TransitionDurationConvertor : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if(value == null)
            {
                return null;
            }

            // Any non-null value that is not a TransitionDuration falls back to the helper's
            // default frame and second.
            TransitionDuration duration = value as TransitionDuration;
            if(!(value is TransitionDuration))
            {
                duration = new TransitionDuration();
                duration.Frame = TransitionDurationHelper.DefaultFrame;
                duration.Second = TransitionDurationHelper.DefaultSecond;
            }

            // The date and hour come from the current time and only minute and second carry data,
            // so Second=3, Frame=12 becomes hh:03:12; values above 59 make DateTime throw.
            return new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, DateTime.Now.Hour, duration.Second, duration.Frame);
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            // Reads the minute back as Second and the second back as Frame, mirroring Convert.
            var dateTime = DateTime.Parse(value.ToString());
            return new TransitionDuration()
            {
                Frame = dateTime.Second,
                Second = dateTime.Minute
            };
        }
    }
}
