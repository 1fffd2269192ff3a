/*
 * Tests the FiskalPRO driver (SK printer with terminal) and the PayFiskalPRO driver (CZ terminal)
 * against one FiskalProStandIn on a local TCP port. Each test's Send installs a fresh
 * single-device config through Use, runs the XML as a file-server job and parses the answer text
 * into its odpoved elements. Checks use those answers, the device's Received command list and the
 * text it prints to a temp file. Received accumulates over a whole test, so later asserts also see
 * earlier jobs' commands. Dispose restores the saved config and embedded flag, stops the device
 * and deletes the file.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using DeviceStandIns;
using Galviren;
using Galviren.Classes;
using Galviren.Classes.Config;
using Galviren.Classes.Device.FiskalPRO;
using Galviren.Classes.ProcessingData;
using Xunit;

namespace Tests
{
    /// <summary>
    /// FiskalPRO (SK fiscal printer with its terminal) and PayFiskalPRO (CZ terminal) against the FiskalProStandIn over TCP.
    /// </summary>
    public class FiskalProTests : IDisposable
    {
        /// <summary>
        /// {0} is the coffee's price and {1} the card payment; with 0.40 of rolls, 7.90 gives the
        /// 8.30 paid and 2.73 gives 3.13.
        /// </summary>
        const string Sale = "<blocek doklad=\"A7\"><polozka nazov=\"Rožok\" mnozstvo=\"4\" cena=\"0.10\" dph=\"10\" />"
            + "<polozka nazov=\"Káva\" cena=\"{0}\" dph=\"20\" /><suma /><kredit>{1}</kredit></blocek>";

        readonly string outFile = Path.GetTempFileName();
        readonly FiskalProStandIn device;
        readonly ConfigDriver savedConfig = GlobalGalviren.ConfigIsNull ? null : GlobalGalviren.Config;
        readonly bool savedEmbedded = GlobalGalviren.Embedded;

        public FiskalProTests() {
            // Delay = 100 is set on the device before it starts listening.
            device = new FiskalProStandIn(outFile) { Delay = 100 };
            device.StartTcp(0);
        }

        public void Dispose() {
            GlobalGalviren.DisposeOutputDevices();
            GlobalGalviren.Config = savedConfig;
            GlobalGalviren.Embedded = savedEmbedded;
            device.Stop();
            File.Delete(outFile);
        }

        // Runs a bill or command file through ServerManager.SendXml as the file server does; returns the answers.
        List<XElement> Send(string xml, DeviceType type = DeviceType.FiskalPRO, FiskalPROProtocol protocol = FiskalPROProtocol.Native, Action<ConfigFiskalPRO> setup = null) {
            // Use is called on every send, so each job gets newly built drivers.
            Use(type, protocol, setup);
            var bill = GlobalGalviren.ServerManager.SendXml(new XmlTask { Bill = Bill.BillFromXml(xml), SourceServerType = ListeningServerType.FileServer });
            // The answers are turned into their XML text and parsed, so tests read the same
            // elements a client of the file server would.
            return XDocument.Parse(bill.ReturnedAnswerCollection.GetString(bill)).Root.Elements("odpoved").ToList();
        }

        void Use(DeviceType type, FiskalPROProtocol protocol, Action<ConfigFiskalPRO> setup = null) {
            GlobalGalviren.DisposeOutputDevices();
            GlobalGalviren.Embedded = true;   // no listening server here; outside embedded mode sales would be paused
            // setup runs after these defaults, so a test can override any of them, such as the
            // timeouts.
            var config = new ConfigFiskalPRO { IpAddress = "127.0.0.1", TcpPort = device.Port, UsePayTerminal = true, AppProtocol = protocol };
            setup?.Invoke(config);
            GlobalGalviren.Config = new ConfigDriver { ConfigDevices = new List<ConfigDevice> { new ConfigDevice {
                // Only a FiskalPRO device gets the built config in ConfigFiskalPRO; a PayFiskalPRO
                // device gets an empty one there, and ConfigPayFiskalPRO always holds the built
                // config.
                DeviceType = type, Active = true, ConfigFiskalPRO = type == DeviceType.FiskalPRO ? config : new ConfigFiskalPRO(), ConfigPayFiskalPRO = config } } };
        }

        [Fact]
        public void SkSalePaidByTerminal_PaymentThenBill_AnswerHasNumberAndApproval() {
            var answer = Send(string.Format(Sale, "7.90", "8.30")).Single();
            Assert.Equal("false", answer.Element("chyba").Value);
            Assert.Equal("1", answer.Element("cisloUctenky").Value);
            var pay = answer.Element("payData");
            Assert.Equal("0", (string)pay.Attribute("odpoved"));
            Assert.Matches("^[0-9]{6}$", (string)pay.Attribute("autorizacny_kod"));
            var commands = device.Received.Select(x => x.Split(';')[0]).ToList();
            // The card payment has to be made before the receipt is printed.
            Assert.True(commands.IndexOf("KARTA") < commands.IndexOf("DOKLAD"));
            Assert.Contains(device.Received, x => x.StartsWith("KARTA;1;8.30;"));
            // The authorisation code in the answer must be the one printed on the receipt, and the
            // total must equal the 8.30 paid.
            Assert.Matches(@"Účtenka č\. 1 [^\n]*\n[^=]*Káva  1   7\.90 20%\n[^=]*Platba 2: 8\.30 \(autorizácia " + (string)pay.Attribute("autorizacny_kod") + @"\)\nSPOLU: 8\.30", File.ReadAllText(outFile));
        }

        [Fact]
        public void SkSaleInCash_ChangeNotAPaymentNoPaymentIsCash_TextAfterSumLast() {
            Send("<blocek><polozka nazov=\"Káva\" cena=\"6.86\" dph=\"20\" /><suma /><hotovost>7.00</hotovost><vydavok>0.14</vydavok><text>Ďakujeme</text></blocek>");
            Send("<blocek><polozka nazov=\"Čaj\" cena=\"4.35\" dph=\"20\" /></blocek>");
            // 7.00 is the cash paid, the 0.14 change is printed after the total and not as a
            // payment, and the text element comes last.
            Assert.Contains("Platba 0: 7.00\nSPOLU: 6.86\nVydané: 0.14\nĎakujeme\n", File.ReadAllText(outFile));
            // A bill with no payment is printed as paid in full in cash (type 0).
            Assert.Contains("Platba 0: 4.35\nSPOLU: 4.35\n", File.ReadAllText(outFile));
        }

        [Theory]
        [InlineData("UZAVIERKA_X", "", "UZAVIERKA_X")]
        [InlineData("UZAVIERKA_Z", "", "UZAVIERKA_Z;1")]
        [InlineData("DUPLICITNY_EXPORT", "", "KOPIA")]
        [InlineData("NASTAV_CAS;2030-01-31 10:00", "", "CAS;20300131100000")]
        [InlineData("OTVOR_ZASUVKU", "", "ZASUVKA;1")]
        [InlineData("POSLEDNE_CISLO_DOKLADU", "", "STAV")]
        [InlineData("DISPLAY_TEXT", " text=\"Dobrý deň\"", "DISPLEJ;1;Dobrý deň")]
        [InlineData("STAV_ZURNALU", "", "ZURNAL")]
        [InlineData("INTERVALOVA_UZAVIERKA;D;01.01.2020;31.01.2020;1", "", "UZAVIERKA_I;D;20200101;20200131;1")]
        [InlineData("VKLAD_HOTOVOSTI", " suma=\"20.50\" text=\"Vklad\"", "VKLAD;20.50;Vklad;0")]
        [InlineData("VYBER_HOTOVOSTI", " suma=\"5\" text=\"Výber\"", "VYBER;5;Výber;0")]
        [InlineData("ALARM_POTVRD", "", "KONTROLA")]
        public void SkCommand_ReachesTheDevice_AnswerOk(string command, string attributes, string deviceCommand) {
            // A sale is made first so that receipt number 1 exists for the number query.
            Send(string.Format(Sale, "7.90", "8.30"));
            var answer = Send($"<blocek><prikaz{attributes}>{command}</prikaz></blocek>").Single();
            Assert.True(answer.Element("chyba").Value == "false", answer.Element("popis").Value);
            // Received holds whole commands, so the expected one must match an entry exactly; for
            // example 2030-01-31 10:00 becomes CAS;20300131100000.
            Assert.Contains(deviceCommand, device.Received);
            if (command == "POSLEDNE_CISLO_DOKLADU") Assert.Equal("1", answer.Element("cisloUctenky").Value);
        }

        [Fact]
        public void SkTestModeState_ReadFromTheDevice() {
            device.TestMode = true;
            // No driver exists before a job is sent.
            Send("<blocek><prikaz>POSLEDNE_CISLO_DOKLADU</prikaz></blocek>");   // the state is read from the driver a job has made
            Assert.True(GlobalGalviren.OutputDevices.Single().GetTestModeState());
        }

        [Theory]
        [InlineData(1, "12.50", "0")]
        [InlineData(1, "3.13", "1")]
        [InlineData(3, "12.50", "0")]
        public void CzPay_EpsonLineMode_ResultInTheAnswer(int payMode, string amount, string result) {
            var answer = Send($"<blocek><prikaz>PAY<payData pay_mod=\"{payMode}\" suma=\"{amount}\"/></prikaz></blocek>", DeviceType.PayFiskalPRO, FiskalPROProtocol.EPSON).Single();
            var pay = answer.Element("payData");
            Assert.Equal(result, (string)pay.Attribute("odpoved"));
            // The terminal must be asked for exactly the requested mode and amount.
            Assert.Contains(device.Received, x => x.StartsWith($"KARTA;{payMode};{amount};"));
            if (result == "0") {
                Assert.Equal("false", answer.Element("chyba").Value);
                Assert.Equal("************0119", (string)pay.Attribute("karta_cislo"));
                Assert.Matches("^[0-9]{6}$", (string)pay.Attribute("autorizacny_kod"));
            } else {
                Assert.Equal("true", answer.Element("chyba").Value);
                // In this theory the device declines 3.13 and approves 12.50.
                Assert.Contains("Zamietnuté bankou", answer.Element("popis").Value);
            }
        }

        [Fact]
        public void CzTerminal_DeviceCheck_AsksNoPrinterState() {
            // Only the config is installed; no job is sent before the check.
            Use(DeviceType.PayFiskalPRO, FiskalPROProtocol.EPSON);
            GlobalGalviren.OutputDevices[0].TestDeviceReady();
            Assert.Contains(device.Received, x => x.StartsWith("INFO"));
            // A terminal has no printer, so its check must ask for INFO and never for STAV.
            Assert.DoesNotContain(device.Received, x => x.StartsWith("STAV"));
        }

        [Fact]
        public void SkSale_PrinterSlowerThanTheTimeout_CloseSentOnce() {
            // KONIEC is delayed 1000 ms while both timeouts are 400 ms, so the driver times out
            // waiting for its answer.
            device.SlowCommand = "KONIEC";
            device.SlowDelay = 1000;
            Send("<blocek><polozka nazov=\"Káva\" cena=\"6.86\" dph=\"20\" /><suma /><hotovost>7.00</hotovost></blocek>",
                setup: c => { c.ReadTimeout = 400; c.PrintTimeout = 400; });
            Thread.Sleep(1500);   // let a repeated command, if any, reach the device
            Assert.Single(device.Received, x => x.StartsWith("KONIEC"));
        }

        [Fact]
        public void WrongXorAndDeclinedCard_JobEndsWithTheError() {
            device.BadXor = true;
            var pay = Send("<blocek><prikaz>PAY<payData pay_mod=\"1\" suma=\"12.50\"/></prikaz></blocek>", DeviceType.PayFiskalPRO).Single();
            Assert.Equal("true", pay.Element("chyba").Value);
            // The driver reports the rejected checksum as error 902 in both the payData attribute
            // and the description.
            Assert.Equal("902", (string)pay.Element("payData").Attribute("x-error-no"));
            Assert.Contains("902", pay.Element("popis").Value);
            var sale = Send(string.Format(Sale, "7.90", "8.30")).Single();
            Assert.Equal("true", sale.Element("chyba").Value);
            // With the same bad checksum the card step of a sale fails too, and the sale ends with
            // that error.
            Assert.Contains("902", sale.Element("popis").Value);

            device.BadXor = false;
            // 2.73 + 0.40 = 3.13, the amount the device declines.
            var declined = Send(string.Format(Sale, "2.73", "3.13")).Single();
            Assert.Equal("true", declined.Element("chyba").Value);
            Assert.Equal("1", (string)declined.Element("payData").Attribute("odpoved"));
            // Neither failed sale reached the receipt step, since Received covers every job in
            // this test.
            Assert.DoesNotContain(device.Received, x => x.StartsWith("DOKLAD"));
        }
    }
}
