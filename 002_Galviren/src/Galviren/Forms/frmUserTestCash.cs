/*
 * Runs a test sale of one item on the device, built from a name, a price, a quantity and a rate
 * picked in cmbDph. lblTotal is recomputed as price times quantity whenever either numeric box
 * changes its text. btnSale builds a one-item Bill and logs the action. It calls
 * ServerManager.OnStartSale before the send and OnEndSale or OnErrorSale after it. The button is
 * disabled during the send and enabled again in finally, and the form stays open for further
 * sales.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Galviren.Classes;
using Galviren.Classes.ProcessingData;
using Galviren.Core;
using Galviren.Properties;

namespace Galviren.Forms
{
    /// <summary>
    /// Jednoduchy testovaci predaj jednej polozky na zariadeni.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class frmUserTestCash : GalvirenForm
    {
        private readonly OutputDevice device;
        private TextBox txtName;
        private NumericTextBox ntxtPrice;
        private NumericTextBox ntxtQuantity;
        private ComboBox cmbDph;
        private Label lblTotal;
        private Button btnSale;
        private Button btnClose;

        public frmUserTestCash(OutputDevice device)
        {
            this.device = device;
            InitializeComponent();
            LoadIcon();
            this.Text = Resources.MenuSimpleSale + " - " + device.GetDeviceName();
            btnSale.Text = Resources.MenuSimpleSale;
            btnClose.Text = Resources.Close;
            // The combo items are whatever Country.MatchCountry returns for the two string lists.
            // They are converted with Convert.ToDecimal at sale time, so they must be numeric.
            cmbDph.Items.AddRange(Country.MatchCountry(new object[] { "20", "10", "0" }, new object[] { "21", "12", "0" }));
            cmbDph.SelectedIndex = 0;
            // Called once so the label shows the initial total of 0.01 x 1 before any edit.
            RefreshTotal(this, EventArgs.Empty);
        }

        private void InitializeComponent()
        {
            this.txtName = new TextBox();
            this.ntxtPrice = new NumericTextBox();
            this.ntxtQuantity = new NumericTextBox();
            this.cmbDph = new ComboBox();
            this.lblTotal = new Label();
            this.btnSale = new Button();
            this.btnClose = new Button();
            this.SuspendLayout();

            var labels = new[] { "Názov", "Cena", "Množstvo", "DPH %" };
            var inputs = new Control[] { this.txtName, this.ntxtPrice, this.ntxtQuantity, this.cmbDph };
            for (int i = 0; i < inputs.Length; i++)
            {
                this.Controls.Add(new Label { Text = labels[i], Location = new System.Drawing.Point(12, 15 + i * 30), Size = new System.Drawing.Size(90, 20) });
                inputs[i].Location = new System.Drawing.Point(105, 12 + i * 30);
                inputs[i].Size = new System.Drawing.Size(170, 22);
                inputs[i].TabIndex = i + 1;
                this.Controls.Add(inputs[i]);
            }
            this.txtName.Text = "Test";
            this.txtName.MaxLength = 30;

            this.ntxtPrice.NumericPrecision = 8;
            this.ntxtPrice.NumericScaleOnFocus = 2;
            this.ntxtPrice.NumericScaleOnLostFocus = 2;
            this.ntxtPrice.ZeroIsValid = false;
            this.ntxtPrice.SelectOnEntry = true;
            this.ntxtPrice.TextAlign = HorizontalAlignment.Right;
            this.ntxtPrice.NumericValue = 0.01m;
            this.ntxtPrice.TextChanged += new EventHandler(this.RefreshTotal);

            this.ntxtQuantity.AllowCutZero = true;
            this.ntxtQuantity.AllowIncDec = true;
            this.ntxtQuantity.NumericPrecision = 8;
            this.ntxtQuantity.NumericScaleOnFocus = 3;
            this.ntxtQuantity.NumericScaleOnLostFocus = 3;
            this.ntxtQuantity.ZeroIsValid = false;
            this.ntxtQuantity.SelectOnEntry = true;
            this.ntxtQuantity.TextAlign = HorizontalAlignment.Right;
            this.ntxtQuantity.NumericValue = 1;
            this.ntxtQuantity.TextChanged += new EventHandler(this.RefreshTotal);

            this.cmbDph.DropDownStyle = ComboBoxStyle.DropDownList;

            this.lblTotal.Location = new System.Drawing.Point(12, 135);
            this.lblTotal.Size = new System.Drawing.Size(263, 20);
            this.lblTotal.TextAlign = System.Drawing.ContentAlignment.MiddleRight;

            this.btnSale.Location = new System.Drawing.Point(12, 165);
            this.btnSale.Size = new System.Drawing.Size(193, 24);
            this.btnSale.TabIndex = 5;
            this.btnSale.Click += new EventHandler(this.btnSale_Click);

            this.btnClose.DialogResult = DialogResult.Cancel;
            this.btnClose.Location = new System.Drawing.Point(209, 165);
            this.btnClose.Size = new System.Drawing.Size(66, 24);
            this.btnClose.TabIndex = 6;
            this.btnClose.Click += (s, e) => Close();

            this.CancelButton = this.btnClose;
            this.ClientSize = new System.Drawing.Size(287, 201);
            this.Controls.AddRange(new Control[] { this.lblTotal, this.btnSale, this.btnClose });
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmUserTestCash";
            this.ResumeLayout(false);
        }

        private void RefreshTotal(object sender, EventArgs e)
        {
            // N2 formats with two decimals in the current culture. For example, price 1.25 and
            // quantity 3.000 show 3.75.
            lblTotal.Text = Resources.BillTotal + " " + (ntxtPrice.NumericValue * ntxtQuantity.NumericValue).ToString("N2");
        }

        private void btnSale_Click(object sender, EventArgs e)
        {
            var bill = new Bill
            {
                BillItems = new List<BillItem>
                {
                    new BillItem
                    {
                        // A blank or whitespace-only name falls back to Test.
                        Name = txtName.Text.Trim().Length > 0 ? txtName.Text.Trim() : "Test",
                        UnitText = Resources.PiecesUnitShortcut,
                        Dph = new Dph(Convert.ToDecimal(cmbDph.SelectedItem)),
                        UnitPrice = ntxtPrice.NumericValue,
                        Quantity = ntxtQuantity.NumericValue,
                        SpecificationSale = SaleItemTask.Normal
                    }
                }
            };
            try
            {
                btnSale.Enabled = false;
                Cursor = Cursors.WaitCursor;
                GlobalGalviren.ServerManager.LogAction(Resources.MenuSimpleSale + ": " + device.GetDeviceName());
                GlobalGalviren.ServerManager.OnStartSale(bill);
                bool success;
                // The outcome comes back through success. On false, the error text is taken from
                // DeviceState.EventText and the bill's returned answers are passed to
                // HandleMessage.
                device.SendBill(bill, out success, ListeningServerType.None);
                if (success)
                {
                    GlobalGalviren.ServerManager.OnEndSale(bill);
                }
                else
                {
                    GlobalGalviren.ServerManager.OnErrorSale(bill, device.DeviceState.EventText);
                    bill.ReturnedAnswerCollection.HandleMessage(true);
                }
            }
            catch (Exception ex)
            {
                // An exception raised anywhere in the sale, including from OnStartSale itself, is
                // also reported through OnErrorSale with its message.
                GlobalGalviren.ServerManager.OnErrorSale(bill, ex.Message);
                GlobalGalviren.HandleException(device, ex, true);
            }
            finally
            {
                Cursor = Cursors.Default;
                btnSale.Enabled = true;
            }
        }
    }
}
