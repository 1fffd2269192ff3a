// Stand-in for a serial 2x20 customer display (VFD-650 or Standard/Bixolon; no display on these machines).
// Reads a pty, keeps its two lines of 20 characters and, after each change, writes them to <out-file> (two text lines).
// It applies the protocol of Galviren's Display driver: FF clears both lines (cursor to 1); ESC @ does the same;
// US '$' x y moves the cursor to column x (1..20) of line y (1..2); a byte from 0x20 is a character (cp1250) at the
// cursor, which moves on (after position 40 back to 1); ESC 'S' n stores both lines in layer n ('1'..'3');
// ESC 'D' l m runs the demo: the layers of mask l ('1'..'7', bit 0 = layer 1) are shown one after another every 2 s
// until the next byte comes (mode m, '1'..'3', is kept and logged, not drawn). Other control bytes are ignored.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

namespace DeviceStandIns
{
    public class DisplayStandIn
    {
        const int Width = 20, Size = 40;
        static readonly Encoding Cp1250 = Encoding.GetEncoding(1250);
        readonly string outFile;
        readonly object sync = new object();
        readonly List<byte> pending = new List<byte>();
        readonly char[] screen = new string(' ', Size).ToCharArray();
        readonly string[] layers = { new string(' ', Size), new string(' ', Size), new string(' ', Size) };
        int cursor;
        Timer demo;
        List<int> demoLayers;
        int demoStep;
        FileStream stream;
        bool stopped;

        public DisplayStandIn(string outFile) { this.outFile = outFile; }

        public int DemoMode { get; private set; }

        public string[] Lines { get { lock (sync) return new[] { new string(screen, 0, Width), new string(screen, Width, Width) }; } }

        public void StartSerial(string ptyPath) {
            stream = Link.Open(ptyPath, FileAccess.ReadWrite);
            Link.Run(() => {
                var buf = new byte[1024];
                int n;
                while ((n = stream.Read(buf, 0, buf.Length)) > 0) Feed(buf, n);
            });
        }

        public void Stop() {
            lock (sync) { StopDemo(); stopped = true; }
            stream?.Dispose();
        }

        public void Feed(byte[] data, int count) {
            lock (sync) {
                if (stopped) return;
                StopDemo();
                pending.AddRange(data.Take(count));
                int p = 0, need;
                while (p < pending.Count && (need = Length(p)) > 0 && p + need <= pending.Count) {
                    Apply(pending.Skip(p).Take(need).ToArray());
                    p += need;
                }
                pending.RemoveRange(0, p);
                Save();
            }
        }

        static int Length(byte first, byte second) =>
            first == 0x1F ? (second == '$' ? 4 : 2) : first == 0x1B ? (second == 'D' ? 4 : second == 'S' ? 3 : 2) : 1;

        int Length(int p) => pending[p] != 0x1F && pending[p] != 0x1B ? 1 : p + 1 < pending.Count ? Length(pending[p], pending[p + 1]) : -1;

        void Apply(byte[] c) {
            if (c[0] == 0x0C || c[0] == 0x1B && c[1] == '@') { Array.Copy(new string(' ', Size).ToCharArray(), screen, Size); cursor = 0; }
            else if (c[0] == 0x1F && c[1] == '$') cursor = (Math.Min(Math.Max((int)c[3], 1), 2) - 1) * Width + Math.Min(Math.Max((int)c[2], 1), Width) - 1;
            else if (c[0] == 0x1B && c[1] == 'S' && c[2] >= '1' && c[2] <= '3') layers[c[2] - '1'] = new string(screen);
            else if (c[0] == 0x1B && c[1] == 'D') StartDemo(c[2] - '0', c[3] - '0');
            else if (c[0] >= 0x20) { screen[cursor] = Cp1250.GetChars(c)[0]; cursor = (cursor + 1) % Size; }
        }

        void StartDemo(int mask, int mode) {
            demoLayers = Enumerable.Range(0, 3).Where(i => (mask & (1 << i)) != 0).ToList();
            DemoMode = mode;
            Console.WriteLine("display demo: layers " + string.Join(",", demoLayers.Select(i => i + 1)) + ", mode " + mode);
            if (demoLayers.Count == 0) return;
            demoStep = 0;
            ShowLayer();
            if (demoLayers.Count > 1) demo = new Timer(_ => { lock (sync) { if (demo == null) return; demoStep++; ShowLayer(); Save(); } }, null, 2000, 2000);
        }

        void ShowLayer() { layers[demoLayers[demoStep % demoLayers.Count]].CopyTo(0, screen, 0, Size); }

        void StopDemo() { demo?.Dispose(); demo = null; }

        void Save() { File.WriteAllText(outFile, new string(screen, 0, Width) + "\n" + new string(screen, Width, Width) + "\n", new UTF8Encoding(false)); }
    }
}
