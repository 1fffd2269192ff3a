/*
 * A dialog that stress-tests communication by calling TestDevice on the given cash object a chosen
 * number of times on a BackgroundWorker. The worker thread only calls the device and reports each
 * outcome. Counters and labels change only in ProgressChanged, on the UI thread. The Start button
 * doubles as Stop. Closing during a run is deferred until the worker ends, and the form disposes
 * the cash object when it closes, so callers must not use it afterwards.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using TorneLio;

namespace Galviren.Classes.Device.EuroReg
{
    /// <summary>
    /// Test spoľahlivosti komunikácie s pokladnicou Euro: opakuje test komunikácie a počíta
    /// úspešné a neúspešné pokusy. Pokladnicu po zatvorení okna uvoľní.
    /// </summary>
    [ComVisible(false)]
    public class BurstTest : Form
    {
        private readonly Cash cash;
        private int okCount;
        private int errorCount;
        /// <summary>
        /// Set when the user closes the window during a run, so that RunWorkerCompleted closes it
        /// once the worker has stopped.
        /// </summary>
        private bool closeRequested;

        private NumericUpDown nudCount;
        private Button btnStart;
        private Label lblCount;
        private Label lblResult;
        private Label lblLastError;
        private BackgroundWorker worker;

        public BurstTest(Cash cash)
        {
            this.cash = cash;
            InitializeComponent();
            ShowResult(0);
        }

        private void InitializeComponent()
        {
            this.lblCount = new Label { Text = "Počet testov:", Location = new System.Drawing.Point(12, 15), AutoSize = true };
            this.nudCount = new NumericUpDown { Location = new System.Drawing.Point(110, 12), Size = new System.Drawing.Size(90, 20), Minimum = 1, Maximum = 100000, Value = 100 };
            this.btnStart = new Button { Text = "Štart", Location = new System.Drawing.Point(215, 10), Size = new System.Drawing.Size(75, 23), UseVisualStyleBackColor = true };
            this.lblResult = new Label { Location = new System.Drawing.Point(12, 45), Size = new System.Drawing.Size(380, 20) };
            this.lblLastError = new Label { Location = new System.Drawing.Point(12, 70), Size = new System.Drawing.Size(380, 60) };
            this.worker = new BackgroundWorker { WorkerReportsProgress = true, WorkerSupportsCancellation = true };

            this.btnStart.Click += new EventHandler(this.btnStart_Click);
            this.worker.DoWork += new DoWorkEventHandler(this.worker_DoWork);
            this.worker.ProgressChanged += new ProgressChangedEventHandler(this.worker_ProgressChanged);
            this.worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.worker_RunWorkerCompleted);
            this.FormClosing += new FormClosingEventHandler(this.BurstTest_FormClosing);
            this.FormClosed += new FormClosedEventHandler(this.BurstTest_FormClosed);

            this.Controls.AddRange(new Control[] { this.lblCount, this.nudCount, this.btnStart, this.lblResult, this.lblLastError });
            this.ClientSize = new System.Drawing.Size(404, 140);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Text = "Test spoľahlivosti komunikácie";
        }

        private void ShowResult(int done)
        {
            // The total is read live from nudCount, which stays disabled during a run, so it
            // matches the count passed to the worker.
            lblResult.Text = string.Format("Vykonané: {0}/{1}   Úspešné: {2}   Neúspešné: {3}", done, nudCount.Value, okCount, errorCount);
        }

        private void btnStart_Click(object sender, EventArgs e)
        {
            if (worker.IsBusy)
            {
                worker.CancelAsync();
                return;
            }
            okCount = errorCount = 0;
            lblLastError.Text = "";
            nudCount.Enabled = false;
            btnStart.Text = "Stop";
            ShowResult(0);
            worker.RunWorkerAsync((int)nudCount.Value);
        }

        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            int count = (int)e.Argument;
            // Cancellation is checked only between calls, so a TestDevice already in progress
            // finishes before the loop stops.
            for (int i = 0; i < count && !worker.CancellationPending; i++)
            {
                string error = null;
                try
                {
                    cash.clsCash.TestDevice();
                }
                catch (Exception ex)
                {
                    // Catching per iteration keeps one failure from ending the run; the message
                    // travels as the progress user state, and null means success.
                    error = ex.Message;
                }
                worker.ReportProgress(0, error);
            }
        }

        private void worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            string error = e.UserState as string;
            if (error == null)
                okCount++;
            else
            {
                errorCount++;
                lblLastError.Text = "Posledná chyba: " + error;
            }
            // Done is derived from the two counters: for example, 3 successes and 1 failure show
            // 4.
            ShowResult(okCount + errorCount);
        }

        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            nudCount.Enabled = true;
            btnStart.Text = "Štart";
            if (closeRequested)
                Close();
        }

        private void BurstTest_FormClosing(object sender, FormClosingEventArgs e)
        {
            // The running test is stopped first; the window closes when the worker finishes.
            if (worker.IsBusy)
            {
                closeRequested = true;
                worker.CancelAsync();
                // This keeps the form open; the cancelled worker's completion handler calls Close
                // again.
                e.Cancel = true;
            }
        }

        private void BurstTest_FormClosed(object sender, FormClosedEventArgs e)
        {
            // The form owns the Cash it was given from this point and releases it here.
            cash.Dispose();
        }
    }
}
