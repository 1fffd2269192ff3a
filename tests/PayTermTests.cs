/*
 * Tests card payments through the PayTermEcr and PayTermEcrTB drivers. Pay builds a fresh
 * PayTermStandIn for each call, which can be made busy, stopped or to reply in odd ways. It
 * connects the terminal over TCP or over a pty pair as COM8, installs a single-device
 * configuration with code PT, and sends a PAY command through ServerManager.SendXml. The tests
 * then check the chyba flag and the payData attributes: result code, authorization code, card
 * number and slip text. Dispose stops the last terminal and pty and restores the configuration.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml.Linq;
using DeviceStandIns;
using Galviren;
using Galviren.Classes;
using Galviren.Classes.Config;
using Galviren.Classes.Device.PayTermEcr;
using Galviren.Classes.ProcessingData;
using Xunit;

namespace Tests
{
    public class PayTermTests : IDisposable
    {
        /// <summary>
        /// Captured before any test changes the global configuration, so Dispose can put it back.
        /// </summary>
        readonly ConfigDriver oldConfig = GlobalGalviren.ConfigIsNull ? null : GlobalGalviren.Config;
        PayTermStandIn terminal;
        Process ptyPair;

        public void Dispose() {
            terminal?.Stop();
            if (ptyPair != null) { ptyPair.Kill(); ptyPair.WaitForExit(); }
            GlobalGalviren.DisposeOutputDevices();
            GlobalGalviren.Config = oldConfig;
        }

        // Runs a PAY command file through ServerManager.SendXml on the configured terminal (TCP, or RS232 on a pty as COM8);
        // returns the answer's payData.
        XElement Pay(DeviceType type, string amount, bool tatraBanka = false, bool busy = false, bool stopped = false, Action<PayTermStandIn> setup = null, bool serial = false) {
            // One test may call Pay several times. The previous terminal is stopped here, and
            // Dispose stops only the last one.
            terminal?.Stop();
            terminal = new PayTermStandIn(tatraBanka) { Busy = busy, Delay = 300, Log = System.IO.TextWriter.Null };
            // setup runs before the terminal starts, so options such as SplitDelay, EmptyField or
            // LastPageWithoutN are in force from its first reply.
            setup?.Invoke(terminal);
            // The same object is passed as both ConfigPayTermEcr and ConfigPayTermEcrTB below, so
            // one set of settings serves whichever device type the test picks.
            var pt = new ConfigPayTermEcr { ReadCustomerText = true };
            if (serial) {
                // A unique temp name per call keeps pty paths from different calls or runs apart;
                // b is the device side.
                string a = Path.Combine(Path.GetTempPath(), "payterm-" + Guid.NewGuid().ToString("N")), b = a + "-dev";
                ptyPair = PtyPair.Start(8, a, b);
                terminal.StartSerial(b);
                pt.CommunicationType = PtcCommType.RS232;
                pt.Port = 8;
            } else {
                // Port 0 lets the terminal choose a free port, which is read back through
                // terminal.Port.
                terminal.StartTcp(0);
                pt.IpAddress = "127.0.0.1";
                pt.TcpPort = terminal.Port;
            }
            // With stopped set, the terminal is started and then stopped before the driver is
            // configured. The driver then finds the configured address with nothing answering,
            // which the declined test expects to be reported as "neodpovedalo".
            if (stopped) terminal.Stop();
            // Drops the driver built for the previous call's terminal, so this call's
            // configuration is read afresh.
            GlobalGalviren.DisposeOutputDevices();
            GlobalGalviren.Config = new ConfigDriver { ConfigDevices = new List<ConfigDevice> { new ConfigDevice {
                DeviceType = type, Active = true, Codes = new List<string> { "PT" }, ConfigPayTermEcr = pt, ConfigPayTermEcrTB = pt } } };
            var bill = Bill.BillFromXml($"<blocek kodZariadenia=\"PT\"><prikaz>PAY<payData pay_mod=\"1\" suma=\"{amount}\"/></prikaz></blocek>");
            bill = GlobalGalviren.ServerManager.SendXml(new XmlTask { Bill = bill });
            // Turns the answers into an XML document and returns its first odpoved element.
            return XDocument.Parse(bill.ReturnedAnswerCollection.GetString(bill)).Root.Element("odpoved");
        }

        [Theory]
        [InlineData(DeviceType.PayTermEcr, false)]
        [InlineData(DeviceType.PayTermEcrTB, true)]
        public void Pay25_ApprovedWithCodeCardAndSlip(DeviceType type, bool tatraBanka) {
            var answer = Pay(type, "25.00", tatraBanka);
            var pay = answer.Element("payData");
            Assert.Equal("false", answer.Element("chyba").Value);
            Assert.Equal("0", (string)pay.Attribute("odpoved"));
            Assert.Matches("^[0-9]{6}$", (string)pay.Attribute("autorizacny_kod"));
            // The card number is expected to end in 0119.
            Assert.EndsWith("0119", (string)pay.Attribute("karta_cislo"));
            Assert.Contains("Suma: 25.00 EUR", (string)pay.Attribute("text"));
            Assert.Contains("SCHVÁLENÉ", (string)pay.Attribute("text"));
            // Unconfirmed must be zero after an approved payment.
            Assert.Equal(0, terminal.Unconfirmed);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void Pay25_RepliesArriveInPieces_ApprovedWithCodeAndSlip(bool serial) {
            var answer = Pay(DeviceType.PayTermEcr, "25.00", setup: t => t.SplitDelay = 100, serial: serial);
            var pay = answer.Element("payData");
            Assert.Equal("false", answer.Element("chyba").Value);
            Assert.Matches("^[0-9]{6}$", (string)pay.Attribute("autorizacny_kod"));
            Assert.Contains("Suma: 25.00 EUR", (string)pay.Attribute("text"));
            Assert.Contains("SCHVÁLENÉ", (string)pay.Attribute("text"));
        }

        [Fact]
        public void Pay25_EmptyFieldInTheReply_ApprovedWithCodeAndSlip() {
            var answer = Pay(DeviceType.PayTermEcr, "25.00", setup: t => t.EmptyField = true);
            var pay = answer.Element("payData");
            Assert.Equal("false", answer.Element("chyba").Value);
            Assert.Equal("0", (string)pay.Attribute("odpoved"));
            Assert.Matches("^[0-9]{6}$", (string)pay.Attribute("autorizacny_kod"));
            Assert.EndsWith("0119", (string)pay.Attribute("karta_cislo"));
            Assert.Contains("SCHVÁLENÉ", (string)pay.Attribute("text"));
        }

        [Fact]
        public void Pay25_LastSlipPageWithoutN_SlipReadOnceAndPaymentEnds() {
            XElement answer = null;
            // Runs Pay on a worker with a 20-second bound. If the driver kept requesting the slip,
            // the test fails with the stated message instead of hanging the run.
            var job = Task.Run(() => answer = Pay(DeviceType.PayTermEcr, "25.00", setup: t => t.LastPageWithoutN = true));
            Assert.True(job.Wait(TimeSpan.FromSeconds(20)), "the slip was requested again and again");
            string text = (string)answer.Element("payData").Attribute("text");
            // Exactly one amount line proves that the slip pages were read only once.
            Assert.Single(Regex.Matches(text, "Suma: 25.00 EUR").Cast<Match>());
            Assert.Contains("SCHVÁLENÉ", text);
        }

        [Fact]
        public void DeclinedBusyAndStopped_AnswerReportsTheError() {
            // In this test the amount 25.13 is expected to be declined with result code 1, while
            // 25.00 is approved elsewhere.
            var declined = Pay(DeviceType.PayTermEcr, "25.13");
            Assert.Equal("1", (string)declined.Element("payData").Attribute("odpoved"));
            Assert.Contains("Zamietnuté bankou", declined.Element("popis").Value);
            var busy = Pay(DeviceType.PayTermEcr, "25.00", busy: true);
            // The positional true is tatraBanka, matching the PayTermEcrTB type.
            var stopped = Pay(DeviceType.PayTermEcrTB, "25.00", true, stopped: true);
            Assert.All(new[] { declined, busy, stopped }, a => Assert.Equal("true", a.Element("chyba").Value));
            Assert.Contains("nie je pripravené", busy.Element("popis").Value);
            Assert.Contains("neodpovedalo", stopped.Element("popis").Value);
        }
    }
}
