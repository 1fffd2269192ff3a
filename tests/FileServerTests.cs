/*
 * Runs the file server end to end. Bill and command files are written in windows-1250 into a
 * per-test working folder, and the servers are started through ServerManager.LoadNewConfig. The
 * test then checks what a PrinterStandIn on a local TCP port printed, the answer files written
 * beside the jobs and the folders the jobs were moved to. Each test has its own folder tree,
 * printer and ConfigDriver with one cash printer coded TLAC1. Dispose reloads the servers with the
 * second flag false, disposes the drivers, restores the global config and config file name, stops
 * the printer and deletes the tree.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using DeviceStandIns;
using Galviren;
using Galviren.Classes;
using Galviren.Classes.Config;
using Galviren.Classes.Device.CashPrinter;
using Xunit;

namespace Tests
{
    // The working folder path: files are dropped, then the servers are started as after a config change
    // (ServerManager.LoadNewConfig); the file server's start scans the files already there.
    public class FileServerTests : IDisposable
    {
        static readonly Encoding Cp1250 = Encoding.GetEncoding(1250);
        readonly string dir = Path.Combine(Path.GetTempPath(), "fsrv-" + Guid.NewGuid().ToString("N"));
        readonly ConfigDriver oldConfig = GlobalGalviren.ConfigIsNull ? null : GlobalGalviren.Config;
        readonly string oldRawName = ConfigDriver.ConfigFileRawName;
        /// <summary>
        /// Records what it prints to printer.txt, which Printed reads back.
        /// </summary>
        readonly PrinterStandIn printer;

        public FileServerTests() {
            Directory.CreateDirectory(dir + "/work");
            printer = new PrinterStandIn(dir + "/printer.txt");
            printer.StartTcp(0);
            GlobalGalviren.Config = new ConfigDriver {
                FileServer = true, WorkingFolderPath = dir + "/work", SuccessfulFolderPath = dir + "/ok", FailedFolderPath = dir + "/failed",
                ConfigDevices = new List<ConfigDevice> { new ConfigDevice { DeviceType = DeviceType.CashPrinter, Active = true, Codes = { "TLAC1" },
                    ConfigCashPrinter = new CashPrinterConfig { CommType = CashPrinterCommType.TCPIP, IpAddress = "127.0.0.1", TcpPort = printer.Port, OpenDrawerAfterPrint = true } } } };
            // Drivers made under another test's config are dropped so the first job here builds
            // them from this config.
            GlobalGalviren.DisposeOutputDevices();   // none left over from another test
        }

        public void Dispose() {
            GlobalGalviren.ServerManager.LoadNewConfig(false, false);
            GlobalGalviren.DisposeOutputDevices();
            GlobalGalviren.Config = oldConfig;
            ConfigDriver.ConfigFileRawName = oldRawName;
            printer.Stop();
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// The XML declaration and the bytes must agree on windows-1250, so names such as Rožok
        /// arrive intact.
        /// </summary>
        void Drop(string name, string body) =>
            File.WriteAllText(Path.Combine(dir, "work", name), "<?xml version=\"1.0\" encoding=\"windows-1250\"?>\n" + body, Cp1250);

        void RunServer() {
            GlobalGalviren.ServerManager.LoadNewConfig(false, true);
            // The start scans the files already in the folder; 500 ms gives those jobs time to
            // finish before the asserts.
            Thread.Sleep(500);
        }

        /// <summary>
        /// Answer files are read in windows-1250, the same encoding the jobs are written in.
        /// </summary>
        XElement Answer(string name) => XElement.Parse(File.ReadAllText(Path.Combine(dir, "work", name), Cp1250));

        /// <summary>
        /// An empty string when nothing reached the printer, so the asserts fail on the content and
        /// not on a missing file.
        /// </summary>
        string Printed => File.Exists(dir + "/printer.txt") ? File.ReadAllText(dir + "/printer.txt") : "";

        /// <summary>
        /// Searches the folder and its subfolders; Single fails unless exactly one file name starts
        /// with the bill's name, so a job moved twice or not at all fails the test.
        /// </summary>
        static string Moved(string folder, string bill) => Directory.GetFiles(folder, "*", SearchOption.AllDirectories).Select(Path.GetFileName).Single(x => x.StartsWith(bill));

        [Fact]
        public void Bill_PrintedOnceWithCopy_AnsweredAndMovedToSuccess() {
            Drop("blocek[1].xout", "<blocek kodZariadenia=\"TLAC1\" doklad=\"PK-1\" mena=\"EUR\" kopie=\"1\">" +
                "<polozka nazov=\"Rožok\" mnozstvo=\"4\" jednotka=\"ks\" cena=\"0.12\" dph=\"10\" />" +
                "<polozka nazov=\"Mlieko\" mnozstvo=\"2\" cena=\"1.09\" dph=\"10\" zlavaPercent=\"10\" />" +
                "<polozka nazov=\"Káva zrnková\" cena=\"7.90\" dph=\"20\" /><suma text=\"SPOLU\" /><kredit>5.00</kredit><hotovost>5.00</hotovost></blocek>");
            RunServer();

            // 4 × 0.12 = 0.48, 2 × 1.09 = 2.18 less 10 % ≈ 1.96, plus 7.90 gives 10.34. It appears
            // twice because kopie="1" adds one copy to the original.
            Assert.Equal(2, Regex.Matches(Printed, "SPOLU +10[.,]34 EUR").Count);
            Assert.Matches("Káva zrnková +7[.,]90 20%", Printed);
            Assert.Contains("[ESC i][ESC p 0 20 150]", Printed);
            XElement answer = Answer("blocek[1].xin");
            Assert.Equal("PK-1", (string)answer.Element("doklad").Element("cislo"));
            Assert.Equal("false", (string)answer.Element("odpoved").Element("chyba"));
            // The moved file keeps the job name followed by a dash and a suffix.
            Assert.StartsWith("blocek[1].xout-", Moved(dir + "/ok", "blocek[1]"));
            Assert.False(File.Exists(dir + "/work/blocek[1].xout"));
        }

        [Fact]
        public void TimerModeWithoutFileWatcher_BillPrintedAndAnswered() {
            // Clearing FileWatcher leaves the scan timer as the only way the file is found.
            GlobalGalviren.Config.FileWatcher = false;
            Drop("blocek[1].xout", "<blocek kodZariadenia=\"TLAC1\"><polozka nazov=\"Rožok\" cena=\"0.12\" dph=\"10\" /><suma /><hotovost>1</hotovost></blocek>");
            GlobalGalviren.ServerManager.LoadNewConfig(false, true);
            // the scan timer ticks through this thread's messages
            for (int i = 0; i < 100 && !File.Exists(Path.Combine(dir, "work", "blocek[1].xin")); i++) { Application.DoEvents(); Thread.Sleep(50); }
            Assert.Equal("false", (string)Answer("blocek[1].xin").Element("odpoved").Element("chyba"));
            Assert.Matches("Rožok +0[.,]12", Printed);
        }

        [Fact]
        public void EmptyBill_UnknownDevice_PrinterDown_ErrorAnswersAndFailedFolder() {
            // With the printer stopped before any job, the connection for the third bill is
            // refused, while the first two fail on their own content.
            printer.Stop();
            Drop("blocek[1].xout", "<blocek kodZariadenia=\"TLAC1\"><suma /><hotovost>5</hotovost></blocek>");
            Drop("blocek[2].xout", "<blocek kodZariadenia=\"XXX\"><polozka nazov=\"A\" cena=\"1\" dph=\"20\" /></blocek>");
            Drop("blocek[3].xout", "<blocek kodZariadenia=\"TLAC1\"><polozka nazov=\"A\" cena=\"1\" dph=\"20\" /></blocek>");
            RunServer();

            var errors = new[] { 1, 2, 3 }.Select(i => Answer($"blocek[{i}].xin").Element("odpoved")).ToList();
            Assert.All(errors, x => Assert.Equal("true", (string)x.Element("chyba")));
            Assert.Contains("Účtenka je prázdna", (string)errors[0].Element("popis"));
            // The unknown device code appears in brackets in the error text.
            Assert.Contains("(XXX)", (string)errors[1].Element("popis"));
            Assert.Contains("refused", (string)errors[2].Element("popis"));
            // Moved throws unless exactly one matching file is in the failed folder, so each job
            // must have been moved there once.
            Assert.All(new[] { 1, 2, 3 }, i => Moved(dir + "/failed", $"blocek[{i}]"));
            // After three failed jobs the first server must still be listening.
            Assert.True(GlobalGalviren.ServerManager.AllServers.First().IsLisening);
        }

        [Fact]
        public void CommandFiles_DrawerPulseAndReadyStateFile() {
            Drop("drawer.xcmd", "<blocek kodZariadenia=\"TLAC1\"><prikaz>OTVOR_ZASUVKU</prikaz></blocek>");
            Drop("state.xcmd", "<blocek kodZariadenia=\"TLAC1\"><prikaz>KONTROLA_STAVU</prikaz></blocek>");
            RunServer();

            // Only the drawer command reached the printer; the state check printed nothing.
            Assert.Equal("[ESC p 0 20 150]", Printed);
            XElement state = Answer("state.xstt").Element("stav");
            // The state file reports the server and device as ready, with no error.
            Assert.Equal(new[] { "true", "true", "false" }, new[] { "server", "zariadenie", "chyba" }.Select(x => (string)state.Element(x)));
            Assert.Equal("false", (string)Answer("drawer.xin").Element("odpoved").Element("chyba"));
        }

        [Fact]
        public void BillWithItsCommandFile_RunTogether_OneAnswerFile_BothMoved() {
            Drop("blocek[30].xout", "<blocek kodZariadenia=\"TLAC1\"><polozka nazov=\"A\" cena=\"1\" dph=\"20\" /><suma /></blocek>");
            // Sharing the base name blocek[30] makes the command file run with the bill.
            Drop("blocek[30].xcmd", "<blocek kodZariadenia=\"TLAC1\"><prikaz predPredajom=\"true\">KONTROLA_STAVU</prikaz><prikaz>KONTROLA_STAVU</prikaz></blocek>");
            RunServer();

            // One answer file covers both files, in the order the predPredajom command, then the
            // sale (PREDAJ), then the plain command.
            Assert.Equal(new[] { "KONTROLA_STAVU", "PREDAJ", "KONTROLA_STAVU" }, Answer("blocek[30].xin").Elements("odpoved").Select(x => (string)x.Element("prikaz")));
            Assert.StartsWith("blocek[30].xcmd-", Moved(dir + "/ok", "blocek[30].xcmd"));
        }

        [Fact]
        public void CommandDroppedWhileSettingsAreOpen_AnsweredOnlyAfterTheyAreSaved() {
            // The config is saved to a temp file so that the settings dialog's save does not touch
            // the real one.
            ConfigDriver.ConfigFileRawName = dir + "/config.xml";
            // Without a printer type the dialog would not save this printer, and the server would
            // have no TLAC1 after the save.
            GlobalGalviren.Config.ConfigDevices[0].ConfigCashPrinter.CashPrinterType = CashPrinterType.EpsonTMT20;   // the dialog saves no printer without it
            GlobalGalviren.Config.Save();
            RunServer();
            bool answeredWhileOpen = true;
            int ticks = 0;
            using (var timer = new System.Windows.Forms.Timer { Interval = 100 }) {
                // The ticks run while ChangeSettings keeps this thread's message loop going. The
                // first tick drops the command, and the twentieth, about 2 s later, records
                // whether it was answered and then saves through frmConfig2's private
                // SaveSettings.
                timer.Tick += (s, e) => {
                    if (++ticks == 1) Drop("state.xcmd", "<blocek kodZariadenia=\"TLAC1\"><prikaz>KONTROLA_STAVU</prikaz></blocek>");
                    if (ticks != 20) return;
                    answeredWhileOpen = File.Exists(dir + "/work/state.xstt");
                    Form form = Application.OpenForms.Cast<Form>().Single(f => f.Name == "frmConfig2");
                    form.GetType().GetMethod("SaveSettings", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { true });
                };
                timer.Start();
                GlobalGalviren.ServerManager.ChangeSettings(null, null);
            }
            // Gives the server time to answer the command once the settings are saved.
            Thread.Sleep(500);
            Assert.False(answeredWhileOpen);
            Assert.True(File.Exists(dir + "/work/state.xstt"));
        }
    }
}
