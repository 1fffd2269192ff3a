/*
 * Edits a decimal. The last accepted value is kept in numericValue, apart from the text. On
 * entering, the value is shown in "F" format with NumericScaleOnFocus decimals. On leaving, the
 * text is parsed back, rounded and shown in "N" format with group separators. Keystrokes are
 * filtered so that the text being typed stays a valid number or a valid prefix of one. With
 * AllowIncDec, the step keys change the value directly.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;

namespace Galviren.Forms
{
    /// <summary>
    /// Textove pole pre cislo. Pri editacii ukazuje NumericScaleOnFocus desatinnych miest, mimo nej
    /// NumericScaleOnLostFocus miest s oddelovacom tisicov. Neplatny vstup vrati poslednu platnu hodnotu.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class NumericTextBox : TextBox
    {
        private decimal numericValue;

        public bool AllowCutZero { get; set; }
        public bool AllowIncDec { get; set; }
        public bool AllowNegative { get; set; }
        public bool ZeroIsValid { get; set; } = true;
        public bool SelectOnEntry { get; set; }
        public char CharDec { get; set; } = '-';
        public char CharInc { get; set; } = '+';
        /// <summary>
        /// Najvacsi pocet cislic (celkom, vratane desatinnych).
        /// </summary>
        public int NumericPrecision { get; set; } = 18;
        public int NumericScaleOnFocus { get; set; }
        public int NumericScaleOnLostFocus { get; set; }
        public decimal StepIncDec { get; set; } = 1;

        /// <summary>
        /// Pocas editacie vrati platnu hodnotu z textu, inak poslednu platnu hodnotu.
        /// </summary>
        public decimal NumericValue
        {
            get
            {
                decimal value;
                // Text that does not parse or breaks the sign, zero or digit rules falls back to
                // the last stored value.
                return Focused && TryGetValue(Text, out value) ? value : numericValue;
            }
            set
            {
                // Rounds to the larger of the two scales, e.g. scales 2 and 0 turn 1.234 into
                // 1.23.
                numericValue = Math.Round(value, Math.Max(NumericScaleOnFocus, NumericScaleOnLostFocus));
                Text = Format(numericValue, Focused);
            }
        }

        static NumberFormatInfo Nfi
        {
            get { return CultureInfo.CurrentCulture.NumberFormat; }
        }

        string Format(decimal value, bool focused)
        {
            int scale = focused ? NumericScaleOnFocus : NumericScaleOnLostFocus;
            // "F" has no group separators, so editing is plain digits; e.g. 1234.5 with scale 1
            // shows "1234.5" focused and "1,234.5" unfocused in en-US.
            string text = value.ToString((focused ? "F" : "N") + scale, Nfi);
            if (AllowCutZero && scale > 0)
                text = text.TrimEnd('0').TrimEnd(Nfi.NumberDecimalSeparator.ToCharArray());
            return text;
        }

        bool TryGetValue(string text, out decimal value)
        {
            // Removes group separators and normal or non-breaking spaces so formatted text parses
            // back; empty text counts as 0.
            text = (text ?? "").Replace(Nfi.NumberGroupSeparator, "").Replace(" ", "").Replace("\u00A0", "");
            if (text.Length == 0)
                text = "0";
            return decimal.TryParse(text, NumberStyles.Number, Nfi, out value)
                && (AllowNegative || value >= 0)
                && (ZeroIsValid || value != 0)
                && text.Count(char.IsDigit) <= NumericPrecision;
        }

        void Step(decimal step)
        {
            // Starts from the current value, which during editing is the parsed text.
            decimal value = NumericValue + step;
            if (!AllowNegative && value < 0)
                value = 0;
            // When zero is invalid, a step that lands on zero is dropped rather than clamped.
            if (!ZeroIsValid && value == 0)
                return;
            NumericValue = value;
            SelectionStart = Text.Length;
        }

        protected override void OnEnter(EventArgs e)
        {
            base.OnEnter(e);
            // Focus text is rebuilt from the stored value, which drops the group separators shown
            // outside editing.
            Text = Format(numericValue, true);
            if (SelectOnEntry)
                BeginInvoke(new MethodInvoker(SelectAll));
        }

        protected override void OnLeave(EventArgs e)
        {
            decimal value;
            // Invalid text leaves the previous value in place, and the reformatting below
            // overwrites the bad text.
            if (TryGetValue(Text, out value))
                numericValue = Math.Round(value, Math.Max(NumericScaleOnFocus, NumericScaleOnLostFocus));
            Text = Format(numericValue, false);
            base.OnLeave(e);
        }

        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            base.OnKeyPress(e);
            // Control characters such as Backspace or Ctrl+V reach the box unfiltered.
            if (e.Handled || char.IsControl(e.KeyChar))
                return;
            // Every other key is blocked by default; only a character that keeps the text valid is
            // let through below.
            e.Handled = true;
            if (AllowIncDec && e.KeyChar == CharInc)
            {
                Step(StepIncDec);
                return;
            }
            // When CharDec is '-', as by default, and AllowIncDec is on, '-' steps the value down
            // and never types a minus sign.
            if (AllowIncDec && e.KeyChar == CharDec)
            {
                Step(-StepIncDec);
                return;
            }
            string input = e.KeyChar.ToString();
            // Both '.' and ',' become the culture's decimal separator, but only when
            // NumericScaleOnFocus allows decimals.
            if ((e.KeyChar == '.' || e.KeyChar == ',') && NumericScaleOnFocus > 0)
                input = Nfi.NumberDecimalSeparator;
            else if (e.KeyChar == '-' && AllowNegative)
                input = Nfi.NegativeSign;
            else if (!char.IsDigit(e.KeyChar))
                return;
            // The text as it would be after the key replaces the current selection.
            string text = Text.Substring(0, SelectionStart) + input + Text.Substring(SelectionStart + SelectionLength);
            int sep = text.IndexOf(Nfi.NumberDecimalSeparator, StringComparison.Ordinal);
            decimal value;
            // A lone minus sign or a trailing separator, like "-" or "12.", cannot parse yet but
            // is allowed as a step toward a number.
            bool partial = text == Nfi.NegativeSign || text.EndsWith(Nfi.NumberDecimalSeparator);
            // The count after the separator limits the decimals: with scale 2, "12.345" gives 6 -
            // 2 - 1 = 3, and the key is refused.
            if ((sep < 0 || text.Length - sep - Nfi.NumberDecimalSeparator.Length <= NumericScaleOnFocus)
                && text.Count(char.IsDigit) <= NumericPrecision
                && (partial || decimal.TryParse(text, NumberStyles.Number, Nfi, out value)))
            {
                e.KeyChar = input[0];
                // A single character goes through as the key itself; a separator longer than one
                // character is inserted directly, and the key is then blocked.
                e.Handled = input.Length > 1;
                if (e.Handled)
                    SelectedText = input;
            }
        }
    }
}
