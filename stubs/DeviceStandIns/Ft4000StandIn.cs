// Stand-in for a Telralix FT4000 fiscal module with its receipt printer on a serial line (no such device on these machines); reads a pty.
// It answers the line protocol of Galviren's FMTelralix.FM4000Comm: requests "COMMAND;field;..." in cp1250 ending CR LF,
// answers "OK;field;..." or "ERR;code;text". TEXT lines are in the FM4000 printer dialect: ^N normal font, ^E!n font n
// (written to the file as "[n] "), ^^ a '^'. It keeps the fiscal state: bill, document and day report counters, the day totals
// per VAT rate and per payment, the money in the drawer, its clock (TIME shifts it), the display (2 x 20) and a journal of the
// fiscal documents (bills and day reports with number and date), from which COPY;type[;date;number] prints a copy
// (type 1 bill by date and number, type 2 day report by date; without a date the last one). Capacity: 100000 bills, 1800 day reports.
// Each printed document is appended to <out-file>, followed by a line of '='; a copy starts with "*** KÓPIA ***".
// Rules: a fiscal bill closes only when paid in full, change comes only from cash; ITEM, DISCOUNT and PAY only in a fiscal or
// training document; no reports, copies, time setting or cash in/out while a document is open; cash out only up to what the drawer
// holds; training documents are marked, get number 0 and are neither counted nor journaled; with --no-paper nothing prints.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace DeviceStandIns
{
    public class Ft4000StandIn
    {
        const int Width = 40, BillCapacity = 100000, ReportCapacity = 1800;
        const string DateFormat = "dd.MM.yyyy HH:mm:ss", Day = "dd.MM.yyyy";
        static readonly Encoding Cp1250 = Encoding.GetEncoding(1250);
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        static readonly Dictionary<int, string> Media = new Dictionary<int, string> { { 0, "Hotovosť" }, { 1, "Šek" }, { 2, "Platobná karta" }, { 3, "Stravné lístky" }, { 5, "Splátky" }, { 6, "Výdavok" } };

        class Doc { public int Type, No; public DateTime Date; public List<string> Lines; }

        readonly string outFile;
        readonly object sync = new object();
        readonly List<Doc> journal = new List<Doc>();
        readonly Dictionary<decimal, decimal> dayVat = new Dictionary<decimal, decimal>();
        readonly Dictionary<int, decimal> dayPaid = new Dictionary<int, decimal>();
        readonly char[] display = new string(' ', 40).ToCharArray();
        int documentNo, reportNo, dayBills;
        decimal drawer;
        TimeSpan clock;
        FileStream stream, output;

        // the open document: 0 none, 1 fiscal, 2 non-fiscal, 3 training
        int mode, printMode, font;
        List<string> lines;
        Dictionary<decimal, decimal> vat;
        Dictionary<int, decimal> paid;
        decimal total;

        public Ft4000StandIn(string outFile) { this.outFile = outFile; }

        public int BillNo { get; private set; }
        public bool PaperOut { get; set; }
        public bool TestMode { get; set; }
        public string DisplayText { get { lock (sync) return new string(display); } }

        DateTime Now => DateTime.Now + clock;

        public void StartSerial(string ptyPath) {
            stream = Link.Open(ptyPath, FileAccess.Read);
            output = Link.Open(ptyPath, FileAccess.Write);
            Link.Run(() => Link.ServeLines(stream, output, line =>
                Cp1250.GetBytes(Answer(line.Length > 0 && line[line.Length - 1] == '\r' ? line.Take(line.Length - 1).ToArray() : line) + "\r\n")));
        }

        public void Stop() { stream?.Dispose(); output?.Dispose(); }

        public string Answer(byte[] request) {
            var f = Cp1250.GetString(request).Split(';');
            lock (sync) {
                try {
                    string r = Execute(f[0], f.Skip(1).ToArray(), request);
                    return r == null ? "OK" : "OK;" + r;
                } catch (FmError e) {
                    return "ERR;" + e.Code + ";" + e.Message;
                } catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is OverflowException) {
                    return "ERR;2;Chybné parametre príkazu " + f[0];
                }
            }
        }

        class FmError : Exception { public int Code; public FmError(int code, string text) : base(text) { Code = code; } }

        static decimal Dec(string s) => decimal.Parse(s, NumberStyles.Number, Inv);
        static string Money(decimal d) => d.ToString("0.00", Inv);
        static string Cols(string left, string right) => left.Length + right.Length < Width ? left + right.PadLeft(Width - left.Length) : left + " " + right;
        static void Add<T>(Dictionary<T, decimal> d, T key, decimal value) => d[key] = (d.TryGetValue(key, out var v) ? v : 0) + value;
        static string Medium(int m) => Media.TryGetValue(m, out var name) ? name : "Platidlo " + m;

        void NoDocument() { if (mode != 0) throw new FmError(3, "Doklad je otvorený"); }
        void Paper() { if (PaperOut) throw new FmError(9, "V tlačiarni došiel papier"); }
        void Sale() { if (mode != 1 && mode != 3) throw new FmError(mode == 0 ? 4 : 6, mode == 0 ? "Doklad nie je otvorený" : "Príkaz len pre fiškálny doklad"); }

        // a TEXT line in the printer dialect: the font state carries over from line to line within a document
        string Caret(byte[] b) {
            var text = new List<byte>();
            for (int i = 0; i < b.Length; i++) {
                if (b[i] == '^' && i + 1 < b.Length && b[i + 1] == '^') { text.Add(b[++i]); continue; }
                if (b[i] == '^' && i + 1 < b.Length && b[i + 1] == 'N') { font = 0; i++; continue; }
                if (b[i] == '^' && i + 3 < b.Length && b[i + 1] == 'E' && b[i + 2] == '!') { font = b[i + 3]; i += 3; continue; }
                text.Add(b[i]);
            }
            return (font == 0 ? "" : "[" + font + "] ") + Cp1250.GetString(text.ToArray()).TrimEnd();
        }

        string Execute(string cmd, string[] a, byte[] raw) {
            switch (cmd) {
                case "INFO":
                    // In this stub, INFO answers with a fixed serial number, a fixed model and
                    // fixed values in several status fields, and only the paper, open-document,
                    // test-mode and remaining-capacity fields follow its state, whereas a real
                    // module reports its own serial number and its actual status.
                    return string.Join(";", "FT4-0001234", "FT4000-P80", PaperOut ? "KONIEC PAPIERA" : "OK", 0, PaperOut ? 1 : 0, 1, PaperOut ? 0 : 1,
                        mode != 0 ? 1 : 0, TestMode ? 1 : 0, 1, 1, ReportCapacity - reportNo, BillCapacity - BillNo);
                case "TIME":
                    if (a.Length == 0) return Now.ToString(DateFormat, Inv);
                    NoDocument();
                    clock = DateTime.ParseExact(a[0], DateFormat, Inv) - DateTime.Now;
                    return null;
                case "OPEN":
                    NoDocument();
                    Paper();
                    int newMode = int.Parse(a[0]);
                    printMode = int.Parse(a[1]);
                    if (newMode < 1 || newMode > 3) throw new FmError(2, "Neznámy mód dokladu");
                    mode = newMode;
                    font = 0;
                    lines = new List<string> { mode == 1 ? "FISKÁLNY DOKLAD" : mode == 2 ? "NEFISKÁLNY DOKLAD" : "TRÉNINGOVÝ DOKLAD - NEPLATNÝ" };
                    vat = new Dictionary<decimal, decimal>();
                    paid = new Dictionary<int, decimal>();
                    total = 0;
                    return null;
                case "ITEM": {
                    Sale();
                    decimal q = Dec(a[1]), price = Dec(a[2]), amount = Math.Round(q * price, 2, MidpointRounding.AwayFromZero);
                    if (paid.Count > 0) throw new FmError(6, "Po platbe nemožno predávať");
                    string detail = q.ToString("0.###", Inv) + " x " + price.ToString("0.00##", Inv);
                    string right = Money(amount) + " " + Dec(a[3]).ToString("0.##", Inv) + "%";
                    if (printMode == 1) lines.Add(Cols(a[0] + " " + detail, right));
                    else { lines.Add(a[0]); lines.Add(Cols("  " + detail, right)); }
                    Add(vat, Dec(a[3]), amount);
                    total += amount;
                    return Money(total);
                }
                case "DISCOUNT": {
                    Sale();
                    decimal amount = Dec(a[1]);
                    lines.Add(Cols("  " + a[0], Money(amount) + " " + Dec(a[2]).ToString("0.##", Inv) + "%"));
                    Add(vat, Dec(a[2]), amount);
                    total += amount;
                    return Money(total);
                }
                case "TEXT":
                    if (mode == 0) throw new FmError(4, "Doklad nie je otvorený");
                    lines.Add(Caret(raw.Skip(5).ToArray()));
                    return null;
                case "PAY":
                    Sale();
                    Add(paid, int.Parse(a[0]), Dec(a[1]));
                    return Money(total - paid.Values.Sum());
                case "CLOSE": return Close();
                case "CANCEL":
                    if (mode != 0) { lines.Add("*** DOKLAD ZRUŠENÝ ***"); Print(lines); mode = 0; }
                    return null;
                case "XREPORT": NoDocument(); Paper(); Print(Report("PRIEBEŽNÁ UZÁVIERKA (X)")); return null;
                case "ZREPORT": {
                    NoDocument();
                    Paper();
                    if (reportNo >= ReportCapacity) throw new FmError(8, "Fiškálna pamäť je plná");
                    reportNo++;
                    var report = new Doc { Type = 2, No = reportNo, Date = Now, Lines = Report("DENNÁ UZÁVIERKA č. " + reportNo) };
                    journal.Add(report);
                    Print(report.Lines);
                    dayVat.Clear(); dayPaid.Clear(); dayBills = 0;
                    return reportNo + ";" + report.Date.ToString(DateFormat, Inv);
                }
                case "COPY": {
                    NoDocument();
                    Paper();
                    int type = int.Parse(a[0]);
                    bool byDate = a.Length > 1 && a[1] != "";
                    DateTime date = byDate ? DateTime.ParseExact(a[1], Day, Inv) : DateTime.MinValue;
                    int no = byDate && a.Length > 2 ? int.Parse(a[2]) : 0;
                    var doc = journal.LastOrDefault(d => d.Type == type && (!byDate || d.Date.Date == date && (type != 1 || d.No == no)));
                    if (doc == null) throw new FmError(7, byDate ? "Doklad " + type + " z " + a[1] + (type == 1 ? " č. " + no : "") + " nie je v žurnále" : "Žiadny doklad na kópiu");
                    Print(new[] { "*** KÓPIA ***" }.Concat(doc.Lines));
                    return null;
                }
                case "DRAWER":
                    if (a[0] != "1" && a[0] != "2") throw new FmError(2, "Neznáme zapojenie zásuvky");
                    // In this stub, DRAWER only writes a line to the console: no pulse goes out
                    // and no drawer state is kept, whereas the real device drives a physical cash
                    // drawer.
                    Console.WriteLine("FT4000: zásuvka otvorená " + (a[0] == "1" ? "cez tlačiareň" : "cez modul"));
                    return null;
                case "LASTBILL": {
                    var last = journal.LastOrDefault(d => d.Type == 1);
                    return BillNo + ";" + (last != null ? last.Date : Now).ToString(DateFormat, Inv);
                }
                case "CASHIN":
                case "CASHOUT": {
                    NoDocument();
                    Paper();
                    decimal amount = Dec(a[0]);
                    bool takeOut = cmd == "CASHOUT";
                    if (amount <= 0) throw new FmError(2, "Chybná suma");
                    if (takeOut && drawer < amount) throw new FmError(8, "V pokladni nie je dosť peňazí");
                    drawer += takeOut ? -amount : amount;
                    documentNo++;
                    Print(new[] { takeOut ? "VÝBER" : "VKLAD", a.Length > 2 ? string.Join(";", a.Skip(2)) : "", Cols(Medium(int.Parse(a[1])), Money(amount)), Cols("Doklad č. " + documentNo, Now.ToString(DateFormat, Inv)) });
                    return documentNo + ";" + Now.ToString(DateFormat, Inv);
                }
                case "INTERVAL": {
                    NoDocument();
                    Paper();
                    bool byDate = a[0] == "D";
                    Func<Doc, bool> inside = byDate
                        ? (Func<Doc, bool>)(d => d.Date.Date >= DateTime.ParseExact(a[1], Day, Inv) && d.Date.Date <= DateTime.ParseExact(a[2], Day, Inv))
                        : d => d.No >= int.Parse(a[1]) && d.No <= int.Parse(a[2]);
                    var reports = journal.Where(d => d.Type == 2).Where(inside).ToList();
                    var doc = new List<string> { "INTERVALOVÁ UZÁVIERKA", "Od " + a[1] + " do " + a[2] };
                    if (a[3] == "1") doc.AddRange(reports.Select(r => Cols("Uzávierka č. " + r.No, r.Date.ToString(Day, Inv))));
                    doc.Add(Cols("Počet uzávierok", reports.Count.ToString()));
                    Print(doc);
                    return null;
                }
                case "DISPLAY": {
                    string text = string.Join(";", a.Skip(1));
                    for (int i = 0, p = int.Parse(a[0]) - 1; i < text.Length && p + i < display.Length; i++) if (p + i >= 0) display[p + i] = text[i];
                    Console.WriteLine("FT4000 displej: |" + new string(display, 0, 20) + "|" + new string(display, 20, 20) + "|");
                    return null;
                }
                case "DISPLAYCLEAR": for (int i = 0; i < display.Length; i++) display[i] = ' '; return null;
                default: throw new FmError(1, "Neznámy príkaz " + cmd);
            }
        }

        string Close() {
            if (mode == 0) throw new FmError(4, "Doklad nie je otvorený");
            DateTime now = Now;
            if (mode == 2) {
                documentNo++;
                lines.Add(Cols("Doklad č. " + documentNo, now.ToString(DateFormat, Inv)));
                Print(lines);
                mode = 0;
                return documentNo + ";" + now.ToString(DateFormat, Inv);
            }
            decimal sum = paid.Values.Sum(), change = sum - total;
            if (change < 0) throw new FmError(5, "Doklad nie je uhradený, chýba " + Money(-change));
            if (change > (paid.TryGetValue(0, out var cash) ? cash : 0)) throw new FmError(5, "Vydať možno len z hotovosti");
            if (mode == 1 && BillNo >= BillCapacity) throw new FmError(8, "Fiškálna pamäť je plná");
            lines.Add(new string('-', Width));
            lines.Add(Cols("SPOLU", Money(total)));
            foreach (var p in paid) lines.Add(Cols(Medium(p.Key), Money(p.Value)));
            if (change > 0) lines.Add(Cols("Vydané", Money(change)));
            foreach (var v in vat.OrderBy(x => x.Key)) {
                decimal net = Math.Round(v.Value / (1 + v.Key / 100), 2, MidpointRounding.AwayFromZero);
                lines.Add(Cols("DPH " + v.Key.ToString("0.##", Inv) + "% základ " + Money(net), "daň " + Money(v.Value - net)));
            }
            int no = 0;
            if (mode == 1) {
                no = ++BillNo;
                foreach (var v in vat) Add(dayVat, v.Key, v.Value);
                foreach (var p in paid) Add(dayPaid, p.Key, p.Value);
                drawer += (paid.TryGetValue(0, out var c) ? c : 0) - change;
                dayBills++;
            }
            lines.Add(Cols("Doklad č. " + no, now.ToString(DateFormat, Inv)));
            if (mode == 1) journal.Add(new Doc { Type = 1, No = no, Date = now, Lines = lines });
            Print(lines);
            mode = 0;
            return no + ";" + now.ToString(DateFormat, Inv);
        }

        List<string> Report(string title) {
            var doc = new List<string> { title, Now.ToString(DateFormat, Inv) };
            foreach (var r in dayVat.OrderBy(x => x.Key)) doc.Add(Cols("DPH " + r.Key.ToString("0.##", Inv) + "%", Money(r.Value)));
            doc.Add(Cols("Obrat", Money(dayVat.Values.Sum())));
            doc.Add(Cols("Počet dokladov", dayBills.ToString()));
            foreach (var p in dayPaid.OrderBy(x => x.Key)) doc.Add(Cols(Medium(p.Key), Money(p.Value)));
            return doc;
        }

        void Print(IEnumerable<string> doc) {
            File.AppendAllText(outFile, string.Join("\n", doc) + "\n" + new string('=', Width) + "\n", new UTF8Encoding(false));
        }
    }
}
