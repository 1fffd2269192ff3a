/*
 * Data holders describing what goes onto a printout: a device code, a total line, a date line, and
 * text items that may carry a barcode. TotalDesc and DateDesc cannot change after construction and
 * substitute a fresh plain FontAttribute for a null font. TextItem does the same lazily for its
 * own font, so readers of these fonts need no null checks. BarCode groups the code value with its
 * type, size and the text placed around it.
 */
using System.Runtime.InteropServices;

namespace Galviren
{
    [ComVisible(false)]
    public class DeviceInfo
    {
        public string Code { get; set; }
    }

    [ComVisible(false)]
    public class TotalDesc
    {
        /// <summary>
        /// A shared instance meaning no total is printed; its font is the plain style the
        /// constructor supplies.
        /// </summary>
        public static readonly TotalDesc Empty = new TotalDesc(false, null, null, null, null);

        public readonly string Text;
        public readonly string Currency;
        public readonly decimal? Total;
        public readonly bool PrintTotal;
        public readonly FontAttribute Font;

        public TotalDesc(bool printTotal, decimal? total, string text, string currency, FontAttribute font)
        {
            this.Text = text;
            this.Total = total;
            this.Currency = currency;
            this.PrintTotal = printTotal;
            this.Font = font ?? new FontAttribute();
        }
    }

    [ComVisible(false)]
    public class DateDesc
    {
        public readonly string Text;
        public readonly bool PrintDate;
        public readonly FontAttribute Font;

        public DateDesc(bool printDate,
            string text, 
            FontAttribute font)
        {
            this.Text = text;
            this.PrintDate = printDate;
            this.Font = font ?? new FontAttribute();
        }
    }

    [ComVisible(false)]
    public class TextItem
    {
        string text;
        FontAttribute textFontAtt;
        BarCode barCode;

        public TextItem()
        {
        }

        public TextItem(string text) : this(text, null)
        {
        }

        public TextItem(string text, FontAttribute fa)
        {
            this.Text = text;
            this.TextFontAtt = fa;
        }

        public string Text 
        {
            get { return text; }
            set { text = value; }
        }

        public FontAttribute TextFontAtt 
        {
            get 
            {
                // The font is created on first read and stored, so later flag changes made through
                // it persist in this item. Setting null resets it to plain on the next read.
                if (textFontAtt == null)
                {
                    textFontAtt = new FontAttribute();
                }
                return textFontAtt; 
            }
            set { textFontAtt = value; }
        }

        public BarCode BarCode
        {
            get { return barCode; }
            set { barCode = value; }
        }

        public bool SuppressStringSplit { get; set; }

        public override string ToString()
        {
            // For bold double-width text this yields "Font: 9, TOTAL", with any barcode code
            // appended directly after the text. Reading TextFontAtt here creates the default font
            // if none was set.
            return string.Format("Font: {1}, {0}{2}", Text, (int)TextFontAtt, BarCode != null ? BarCode.Code : "");
        }
    }

    [ComVisible(false)]
    public class BarCode
    {
        public string Code { get; set; }
        public BarCodeType CodeType { get; set; }
        public int? WidthIndex { get; set; }
        public int? Height { get; set; }
        public BarCodeStringPosition CodeStringPosition { get; set; }
        public string TextBefore { get; set; }
        public string TextAfter { get; set; }
    }
}
