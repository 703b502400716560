/*
 * Handles the month part of a date-time mask by choosing what month list its editor shows and
 * writing an edited month number back into a date while keeping the year.
 */
using System;
using System.Globalization;

#nullable enable
namespace TruckManagerPlugin.Controls.Primitives.MaskBehaviors
{
    public class DateTimeMaskMonthItem : DateTimeMaskNonReadOnlyItem
    {
        private readonly DateTimeFormatType context;

        public DateTimeMaskMonthItem(string mask, DateTimeFormatInfo dateTimeFormatInfo, DateTimeFormatType context)
            : base(mask, dateTimeFormatInfo)
        {
            this.context = context;
        }

        public override IDateTimeMaskItemEditorBase SetAssociatedEditor(DateTime editedDateTime)
        {
            string[]? source;
            // A three-letter format uses abbreviated month names, a longer one uses full names,
            // and a shorter one passes null so the month stays numeric.
            if (Format.Length == 3)
            {
                source = DateTimeFormatInfo.AbbreviatedMonthNames;
            }
            else if (Format.Length > 3)
            {
                source = DateTimeFormatInfo.MonthNames;
            }
            else
            {
                source = null;
            }
            return new DateTimeMaskMonthEditor(editedDateTime.Month, Format.Length == 2 ? 2 : 1, source);
        }

        public override DateTime SetItem(int result, DateTime editedDateTime)
        {
            // AddMonths clamps the day, so Jan 29 2023 with result 2 gives Feb 28 2023.
            DateTime dateTime = editedDateTime.AddMonths(result - editedDateTime.Month);
            // When the mask shows a day but no year, the 29th is kept by moving to a leap year
            // instead: Jan 29 2023 steps to Jan 29 2024, then becomes Feb 29 2024.
            if (result == 2 && editedDateTime.Day == 29 && editedDateTime.Day != dateTime.Day && context.Day && !context.Year)
            {
                dateTime = editedDateTime;
                for (; !DateTime.IsLeapYear(dateTime.Year); dateTime = dateTime.AddYears(1))
                {
                }
                dateTime = dateTime.AddMonths(result - dateTime.Month);
            }
            return dateTime;
        }
    }
}
