using System.Linq;

namespace TruckManagerPlugin.Controls.Primitives.MaskBehaviors
{
    /// <summary>
    /// Edits a number by typed digits: the digits typed since the editor started (or was updated)
    /// make the value, and typing past maxPositions digits starts over. RetrieveResults keeps the
    /// value within min..max.
    /// </summary>
    public class DateTimeMaskNumericEditor : IDateTimeMaskItemEditorBase
    {
        private readonly long _min;
        private readonly long _max;
        private readonly int _editPositions;
        private readonly int _maxPositions;

        /// <summary>
        /// A four-digit year editor.
        /// </summary>
        public DateTimeMaskNumericEditor() : this(1, 1, 9999, 4, 4)
        {
        }

        public DateTimeMaskNumericEditor(long baseValue, int min, int max, int editPositions, int maxPositions)
        {
            Value = baseValue;
            _min = min;
            _max = max;
            _editPositions = editPositions;
            _maxPositions = maxPositions;
        }

        public long Value { get; private set; }

        public int EnteredDigits { get; private set; }

        /// <summary>
        /// Digits shown at least.
        /// </summary>
        public virtual long MinEditPositions
        {
            get { return _editPositions; }
        }

        public virtual string Text
        {
            get { return Value.ToString(new string('0', (int)System.Math.Max(1, MinEditPositions))); }
        }

        public void Update(long value)
        {
            Value = value;
            EnteredDigits = 0;
        }

        /// <summary>
        /// Adds the typed digits; restart drops the digits typed before. False when the input is
        /// not all digits.
        /// </summary>
        public bool Insert(string input, bool restart)
        {
            if (string.IsNullOrEmpty(input) || !input.All(char.IsDigit))
            {
                return false;
            }
            if (restart)
            {
                EnteredDigits = 0;
            }
            foreach (var digit in input)
            {
                if (EnteredDigits == 0 || EnteredDigits >= _maxPositions)
                {
                    Value = 0;
                    EnteredDigits = 0;
                }
                Value = Value * 10 + (digit - '0');
                EnteredDigits++;
            }
            return true;
        }

        public long RetrieveResults()
        {
            return System.Math.Min(_max, System.Math.Max(_min, Value));
        }
    }

    /// <summary>
    /// Day editor; with day names ("ddd"/"dddd") it shows the name of the edited day.
    /// </summary>
    public class DateTimeMaskDayEditor : DateTimeMaskNumericEditor
    {
        private readonly System.DateTime _editedDateTime;
        private readonly string[] _dayNames;

        public DateTimeMaskDayEditor(System.DateTime editedDateTime, int baseValue, int min, int max, int editPositions, int maxPositions, string[] dayNames)
            : base(baseValue, min, max, editPositions, maxPositions)
        {
            _editedDateTime = editedDateTime;
            _dayNames = dayNames;
        }

        public override string Text
        {
            get
            {
                if (_dayNames == null) return base.Text;
                return _dayNames[(int)_editedDateTime.AddDays(RetrieveResults() - _editedDateTime.Day).DayOfWeek];
            }
        }
    }
}
