/*
 * Builds the day-of-month editor for a date mask and writes an edited day back into a date.
 * SetAssociatedEditor limits the editor to 1 through the days of the current month, or of January
 * when the format has no month part. It also passes day names for three-letter or longer formats.
 * SetItem moves the date by the difference in days and corrects the cases where that lands in
 * another month.
 */
using System;
using System.Globalization;

namespace TruckManagerPlugin.Controls.Primitives.MaskBehaviors
{
    public class DateTimeMaskDayItem : DateTimeMaskNonReadOnlyItem
    {
        /// <summary>
        /// Says whether the surrounding format has a month field, which decides the month used for
        /// the day range.
        /// </summary>
        private DateTimeFormatType context;

        public DateTimeMaskDayItem(string mask, DateTimeFormatInfo dateTimeFormatInfo,
            DateTimeFormatType context) : base(mask,
            dateTimeFormatInfo)
        {
            this.context = context;
        }

        public override IDateTimeMaskItemEditorBase SetAssociatedEditor(DateTime editedDateTime)
        {
            int year = editedDateTime.Year;
            // Without a month field the range uses January, so 31 days are allowed.
            int month = context.Month ? editedDateTime.Month : 1;
            string[] dayNames;
            // "ddd" selects abbreviated names and "dddd" or longer selects full names; "d" and
            // "dd" stay numeric.
            if (Format.Length == 3)
                dayNames = DateTimeFormatInfo.AbbreviatedDayNames;
            else if (Format.Length > 3)
                dayNames = DateTimeFormatInfo.DayNames;
            else
                dayNames = null;

            if (dayNames != null)
                DateTimeFormatInfo.Calendar.GetDayOfWeek(editedDateTime);
            // The range runs from 1 to the days in the month, e.g. 29 for February 2024; a
            // one-character format starts with 1 edit position, otherwise 2.
            return new DateTimeMaskDayEditor(editedDateTime, editedDateTime.Day, 1, System.DateTime.DaysInMonth(year, month),
                Format.Length == 1 ? 1 : 2, 2, dayNames);
        }

        public override DateTime SetItem(int result, DateTime editedDateTime)
        {
            // Shifting by the day difference keeps the month when the day fits, e.g. Jan 31 with
            // 15 gives Jan 15.
            DateTime date = editedDateTime.AddDays(result - editedDateTime.Day);
            if (date.Day != result)
                if (editedDateTime.Month == 2)
                {
                    if (result == 29)
                    {
                        if (!System.DateTime.IsLeapYear(date.Year))
                        {
                            date = editedDateTime;
                            date = date.AddDays(result - date.Day);
                            date = date.AddMonths(-1);
                        }
                    }
                    else if (result == 30)
                    {
                        date = date.AddMonths(-1);
                    }
                    else if (result > 30)
                    {
                        date = date.AddDays(result - date.Day);
                        date = date.AddMonths(-1);
                    }
                }
                else
                {
                    // Outside February a day too large for the month falls back to January, e.g.
                    // Apr 10 with 31 gives May 1 here, then Jan 31.
                    date = editedDateTime.AddMonths(1 - editedDateTime.Month).AddDays(result - editedDateTime.Day);
                }

            return date;
        }
    }
}
