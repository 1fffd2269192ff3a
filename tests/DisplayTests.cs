/*
 * Drives the customer display through the driver's XML entry point, through the cash printer's
 * forwarding and through two settings forms, then checks what a DisplayStandIn on the far end of a
 * pty pair shows. Each test gets its own temp folder, pty pair and display, plus a ConfigDriver
 * with a display coded DISP and a cash printer coded TLAC. The global config in place before the
 * test is restored in Dispose. Jobs go in through Send, and results are read with AssertScreen,
 * which waits for the screen and then compares both its in-memory lines and the file it writes.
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
using Galviren.Classes.Device.CashPrinter;
using Galviren.Classes.Device.Display;
using Galviren.Classes.ProcessingData;
using Xunit;

namespace Tests
{
    // Serial over a pty: run the tests with LD_PRELOAD=stubs/pty/ioctl-shim.so (see stubs/pty).
    public class DisplayTests : IDisposable
    {
        /// <summary>
        /// The same number names the pty pair, the display's Port and the GALVIREN_COM environment
        /// variable that Errors_NoDisplayOrBadPosition_AnswerReportsIt sets and Dispose clears.
        /// </summary>
        const int Com = 231;
        readonly string dir = Path.Combine(Path.GetTempPath(), "disp-" + Guid.NewGuid().ToString("N"));
        readonly Process pty;
        readonly DisplayStandIn display;
        /// <summary>
        /// Field initializers run before the constructor body, so this captures the config that was
        /// in place before the constructor replaces it.
        /// </summary>
        readonly ConfigDriver oldConfig = GlobalGalviren.ConfigIsNull ? null : GlobalGalviren.Config;
        /// <summary>
        /// This is the same object the display device's config and the settings forms read, so a
        /// test that sets DisplayType on it changes what the driver and editor see.
        /// </summary>
        readonly ConfigDisplay config = new ConfigDisplay { Port = Com, DemoText1 = "Vitajte", DemoText2 = "U Lipy" };

        public DisplayTests() {
            Directory.CreateDirectory(dir);
            // The pair must exist before the display opens end B, and the driver is configured
            // only afterwards.
            pty = PtyPair.Start(Com, dir + "/A", dir + "/B");
            display = new DisplayStandIn(dir + "/screen.txt");
            display.StartSerial(dir + "/B");
            GlobalGalviren.Config = new ConfigDriver { ConfigDevices = new List<ConfigDevice> {
                new ConfigDevice { DeviceType = DeviceType.Display, Active = true, Codes = { "DISP" }, ConfigDisplay = config },
                new ConfigDevice { DeviceType = DeviceType.CashPrinter, Active = true, Codes = { "TLAC" }, ConfigCashPrinter = new CashPrinterConfig() } } };
            // Discards any drivers built earlier so the next job builds its drivers from the
            // config set above.
            GlobalGalviren.DisposeOutputDevices();
        }

        public void Dispose() {
            GlobalGalviren.DisposeOutputDevices();
            GlobalGalviren.Config = oldConfig;
            // Removes the override set by the error test so it cannot affect a later test that
            // reuses this port number.
            Environment.SetEnvironmentVariable("GALVIREN_COM" + Com, null);
            display.Stop();
            pty.Kill();
            pty.WaitForExit();
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// Wraps the commands in one blocek element addressed to a device code and hands it over as
        /// a WcfServer job; the answers come back as a list, one per command in the Send calls
        /// shown.
        /// </summary>
        List<odpoved> Send(string device, string commands) =>
            GlobalGalviren.ServerManager.SendXml(new XmlTask { Xml = $"<blocek kodZariadenia=\"{device}\">{commands}</blocek>", SourceServerType = ListeningServerType.WcfServer })
                .ReturnedAnswerCollection.ToList();

        void AssertScreen(string line1, string line2) {
            // Polls for up to 60 × 50 ms = 3 s until both lines equal the expected text padded to
            // 20 characters; if they never match, the asserts below report the difference.
            for (int i = 0; i < 60 && !display.Lines.SequenceEqual(new[] { line1.PadRight(20), line2.PadRight(20) }); i++) Thread.Sleep(50);
            Assert.Equal(new[] { line1, line2 }, display.Lines.Select(x => x.TrimEnd()));
            // Both sides get a newline added back, so the first two lines of screen.txt must match
            // the in-memory lines character for character, trailing spaces included.
            Assert.Equal(display.Lines.Select(x => x + "\n"), File.ReadAllText(dir + "/screen.txt").Split('\n').Take(2).Select(x => x + "\n"));
        }

        [Fact]
        public void ShowText_AtPositionCutAtDisplayEnd() {
            var answers = Send("DISP", "<prikaz text=\"Rohlik 0,10 EUR\">DISPLAY_TEXT</prikaz><prikaz text=\"Spolu 0,10 EUR; dakujeme\" pozicia=\"21\">DISPLAY_TEXT</prikaz>");
            Assert.All(answers, a => Assert.False(a.IsError, a.Message));
            AssertScreen("Rohlik 0,10 EUR", "Spolu 0,10 EUR; daku");
        }

        [Fact]
        public void ShorterText_BlanksRestOfItsLine() {
            // The demo first fills both lines, so the expected screen shows that each shorter text
            // also blanked the rest of its own line.
            Send("DISP", "<prikaz>DISPLAY_DEMO</prikaz><prikaz text=\"Spolu\">DISPLAY_TEXT</prikaz><prikaz text=\"Ok\" pozicia=\"21\">DISPLAY_TEXT</prikaz>");
            AssertScreen("Spolu", "Ok");
        }

        [Fact]
        public void Clear_BothLinesEmpty() {
            Send("DISP", "<prikaz text=\"Rohlik 0,10 EUR\">DISPLAY_TEXT</prikaz>");
            AssertScreen("Rohlik 0,10 EUR", "");
            Send("DISP", "<prikaz>DISPLAY_ZMAZ</prikaz>");
            AssertScreen("", "");
        }

        [Fact]
        public void Total_TextAndAmountOnTwoLines() {
            Send("DISP", "<prikaz>DISPLAY_CELKOM<displayCelkom text=\"Spolu\" suma=\"12.5\" /></prikaz>");
            // The amount is right-aligned in 20 cells and formatted with the test's current
            // culture, for example "12.50" or "12,50" after 15 spaces.
            AssertScreen("Spolu", 12.5m.ToString("0.00").PadLeft(20));
        }

        [Fact]
        public void RunDemo_ShowsDemoTexts() {
            Send("DISP", "<prikaz>DISPLAY_DEMO</prikaz>");
            AssertScreen("Vitajte", "U Lipy");
        }

        [Fact]
        public void ReceiptPrinter_ForwardsToDisplay() {
            Send("TLAC", "<prikaz text=\"Cez tlaciaren\" pozicia=\"3\">DISPLAY_TEXT</prikaz>");
            // Position 3 leaves cells 1 and 2 blank, hence the two leading spaces.
            AssertScreen("  Cez tlaciaren", "");
        }

        [Fact]
        public void SettingsPage_TestWritesTextAndTime() {
            using (var page = new UIDisplayConfig()) {
                page.LoadPage(config);
                // The test handler ends in a message box, which would block without the timer that
                // closes it.
                WithBoxesClosed(() => Invoke(page, "btnTest_Click"));
            }
            for (int i = 0; i < 60 && display.Lines[0].Trim() == ""; i++) Thread.Sleep(50);
            Assert.Equal("Test komunikacie", display.Lines[0].TrimEnd());
            Assert.Matches("^[0-9]{2}:[0-9]{2}:[0-9]{2} *$", display.Lines[1]);
        }

        [Fact]
        public void VfdEditor_PreviewStoreLayersAndRunDemo() {
            config.DisplayType = DisplayType.VFD650;
            using (var editor = new UIVFDDemoEditor(config)) {
                Invoke(editor, "ElfpPaymentsEditor_Load");
                for (int i = 1; i <= 3; i++)
                    for (int j = 1; j <= 2; j++)
                        Field<TextBox>(editor, $"txtText{i}{j}").Text = $"Text {i} riadok {j}";
                Invoke(editor, "btnShowText1_Click");
                AssertScreen("Text 1 riadok 1", "Text 1 riadok 2");
                // Stores the three text pairs, closing the confirmation box. The next click sends
                // text 1 again, so the demo's text 3 below is not a leftover.
                WithBoxesClosed(() => Invoke(editor, "btnSetText_Click"));
                Invoke(editor, "btnShowText1_Click");
                Field<ComboBox>(editor, "cboTexts").SelectedIndex = 3; // VFD650DisplayLayer.Layer3
                Invoke(editor, "btnShowDemo_Click");
                AssertScreen("Text 3 riadok 1", "Text 3 riadok 2");
            }
        }

        [Fact]
        public void Errors_NoDisplayOrBadPosition_AnswerReportsIt() {
            // 41 is one past the last of the 40 cells, so the answer must be an error that names
            // the position.
            var bad = Send("DISP", "<prikaz text=\"x\" pozicia=\"41\">DISPLAY_TEXT</prikaz>").Single();
            Assert.True(bad.IsError);
            Assert.Contains("41", bad.Message);
            // The variable is set before the drivers are disposed, so the driver made for the next
            // job is created with it in place.
            Environment.SetEnvironmentVariable("GALVIREN_COM" + Com, dir + "/none");
            GlobalGalviren.DisposeOutputDevices();
            var none = Send("DISP", "<prikaz text=\"Rohlik\">DISPLAY_TEXT</prikaz>").Single();
            Assert.True(none.IsError);
            Assert.NotEmpty(none.Message);
        }

        /// <summary>
        /// Reads a private instance field by name; GetField returns null for a wrong name, and the
        /// call then fails with an exception.
        /// </summary>
        static T Field<T>(object o, string name) => (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);

        /// <summary>
        /// Calls a private event handler as a click would, with the form itself as sender and
        /// EventArgs.Empty.
        /// </summary>
        static void Invoke(object o, string handler) =>
            o.GetType().GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(o, new object[] { o, EventArgs.Empty });

        /// <summary>Runs a handler that ends with a message box, closing the box as it opens.</summary>
        static void WithBoxesClosed(Action action) {
            // Forms open before the action are listed so that only windows opened during it are
            // closed.
            var open = Application.OpenForms.Cast<Form>().ToList();
            using (var timer = new System.Windows.Forms.Timer { Interval = 100 }) {
                // A WinForms timer ticks only while this thread pumps messages, which the modal
                // box's own loop does, so the box is closed from within the call that opened it.
                timer.Tick += (s, e) => Application.OpenForms.Cast<Form>().Except(open).ToList().ForEach(f => f.Close());
                timer.Start();
                action();
            }
        }
    }
}
