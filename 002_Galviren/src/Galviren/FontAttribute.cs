/*
 * Packs a text style into one integer bit set and exposes each bit as a boolean flag. Conversions
 * to and from int let callers pass plain numbers, with null or negative input mapping to a plain
 * style or null. Static helpers build the 16 combinations of the four layout flags and work out
 * how many characters fit on a line for a given style.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Windows.Forms;
using System.Linq.Expressions;
using System.Runtime.InteropServices;

namespace Galviren
{
    [ComVisible(false)]
    public class FontAttribute : ICloneable
    {
        int fontAttDefNo;

        public FontAttribute()
        {
        }

        public FontAttribute(int? fontAttDefNo)
        {
            // A null argument yields 0, the plain style with no flags set.
            FontAttDefNo = fontAttDefNo.HasValue ? fontAttDefNo.GetValueOrDefault() : 0;
        }

        public int FontAttDefNo
        {
            get
            {
                return fontAttDefNo;
            }
            set
            {
                fontAttDefNo = value;
            }
        }

        /// <summary>
        /// The flags use bits 0 to 5: Bold 1, Underline 2, DoubleHeight 4, DoubleWidth 8, this one
        /// 16, AlternativeColor 32, so a value of 9 means bold double-width text.
        /// </summary>
        public bool AlternativeFontType
        {
            get
            {
                return GetBit(FontAttDefNo, 4);
            }
            set
            {
                FontAttDefNo = SetBit(FontAttDefNo, 4, value);
            }
        }

        public bool DoubleWidth
        {
            get
            {
                return GetBit(FontAttDefNo, 3);
            }
            set
            {
                FontAttDefNo = SetBit(FontAttDefNo, 3, value);
            }
        }

        public bool DoubleHeight
        {
            get
            {
                return GetBit(FontAttDefNo, 2);
            }
            set
            {
                FontAttDefNo = SetBit(FontAttDefNo, 2, value);
            }
        }

        public bool Bold
        {
            get
            {
                return GetBit(FontAttDefNo, 0);
            }
            set
            {
                FontAttDefNo = SetBit(FontAttDefNo, 0, value);
            }
        }

        public bool Underline
        {
            get
            {
                return GetBit(FontAttDefNo, 1);
            }
            set
            {
                FontAttDefNo = SetBit(FontAttDefNo, 1, value);
            }
        }

        public bool AlternativeColor
        {
            get
            {
                return GetBit(FontAttDefNo, 5);
            }
            set
            {
                FontAttDefNo = SetBit(FontAttDefNo, 5, value);
            }
        }

        /// <summary>
        /// A null instance converts to 0, so callers such as TextItem.ToString can cast without a
        /// null check.
        /// </summary>
        public static implicit operator int(FontAttribute m)
        {
            if (m == null)
            {
                return 0;
            }
            else
            {
                return m.FontAttDefNo;
            }
        }

        /// <summary>
        /// Unlike the plain int conversion, null stays null here rather than becoming a default
        /// instance.
        /// </summary>
        public static implicit operator FontAttribute(int? m)
        {
            if (m == null) { return null; }
            return new FontAttribute(m);
        }

        public static implicit operator FontAttribute(int m)
        {
            // Negative numbers give the plain style 0 instead of keeping their bits.
            return m < 0 ? new FontAttribute() : new FontAttribute(m);
        }

        /// <summary>
        /// Plain style (no bits set), a new instance on every read.
        /// </summary>
        public static FontAttribute DefaultFontAtt
        {
            get { return new FontAttribute(); }
        }

        public static List<FontAttribute> GetTemplateList(bool alternativeFont, bool alternativeColor)
        {
            var list = new List<FontAttribute>();
            // i runs from 0 to 15, covering every mix of bold, underline, double height and double
            // width. Bits 4 and 5 are then forced to the requested values, so the list holds 16
            // entries.
            for (int i = 0; i < (1 << 4); i++)
            {
                var f = new FontAttribute(i);
                f.AlternativeFontType = alternativeFont;
                f.AlternativeColor = alternativeColor;
                list.Add(f);
            }
            return list;
        }

        /// <summary>
        /// Picks the alternative length when that font is selected, then halves it by integer
        /// division for double width. For example, alt 48 gives 24 and normal 43 gives 21. A null
        /// style or disabled formatting returns the normal length.
        /// </summary>
        public static int GetLineLength(FontAttribute fontAtt, int normalLineLength, int altLineLength, bool disableFormating)
        {
            if (fontAtt == null || disableFormating)
            {
                return normalLineLength;
            }
            int lineLen = fontAtt.AlternativeFontType ? altLineLength : normalLineLength;

            if (fontAtt.DoubleWidth)
            {
                lineLen = lineLen / 2;
            }
            return lineLen;
        }

        internal static bool GetBit(int number, int bit)
        {
            // Masks with 2^bit; for number 9 and bit 3 the mask is 8, so the result is true.
            return (number & (int)Math.Pow(2, bit)) > 0;
        }

        internal static int SetBit(int number, int bit, bool val)
        {
            if (val)
            {
                number |= (int)Math.Pow(2, bit);
            }
            else
            {
                // Clearing ANDs with 255 minus the mask, so bit 1 uses 253.
                number &= (0xff - (int)Math.Pow(2, bit));
            }
            return number;
        }

        public object Clone()
        {
            // The only field is the int, so the copy shares no state with the original.
            return MemberwiseClone();
        }
    }
}
