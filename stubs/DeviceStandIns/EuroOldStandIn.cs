// Stand-in for an older Telbetec Euro cash register (Euro-100T, -200TE/TX, -2100TE, -2000T/TE, -500 Handy, -500FP; no register
// on these machines) on a pty, answering the block framing of Galviren's TorneLio.clsComm:
//   PC: STX(02) address command from(2) to(2) length(2) data XOR (numbers little-endian, XOR of the bytes between STX and XOR);
//   register: ACK(06) done, NAK(15) damaged frame, ESC(1B) code refused, or data blocks STX address command length(2) data XOR,
//   each confirmed by the PC with ACK (NAK = send it again), then EOT(04). Frames for another address get no answer.
// Commands (Commnad values): 255 info block (64 bytes), 129 system flags (decimals: shown price 2, price 2, quantity 3; the clock),
// 133 VAT levels (68 bytes each: 1 = 20 %, 2 = 10 %, 3 = 0 %, 4 = 100 % unused), 144/16 units, 155 fiscal info (last Z, last bill),
// 29/30 PLU upload (30 on models with stock, 29 on the Euro-100T), 157/158 PLU read from-to, 152/159 sold PLUs, 12 clear sales,
// 4 departments, 46/174 quick keys (Euro-200/2100 only), 13 X [0] / Z [1] report, 65 drawer, 66 interval report and 67 cash in/out
// (Euro-500FP only), 18 on-line sale (last byte: 1 item, 2 refund, 3 end receipt, 4 end session, 5 payment, 7 invoice).
// State: PLUs with their sales and stock, departments, units, quick keys, VAT day totals, bill and Z numbers, the open receipt;
// receipts and reports are appended as text to <out-file>.
// RULES (error codes): 66 command not supported by this model, 2 bad data (PLU number, record length, ranges), 3 not allowed now
// (receipt open or none), 4 VAT level not set (PLU upload or sale with an unused level). A PLU sent with sale kind 0 (bits 3-4 of
// flag byte 2) and no barcode is deleted. A payment covering the total, or the end-receipt block, closes the receipt (the rest in cash).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace DeviceStandIns
{
    public class EuroOldStandIn
    {
        const int STX = 2, EOT = 4, ACK = 6, NAK = 0x15, ESC = 0x1B, BlockBytes = 1500;
        const string Letters = "áÁäÄčČďĎéÉíÍĺĹľĽňŇóÓôÔŕŔšŠťŤúÚýÝžŽ";   // register codes 123..156
        // model: info name, PLU name length, barcode bytes, keeps stock, PLUs, departments, long system flags, quick keys, type id
        static readonly Dictionary<string, object[]> Models = new Dictionary<string, object[]> {
            { "EuroF100T", new object[] { "EURO-100T", 18, 9, false, 1500, 10, true, 0, 67 } },
            { "EuroF200TE", new object[] { "EURO-200TE", 24, 9, true, 2400, 30, true, 20, 70 } },
            { "EuroF200TX", new object[] { "EURO-200TX", 24, 9, true, 2400, 30, true, 20, 71 } },
            { "EuroF2100TE", new object[] { "EURO2100TE", 24, 9, true, 6500, 30, true, 72, 72 } },
            { "EuroF2000T", new object[] { "EURO-2000T", 14, 7, true, 7000, 8, false, 0, 75 } },
            { "EuroF2000TE", new object[] { "EURO2000TE", 24, 9, true, 7000, 8, false, 0, 76 } },
            { "EuroF500THandy", new object[] { "EURO-500T", 14, 7, true, 7000, 30, false, 0, 77 } },
            { "EuroF500TEHandy", new object[] { "EURO-500TE", 24, 9, true, 7000, 30, false, 0, 78 } },
            { "EuroF500TXHandy", new object[] { "EURO-500TX", 24, 7, true, 7000, 30, false, 0, 79 } },
            { "EuroF500FP", new object[] { "EURO-500FP", 24, 1, true, 10, 30, false, 0, 80 } } };
        readonly string outFile;
        readonly object sync = new object();
        readonly string model, infoName;
        readonly int nameLen, barcodeBytes, pluCount, dptCount, quickCount, typeId;
        readonly bool stock, longFlags;
        readonly byte[][] plus;
        readonly long[] soldQty, soldSum;
        readonly decimal[] vatRates = { 20, 10, 0, 100 };
        readonly long[] vatDay = new long[4];
        byte[] dpts, units = Encoding.ASCII.GetBytes("ks\0kg\0l\0\0m\0\0" + new string('\0', 12)), quick, quickIncoming;
        List<long[]> receipt;           // plu (0 = none), vat level, price, quantity, amount (minus for a refund); invoices: plu -1
        List<string> receiptText;
        long receiptPaid;
        int billNo, zNo;
        TimeSpan clockOffset;
        FileStream input, output;
        int? pending;

        public EuroOldStandIn(string outFile, string model = "EuroF200TE", int cashNo = 1) {
            if (!Models.ContainsKey(model)) throw new ArgumentException("unknown model " + model);
            this.outFile = outFile;
            this.model = model;
            CashNo = cashNo;
            var m = Models[model];
            infoName = (string)m[0]; nameLen = (int)m[1]; barcodeBytes = (int)m[2]; stock = (bool)m[3]; pluCount = (int)m[4];
            dptCount = (int)m[5]; longFlags = (bool)m[6]; quickCount = (int)m[7]; typeId = (int)m[8];
            plus = new byte[pluCount][];
            soldQty = new long[pluCount];
            soldSum = new long[pluCount];
            dpts = new byte[dptCount * (nameLen + 6)];
            quick = new byte[quickCount * 26];
        }

        public int CashNo { get; }
        public int ProtocolVersion { get; set; } = 410;
        public List<int> Received { get; } = new List<int>();
        public DateTime Now => DateTime.Now + clockOffset;
        public TimeSpan ClockOffset { get => clockOffset; set => clockOffset = value; }
        public string Units { get { lock (sync) return string.Join(",", Enumerable.Range(0, 8).Select(i => Text(units, i * 3, 3))); } }
        public string Department(int no) { lock (sync) return Text(dpts, (no - 1) * (nameLen + 6), nameLen); }
        public string PluName(int no) { lock (sync) return plus[no - 1] == null ? null : Text(plus[no - 1], barcodeBytes, nameLen); }
        public decimal SoldQuantity(int no) { lock (sync) return soldQty[no - 1] / 1000m; }

        int RecordLength => barcodeBytes + nameLen + 5 + 4 + (stock ? 4 : 0);

        public void StartSerial(string ptyPath) {
            input = Link.Open(ptyPath, FileAccess.Read);
            output = Link.Open(ptyPath, FileAccess.Write);
            Link.Run(() => { while (true) Serve(); });
        }

        public void Stop() { input?.Dispose(); output?.Dispose(); }

        int Next() { int b = input.ReadByte(); if (b < 0) throw new EndOfStreamException(); return b; }

        void Send(params byte[] bytes) { output.Write(bytes, 0, bytes.Length); output.Flush(); }

        void Serve() {
            int first = pending ?? Next();
            pending = null;
            if (first != STX) return;
            var head = Enumerable.Range(0, 8).Select(_ => (byte)Next()).ToArray();   // address, command, from, to, length
            var data = Enumerable.Range(0, Word(head, 6)).Select(_ => (byte)Next()).ToArray();
            int xor = Next();
            if (head.Concat(data).Aggregate(0, (x, y) => x ^ y) != xor) { Send(NAK); return; }
            if (head[0] != CashNo) return;
            List<byte[]> blocks;
            lock (sync) {
                Received.Add(head[1]);
                try {
                    blocks = Handle(head[1], Word(head, 2), Word(head, 4), data);
                } catch (Refused r) { Send(ESC, (byte)r.Code); return; }
            }
            if (blocks == null) { Send(ACK); return; }
            foreach (var block in blocks) {
                var frame = new List<byte> { head[0], head[1], (byte)(block.Length % 256), (byte)(block.Length / 256) };
                frame.AddRange(block);
                frame.Add((byte)frame.Aggregate(0, (x, y) => x ^ y));
                frame.Insert(0, STX);
                int answer = NAK;
                for (int i = 0; i < 3 && answer == NAK; i++) { Send(frame.ToArray()); answer = Next(); }
                if (answer != ACK) { pending = answer; return; }   // the PC gave up: this may start its next frame
            }
            Send(EOT);
        }

        class Refused : Exception { public int Code; public Refused(int code) { Code = code; } }

        static int Word(byte[] d, int at) => d[at] + d[at + 1] * 256;
        static long Number(byte[] d, int at, int length) { long v = 0; for (int i = length - 1; i >= 0; i--) v = v << 8 | d[at + i]; return length == 4 ? (int)v : v; }
        static IEnumerable<byte> Bytes(long v, int length) => Enumerable.Range(0, length).Select(i => (byte)(v >> (8 * i)));
        static string Text(byte[] d, int at, int length) =>
            new string(d.Skip(at).Take(length).Where(b => b != 0).Select(b => b >= 123 && b <= 156 ? Letters[b - 123] : (char)b).ToArray()).Trim();
        static byte[] CashText(string s, int length) =>
            Enumerable.Range(0, length).Select(i => i < s.Length ? (byte)(Letters.IndexOf(s[i]) >= 0 ? 123 + Letters.IndexOf(s[i]) : s[i]) : (byte)0).ToArray();
        static string Money(long cents) => (cents / 100m).ToString("0.00", System.Globalization.CultureInfo.InvariantCulture);
        void Print(string text) => File.AppendAllText(outFile, text + "\n\n", new UTF8Encoding(false));

        byte[] EmptyPlu() {
            var r = new byte[RecordLength];
            for (int i = 0; i < barcodeBytes; i++) r[i] = 0xFF;
            (model == "EuroF100T" ? new byte[] { 56, 0, 1, 31, 0 } : new byte[] { 0, 152, 24, 0, 0 }).CopyTo(r, barcodeBytes + nameLen);
            return r;
        }

        static int VatIndex(byte[] flag, int at) => (flag[at + 1] >> 7 & 1) + (flag[at + 2] & 7) * 2;
        bool VatSet(int level) => level >= 1 && level <= vatRates.Length && vatRates[level - 1] != 100;
        void Need(bool condition, int code) { if (!condition) throw new Refused(code); }

        // Reply blocks of a read (null = just ACK).
        List<byte[]> Handle(int cmd, int from, int to, byte[] d) {
            bool fp = model == "EuroF500FP", quickModel = quickCount > 0;
            switch (cmd) {
                case 255: return One(Info());
                case 129: return One(Flags());
                case 133: return One(Enumerable.Range(0, vatRates.Length).SelectMany(i => CashText("DPH " + (char)('A' + i), 10).Concat(Bytes((long)(vatRates[i] * 100), 2))
                    .Concat(Bytes(vatDay[i], 8)).Concat(Bytes((long)Math.Round(vatDay[i] / (1 + vatRates[i] / 100)), 8)).Concat(new byte[40])).ToArray());
                case 144: return One(units);
                case 16: Need(d.Length == 24, 2); units = d; return null;
                case 155: Need(ProtocolVersion >= 409, 66); return One(Bytes(zNo, 2).Concat(Bytes(billNo, 2)).ToArray());
                case 29:
                case 30:
                    Need(cmd == (stock ? 30 : 29), 66);
                    Need(d.Length == 4 + RecordLength, 2);
                    int no = Word(d, 2);
                    Need(no >= 1 && no <= pluCount, 2);
                    var rec = d.Skip(4).ToArray();
                    Need(VatSet(VatIndex(rec, barcodeBytes + nameLen)), 4);
                    plus[no - 1] = (rec[barcodeBytes + nameLen + 2] >> 3 & 3) == 0 && rec.Take(barcodeBytes).All(x => x == 0xFF) ? null : rec;
                    return null;
                case 157:
                case 158:
                    Need(from >= 0 && to >= 0 && from + to <= pluCount, 2);
                    return Blocks(Enumerable.Range(from, to).Select(i => Record(i, cmd == 158, false)).ToList());
                case 152: return One(Bytes(soldQty.Count(q => q != 0), 2).ToArray());
                case 159: return Blocks(Enumerable.Range(0, pluCount).Where(i => soldQty[i] != 0).Take(from).Select(i => Record(i, true, true)).ToList());
                case 12:
                    Need(receipt == null, 3);
                    if (d.Length > 0 && d[0] == 1) Print("=== Uzávierka PLU ===\n" + string.Join("\n", Enumerable.Range(0, pluCount).Where(i => soldQty[i] != 0)
                        .Select(i => $"PLU {i + 1} {Text(plus[i] ?? EmptyPlu(), barcodeBytes, nameLen)}  {soldQty[i] / 1000m:0.###}  {Money(soldSum[i])}")));
                    Array.Clear(soldQty, 0, pluCount);
                    Array.Clear(soldSum, 0, pluCount);
                    return null;
                case 4: Need(d.Length == dpts.Length, 2); dpts = d; return null;
                case 46:
                    Need(quickModel, 66);
                    quickIncoming = (from == 0 ? new byte[0] : quickIncoming ?? new byte[0]).Concat(d).ToArray();
                    if (from == to) { Need(quickIncoming.Length == quick.Length, 2); quick = quickIncoming; }
                    return null;
                case 174: Need(quickModel, 66); return One(quick);
                case 13: Need(receipt == null && d.Length == 1, 3); Report(d[0] == 1); return null;
                case 65: Need(receipt == null, 3); Print($"=== Zásuvka otvorená {Now:dd.MM.yyyy HH:mm} ==="); return null;
                case 66:
                    Need(fp, 66);
                    Need(d.Length == 14, 2);
                    string bounds = string.Concat(d.Skip(2).Select(x => (char)('0' + x)));
                    Print($"=== Intervalová uzávierka {(d[1] == 0 ? "dátumy" : "čísla")} {bounds.Substring(0, 6)} - {bounds.Substring(6)}{(d[0] == 0 ? " podrobná" : "")} ===");
                    return null;
                case 67:
                    Need(fp, 66);
                    Need(receipt == null && d.Length == 55, 3);
                    Print($"=== {(d[0] == 0 ? "Vklad" : "Výber")} {Money(Number(d, 51, 4))} {Text(d, 25, 24)} ===");
                    return null;
                case 18: OnLine(d); return null;
                default: throw new Refused(66);
            }
        }

        static List<byte[]> One(byte[] block) => new List<byte[]> { block };

        // Records in numbered blocks of at most BlockBytes.
        static List<byte[]> Blocks(List<byte[]> records) {
            var blocks = new List<byte[]>();
            int per = records.Count == 0 ? 1 : Math.Max(1, BlockBytes / records[0].Length);
            for (int i = 0; i < records.Count; i += per)
                blocks.Add(Bytes(blocks.Count, 2).Concat(records.Skip(i).Take(per).SelectMany(r => r)).ToArray());
            return blocks;
        }

        byte[] Record(int i, bool totals, bool number) {
            var r = plus[i] ?? EmptyPlu();
            var head = number ? Bytes(i, 2) : new byte[0];
            var body = r.Take(barcodeBytes + nameLen + 9);
            var tail = totals ? Bytes(soldSum[i], 8).Concat(Bytes(soldQty[i], 4)) : new byte[0];
            return head.Concat(body).Concat(tail).Concat(r.Skip(barcodeBytes + nameLen + 9)).ToArray();
        }

        byte[] Info() {
            var b = new List<byte>();
            b.AddRange(Encoding.ASCII.GetBytes("SK ".PadRight(3) + infoName.PadRight(10) + "TER" + "A/S " + "FISKALNA".PadRight(12)));
            foreach (int v in new[] { 1234, ProtocolVersion, 8, pluCount, dptCount, vatRates.Length, nameLen, nameLen, barcodeBytes * 2, 1 }) b.AddRange(Bytes(v, 2));
            b.AddRange(Bytes(65536, 4));
            b.AddRange(Bytes(65536 - 64 * billNo, 4));
            b.AddRange(Bytes(1, 2));
            b.AddRange(Bytes(typeId, 2));
            return b.ToArray();
        }

        byte[] Flags() {
            var f = longFlags ? new byte[] { 18, 18, 47, 73, 0, 0, 1, 0, 2, 0, 9, 0, 26, 130, 0, 0, 2, 0, 0, 8, 0, 0, 0, 0, 0, 0, 0, 0 }
                              : new byte[] { 18, 18, 207, 36, 2, 0, 1, 0, 2, 0, 44, 0, 16, 0, 232, 3, 15, 0, 232, 3, 15, 0 };
            f[4] = (byte)billNo; f[5] = (byte)(billNo >> 8); f[6] = (byte)CashNo;
            return f.Concat(Encoding.ASCII.GetBytes(Now.ToString("HHmmssddMMyy"))).ToArray();
        }

        void OnLine(byte[] d) {
            int kind = d[d.Length - 1];
            Need(d.Length == nameLen + 14, 2);
            if (kind == 4) { Need(receipt == null, 3); return; }
            if (kind == 1 || kind == 2 || kind == 7) {
                if (receipt == null) { receipt = new List<long[]>(); receiptText = new List<string>(); receiptPaid = 0; }
                if (kind == 7) {
                    Need(ProtocolVersion >= 409, 66);
                    long inv = Number(d, 1, 4) * (d[0] == 1 ? -1 : 1);
                    receipt.Add(new long[] { -1, 0, inv, 1000, inv });
                    receiptText.Add($"Faktúra {Text(d, 5, nameLen - 1)}  {Money(inv)}");
                    return;
                }
                int vat = d[nameLen + 2], plu = Word(d, nameLen + 11);
                Need(VatSet(vat), 4);
                Need(plu <= pluCount, 2);
                long price = Number(d, nameLen + 3, 4), qty = Number(d, nameLen + 7, 4), amount = (price * qty + 500) / 1000 * (kind == 2 ? -1 : 1);
                receipt.Add(new long[] { plu, vat, price, kind == 2 ? -qty : qty, amount });
                receiptText.Add($"{(kind == 2 ? "Vrátenie " : "")}{Text(d, 0, nameLen)}  {qty / 1000m:0.###} x {Money(price)}  {Money(amount)} {(char)('A' + vat - 1)}");
                return;
            }
            Need(receipt != null && (kind == 3 || kind == 5), 3);
            long total = receipt.Sum(x => x[4]), value = kind == 3 ? total - receiptPaid : Number(d, 0, 4);
            receiptPaid += value;
            receiptText.Add((kind == 3 || d[4] == 0 ? "Hotovosť " : d[4] == 2 ? "Karta " : "Šek/stravenka ") + Money(value) + (d[5] == 1 ? " (cudzia mena)" : ""));
            if (kind == 5 && receiptPaid < total) return;
            billNo++;
            foreach (var l in receipt.Where(x => x[0] > 0)) {
                soldQty[l[0] - 1] += l[3];
                soldSum[l[0] - 1] += l[4];
                if (stock && plus[l[0] - 1] != null) Bytes(Number(plus[l[0] - 1], RecordLength - 4, 4) - l[3], 4).ToArray().CopyTo(plus[l[0] - 1], RecordLength - 4);
            }
            foreach (var l in receipt.Where(x => x[1] > 0)) vatDay[l[1] - 1] += l[4];
            Print($"=== Účtenka č. {billNo}  pokladňa {CashNo}  {Now:dd.MM.yyyy HH:mm} ===\n" + string.Join("\n", receiptText.Take(receipt.Count))
                + $"\nSPOLU {Money(total)}\n" + string.Join("\n", receiptText.Skip(receipt.Count)));
            receipt = null;
        }

        void Report(bool z) {
            Print($"=== {(z ? "Denná uzávierka Z č. " + (zNo + 1) : "Priebežná uzávierka X")}  {Now:dd.MM.yyyy HH:mm} ===\n"
                + string.Join("\n", Enumerable.Range(0, vatRates.Length).Where(i => VatSet(i + 1)).Select(i => $"DPH {(char)('A' + i)} {vatRates[i]:0.00}%  {Money(vatDay[i])}"))
                + $"\nSPOLU {Money(vatDay.Sum())}\nPosledná účtenka {billNo}");
            if (!z) return;
            zNo++;
            Array.Clear(vatDay, 0, vatDay.Length);
        }
    }
}
