/*
 * Shows a progress window driven from a worker thread: a bar or animated picture, a status label,
 * a counter, a collapsible log and a stop button. Update entry points start the matching setter
 * with delegate BeginInvoke on a thread-pool thread. The setter then re-posts itself to the UI
 * thread through Control.BeginInvoke, and an EndAsyncEvent callback ends the delegate call and
 * traces any exception. Most UI-thread setters check IsAlive first, because queued calls can
 * arrive after the form has disposed itself. FormClosing cancels unless RequestedToClose or
 * RequestCloseByLoad is set, and a one-second timer keeps retrying Close once RequestedToClose is
 * true.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace Tools.Windows.Forms
{
    public class InnerProgressForm2 : System.Windows.Forms.Form
    {
        /// <summary>
        /// The close timer starts at construction and ticks every second for the life of the form;
        /// a tick does nothing until RequestedToClose is true.
        /// </summary>
        public InnerProgressForm2()
        {
            InitializeComponent();
            closeTimer = new System.Windows.Forms.Timer();
            closeTimer.Interval = 1000;
            closeTimer.Tick += new EventHandler(closeTimer_Tick);
            closeTimer.Enabled = true;
        }

        /// <summary>
        /// Static, so every instance of this form traces to the same source unless the setter
        /// replaces it; ProgressTraceSourceName is a const, which is why this initializer can use
        /// it even though it is declared further down.
        /// </summary>
        private static TraceS traceS = TraceS.GetTrace(ProgressTraceSourceName);
        public static TraceS TraceS
        {
            get { return InnerProgressForm2.traceS; }
            set { InnerProgressForm2.traceS = value; }
        }

        public const string ProgressTraceSourceName = "ToolsInnerProgress";

        /// <summary>
        /// Set by Close; it makes FormClosing allow the close and makes closeTimer_Tick keep
        /// retrying it.
        /// </summary>
        private bool requestedToClose = false;
        public bool RequestedToClose
        {
            get { return requestedToClose; }
            set { requestedToClose = value; }
        }

        bool isShowed = false;
        public bool IsShowed
        {
            get { return isShowed; }
        }

        bool isClosed = false;
        internal bool IsClosed
        {
            get { return isClosed; }
        }

        /// <summary>
        /// When true before the form loads, Progress_Load closes the form at once; Close also sets
        /// it, and FormClosed clears it again.
        /// </summary>
        bool requestCloseByLoad = false;
        public bool RequestCloseByLoad
        {
            get { return requestCloseByLoad; }
            set { requestCloseByLoad = value; }
        }

        bool activateForm = true;
        public bool ActivateForm
        {
            get { return activateForm; }
            set { activateForm = value; }
        }

        private void Progress_Load(object sender, EventArgs e)
        {
            try
            {
                this.isClosed = false;
                // A pending close request takes precedence over activation; the try block still
                // goes on to write the start log line and set isShowed after base.Close returns.
                if (requestCloseByLoad)
                    base.Close();
                else if (activateForm)
                    Activate();

                ProgressAddLog("Spustenie (v" + Version + ")");
                isShowed = true;
            }
            catch (Exception ex)
            {
                TraceS.TraceError("{0}: {1}", DateTime.Now.ToString(), ex);
            }
        }

        string version;
        /// <summary>
        /// Reads the assembly version once and caches it; only an empty cached value causes a new
        /// read.
        /// </summary>
        private string Version
        {
            get
            {
                if (string.IsNullOrEmpty(version))
                    version = GetType().Assembly.GetName().Version.ToString();
                return version;
            }
        }

        private void button1_Click(object sender, EventArgs e)
        {
            Close();
        }

        System.Windows.Forms.Timer closeTimer = null;

        /// <summary>
        /// Cancels every close that did not come through Close or RequestCloseByLoad, so the
        /// title-bar close button has no effect while work runs; an allowed close hides the form
        /// first.
        /// </summary>
        private void Progress_FormClosing(object sender, FormClosingEventArgs e)
        {
            try
            {
                if (!requestCloseByLoad && !this.RequestedToClose)
                    e.Cancel = true;
                else
                    this.Visible = false;
            }
            catch (Exception ex)
            {
                TraceS.TraceError("{0}: {1}", DateTime.Now.ToString(), ex);
            }
        }

        /// <summary>
        /// Runs after a close has gone through. It resets the flags so IsShowed reports false,
        /// disposes the timer and disposes the form, after which IsAlive returns false and queued
        /// UI updates return early.
        /// </summary>
        private void ProgressForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            try
            {
                this.isClosed = true;
                this.requestCloseByLoad = false;
                this.isShowed = false;
                try
                {
                    closeTimer.Dispose();
                }
                catch (Exception) { }
                this.Dispose();
            }
            catch (Exception ex)
            {
                TraceS.TraceError("{0}: {1}", DateTime.Now.ToString(), ex);
            }
        }

        private delegate void CloseHandler();
        /// <summary>
        /// Runs Close on a thread-pool thread through delegate BeginInvoke, so the caller never
        /// waits; Close then marshals itself to the UI thread when InvokeRequired is true.
        /// </summary>
        internal void InvokeClose()
        {
            try
            {
                new CloseHandler(this.Close).BeginInvoke(new AsyncCallback(InvokeClose_EndAsyncEvent), null);
            }
            catch (Exception ex)
            {
                TraceS.TraceError("{0}: {1}", DateTime.Now.ToString(), ex);
            }
        }

        void InvokeClose_EndAsyncEvent(IAsyncResult iar)
        {
            try
            {
                // The IAsyncResult from a delegate BeginInvoke is an AsyncResult whose
                // AsyncDelegate is the delegate to end; EndInvoke rethrows any exception from the
                // call, so it gets traced here. The other EndAsyncEvent callbacks below follow the
                // same steps.
                var ar = (System.Runtime.Remoting.Messaging.AsyncResult)iar;
                var invokedMethod = (CloseHandler)ar.AsyncDelegate;

                invokedMethod.EndInvoke(iar);
            }
            catch (Exception ex)
            {
                TraceS.TraceError("{0}: {1}", DateTime.Now.ToString(), ex);
            }
        }

        /// <summary>
        /// Hides Form.Close with new, so only calls through this type reach it; code holding a
        /// plain Form reference still gets base.Close, which FormClosing may cancel.
        /// RequestedToClose is set first, so the timer keeps retrying even if this attempt fails or
        /// is re-posted.
        /// </summary>
        internal new void Close()
        {
            RequestedToClose = true;
            try
            {
                if (this.InvokeRequired)
                {
                    this.BeginInvoke(new CloseHandler(Close));
                }
                else
                {
                    // Hides the form at once and sets requestCloseByLoad, so a form that has not
                    // loaded yet closes itself in Progress_Load and FormClosing lets the close
                    // through.
                    this.Visible = false;
                    requestCloseByLoad = true;
                    if (IsAlive)
                    {
                        // Form.Close throws InvalidOperationException during handle creation, so
                        // it is retried up to 20 times with a 20 ms sleep each time. This holds
                        // the UI thread for about 400 ms at most; if every attempt fails, the
                        // timer takes over.
                        int ci = 0;
                        while (ci < 20)
                        {
                            ci++;
                            try
                            {
                                base.Close();
                                break;
                            }
                            catch (InvalidOperationException)
                            {
                                Thread.Sleep(20);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                TraceS.TraceError("{0}: {1}", DateTime.Now.ToString(), ex);
            }
        }

        /// <summary>
        /// Time of the first tick that saw RequestedToClose; it drives the 10-second fallback and
        /// is never reset.
        /// </summary>
        DateTime? firstRequestToCloseCheck = null;
        private void closeTimer_Tick(object sender, EventArgs e)
        {
            if (RequestedToClose)
            {
                if (!firstRequestToCloseCheck.HasValue)
                    firstRequestToCloseCheck = DateTime.Now;
                try
                {
                    this.Close();
                }
                catch (Exception) { }
                // Once more than 10 seconds have passed since the first request, base.Close is
                // also called directly on each tick, which skips this class's Close and its retry
                // loop; for example, if the request was first seen at t = 0 s, the tick at t = 11
                // s takes this branch.
                if ((DateTime.Now - firstRequestToCloseCheck.Value).TotalSeconds > 10)
                {
                    try
                    {
                        base.Close();
                    }
                    catch (Exception) { }
                }
            }
        }

        private void ThisText(string text)
        {
            Text = text;
        }

        private void btnStop_Click(object sender, EventArgs e)
        {
            Stop();
        }

        /// <summary>
        /// Asks for confirmation with No as the default button. Only a Yes answer raises the
        /// cancellation flags, and the form stays open until Close is called.
        /// </summary>
        private void Stop()
        {
            try
            {
                if (System.Windows.Forms.MessageBox.Show("Naozaj si prajete prerušiť operáciu?", "Prerušenie operácie",
                        System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question,
                        System.Windows.Forms.MessageBoxDefaultButton.Button2) != DialogResult.Yes)
                    return;
                InnerProgress2.Progress.ProgressRequestToClose = true;
                // The second flag is set only when this instance is also an InnerProgressForm.
                if (this is InnerProgressForm) InnerProgress.ProgressRequestToClose = true;

            }
            catch (Exception ex)
            {
                TraceS.TraceError("{0}: {1}", DateTime.Now.ToString(), ex);
            }
        }

        private void btnLog_Click(object sender, EventArgs e)
        {
            try
            {
                // Toggles between a collapsed height of 122 and an expanded height of 272, with
                // 155 as the threshold. The caption is chosen from the new height, so after
                // expanding (272 > 155) the button reads "Viac <<". The log box is anchored on all
                // sides, so it grows and shrinks with the form.
                this.Size = new Size(this.Size.Width, Size.Height > 155 ? 122 : 272);
                btnLog.Text = Size.Height > 155 ? "Viac <<" : "Viac >>";
            }
            catch (Exception ex)
            {
                TraceS.TraceError("{0}: {1}", DateTime.Now.ToString(), ex);
            }
        }

        internal delegate void ProgressIntHandler(int i);
        /// <summary>
        /// Private; it is reached only through the ProgressMaximum setter.
        /// </summary>
        private void InvokeProgressMaximum(int max)
        {
            try
            {
                new ProgressIntHandler(SetProgressMaximum).BeginInvoke(max, new AsyncCallback(InvokeProgressMaximum_EndAsyncEvent), null);
            }
            catch (Exception ex)
            {
                TraceS.TraceError("{0}: {1}", DateTime.Now.ToString(), ex);
            }
        }

        void InvokeProgressMaximum_EndAsyncEvent(IAsyncResult iar)
        {
            try
            {
                var ar = (System.Runtime.Remoting.Messaging.AsyncResult)iar;
                var invokedMethod = (ProgressIntHandler)ar.AsyncDelegate;

                invokedMethod.EndInvoke(iar);
            }
            catch (Exception ex)
            {
                TraceS.TraceError("{0}: {1}", DateTime.Now.ToString(), ex);
            }
        }

        private void SetProgressMaximum(int max)
        {
            try
            {
                if (this.InvokeRequired)
                {
                    this.BeginInvoke(new ProgressIntHandler(SetProgressMaximum), new object[] { max });
                }
                else
                {
                    if (!IsAlive) return;
                    prgPrograss.Maximum = max;
                    // The counter is shown only for a non-zero maximum while the bar itself is
                    // visible, so it stays hidden in infinite mode.
                    lblCounter.Visible = max != 0 && prgPrograss.Visible;
                    this.Refresh();
                }
            }
            catch (Exception ex)
            {
                TraceS.TraceError("{0}: {1}", DateTime.Now.ToString(), ex);
            }
        }

        internal int ProgressMaximum
        {
            set
            {
                try
                {
                    InvokeProgressMaximum(value);
                }
                catch (Exception ex)
                {
                    TraceS.TraceError("{0}: {1}", DateTime.Now.ToString(), ex);
                }
            }
        }

        internal delegate void ProgressInt2Handler(int i, InnerProgressValueCollection innerProgresses);
        /// <summary>
        /// Entry point for value updates. newVal is a position on the bar, and innerProgresses
        /// supplies the counter's total; passing null resets the bar, the counter and the title to
        /// zero.
        /// </summary>
        internal void InvokeSetProgressValue(int newVal, InnerProgressValueCollection innerProgresses)
        {
            try
            {
                new ProgressInt2Handler(SetProgressValue).BeginInvoke(newVal, innerProgresses, new AsyncCallback(InvokeSetProgressValue_EndAsyncEvent), null);
            }
            catch (Exception ex)
            {
                TraceS.TraceError("{0}: {1}", DateTime.Now.ToString(), ex);
            }
        }

        void InvokeSetProgressValue_EndAsyncEvent(IAsyncResult iar)
        {
            try
            {
                var ar = (System.Runtime.Remoting.Messaging.AsyncResult)iar;
                var invokedMethod = (ProgressInt2Handler)ar.AsyncDelegate;

                invokedMethod.EndInvoke(iar);
            }
            catch (Exception ex)
            {
                TraceS.TraceError("{0}: {1}", DateTime.Now.ToString(), ex);
            }
        }

        private void SetProgressValue(int newVal, InnerProgressValueCollection innerProgresses)
        {
            try
            {
                if (this.InvokeRequired)
                {
                    this.BeginInvoke(new ProgressInt2Handler(SetProgressValue), new object[] { newVal, innerProgresses });
                }
                else
                {
                    if (!IsAlive) return;

                    if (innerProgresses != null)
                    {
                        int val = newVal;
                        // Clamps the value into the bar's range, because ProgressBar.Value throws
                        // ArgumentOutOfRangeException outside Minimum..Maximum.
                        if (val > prgPrograss.Maximum) val = prgPrograss.Maximum;
                        if (val < prgPrograss.Minimum) val = prgPrograss.Minimum;
                        prgPrograss.Value = val;
                        // Converts val to the collection's units: MaxValue / (1000000 / val)
                        // equals MaxValue * val / 1000000, and 1000000 is the collection's
                        // MaximumProgressValue. With MaxValue 200 and val 75000 this gives 200 /
                        // 13.33 = 15, shown as "15 / 200"; a val of 0 maps straight to 0.
                        double mid = val == 0 ? 0 : innerProgresses.MaxValue / (1000000d / val);
                        TraceS.TraceInformation("Before2ProgressValue: IPVC:{0},val:{1},IPVCMax:{2}", innerProgresses.Count, val, innerProgresses.MaxValue);
                        string lbl_text = ((int)mid).ToString() + " / " + innerProgresses.MaxValue.ToString();

                        string formText = "";
                        // The percentage is relative to the bar's maximum. With Maximum 1000000
                        // and val 75000, decimal math gives 7.5, which is truncated to "7%
                        // Priebehu"; a zero maximum leaves the title unchanged.
                        if (prgPrograss.Maximum != 0)
                        {
                            formText = ((int)(((decimal)val / (decimal)prgPrograss.Maximum) * 100)).ToString() + "% Priebehu";
                            Text = formText;
                        }
                        lblCounter.Text = lbl_text;
                        TraceS.TraceInformation("AfterProgressValue: IPVC:{0},val:{1},text:{2},IPVCMax:{3}", innerProgresses.Count, val, lbl_text, innerProgresses.MaxValue);
                    }
                    else
                    {
                        prgPrograss.Value = 0;
                        lblCounter.Text = "0 / 0";
                        this.Text = "0% Priebehu";

                    }
                    this.Refresh();
                }
            }
            catch (Exception ex)
            {
                TraceS.TraceError("{0}: {1}", DateTime.Now.ToString(), ex);
            }
        }

        internal delegate void ProgressStringHandler(string text);

        private void InvokeSetProgressText(string text)
        {
            try
            {
                new ProgressStringHandler(SetProgressText).BeginInvoke(text, new AsyncCallback(InvokeSetProgressText_EndAsyncEvent), null);
            }
            catch (Exception ex)
            {
                TraceS.TraceError("{0}: {1}", DateTime.Now.ToString(), ex);
            }
        }

        void InvokeSetProgressText_EndAsyncEvent(IAsyncResult iar)
        {
            try
            {
                var ar = (System.Runtime.Remoting.Messaging.AsyncResult)iar;
                var invokedMethod = (ProgressStringHandler)ar.AsyncDelegate;

                invokedMethod.EndInvoke(iar);
            }
            catch (Exception ex)
            {
                TraceS.TraceError("{0}: {1}", DateTime.Now.ToString(), ex);
            }
        }

        private void SetProgressText(string text)
        {
            if (this.InvokeRequired)
            {
                try
                {
                    this.BeginInvoke(new ProgressStringHandler(SetProgressText), new object[] { text });
                }
                catch (Exception ex)
                {
                    TraceS.TraceError("{0}: {1}", DateTime.Now.ToString(), ex);
                }
            }
            else
            {
                try
                {
                    if (!IsAlive) return;
                    lblText.Text = text;
                    this.Refresh();
                }
                catch (Exception ex)
                {
                    TraceS.TraceError("{0}: {1}", DateTime.Now.ToString(), ex);
                }
            }
        }

        /// <summary>
        /// Write-only. An assignment returns before the label changes, because the update first
        /// hops to a thread-pool thread and then goes through the UI message queue.
        /// </summary>
        internal string ProgressText
        {
            set { InvokeSetProgressText(value); }
        }

        private delegate void ProgressSetInfiniteHandler(bool infinite);
        internal void InvokeProgressSetInfinite(bool infinite)
        {
            try
            {
                new ProgressSetInfiniteHandler(ProgressSetInfinite).BeginInvoke(infinite, new AsyncCallback(InvokeProgressSetInfinite_EndAsyncEvent), null);
            }
            catch (Exception ex)
            {
                TraceS.TraceError("{0}: {1}", DateTime.Now.ToString(), ex);
            }
        }

        void InvokeProgressSetInfinite_EndAsyncEvent(IAsyncResult iar)
        {
            try
            {
                var ar = (System.Runtime.Remoting.Messaging.AsyncResult)iar;
                var invokedMethod = (ProgressSetInfiniteHandler)ar.AsyncDelegate;

                invokedMethod.EndInvoke(iar);
            }
            catch (Exception ex)
            {
                TraceS.TraceError("{0}: {1}", DateTime.Now.ToString(), ex);
            }
        }

        /// <summary>
        /// Infinite mode swaps the bar and the counter for picInfinite, which sits at the same
        /// location and size, and shows the progress resource image in it; turning the mode off
        /// clears the image.
        /// </summary>
        private void ProgressSetInfinite(bool infinite)
        {
            try
            {
                if (this.InvokeRequired)
                {
                    this.BeginInvoke(new ProgressSetInfiniteHandler(ProgressSetInfinite), new object[] { infinite });
                }
                else
                {
                    TraceS.TraceInformation("SetInfinite: {0}", infinite);
                    prgPrograss.Visible = !infinite;
                    lblCounter.Visible = !infinite;
                    picInfinite.Image = infinite ? Tools.Properties.Resources.progress : null;
                    picInfinite.Visible = infinite;
                }
            }
            catch (Exception ex)
            {
                TraceS.TraceError("{0}: {1}", DateTime.Now.ToString(), ex);
            }
        }


        internal void InvokeProgressAddLog(string log)
        {
            try
            {
                new ProgressStringHandler(ProgressAddLog).BeginInvoke(log, new AsyncCallback(InvokeProgressAddLog_EndAsyncEvent), null);
            }
            catch (Exception ex)
            {
                TraceS.TraceError("{0}: {1}", DateTime.Now.ToString(), ex);
            }
        }

        void InvokeProgressAddLog_EndAsyncEvent(IAsyncResult iar)
        {
            try
            {
                var ar = (System.Runtime.Remoting.Messaging.AsyncResult)iar;
                var invokedMethod = (ProgressStringHandler)ar.AsyncDelegate;

                invokedMethod.EndInvoke(iar);
            }
            catch (Exception ex)
            {
                TraceS.TraceError("{0}: {1}", DateTime.Now.ToString(), ex);
            }
        }

        /// <summary>
        /// Each entry is prefixed with a millisecond timestamp and placed before the existing text,
        /// so the newest line is always at the top.
        /// </summary>
        private void ProgressAddLog(string log)
        {
            try
            {
                if (this.InvokeRequired)
                {
                    this.BeginInvoke(new ProgressStringHandler(ProgressAddLog), new object[] { log });
                }
                else
                {
                    txtLog.Text = DateTime.Now.ToString("dd.MM.yy HH:mm:ss.fff: ") + log + "\r\n" + txtLog.Text;
                    txtLog.Refresh();
                }
            }
            catch (Exception ex)
            {
                TraceS.TraceError("{0}: {1}", DateTime.Now.ToString(), ex);
            }
        }

        /// <summary>
        /// Overridden so worker threads can set the caption: off the UI thread the value is posted
        /// through ThisText and applied later, while the getter reads base.Text directly.
        /// </summary>
        public override string Text
        {
            get
            {
                return base.Text;
            }
            set
            {
                if (this.InvokeRequired)
                {
                    this.BeginInvoke(new ProgressStringHandler(ThisText), new object[] { value });
                }
                else
                {
                    base.Text = value;
                }
            }
        }

        /// <summary>
        /// Hides Form.Visible with new, so only callers typed as this class get the cross-thread
        /// posting; the posted SetVisibleForm traces its own exceptions.
        /// </summary>
        internal new bool Visible
        {
            get
            {
                return base.Visible;
            }
            set
            {
                if (this.InvokeRequired)
                {
                    this.BeginInvoke(new SetVisible(SetVisibleForm), new object[] { value });
                }
                else
                {
                    base.Visible = value;
                }
            }
        }

        private delegate void SetVisible(bool val);
        private void SetVisibleForm(bool val)
        {
            try
            {
                base.Visible = val;
            }
            catch (Exception ex)
            {
                TraceS.TraceError("{0}: {1}", DateTime.Now.ToString(), ex);
            }
        }

        /// <summary>
        /// True until the form is disposed, which FormClosed does; SetProgressMaximum,
        /// SetProgressValue, SetProgressText and Close check it before touching controls.
        /// </summary>
        internal bool IsAlive
        {
            get
            {
                try
                {
                    return !this.IsDisposed;
                }
                catch (Exception ex)
                {
                    TraceS.TraceError("{0}: {1}", DateTime.Now.ToString(), ex);
                    return false;
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Designer layout. The client area is 95 pixels high and txtLog starts at zero height, so
        /// the log appears only after btnLog_Click enlarges the form; picInfinite covers the same
        /// rectangle as prgPrograss and starts hidden.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(InnerProgressForm2));
            this.prgPrograss = new System.Windows.Forms.ProgressBar();
            this.lblText = new System.Windows.Forms.Label();
            this.lblCounter = new System.Windows.Forms.Label();
            this.btnStop = new System.Windows.Forms.Button();
            this.txtLog = new System.Windows.Forms.TextBox();
            this.btnLog = new System.Windows.Forms.Button();
            this.picInfinite = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.picInfinite)).BeginInit();
            this.SuspendLayout();
            // 
            // prgPrograss
            // 
            this.prgPrograss.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.prgPrograss.BackColor = System.Drawing.SystemColors.Control;
            this.prgPrograss.ForeColor = System.Drawing.Color.Black;
            this.prgPrograss.Location = new System.Drawing.Point(3, 46);
            this.prgPrograss.Name = "prgPrograss";
            this.prgPrograss.Size = new System.Drawing.Size(345, 23);
            this.prgPrograss.Step = 1;
            this.prgPrograss.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
            this.prgPrograss.TabIndex = 2;
            // 
            // lblText
            // 
            this.lblText.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lblText.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.lblText.Location = new System.Drawing.Point(5, 7);
            this.lblText.Name = "lblText";
            this.lblText.Size = new System.Drawing.Size(343, 34);
            this.lblText.TabIndex = 0;
            this.lblText.Text = "Inicializácia...";
            // 
            // lblCounter
            // 
            this.lblCounter.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.lblCounter.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.lblCounter.Location = new System.Drawing.Point(254, 29);
            this.lblCounter.Name = "lblCounter";
            this.lblCounter.Size = new System.Drawing.Size(97, 17);
            this.lblCounter.TabIndex = 1;
            this.lblCounter.Text = "0 / 0";
            this.lblCounter.TextAlign = System.Drawing.ContentAlignment.TopRight;
            this.lblCounter.Visible = false;
            // 
            // btnStop
            // 
            this.btnStop.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.btnStop.Location = new System.Drawing.Point(176, 71);
            this.btnStop.Name = "btnStop";
            this.btnStop.Size = new System.Drawing.Size(66, 23);
            this.btnStop.TabIndex = 4;
            this.btnStop.Text = "Prerušiť";
            this.btnStop.UseVisualStyleBackColor = true;
            this.btnStop.Click += new System.EventHandler(this.btnStop_Click);
            // 
            // txtLog
            // 
            this.txtLog.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtLog.Location = new System.Drawing.Point(3, 96);
            this.txtLog.Multiline = true;
            this.txtLog.Name = "txtLog";
            this.txtLog.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.txtLog.Size = new System.Drawing.Size(345, 0);
            this.txtLog.TabIndex = 5;
            this.txtLog.WordWrap = false;
            // 
            // btnLog
            // 
            this.btnLog.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.btnLog.Location = new System.Drawing.Point(104, 71);
            this.btnLog.Name = "btnLog";
            this.btnLog.Size = new System.Drawing.Size(66, 23);
            this.btnLog.TabIndex = 3;
            this.btnLog.Text = "Viac >>";
            this.btnLog.UseVisualStyleBackColor = true;
            this.btnLog.Click += new System.EventHandler(this.btnLog_Click);
            // 
            // picInfinite
            // 
            this.picInfinite.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.picInfinite.Location = new System.Drawing.Point(3, 46);
            this.picInfinite.Name = "picInfinite";
            this.picInfinite.Size = new System.Drawing.Size(345, 23);
            this.picInfinite.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.picInfinite.TabIndex = 6;
            this.picInfinite.TabStop = false;
            this.picInfinite.Visible = false;
            // 
            // InnerProgressForm2
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(351, 95);
            this.Controls.Add(this.picInfinite);
            this.Controls.Add(this.btnLog);
            this.Controls.Add(this.txtLog);
            this.Controls.Add(this.btnStop);
            this.Controls.Add(this.lblCounter);
            this.Controls.Add(this.lblText);
            this.Controls.Add(this.prgPrograss);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "InnerProgressForm2";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Priebeh...";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Progress_FormClosing);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.ProgressForm_FormClosed);
            this.Load += new System.EventHandler(this.Progress_Load);
            ((System.ComponentModel.ISupportInitialize)(this.picInfinite)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        System.Windows.Forms.Label lblText;
        System.Windows.Forms.Label lblCounter;
        System.Windows.Forms.ProgressBar prgPrograss;
        System.Windows.Forms.Button btnStop;
        System.Windows.Forms.TextBox txtLog;
        System.Windows.Forms.Button btnLog;
        System.Windows.Forms.PictureBox picInfinite;
        private System.ComponentModel.IContainer components;
    }
}
