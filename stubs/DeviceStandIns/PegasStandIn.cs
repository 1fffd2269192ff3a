// Stand-in for a BOWA Pegas FM06 fiscal printer on a serial line (no such device on these machines); reads a pty.
// It answers the line protocol of Galviren's PegasFM06 driver: requests "COMMAND;field;..." in cp1250 ending CR LF,
// answers "OK;field;..." or "ERR;code;text". It keeps the fiscal state: the bill counter, the document and day report
// counters, the day totals per VAT rate and per payment, the money in the drawer per payment, the journal of closed bills
// (copies, interval reports, journal space), its clock (TIME shifts it), the display (2 x 20) and an inspection request
// (--inspection). Each printed document (bill, copy, reports, cash in/out, non-fiscal text, cancelled document) is appended
// to <out-file>, followed by a line of '='. Rules: a fiscal bill closes only when paid in full, change comes only from cash
// (the day totals and the drawer count the cash kept); text after a payment prints below the totals and VAT lines;
// ITEM, DISCOUNT and PAY only in a fiscal bill; no reports, time setting or cash in/out while a document is open;
// cash out only up to what the drawer holds; no copy before the first bill; with the paper out (--no-paper) every
// printing command is refused (ERR;9).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace DeviceStandIns
{
    /// <summary>
    /// Answer splits a request at ';' and runs Execute under one lock, returning "OK" plus any
    /// result, a PegasError as its code and text, or ERR;2 on a format, index or overflow failure.
    /// The mode field marks the open document: OPEN, ITEM, DISCOUNT, TEXT and PAY build its lines,
    /// VAT sums and payments, and Close or CANCEL prints it and sets mode back to 0. Close moves a
    /// paid fiscal bill into the journal and the day totals, which XREPORT, ZREPORT, COPY and
    /// INTERVAL read; ZREPORT clears the day totals but keeps the journal and drawer.
    /// </summary>
    public class PegasStandIn
    {
        const int Width = 36, TextCapacity = 200000, BinaryCapacity = 50000;
        const string DateFormat = "dd.MM.yyyy HH:mm:ss";
        static readonly Encoding Cp1250 = Encoding.GetEncoding(1250);
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        static readonly Dictionary<int, string> Media = new Dictionary<int, string> { { 0, "Hotovosť" }, { 1, "Šek" }, { 2, "Platobná karta" }, { 3, "Stravné lístky" }, { 5, "Splátky" } };

        class Closed { public int No; public DateTime Date; public decimal Total; public Dictionary<decimal, decimal> Vat; public List<string> Lines; }

        readonly string outFile;
        readonly object sync = new object();
        readonly List<Closed> journal = new List<Closed>();
        readonly Dictionary<decimal, decimal> dayVat = new Dictionary<decimal, decimal>();
        readonly Dictionary<int, decimal> dayPaid = new Dictionary<int, decimal>(), drawer = new Dictionary<int, decimal>();
        readonly char[] display = new string(' ', 40).ToCharArray();
        int documentNo, reportNo, dayBills, journalLines;
        decimal dayCashIn, dayCashOut;
        TimeSpan clock;
        FileStream stream, output;

        // the open document: 0 none, 1 fiscal, 2 non-fiscal
        int mode, trailer;
        List<string> lines, footer;
        Dictionary<decimal, decimal> vat;
        Dictionary<int, decimal> paid;
        decimal total;

        public PegasStandIn(string outFile) { this.outFile = outFile; }

        public int BillNo { get; private set; }
        public bool Inspection { get; set; }
        public bool PaperOut { get; set; }
        public string DisplayText { get { lock (sync) return new string(display); } }

        DateTime Now => DateTime.Now + clock;

        public void StartSerial(string ptyPath) {
            stream = Link.Open(ptyPath, FileAccess.Read);
            output = Link.Open(ptyPath, FileAccess.Write);
            Link.Run(() => Link.ServeLines(stream, output, line => Cp1250.GetBytes(Answer(Cp1250.GetString(line).TrimEnd('\r')) + "\r\n")));
        }

        public void Stop() { stream?.Dispose(); output?.Dispose(); }

        public string Answer(string request) {
            var f = request.Split(';');
            lock (sync) {
                try {
                    string r = Execute(f[0], f.Skip(1).ToArray());
                    return r == null ? "OK" : "OK;" + r;
                } catch (PegasError e) {
                    return "ERR;" + e.Code + ";" + e.Message;
                } catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is OverflowException) {
                    return "ERR;2;Chybné parametre príkazu " + f[0];
                }
            }
        }

        class PegasError : Exception { public int Code; public PegasError(int code, string text) : base(text) { Code = code; } }

        static decimal Dec(string s) => decimal.Parse(s, NumberStyles.Number, Inv);
        static string Money(decimal d) => d.ToString("0.00", Inv);
        static string Cols(string left, string right) => left.Length + right.Length < Width ? left + right.PadLeft(Width - left.Length) : left + " " + right;
        static void Add<T>(Dictionary<T, decimal> d, T key, decimal value) => d[key] = (d.TryGetValue(key, out var v) ? v : 0) + value;

        void NoDocument() { if (mode != 0) throw new PegasError(3, "Doklad je otvorený"); }
        void Fiscal() { if (mode != 1) throw new PegasError(mode == 0 ? 4 : 6, mode == 0 ? "Doklad nie je otvorený" : "Príkaz len pre fiškálny doklad"); }

        static readonly string[] Printing = { "OPEN", "ITEM", "DISCOUNT", "TEXT", "PAY", "CLOSE", "XREPORT", "ZREPORT", "COPY", "CASHIN", "CASHOUT", "INTERVAL" };

        string Execute(string cmd, string[] a) {
            if (PaperOut && Printing.Contains(cmd)) throw new PegasError(9, "Došiel papier");
            switch (cmd) {
                case "VERSION": return "Pegas FM06;protokol 1.0";
                case "STATUS": return string.Join(";", Now.ToString(DateFormat, Inv), PaperOut ? 1 : 0, Inspection ? 1 : 0, mode != 0 ? 1 : 0);
                case "OPEN":
                    NoDocument();
                    int newMode = int.Parse(a[0]), header = int.Parse(a[1]);
                    trailer = int.Parse(a[2]);
                    if (newMode != 1 && newMode != 2) throw new PegasError(2, "Neznámy mód dokladu");
                    mode = newMode;
                    lines = new List<string>();
                    footer = new List<string>();
                    if (header > 0) lines.Add("[logo " + header + "]");
                    lines.Add(mode == 1 ? "FISKÁLNY DOKLAD č. " + (BillNo + 1) : "NEFISKÁLNY DOKLAD");
                    vat = new Dictionary<decimal, decimal>();
                    paid = new Dictionary<int, decimal>();
                    total = 0;
                    return null;
                case "ITEM": {
                    Fiscal();
                    decimal q = Dec(a[1]), price = Dec(a[2]), amount = Math.Round(q * price, 2, MidpointRounding.AwayFromZero);
                    if (paid.Count > 0) throw new PegasError(6, "Po platbe nemožno predávať");
                    lines.Add(a[0]);
                    lines.Add(Cols("  " + q.ToString("0.###", Inv) + " x " + price.ToString("0.00##", Inv), Money(amount) + " " + Dec(a[3]).ToString("0.##", Inv) + "%"));
                    Add(vat, Dec(a[3]), amount);
                    total += amount;
                    return Money(total);
                }
                case "DISCOUNT": {
                    Fiscal();
                    decimal amount = Dec(a[1]);
                    lines.Add(Cols("  " + a[0], Money(amount) + " " + Dec(a[2]).ToString("0.##", Inv) + "%"));
                    Add(vat, Dec(a[2]), amount);
                    total += amount;
                    return Money(total);
                }
                case "TEXT":
                    if (mode == 0) throw new PegasError(4, "Doklad nie je otvorený");
                    (paid.Count > 0 ? footer : lines).Add((a[0] == "0" ? "" : "[" + a[0] + "] ") + string.Join(";", a.Skip(1)));
                    return null;
                case "PAY":
                    Fiscal();
                    if (!Media.ContainsKey(int.Parse(a[0]))) throw new PegasError(2, "Neznáme platidlo");
                    Add(paid, int.Parse(a[0]), Dec(a[1]));
                    return Money(total - paid.Values.Sum());
                case "CLOSE": return Close();
                case "CANCEL":
                    if (mode != 0) { lines.Add("*** DOKLAD ZRUŠENÝ ***"); Print(lines); mode = 0; }
                    return null;
                case "XREPORT": NoDocument(); Print(Report("PRIEBEŽNÁ UZÁVIERKA (X)", int.Parse(a[0]))); return null;
                case "ZREPORT": {
                    NoDocument();
                    reportNo++;
                    Print(Report("DENNÁ UZÁVIERKA č. " + reportNo, int.Parse(a[0])));
                    dayVat.Clear(); dayPaid.Clear(); dayBills = 0; dayCashIn = dayCashOut = 0;
                    return reportNo + ";" + Now.ToString(DateFormat, Inv);
                }
                case "COPY":
                    NoDocument();
                    if (journal.Count == 0) throw new PegasError(7, "Žiadny doklad na kópiu");
                    Print(new[] { "*** KÓPIA ***" }.Concat(journal.Last().Lines));
                    return null;
                case "TIME":
                    NoDocument();
                    clock = DateTime.ParseExact(a[0], DateFormat, Inv) - DateTime.Now;
                    return null;
                case "DRAWER": Console.WriteLine("Pegas: zásuvka otvorená (zapojenie " + a[0] + ")"); return null;
                case "LASTBILL": return BillNo + ";" + (journal.Count > 0 ? journal.Last().Date : Now).ToString(DateFormat, Inv);
                case "CASHIN":
                case "CASHOUT": {
                    NoDocument();
                    decimal amount = Dec(a[0]);
                    int medium = int.Parse(a[1]);
                    bool takeOut = cmd == "CASHOUT";
                    if (amount <= 0 || !Media.ContainsKey(medium)) throw new PegasError(2, "Chybná suma alebo platidlo");
                    if (takeOut && (drawer.TryGetValue(medium, out var inDrawer) ? inDrawer : 0) < amount) throw new PegasError(8, "V pokladni nie je dosť peňazí");
                    Add(drawer, medium, takeOut ? -amount : amount);
                    if (takeOut) dayCashOut += amount; else dayCashIn += amount;
                    documentNo++;
                    Print(new[] { takeOut ? "VÝBER" : "VKLAD", a.Length > 2 ? string.Join(";", a.Skip(2)) : "", Cols(Media[medium], Money(amount)), Cols("Doklad č. " + documentNo, Now.ToString(DateFormat, Inv)) });
                    return documentNo + ";" + Now.ToString(DateFormat, Inv);
                }
                case "JOURNAL": return Math.Max(0, 100 - journalLines * 100 / TextCapacity) + ";" + Math.Max(0, 100 - journal.Count * 100 / BinaryCapacity);
                case "INTERVAL": {
                    NoDocument();
                    bool byDate = a[0] == "D";
                    Func<Closed, bool> inside = byDate
                        ? (Func<Closed, bool>)(c => c.Date.Date >= DateTime.ParseExact(a[1], "dd.MM.yyyy", Inv) && c.Date.Date <= DateTime.ParseExact(a[2], "dd.MM.yyyy", Inv))
                        : c => c.No >= int.Parse(a[1]) && c.No <= int.Parse(a[2]);
                    var bills = journal.Where(inside).ToList();
                    var doc = new List<string> { "INTERVALOVÁ UZÁVIERKA", "Od " + a[1] + " do " + a[2] };
                    if (a[3] == "1") doc.AddRange(bills.Select(b => Cols("Doklad č. " + b.No + " " + b.Date.ToString("dd.MM.yyyy", Inv), Money(b.Total))));
                    foreach (var g in bills.SelectMany(b => b.Vat).GroupBy(x => x.Key).OrderBy(x => x.Key))
                        doc.Add(Cols("DPH " + g.Key.ToString("0.##", Inv) + "%", Money(g.Sum(x => x.Value))));
                    doc.Add(Cols("Počet dokladov", bills.Count.ToString()));
                    doc.Add(Cols("SPOLU", Money(bills.Sum(b => b.Total))));
                    Print(doc);
                    return null;
                }
                case "INSPECTION": Inspection = false; return null;
                case "DISPLAY": {
                    string text = string.Join(";", a.Skip(1));
                    for (int i = 0, p = int.Parse(a[0]) - 1; i < text.Length && p + i < display.Length; i++) if (p + i >= 0) display[p + i] = text[i];
                    Console.WriteLine("Pegas displej: |" + new string(display, 0, 20) + "|" + new string(display, 20, 20) + "|");
                    return null;
                }
                case "DISPLAYCLEAR": for (int i = 0; i < display.Length; i++) display[i] = ' '; return null;
                default: throw new PegasError(1, "Neznámy príkaz " + cmd);
            }
        }

        string Close() {
            if (mode == 0) throw new PegasError(4, "Doklad nie je otvorený");
            DateTime now = Now;
            if (mode == 2) {
                documentNo++;
                lines.Add(Cols("Doklad č. " + documentNo, now.ToString(DateFormat, Inv)));
                Finish();
                return documentNo + ";" + now.ToString(DateFormat, Inv);
            }
            decimal sum = paid.Values.Sum(), change = sum - total;
            if (change < 0) throw new PegasError(5, "Doklad nie je uhradený, chýba " + Money(-change));
            if (change > (paid.TryGetValue(0, out var cash) ? cash : 0)) throw new PegasError(5, "Vydať možno len z hotovosti");
            lines.Add(new string('-', Width));
            lines.Add(Cols("SPOLU", Money(total)));
            foreach (var p in paid) lines.Add(Cols(Media[p.Key], Money(p.Value)));
            if (change > 0) lines.Add(Cols("Vydané", Money(change)));
            foreach (var v in vat.OrderBy(x => x.Key)) {
                decimal net = Math.Round(v.Value / (1 + v.Key / 100), 2, MidpointRounding.AwayFromZero);
                lines.Add(Cols("DPH " + v.Key.ToString("0.##", Inv) + "% základ " + Money(net), "daň " + Money(v.Value - net)));
            }
            lines.AddRange(footer);
            BillNo++;
            lines.Add(Cols("Doklad č. " + BillNo, now.ToString(DateFormat, Inv)));
            foreach (var v in vat) Add(dayVat, v.Key, v.Value);
            foreach (var p in paid) { decimal kept = p.Key == 0 ? p.Value - change : p.Value; Add(dayPaid, p.Key, kept); Add(drawer, p.Key, kept); }
            dayBills++;
            journal.Add(new Closed { No = BillNo, Date = now, Total = total, Vat = vat, Lines = lines });
            journalLines += lines.Count;
            Finish();
            return BillNo + ";" + now.ToString(DateFormat, Inv);
        }

        void Finish() {
            if (trailer > 0) lines.Add("[logo " + trailer + "]");
            Print(lines);
            mode = 0;
        }

        // report types: 1 data and payments, 2 data only with zeros, 3 data and payments with zeros, 4 data only
        List<string> Report(string title, int type) {
            var doc = new List<string> { title, Now.ToString(DateFormat, Inv) };
            var rates = dayVat.Keys.Concat(type == 2 || type == 3 ? new[] { 0m, 10m, 20m } : new decimal[0]).Distinct().OrderBy(x => x);
            foreach (var r in rates) doc.Add(Cols("DPH " + r.ToString("0.##", Inv) + "%", Money(dayVat.TryGetValue(r, out var v) ? v : 0)));
            doc.Add(Cols("Obrat", Money(dayVat.Values.Sum())));
            doc.Add(Cols("Počet dokladov", dayBills.ToString()));
            if (type == 1 || type == 3) {
                foreach (var m in Media.Where(x => dayPaid.ContainsKey(x.Key) || type == 3)) doc.Add(Cols(m.Value, Money(dayPaid.TryGetValue(m.Key, out var p) ? p : 0)));
                doc.Add(Cols("Vklady", Money(dayCashIn)));
                doc.Add(Cols("Výbery", Money(dayCashOut)));
            }
            return doc;
        }

        void Print(IEnumerable<string> doc) {
            File.AppendAllText(outFile, string.Join("\n", doc) + "\n" + new string('=', Width) + "\n", new UTF8Encoding(false));
        }
    }
}
