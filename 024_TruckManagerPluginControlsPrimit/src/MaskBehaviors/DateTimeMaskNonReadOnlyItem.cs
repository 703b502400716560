using System;
using System.Globalization;

namespace TruckManagerPlugin.Controls.Primitives.MaskBehaviors
{
    /// <summary>
    /// Which date parts a mask shows.
    /// </summary>
    public class DateTimeFormatType
    {
        public bool Day { get; set; }

        public bool Month { get; set; }

        public bool Year { get; set; }
    }

    /// <summary>
    /// An editor for one part of a date while it is being typed or spun.
    /// </summary>
    public interface IDateTimeMaskItemEditorBase
    {
        long Value { get; }

        string Text { get; }

        int EnteredDigits { get; }

        void Update(long value);

        bool Insert(string input, bool restart);

        long RetrieveResults();
    }

    /// <summary>
    /// An editable part of a date mask, e.g. "dd" or "MMM".
    /// </summary>
    public abstract class DateTimeMaskNonReadOnlyItem
    {
        protected DateTimeMaskNonReadOnlyItem(string mask, DateTimeFormatInfo dateTimeFormatInfo)
        {
            Format = mask;
            DateTimeFormatInfo = dateTimeFormatInfo;
        }

        public string Format { get; private set; }

        public DateTimeFormatInfo DateTimeFormatInfo { get; private set; }

        /// <summary>
        /// An editor started on this part of the date.
        /// </summary>
        public abstract IDateTimeMaskItemEditorBase SetAssociatedEditor(DateTime editedDateTime);

        /// <summary>
        /// The date with this part set to the edited result.
        /// </summary>
        public abstract DateTime SetItem(int result, DateTime editedDateTime);
    }
}
