/*
 * String helpers, mostly extension methods: stripping diacritics, lenient parsing of integer
 * lists, lowercasing that tolerates null, and joining. With null input text, each returns null, an
 * empty list or an empty string instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Tools.Text
{
    /// <summary>
    /// Pomocne metody pre pracu s textom.
    /// </summary>
    public static class Text
    {
        /// <summary>
        /// Nahradi narodne znaky (diakritiku) zakladnymi znakmi ASCII, napr. "Žltý kôň" na "Zlty kon".
        /// </summary>
        public static string ConvertNationalToBasic(this string text)
        {
            if (string.IsNullOrEmpty(text))
                return text;
            StringBuilder sb = new StringBuilder(text.Length);
            // FormD splits letters such as ž into a base letter plus a combining mark; the marks
            // are dropped below, so kôň becomes kon.
            foreach (char c in text.Normalize(NormalizationForm.FormD))
            {
                if (CharUnicodeInfo.GetUnicodeCategory(c) == UnicodeCategory.NonSpacingMark)
                    continue;
                switch (c)
                {
                    // These letters have no Unicode decomposition, so they are mapped by hand; ß
                    // becomes two characters.
                    case 'ł': sb.Append('l'); break;
                    case 'Ł': sb.Append('L'); break;
                    case 'đ': sb.Append('d'); break;
                    case 'Đ': sb.Append('D'); break;
                    case 'ß': sb.Append("ss"); break;
                    default: sb.Append(c); break;
                }
            }
            // Recomposing puts characters that had no removable mark back into their usual single
            // code point form.
            return sb.ToString().Normalize(NormalizationForm.FormC);
        }

        /// <summary>
        /// Rozdeli retazec podla oddelovacov na cele cisla; prazdne a necislne casti preskoci.
        /// </summary>
        public static List<int> SplitToInt(this string text, params string[] separators)
        {
            List<int> result = new List<int>();
            if (string.IsNullOrEmpty(text))
                return result;
            // Example: "1; 2;;x;3" with separator ";" gives 1, 2, 3. Empty parts are dropped,
            // spaces are trimmed, and x or values outside the int range fail TryParse and are
            // skipped.
            foreach (string part in text.Split(separators, StringSplitOptions.RemoveEmptyEntries))
            {
                int i;
                if (int.TryParse(part.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out i))
                    result.Add(i);
            }
            return result;
        }

        public static string ToLowerOrDefault(this string text)
        {
            // ToLower uses the current culture.
            return text == null ? null : text.ToLower();
        }

        public static string Join(this IEnumerable<string> values, string separator)
        {
            return values == null ? "" : string.Join(separator, values);
        }
    }
}
