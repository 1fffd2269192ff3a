/*
 * A WinForms control that shows a ConfigRegTelbetec object in a property grid and has buttons that
 * test the cash register connection with the values currently in that grid. LoadPage puts a config
 * into the grid and SavePage hands back the same object. CreateCash builds a Cash from that
 * object, so every test runs with the edited settings even if they were never saved. The
 * communication test opens one Cash and reads its system flags and device information. It then
 * runs a safe-mode check and a clock check, and each of these builds its own Cash. Any failure
 * from those two checks is shown as a warning under the success text; it does not count as a
 * failed test.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

using Tools.Device.EuroReg.Krio;
using Tools.ComponentModel.Design;
using Tools.Windows.Forms.Properties.Configurations;

namespace TorneLio
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class UITelbetecRegConfig : UserControl
    {
        private ToolTip tt;
        private System.Windows.Forms.Button btnTest;
        private Tools.Windows.Forms.PropertyGrid prgProperties;
        private System.Windows.Forms.Button btnBurstTest;

        /// <summary>
        /// Owns the tooltip, so disposing this container in Dispose also releases the tooltip.
        /// </summary>
        private System.ComponentModel.IContainer components;

        public UITelbetecRegConfig()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
                components.Dispose();
            base.Dispose(disposing);
        }

        #region Nastavenia (wizard)

        /// <summary>
        /// The grid is anchored on all four sides and grows with the control, while both buttons
        /// stay at the bottom left, under the grid's 404-pixel height.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.tt = new System.Windows.Forms.ToolTip(this.components);
            this.btnBurstTest = new System.Windows.Forms.Button();
            this.btnTest = new System.Windows.Forms.Button();
            this.prgProperties = new Tools.Windows.Forms.PropertyGrid();
            this.SuspendLayout();
            // 
            // btnBurstTest
            // 
            this.btnBurstTest.Anchor = ((System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Bottom 
            | System.Windows.Forms.AnchorStyles.Left)));
            this.btnBurstTest.ForeColor = System.Drawing.SystemColors.ControlText;
            this.btnBurstTest.Location = new System.Drawing.Point(84, 410);
            this.btnBurstTest.Name = "btnBurstTest";
            this.btnBurstTest.Size = new System.Drawing.Size(75, 23);
            this.btnBurstTest.TabIndex = 2;
            this.btnBurstTest.Text = "Test spol.";
            this.tt.SetToolTip(this.btnBurstTest, "Test spoľahlivosti komunikácie");
            this.btnBurstTest.UseVisualStyleBackColor = true;
            this.btnBurstTest.Click += new System.EventHandler(this.btnBurstTest_Click);
            // 
            // btnTest
            // 
            this.btnTest.Anchor = ((System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Bottom 
            | System.Windows.Forms.AnchorStyles.Left)));
            this.btnTest.ForeColor = System.Drawing.SystemColors.ControlText;
            this.btnTest.Location = new System.Drawing.Point(3, 410);
            this.btnTest.Name = "btnTest";
            this.btnTest.Size = new System.Drawing.Size(75, 23);
            this.btnTest.TabIndex = 1;
            this.btnTest.Text = "Test kom.";
            this.tt.SetToolTip(this.btnTest, "Test komunikácie so zariadením");
            this.btnTest.UseVisualStyleBackColor = true;
            this.btnTest.Click += new System.EventHandler(this.btnTest_Click);
            // 
            // prgProperties
            // 
            this.prgProperties.Anchor = ((System.Windows.Forms.AnchorStyles) ((((System.Windows.Forms.AnchorStyles.Top 
            | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.prgProperties.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.prgProperties.Location = new System.Drawing.Point(1, 0);
            this.prgProperties.Name = "prgProperties";
            this.prgProperties.PropertySort = System.Windows.Forms.PropertySort.Categorized;
            this.prgProperties.Size = new System.Drawing.Size(493, 404);
            this.prgProperties.TabIndex = 0;
            // 
            // UITelbetecRegConfig
            // 
            this.Controls.Add(this.btnBurstTest);
            this.Controls.Add(this.btnTest);
            this.Controls.Add(this.prgProperties);
            this.Name = "UITelbetecRegConfig";
            this.Size = new System.Drawing.Size(497, 436);
            this.ResumeLayout(false);

        }
        #endregion

        #region Event handlers

        /// <summary>
        /// Only a failure to create the Cash or to test communication reaches the outer catch and
        /// gives the "failed" message; failures in the later steps are added as text to the success
        /// message.
        /// </summary>
        private void btnTest_Click(object sender, System.EventArgs e)
        {
            try
            {
                string ret = "";
                // Declared outside the using block so the flags read from the device are still
                // available to both checks after the cash is disposed.
                SystemFlag euroRegSystemFlags = null;
                using (Cash cash = CreateCash())
                {
                    cash.TestCommunication();
                    euroRegSystemFlags = cash.SystemFlag;

                    ret = "Test komunikácie prebehol úspešne.";
                    // The F50 Mini, F50 Cash and F150 Flexy models skip the firmware block; the
                    // same three models are handled separately in ControlSafeMode, ControlDateTime
                    // and the burst test.
                    if (cash.CashType != CashType.EuroF50Mini && cash.CashType != CashType.EuroF50Cash
                        && cash.CashType != CashType.EuroF150Flexy)
                    {
                        //kontrola verzie firmvéru
                        try
                        {
                            ret += string.Format("\n\nFW:{0}(S:{1}), Protokol: {2}, Typ: {3}, Počet PLU: {4}",
                                cash.EuroComm.CashOptions.CashInfo.FirmwareVersionStr,
                                cash.EuroComm.CashOptions.CashInfo.FimwareVersionSerial,
                                cash.EuroComm.CashOptions.CashInfo.ProtocolVersion,
                                Galviren.Classes.GlobalGalviren.TrimOrEmpty(cash.EuroComm.CashOptions.CashInfo.Name) + " " +
                                    Galviren.Classes.GlobalGalviren.TrimOrEmpty(cash.EuroComm.CashOptions.CashInfo.PrinterType),
                                cash.EuroComm.CashOptions.CashInfo.CountPlu);

                            // Copies the information read from the device into the config and
                            // refreshes both the config and the grid, so the grid shows the device
                            // values.
                            var config = prgProperties.SelectedObject as ConfigRegTelbetec;
                            config.CashInfo = cash.EuroComm.CashOptions.CashInfo;
                            config.Refresh();

                            prgProperties.Refresh();
                        }
                        catch (System.Exception fwex)
                        {
                            ret += "\n" + fwex.Message;
                        }
                    }
                }

                // Each warning is added with a leading newline, and a heading goes in front only
                // when there is at least one, e.g. two failures give "\n\nUpozornenie:\nA\nB".
                string utzraz = "";
                //kontrola systémového príznaku
                try
                {
                    // Each check has its own try, so a failed safe-mode check does not stop the
                    // clock check.
                    ControlSafeMode(euroRegSystemFlags);
                }
                catch (System.Exception ex)
                {
                    utzraz = utzraz + "\n" + ex.Message;
                }

                //kontrola času nastaveného na zariadení
                try
                {
                    ControlDateTime(euroRegSystemFlags);
                }
                catch (System.Exception ex)
                {
                    utzraz = utzraz + "\n" + ex.Message;
                }

                if (utzraz != "")
                    utzraz = "\n\nUpozornenie:" + utzraz;
                ret = ret + utzraz;

                Msg(ret);
            }
            catch (Exception ex)
            {
                Galviren.Classes.GlobalGalviren.HandleException(ex, false);
                Msg("Test komunikácie zlyhal. " + ex.Message);
            }
        }

        public void Msg(string text)
        {
            MessageBox.Show(text, Galviren.Classes.GlobalGalviren.ProductName, MessageBoxButtons.OK,
                MessageBoxIcon.Information);
        }
        #endregion

        #region Create pokladnice

        /// <summary>
        /// The caller owns the returned Cash and must dispose it.
        /// </summary>
        private Cash CreateCash()
        {
            Cash cash = new Cash();
            ConfigRegTelbetec cnf = new ConfigRegTelbetec();
            // SavePage replaces the freshly created config, so the grid's selected object is what
            // gets initialized; it is null when no ConfigRegTelbetec is loaded.
            cnf = SavePage();

            cash.Initialize2(cnf);
            return cash;
        }


        #endregion

        /// <summary>
        /// Reads the system flags from the device again instead of using flags read earlier;
        /// SafeMode 0 means the power-saving mode is off. The finally block disposes the cash even
        /// when the read throws.
        /// </summary>
        private void btnSafeModeControl_Click(object sender, System.EventArgs e)
        {
            Cash cash = CreateCash();
            try
            {
                cash.ReadSystemFlag();
                if (cash.SystemFlag.SafeMode == 0)
                    Msg("Úsporný režim je vypnutý.");
                else
                    Msg("Úsporný režim je zapnutý! Ak budete používať pokladňu na on-line predaj, odporúčame ho vypnúť (vypnete ho v systémových príznakoch na pokladni).");
            }
            catch (Exception ex)
            {
                Galviren.Classes.GlobalGalviren.HandleException(ex, false);
                Msg("Vyčítanie systémových príznakov pokladne zlyhalo. " + ex.Message);
            }
            finally
            {
                if (cash != null)
                    cash.Dispose();
            }
        }


        /// <summary>
        /// Reads the check setting and the model type through the Config of a new Cash, and returns
        /// without throwing when the check is turned off or the model is one of the three excluded
        /// types. Otherwise it throws a MessageException if the flags passed in have a non-zero
        /// SafeMode.
        /// </summary>
        private void ControlSafeMode(SystemFlag euroRegSystemFlags)
        {
            Cash cash = CreateCash();

            try
            {
                if (cash.Config.ControlSafeMode == false ||
                    cash.Config.CashType == CashType.EuroF150Flexy ||
                    cash.Config.CashType == CashType.EuroF50Mini ||
                    cash.Config.CashType == CashType.EuroF50Cash)
                    return;

                if (euroRegSystemFlags.SafeMode != 0)
                    throw new Galviren.Classes.MessageException("Na pokladni nie je vypnytý úsporný režim, čo môže spôsobovať problémy pri on-line predaji.");
            }
            finally
            {
                if (cash != null)
                    cash.Dispose();
            }
        }

        /// <summary>
        /// For the three excluded models the time is read from the device through a model-specific
        /// object; for all other models the Date from the system flags read earlier is used.
        /// </summary>
        private void ControlDateTime(SystemFlag euroRegSystemFlags)
        {
            Cash cash = CreateCash();

            try
            {
                if (cash.Config.CheckDateTime == false)
                    return;

                DateTime dt = DateTime.Now;
                if (cash.Config.CashType == CashType.EuroF150Flexy)
                    dt = cash.Euro150.GetDateTime();
                else if (cash.Config.CashType == CashType.EuroF50Mini)
                    dt = cash.Euro50.GetDateTime();
                else if (cash.Config.CashType == CashType.EuroF50Cash)
                    dt = cash.Euro50Cash.GetDateTime();
                else
                    dt = euroRegSystemFlags.Date;


                // The absolute difference makes the check work in both directions: with a
                // tolerance of 5, a device clock 3 minutes behind passes, and one 6 minutes ahead
                // throws.
                if (Math.Abs((DateTime.Now - dt).TotalMinutes) > cash.Config.CheckDateTimeTolerance)
                    throw new Galviren.Classes.MessageException(string.Format("Na zariadení je nastavený nesprávny čas. Aktuálny čas je: {0}, čas na zariadení je: {1}.",
                        DateTime.Now.ToString("dd.MM.yyy HH:mm:ss"), dt.ToString("dd.MM.yyy HH:mm:ss")));
            }
            finally
            {
                if (cash != null)
                    cash.Dispose();
            }
        }



        /// <summary>
        /// A null config is replaced by a new default one. The config's type gets an
        /// expandable-properties description provider on every call, and the config must implement
        /// IDynamicAttributeManager or the cast throws InvalidCastException.
        /// </summary>
        public void LoadPage(ConfigRegTelbetec config)
        {
            if (config == null)
                config = new ConfigRegTelbetec();

            if (this.Parent != null)
                this.prgProperties.BackColor = this.Parent.BackColor;

            TypeDescriptor.AddProvider(new ExpandablePropertiesTypeDescriptionProvider(
                config.GetType()), config.GetType());

            if (config != null)
            {
                IDynamicAttributeManager dm = (IDynamicAttributeManager)config;
                // The grid is given to the attribute manager and refreshed before it becomes
                // SelectedObject, so the dynamic attributes are in place when the grid first reads
                // the object.
                dm.PropertyGrid = this.prgProperties;
                dm.Refresh();
            }
            this.prgProperties.SelectedObject = config;
        }

        /// <summary>
        /// Returns the grid's own selected object, not a copy, or null if that object is not a
        /// ConfigRegTelbetec.
        /// </summary>
        public ConfigRegTelbetec SavePage()
        {
            return this.prgProperties.SelectedObject as ConfigRegTelbetec;
        }

        /// <summary>
        /// For the three excluded models it only shows a message and returns; for other models it
        /// opens the BurstTest dialog modally, centred on the screen, and passes it the cash it
        /// created.
        /// </summary>
        private void btnBurstTest_Click(object sender, EventArgs e)
        {
            Cash cash = CreateCash();
            if (cash.Config.CashType == CashType.EuroF50Mini || cash.Config.CashType == CashType.EuroF150Flexy
                || cash.Config.CashType == CashType.EuroF50Cash)
            {
                Msg("Pre daný typ pokladne nie je test spoľahlivosti prístupný.");
                return;
            }

            Galviren.Classes.Device.EuroReg.BurstTest btt = new Galviren.Classes.Device.EuroReg.BurstTest(cash);
            btt.StartPosition = FormStartPosition.CenterScreen;
            btt.ShowDialog();
        }
    }
}
