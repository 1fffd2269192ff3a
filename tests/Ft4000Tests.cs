/*
 * Drives the FM4000 fiscal printer driver end to end over a linked pty. The constructor starts the
 * pty pair for COM243 and the Ft4000StandIn on its B side, which writes each printed document to
 * out.txt. It then switches to embedded mode and installs a one-device configuration. Each test
 * sends its XML through the shared ServerManager as a file-server task, so the driver reads the
 * global state set here. Dispose puts back the saved configuration and embedded flag before it
 * stops the device and the pty and deletes the per-test temp folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using DeviceStandIns;
using FMTelralix;
using Galviren;
using Galviren.Classes;
using Galviren.Classes.Config;
using Galviren.Classes.ProcessingData;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Telralix FT4000 (FM4000Comm) on a pty against the Ft4000StandIn, as the file server sends bills and commands.
    /// Needs socat and LD_PRELOAD=stubs/pty/ioctl-shim.so in the test process.
    /// </summary>
    public class Ft4000Tests : IDisposable
    {
        const int Com = 243;
        readonly string dir = Path.Combine(Path.GetTempPath(), "ft4-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Read as the instance is built, before the constructor replaces it, so Dispose can
        /// restore whatever was set before this test, or null when no configuration existed.
        /// </summary>
        readonly ConfigDriver savedConfig = GlobalGalviren.ConfigIsNull ? null : GlobalGalviren.Config;
        readonly bool savedEmbedded = GlobalGalviren.Embedded;
        readonly Process pty;
        readonly Ft4000StandIn device;

        public Ft4000Tests() {
            Directory.CreateDirectory(dir);
            pty = PtyPair.Start(Com, dir + "/A", dir + "/B");
            device = new Ft4000StandIn(dir + "/out.txt");
            device.StartSerial(dir + "/B");
            GlobalGalviren.Embedded = true;   // no listening server here; outside embedded mode sales would be paused
            GlobalGalviren.Config = new ConfigDriver { ConfigDevices = new List<ConfigDevice> { new ConfigDevice {
                Active = true, DeviceType = DeviceType.FM4000, ConfigFMTelralix = new ConfigFMTelralix { Port = Com, ControlFreeJournal = false } } } };
            GlobalGalviren.DisposeOutputDevices();   // none left over from another test
        }

        public void Dispose() {
            // The drivers built from this test's configuration are dropped before the saved
            // configuration comes back, so none of them outlives the test.
            GlobalGalviren.DisposeOutputDevices();
            GlobalGalviren.Config = savedConfig;
            GlobalGalviren.Embedded = savedEmbedded;
            device.Stop();
            pty.Kill();
            pty.WaitForExit();
            // PtyPair.Start set this variable to the A side; clearing it stops a later test from
            // opening a pty path that no longer exists.
            Environment.SetEnvironmentVariable("GALVIREN_COM" + Com, null);
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// Wraps body in a blocek element and sends it as a file-server task. Single throws when a
        /// body yields no answer or several answers, so every body sent here must produce exactly
        /// one.
        /// </summary>
        static odpoved Send(string body) =>
            GlobalGalviren.ServerManager.SendXml(new XmlTask { Bill = Bill.BillFromXml($"<blocek>{body}</blocek>"), SourceServerType = ListeningServerType.FileServer })
                .ReturnedAnswerCollection.Single();

        [Fact]
        public void Bill_ThenCopyByDateAndNumber_BothPrinted_CopyMarked() {
            var sale = Send("<polozka nazov=\"Rožok\" mnozstvo=\"4\" cena=\"0.10\" dph=\"10\"/><text pismo=\"1\">Ďakujeme ^_^</text><suma/><hotovost>1</hotovost>");
            Assert.False(sale.IsError, sale.Message);
            Assert.Equal(1, sale.BillNo);
            // The argument reads 1, then today's local date as yyyy-MM-dd, then bill number 1,
            // which matches the sale just printed.
            var copy = Send($"<prikaz>TLAC_DOKLADU_1_{DateTime.Now:yyyy-MM-dd}_1</prikaz>");
            Assert.False(copy.IsError, copy.Message);
            // Documents in out.txt are separated by a line of 40 equals signs. Splitting on it and
            // dropping empty pieces leaves one string per document, so a length of 2 means the
            // sale and its copy.
            var docs = File.ReadAllText(dir + "/out.txt").Split(new[] { new string('=', 40) + "\n" }, StringSplitOptions.RemoveEmptyEntries);
            Assert.Equal(2, docs.Length);
            // Traces the sale: 4 x 0.10 gives the 0.40 line, cash 1.00 minus 0.40 gives change
            // 0.60, the text element is expected with the [8] prefix, and the document ends with
            // bill number 1.
            Assert.Matches(@"^FISKÁLNY DOKLAD\nRožok\n  4 x 0\.10 +0\.40 10%\n\[8\] Ďakujeme \^_\^\n(.*\n)*Hotovosť +1\.00\nVydané +0\.60\n(.*\n)*Doklad č\. 1 ", docs[0]);
            // The copy must be the sale byte for byte, with only the KÓPIA header line added in
            // front.
            Assert.Equal("*** KÓPIA ***\n" + docs[0], docs[1]);
        }

        [Fact]
        public void CopyDocumentWithMalformedArgument_AnswerReportsFormatError() {
            var answer = Send("<prikaz>TLAC_DOKLADU_1_nie-datum_1</prikaz>");
            Assert.True(answer.IsError);
            // The expected text comes from the same resource format string, filled with the raw
            // command, so the test follows any wording change in the resource.
            Assert.Equal(string.Format(Galviren.Properties.Resources.CommandPrintCopyDocumentArgumentFormatError, "TLAC_DOKLADU_1_nie-datum_1"), answer.Message);
        }
    }
}
