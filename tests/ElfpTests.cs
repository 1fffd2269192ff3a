/*
 * Sends sales, a day report and an underpaid sale through the Elfp fiscal driver as the file
 * server passes them, with an ElfpStandIn answering over TCP or over a pty pair. Results are read
 * from the answer objects, from the text the device writes to a temp file and from its received
 * commands and bad-frame count. Each test installs a single-device config through UseTcp or Use
 * before sending. Dispose disposes the drivers, restores the saved config and embedded flag, stops
 * the device, ends the pty pair if one was started and deletes the file.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using DeviceStandIns;
using Galviren;
using Galviren.Classes;
using Galviren.Classes.Config;
using Galviren.Classes.Device.Elfp;
using Galviren.Classes.ProcessingData;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The EFox fiscal module (Elfp driver) against the ElfpStandIn, jobs sent as the file server sends them.
    /// The RS232 test needs socat and the pty ioctl shim (LD_PRELOAD=stubs/pty/ioctl-shim.so) in the test process.
    /// </summary>
    public class ElfpTests : IDisposable
    {
        // 4 x 0.10 at 10 % and 7.90 - 0.90 at 20 %: 7.40, paid 5.00 by card and 2.40 in cash
        const string Sale = "<blocek doklad=\"A1\"><polozka nazov=\"Rožok\" mnozstvo=\"4\" cena=\"0.10\" dph=\"10\" />"
            + "<polozka nazov=\"Káva\" cena=\"7.90\" dph=\"20\" zlava=\"0.90\" /><suma /><kredit>5.00</kredit><hotovost>2.40</hotovost></blocek>";

        /// <summary>
        /// The file the device writes its printed receipts and reports to, which the tests read
        /// back as text.
        /// </summary>
        readonly string outFile = Path.GetTempFileName();
        readonly ElfpStandIn device;
        readonly ConfigDriver savedConfig = GlobalGalviren.ConfigIsNull ? null : GlobalGalviren.Config;
        readonly bool savedEmbedded = GlobalGalviren.Embedded;
        /// <summary>
        /// Only the RS232 test starts a pty pair, so Dispose kills it only when it is set.
        /// </summary>
        Process ptyPair;

        public ElfpTests() { device = new ElfpStandIn(outFile); }

        public void Dispose() {
            GlobalGalviren.DisposeOutputDevices();
            GlobalGalviren.Config = savedConfig;
            GlobalGalviren.Embedded = savedEmbedded;
            device.Stop();
            if (ptyPair != null) { ptyPair.Kill(); ptyPair.WaitForExit(); }
            File.Delete(outFile);
        }

        /// <summary>
        /// Drivers from a previous config are disposed before the new single-device config is
        /// installed, so the next job uses only this device.
        /// </summary>
        void Use(ConfigFPTelbetec config) {
            GlobalGalviren.DisposeOutputDevices();
            GlobalGalviren.Embedded = true;   // no listening server here; outside embedded mode sales would be paused
            config.CheckDateTime = false;
            GlobalGalviren.Config = new ConfigDriver { ConfigDevices = new List<ConfigDevice> { new ConfigDevice { Active = true, DeviceType = DeviceType.TelbetecFP, ConfigFPTelbetec = config } } };
        }

        void UseTcp() {
            // Port 0 lets the system pick a free port, which is read back from device.Port for the
            // driver's config.
            device.StartTcp(0);
            Use(new ConfigFPTelbetec { ConnType = ElfpConnType.TCPIP, IpAddress = "127.0.0.1", TcpPort = device.Port });
        }

        /// <summary>
        /// Parses the XML into a Bill and sends it as a FileServer job; the returned Bill carries
        /// the answers.
        /// </summary>
        static Bill Send(string xml) {
            return GlobalGalviren.ServerManager.SendXml(new XmlTask { Bill = Bill.BillFromXml(xml), SourceServerType = ListeningServerType.FileServer });
        }

        [Fact]
        public void SaleOverTcp_PrintedWithBothRatesAndPayments_NumberAnswered() {
            UseTcp();
            var answer = Send(Sale).ReturnedAnswerCollection.Single();
            Assert.False(answer.IsError, answer.Message);
            // A fresh device numbers its first receipt 1.
            Assert.Equal(1, answer.BillNo);
            string printed = File.ReadAllText(outFile);
            Assert.Matches(@"SPOLU +7\.40", printed);
            // 4 × 0.10 = 0.40 at 10 % splits into base 0.40 / 1.10 ≈ 0.36 and tax 0.04.
            Assert.Matches(@"DPH 10%  základ 0\.36 +daň 0\.04", printed);
            // 7.90 − 0.90 = 7.00 at 20 % splits into base 7.00 / 1.20 ≈ 5.83 and tax 1.17; with
            // 0.40 this gives the 7.40 total.
            Assert.Matches(@"DPH 20%  základ 5\.83 +daň 1\.17", printed);
            Assert.Matches(@"Platobná karta +5\.00\s+Hotovosť +2\.40", printed);
        }

        [Fact]
        public void SaleOverRs232Pty_FramedLink_ConsecutiveNumbersAndEveryFrameAccepted() {
            // Unique names keep parallel or repeated runs from sharing pty links.
            string a = Path.Combine(Path.GetTempPath(), "elfp-" + Guid.NewGuid().ToString("N")), b = a + "-dev";
            ptyPair = PtyPair.Start(7, a, b);
            device.StartRs232(b);
            Use(new ConfigFPTelbetec { ConnType = ElfpConnType.RS232, Port = 7, Speed = 115200 });

            // An error answer contributes its message in place of a number, so a failed sale shows
            // its reason in the assert's output.
            var numbers = new[] { Send(Sale), Send(Sale) }.Select(x => x.ReturnedAnswerCollection.Single()).Select(x => x.IsError ? x.Message : x.BillNo.ToString());
            Assert.Equal(new[] { "1", "2" }, numbers);
            Assert.Contains("DOKLAD č. 2", File.ReadAllText(outFile));

            // a long sale: each frame's checksum is accepted, also one that holds the byte 170
            string items = string.Concat(Enumerable.Range(1, 40).Select(i => $"<polozka nazov=\"Tovar {i}\" cena=\"0.{i:00}\" dph=\"20\" />"));
            // The 40 prices 0.01 … 0.40 add up to 0.01 × 820 = 8.20, exactly the cash paid.
            var answer = Send("<blocek>" + items + "<suma /><hotovost>8.20</hotovost></blocek>").ReturnedAnswerCollection.Single();
            Assert.False(answer.IsError, answer.Message);
            // BadFrames counts frames the device rejected; zero means every checksum in the three
            // sales was accepted.
            Assert.Equal(0, device.BadFrames);
        }

        [Fact]
        public void SaleOverTcp_PrinterSlowerThanTheTimeout_CloseSentOnce() {
            device.SlowCommand = "CLOSERECEIPT";
            // The device holds CLOSERECEIPT for 1000 ms while every read timeout is 400 ms with no
            // per-item allowance, so the driver times out before the answer comes.
            device.SlowDelay = 1000;
            device.StartTcp(0);
            Use(new ConfigFPTelbetec { ConnType = ElfpConnType.TCPIP, IpAddress = "127.0.0.1", TcpPort = device.Port,
                DotReadTimeout = 400, DotReadTimeoutForPrint = 400, DotReadTimeoutPerItem = 0,
                TermoReadTimeout = 400, TermoReadTimeoutForPrint = 400, TermoReadTimeoutPerItem = 0 });
            Send(Sale);
            Thread.Sleep(1500);   // let a repeated command, if any, reach the device
            // Exactly one close must arrive; a retry after the timeout would show up as a second
            // entry.
            Assert.Single(device.Received, x => x.StartsWith("CLOSERECEIPT"));
        }

        [Fact]
        public void DayReport_TotalsOfTheBillsSent() {
            UseTcp();
            Send(Sale);
            // The second sale is paid 10.00 in cash with 2.60 change, so its net cash is 7.40.
            Send(Sale.Replace("<kredit>5.00</kredit><hotovost>2.40</hotovost>", "<hotovost>10.00</hotovost><vydavok>2.60</vydavok>"));
            var answer = Send("<blocek><prikaz>UZAVIERKA_Z</prikaz></blocek>").ReturnedAnswerCollection.Single();
            Assert.False(answer.IsError, answer.Message);
            // The report's answer carries number 1.
            Assert.Equal(1, answer.BillNo);
            // Only the text after the report heading is checked, so the receipts printed before it
            // cannot match the patterns.
            string report = File.ReadAllText(outFile).Split(new[] { "DENNÁ UZÁVIERKA" }, StringSplitOptions.None)[1];
            Assert.Contains("Dokladov: 2", report);
            // Two sales of 0.40 at 10 % give 0.80, and two of 7.00 at 20 % give 14.00, so the
            // total is 14.80.
            Assert.Matches(@"Obrat DPH 10% +0\.80", report);
            Assert.Matches(@"Obrat DPH 20% +14\.00", report);
            Assert.Matches(@"Obrat spolu +14\.80", report);
            // Cash is 2.40 from the first sale plus 7.40 net from the second, which is 9.80; the
            // card paid only the first sale's 5.00.
            Assert.Matches(@"Hotovosť +9\.80\s+Platobná karta +5\.00", report);
        }

        [Fact]
        public void PaymentsShortOfTotal_DevicesRefusalIsTheAnswer() {
            UseTcp();
            // Card 5.00 plus cash 2.00 is 7.00, short of the 7.40 total.
            var answer = Send(Sale.Replace("2.40", "2.00")).ReturnedAnswerCollection.Single();
            Assert.True(answer.IsError);
            Assert.Contains("Platby 7.00 nepokrývajú sumu dokladu 7.40", answer.Message);
            // The next full sale still gets number 1, so the refused sale used up no receipt
            // number.
            Assert.Equal(1, Send(Sale).ReturnedAnswerCollection.Single().BillNo);
        }
    }
}
