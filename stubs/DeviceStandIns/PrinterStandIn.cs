// Stand-in for an ESC/POS receipt printer (no printer on these machines).
// Listens on TCP 127.0.0.1:<port> and/or reads a pty (serial), answers the status queries DLE EOT n
// as a ready printer does (0x12; with PaperOut n=4 also sets bits 5+6, with CoverOpen n=2 bit 2), and appends what it receives to a text file a person can read:
// printable text in the code table last chosen by ESC t n (Epson numbering; cp1250 until then), the
// commands in brackets, e.g. [ESC p 0 20 150] for a drawer pulse.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace DeviceStandIns
{
    public class PrinterStandIn
    {
        readonly string outFile;
        readonly object sync = new object();
        TcpListener listener;
        volatile bool running;
        public volatile bool PaperOut, CoverOpen;

        public PrinterStandIn(string outFile) { this.outFile = outFile; }

        public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

        public void StartTcp(int port) {
            running = true;
            listener = Link.Listen(port, s => Serve(s));
        }

        public void StartSerial(string ptyPath) {
            running = true;
            Link.Run(() => { using (var fs = Link.Open(ptyPath, FileAccess.ReadWrite)) Serve(fs); });
        }

        public void Stop() { lock (sync) running = false; listener?.Stop(); }

        void Serve(Stream s) {
            var parser = new EscPosParser();
            var buf = new byte[4096];
            int n;
            while (running && (n = s.Read(buf, 0, buf.Length)) > 0) {
                string text;
                List<int> queries;
                lock (sync) {
                    if (!running) break;
                    text = parser.Feed(buf, n, out queries);
                    File.AppendAllText(outFile, text, new UTF8Encoding(false));
                }
                foreach (var q in queries) { s.WriteByte((byte)(0x12 | (q == 4 && PaperOut ? 0x60 : 0) | (q == 2 && CoverOpen ? 0x04 : 0))); s.Flush(); }
            }
        }
    }

    /// <summary>Turns an ESC/POS byte stream into readable text; reports the DLE EOT status queries.</summary>
    public class EscPosParser
    {
        // ESC t n: Epson code table number -> code page
        static readonly Dictionary<int, int> Tables = new Dictionary<int, int> { { 0, 437 }, { 2, 850 }, { 5, 865 }, { 16, 1252 }, { 17, 866 }, { 18, 852 }, { 19, 858 }, { 34, 855 }, { 45, 1250 }, { 46, 1251 } };
        Encoding text = Encoding.GetEncoding(1250);
        readonly List<byte> pending = new List<byte>();

        // number of argument bytes after ESC x / GS x
        static int EscArgs(byte c) => "t!EM-adJa3R{VG".IndexOf((char)c) >= 0 ? 1 : c == 'p' ? 3 : c == '$' ? 2 : 0;
        static int GsArgs(byte c) => "!hwHfVBaL".IndexOf((char)c) >= 0 ? 1 : 0;

        public string Feed(byte[] data, int count, out List<int> statusQueries) {
            for (int i = 0; i < count; i++) pending.Add(data[i]);
            statusQueries = new List<int>();
            var sb = new StringBuilder();
            int p = 0;
            while (p < pending.Count) {
                int need = Complete(p);
                if (need < 0) break;
                byte b = pending[p];
                if (b == 0x10 && pending[p + 1] == 0x04) statusQueries.Add(pending[p + 2]);
                else if (b == 0x1B && pending[p + 1] == 't' && Tables.ContainsKey(pending[p + 2])) {
                    text = Encoding.GetEncoding(Tables[pending[p + 2]]);
                    sb.Append("[ESC t ").Append(pending[p + 2]).Append(']');
                }
                else if (b == 0x1B || b == 0x1D || (b == 0x5E && need > 1)) {
                    sb.Append('[').Append(b == 0x1B ? "ESC" : b == 0x1D ? "GS" : "^");
                    sb.Append(' ').Append((char)pending[p + 1]);
                    for (int k = p + 2; k < p + need; k++) sb.Append(' ').Append(pending[k]);
                    sb.Append(']');
                } else if (b == '\n') sb.Append('\n');
                else if (b >= 0x20) sb.Append(text.GetString(new[] { b }));
                else if (b != '\r') sb.Append("[").Append(b.ToString("X2")).Append("]");
                p += need;
            }
            pending.RemoveRange(0, p);
            return sb.ToString();
        }

        // length of the item that starts at p, or -1 if it is not complete yet
        int Complete(int p) {
            int left = pending.Count - p;
            byte b = pending[p];
            if (b == 0x10) return left >= 3 && pending[p + 1] == 0x04 ? 3 : left >= 3 ? 1 : -1;
            if (b != 0x1B && b != 0x1D) return 1;
            if (left < 2) return -1;
            byte c = pending[p + 1];
            if (b == 0x1D && c == 'k') {                 // GS k m data NUL
                for (int k = p + 3; k < pending.Count; k++) if (pending[k] == 0) return k - p + 1;
                return -1;
            }
            if (b == 0x1D && c == '(') {                 // GS ( x pL pH data
                if (left < 5) return -1;
                int len = 5 + pending[p + 3] + pending[p + 4] * 256;
                return left >= len ? len : -1;
            }
            int n = 2 + (b == 0x1B ? EscArgs(c) : GsArgs(c));
            return left >= n ? n : -1;
        }
    }
}
