/*
 * Collects an interval report request, either by date range or by number range and either summary
 * or detailed, and sends it to the output device. The constructor sets both date pickers to today.
 * It then calls the radio handler once, so only the active pair of inputs is enabled when the form
 * first appears. On OK an IntervalReport is built carrying both ranges, but only the selected
 * range is checked for order before device.PrintIntervalReport is called. The dialog closes with
 * OK only when the returned odpoved reports no error.
 */
using System;
using System.Windows.Forms;
using Galviren.Classes;
using Galviren.Classes.ProcessingData;
using Galviren.Properties;

namespace Galviren.Forms
{
    /// <summary>
    /// Intervalova uzavierka zariadenia: podla datumov alebo podla cisel dokladov, suhrnna alebo podrobna.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class frmIntervalReport : GalvirenForm
    {
        private readonly OutputDevice device;
        private RadioButton rbtnDate;
        private RadioButton rbtnNo;
        private DateTimePicker dtpStart;
        private DateTimePicker dtpEnd;
        private NumericUpDown nudStart;
        private NumericUpDown nudEnd;
        private CheckBox chkDetail;
        private Button btnOk;
        private Button btnCancel;

        public frmIntervalReport(OutputDevice device)
        {
            this.device = device;
            InitializeComponent();
            LoadIcon();
            this.Text = Resources.MenuIntervalReport;
            btnOk.Text = Resources.OK;
            btnCancel.Text = Resources.Close;
            dtpStart.Value = dtpEnd.Value = DateTime.Today;
            // rbtnNo has no handler of its own. Checking either radio button unchecks the other,
            // which raises rbtnDate.CheckedChanged both ways, so this one handler keeps the
            // enabled states in step.
            rbtnDate_CheckedChanged(this, EventArgs.Empty);
        }

        private void InitializeComponent()
        {
            this.rbtnDate = new RadioButton();
            this.rbtnNo = new RadioButton();
            this.dtpStart = new DateTimePicker();
            this.dtpEnd = new DateTimePicker();
            this.nudStart = new NumericUpDown();
            this.nudEnd = new NumericUpDown();
            this.chkDetail = new CheckBox();
            this.btnOk = new Button();
            this.btnCancel = new Button();
            this.SuspendLayout();

            this.rbtnDate.Checked = true;
            this.rbtnDate.Location = new System.Drawing.Point(12, 12);
            this.rbtnDate.Size = new System.Drawing.Size(110, 22);
            this.rbtnDate.Text = "Podľa dátumu";
            this.rbtnDate.CheckedChanged += new EventHandler(this.rbtnDate_CheckedChanged);

            this.dtpStart.Format = DateTimePickerFormat.Short;
            this.dtpStart.Location = new System.Drawing.Point(128, 12);
            this.dtpStart.Size = new System.Drawing.Size(110, 22);
            this.dtpEnd.Format = DateTimePickerFormat.Short;
            this.dtpEnd.Location = new System.Drawing.Point(244, 12);
            this.dtpEnd.Size = new System.Drawing.Size(110, 22);

            this.rbtnNo.Location = new System.Drawing.Point(12, 44);
            this.rbtnNo.Size = new System.Drawing.Size(110, 22);
            this.rbtnNo.Text = "Podľa čísla";

            this.nudStart.Location = new System.Drawing.Point(128, 44);
            this.nudStart.Size = new System.Drawing.Size(110, 22);
            this.nudStart.Minimum = 1;
            this.nudStart.Maximum = 999999;
            this.nudEnd.Location = new System.Drawing.Point(244, 44);
            this.nudEnd.Size = new System.Drawing.Size(110, 22);
            this.nudEnd.Minimum = 1;
            this.nudEnd.Maximum = 999999;

            this.chkDetail.Location = new System.Drawing.Point(12, 76);
            this.chkDetail.Size = new System.Drawing.Size(226, 22);
            this.chkDetail.Text = "Podrobná";

            this.btnOk.Location = new System.Drawing.Point(194, 108);
            this.btnOk.Size = new System.Drawing.Size(78, 24);
            this.btnOk.Click += new EventHandler(this.btnOk_Click);
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(276, 108);
            this.btnCancel.Size = new System.Drawing.Size(78, 24);

            this.AcceptButton = this.btnOk;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(366, 144);
            this.Controls.AddRange(new Control[] { this.rbtnDate, this.dtpStart, this.dtpEnd, this.rbtnNo, this.nudStart, this.nudEnd, this.chkDetail, this.btnOk, this.btnCancel });
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmIntervalReport";
            this.ShowInTaskbar = false;
            this.ResumeLayout(false);
        }

        private void rbtnDate_CheckedChanged(object sender, EventArgs e)
        {
            dtpStart.Enabled = dtpEnd.Enabled = rbtnDate.Checked;
            nudStart.Enabled = nudEnd.Enabled = !rbtnDate.Checked;
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            try
            {
                // Both ranges are always filled in, and StartEndIsDate tells the device which one
                // applies. Date drops the time part, so choosing the same day as start and end
                // gives equal values.
                var report = new IntervalReport
                {
                    Detail = chkDetail.Checked,
                    StartEndIsDate = rbtnDate.Checked,
                    StartDate = dtpStart.Value.Date,
                    EndDate = dtpEnd.Value.Date,
                    StartNo = (int)nudStart.Value,
                    EndNo = (int)nudEnd.Value
                };
                // Only the selected pair is validated. Dates 10.5 to 9.5 are rejected, but numbers
                // 50 to 10 pass when the date option is chosen.
                if (report.StartEndIsDate ? report.StartDate > report.EndDate : report.StartNo > report.EndNo)
                {
                    GlobalGalviren.GalvirenMsg.ShowWarningBox(this, "Začiatok intervalu je za jeho koncom.");
                    return;
                }
                Cursor = Cursors.WaitCursor;
                odpoved answer = device.PrintIntervalReport(report, false);
                Cursor = Cursors.Default;
                if (!answer.IsError)
                {
                    DialogResult = DialogResult.OK;
                    Close();
                }
                else if (!string.IsNullOrEmpty(answer.Message))
                {
                    // Reached only for an error that has text. An error whose Message is null or
                    // empty leaves the dialog open with no notice.
                    GlobalGalviren.GalvirenMsg.ShowErrorBox(this, answer.Message);
                }
            }
            catch (Exception ex)
            {
                // Resets the cursor, which is still WaitCursor if PrintIntervalReport threw.
                Cursor = Cursors.Default;
                GlobalGalviren.HandleException(device, ex, true);
            }
        }
    }
}
