using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TruckManagerPlugin.Controls.Primitives.MaskBehaviors;

namespace TruckManagerPlugin.Controls.Primitives
{
    /// <summary>
    /// Date box edited part by part through its ExtendedTextBox (template part PART_TextBox):
    /// digits type into the current day or month part, Up/Down and the mouse wheel spin it,
    /// Left/Right move between parts. Other parts of the Mask are shown, not edited.
    /// </summary>
    [TemplatePart(Name = "PART_TextBox", Type = typeof(ExtendedTextBox))]
    public class MaskedTextBox : Control
    {
        /// <summary>
        /// Defaults to today and binds two-way. Every change redraws the text.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(DateTime), typeof(MaskedTextBox),
            new FrameworkPropertyMetadata(DateTime.Today, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((MaskedTextBox)d).ShowText()));

        /// <summary>
        /// The mask split into runs of one letter; a run has an item when it can be edited.
        /// </summary>
        private readonly List<KeyValuePair<string, DateTimeMaskNonReadOnlyItem>> _runs = new List<KeyValuePair<string, DateTimeMaskNonReadOnlyItem>>();
        private ExtendedTextBox _textBox;
        private int _current = -1;
        private IDateTimeMaskItemEditorBase _editor;

        static MaskedTextBox()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(MaskedTextBox), new FrameworkPropertyMetadata(typeof(MaskedTextBox)));
        }

        public DateTime Value
        {
            get { return (DateTime)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        /// <summary>
        /// Read in OnApplyTemplate. A change made later is not split into runs until the template
        /// is applied again.
        /// </summary>
        public string Mask { get; set; } = CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern;

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            var format = DateTimeFormatInfo.CurrentInfo;
            var context = new DateTimeFormatType { Day = Mask.Contains('d'), Month = Mask.Contains('M'), Year = Mask.Contains('y') };
            _runs.Clear();
            // "dd.MM.yyyy" splits into "dd", ".", "MM", ".", "yyyy". Only the d and M runs get an
            // item, so the year is shown but not edited.
            for (int i = 0, end; i < Mask.Length; i = end)
            {
                for (end = i; end < Mask.Length && Mask[end] == Mask[i]; end++)
                {
                }
                var run = Mask.Substring(i, end - i);
                var item = Mask[i] == 'd' ? new DateTimeMaskDayItem(run, format, context)
                    : Mask[i] == 'M' ? new DateTimeMaskMonthItem(run, format, context) : (DateTimeMaskNonReadOnlyItem)null;
                _runs.Add(new KeyValuePair<string, DateTimeMaskNonReadOnlyItem>(run, item));
            }
            _textBox = GetTemplateChild("PART_TextBox") as ExtendedTextBox;
            if (_textBox != null)
            {
                _textBox.MaskedTextBox = this;
                ShowText();
            }
        }

        private string RunText(int index)
        {
            var run = _runs[index].Key;
            // The selected part shows the editor's text, so partly typed digits stay visible.
            if (index == _current && _editor != null) return _editor.Text;
            if (!char.IsLetter(run[0])) return run;
            // A one-letter run gets a "%" prefix. Without it, a format such as "d" would be read
            // as a standard format, the short date pattern, instead of the day.
            return Value.ToString(run.Length == 1 ? "%" + run : run, DateTimeFormatInfo.CurrentInfo);
        }

        /// <summary>
        /// Shows the date with the current part selected. Setting the same text again raises no
        /// TextChanged, so TextBox_TextChanged does not loop.
        /// </summary>
        private void ShowText()
        {
            if (_textBox == null) return;
            var texts = Enumerable.Range(0, _runs.Count).Select(RunText).ToList();
            _textBox.Text = string.Concat(texts);
            if (_current >= 0 && _textBox.IsKeyboardFocused)
            {
                // The selection starts at the summed length of the earlier runs. Texts "05", ".",
                // "03" with the third run selected give start 3 and length 2.
                _textBox.Select(texts.Take(_current).Sum(text => text.Length), texts[_current].Length);
            }
        }

        /// <summary>
        /// The index must be a run with an item; Move and the mouse handler only pass such runs.
        /// </summary>
        private void Select(int index)
        {
            _current = index;
            _editor = _runs[index].Value.SetAssociatedEditor(Value);
            ShowText();
        }

        private void Move(int step)
        {
            // Read-only runs are skipped. When no editable run lies that way, the selection stays
            // where it is.
            for (int i = _current + step; i >= 0 && i < _runs.Count; i += step)
            {
                if (_runs[i].Value != null)
                {
                    Select(i);
                    return;
                }
            }
        }

        /// <summary>
        /// Writes the editor's result into Value, keeping the editor's typed digits.
        /// </summary>
        private void Commit()
        {
            if (_editor == null) return;
            var editor = _editor;
            Value = _runs[_current].Value.SetItem((int)editor.RetrieveResults(), Value);
            _editor = editor;
            ShowText();
        }

        public void TextBox_GotFocus()
        {
            // LostFocus resets _current to -1, so focusing again starts at the first editable
            // part.
            if (_current < 0) Move(1);
            else Select(_current);
        }

        public void TextBox_LostFocus()
        {
            // Typed digits are committed before the editor is dropped, so leaving the box keeps
            // them.
            Commit();
            _editor = null;
            _current = -1;
            ShowText();
        }

        public void TextBox_MouseLeftButtonDown()
        {
            for (int i = 0, position = 0; i < _runs.Count; i++)
            {
                position += RunText(i).Length;
                // The caret selects the first editable run that ends at or after it. With "05",
                // ".", "03", caret 3 ends the read-only "." run, so the month is selected.
                if (_textBox.CaretIndex <= position && _runs[i].Value != null)
                {
                    Select(i);
                    return;
                }
            }
        }

        public void HandleSpinBehavior(bool up)
        {
            if (_editor == null) return;
            _editor.Update(_editor.RetrieveResults() + (up ? 1 : -1));
            Commit();
        }

        /// <summary>
        /// Text put in by other means than typing (e.g. pasting) is replaced by the shown value.
        /// </summary>
        public void TextBox_TextChanged()
        {
            ShowText();
        }

        public void TextBox_KeyDown(KeyEventArgs e)
        {
            // Tab stays unhandled so focus can leave. Every other key is marked handled, so no
            // text is typed into the box directly.
            if (e.Handled || e.Key == Key.Tab) return;
            e.Handled = true;
            // A key pressed with no part selected selects the first editable part first.
            if (_editor == null) Move(1);
            if (_editor == null) return;
            // Digits come from the top row or the number pad. Any other key gives -1.
            int digit = e.Key >= Key.D0 && e.Key <= Key.D9 ? e.Key - Key.D0 : e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9 ? e.Key - Key.NumPad0 : -1;
            if (digit >= 0)
            {
                _editor.Insert(digit.ToString(CultureInfo.InvariantCulture), false);
                Commit();
                // Typing moves on once the run has as many digits as letters, e.g. two for "MM".
                // One-letter runs such as "d" never move on by typing.
                if (_editor.EnteredDigits >= _runs[_current].Key.Length && _runs[_current].Key.Length >= 2) Move(1);
            }
            else if (e.Key == Key.Up || e.Key == Key.Down)
            {
                HandleSpinBehavior(e.Key == Key.Up);
            }
            else if (e.Key == Key.Left || e.Key == Key.Right)
            {
                // Committing first writes the digits typed into the part being left.
                Commit();
                Move(e.Key == Key.Right ? 1 : -1);
            }
        }
    }
}
