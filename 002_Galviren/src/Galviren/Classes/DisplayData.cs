/*
 * Formats a sale item or a bill total as customer-display text for a given number of lines and
 * characters per line. GetText prefers the sale item when both are set and returns an empty string
 * when neither is. Each line is padded or cut to the width, with the amount right-aligned and a
 * label filling the space to its left. Amounts are formatted with the current culture.
 */
using System;

namespace Galviren.Classes
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class DisplayData
    {
        DisplayTotal displayTotal;
        [System.Xml.Serialization.XmlIgnore]
        public DisplayTotal DisplayTotal
        {
            get { return displayTotal; }
            set { displayTotal = value; }
        }

        DisplaySaleItem displaySaleItem;
        [System.Xml.Serialization.XmlIgnore]
        public DisplaySaleItem DisplaySaleItem
        {
            get { return displaySaleItem; }
            set { displaySaleItem = value; }
        }

        /// <summary>
        /// The sale item uses its one-line layout only when lines is 1 and its two-line layout for
        /// any other count; the total handles only 1 and 2.
        /// </summary>
        public string GetText(int lines, int lineLength)
        {
            // The "#" places drop trailing zero decimals, "00" always shows two, and the quantity
            // format keeps up to three.
            string decimalNumberMaxFormat = "########0.##";
            string decimalNumberFixFormat = "########0.00";
            string quantityNumberFormat = "########0.###";
            string s = "";

            if (this.DisplaySaleItem != null)
            {
                if (lines == 1)
                {
                    s = String.Format("{0}", DisplaySaleItem.ItemPrice.ToString(decimalNumberMaxFormat));
                    int plus = lineLength - s.Length;
                    if (plus < 0) return DisplaySaleItem.ItemPrice.ToString(decimalNumberMaxFormat).PadLeft(lineLength, ' ').Substring(0, lineLength);
                    // With four or fewer spare characters the price is shown alone, right-aligned.
                    if (plus <= 4) return s.PadLeft(lineLength, ' ');
                    // One spare character goes to the separating space: width 20 and price 12.5
                    // give "12.5" and plus 16, so the name fills 15 characters. Name must not be
                    // null here.
                    plus--;
                    s = String.Format("{0} {1}", DisplaySaleItem.Name.PadRight(plus, ' ').Substring(0, plus), s);
                    return s;
                }
                else
                {
                    string s0 = DisplaySaleItem.Name + (
                            !String.IsNullOrEmpty(DisplaySaleItem.Code) ?
                            String.Format("({0})", DisplaySaleItem.Code) : "");
                    // If the bracketed code would overflow, the name alone is used, then padded or
                    // cut to exactly lineLength.
                    if (s0.Length > lineLength) s0 = DisplaySaleItem.Name;
                    s0 = s0.PadRight(lineLength, ' ').Substring(0, lineLength);

                    // From 1000 upward trailing zero decimals are dropped; below that two decimals
                    // always show.
                    string fc = DisplaySaleItem.UnitPrice >= 1000 ? decimalNumberMaxFormat : decimalNumberFixFormat;

                    s = String.Format("{0}", DisplaySaleItem.UnitPrice.ToString(fc));
                    int plus = lineLength - s.Length;

                    if (plus < 0) s = "";
                    else if (plus < 5) s = s.PadLeft(lineLength, ' ');
                    else
                    {
                        plus--;
                        // Fits "quantity unit x " to plus minus one characters, using the pieces
                        // shortcut resource when Unit is empty, then adds a space and the price,
                        // giving exactly lineLength.
                        s = String.Format("{0} {1}", String.Format("{0} {1} x ", DisplaySaleItem.Quantity.ToString(quantityNumberFormat), String.IsNullOrEmpty(DisplaySaleItem.Unit) ? Galviren.Properties.Resources.PiecesUnitShortcut : DisplaySaleItem.Unit).PadRight(plus, ' ').Substring(0, plus), s);
                    }

                    // Only the overlong-price case leaves s shorter than the line, so there the
                    // bare price follows the first line and is wider than lineLength.
                    if (s.Length < lineLength) s = String.Format("{0}", DisplaySaleItem.UnitPrice.ToString(fc));

                    return s0 + s;
                }
            }
            else if (this.DisplayTotal != null)
            {
                // The default label is written into the DisplayTotal object itself, so it stays
                // set after the call.
                if (String.IsNullOrEmpty(DisplayTotal.Text)) DisplayTotal.Text = Galviren.Properties.Resources.BillTotal;
             
                if (lines == 1)
                {
                    s = String.Format("{0}", DisplayTotal.Total.ToString(decimalNumberFixFormat), this.DisplayTotal.CurrencySymbol);
                    int plus = lineLength - s.Length;
                    if (plus < 0) return DisplayTotal.Total.ToString(decimalNumberFixFormat).PadLeft(lineLength, ' ').Substring(0, lineLength);
                    if (plus <= 4) return s.PadLeft(lineLength, ' ');
                    plus--;
                    s = String.Format("{0} {1}", DisplayTotal.Text.PadRight(plus, ' ').Substring(0, plus), s);
                    return s;
                }
                else if (lines == 2)
                {
                    // The total is right-aligned but never cut, so a total wider than lineLength
                    // lengthens the result.
                    return String.Format("{0}{1}", DisplayTotal.Text.PadRight(lineLength, ' ').Substring(0, lineLength), String.Format("{0}", DisplayTotal.Total.ToString(decimalNumberFixFormat), this.DisplayTotal.CurrencySymbol).PadLeft(lineLength, ' '));
                }
            }

            return "";
        }
    }

    [System.Runtime.InteropServices.ComVisible(false)]
    public class DisplayTotal
    {
        public string Text { get; set; }
        public decimal Total { get; set; }
        public string CurrencySymbol { get; set; }
    }

    [System.Runtime.InteropServices.ComVisible(false)]
    public class DisplaySaleItem
    {
        public string Name { get; set; }
        public string Code { get; set; }
        public decimal Quantity { get; set; }
        public decimal UnitPrice { get; set; }
        public decimal ItemPrice { get; set; }
        public string CurrencySymbol { get; set; }
        public string Unit { get; set; }
    }
}
