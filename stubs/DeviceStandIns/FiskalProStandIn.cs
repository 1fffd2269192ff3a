// Stand-in for an A3Soft FiskalPRO fiscal printer with its card payment terminal (no device on these machines).
// Listens on TCP 127.0.0.1:<port> (the device's own port is 6090) and/or serves a pty (serial, 115200 8N1).
// Native link: host frame 01 01 LEN_hi LEN_lo DATA XOR, reply LEN_hi LEN_lo DATA XOR (XOR of DATA only).
// ESC/line mode (protocol EPSON): host ESC DATA CR LF, reply DATA LF.
// DATA (cp1250): host "COMMAND;field;...", reply "field;...;<status>" or a bare status byte (06 OK, 0C not allowed,
// 1B bad parameters, 04 a frame with a wrong XOR). The commands are those listed at the top of FiskalPRODriver.cs.
// State: the bill counter (number of the last fiscal bill), document and report counters, day totals, the open
// document, device clock offset, drawer (open 5 s after a pulse), display, test mode. Each finished document
// (bill, copy, reports, cash in/out, card slip, cancelled bill) is appended as text to the out file.
// A fiscal bill closes (KONIEC) only when its payments cover its total (else 0F, the bill stays open); the overpaid part is
// change, taken from the cash (the day's cash counts what was kept); TEXT after a payment prints below the total.
// RULE: a card payment (KARTA) gets 10 at once, then after Delay ms: an amount whose cents are 13 (e.g. 3.13) is
// declined ("Zamietnuté bankou (05);" 0F); every other amount is approved (code;card;brand;terminal;transaction; 12).
// BadXor (--bad-xor): every reply frame carries a wrong XOR, so the host must report error 902.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace DeviceStandIns
{
    public class FiskalProStandIn
    {
        const byte OK = 6, NotAllowed = 0x0C, BadParams = 0x1B, FrameError = 4, CardPayment = 0x10, CardOK = 0x12, PayError = 0x0F;
        const string TimeFormat = "yyyyMMddHHmmss";
        static readonly Encoding Cp1250 = Encoding.GetEncoding(1250);
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        readonly string outFile;
        readonly object sync = new object();
        TcpListener listener;
        volatile bool running;
        TimeSpan clockOffset;
        DateTime drawerUntil;
        List<string> doc, footer;
        bool docFiscal, docPaying;
        decimal docTotal, docPaid, docCash, dayTotal, dayCash;
        string lastDoc;
        int docNo, reportNo, transactionNo;
        readonly char[] display = new string(' ', 40).ToCharArray();

        public FiskalProStandIn(string outFile) { this.outFile = outFile; }

        public int LastBillNo { get; private set; }
        public bool TestMode { get; set; }
        public bool BadXor { get; set; }
        public int Delay { get; set; } = 300;
        /// <summary>A command (e.g. KONIEC) the device takes SlowDelay ms to carry out, as a printer out of paper does.</summary>
        public string SlowCommand { get; set; }
        public int SlowDelay { get; set; }
        public string Display => new string(display);
        public List<string> Received { get; } = new List<string>();
        public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

        public void StartTcp(int port) {
            running = true;
            listener = Link.Listen(port, s => Serve(s, s));
        }

        public void StartSerial(string ptyPath) {
            running = true;
            Link.Serve(ptyPath, Serve);
        }

        public void Stop() { running = false; listener?.Stop(); }

        void Serve(Stream s, Stream output) {
            int b;
            while (running && (b = s.ReadByte()) >= 0) {
                if (b == 0x01) {
                    if (s.ReadByte() != 0x01) continue;
                    int len = s.ReadByte() * 256 + s.ReadByte();
                    var data = new byte[len];
                    for (int n = 0; n < len; n++) data[n] = (byte)s.ReadByte();
                    bool good = (byte)s.ReadByte() == data.Aggregate((byte)0, (x, y) => (byte)(x ^ y));
                    foreach (var reply in good ? Handle(Cp1250.GetString(data)) : new[] { new[] { FrameError } }) {
                        if (reply == null) { Thread.Sleep(Delay); continue; }
                        byte xor = reply.Aggregate((byte)0, (x, y) => (byte)(x ^ y));
                        var frame = new List<byte> { (byte)(reply.Length / 256), (byte)(reply.Length % 256) };
                        frame.AddRange(reply);
                        frame.Add(BadXor ? (byte)~xor : xor);
                        output.Write(frame.ToArray(), 0, frame.Count);
                        output.Flush();
                    }
                } else if (b == 0x1B) {
                    var line = new List<byte>();
                    while ((b = s.ReadByte()) >= 0 && b != '\n') if (b != '\r') line.Add((byte)b);
                    foreach (var reply in Handle(Cp1250.GetString(line.ToArray()))) {
                        if (reply == null) { Thread.Sleep(Delay); continue; }
                        output.Write(reply.Concat(new byte[] { 0x0A }).ToArray(), 0, reply.Length + 1);
                        output.Flush();
                    }
                }
            }
        }

        static byte[] Reply(byte status, params object[] fields) =>
            Cp1250.GetBytes(string.Concat(fields.Select(f => Convert.ToString(f, Inv) + ";"))).Concat(new[] { status }).ToArray();

        static decimal Dec(string s) => decimal.Parse(s, NumberStyles.Number, Inv);
        static string Money(decimal d) => d.ToString("0.00", Inv);
        DateTime Now => DateTime.Now + clockOffset;

        void Write(params string[] lines) => File.AppendAllText(outFile, string.Join("\n", lines) + "\n\n", new UTF8Encoding(false));

        // One command; the replies in order (null = pause Delay ms before the next one).
        IEnumerable<byte[]> Handle(string text) {
            if (SlowCommand != null && text.Split(';')[0] == SlowCommand) Thread.Sleep(SlowDelay);
            lock (sync) {
                Received.Add(text);
                try {
                    return HandleCore(text.Split(';'));
                } catch (Exception ex) when (ex is FormatException || ex is IndexOutOfRangeException || ex is OverflowException) {
                    return new[] { new[] { BadParams } };
                }
            }
        }

        IEnumerable<byte[]> HandleCore(string[] f) {
            byte[] ok = { OK }, notAllowed = { NotAllowed };
            bool open = doc != null;
            switch (f[0]) {
                case "INFO": return new[] { Reply(OK, "1.2", "A3FP00000042") };
                case "STAV": return new[] { Reply(OK, Now.ToString(TimeFormat), TestMode ? 1 : 0, DateTime.Now < drawerUntil ? 1 : 0, LastBillNo) };
                case "CAS": clockOffset = DateTime.ParseExact(f[1], TimeFormat, Inv) - DateTime.Now; return new[] { ok };
                case "DOKLAD":
                    if (open) return new[] { notAllowed };
                    docFiscal = f[1] == "1";
                    docTotal = docPaid = docCash = 0;
                    docPaying = false;
                    footer = new List<string>();
                    doc = new List<string> { f[2] == "1" ? "ÚHRADA FAKTÚRY" : docFiscal ? "POKLADNIČNÝ DOKLAD" : "NEFIŠKÁLNY DOKLAD" };
                    return new[] { ok };
                case "POLOZKA":
                case "ZLAVA":
                    if (!open || !docFiscal) return new[] { notAllowed };
                    decimal line = Dec(f[0] == "ZLAVA" ? f[2] : f[4]);
                    docTotal += line;
                    doc.Add(f[0] == "ZLAVA" ? $"  {f[1]}  {Money(line)} {f[3]}%" : $"{f[1]}  {f[2]} {f[3]}  {Money(line)} {f[5]}%");
                    return new[] { ok };
                case "TEXT":
                    if (!open) return new[] { notAllowed };
                    (docPaying ? footer : doc).Add(f[1]);
                    return new[] { ok };
                case "PLATBA":
                    if (!open || !docFiscal) return new[] { notAllowed };
                    docPaying = true;
                    docPaid += Dec(f[2]);
                    if (f[1] == "0") docCash += Dec(f[2]);
                    doc.Add($"Platba {f[1]}: {Money(Dec(f[2]))}" + (f.Length > 3 && f[3] != "" ? " (autorizácia " + f[3] + ")" : ""));
                    return new[] { ok };
                case "KONIEC":
                    if (!open) return new[] { notAllowed };
                    if (docFiscal && docPaid < docTotal) return new[] { new[] { PayError } };
                    int no = docFiscal ? ++LastBillNo : ++docNo;
                    if (docFiscal) {
                        dayTotal += docTotal;
                        dayCash += docCash - (docPaid - docTotal);
                        doc.Add("SPOLU: " + Money(docTotal));
                        if (docPaid > docTotal) doc.Add("Vydané: " + Money(docPaid - docTotal));
                        doc.AddRange(footer);
                    }
                    doc.Insert(0, $"=== {(docFiscal ? "Účtenka" : "Doklad")} č. {no}  {Now:dd.MM.yyyy HH:mm:ss} ===");
                    Write(lastDoc = string.Join("\n", doc));
                    doc = null;
                    return new[] { Reply(OK, no, Now.ToString(TimeFormat)) };
                case "ZRUS":
                    if (open) Write("=== Zrušený doklad ===\n" + string.Join("\n", doc));
                    doc = null;
                    return new[] { ok };
                case "KOPIA":
                    if (open || lastDoc == null) return new[] { notAllowed };
                    Write("=== KÓPIA ===\n" + lastDoc);
                    return new[] { ok };
                case "UZAVIERKA_X":
                    if (open) return new[] { notAllowed };
                    Write($"=== X uzávierka {Now:dd.MM.yyyy HH:mm:ss} ===\nObrat: {Money(dayTotal)}\nHotovosť: {Money(dayCash)}");
                    return new[] { ok };
                case "UZAVIERKA_Z":
                    if (open) return new[] { notAllowed };
                    Write($"=== Z uzávierka č. {++reportNo} ({(f[1] == "2" ? "podrobná" : "štandardná")}) {Now:dd.MM.yyyy HH:mm:ss} ===\nObrat: {Money(dayTotal)}\nHotovosť: {Money(dayCash)}\nPosledná účtenka: {LastBillNo}");
                    dayTotal = dayCash = 0;
                    return new[] { Reply(OK, reportNo, Now.ToString(TimeFormat)) };
                case "UZAVIERKA_I":
                    if (open) return new[] { notAllowed };
                    Write($"=== Intervalová uzávierka {(f[1] == "D" ? "dátumy" : "čísla")} {f[2]} - {f[3]}{(f[4] == "1" ? " podrobná" : "")} ===");
                    return new[] { ok };
                case "ZASUVKA": drawerUntil = DateTime.Now.AddSeconds(5); return new[] { ok };
                case "DISPLEJ":
                    int pos = int.Parse(f[1]);
                    if (pos < 1 || pos > 40) return new[] { new[] { BadParams } };
                    for (int i = 0; i < f[2].Length && pos - 1 + i < 40; i++) display[pos - 1 + i] = f[2][i];
                    return new[] { ok };
                case "DISPLEJ_ZMAZ": for (int i = 0; i < 40; i++) display[i] = ' '; return new[] { ok };
                case "ZURNAL": return new[] { Reply(OK, Math.Min(100, (LastBillNo + docNo) / 10), Math.Min(100, (LastBillNo + docNo) / 20)) };
                case "VKLAD":
                case "VYBER":
                    if (open) return new[] { notAllowed };
                    decimal sum = Dec(f[1]);
                    dayCash += f[0] == "VKLAD" ? sum : -sum;
                    Write($"=== {(f[0] == "VKLAD" ? "Vklad" : "Výber")} č. {++docNo}  {Now:dd.MM.yyyy HH:mm:ss} ===\n{f[2]}  {Money(sum)}");
                    return new[] { Reply(OK, docNo, Now.ToString(TimeFormat)) };
                case "KONTROLA": return new[] { ok };
                case "KARTA":
                    decimal amount = Dec(f[2]);
                    string mode = f[1] == "2" ? "Vrátenie" : f[1] == "3" ? "Zrušenie" : "Platba";
                    byte[] result;
                    if (decimal.Remainder(amount * 100, 100) == 13) {
                        Write($"=== Platba kartou ===\n{mode} {Money(amount)}\nZAMIETNUTÉ (05)");
                        result = Reply(PayError, "Zamietnuté bankou (05)");
                    } else {
                        string code = (100000 + (++transactionNo * 7919) % 900000).ToString(Inv);
                        Write($"=== Platba kartou ===\n{mode} {Money(amount)}\nKarta ************0119 VISA\nSCHVÁLENÉ, kód {code}");
                        result = Reply(CardOK, code, "************0119", "VISA", "FP000042", transactionNo);
                    }
                    return new[] { new[] { CardPayment }, null, result };
                default: return new[] { notAllowed };
            }
        }
    }
}
