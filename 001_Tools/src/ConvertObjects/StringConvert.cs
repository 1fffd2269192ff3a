/*
 * Converts text to nullable bool, int, decimal and DateTime after trimming it; text that doesn't
 * parse gives null or the caller's default value.
 */
using System;
using System.Globalization;

namespace Tools.ConvertObjects
{
    /// <summary>
    /// Konverzie retazca na hodnoty; pri chybe vracaju predvolenu hodnotu alebo null.
    /// </summary>
    public static class StringConvert
    {
        public static bool? ToBool(this string value)
        {
            if (string.IsNullOrWhiteSpace(value))
                return null;
            // Case-insensitive after trimming, so " ÁNO " gives true and "maybe" gives null; the
            // bool overload then maps null to its default.
            switch (value.Trim().ToLowerInvariant())
            {
                case "true": case "1": case "ano": case "áno": case "yes": return true;
                case "false": case "0": case "nie": case "ne": case "no": return false;
                default: return null;
            }
        }

        public static bool ToBool(this string value, bool defaultValue)
        {
            return value.ToBool() ?? defaultValue;
        }

        public static int? ToInt(this string value)
        {
            return value.ToInt(null);
        }

        public static int? ToInt(this string value, int? defaultValue)
        {
            int result;
            // The invariant culture with NumberStyles.Integer allows a sign but no separators:
            // "-12" parses, while "1 000", "1.5" and values outside the int range give the
            // default.
            if (value != null && int.TryParse(value.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out result))
                return result;
            return defaultValue;
        }

        /// <summary>
        /// Prijima desatinnu bodku aj ciarku.
        /// </summary>
        public static decimal? ToDecimal(this string value)
        {
            decimal result;
            // Each comma becomes a point before an invariant parse, so "1,5" and "1.5" both give
            // 1.5, while "1.234,5" turns into "1.234.5" and gives null.
            if (value != null && decimal.TryParse(value.Trim().Replace(',', '.'), NumberStyles.Number, CultureInfo.InvariantCulture, out result))
                return result;
            return null;
        }

        public static DateTime? ToDateTime(this string value, string format, DateTime? defaultValue)
        {
            DateTime result;
            if (value != null && DateTime.TryParseExact(value.Trim(), format, CultureInfo.InvariantCulture, DateTimeStyles.None, out result))
                return result;
            return defaultValue;
        }

        /// <summary>
        /// Najprv format XML (ISO 8601), potom aktualna kultura.
        /// </summary>
        public static DateTime? ToDateTime(this string value, DateTime? defaultValue)
        {
            DateTime result;
            if (string.IsNullOrWhiteSpace(value))
                return defaultValue;
            // RoundtripKind keeps the kind an ISO text states, UTC for a trailing Z or local after
            // converting an offset; only text the invariant culture rejects is tried in the
            // current culture.
            if (DateTime.TryParse(value.Trim(), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out result)
                || DateTime.TryParse(value.Trim(), CultureInfo.CurrentCulture, DateTimeStyles.None, out result))
                return result;
            return defaultValue;
        }
    }
}
