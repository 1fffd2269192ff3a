/*
 * Sends a date and time to the device, defaulting to the computer clock. valueChanged is set once
 * the picker is edited. Until then, OK sends DateTime.Now as read at click time rather than the
 * value filled in when the form opened. On success an info box shows the sent value and the dialog
 * closes with OK; an error answer keeps it open.
 */
using System;
using System.Windows.Forms;
using Galviren.Classes;
using Galviren.Classes.ProcessingData;
using Galviren.Properties;

namespace Galviren.Forms
{
    /// <summary>
    /// Nastavenie datumu a casu zariadenia. Ponuka aktualny cas pocitaca.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class frmSetDateTime : GalvirenForm
    {
        private readonly OutputDevice device;
        private DateTimePicker dtpDateTime;
        private Button btnOk;
        private Button btnCancel;
        private bool valueChanged;

        public frmSetDateTime(OutputDevice device)
        {
            this.device = device;
            InitializeComponent();
            LoadIcon();
            this.Text = Resources.MenuSetDateTime;
            btnOk.Text = Resources.OK;
            btnCancel.Text = Resources.Close;
            // This assignment comes before the ValueChanged subscription below, so it does not
            // count as a user change.
            dtpDateTime.Value = DateTime.Now;
            // Kym pouzivatel cas nezmeni, posiela sa cas pocitaca v okamihu potvrdenia.
            dtpDateTime.ValueChanged += (s, e) => valueChanged = true;
        }

        private void InitializeComponent()
        {
            this.dtpDateTime = new DateTimePicker();
            this.btnOk = new Button();
            this.btnCancel = new Button();
            this.SuspendLayout();

            this.dtpDateTime.CustomFormat = "dd.MM.yyyy HH:mm:ss";
            this.dtpDateTime.Format = DateTimePickerFormat.Custom;
            this.dtpDateTime.Location = new System.Drawing.Point(12, 12);
            this.dtpDateTime.Size = new System.Drawing.Size(230, 22);
            this.dtpDateTime.TabIndex = 1;

            this.btnOk.Location = new System.Drawing.Point(82, 46);
            this.btnOk.Size = new System.Drawing.Size(78, 24);
            this.btnOk.TabIndex = 2;
            this.btnOk.Click += new EventHandler(this.btnOk_Click);

            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(164, 46);
            this.btnCancel.Size = new System.Drawing.Size(78, 24);
            this.btnCancel.TabIndex = 3;

            this.AcceptButton = this.btnOk;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(254, 82);
            this.Controls.AddRange(new Control[] { this.dtpDateTime, this.btnOk, this.btnCancel });
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmSetDateTime";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.ResumeLayout(false);
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            try
            {
                Cursor = Cursors.WaitCursor;
                // For example, if the form opened at 10:00:00 and OK is clicked at 10:02:15
                // without edits, 10:02:15 is sent.
                DateTime dateTime = valueChanged ? dtpDateTime.Value : DateTime.Now;
                odpoved answer = device.SetDateTime(dateTime);
                Cursor = Cursors.Default;
                if (answer.IsError)
                {
                    GlobalGalviren.GalvirenMsg.ShowErrorBox(this, answer.Message);
                    return;
                }
                GlobalGalviren.GalvirenMsg.ShowInfoBox(this, string.Format(Resources.DateTimeSet, dateTime.ToString("dd.MM.yyyy HH:mm:ss")));
                DialogResult = DialogResult.OK;
                Close();
            }
            catch (Exception ex)
            {
                Cursor = Cursors.Default;
                GlobalGalviren.HandleException(device, ex, true);
            }
        }
    }
}
