using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Galviren;
using Galviren.Classes;
using Galviren.Classes.Config;
using Galviren.Core;
using Galviren.Forms;
using Galviren.Forms.Security;
using Xunit;

namespace Tests
{
    // The start's config and the settings dialog's parts; the device pages are shown, so run under Xvfb.
    public class StartTests : IDisposable
    {
        /// <summary>
        /// Each run gets its own temp folder, so a config written here never meets another run's
        /// file.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "start-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Config is read only when ConfigIsNull is false, because reading a null Config loads or
        /// writes a config file, as the first test shows.
        /// </summary>
        readonly ConfigDriver oldConfig = GlobalGalviren.ConfigIsNull ? null : GlobalGalviren.Config;
        readonly string oldRawName = ConfigDriver.ConfigFileRawName;
        readonly CountryCode oldCountry = Country.CurrentCountry;
        readonly System.Globalization.CultureInfo oldUiCulture = Thread.CurrentThread.CurrentUICulture;

        public StartTests() {
            // Points the config file into the temp folder, so the first-start test writes its
            // default there and not beside the program.
            ConfigDriver.ConfigFileRawName = Path.Combine(dir, "POSManagerConfigServer.xml");
        }

        /// <summary>
        /// Config, country and UI culture are process-wide, so each one is put back for the tests
        /// that follow.
        /// </summary>
        public void Dispose() {
            ConfigDriver.ConfigFileRawName = oldRawName;
            GlobalGalviren.Config = oldConfig;
            Country.SetCurrentCountry(oldCountry);
            Thread.CurrentThread.CurrentUICulture = oldUiCulture;
            if (Directory.Exists(dir)) Directory.Delete(dir, true);
        }

        [Fact]
        public void FirstStartWritesDefaultConfig_SavedSettingsAndDevicesComeBack() {
            Country.SetCurrentCountry(CountryCode.SK);
            // With Config null, the next read loads from ConfigFileRawName; on a first start there
            // is no file yet, so the default gets written.
            GlobalGalviren.Config = null;
            ConfigDriver config = GlobalGalviren.Config;
            Assert.True(File.Exists(ConfigDriver.ConfigFileFullName));
            Assert.Equal(frmCheckPassword.clsPassword.EmptyPass, config.AdminPassword);
            // For SK the default config holds exactly one device, a TelbetecFP.
            Assert.Equal("TelbetecFP", string.Join(",", config.ConfigDevices.Select(x => x.DeviceType)));

            config.FileServer = true;
            config.PomServer = false;
            config.BalloonEnabled = true;
            config.AdminPassword = new frmCheckPassword.clsPassword().GetHashPassword("tajne1");
            config.ConfigDevices.Add(new ConfigDevice { DeviceType = DeviceType.PayTermEcrTB, Active = true, Codes = { "TERM1" } });
            config.Save();
            // Nulling Config again makes the next read come from disk, so the asserts below test
            // what Save wrote.
            GlobalGalviren.Config = null;

            config = GlobalGalviren.Config;
            Assert.True(config.FileServer && !config.PomServer && config.BalloonEnabled);
            Assert.Equal(new frmCheckPassword.clsPassword().GetHashPassword("tajne1"), config.AdminPassword);
            // The default device, with code EFox, keeps first place and the added terminal comes
            // second.
            Assert.Equal(new[] { "EFox", "TERM1" }, config.ConfigDevices.Select(x => string.Join(",", x.Codes)));
            Assert.Equal(DeviceType.PayTermEcrTB, config.ConfigDevices[1].DeviceType);
        }

        [Theory]
        [InlineData(CountryCode.SK, "FM4000,TelbetecReg,TelbetecFP,CashPrinter,Display,PegasFM06,FiskalPRO,PayTermEcr,PayTermEcrTB")]
        [InlineData(CountryCode.CZ, "EET,CashPrinter,Display,PayFiskalPRO")]
        public void EachDeviceTypeOfTheCountry_ItsPageOpensAndSaves(CountryCode country, string types) {
            Country.SetCurrentCountry(country);
            var errors = new List<Exception>();
            // Exceptions on the UI thread go to Application.ThreadException and would not fail the
            // test, so they are collected and checked once the form is gone.
            ThreadExceptionEventHandler onError = (s, e) => errors.Add(e.Exception);
            Application.ThreadException += onError;
            try {
                using (var form = new Form { Size = new System.Drawing.Size(900, 600) }) {
                    var ctrl = new ctrlConfigDevice { Dock = DockStyle.Fill };
                    form.Controls.Add(ctrl);
                    ctrl.SetConfig(new ConfigDevice { Codes = { "D1" } });
                    form.Show();
                    var combo = (ComboBox)ctrl.Controls.Find("cboDeviceType", true).Single();
                    var saved = new List<DeviceType>();
                    // Index 0 is skipped; from index 1 on, the saved types must follow the
                    // expected list in order.
                    for (int i = 1; i < combo.Items.Count; i++) {
                        combo.SelectedIndex = i;
                        // Pumps messages for about 100 ms, so the page for the new type is built
                        // before GetConfig reads it.
                        for (int k = 0; k < 5; k++) { Application.DoEvents(); Thread.Sleep(20); }
                        ConfigDevice device = ctrl.GetConfig();
                        // The codes set before the first switch must survive every change of type.
                        Assert.Equal(new[] { "D1" }, device.Codes);
                        saved.Add(device.DeviceType);
                    }
                    Assert.Equal(types, string.Join(",", saved));
                }
            } finally {
                // Unhooked in finally, so a failed assert does not leave the handler on for other
                // tests.
                Application.ThreadException -= onError;
            }
            Assert.Empty(errors);
        }

        [Fact]
        public void AdminPassword_WrongOneAndTheOldEmptyOneAreRefused() {
            var password = new frmCheckPassword.clsPassword();
            // The stored EmptyPass value matches empty input, which is how a fresh config's
            // password behaves.
            Assert.True(password.CheckPassword(frmCheckPassword.clsPassword.EmptyPass, ""));
            string hash = password.GetHashPassword("tajne1");
            Assert.True(password.CheckPassword(hash, "tajne1"));
            Assert.False(password.CheckPassword(hash, "tajne2"));
            Assert.False(password.CheckPassword(hash, ""));
        }
    }
}
