// Stand-in for a Telbetec Euro 150 Flexy, Euro 50 Cash or Euro 50 Mini cash register (no register on these machines),
// answering their text protocol on a pty (115200 8N1, cp1250): request "CMD\tREQ[\targ]*\n", reply "CMD\tRSP\tstatus[\tvalue]*\n",
// status 0 = done. Tables (GETCOUNT/GETHEAD/SETHEAD/GETREC/SETREC/RESETREC/CLEAR): PLU, DPT (20), TAXGROUP (7: 1 VAT 20 %,
// 2 VAT 10 %, 3 VAT 5 %, 4 tax free 0 %, 5 invoice, 6-7 VAT without a rate), MEASUREUNIT (8), DATETIME (1, the register clock),
// PRICECONFIG (1), FINREPORT_DAY (31 values: 1/2 Z number, 11 grand total, 12 returns, 13 cash, 14 sales, 16 cheques,
// 17 cards, 18 Z count, 19 and 31 last document number). SETHEAD selects the active columns of a table for the session
// (until DISCONNECT); GETREC/SETREC use them. Sales: SALEITEM/RETURNITEM/SALEDBITEM (Euro 150 only), REGISTERINVOICE/
// RETURNINVOICE, PAYMENT (empty amount = the rest in cash) closes the receipt when paid; the receipt goes to <out-file>.
// RULES: an item sold by name counts on the PLU of that name (PLU_QUANTITY/PLU_AMOUNT, its DPT, Euro 150 PLU_STOCK);
// a SALEITEM tax group must be a VAT/tax-free group with a rate and a PLU's PLU_TAXRATE likewise, an invoice needs the
// invoice group. MAKEREPORT FISCAL_Z DAILY prints the day counters and clears them; PLU_Z clears the PLU sales of a range.
// Status codes: -2147221498 command not allowed now (not connected, receipt open/none, unknown command, no drawer on the
// Euro 50 Cash), -2147221495 no such table or record, -2147352571 bad value (column, count, number, tax group).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace DeviceStandIns
{
    public class EuroTextStandIn
    {
        const string NotAllowed = "-2147221498", NoRecord = "-2147221495", BadValue = "-2147352571";
        static readonly Encoding Cp1250 = Encoding.GetEncoding(1250);
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        readonly string outFile;
        readonly object sync = new object();
        readonly Dictionary<string, string[]> columns = new Dictionary<string, string[]>();
        readonly Dictionary<string, List<Dictionary<string, string>>> tables = new Dictionary<string, List<Dictionary<string, string>>>();
        readonly Dictionary<string, string[]> defaults = new Dictionary<string, string[]>();
        readonly Dictionary<string, string[]> active = new Dictionary<string, string[]>();
        TimeSpan clockOffset;
        bool connected;
        List<string[]> lines;          // open receipt: kind (S/R/I/V/T = text), name, quantity, price, amount, PLU record, tax group
        List<KeyValuePair<int, decimal>> paid;   // FINREPORT_DAY record of the tender, amount
        string lastDoc;
        FileStream input, output;

        /// <summary>model: "euro150", "euro50" (Euro 50 Cash) or "euro50mini".</summary>
        public EuroTextStandIn(string outFile, string model = "euro150") {
            this.outFile = outFile;
            Model = model;
            bool e150 = model == "euro150";
            var plu = new List<string> { "PLU_PRICE", "PLU_NAME", "PLU_BARCODE", "PLU_TAXRATE", "PLU_DPT", "PLU_UNIT", "PLU_LINK", "PLU_OTHERPRICE", "PLU_DESCRIPTOR", "PLU_CONTAINER", "PLU_QUANTITY", "PLU_AMOUNT" };
            if (e150) plu.Add("PLU_STOCK");
            Add("PLU", model == "euro50" ? 10 : 2000, plu.ToArray(), "0.00", "", "0000000000000", "1", "1", "1", "0", "0", "0", "0", "0", "0.00", "0");
            Add("DPT", 20, new[] { "DPT_NAME", "DPT_DQUANTITY", "DPT_DAMOUNT", "DPT_MQUANTITY", "DPT_MAMOUNT" }, "", "0", "0.00", "0", "0.00");
            Add("TAXGROUP", 7, new[] { "TAXGROUP_TYPE", "TAXGROUP_RATE" }, "1", "");
            string[][] tax = { new[] { "1", "20.00" }, new[] { "1", "10.00" }, new[] { "1", "5.00" }, new[] { "0", "0.00" }, new[] { "2", "" } };
            for (int i = 0; i < tax.Length; i++) { tables["TAXGROUP"][i]["TAXGROUP_TYPE"] = tax[i][0]; tables["TAXGROUP"][i]["TAXGROUP_RATE"] = tax[i][1]; }
            Add("MEASUREUNIT", 8, new[] { "MEASUREUNIT_NAME" }, "");
            string[] units = { "ks", "kg", "l", "m" };
            for (int i = 0; i < units.Length; i++) tables["MEASUREUNIT"][i]["MEASUREUNIT_NAME"] = units[i];
            Add("DATETIME", 1, new[] { "DATE", "TIME" }, "", "");
            Add("PRICECONFIG", 1, new[] { "UNITPRICE_SCALE", "PRICE_ROUNDTYPE", "PRICE_ROUNDPLACE" }, "2", "0", "2");
            Add("FINREPORT_DAY", 31, new[] { "REPORT_VALUE" }, "0");
        }

        public string Model { get; }
        public string ProtocolVersion { get; set; } = "1.2";
        public List<string> Received { get; } = new List<string>();
        public DateTime Now => DateTime.Now + clockOffset;
        public TimeSpan ClockOffset { get => clockOffset; set => clockOffset = value; }

        /// <summary>One value of a table record (1-based), as the register keeps it.</summary>
        public string Get(string table, int record, string column) { lock (sync) return Value(table, record, column); }

        void Add(string table, int count, string[] cols, params string[] values) {
            columns[table] = cols;
            defaults[table] = values;
            tables[table] = Enumerable.Range(0, count).Select(_ => Empty(table)).ToList();
        }

        Dictionary<string, string> Empty(string table) => columns[table].Select((c, i) => new { c, v = defaults[table][i] }).ToDictionary(x => x.c, x => x.v);

        Dictionary<string, string> Record(string table, int no) {
            if (!tables.ContainsKey(table) || no < 1 || no > tables[table].Count) throw new Refused(NoRecord);
            if (table == "DATETIME") { tables[table][0]["DATE"] = Now.ToString("ddMMyy", Inv); tables[table][0]["TIME"] = Now.ToString("HHmm", Inv); }
            return tables[table][no - 1];
        }

        string Value(string table, int no, string column) => Record(table, no)[column];

        void SetValue(string table, int no, string column, decimal value) => Record(table, no)[column] = Money(value);

        decimal Number(string table, int no, string column) => Dec(Value(table, no, column));

        public void StartSerial(string ptyPath) {
            input = Link.Open(ptyPath, FileAccess.Read);
            output = Link.Open(ptyPath, FileAccess.Write);
            Link.Run(() => Link.ServeLines(input, output, line => Cp1250.GetBytes(Handle(Cp1250.GetString(line)) + "\n")));
        }

        public void Stop() { input?.Dispose(); output?.Dispose(); }

        class Refused : Exception { public Refused(string code) : base(code) { } }

        static DateTime Clock(string date, string time) =>
            new DateTime(2000 + int.Parse(date.Substring(4, 2), Inv), int.Parse(date.Substring(2, 2), Inv), int.Parse(date.Substring(0, 2), Inv), int.Parse(time.Substring(0, 2), Inv), int.Parse(time.Substring(2, 2), Inv), 0);
        static decimal Dec(string s) => string.IsNullOrEmpty(s) ? 0 : decimal.Parse(s, NumberStyles.Number, Inv);
        static string Money(decimal d) => d.ToString(d == decimal.Round(d, 2) ? "0.00" : "0.###", Inv);
        void Print(string text) => File.AppendAllText(outFile, text + "\n\n", new UTF8Encoding(false));

        public string Handle(string request) {
            var f = request.TrimEnd('\r').Split('\t');
            lock (sync) {
                Received.Add(request);
                try {
                    var values = Command(f[0], f.Skip(2).ToArray());
                    return string.Join("\t", new[] { f[0], "RSP", "0" }.Concat(values));
                } catch (Refused r) {
                    return f[0] + "\tRSP\t" + r.Message;
                } catch (Exception ex) when (ex is FormatException || ex is IndexOutOfRangeException || ex is OverflowException || ex is KeyNotFoundException || ex is ArgumentException) {
                    return f[0] + "\tRSP\t" + BadValue;
                }
            }
        }

        string[] Active(string table) { if (!columns.ContainsKey(table)) throw new Refused(NoRecord); return active.TryGetValue(table, out var a) ? a : columns[table]; }

        IEnumerable<string> Command(string cmd, string[] a) {
            if (cmd == "CONNECT") { connected = true; return none; }
            if (!connected) throw new Refused(NotAllowed);
            switch (cmd) {
                case "DISCONNECT": connected = false; active.Clear(); return none;
                case "GETDEVSTATE": return none;
                case "GETDEVINFO": return new[] { Model.ToUpperInvariant(), "SK", "1.00", ProtocolVersion, "F", "SN" + Model.ToUpperInvariant() + "01" };
                case "GETCOUNT": return new[] { (tables.ContainsKey(a[0]) ? tables[a[0]].Count : throw new Refused(NoRecord)).ToString(Inv) };
                case "GETHEAD": Active(a[0]); return columns[a[0]];
                case "SETHEAD":
                    Active(a[0]);
                    if (a.Skip(1).Any(c => !columns[a[0]].Contains(c))) throw new Refused(BadValue);
                    active[a[0]] = a.Skip(1).ToArray();
                    return none;
                case "GETREC": { var rec = Record(a[0], int.Parse(a[1], Inv)); return Active(a[0]).Select(c => rec[c]).ToArray(); }
                case "SETREC": {
                    var cols = Active(a[0]);
                    var rec = Record(a[0], int.Parse(a[1], Inv));
                    if (a.Length - 2 != cols.Length) throw new Refused(BadValue);
                    var next = new Dictionary<string, string>(rec);
                    for (int i = 0; i < cols.Length; i++) next[cols[i]] = a[i + 2];
                    if (a[0] == "PLU" && !Sellable(next["PLU_TAXRATE"])) throw new Refused(BadValue);
                    if (a[0] == "DATETIME") clockOffset = Clock(next["DATE"], next["TIME"]) - DateTime.Now;
                    foreach (var kv in next) rec[kv.Key] = kv.Value;
                    return none;
                }
                case "RESETREC":
                case "CLEAR": {
                    Active(a[0]);
                    int from = cmd == "CLEAR" ? 1 : int.Parse(a[1], Inv), count = cmd == "CLEAR" ? tables[a[0]].Count : int.Parse(a[2], Inv);
                    for (int i = from; i < from + count; i++) { Record(a[0], i); tables[a[0]][i - 1] = Empty(a[0]); }
                    return none;
                }
                case "MAKEREPORT": return Report(a);
                case "GETFISCALINFO": return new[] { Value("FINREPORT_DAY", 1, "REPORT_VALUE"), Value("FINREPORT_DAY", 19, "REPORT_VALUE") };
                case "OPENDRAWER":
                    if (Model == "euro50" || lines != null) throw new Refused(NotAllowed);
                    Print($"=== Zásuvka otvorená {Now:dd.MM.yyyy HH:mm} ===");
                    return none;
                case "DUPLICATE":
                    if (lastDoc == null || lines != null) throw new Refused(NotAllowed);
                    Print("=== KÓPIA ===\n" + lastDoc);
                    return none;
                case "SALEITEM":
                case "RETURNITEM":
                    if (Model != "euro150" || !Sellable(a[2])) throw new Refused(Model != "euro150" ? NotAllowed : BadValue);
                    return Item(cmd == "SALEITEM" ? "S" : "R", a[0], Dec(a.Length > 7 ? a[4] : a[3]), Dec(a[1]), a[2], Find(x => x["PLU_NAME"] == a[0]));
                case "SALEDBITEM":
                case "RETURNDBITEM": {
                    if (Model != "euro150") throw new Refused(NotAllowed);
                    var rec = Record("PLU", int.Parse(a[0], Inv));
                    return Item(cmd == "SALEDBITEM" ? "S" : "R", rec["PLU_NAME"], Dec(a[2]), Dec(a[1]), rec["PLU_TAXRATE"], int.Parse(a[0], Inv));
                }
                case "REGISTERINVOICE":
                case "RETURNINVOICE":
                    if (!tables["TAXGROUP"].Any(x => x["TAXGROUP_TYPE"] == "2")) throw new Refused(BadValue);
                    return Item(cmd == "REGISTERINVOICE" ? "I" : "V", a[0], 1, Dec(a[1]), "", 0);
                case "VOIDITEM":
                    if (lines == null || lines.Count == 0) throw new Refused(NotAllowed);
                    lines.RemoveAt(a.Length > 0 && a[0] != "" ? int.Parse(a[0], Inv) - 1 : lines.Count - 1);
                    return none;
                case "SUBTOTAL": if (lines == null) throw new Refused(NotAllowed); return new[] { Money(Total) };
                case "SETREFNUM": if (lines == null) throw new Refused(NotAllowed); lines.Add(new[] { "T", "Ref. č. " + a[0], "0", "0", "0", "0", "" }); return none;
                case "VOIDRECEIPT":
                    if (lines == null) throw new Refused(NotAllowed);
                    Print("=== Zrušený doklad ===\n" + string.Join("\n", lines.Select(x => x[1])));
                    lines = null;
                    return none;
                case "PAYMENT": return Payment(a[0] == "" ? (decimal?)null : Dec(a[0]), a[1], a.Length > 3 ? a[3] : "");
                default: throw new Refused(NotAllowed);
            }
        }

        bool Sellable(string taxGroup) {
            int g = int.TryParse(taxGroup, NumberStyles.Integer, Inv, out g) ? g : 0;
            return g >= 1 && g <= 7 && tables["TAXGROUP"][g - 1]["TAXGROUP_TYPE"] != "2" && tables["TAXGROUP"][g - 1]["TAXGROUP_RATE"] != "";
        }

        int Find(Func<Dictionary<string, string>, bool> match) => tables["PLU"].FindIndex(x => x["PLU_NAME"] != "" && match(x)) + 1;

        decimal Total => lines.Where(x => x[0] != "T").Sum(x => (x[0] == "R" || x[0] == "V" ? -1 : 1) * Dec(x[4]));

        IEnumerable<string> Item(string kind, string name, decimal quantity, decimal price, string taxGroup, int plu) {
            if (lines != null && lines.Any(x => (x[0] == "I" || x[0] == "V") != (kind == "I" || kind == "V"))) throw new Refused(NotAllowed);
            if (lines == null) { lines = new List<string[]>(); paid = new List<KeyValuePair<int, decimal>>(); }
            lines.Add(new[] { kind, name, quantity.ToString(Inv), Money(price), Money(Math.Round(price * quantity, 2, MidpointRounding.AwayFromZero)), plu.ToString(Inv), taxGroup });
            return none;
        }

        static readonly string[] none = new string[0];

        IEnumerable<string> Payment(decimal? amount, string tender, string card) {
            if (lines == null) throw new Refused(NotAllowed);
            decimal total = Total, value = amount ?? total - paid.Sum(x => x.Value);
            paid.Add(new KeyValuePair<int, decimal>(tender == "R" ? 17 : tender == "E" ? 16 : 13, value));
            lines.Add(new[] { "T", (tender == "R" ? "Karta" : tender == "E" ? "Šek" : "Hotovosť") + " " + Money(value) + (card != "" ? " " + card : ""), "0", "0", "0", "0", "" });
            if (paid.Sum(x => x.Value) < total && amount != null) return none;
            // The receipt is complete: the counters take it, then it is printed.
            foreach (var p in paid) SetValue("FINREPORT_DAY", p.Key, "REPORT_VALUE", Number("FINREPORT_DAY", p.Key, "REPORT_VALUE") + p.Value);
            int doc = (int)Number("FINREPORT_DAY", 19, "REPORT_VALUE") + 1;
            foreach (var l in lines.Where(x => x[0] != "T")) {
                decimal sign = l[0] == "R" || l[0] == "V" ? -1 : 1, q = Dec(l[2]) * sign, sum = Dec(l[4]) * sign;
                int plu = int.Parse(l[5], Inv);
                SetValue("FINREPORT_DAY", sign > 0 ? 14 : 12, "REPORT_VALUE", Number("FINREPORT_DAY", sign > 0 ? 14 : 12, "REPORT_VALUE") + Math.Abs(sum));
                if (plu < 1) continue;
                SetValue("PLU", plu, "PLU_QUANTITY", Number("PLU", plu, "PLU_QUANTITY") + q);
                SetValue("PLU", plu, "PLU_AMOUNT", Number("PLU", plu, "PLU_AMOUNT") + sum);
                if (Model == "euro150") SetValue("PLU", plu, "PLU_STOCK", Number("PLU", plu, "PLU_STOCK") - q);
                int dpt = Math.Max(1, Math.Min(20, int.Parse(Value("PLU", plu, "PLU_DPT"), Inv)));
                SetValue("DPT", dpt, "DPT_DQUANTITY", Number("DPT", dpt, "DPT_DQUANTITY") + q);
                SetValue("DPT", dpt, "DPT_DAMOUNT", Number("DPT", dpt, "DPT_DAMOUNT") + sum);
                SetValue("DPT", dpt, "DPT_MQUANTITY", Number("DPT", dpt, "DPT_MQUANTITY") + q);
                SetValue("DPT", dpt, "DPT_MAMOUNT", Number("DPT", dpt, "DPT_MAMOUNT") + sum);
            }
            SetValue("FINREPORT_DAY", 11, "REPORT_VALUE", Number("FINREPORT_DAY", 11, "REPORT_VALUE") + total);
            foreach (int r in new[] { 19, 31 }) Record("FINREPORT_DAY", r)["REPORT_VALUE"] = doc.ToString(Inv);
            lastDoc = $"Doklad č. {doc}  {Now:dd.MM.yyyy HH:mm}\n" + string.Join("\n", lines.Where(x => x[0] != "T").Select(x => $"{(x[0] == "I" ? "Faktúra " : x[0] == "V" ? "Vrátenie faktúry " : x[0] == "R" ? "Vrátenie " : "")}{x[1]}  {x[2]} x {x[3]}  {x[4]}" + (x[6] != "" ? " " + (char)('A' + int.Parse(x[6], Inv) - 1) : "")))
                + $"\nSPOLU {Money(total)}\n" + string.Join("\n", lines.Where(x => x[0] == "T").Select(x => x[1]));
            Print(lastDoc);
            lines = null;
            return none;
        }

        IEnumerable<string> Report(string[] a) {
            if (lines != null) throw new Refused(NotAllowed);
            if (a[0] == "PLU_Z") {
                int from = Math.Max(1, int.Parse(a[2], Inv)), to = Math.Min(tables["PLU"].Count, int.Parse(a[3], Inv));
                var sold = Enumerable.Range(from, Math.Max(0, to - from + 1)).Where(i => Number("PLU", i, "PLU_QUANTITY") != 0).ToList();
                if (a[1] == "1") Print($"=== Z uzávierka PLU {Now:dd.MM.yyyy HH:mm} ===\n" + string.Join("\n", sold.Select(i => $"PLU {i} {Value("PLU", i, "PLU_NAME")}  {Value("PLU", i, "PLU_QUANTITY")}  {Value("PLU", i, "PLU_AMOUNT")}")));
                foreach (int i in sold) { Record("PLU", i)["PLU_QUANTITY"] = "0"; Record("PLU", i)["PLU_AMOUNT"] = "0.00"; }
                return none;
            }
            if (a[0] != "FISCAL_Z" || a[1] != "DAILY") throw new Refused(BadValue);
            int z = (int)Number("FINREPORT_DAY", 1, "REPORT_VALUE") + 1;
            Print($"=== Denná uzávierka Z č. {z}  {Now:dd.MM.yyyy HH:mm} ===\nPredaj {Value("FINREPORT_DAY", 14, "REPORT_VALUE")}\nVrátenia {Value("FINREPORT_DAY", 12, "REPORT_VALUE")}\n"
                + $"Hotovosť {Value("FINREPORT_DAY", 13, "REPORT_VALUE")}\nKarty {Value("FINREPORT_DAY", 17, "REPORT_VALUE")}\nŠeky {Value("FINREPORT_DAY", 16, "REPORT_VALUE")}\nCelková tržba {Value("FINREPORT_DAY", 11, "REPORT_VALUE")}\nPosledný doklad {Value("FINREPORT_DAY", 19, "REPORT_VALUE")}");
            foreach (int r in new[] { 12, 13, 14, 15, 16, 17 }) Record("FINREPORT_DAY", r)["REPORT_VALUE"] = "0";
            foreach (int r in new[] { 1, 2, 18 }) Record("FINREPORT_DAY", r)["REPORT_VALUE"] = z.ToString(Inv);
            foreach (var d in tables["DPT"]) { d["DPT_DQUANTITY"] = "0"; d["DPT_DAMOUNT"] = "0.00"; }
            return none;
        }
    }
}
