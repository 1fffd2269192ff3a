using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using DeviceStandIns;
using Galviren.Classes;
using Galviren.Classes.Config;
using JalbeTia;
using Xunit;

namespace Tests
{
    // EmbeddedCash as a POS host calls it (run with a display: xvfb-run), on the printer stand-in over TCP.
    public class EmbeddedCashTests : IDisposable
    {
        readonly string dir = Path.Combine(Path.GetTempPath(), "ec-" + Guid.NewGuid().ToString("N"));
        readonly ConfigDriver oldConfig = GlobalGalviren.ConfigIsNull ? null : GlobalGalviren.Config;
        readonly PrinterStandIn printer;
        readonly EmbeddedCash ec = new EmbeddedCash();

        public EmbeddedCashTests() {
            Directory.CreateDirectory(dir);
            printer = new PrinterStandIn(dir + "/out.txt");
            printer.StartTcp(0);
        }

        public void Dispose() {
            ec.Dispose();
            GlobalGalviren.DisposeOutputDevices();
            GlobalGalviren.Config = oldConfig;
            GlobalGalviren.Embedded = false;
            printer.Stop();
            Directory.Delete(dir, true);
        }

        string ConfigXml => "<ConfigDriver><ConfigDevices><ConfigDevice><DeviceType>CashPrinter</DeviceType><Active>true</Active>" +
            "<Codes><string>TLAC1</string></Codes><ConfigCashPrinter><CashPrinterType>EpsonTMT20</CashPrinterType><CommType>TCPIP</CommType>" +
            $"<IpAddress>localhost</IpAddress><TcpPort>{printer.Port}</TcpPort></ConfigCashPrinter></ConfigDevice></ConfigDevices></ConfigDriver>";

        static string Bill(string doc) => $"<blocek kodZariadenia=\"TLAC1\" doklad=\"{doc}\"><polozka nazov=\"Rozok\" mnozstvo=\"4\" cena=\"0.12\" dph=\"10\" /><suma /><hotovost>1</hotovost></blocek>";

        static string Display(string doc) => $"<blocek kodZariadenia=\"TLAC1\" doklad=\"{doc}\"><prikaz text=\"{doc}\">DISPLAY_TEXT</prikaz></blocek>";

        static IEnumerable<Control> All(Control c) => c.Controls.Cast<Control>().SelectMany(All).Concat(new[] { c });

        static XElement Odpoved(string answer) => XDocument.Parse(answer).Root.Element("odpoved");

        [Fact]
        public void SendSync_AnswerHoldsTheBillNumberAndTheReceiptIsPrinted() {
            ec.Initialize(ConfigXml);
            ec.SendSync(Bill("PK-1"));
            Assert.Equal("false", Odpoved(ec.Answer).Element("chyba").Value);
            Assert.Equal("PK-1", XDocument.Parse(ec.Answer).Root.Element("doklad").Element("cislo").Value);
            for (int i = 0; i < 100 && !(File.Exists(dir + "/out.txt") && File.ReadAllText(dir + "/out.txt").Contains("PK-1")); i++) Thread.Sleep(50);
            Assert.Contains("PK-1", File.ReadAllText(dir + "/out.txt"));
        }

        [Fact]
        public void SendSync_TwelveInARow_EachPrintedAndAnsweredWithoutStalling() {
            ec.Initialize(ConfigXml);
            for (int i = 10; i < 22; i++) {
                var sw = System.Diagnostics.Stopwatch.StartNew();
                ec.SendSync(Bill("PS-" + i));
                Assert.InRange(sw.Elapsed.TotalSeconds, 0, 4);
                Assert.Equal("PS-" + i, XDocument.Parse(ec.Answer).Root.Element("doklad").Element("cislo").Value);
            }
            for (int i = 0; i < 100 && !File.ReadAllText(dir + "/out.txt").Contains("PS-21"); i++) Thread.Sleep(50);
            Assert.All(Enumerable.Range(10, 12), i => Assert.Contains("PS-" + i, File.ReadAllText(dir + "/out.txt")));
        }

