/*
 * Edits a year field and turns the typed digits into a year valid for the culture's calendar.
 * Short entries are widened by the calendar's two-digit year rule, then shifted by the calendar's
 * offset from the Gregorian year and clipped to its supported range.
 */
using System.Globalization;

namespace TruckManagerPlugin.Controls.Primitives.MaskBehaviors
{
    public class DateTimeMaskYearEditor : DateTimeMaskNumericEditor
    {
        private readonly DateTimeFormatInfo _dateTimeFormatInfo;
        private readonly int _maskLength;

        public override long MinEditPositions
        {
            get
            {
                // For a four-character mask, the minimum positions follow the digits typed,
                // clamped to 1 through 4.
                if (_maskLength == 4) // YYYY
                {
                    if (EnteredDigits < 1) return 1;
                    if (EnteredDigits > 4) return 4;
                    return EnteredDigits;
                }

                return base.MinEditPositions;
            }
        }

        public int RetrieveResults()
        {
            long fullYear = base.RetrieveResults();
            // Widening applies to values below the minimum DateTime year, to any value of 99 or
            // less in a short mask, or to two or fewer digits in a four-character mask.
            if (fullYear < System.DateTime.MinValue.Year || (_maskLength < 4 && fullYear <= 99) ||
                (_maskLength == 4 && fullYear <= 99 && EnteredDigits <= 2))
                try
                {
                    // When the calendar rejects the value, the exception is ignored and the typed
                    // number is kept.
                    fullYear = _dateTimeFormatInfo.Calendar.ToFourDigitYear((int)fullYear);
                }
                catch
                {
                }

            fullYear -= ShiftYear(_dateTimeFormatInfo.Calendar);
            // clip by range of supported years
            fullYear = System.Math.Min(fullYear, _dateTimeFormatInfo.Calendar.MaxSupportedDateTime.Year);
            fullYear = System.Math.Max(fullYear, _dateTimeFormatInfo.Calendar.MinSupportedDateTime.Year);
            return (int)fullYear;
        }

        private static int ShiftYear(Calendar calendar)
        {
            // Returns the calendar's year for 1985 minus 1985, which is 0 for Gregorian.
            return calendar.GetYear(new System.DateTime(1985, 1, 1)) - 1985;
        }
    }
}
