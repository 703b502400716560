using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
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
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(DateTime), typeof(MaskedTextBox),
            new FrameworkPropertyMetadata(DateTime.Today, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((MaskedTextBox)d).ShowText()));

        public static readonly DependencyProperty MaskProperty = DependencyProperty.Register("Mask", typeof(string), typeof(MaskedTextBox),
            new FrameworkPropertyMetadata(CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern, (d, e) => ((MaskedTextBox)d).BuildItems()));

        /// <summary>
        /// The mask split into runs: a run has an item when it can be edited.
        /// </summary>
        private readonly List<KeyValuePair<string, DateTimeMaskNonReadOnlyItem>> _runs = new List<KeyValuePair<string, DateTimeMaskNonReadOnlyItem>>();
        private ExtendedTextBox _textBox;
        private int _current = -1;
        private IDateTimeMaskItemEditorBase _editor;
        private bool _showing;

        static MaskedTextBox()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(MaskedTextBox), new FrameworkPropertyMetadata(typeof(MaskedTextBox)));
        }

        public MaskedTextBox()
        {
            BuildItems();
        }

        public DateTime Value
        {
            get { return (DateTime)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public string Mask
        {
            get { return (string)GetValue(MaskProperty); }
            set { SetValue(MaskProperty, value); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            _textBox = GetTemplateChild("PART_TextBox") as ExtendedTextBox;
            if (_textBox != null)
            {
                _textBox.MaskedTextBox = this;
                ShowText();
            }
        }

        private void BuildItems()
        {
            _runs.Clear();
            var format = DateTimeFormatInfo.CurrentInfo;
            var mask = Mask ?? string.Empty;
            var context = new DateTimeFormatType { Day = mask.Contains('d'), Month = mask.Contains('M'), Year = mask.Contains('y') };
            for (int i = 0; i < mask.Length;)
            {
                int end = i;
                while (end < mask.Length && mask[end] == mask[i]) end++;
                var run = mask.Substring(i, end - i);
                DateTimeMaskNonReadOnlyItem item = null;
                if (mask[i] == 'd') item = new DateTimeMaskDayItem(run, format, context);
                if (mask[i] == 'M') item = new DateTimeMaskMonthItem(run, format, context);
                _runs.Add(new KeyValuePair<string, DateTimeMaskNonReadOnlyItem>(run, item));
                i = end;
            }
            _current = -1;
            _editor = null;
            ShowText();
        }

        private string RunText(int index)
        {
            var run = _runs[index];
            if (index == _current && _editor != null) return _editor.Text;
            if (!char.IsLetter(run.Key[0])) return run.Key;
            return Value.ToString(run.Key.Length == 1 ? "%" + run.Key : run.Key, DateTimeFormatInfo.CurrentInfo);
        }

        private void ShowText()
        {
            if (_textBox == null) return;
            var text = new StringBuilder();
            int start = 0, length = 0;
            for (int i = 0; i < _runs.Count; i++)
            {
                var runText = RunText(i);
                if (i == _current)
                {
                    start = text.Length;
                    length = runText.Length;
                }
                text.Append(runText);
            }
            _showing = true;
            _textBox.Text = text.ToString();
            _showing = false;
            if (_current >= 0 && _textBox.IsKeyboardFocused)
            {
                _textBox.Select(start, length);
            }
        }

        private void Select(int index)
        {
            if (index < 0 || index >= _runs.Count || _runs[index].Value == null) return;
            _current = index;
            _editor = _runs[index].Value.SetAssociatedEditor(Value);
            ShowText();
        }

        private void Move(int step)
        {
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
            if (_current < 0) Move(1);
            else Select(_current);
        }

        public void TextBox_LostFocus()
        {
            Commit();
            _editor = null;
            _current = -1;
            ShowText();
        }

        public void TextBox_MouseLeftButtonDown()
        {
            int caret = _textBox.CaretIndex, position = 0;
            for (int i = 0; i < _runs.Count; i++)
            {
                position += RunText(i).Length;
                if (caret <= position && _runs[i].Value != null)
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
            if (!_showing) ShowText();
        }

        public void TextBox_KeyDown(KeyEventArgs e)
        {
            if (e.Handled || e.Key == Key.Tab) return;
            e.Handled = true;
            if (_editor == null) Move(1);
            if (_editor == null) return;
            int digit = e.Key >= Key.D0 && e.Key <= Key.D9 ? e.Key - Key.D0 : e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9 ? e.Key - Key.NumPad0 : -1;
            if (digit >= 0)
            {
                _editor.Insert(digit.ToString(CultureInfo.InvariantCulture), false);
                Commit();
                if (_editor.EnteredDigits >= _runs[_current].Key.Length && _runs[_current].Key.Length >= 2) Move(1);
            }
            else if (e.Key == Key.Up || e.Key == Key.Down)
            {
                HandleSpinBehavior(e.Key == Key.Up);
            }
            else if (e.Key == Key.Left || e.Key == Key.Right)
            {
                Commit();
                Move(e.Key == Key.Right ? 1 : -1);
            }
        }
    }
}
