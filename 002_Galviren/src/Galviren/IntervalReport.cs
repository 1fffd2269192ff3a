/*
 * Parses and builds the semicolon-separated command text for an interval report, whose range is
 * given either by dates or by document numbers. FromGalvirenXmlCommand splits the text, reads the
 * kind in field 1, the two bounds in fields 2 and 3, and the optional detail flag in field 4, and
 * throws MessageException when any of them does not fit. ToGalvirenXmlCommand writes the same
 * fields back in the same order, with dates in the invariant culture, so its output parses back to
 * equal values.
 */
using System;
using System.Globalization;
using System.Runtime.InteropServices;
using Galviren.Classes;

namespace Galviren
{
    /// <summary>
    /// Interval report over dates or over document numbers. As command text:
    /// "INTERVALOVA_UZAVIERKA;D;01.01.2020;31.01.2020;1" (D = dates dd.MM.yyyy, C = numbers;
    /// the last field 1 = detailed, 0 or missing = summary).
    /// </summary>
    [ComVisible(false)]
    public class IntervalReport
    {
        private const string DateFormat = "dd.MM.yyyy";

        public bool Detail { get; set; }
        public bool StartEndIsDate { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public int StartNo { get; set; }
        public int EndNo { get; set; }

        public static IntervalReport FromGalvirenXmlCommand(string commandText)
        {
            // A null text becomes "", which splits into one part, so ok stays false and the method
            // throws.
            var parts = (commandText ?? "").Split(';');
            var report = new IntervalReport();
            bool ok = parts.Length >= 4;
            if (ok)
            {
                // Field 0, the command token, is not checked here.
                string kind = parts[1].Trim().ToUpperInvariant();
                // Any kind other than "D" falls into the number branch, which then accepts only
                // "C".
                report.StartEndIsDate = kind == "D";
                // Only an exact "1" after trimming means detailed; "0", any other value or a
                // missing field means summary.
                report.Detail = parts.Length > 4 && parts[4].Trim() == "1";
                if (report.StartEndIsDate)
                {
                    DateTime? start = parts[2].ConvertToDateTime(DateFormat), end = parts[3].ConvertToDateTime(DateFormat);
                    ok = start.HasValue && end.HasValue;
                    // A bound that fails to parse is stored as MinValue, but ok is then false, so
                    // the method throws before returning it.
                    report.StartDate = start ?? DateTime.MinValue;
                    report.EndDate = end ?? DateTime.MinValue;
                }
                else
                {
                    int? start = parts[2].ToInt(null), end = parts[3].ToInt(null);
                    // For example, "X;Z;1;5" has kind Z, takes this branch and fails, even though
                    // both numbers parse.
                    ok = kind == "C" && start.HasValue && end.HasValue;
                    report.StartNo = start ?? 0;
                    report.EndNo = end ?? 0;
                }
            }
            if (!ok)
                throw new MessageException(string.Format("Nesprávny formát príkazu intervalovej uzávierky: '{0}'.", commandText));
            return report;
        }

        public string ToGalvirenXmlCommand()
        {
            // The detail field is always written. For example, StartNo 3, EndNo 7 and Detail false
            // give token;C;3;7;0.
            return string.Join(";", CommandDef.GetToken(Command.PrintIntervalReport), StartEndIsDate ? "D" : "C",
                StartEndIsDate ? StartDate.ToString(DateFormat, CultureInfo.InvariantCulture) : StartNo.ToString(),
                StartEndIsDate ? EndDate.ToString(DateFormat, CultureInfo.InvariantCulture) : EndNo.ToString(),
                Detail ? "1" : "0");
        }
    }
}