        [Fact]
        public void SendSyncRightAfterSendAsyncWithProgress_BothAnsweredWithoutStallingAndNoWindowLeft() {
            var idents = new List<string>();
            ec.AsyncAnswerEvent += (ident, task, xml) => { lock (idents) idents.Add(ident); };
            ec.Initialize(ConfigXml);
            for (int i = 0; i < 40; i++) {
                ec.SendAsync(Bill("PA-" + i), true);
                var sw = System.Diagnostics.Stopwatch.StartNew();
                ec.SendSync(Bill("PY-" + i));
                Assert.InRange(sw.Elapsed.TotalSeconds, 0, 4);
                Assert.Equal("PY-" + i, XDocument.Parse(ec.Answer).Root.Element("doklad").Element("cislo").Value);
            }
            for (int i = 0; i < 100 && (idents.Count < 40 || Application.OpenForms.OfType<Tools.Windows.Forms.InnerProgressForm2>().Any()); i++) Thread.Sleep(100);
            Assert.Equal(Enumerable.Range(0, 40).Select(i => "PA-" + i), idents);
            Assert.Empty(Application.OpenForms.OfType<Tools.Windows.Forms.InnerProgressForm2>());
        }

        [Fact]
        public void SendAsync_TwoBillsAndDisplayCommands_AnswersInOrderAndTheQueuedDisplayCommandDropped() {
            var idents = new List<string>();
            ec.AsyncAnswerEvent += (ident, task, xml) => { lock (idents) idents.Add(ident); };
            ec.Initialize(ConfigXml);
            ec.SendAsync(Bill("PK-2"), true);
            ec.SendAsync(Bill("PK-3"), true);
            ec.SendAsync(Display("D1"), false);
            ec.SendAsync(Display("D2"), false);
            for (int i = 0; i < 300 && idents.Count < 3; i++) Thread.Sleep(50);
            Thread.Sleep(300);
            Assert.Equal(new[] { "PK-2", "PK-3", "D2" }, idents);
        }

        [Fact]
        public void Config_ReturnsTheConfigSavedInTheSettingsDialog() {
            ec.Initialize(ConfigXml);
            string result = null;
            var t = new Thread(() => result = ec.Config(ConfigXml));
            t.Start();
            Form form = null;
            for (int i = 0; i < 200 && form == null; i++) { Thread.Sleep(50); form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Name == "frmConfig2" && All(f).Any(c => c is Galviren.Forms.ctrlConfigDevice)); }
            form.Invoke(new Action(() => form.GetType().GetMethod("SaveSettings", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { true })));
            Assert.True(t.Join(10000));
            Assert.Equal(printer.Port.ToString(), XDocument.Parse(result).Descendants("ConfigCashPrinter").Single().Element("TcpPort").Value);
            Assert.Contains("<PomServer>", result);
            Assert.Equal(printer.Port, GlobalGalviren.Config.ConfigDevices[0].ConfigCashPrinter.TcpPort);
        }

        [Fact]
        public void TestProgress_HostGetsTheProgressEvents() {
            var logs = new List<string>();
            var infinite = new List<bool>();
            ec.ProgressLogAdd += l => { lock (logs) logs.Add(l); };
            ec.ProgressInfiniteChanged += i => { lock (infinite) infinite.Add(i); };
            ec.ProgressEventsAreRequested = true;
            ec.TestProgress();
            Assert.Contains(logs, l => l.EndsWith(": 19"));
            Assert.Contains(true, infinite);
        }

        [Fact]
        public void Dispose_LastInstanceFreesTheDevicesAndHidesTheTrayIcon() {
            ec.Initialize(ConfigXml);
            ec.SendSync(Bill("PK-4"));
            new EmbeddedCash().Dispose();
            Assert.True(GlobalGalviren.IsOutputDevicesLoaded);
            ec.Dispose();
            Assert.False(GlobalGalviren.IsOutputDevicesLoaded);
            Assert.False(GlobalGalviren.GalvirenNotifyIcon.NotifyIcon.Visible);
        }

        [Fact]
        public void Errors_SendSyncBeforeInitializeAndMalformedBill() {
            GlobalGalviren.DisposeOutputDevices();
            GlobalGalviren.Config = null;
            ec.SendSync(Bill("PK-5"));
            Assert.Equal("true", Odpoved(ec.Answer).Element("chyba").Value);
            Assert.Contains("(TLAC1)", Odpoved(ec.Answer).Element("popis").Value);

            ec.Initialize(ConfigXml);
            ec.SendSync("<blocek><polozka");
            Assert.Equal("true", Odpoved(ec.Answer).Element("chyba").Value);
            Assert.StartsWith("Účtenka nemá správny formát XML", Odpoved(ec.Answer).Element("popis").Value);
            Assert.Equal(Odpoved(ec.Answer).Element("popis").Value, ec.CashException.Message);
        }
    }
}
