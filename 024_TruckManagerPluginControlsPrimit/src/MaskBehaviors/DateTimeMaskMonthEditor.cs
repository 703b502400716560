/*
 * Edits a month field from 1 to 12, either as a number or by matching typed text against month
 * names. Text shows the name for the current value when names are present. Insert first tries a
 * full-name match, then a one-letter match, both case-insensitive, and otherwise falls back to
 * numeric insertion.
 */
using System;

namespace TruckManagerPlugin.Controls.Primitives.MaskBehaviors
{
    public class DateTimeMaskMonthEditor : DateTimeMaskNumericEditor
    {
        private readonly string[] _monthsNames;

        public string Text
        {
            get
            {
                if (_monthsNames == null || Value < 1 || Value > 12) return base.Text;
                return _monthsNames[Value - 1];
            }
        }

        public DateTimeMaskMonthEditor(int baseValue, int editPositions, string[] monthsNames) : base(baseValue, 1, 12, editPositions, 2)
        {
            _monthsNames = monthsNames;
            // Names are dropped when a thirteenth entry is non-empty, so the editor becomes purely
            // numeric.
            if (_monthsNames != null && _monthsNames[12] != null && _monthsNames[12].Length > 0)
                _monthsNames = null;
        }

        public bool Insert(string input)
        {
            if (_monthsNames != null)
            {
                string lower = input.ToLower();
                if (input.Length > 0)
                    for (int i = 0; i < 11; i++)
                    {
                        // The search starts at the month after the current one and wraps; with
                        // Value 3 it checks 4 through 12, then 1 and 2, so the current month is
                        // skipped.
                        long value = ((Value + i) % 12) + 1;
                        if (_monthsNames[value - 1].ToLower() == lower)
                        {
                            Update(value);
                            return true;
                        }
                    }

                // A single letter selects the next month whose name begins with it, so repeated
                // presses cycle through matching months.
                if (lower.Length == 1)
                {
                    for (int i = 0; i < 11; i++)
                    {
                        long value = ((Value + i) % 12) + 1;
                        if (_monthsNames[value - 1].ToLower().Substring(0, 1) == lower)
                        {
                            Update(value);
                            return true;
                        }
                    }
                }
            }

            return Insert(input, false);
        }
    }
}
