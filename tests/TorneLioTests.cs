/*
 * Tests the TorneLio register drivers against two families of serial devices on ptys. The
 * constructor creates the temp folder and the register pty for COM241. Each test starts one model
 * on regB through Text or Old and installs a configuration through Use. It then sends XML through
 * ServerManager with Send or Ok, or programs the register through a Cash built by the settings
 * page or by Cash.Initialize. Every started device, page and Cash registers its stop action in
 * stops. Dispose runs these after restoring the configuration and embedded flag, then waits for
 * Cash's progress window, kills the ptys, clears the COM variables and deletes the folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using DeviceStandIns;
using Galviren;
using Galviren.Classes;
using Galviren.Classes.Config;
using Galviren.Classes.Device.Display;
using Galviren.Classes.ProcessingData;
using TorneLio;
using Xunit;

namespace Tests
{
    /// <summary>
    /// TorneLio cash registers on a pty: Euro 150 Flexy / Euro 50 Cash / Euro 50 Mini (text protocol, EuroTextStandIn) and the
    /// older models (clsComm block framing, EuroOldStandIn); sales and commands as the file server sends them, programming
    /// through the Cash the settings page builds. Needs socat and LD_PRELOAD=stubs/pty/ioctl-shim.so in the test process.
    /// </summary>
    public class TorneLioTests : IDisposable
    {
        /// <summary>
        /// Register and external display ports; Dispose clears both environment variables, whether
        /// or not the display pty was made.
        /// </summary>
        const int Com = 241, DisplayCom = 242;
        readonly string dir = Path.Combine(Path.GetTempPath(), "torn-" + Guid.NewGuid().ToString("N"));
        readonly List<Process> ptys = new List<Process>();
        readonly ConfigDriver savedConfig = GlobalGalviren.ConfigIsNull ? null : GlobalGalviren.Config;
        readonly bool savedEmbedded = GlobalGalviren.Embedded;
        /// <summary>
        /// Stop and Dispose actions, run in the order they were registered once the configuration
        /// is restored.
        /// </summary>
        readonly List<Action> stops = new List<Action>();
        /// <summary>
        /// Empty until a device has written the file, so Contains and Matches fail instead of
        /// throwing FileNotFoundException.
        /// </summary>
        string Out => File.Exists(dir + "/out.txt") ? File.ReadAllText(dir + "/out.txt") : "";

        /// <summary>
        /// Every test gets the register pty (regA/regB); the display pty is made only by the test
        /// that needs it.
        /// </summary>
        public TorneLioTests() { Directory.CreateDirectory(dir); Pty(Com, "reg"); }

        public void Dispose() {
            GlobalGalviren.DisposeOutputDevices();
            GlobalGalviren.Config = savedConfig;
            GlobalGalviren.Embedded = savedEmbedded;
            // Stops the devices and disposes pages and Cash objects before the windows are waited
            // on and the ptys killed.
            stops.ForEach(x => x());
            // Cash's progress window closes on its own thread; let it go before the next test (or the end of the run).
            for (int i = 0; i < 40 && Application.OpenForms.Cast<Form>().Any(f => f is Tools.Windows.Forms.InnerProgressForm); i++) Thread.Sleep(50);
            // The pty processes go last, after everything that had their ends open is stopped.
            foreach (var p in ptys) { p.Kill(); p.WaitForExit(); }
            Environment.SetEnvironmentVariable("GALVIREN_COM" + Com, null);
            Environment.SetEnvironmentVariable("GALVIREN_COM" + DisplayCom, null);
            Directory.Delete(dir, true);
        }

        // A linked pty pair: the program opens <name>A as COM<com>, a stand-in serves <name>B.
        string Pty(int com, string name) {
            // PtyPair.Start also points GALVIREN_COM<com> at the A side, which Dispose clears for
            // both ports.
            ptys.Add(PtyPair.Start(com, $"{dir}/{name}A", $"{dir}/{name}B"));
            return $"{dir}/{name}B";
        }

        /// <summary>
        /// Starts a text-protocol model on regB, printing to out.txt, and registers its Stop. Each
        /// test starts one device because they share regB.
        /// </summary>
        EuroTextStandIn Text(string model) { var d = new EuroTextStandIn(dir + "/out.txt", model); d.StartSerial(dir + "/regB"); stops.Add(d.Stop); return d; }

        /// <summary>
        /// Same as Text for the block-framed older models, also on regB with output to out.txt.
        /// </summary>
        EuroOldStandIn Old(string model) { var d = new EuroOldStandIn(dir + "/out.txt", model); d.StartSerial(dir + "/regB"); stops.Add(d.Stop); return d; }

        /// <summary>
        /// Drops existing drivers first, so the next send builds one from this configuration. It
        /// returns the ConfigRegTelbetec so a test can change CashNo or Timeout and drop devices
        /// again to have them reread. With a display, the register is listed first and the display
        /// second under code DISP, which the register's ExternDisplayCodes names.
        /// </summary>
        ConfigRegTelbetec Use(CashType type, DisplayStandIn display = null) {
            GlobalGalviren.DisposeOutputDevices();
            GlobalGalviren.Embedded = true;   // no listening server here; outside embedded mode sales would be paused
            var config = new ConfigRegTelbetec { CashType = type, Port = Com, ControlFreeJournal = false, ExternDisplayCodes = display != null ? "DISP" : "" };
            var devices = new List<ConfigDevice> { new ConfigDevice { Active = true, DeviceType = DeviceType.TelbetecReg, Codes = { "EURO" }, ConfigReqTelbetec = config } };
            if (display != null) devices.Add(new ConfigDevice { Active = true, DeviceType = DeviceType.Display, Codes = { "DISP" }, ConfigDisplay = new ConfigDisplay { Port = DisplayCom } });
            GlobalGalviren.Config = new ConfigDriver { ConfigDevices = devices };
            return config;
        }

        /// <summary>
        /// Returns every answer, for bodies with several prikaz elements. attributes goes straight
        /// into the blocek tag, so it must begin with a space, as " uhradaFaktury" does.
        /// </summary>
        static List<odpoved> Send(string body, string attributes = "") =>
            GlobalGalviren.ServerManager.SendXml(new XmlTask { Bill = Bill.BillFromXml($"<blocek kodZariadenia=\"EURO\"{attributes}>{body}</blocek>"), SourceServerType = ListeningServerType.FileServer })
                .ReturnedAnswerCollection.ToList();

        /// <summary>
        /// Expects exactly one answer and fails with its message when that answer is an error.
        /// </summary>
        static odpoved Ok(string body, string attributes = "") { var a = Send(body, attributes).Single(); Assert.False(a.IsError, a.Message); return a; }

        // The Cash that the settings page builds from the configuration in its grid.
        Cash Page(ConfigRegTelbetec config, out UITelbetecRegConfig page) {
            // The page is disposed through stops so its controls don't outlive the test.
            page = new UITelbetecRegConfig();
            stops.Add(page.Dispose);
            page.LoadPage(config);
            // CreateCash is private and takes no arguments, so it is called by reflection on a
            // page loaded with config.
            return (Cash)typeof(UITelbetecRegConfig).GetMethod("CreateCash", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(page, null);
        }

        Cash Page(ConfigRegTelbetec config) => Page(config, out _);

        /// <summary>
        /// Each entry is {number, name, price, VAT}: an int, a string and two decimals. The casts
        /// unbox exactly, so prices need the m suffix. The barcode is "85800" plus the number, so
        /// PLU 7 gets 858007, and the quantity is always 50.
        /// </summary>
        static void Upload(Cash cash, params object[][] plus) {
            // Clears the Cash's own list first, so SendPLUs sends only these entries.
            cash.ClearPLUs();
            foreach (var p in plus) {
                var plu = cash.CreatePLU();
                plu.PluNumber = (int)p[0]; plu.Name = (string)p[1]; plu.Price = (decimal)p[2]; plu.DPH = (decimal)p[3]; plu.BarCode = "85800" + p[0]; plu.Quantity = 50;
                cash.AddPLU(plu);
            }
            cash.SendPLUs();
        }

        // Clicks "Test kom." on the settings page; its result box is closed as it opens.
        static void TestButton(UITelbetecRegConfig page) {
            // Snapshot of the forms already open, so the timer closes only forms opened by the
            // click.
            var open = Application.OpenForms.Cast<Form>().ToList();
            using (var timer = new System.Windows.Forms.Timer { Interval = 100 }) {
                // A Windows Forms timer ticks on the UI thread. The modal box the click shows runs
                // its own message loop, so ticks still arrive while the click handler is blocked
                // and can close the box.
                timer.Tick += (s, e) => Application.OpenForms.Cast<Form>().Except(open).Where(f => f.Modal).ToList().ForEach(f => f.Close());
                timer.Start();
                typeof(UITelbetecRegConfig).GetMethod("btnTest_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(page, new object[] { page, EventArgs.Empty });
            }
        }

        /// <summary>
        /// Rožok 4 x 0.10 = 0.40 plus Káva 1.20 gives 1.60, paid in full by kredit. The plu numbers
        /// 1 and 2 match the PLUs the tests upload.
        /// </summary>
        const string Sale = "<polozka nazov=\"Rožok\" mnozstvo=\"4\" cena=\"0.10\" dph=\"10\" plu=\"1\"/><polozka nazov=\"Káva\" cena=\"1.20\" dph=\"20\" plu=\"2\"/><suma/><kredit>1.60</kredit>";

        [Fact]
        public void Euro150_TwoPluItemsByCard_SalesTableHoldsThem_DayReportMatches() {
            var device = Text("euro150");
            var cash = Page(Use(CashType.EuroF150Flexy));
            Upload(cash, new object[] { 1, "Rožok", 0.10m, 10m }, new object[] { 2, "Káva", 1.20m, 20m });
            // The first bill on the fresh register gets number 1.
            Assert.Equal(1, Ok(Sale).BillNo);
            cash.ReadSaledPLUs();
            // The sales table read back holds both PLUs with the sold quantities and sums: 4 x
            // 0.10 = 0.40 and 1 x 1.20.
            Assert.Equal(new[] { "1 Rožok 4 0.40", "2 Káva 1 1.20" }, cash.PLUs.Select(p => $"{p.PluNumber} {p.Name} {p.TotalQuantity:0.###} {p.TotalSum:0.00}"));
            // Day report rows 14 and 17 must both hold the sale's 1.60 before the Z report, and
            // row 14 must drop to 0 after it.
            Assert.Equal("1.60", device.Get("FINREPORT_DAY", 14, "REPORT_VALUE"));
            Assert.Equal("1.60", device.Get("FINREPORT_DAY", 17, "REPORT_VALUE"));
            // DeleteSaledPLUs(false) must leave PLU 1's quantity on the device at "0".
            cash.DeleteSaledPLUs(false);
            Assert.Equal("0", device.Get("PLU", 1, "PLU_QUANTITY"));
            Assert.Equal(1, Ok("<prikaz>UZAVIERKA_Z</prikaz>").BillNo);
            // The Z report numbered 1 must show sales of 1.60 and card payments of 1.60.
            Assert.Matches(@"Z č\. 1 .*\nPredaj 1\.60\n(.*\n)*Karty 1\.60", Out);
            Assert.Equal("0", device.Get("FINREPORT_DAY", 14, "REPORT_VALUE"));
        }

        [Theory]
        [InlineData("euro150", CashType.EuroF150Flexy)]
        [InlineData("euro50", CashType.EuroF50Cash)]
        [InlineData("euro50mini", CashType.EuroF50Mini)]
        public void TextModels_SaleAndCommands_AsEachModelAllows(string model, CashType type) {
            var device = Text(model);
            Use(type);
            Ok("<prikaz>KONTROLA_STAVU</prikaz>");
            Assert.Contains(device.Received, x => x.StartsWith("GETDEVINFO"));
            bool e150 = model == "euro150";   // the Euro 50 models take only invoice payments over the line
            // The plain PLU sale is refused exactly on the Euro 50 models.
            Assert.Equal(!e150, Send(Sale).Single().IsError);
            // On the Euro 150 the earlier sale took bill 1, so the invoice payment is 2; elsewhere
            // it is the first bill.
            Assert.Equal(e150 ? 2 : 1, Ok("<polozka nazov=\"FA 17\" cena=\"12.50\" dph=\"0\"/><suma/><hotovost>12.50</hotovost>", " uhradaFaktury=\"true\"").BillNo);
            Assert.Contains("Faktúra FA 17  1 x 12.50  12.50", Out);
            Ok("<prikaz>DUPLICITNY_EXPORT</prikaz>");
            Assert.Contains("=== KÓPIA ===", Out);
            Ok("<prikaz>NASTAV_CAS;2029-01-31 10:00</prikaz>");
            // The register's clock must now read the time that NASTAV_CAS sent.
            Assert.Equal("31.01.2029 10:00", device.Now.ToString("dd.MM.yyyy HH:mm"));
            Send("<prikaz>OTVOR_ZASUVKU</prikaz>");
            Assert.Equal(model != "euro50", Out.Contains("Zásuvka otvorená"));   // the Euro 50 Cash has no drawer
            Assert.True(Send("<prikaz>UZAVIERKA_X</prikaz>").Single().IsError);   // no X report and no journal state on these models
            Assert.True(Send("<prikaz>STAV_ZURNALU</prikaz>").Single().IsError);
            Assert.Equal(1, Ok("<prikaz>UZAVIERKA_Z</prikaz>").BillNo);
            // Euro 150 turnover is 1.60 + 12.50 = 14.10; the Euro 50 models sold only the 12.50
            // invoice.
            Assert.Matches(@"Z č\. 1 .*\nPredaj " + (e150 ? "14\\.10" : "12\\.50"), Out);
        }

        [Fact]
        public void TextProgramming_PlusDepartmentsUnitsRates_WrittenAndReadBack() {
            var device = Text("euro150");
            var cash = Page(Use(CashType.EuroF150Flexy), out var page);
            // The test button must reach the device, which shows up as a GETREC REQ DATETIME
            // request.
            TestButton(page);
            Assert.Contains(device.Received, x => x.StartsWith("GETREC\tREQ\tDATETIME"));
            Upload(cash, new object[] { 7, "Pečivo biele", 0.35m, 10m });
            cash.ReadPLUs(false);
            var plu = cash.PLUs.Single();
            // All six fields come back as uploaded, including the barcode 858007 and quantity 50
            // that Upload sets.
            Assert.Equal("7 Pečivo biele 0.35 10 858007 50", $"{plu.PluNumber} {plu.Name} {plu.Price:0.00} {plu.DPH:0} {plu.BarCode} {plu.Quantity:0}");
            var dpt = cash.CreateDPT(); dpt.DPTNumber = 3; dpt.Name = "Nápoje"; cash.AddDPT(dpt); cash.SendDPTs();
            Assert.Equal("Nápoje", device.Get("DPT", 3, "DPT_NAME"));
            // Eight unit names in order; the fourth, "bal", is read back as MEASUREUNIT 4, so unit
            // numbers start at 1.
            cash.SendUnitItems("ks", "kg", "l", "bal", "", "", "", "m");
            Assert.Equal("bal", device.Get("MEASUREUNIT", 4, "MEASUREUNIT_NAME"));
            cash.ReadDPHs();
            // The first four VAT rates read back from the register are 20, 10, 5 and 0.
            Assert.Equal("20 10 5 0", string.Join(" ", cash.DPHs.Take(4).Select(x => x.DphVal.ToString("0"))));
            cash.DeletePLUs();
            // After DeletePLUs, PLU 7's name is empty on the device.
            Assert.Equal("", device.Get("PLU", 7, "PLU_NAME"));
        }

        [Fact]
        public void Errors_TextModels_RateWithoutTaxGroup_PluBeyondCapacity() {
            var device = Text("euro50");
            var cash = Page(Use(CashType.EuroF50Cash));
            // No tax group has 15%, so the upload must throw with the rate in the message and
            // write nothing for PLU 3.
            var error = Assert.Throws<CashException>(() => Upload(cash, new object[] { 3, "Čaj", 2.00m, 15m }));
            Assert.Contains("15", error.Message);
            Assert.Equal("", device.Get("PLU", 3, "PLU_NAME"));
            error = Assert.Throws<CashException>(() => Upload(cash, new object[] { 11, "Voda", 1.00m, 20m }));   // the Euro 50 Cash keeps 10 PLUs
            Assert.Contains("10 PLU", error.Message);
        }

        [Fact]
        public void Errors_OldModels_RateWithoutLevel_UnusedLevelRefused_OtherCashNoSilent() {
            var device = Old("EuroF200TE");
            var config = Use(CashType.EuroF200TE);
            // Old models refuse the unmatched 15% rate in the same way, with "15%" in the message.
            var error = Assert.Throws<CashException>(() => Upload(Page(config), new object[] { 3, "Čaj", 2.00m, 15m }));
            Assert.Contains("15%", error.Message);
            Assert.DoesNotContain(30, device.Received);
            var refused = Send("<polozka nazov=\"Tovar\" cena=\"1\" dph=\"100\"/><suma/>").Single();   // VAT level D is not in use
            Assert.True(refused.IsError);
            // The register's refusal arrives with error code 4 in the answer text.
            Assert.Contains("kód chyby 4", refused.Message);
            // The returned configuration is changed and drivers are dropped, so the next send
            // builds a driver for register 2 with timeout 300. The device does not answer for
            // register 2, so the error must name register 2 on COM241.
            config.CashNo = 2;
            config.Timeout = 300;
            GlobalGalviren.DisposeOutputDevices();
            var silent = Send("<prikaz>UZAVIERKA_X</prikaz>").Single();
            Assert.True(silent.IsError);
            Assert.Contains("Pokladňa 2 (COM241) neodpovedala", silent.Message);
        }

        [Fact]
        public void EuroF200TE_ThreePlusUploadedReadBack_OneSoldByBill_SalesQuantityOne() {
            Old("EuroF200TE");
            var cash = Page(Use(CashType.EuroF200TE));
            Upload(cash, new object[] { 1, "Rožok", 0.10m, 10m }, new object[] { 2, "Káva", 1.20m, 20m }, new object[] { 3, "Čaj ovocný", 0.90m, 20m });
            // Formats the list as uploaded, before ReadPLUs replaces cash.PLUs with what the
            // register holds, so the two can be compared.
            var sent = cash.PLUs.Select(p => $"{p.PluNumber} {p.Name} {p.Price:0.00} {p.DPH:0} {p.BarCode} {p.Quantity:0}").ToList();
            cash.ReadPLUs(false);
            Assert.Equal(sent, cash.PLUs.Select(p => $"{p.PluNumber} {p.Name} {p.Price:0.00} {p.DPH:0} {p.BarCode} {p.Quantity:0}"));
            Assert.Equal(1, Ok("<polozka nazov=\"Káva\" cena=\"1.20\" dph=\"20\" plu=\"2\"/><suma/><kredit>1.20</kredit>").BillNo);
            cash.ReadSaledPLUs();
            // After one Káva is sold, the sales table holds only PLU 2: quantity 1, total 1.20,
            // and stock 50 - 1 = 49.
            Assert.Equal("2 Káva 1 1.20 49", string.Join(";", cash.PLUs.Select(p => $"{p.PluNumber} {p.Name} {p.TotalQuantity:0.###} {p.TotalSum:0.00} {p.Quantity:0}")));
        }

        [Fact]
        public void Euro100TPluFlag_PrintQuantityByReportAndGoodsGroup_KeepEachOther() {
            // Setting either DPT or PrintQuantityByReport on a Euro 100T flag must leave the other
            // as it was.
            var flag = CashOptions.CreatePLUFlag(CashType.EuroF100T);
            flag.DPT = 3;
            flag.PrintQuantityByReport = true;
            Assert.Equal(3, flag.DPT);
            flag.DPT = 8;
            Assert.True(flag.PrintQuantityByReport);
        }

        [Theory]
        [InlineData(CashType.EuroF200TE)]
        [InlineData(CashType.EuroF150Flexy)]
        public void PosProgramInitialize_PortSpeedTypeAlone_PluReachesTheRegister(CashType type) {
            var old = type == CashType.EuroF200TE ? Old("EuroF200TE") : null;
            var text = old == null ? Text("euro150") : null;
            // Built without a configuration or settings page and disposed through stops.
            var cash = new Cash();
            stops.Add(cash.Dispose);
            cash.Initialize(Com, 9600, type, 1, 2, 3);   // as a POS program does through COM: no settings page, no config
            Upload(cash, new object[] { 5, "Chlieb", 1.50m, 10m });
            // Reads PLU 5 from whichever device the case started.
            Assert.Equal("Chlieb", old?.PluName(5) ?? text.Get("PLU", 5, "PLU_NAME"));
        }

        [Theory]
        [InlineData("EuroF200TE", CashType.EuroF200TE)]
        [InlineData("EuroF500FP", CashType.EuroF500FP)]
        public void OldModels_Commands_ReachTheRegisterAsEachAllows(string model, CashType type) {
            var device = Old(model);
            var display = new DisplayStandIn(dir + "/screen.txt");
            // The display pty is made only here, and DisplayStandIn serves its B side.
            display.StartSerial(Pty(DisplayCom, "disp"));
            stops.Add(display.Stop);
            Use(type, display);
            // Index 1 is the display, which Use adds after the register.
            GlobalGalviren.OutputDevices[1].CreateDevice();   // as the program's device check at start does
            Ok("<prikaz>KONTROLA_STAVU</prikaz>");
            Ok("<prikaz>UZAVIERKA_X</prikaz>");
            Ok("<prikaz>OTVOR_ZASUVKU</prikaz>");
            Assert.Equal(100, Ok("<prikaz>STAV_ZURNALU</prikaz>").JournalStateInfo.BinaryMemoryState);
            Assert.All(Send("<prikaz>DISPLAY_ZMAZ</prikaz><prikaz text=\"Vitajte\">DISPLAY_TEXT</prikaz>"), x => Assert.False(x.IsError, x.Message));
            // The display is updated asynchronously, so its first line is polled for up to 2
            // seconds.
            for (int i = 0; i < 40 && display.Lines[0].Trim() != "Vitajte"; i++) Thread.Sleep(50);
            Assert.Equal("Vitajte", display.Lines[0].Trim());
            bool fp = type == CashType.EuroF500FP;   // cash in/out and interval reports only on the Euro-500FP
            var cashIn = Send("<prikaz suma=\"20.50\" text=\"Vklad\">VKLAD_HOTOVOSTI</prikaz>").Single();
            // The Euro-500FP must not answer "nepodporuje" and the other model must; a null
            // message counts as empty.
            Assert.True(fp != (cashIn.Message ?? "").Contains("nepodporuje"), cashIn.Message);
            // Interval reports are refused exactly when the model is not the Euro-500FP.
            Assert.Equal(!fp, Send("<prikaz>INTERVALOVA_UZAVIERKA;C;1;20;0</prikaz>").Single().IsError);
            Assert.True(Send("<prikaz>DUPLICITNY_EXPORT</prikaz>").Single().IsError);
            Assert.Equal(1, Ok("<prikaz>UZAVIERKA_Z</prikaz>").BillNo);
            // Of the bytes received, only 13, 65 and 155 are kept, and they must have come in the
            // order 13, 65, 13, 155.
            Assert.Equal(new[] { 13, 65, 13, 155 }, device.Received.Where(x => x == 13 || x == 65 || x == 155).ToArray());
            // The printout must show the X report, the drawer, the Euro-500FP's cash-in and
            // interval report, and the Z report, in that order.
            Assert.Matches("(?s)Priebežná uzávierka X.*Zásuvka otvorená" + (fp ? ".*Vklad 20.50 Vklad.*Intervalová uzávierka čísla 000001 - 000020" : "") + ".*Denná uzávierka Z č. 1", Out);
        }

        [Fact]
        public void OldProgramming_SettingsPageTest_DepartmentsUnitsQuickKeysRatesFlags() {
            var device = Old("EuroF2100TE");
            var config = Use(CashType.EuroF2100TE);
            var cash = Page(config, out var page);
            TestButton(page);
            // The test button fills CashInfo, and for the Euro-2100TE the PLU capacity must read
            // 6500.
            Assert.Equal(6500, config.CashInfo.CountPlu);
            var dpt = cash.CreateDPT(); dpt.DPTNumber = 2; dpt.Name = "Pečivo"; dpt.DPH = 10; cash.AddDPT(dpt); cash.SendDPTs();
            Assert.Equal("Pečivo", device.Department(2));
            cash.SendUnitItems("ks", "kg", "l", "bal", "", "", "", "m");
            Assert.Equal("ks,kg,l,bal,,,,m", device.Units);
            // Quick PLU 72 gets two keys, Key1 and DPT1, in that order.
            var quick = cash.CreateQuickPLU(); quick.QuickPLUNumber = 72; quick.Name = "Raňajky"; quick.AddQuickPLUKey(QuickPLUKey.Key1); quick.AddQuickPLUKey(QuickPLUKey.DPT1);
            cash.AddQuickPLU(quick);
            cash.SendQuickPLUs();
            var read = cash.clsCash.ReadQuickPLU();
            // The read list is zero-based, so quick PLU 72 sits at index 71.
            Assert.Equal("72 Raňajky Key1 DPT1", $"{read[71].QuickPLUNumber} {read[71].Name} {string.Join(" ", read[71].QuickPLUKeys.Take(2))}");
            cash.ReadDPHs();
            Assert.Equal("20 10 0", string.Join(" ", cash.DPHs.Take(3).Select(x => x.DphVal.ToString("0"))));
            cash.ReadSystemFlag();
            // System flags read back as price display decimals 2, quantity input decimals 3 and
            // register number 1.
            Assert.Equal("2 3 1", $"{cash.SystemFlag.DecimalsDispPrice} {cash.SystemFlag.DecimalsInputQuantity} {cash.SystemFlag.CashNo}");
            Upload(cash, new object[] { 9, "Soľ", 0.50m, 20m });
            Ok("<polozka nazov=\"Soľ\" cena=\"0.50\" dph=\"20\" plu=\"9\"/><suma/>");
            // DeleteSaledPLUs(true) must clear the sold quantity of PLU 9 and print the PLU report
            // with its one sale at 0.50.
            cash.DeleteSaledPLUs(true);
            Assert.Equal(0, device.SoldQuantity(9));
            Assert.Contains("=== Uzávierka PLU ===\nPLU 9 Soľ  1  0.50", Out);
            cash.DeletePLUs();
            // After DeletePLUs, the device has no name for PLU 9.
            Assert.Null(device.PluName(9));
        }
    }
}
