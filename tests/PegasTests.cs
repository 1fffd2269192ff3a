/*
 * Runs the Pegas FM06 driver through the real file server. The constructor starts a pty pair for
 * COM41 and the PegasStandIn on its B side, which appends printed output to printed.txt. Drop
 * installs a file-server configuration watching the work folder the first time it is called. It
 * then writes a request in code page 1250 and polls for the matching .xin answer. Tests read the
 * printout through Printed and the device's state through the PegasStandIn. Dispose kills the pty,
 * stops the device, reloads with servers stopped, drops devices, restores the configuration and
 * deletes the folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using DeviceStandIns;
using Galviren;
using Galviren.Classes;
using Galviren.Classes.Config;
using Galviren.Classes.Device.Pegas;
using Xunit;

namespace Tests
{
    // The Pegas FM06 stand-in on a pty; Mono opens the program's side only with stubs/pty/ioctl-shim.so in LD_PRELOAD.
    public class PegasTests : IDisposable
    {
        const int Port = 41;
        /// <summary>
        /// Format slot {0} takes payments and text. Totals: Rožok 4 x 0.12 = 0.48; Mlieko 2 x 1.09
        /// = 2.18, less 10% (0.218, printed as 0.22) = 1.96; Káva 7.90. That makes 10.34, so 5.00
        /// credit plus 6.00 cash leaves change 0.66.
        /// </summary>
        const string Sale = "<blocek kodZariadenia=\"FP\" doklad=\"D1\"><polozka nazov=\"Rožok\" mnozstvo=\"4\" cena=\"0.12\" dph=\"10\"/>" +
            "<polozka nazov=\"Mlieko\" mnozstvo=\"2\" cena=\"1.09\" dph=\"10\" zlavaPercent=\"10\"/><polozka nazov=\"Káva\" cena=\"7.90\" dph=\"20\"/>{0}</blocek>";
        readonly string dir = Path.Combine(Path.GetTempPath(), "pegas-" + Guid.NewGuid().ToString("N"));
        readonly ConfigDriver oldConfig = GlobalGalviren.ConfigIsNull ? null : GlobalGalviren.Config;
        /// <summary>
        /// One instance is shared by every device this class builds: the file-server configuration,
        /// and the PegasFM06 objects made directly in the settings test. A change such as SaleMode
        /// made before the first Drop is therefore what the driver uses.
        /// </summary>
        readonly ConfigPegasFM06 config = new ConfigPegasFM06 { Port = Port, ReadTimeout = 1000 };
        readonly Process pty;
        readonly PegasStandIn pegas;

        public PegasTests() {
            Directory.CreateDirectory(Path.Combine(dir, "work"));
            pty = PtyPair.Start(Port, dir + "/A", dir + "/B");
            pegas = new PegasStandIn(dir + "/printed.txt");
            // If the serial side fails, the constructor throws and xUnit never calls Dispose.
            // Calling it here kills the pty and removes the folder before the exception is
            // rethrown.
            try { pegas.StartSerial(dir + "/B"); } catch { Dispose(); throw; }
        }

        public void Dispose() {
            pty.Kill();
            pegas.Stop();
            GlobalGalviren.ServerManager.LoadNewConfig(false, false);
            GlobalGalviren.DisposeOutputDevices();
            GlobalGalviren.Config = oldConfig;
            Directory.Delete(dir, true);
        }

        string Printed => File.ReadAllText(dir + "/printed.txt");

        // Drops a bill (.xout) or command file (.xcmd) into the working folder of the running file server; returns the answers.
        List<XElement> Drop(string name, string xml) {
            // The configuration is replaced only when it does not already watch this test's work
            // folder. Later drops in the same test reuse the running file server.
            if (GlobalGalviren.ConfigIsNull || GlobalGalviren.Config.WorkingFolderPath != dir + "/work") {
                GlobalGalviren.Config = new ConfigDriver { FileServer = true, WorkingFolderPath = dir + "/work", SuccessfulFolderPath = dir, FailedFolderPath = dir,
                    ConfigDevices = new List<ConfigDevice> { new ConfigDevice { DeviceType = DeviceType.PegasFM06, Active = true, Codes = new List<string> { "FP" }, ConfigPegasFM06 = config } } };
                GlobalGalviren.ServerManager.LoadNewConfig(false, true);
            }
            // The request and the answer both use code page 1250, so the accented item and message
            // text survive the trip.
            File.WriteAllText(Path.Combine(dir, "work", name), xml, Encoding.GetEncoding(1250));
            string answer = Path.Combine(dir, "work", Path.ChangeExtension(name, ".xin"));
            // Tries up to 300 times, sleeping 100 ms after each failure, about 30 seconds in all.
            // A missing or half-written answer file fails to parse, and the exception is swallowed
            // until a full document appears.
            for (int i = 0; i < 300; i++, Thread.Sleep(100))
                try { return XDocument.Parse(File.ReadAllText(answer, Encoding.GetEncoding(1250))).Root.Elements("odpoved").ToList(); } catch (Exception) { }
            throw new TimeoutException("no answer to " + name);
        }

        [Fact]
        public void SaleOfThreeItemsAndDayReport_PrintedWithBillNumber() {
            // With credit 5.00 and cash 6.00 against 10.34, the sale must print change 0.66 and
            // get bill number 1.
            var sale = Drop("blocek[1].xout", string.Format(Sale, "<suma/><kredit>5.00</kredit><hotovost>6.00</hotovost><vydavok>0.66</vydavok><text>Ďakujeme</text>")).Single();
            Assert.Equal("false", sale.Element("chyba").Value);
            Assert.Equal("1", sale.Element("cisloUctenky").Value);
            var z = Drop("z.xcmd", "<blocek kodZariadenia=\"FP\"><prikaz>UZAVIERKA_Z</prikaz></blocek>").Single();
            Assert.Equal("false", z.Element("chyba").Value);
            Assert.Contains("FISKÁLNY DOKLAD č. 1\nRožok", Printed);
            // The 10% discount on Mlieko, 2.18 x 0.10 rounded to 0.22, printed under the 10% rate.
            Assert.Contains("  Aplikovaná zľava         -0.22 10%", Printed);
            Assert.Matches("Vydané +0.66\n(DPH .*\n)+Ďakujeme\nDoklad č. 1 ", Printed);
            Assert.Contains("DENNÁ UZÁVIERKA č. 1", Printed);
            // The day report turnover must equal the bill total of 10.34.
            Assert.Contains("Obrat                          10.34\n", Printed);
        }

        [Fact]
        public void Commands_ReportsCopyDrawerCashDisplayJournalTime() {
            Drop("blocek[1].xout", string.Format(Sale, ""));
            // Two hours ahead of the computer clock; the last assertion checks the device reports
            // this time after NASTAV_CAS.
            var later = DateTime.Now.AddHours(2);
            // Eleven commands, answered in order. Index 3 is POSLEDNE_CISLO_DOKLADU, which must
            // return bill 1 from the earlier sale, and index 7 is STAV_ZURNALU.
            var answers = Drop("c.xcmd", "<blocek kodZariadenia=\"FP\"><prikaz>UZAVIERKA_X</prikaz><prikaz>DUPLICITNY_EXPORT</prikaz><prikaz>OTVOR_ZASUVKU</prikaz>" +
                "<prikaz>POSLEDNE_CISLO_DOKLADU</prikaz><prikaz suma=\"10\" text=\"Vklad\">VKLAD_HOTOVOSTI</prikaz><prikaz suma=\"4\" text=\"Výber\">VYBER_HOTOVOSTI</prikaz>" +
                "<prikaz text=\"VITAJTE\">DISPLAY_TEXT</prikaz><prikaz>STAV_ZURNALU</prikaz><prikaz>INTERVALOVA_UZAVIERKA;C;1;1;1</prikaz>" +
                $"<prikaz>ALARM_POTVRD</prikaz><prikaz>NASTAV_CAS;{later:dd.MM.yyyy HH:mm}</prikaz></blocek>");
            Assert.Equal(11, answers.Count);
            Assert.All(answers, a => Assert.Equal("false", a.Element("chyba").Value));
            Assert.Equal("1", answers[3].Element("cisloUctenky").Value);
            Assert.Equal("100", answers[7].Element("textovyZurnal").Value);
            foreach (var text in new[] { "PRIEBEŽNÁ UZÁVIERKA (X)", "*** KÓPIA ***\nFISKÁLNY DOKLAD č. 1", "VKLAD", "VÝBER", "INTERVALOVÁ UZÁVIERKA", "Doklad č. 1 " })
                Assert.Contains(text, Printed);
            // "VITAJTE" has 7 characters, so with 13 spaces the display line begins with 20
            // characters.
            Assert.StartsWith("VITAJTE" + new string(' ', 13), pegas.DisplayText);
            Assert.StartsWith("OK;" + later.ToString("dd.MM.yyyy HH:mm"), pegas.Answer("STATUS"));
        }

        [Fact]
        public void NonFiscalMode_BillPrintedAsTextWithNotValidMark() {
            // Set on the shared configuration before the first Drop, so the driver loaded by Drop
            // runs in non-fiscal mode.
            config.SaleMode = PegasSaleMode.NoFiscal;
            Assert.Equal("false", Drop("blocek[1].xout", string.Format(Sale, "")).Single().Element("chyba").Value);
            Assert.Contains("NEFISKÁLNY DOKLAD\nRožok", Printed);
            Assert.Contains("\nNEPLATNÝ DOKLAD\n", Printed);
            // The device's bill counter stays 0, because a non-fiscal print uses no fiscal number.
            Assert.Equal(0, pegas.BillNo);
        }

        [Fact]
        public void SettingsPage_TestReadsVersionAndTemplatePrints_StoppedDeviceDoesNotAnswer() {
            // Builds the driver directly, as the settings page does, without the file server.
            var device = new PegasFM06(config);
            Assert.True(device.TestDevice());
            Assert.Equal("Pegas FM06 protokol 1.0", device.ProtocolAndFirmwareVersion);
            device.PrintTextFormats();
            // Closes the port this driver opened before the device is stopped and a second
            // PegasFM06 is built on the same configuration.
            device.SerialPort.ClosePort(false);
            Assert.Contains("[15] 15. Nefiškálny text", Printed);
            pegas.Stop();
            // Once the device is stopped, TestDevice must throw a MessageException saying the
            // device does not answer.
            var e = Assert.Throws<MessageException>(() => new PegasFM06(config).TestDevice());
            Assert.Contains("neodpovedá", e.Message);
        }

        [Fact]
        public void Refusals_PaymentsNotMatchingCashOutOverDrawerClockOff() {
            // Cash of 5.00 is less than the 10.34 total, so the driver must refuse the bill.
            var paid = Drop("blocek[1].xout", string.Format(Sale, "<hotovost>5.00</hotovost>")).Single();
            Assert.Contains("nezodpovedajú sume dokladu", paid.Element("popis").Value);
            // No sale has gone through, so a 4.00 withdrawal must be refused for lack of cash.
            var cashOut = Drop("c.xcmd", "<blocek kodZariadenia=\"FP\"><prikaz suma=\"4\" text=\"Výber\">VYBER_HOTOVOSTI</prikaz></blocek>").Single();
            Assert.Contains("nie je dosť peňazí", cashOut.Element("popis").Value);
            // Moves the device clock three hours ahead of the computer, which the next sale must
            // refuse.
            pegas.Answer("TIME;" + DateTime.Now.AddHours(3).ToString("dd.MM.yyyy HH:mm:ss"));
            var late = Drop("blocek[2].xout", string.Format(Sale, "")).Single();
            Assert.Equal("true", late.Element("chyba").Value);
            Assert.Contains("sa líši od času počítača", late.Element("popis").Value);
            // Neither sale got a fiscal number, so the counter is still 0.
            Assert.Equal(0, pegas.BillNo);
        }
    }
}
