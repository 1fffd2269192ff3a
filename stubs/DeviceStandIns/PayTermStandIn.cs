// Stand-in for a bank card payment terminal with the ECR protocol of the ČSOB and Tatra banka terminals
// (no terminal on these machines). Listens on TCP 127.0.0.1:<port> and/or serves a pty (serial).
// Frame: STX payload ETX LRC (LRC = XOR of payload and ETX); fields are separated by FS (0x1C).
//   ENQ -> ACK when ready; NAK while busy (a payment in progress, or Busy set / --busy).
//   "S<cents>[FS I<uid>][FS C<card>][FS s<ref>]" (debit) or "R<cents>" (refund, cancel) -> ACK at once, then after
//   Delay ms the result frame: <0 approved|1 declined> FS I<transaction no> FS C<card>=<expiry> FS D<terminal id>
//   [FS A<approval code> FS P<Y>] FS B<brand> [FS R<code>] FS L<terminal text> FS T<bank text>.
//   "P" FS "v" <c|m> -> the slip of the last transaction, a page a frame: p<text> FS N<Y: another page follows|N>.
//   A frame with a wrong LRC gets NAK; a NAK from the host repeats the last frame.
// RULE: an amount whose cents are 13 (e.g. 25.13) is declined by the bank (code 05); every other amount is approved.
// Tatra banka (--tb): the host must ACK every frame the terminal sends; an unacknowledged one counts in Unconfirmed.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace DeviceStandIns
{
    public class PayTermStandIn
    {
        const byte STX = 2, ETX = 3, ENQ = 5, ACK = 6, NAK = 0x15, FS = 0x1C;
        const string TerminalId = "TST00042";
        static readonly Encoding Cp1250 = Encoding.GetEncoding(1250);
        readonly object sync = new object();
        TcpListener listener;
        volatile bool running;
        int inProgress, transactionNo;
        List<string> slipPages = new List<string>();
        int slipPage;

        public PayTermStandIn(bool tatraBanka) { TatraBanka = tatraBanka; }

        public bool TatraBanka { get; }
        public bool Busy { get; set; }
        public int Delay { get; set; } = 500;
        /// <summary>The result frame and each slip page carry an empty field (two FS in a row).</summary>
        public bool EmptyField { get; set; }
        /// <summary>The last slip page has no N field (only N=Y marks that another page follows).</summary>
        public bool LastPageWithoutN { get; set; }
        /// <summary>When above 0, each frame goes out in four pieces (STX, half the payload, the rest with ETX, LRC), this many ms apart.</summary>
        public int SplitDelay { get; set; }
        public int Unconfirmed { get; private set; }
        public TextWriter Log { get; set; } = Console.Out;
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

        void Serve(Stream input, Stream s) {
            var frame = new List<byte>();
            byte[] last = null, awaitingAck = null;
            bool inFrame = false, lrcNext = false;
            int b;
            try {
                while (running && (b = input.ReadByte()) >= 0) {
                    if (awaitingAck != null && b != NAK) {
                        if (b != ACK) Unconfirmed++;
                        Log.WriteLine(b == ACK ? "ECR ACK" : "ECR did not confirm the frame");
                        awaitingAck = null;
                        if (b == ACK) continue;
                    }
                    if (lrcNext) {
                        lrcNext = inFrame = false;
                        byte lrc = 0;
                        foreach (var x in frame) lrc ^= x;
                        if (lrc != b) { s.WriteByte(NAK); s.Flush(); continue; }
                        string payload = Cp1250.GetString(frame.ToArray(), 0, frame.Count - 1);
                        Log.WriteLine("ECR -> " + payload.Replace((char)FS, '|'));
                        string answer = Handle(payload, s);
                        if (answer == null) continue;
                        last = Frame(answer);
                        Log.WriteLine("ECR <- " + answer.Replace((char)FS, '|'));
                        Write(s, last);
                        if (TatraBanka) awaitingAck = last;
                    } else if (inFrame) {
                        frame.Add((byte)b);
                        lrcNext = b == ETX;
                    } else if (b == STX) {
                        inFrame = true;
                        frame.Clear();
                    } else if (b == ENQ) {
                        s.WriteByte(Busy || inProgress > 0 ? NAK : ACK);
                        s.Flush();
                    } else if (b == NAK && last != null) {
                        Write(s, last);
                    }
                }
            } catch (IOException) { } catch (ObjectDisposedException) { } catch (ArgumentNullException) { }
            if (awaitingAck != null) Unconfirmed++;
        }

        void Write(Stream s, byte[] frame) {
            int half = frame.Length / 2;
            var pieces = SplitDelay > 0 ? new[] { 0, 1, half, frame.Length - 1, frame.Length } : new[] { 0, frame.Length };
            for (int i = 0; i + 1 < pieces.Length; i++) {
                if (i > 0) Thread.Sleep(SplitDelay);
                s.Write(frame, pieces[i], pieces[i + 1] - pieces[i]);
                s.Flush();
            }
        }

        // the answer frame's payload, or null when only a control byte is due
        string Handle(string payload, Stream s) {
            char fs = (char)FS;
            var fields = payload.Split(fs);
            char cmd = payload.FirstOrDefault();
            if (cmd == 'S' || cmd == 'R') {
                long cents;
                if (!long.TryParse(fields[0].Substring(1), out cents)) { s.WriteByte(NAK); s.Flush(); return null; }
                s.WriteByte(ACK);
                s.Flush();
                string card = fields.Where(f => f.StartsWith("C")).Select(f => f.Substring(1)).FirstOrDefault() ?? "4761739001010119";
                Interlocked.Increment(ref inProgress);
                try { Thread.Sleep(Delay); } finally { Interlocked.Decrement(ref inProgress); }
                return Pay(cmd == 'S', cents, card);
            } else if (cmd == 'P') {
                List<string> pages;
                int page;
                lock (sync) {
                    pages = slipPages;
                    page = slipPage;
                    slipPage = page + 1 < pages.Count ? page + 1 : 0;
                }
                bool more = page + 1 < pages.Count;
                return "p" + (pages.Count > 0 ? pages[page] : " ") + (EmptyField ? fs.ToString() : "")
                    + (more ? fs + "NY" : LastPageWithoutN ? "" : fs + "NN");
            }
            s.WriteByte(NAK);
            s.Flush();
            return null;
        }

        string Pay(bool debit, long cents, string card) {
            char fs = (char)FS;
            bool approved = cents % 100 != 13;
            string masked = new string('*', Math.Max(card.Length - 4, 0)) + card.Substring(Math.Max(card.Length - 4, 0));
            var now = DateTime.Now;
            string amount = (cents / 100m).ToString("0.00", System.Globalization.CultureInfo.InvariantCulture);
            string no, code, answer;
            lock (sync) {
                no = (++transactionNo).ToString("000000");
                code = approved ? ((transactionNo * 7919 + now.Minute * 131) % 900000 + 100000).ToString() : null;
                var lines = new List<string> { "PLATOBNÝ TERMINÁL " + TerminalId, now.ToString("dd.MM.yyyy HH:mm:ss"), debit ? "PREDAJ" : "VRÁTENIE",
                    "VISA " + masked, "Suma: " + amount + " EUR", "Transakcia: " + no };
                lines.Add(approved ? "Autorizačný kód: " + code : "Kód odmietnutia: 05");
                lines.Add(approved ? "SCHVÁLENÉ" : "ZAMIETNUTÉ");
                slipPages = Enumerable.Range(0, (lines.Count + 3) / 4).Select(i => string.Concat(lines.Skip(i * 4).Take(4).Select(l => l + "\r\n"))).ToList();
                slipPage = 0;
            }
            answer = (approved ? "0" : "1") + fs + "I" + no + fs + "C" + masked + "=" + now.AddYears(3).ToString("yyMM") + fs + "D" + TerminalId
                + (EmptyField ? fs.ToString() : "");
            if (approved) answer += fs + "A" + code + fs + "PY";
            answer += fs + "BVISA" + (approved ? "" : fs + "R05") + fs + "L" + (approved ? "SCHVALENE" : "ZAMIETNUTE")
                + fs + "T" + (approved ? "Transakcia schválená" : "Zamietnuté bankou: nepovolená transakcia");
            return answer;
        }

        static byte[] Frame(string payload) {
            var data = new List<byte>(Cp1250.GetBytes(payload)) { ETX };
            byte lrc = 0;
            foreach (var x in data) lrc ^= x;
            data.Insert(0, STX);
            data.Add(lrc);
            return data.ToArray();
        }
    }
}
