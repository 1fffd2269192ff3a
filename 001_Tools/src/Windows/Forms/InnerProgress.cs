using System;
using System.Threading;

namespace Tools.Windows.Forms
{
    [Obsolete("Tato trieda je zastarala. Novsia je InnerProgress2, ktora zaroven meni sposob ovadania. Uz sa progres neobvlada cez formular, ale priamo cez InnerProgress2 instanciu.")]
    public class InnerProgress
    {
        #region variables

        private Thread thr;
        private InnerProgressValueCollection innnerProgressValueCollection = new InnerProgressValueCollection("InnerProgress - init property");
        internal static InnerProgressForm frmProgress = new InnerProgressForm();
        static bool progressRequestToClose;
        private bool requestCloseByLoad;

        #endregion 

        #region properties

        internal Thread ProgressThread
        {
            get { return thr; }
            set { thr = value; }
        }

        [Obsolete("Tato trieda a vsetky jej vlasnosti su zastarale. Novsia je InnerProgressForm2, ktora zaroven meni sposob ovadania. Uz sa progres neobvlada cez formular, ale priamo cez InnerProgress2 instanciu.")]
        public static InnerProgressForm ProgressForm
        {
            get { return frmProgress; }
            set { frmProgress = value; }
        }

        public static bool ProgressRequestToClose
        {
            get { return progressRequestToClose; }
            set { progressRequestToClose = value; }
        }

        #endregion 

        public InnerProgress()
        {
        }

        #region methods

        //otvorenie okna s priebehom spustenia jedneho procesu v celom module
        public void StartProgress()
        {
            StartProgress(true);
        }

        /// <summary>
        /// Errors are traced and swallowed, so a failed start never reaches the caller.
        /// </summary>
        public void StartProgress(bool activateForm)
        {
            try
            {
                // A second start while the window is shown is ignored, so nested callers can all
                // call this safely and share one window.
                if (frmProgress.IsAlive && frmProgress.IsShowed)
                {
                    InnerProgressForm.TraceS.TraceInformation(DateTime.Now.ToShortTimeString() + " Vlakno sa pokusilo zobrazit progres, ktory uz bol zobrazeny.");
                    return;
                }
                InnerProgressForm.RequestCloseByLoad = false;
                InnerProgressForm.ActivateForm = activateForm;
                thr = new Thread(ShowProgressForm);
                thr.Start();

                int i = 0;
                // Waits up to about 5 s (50 sleeps of 100 ms) for the form thread to show the form:
                // a Close from here before its handle exists would run on this thread and hang
                // under Mono, and updates sent before it run on pool threads while the form thread
                // creates the handle (Mono's GDI+ crashes on that). On timeout it only logs and returns.
                while (!frmProgress.IsShowed)
                {
                    i++;
                    Thread.Sleep(100);
                    if (i > 49)
                    {
                        InnerProgressForm.TraceS.TraceInformation(DateTime.Now.ToShortTimeString() + " Cakanie na vytvorenie formulara progressbar-u neuspesne.");
                        break;
                    }
                }
            }
            catch (Exception E)
            {
                InnerProgressForm.TraceS.TraceError(DateTime.Now.ToString() + ": {0}", E);
            }
        }


        //uzavretie okna s priebehom spustenia jedneho procesu v celom module
        public void StopProgress()
        {
            StopProgress(false);
        }

        public void StopProgress(bool abortThread)
        {
            try
            {
                // More than one entry means a nested step is still running, so the window stays
                // open and the call only logs the innermost step's name.
                if (frmProgress.InnerProgressValueCollection.Count > 1)
                {
                    InnerProgressForm.TraceS.TraceInformation(DateTime.Now.ToString("HH:mm:ss.ffffff ") + "Cannot stop inner progress - It is in inner progress '" + frmProgress.InnerProgressValueCollection[frmProgress.InnerProgressValueCollection.Count - 1].Name + "'.");
                    return;
                }

                frmProgress.Close();
                if (abortThread)
                {
                    // Aborting is opt-in; without it the form's thread ends only when its
                    // ShowDialog returns after the Close call above.
                    thr.Abort();
                }
                // Under Mono two window threads must not use X11 at once (libX11 and libgdiplus then
                // corrupt the heap): the next form waits until this one's thread has ended.
                else if (thr != null && thr != Thread.CurrentThread)
                    thr.Join(5000);

                // A fresh form replaces the closed one so the next StartProgress sees IsAlive
                // false and opens a new window; the cancel flag is cleared so later work does not
                // stop at once.
                frmProgress = new InnerProgressForm();
                ProgressRequestToClose = false;
            }
            catch (Exception E)
            {
                InnerProgressForm.TraceS.TraceError(DateTime.Now.ToString() + ": {0}", E);
            }
        }

        private void ShowProgressForm()
        {
            try
            {
                // Every shown window adds another handler to the static event; each one only sets
                // the same static flag.
                RequestClose += new EventHandler(Progress_RequestClose);
                if (frmProgress.IsDisposed)
                    frmProgress = new InnerProgressForm();

                if (BeforeShowProgress != null)
                    BeforeShowProgress(null, EventArgs.Empty);

                // Both branches show a modal dialog, which blocks this dedicated thread until the
                // form closes.
                if (InnerProgressForm.ActivateForm)
                    frmProgress.ShowDialog();
                else
                    frmProgress.ShowDialog();
            }
            catch (Exception E)
            {
                InnerProgressForm.TraceS.TraceError(DateTime.Now.ToString() + ": {0}", E);
            }
        }

        void Progress_RequestClose(object sender, EventArgs e)
        {
            ProgressRequestToClose = true;
        }

        #endregion 


        public static event EventHandler RequestClose;

        /// <summary>
        /// hodi event RequestClose, ktory uzavrie otvoreny progress
        /// </summary>
        internal static void ReguestCloseBarc()
        {
            // Throws NullReferenceException if no progress has ever been shown, because no handler
            // is attached yet.
            RequestClose(null, null);
        }

        /// <summary>
        /// Skontroluje, ci nebolo zustane nic v priebehu nevybavene v progresse a pripade, ze ano, vyhodi vynimku.
        /// </summary>
        public static void CheckReguestToCloseAndThrowException()
        {
            // Long-running work calls this between steps so a user's cancel stops it with
            // ProgressCloseException; the flag stays set until StopProgress clears it.
            if (ProgressRequestToClose)
                throw new ProgressCloseException("Prerušenie užívateľom.");
        }

        public event EventHandler BeforeShowProgress;

        public bool RequestCloseByLoad
        {
            get { return requestCloseByLoad; }
            set { requestCloseByLoad = value; }
        }

        internal InnerProgressValueCollection InnerProgressValueCollection
        {
            get { return innnerProgressValueCollection; }
            set { innnerProgressValueCollection = value; }
        }
    }
}
