/*
 * Runs a progress display: callers set a maximum, a value, text, an infinite mode and log lines,
 * and each setter checks a nested range collection, raises a change event and, when a form is
 * used, passes the result on to the progress form. StartProgress starts a thread that runs the
 * form's modal dialog and waits for the form to load. StopProgress closes the form, waits for that
 * thread or aborts it, and creates a fresh form. Change events are either raised on the caller's
 * thread or queued and raised in order by one worker thread, which keeps only the last of
 * back-to-back value, maximum, text or refresh items. A static shared instance is the default,
 * GetNewProgress creates independent ones, and CheckReguestToCloseAndThrowException lets
 * long-running work stop by throwing once a close request has been read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Drawing;
using System.Windows.Forms;

namespace Tools.Windows.Forms
{
    /// <summary>
    /// The constructor is internal, so code outside this assembly gets instances from the static
    /// Progress property or from GetNewProgress.
    /// </summary>
    public class InnerProgress2
    {
       
        #region Events

        /// <summary>
        /// Occurs when progress is started.
        /// </summary>
        public event StartProgressHandler StartProgressEvent;

        /// <summary>
        /// Occurs when progress is stoped.
        /// </summary>
        public event StopProgressHandler StopProgressEvent;

        
        /// <summary>
        /// Occurs when progress bar maximum is changed.
        /// </summary>
        public event MaximumChangedHandler MaximumChanged;

        /// <summary>
        /// Occurs when progress bar value is changed.
        /// </summary>
        public event ValueChangedHandler ValueChanged;

        /// <summary>
        /// Occurs when progress text is changed.
        /// </summary>
        public event TextChangedHandler TextChanged;

        /// <summary>
        /// Occurs when progress progress bar refresh is called.
        /// </summary>
        public event ProgressRefreshHandler ProgressRefresh;

        /// <summary>
        /// Occurs when progress bar infinite state is changed.
        /// </summary>
        public event InfiniteChangedHandler InfiniteChanged;

        /// <summary>
        /// Occurs when progress bar new log is added.
        /// </summary>
        public event LogAddedHandler LogAdded;

        /// <summary>
        /// Occurs when we need to read the state of ProgressRequestToClose from the main application.
        /// <para>True - Progres will exit </para>
        ///<para>False - Progres will continue</para>
        /// </summary>
        public event ReadRequestToCloseHandler ReadRequestToClose;

        

        /// <summary>
        /// Raised on the dialog thread with a null sender, each time that thread starts and before
        /// any dialog is shown, even when ShowProgressForm is false.
        /// </summary>
        public event EventHandler BeforeShowProgress;

        #endregion
        #region "Fields"
        #region Singleton Progress instance
        /// <summary>
        /// Created when the type initialises; assigning Progress replaces it, but references taken
        /// earlier still point to the old instance.
        /// </summary>
        private static InnerProgress2 progress = new InnerProgress2();

        internal InnerProgress2()
        {
        }

        /// <summary>
        /// This is an instance method, so a caller needs an existing instance, such as Progress, to
        /// get another. The new instance has its own form, event queue and worker thread.
        /// </summary>
        public InnerProgress2 GetNewProgress()
        {
            return new InnerProgress2();
        }
        
        /// <summary>
		/// <para>Shared progress instance.</para>
		/// <para>Access fields of Progress class using static Progress class member e.g.  InnerProgress2.Progress</para>
		/// </summary>
        public static InnerProgress2 Progress
        {
            get
            {
                return progress;
            }
            set
            {
                progress = value;
            }
        }
        #endregion
        /// <summary>
        /// Null until the first StartProgress; each start replaces it with the thread that runs the
        /// dialog.
        /// </summary>
        internal Thread ProgressThread { get; set; }
        /// <summary>
        /// Used only by StartProgress, so concurrent starts run one after another.
        /// </summary>
        readonly object startLock = new object();
        /// <summary>
        /// StopProgress replaces this form, and ShowProgressFormThr replaces it when it is
        /// disposed, so a reference read earlier from ProgressForm can point to a form that is no
        /// longer used.
        /// </summary>
        internal InnerProgressForm2 frmProgress = new InnerProgressForm2();
        public InnerProgressForm2 ProgressForm
        {
            get
            {
                return frmProgress;
            }
            set
            {
                frmProgress = value;
            }
        }
        /// <summary>
        /// Applied to the form only when FormStartPosition is Manual.
        /// </summary>
        private System.Drawing.Point formLocation = new Point(359, 122);
        public System.Drawing.Point FormLocation
        {
            get
            {
                return formLocation;
            }
            set
            {
                formLocation = value;
            }
        }
        private FormStartPosition formStartPosition = FormStartPosition.CenterScreen;
        public FormStartPosition FormStartPosition
        {
            get
            {
                return formStartPosition;
            }
            set
            {
                formStartPosition = value;
            }
        }
        /// <summary>
        /// Holds the last answer of the ReadRequestToClose handler, is read by
        /// CheckReguestToCloseAndThrowException, and is reset to false by StopProgress.
        /// </summary>
        public bool ProgressRequestToClose { get; set; }
        #endregion
        
        #region Progress start an stop
        /// <summary>
        /// Both shorter overloads end in StartProgress(true, true), so they show and activate the
        /// form.
        /// </summary>
        public void StartProgress()
        {
            StartProgress(true);
        }
        public void StartProgress(bool activateForm)
        {
            StartProgress(true, true);
        }
        /// <summary>
        /// Starts the progress - Shows the progress form dialog.
        /// </summary>
        /// <param name="activateForm">if set to <c>true</c> [activate form].</param>
        /// <param name="showProgressForm">if set to <c>true</c> [show progress form].</param>
        public void StartProgress(bool activateForm, bool showProgressForm)
        {
            // Two callers (the embedded worker and a synchronous call) must not both find no form
            // shown and both start one: the second waits here and then finds the first one's form.
            lock (startLock)
            try
            {
                // Drops events still queued from an earlier run so they are not delivered after
                // the new start. This happens under thr2Initialize because the worker dequeues
                // under the same lock.
                lock (thr2Initialize) ProrgressThreadDataQueue.Clear();
                // Stored before the duplicate check, so the check and all later setters use the
                // value given for this start.
                ShowProgressForm = showProgressForm;
                // When a live form is already showing, this returns without starting a thread and
                // without a start event, although the queue has already been cleared.
                if (ShowProgressForm && frmProgress.IsAlive && frmProgress.IsShowed)
                {
                    InnerProgressForm2.TraceS.TraceInformation(DateTime.Now.ToShortTimeString() + " Vlakno sa pokusilo zobrazit progres, ktory uz bol zobrazeny.");
                    return;
                }

                // Reset on the form before each new dialog thread shows it.
                frmProgress.RequestCloseByLoad = false;      
                frmProgress.ActivateForm = activateForm;
                
                // A new thread is started for every start. When the form is shown, the thread
                // blocks in ShowDialog for as long as the dialog is open; otherwise it only raises
                // BeforeShowProgress and ends.
                ProgressThread = new System.Threading.Thread(ShowProgressFormThr);

                ProgressThread.Start();
                if(ShowProgressForm)
                {
                    int i = 0;
                    // Polls every 100 ms until the form has loaded, for at most 50 waits,
                    // about 5 s (updates sent before that race the form's handle creation, which
                    // crashes Mono's GDI+). After that it traces and carries on, and the start
                    // event is raised either way.
                    while (!frmProgress.IsShowed)
                    {                    
                        i++;
                        System.Threading.Thread.Sleep(100);
                        if (i>49)
                        {
                            InnerProgressForm2.TraceS.TraceInformation(DateTime.Now.ToShortTimeString() + " Cakanie na vytvorenie formulara progressbar-u neuspesne.");
                            break;
                        }
                    }  
                }
                
                // Raised whether or not the form appeared within the wait, and also when
                // ShowProgressForm is false.
                OnStartProgress(new StartProgressEventArgs() { InnerProgress = this});
            }
            catch (Exception ex)
            {
                // Errors are only traced, and the lock statement releases startLock on this path
                // too.
                InnerProgressForm2.TraceS.TraceError(DateTime.Now.ToString() + ": {0}", ex);
            }
        }
        /// <summary>
        /// Each event argument class carries only the sending instance, so handlers read current
        /// values from it rather than from the arguments.
        /// </summary>
        public class StartProgressEventArgs { public InnerProgress2 InnerProgress { get; set; } }
        public delegate void StartProgressHandler(object sender, StartProgressEventArgs e);
        /// <summary>
        /// Nothing happens without a subscriber. When RunEventsInSameThread is false, the arguments
        /// are queued under thr2Initialize and the worker is started if none is running; otherwise
        /// the handler runs at once on the caller's thread. Every On... method below follows this
        /// pattern.
        /// </summary>
        public void OnStartProgress(StartProgressEventArgs e)
        {
            if (!(StartProgressEvent == null))
            {
                if (RunEventsInSameThread == false)
                {
                    lock (thr2Initialize) ProrgressThreadDataQueue.Enqueue(new ProrgressThreadData() { StartProgressEventArgs = e });
					RunProgressThreadEvent();
                }
                else
                {
                    StartProgressEvent(this, e);
                }
            }
        }

        public class StopProgressEventArgs { public InnerProgress2 InnerProgress { get; set; } }
        public delegate void StopProgressHandler(object sender, StopProgressEventArgs e);
        /// <summary>
        /// Follows the same queue-or-call pattern as OnStartProgress, for the stop event.
        /// </summary>
        public void OnStopProgress(StopProgressEventArgs e)
        {
            if (!(StopProgressEvent == null))
            {
                if (RunEventsInSameThread == false)
                {
                    lock (thr2Initialize) ProrgressThreadDataQueue.Enqueue(new ProrgressThreadData() { StopProgressEventArgs = e });
                    RunProgressThreadEvent();
                }
                else
                {
                    StopProgressEvent(this, e);
                }
            }
        }
     
        /// <summary>
        /// Stops the active progress. - hides progress form.
        /// </summary>
        public void StopProgress()
        {
            // Does not abort the dialog thread; the overload below joins it instead.
            StopProgress(false);
        }
        /// <summary>
        /// Stops the active progress. - hides progress form.
        /// </summary>
        /// <param name="abortThread">if set to <c>true</c> [abort thread].</param>
        public void StopProgress(bool abortThread)
        {
            try
            {
                // With more than one entry left in the nested range collection, the stop is
                // refused and traced with the last entry's name. The finally block still runs on
                // this return, so the stop event is raised even though the form stays open.
                if (InnerProgressValueCollection.Count > 1)
                {
                    InnerProgressForm2.TraceS.TraceInformation(DateTime.Now.ToString("HH:mm:ss.ffffff ") + "Cannot stop inner progress - It is in inner progress '" + InnerProgressValueCollection[InnerProgressValueCollection.Count - 1].Name + "'.");
                    return;
                }

                // Asks the form to close, which lets ShowDialog return on the dialog thread.
                if(ShowProgressForm)
                    frmProgress.InvokeClose();
                // With abortThread the dialog thread is aborted. Otherwise it is joined for up to
                // 5 s, and the join is skipped when the caller is that thread, because a thread
                // joining itself would block until the timeout. If no start has run,
                // ProgressThread is null and the abort path fails into the catch below.
                if (abortThread)
                {
                    ProgressThread.Abort();
                }
                // Under Mono two window threads must not use X11 at once (libX11 and libgdiplus then
                // corrupt the heap): the next form waits until this one's thread has ended.
                else if (ProgressThread != null && ProgressThread != Thread.CurrentThread)
                    ProgressThread.Join(5000);
                // A fresh form ensures the next StartProgress does not reuse the closed one.
                if (ShowProgressForm)
                {
                    frmProgress = new InnerProgressForm2();
                }
                // Clears the cancel flag so the next run does not start out cancelled.
                ProgressRequestToClose = false;
            }
            catch(Exception ex)
            {
                InnerProgressForm2.TraceS.TraceError(DateTime.Now.ToString() + ": {0}", ex);
            }
            finally
            {
                // Runs on every path, including a refused stop and a traced exception, so stop
                // handlers always get a call when they are subscribed.
                OnStopProgress(new StopProgressEventArgs() { InnerProgress = this });
            }
        }

        /// <summary>
        /// Defaults to true; when false no dialog is shown and the setters skip every call to the
        /// form.
        /// </summary>
        bool showProgressForm = true;
        public bool ShowProgressForm
        {
            get
            {
                return showProgressForm;
            }
            set
            {
                showProgressForm = value;
            }
        }
        /// <summary>
        /// Shows the progress form thr.
        /// </summary>
        private void ShowProgressFormThr()
        {
            // Runs on ProgressThread. ShowDialog runs the form's message loop on this thread and
            // returns only when the form closes.
            try
            {
                // A disposed form cannot be shown again, so a new one replaces it before use.
                if (ShowProgressForm && frmProgress.IsDisposed)
                {
                    frmProgress = new InnerProgressForm2();
                }
                if (BeforeShowProgress != null)
                {
                    BeforeShowProgress(null, EventArgs.Empty);
                }                
                if (ShowProgressForm)
                {
                    frmProgress.StartPosition = FormStartPosition;
                    // Location is set only for Manual, because the other start positions compute
                    // their own placement.
                    if (FormStartPosition == FormStartPosition.Manual)
                    {
                        frmProgress.Location = FormLocation;
                    }
                    if (frmProgress.ActivateForm)
                    {
                        frmProgress.ShowDialog();
                    }
                    else
                    {
                        frmProgress.ShowDialog();
                    }
                }
                
            }
            catch (ObjectDisposedException ex)
            {
                // A disposed form is traced as information, while any other exception is traced as
                // an error; neither one escapes the thread.
                InnerProgressForm2.TraceS.TraceInformation(DateTime.Now.ToString() + ": {0}", ex);
            }
            catch (Exception ex)
            {
                InnerProgressForm2.TraceS.TraceError(DateTime.Now.ToString() + ": {0}", ex);
            }
        }
        /// <summary>
        /// Checks the reguest to close - if is progress to be closed, this call cant be stop.
        /// </summary>
        public void CheckReguestToCloseAndThrowException()
        {
            // When RunReadRequestToCloseEventInSameThread or RunEventsInSameThread is true, the
            // handler runs here and its answer is stored before the check below. When both are
            // false, the request is only queued, so the check sees the answer stored by an earlier
            // read, and a new answer takes effect at a later call.
            OnReadRequestToClose(new ReadRequestToCloseEventArgs { InnerProgress = this });
            if (ProgressRequestToClose)
            {
                // The flag stays true until StopProgress resets it, so every later call also
                // throws.
                throw new ProgressCloseException("Prerušenie užívateľom.");
            }
        }
        #endregion

        #region Inner Progress
        internal bool RequestCloseByLoad { get; set; }
        /// <summary>
        /// Replaced with a new collection by ProgressReset; the maximum, value, text and lock logic
        /// all go through whichever collection is current.
        /// </summary>
        InnerProgressValueCollection innnerProgressValueCollection = new InnerProgressValueCollection("InnerProgress2 - init property");
        internal InnerProgressValueCollection InnerProgressValueCollection
        {
            get
            {
                return innnerProgressValueCollection;
            }
            set
            {
                innnerProgressValueCollection = value;
            }
        }

        /// <summary>
        /// Adds a named entry with startNo and endNo to the collection that ProgressMaximum and
        /// ProgressValue are passed through. Errors, including a null collection, are traced and
        /// not thrown.
        /// </summary>
        public void InnerProgressStart(int startNo, int endNo, string name)
        {
            try
            {
                InnerProgressForm2.TraceS.TraceInformation("BeforeInnerProgressStart:  IPVC:{0},startNo:{1},endNo:{2},name:{3}, IPVCMax:{4}", this.InnerProgressValueCollection.Count, startNo, endNo, name, this.InnerProgressValueCollection.MaxValue);

                InnerProgressValueCollection.Add(startNo, endNo, name);

                InnerProgressForm2.TraceS.TraceInformation("AfterInnerProgressStart:  IPVC:{0},startNo:{1},endNo:{2},name:{3}, IPVCMax:{4}", this.InnerProgressValueCollection.Count, startNo, endNo, name, this.InnerProgressValueCollection.MaxValue);

            }
            catch (Exception ex)
            {
                InnerProgressForm2.TraceS.TraceError(DateTime.Now.ToString() + ": {0}", ex);
            }
        }
        /// <summary>
        /// Removes the entry added by the matching InnerProgressStart; StopProgress refuses to stop
        /// while more than one entry remains.
        /// </summary>
        public void InnerProgressStop()
        {
            try
            {
                InnerProgressForm2.TraceS.TraceInformation("BeforeInnerProgressStop, IPVC: {0},IPVCMax:{1}:", this.InnerProgressValueCollection.Count, this.InnerProgressValueCollection.MaxValue);
                InnerProgressValueCollection.RemoveLast();
                InnerProgressForm2.TraceS.TraceInformation("AfterInnerProgressStop, IPVC: {0},IPVCMax:{1}:", this.InnerProgressValueCollection.Count, this.InnerProgressValueCollection.MaxValue);

            }
            catch (Exception ex)
            {
                InnerProgressForm2.TraceS.TraceError(DateTime.Now.ToString() + ": {0}", ex);
            }
        }
        /// <summary>
        /// While Locked is true, the ProgressMaximum, ProgressValue and ProgressText setters trace
        /// the new value and ignore it, until InnerProgressUnlock clears the flag.
        /// </summary>
        public void InnerProgressLock()
        {
            try
            {
                InnerProgressValueCollection.Locked = true;

            }
            catch (Exception ex)
            {
                InnerProgressForm2.TraceS.TraceError(DateTime.Now.ToString() + ": {0}", ex);
            }
        }
        public void InnerProgressUnlock()
        {
            try
            {
                InnerProgressValueCollection.Locked = false;

            }
            catch (Exception ex)
            {
                InnerProgressForm2.TraceS.TraceError(DateTime.Now.ToString() + ": {0}", ex);
            }
        }
        /// <summary>
        /// Same flag as InnerProgressLock and InnerProgressUnlock; the getter returns false if
        /// reading it throws.
        /// </summary>
        public bool InnerProgressLocked
        {
            get
            {
                try
                {
                    return InnerProgressValueCollection.Locked;
                }
                catch (Exception ex)
                {
                    InnerProgressForm2.TraceS.TraceError(DateTime.Now.ToString() + ": {0}", ex);
                }
                return false;
            }
            set
            {
                try
                {
                    InnerProgressValueCollection.Locked = value;
                }
                catch (Exception ex)
                {
                    InnerProgressForm2.TraceS.TraceError(DateTime.Now.ToString() + ": {0}", ex);
                }
            }
        }
        #endregion

        #region Maximum
        /// <summary>
        /// Starts at 100, and when a collection exists it changes only through the setter below.
        /// </summary>
        int progressMaximum = 100;
        public int ProgressMaximum
        {
            get
            {
                return progressMaximum;
            }
            set
            {
                try
                {
                    // With a collection present, the stored maximum is fixed at 1000000 and the
                    // caller's value goes to SetMaxValue. For example, setting 250 passes 250 to
                    // the collection, but ProgressMaximum then reads 1000000. The stored maximum
                    // takes the given value only when the collection is null.
                    if (InnerProgressValueCollection != null)
                    {
                        if (InnerProgressValueCollection.Locked)
                        {
                            InnerProgressForm2.TraceS.TraceInformation(DateTime.Now.ToString("HH:mm:ss.ffffff ") + "Set inner progress maximum to " + value + ", but it is locked.");
                            // A locked collection returns here, before the event and before the
                            // form update.
                            return;
                        }    
                        
						InnerProgressForm2.TraceS.TraceInformation("BeforeSetProgressMaximum, IPVC: {0}, max:{1},IPVCMax:{2}",
                                 this.InnerProgressValueCollection.Count, value, this.InnerProgressValueCollection.MaxValue);
                       
                        progressMaximum = 1000000; 
                        InnerProgressValueCollection.SetMaxValue(value);

						InnerProgressForm2.TraceS.TraceInformation("AfterSetProgressMaximum, IPVC: {0}, max:{1},IPVCMax:{2}",
                                 this.InnerProgressValueCollection.Count, value, this.InnerProgressValueCollection.MaxValue);
                    }
                    else
                    {
                        progressMaximum = value;
                    }


                    OnMaximumChanged(new MaximumChangedEventArgs() { InnerProgress = this });

                    if (ShowProgressForm)
                    {
                        // The form receives the stored maximum, which is 1000000 when a collection
                        // exists, not the value the caller set.
                        frmProgress.ProgressMaximum = progressMaximum;

                    }
                }
                catch (Exception ex)
                {
                    InnerProgressForm2.TraceS.TraceError(DateTime.Now.ToString() + ": {0}", ex);
                }
            }
        }
        public class MaximumChangedEventArgs { public InnerProgress2 InnerProgress { get; set; } }
        public delegate void MaximumChangedHandler(object sender, MaximumChangedEventArgs e);
        public void OnMaximumChanged(MaximumChangedEventArgs e)
        {
            if (!(MaximumChanged == null))
            {
                if (RunEventsInSameThread == false)
                {
                    lock (thr2Initialize) ProrgressThreadDataQueue.Enqueue(new ProrgressThreadData() { MaximumChangedEventArgs = e });
					RunProgressThreadEvent();
                } else
                {
                    MaximumChanged(this, e);
                }
            }
        }
        #endregion
        #region ProgressValue

        int progressValue;
        public int ProgressValue
        {
            get
            {
                return progressValue;
            }
            // With a collection, the stored value is what GetValue returns for the given number,
            // so the getter need not return what was set. Without a collection, the value is
            // always 0.
            set
            {
                try
                {

                    if (this.InnerProgressValueCollection != null)
                    {
                        InnerProgressForm2.TraceS.TraceInformation("BeforeProgressValue: IPVC:{0},i:{1},IPVCMax:{2}",
                            this.InnerProgressValueCollection.Count, value, this.InnerProgressValueCollection.MaxValue);

                        if (this.InnerProgressValueCollection.Locked == true)
                        {
                            InnerProgressForm2.TraceS.TraceInformation(DateTime.Now.ToString("HH:mm:ss.ffffff ") + "Set inner progress value to " + value + ", but it is locked.");
                            return;
                        }
                        int newPogressValue = InnerProgressValueCollection.GetValue(value);
                        progressValue = newPogressValue;
                    }
                    else
                    {
                        progressValue = 0;
                    }

                    OnValueChanged(new ValueChangedEventArgs() { InnerProgress = this });
                   
                    if (ShowProgressForm)
                    {
                        // The form receives both the mapped value and the collection it was mapped
                        // through.
                        frmProgress.InvokeSetProgressValue(progressValue, InnerProgressValueCollection);
                    }
                }
                catch (Exception ex)
                {
                    InnerProgressForm2.TraceS.TraceError(DateTime.Now.ToString() + ": {0}", ex);
                }
            }
        }




        /// <summary>
        /// False by default, so change events are queued and raised on the worker thread. True
        /// raises them on the setter's thread. The second flag affects only ReadRequestToClose.
        /// </summary>
        public bool RunEventsInSameThread { get; set; }
        public bool RunReadRequestToCloseEventInSameThread { get; set; }

        public class ValueChangedEventArgs { public InnerProgress2 InnerProgress { get; set; } }
        public delegate void ValueChangedHandler(object sender, ValueChangedEventArgs e);
        public void OnValueChanged(ValueChangedEventArgs e)
        {
            if (!(ValueChanged == null))
            {

                if (RunEventsInSameThread == false)
                {
                    lock (thr2Initialize) ProrgressThreadDataQueue.Enqueue(new ProrgressThreadData() { ValueChangedEventArgs = e });
					RunProgressThreadEvent();
				}
				else
                {
                    ValueChanged(this, e);
                }
                
            }
        }

		#endregion

		/// <summary>
		/// Non-null while a worker is running; the worker clears it in its finally block.
		/// </summary>
		public Thread thr2;

		/// <summary>
		/// The unlocked null test is only a shortcut. The second test under thr2Initialize makes
		/// sure that two callers racing here start only one worker.
		/// </summary>
		public void RunProgressThreadEvent()
		{
			if (thr2 != null)
				return;
			lock (thr2Initialize)
			{
				if (thr2 == null)
				{
					thr2 = new Thread(DoProgressThreadEvent);
					thr2.Start();
				}
			}
		}

		#region Thread shared variables
		
		/// <summary>
		/// Guards both the queue and thr2, so enqueuing, dequeuing and starting or clearing the
		/// worker never overlap.
		/// </summary>
		public object thr2Initialize = new object();

		/// <summary>
		/// The getter recreates the queue if it was set to null.
		/// </summary>
		private Queue<ProrgressThreadData> prorgressThreadDataQueue = new Queue<ProrgressThreadData>();
		private Queue<ProrgressThreadData> ProrgressThreadDataQueue
		{
			get
			{
				if (prorgressThreadDataQueue == null)
				{
					prorgressThreadDataQueue = new Queue<ProrgressThreadData>();
				}
				return prorgressThreadDataQueue;
			}
			set
			{
				prorgressThreadDataQueue = value;
			}
		}
		/// <summary>
		/// If progress set in inner thread run this function
		/// </summary>
		public void DoProgressThreadEvent()
		{
			try
			{               
                // Only these four types are coalesced; log, infinite, start, stop and
                // close-request items are each delivered one by one.
                List<ProrgressThreadDataType> types = new List<ProrgressThreadDataType>() { ProrgressThreadDataType.MaximumChanged, ProrgressThreadDataType.ProgressRefresh, ProrgressThreadDataType.TextChanged, ProrgressThreadDataType.ValueChanged };
                // Runs until the queue is empty, then exits. Items enqueued after that point are
                // handled by a new worker started by the finally block or by RunProgressThreadEvent.
                while (ProrgressThreadDataQueue.Count > 0)
				{
					ProrgressThreadData ThreadVariable = null;
					try
					{

						lock (thr2Initialize)
						{
						// The loop condition is read without the lock, so the count is checked
						// again here before dequeuing.
						if (ProrgressThreadDataQueue.Count == 0)
							break;
						ThreadVariable = ProrgressThreadDataQueue.Dequeue();
						// Coalesces a run of the same type: for a queue of V1, V2, V3, T1 (value,
						// value, value, text), V1 is dequeued, V2 and V3 match and replace it, and
						// T1 stops the run. Handlers then get only V3 in this pass and T1 in the
						// next.
						while (true)
						{
							if (ProrgressThreadDataQueue.Count == 0 || ThreadVariable == null)
								break;
                            ProrgressThreadData peek = ProrgressThreadDataQueue.Peek();
                            if (peek == null || peek.Type != ThreadVariable.Type || types.Contains(ThreadVariable.Type)== false)
                                break;
                            ThreadVariable = ProrgressThreadDataQueue.Dequeue();
						}
						}
						// Handlers run after the lock is released, so setters on other threads can
						// keep enqueuing while a handler is busy.
						if (ThreadVariable != null)
						{
							try
							{
								// An item with no arguments set has type None, which matches no
								// case and is skipped.
								switch (ThreadVariable.Type)
								{
									case ProrgressThreadDataType.LogAdded:
										if (LogAdded != null)
										{
											LogAdded(this, ThreadVariable.LogAddedEventArgs);
										}
										break;
									case ProrgressThreadDataType.MaximumChanged:
										if (MaximumChanged != null)
										{
											MaximumChanged(this, ThreadVariable.MaximumChangedEventArgs);
										}
										break;
									case ProrgressThreadDataType.ProgressRefresh:
										if (ProgressRefresh != null)
										{
											ProgressRefresh(this, ThreadVariable.ProgressRefreshEventArgs);
										}
										break;
									case ProrgressThreadDataType.TextChanged:
										if (TextChanged != null)
										{
											TextChanged(this, ThreadVariable.TextChangedEventArgs);
										}
										break;
									case ProrgressThreadDataType.ValueChanged:
										if (ValueChanged != null)
										{
											ValueChanged(this, ThreadVariable.ValueChangedEventArgs);
										}
										break;
									case ProrgressThreadDataType.InfiniteChanged:
										if (InfiniteChanged != null)
										{
											InfiniteChanged(this, ThreadVariable.InfiniteChangedEventArgs);
										}
										break;
									case ProrgressThreadDataType.ReadRequestToClose:
										if (ReadRequestToClose != null)
										{
											// The handler's answer is written from the worker
											// thread and is read later by
											// CheckReguestToCloseAndThrowException.
											ProgressRequestToClose = ReadRequestToClose(this, ThreadVariable.ReadRequestToCloseEventArgs);
										}
										break;
									case ProrgressThreadDataType.StartProgress:
										if (StartProgressEvent != null)
										{
											StartProgressEvent(this, ThreadVariable.StartProgressEventArgs);
										}
										break;
									case ProrgressThreadDataType.StopProgress:
										if (StopProgressEvent != null)
										{
											StopProgressEvent(this, ThreadVariable.StopProgressEventArgs);
										}
										break;
								}
							}
							catch (Exception ex)
							{
								// A failing handler is traced, and the loop goes on with the next
								// item.
								InnerProgressForm2.TraceS.TraceError("Sw: " + DateTime.Now.ToString() + ": {0}", ex, ThreadVariable == null ? "newItem is null" : "newItem is not null");
							}
						}
					}
					catch (Exception ex)
					{
						InnerProgressForm2.TraceS.TraceError(DateTime.Now.ToString() + ": {0}", ex);
                    }
                }
			}
			finally
			{
				// Clearing thr2 here, even after an exception, lets the next
				// RunProgressThreadEvent call start a new worker. If it stayed set, queued events
				// would never be raised again. Events queued while this worker was finishing get a new
				// worker at once.
				lock (thr2Initialize)
				{
					thr2 = null;
					if (ProrgressThreadDataQueue.Count > 0)
						RunProgressThreadEvent();
				}
			}
		}
		/// <summary>
		/// Gets the progress value %.
		/// </summary>
		/// <value>
		/// The progress value %.
		/// </value>
		public int ProgressValuePercent
		{
			get
			{
				// Decimal division avoids integer division to 0, and the cast truncates: value 250
				// with maximum 1000 gives 25, and value 1 with maximum 3 gives 33. A zero maximum
				// returns 0 instead of dividing.
				return ProgressMaximum == 0 ? 0 : (int)((decimal)ProgressValue / (decimal)ProgressMaximum * 100);
			}
		}

		/// <summary>
		/// Exactly one argument property is set per queued item, and Type reports the first
		/// non-null one in the order checked below.
		/// </summary>
		private class ProrgressThreadData
		{
			public LogAddedEventArgs LogAddedEventArgs { get; set; }
			public MaximumChangedEventArgs MaximumChangedEventArgs { get; set; }
			public ProgressRefreshEventArgs ProgressRefreshEventArgs { get; set; }
			public TextChangedEventArgs TextChangedEventArgs { get; set; }
			public ValueChangedEventArgs ValueChangedEventArgs { get; set; }
			public InfiniteChangedEventArgs InfiniteChangedEventArgs { get; set; }
			public StartProgressEventArgs StartProgressEventArgs { get; set; }
			public StopProgressEventArgs StopProgressEventArgs { get; set; }
			public ReadRequestToCloseEventArgs ReadRequestToCloseEventArgs { get; set; }

			public ProrgressThreadDataType Type
			{
				get
				{
					if (LogAddedEventArgs != null)
						return ProrgressThreadDataType.LogAdded;
					if (MaximumChangedEventArgs != null)
						return ProrgressThreadDataType.MaximumChanged;
					if (ProgressRefreshEventArgs != null)
						return ProrgressThreadDataType.ProgressRefresh;
					if (TextChangedEventArgs != null)
						return ProrgressThreadDataType.TextChanged;
					if (ValueChangedEventArgs != null)
						return ProrgressThreadDataType.ValueChanged;
					if (InfiniteChangedEventArgs != null)
						return ProrgressThreadDataType.InfiniteChanged;
					if (StopProgressEventArgs != null)
						return ProrgressThreadDataType.StopProgress;
					if (StartProgressEventArgs != null)
						return ProrgressThreadDataType.StartProgress;
					if (ReadRequestToCloseEventArgs != null)
						return ProrgressThreadDataType.ReadRequestToClose;
					return ProrgressThreadDataType.None;
				}
			}
		}

		private enum ProrgressThreadDataType
		{
			None = 0,
			LogAdded = 1,
			MaximumChanged = 2,
			ProgressRefresh = 3,
			TextChanged = 4,
			ValueChanged = 5,
			InfiniteChanged = 6,
			StopProgress = 7,
			StartProgress = 8,
			ReadRequestToClose = 9
		}

		#endregion
		#region ProgressText
		string progressText;
        public string ProgressText
        {
            get
            {
                return progressText;
            }
            set
            {
                try
                {
                    // The lock is checked only when a collection exists; the text itself is stored
                    // as given, without mapping.
                    var ssss=InnerProgressValueCollection;
                    if (ssss != null && ssss.Locked == true)
                    {
                        InnerProgressForm2.TraceS.TraceInformation("ProgressText: {0}, IPVC:{1} IPVCMax:{2}",
                            value,
                            ssss.Count, ssss.MaxValue);
                        InnerProgressForm2.TraceS.TraceInformation(DateTime.Now.ToString("HH:mm:ss.ffffff ") + "Set inner progress text to '" + value + "', but it is locked.");

                        return;
                    }        
                   
                    progressText = value;
                    // The event is raised before the form is updated, the same order as the
                    // maximum and value setters.
                    OnTextChanged(new TextChangedEventArgs() { InnerProgress = this });
                    
                    
                    if (ShowProgressForm)
                    {
                        frmProgress.ProgressText = progressText;

                    }
                }
                catch (Exception ex)
                {
                    InnerProgressForm2.TraceS.TraceError(DateTime.Now.ToString() + ": {0}", ex);
                }
            }
        }
        


        public class TextChangedEventArgs { public InnerProgress2 InnerProgress { get; set; } }
        public delegate void TextChangedHandler(object sender, TextChangedEventArgs e);
        public void OnTextChanged(TextChangedEventArgs e)
        {
            if (!(TextChanged == null))
            {
                if (RunEventsInSameThread == false)
                {
                    lock (thr2Initialize) ProrgressThreadDataQueue.Enqueue(new ProrgressThreadData() { TextChangedEventArgs = e });
					RunProgressThreadEvent();
				}
				else
                {
                    TextChanged(this, e);
                }
            }
        }
        
        #endregion
        #region ProgressUpdate
        /// <summary>
        /// Resets the Maximum= 0, Value = 0, Text = "".
        /// </summary>
        public void ProgressReset()
        {
            try
            {
                // These go through the setters, so with the old collection locked all three are
                // ignored; the collection is replaced only afterwards. With a collection present,
                // setting the maximum to 0 stores 1000000 and passes 0 to SetMaxValue.
                ProgressMaximum = 0;
                ProgressValue = 0;
                ProgressText = "";
                this.InnerProgressValueCollection = new InnerProgressValueCollection("ProgressReset");

                // The refresh event follows the individual maximum, value and text events, which
                // were raised or queued first.
                OnProgressRefresh(new ProgressRefreshEventArgs() { InnerProgress = this });
            }
            catch (Exception ex)
            {
                InnerProgressForm2.TraceS.TraceError(DateTime.Now.ToString() + ": {0}", ex);
            }

        }
        public class ProgressRefreshEventArgs { public InnerProgress2 InnerProgress { get; set; } }
        public delegate void ProgressRefreshHandler(object sender, ProgressRefreshEventArgs e);
        public void OnProgressRefresh(ProgressRefreshEventArgs e)
        {
            if (!(ProgressRefresh == null))
            {
                if (RunEventsInSameThread == false)
                {
                    lock (thr2Initialize) ProrgressThreadDataQueue.Enqueue(new ProrgressThreadData() { ProgressRefreshEventArgs = e });
					RunProgressThreadEvent();
				}
				else
                {
                    ProgressRefresh(this, e);
                }
            }
        }
        /// <summary>
        /// Sets the Maximum = maximum, Value = 0 and Text = text
        /// </summary>
        /// <param name="maximum">The maximum.</param>
        /// <param name="text">The text.</param>
        public void ProgressSet(int maximum, string text)
        {
            try
            {
                // If the collection is null, this trace line throws and the catch leaves maximum,
                // value and text unchanged. Otherwise each of the three setters raises its own
                // event.
                InnerProgressForm2.TraceS.TraceInformation("WillProgressSet: IPVC:{0},maximum:{1},text:{2}, IPVCMax: {3}", this.InnerProgressValueCollection.Count, maximum, text, this.InnerProgressValueCollection.MaxValue);
                
                ProgressMaximum = maximum;
                ProgressValue = 0;
                ProgressText = text;
            }
            catch (Exception ex)
            {
                InnerProgressForm2.TraceS.TraceError(DateTime.Now.ToString() + ": {0}", ex);
            }

        }
        #endregion
        #region InfiniteProgress

        bool infiniteProgress;
        public bool InfiniteProgress
        {
            get
            {
                return infiniteProgress;
            }
            set
            {
                // Unlike the other setters it ignores the lock and has no catch, so an exception
                // from the form call reaches the caller.
                infiniteProgress = value;
                OnInfiniteChanged(new InfiniteChangedEventArgs() { InnerProgress = this, NewInfiniteState = value });

                if (ShowProgressForm)
                {
                    frmProgress.InvokeProgressSetInfinite(infiniteProgress);

                }
            }
        }
        public class InfiniteChangedEventArgs { public InnerProgress2 InnerProgress { get; set; } public bool NewInfiniteState { get; set; } }
        public delegate void InfiniteChangedHandler(object sender, InfiniteChangedEventArgs e);
        public void OnInfiniteChanged(InfiniteChangedEventArgs e)
        {
            if (!(InfiniteChanged == null))
            {
                if (RunEventsInSameThread == false)
                {
                    lock (thr2Initialize) ProrgressThreadDataQueue.Enqueue(new ProrgressThreadData() { InfiniteChangedEventArgs = e });
					RunProgressThreadEvent();
				}
				else
                {
                    InfiniteChanged(this, e);
                }
            }
        }
        #endregion
        #region Log
        /// <summary>
        /// Newest entries are kept at index 0, since each new line is inserted at the front.
        /// </summary>
        List<string> progressLog = new List<string>();
        public void ProgressAddLog(string log)
        {
            try
            {

                // The event gets the timestamped line, while the form receives the log text
                // without the timestamp.
                string logWithTime = DateTime.Now.ToString("dd.MM.yy HH:mm:ss.fff: ") + log;
                progressLog.Insert(0, logWithTime);
                
                OnLogAdded(new LogAddedEventArgs() { InnerProgress = this, NewLog = logWithTime });
                
                
                if (ShowProgressForm)
                {
                    frmProgress.InvokeProgressAddLog(log);
                }
            }
            catch (Exception ex)
            {
                InnerProgressForm2.TraceS.TraceError(DateTime.Now.ToString() + ": {0}", ex);
            }
        }
        public class LogAddedEventArgs { public InnerProgress2 InnerProgress { get; set; } public string NewLog { get; set; } }
        public delegate void LogAddedHandler(object sender, LogAddedEventArgs e);
        public void OnLogAdded(LogAddedEventArgs e)
        {
            if (!(LogAdded == null))
            {
                if (RunEventsInSameThread == false)
                {
                    lock (thr2Initialize) ProrgressThreadDataQueue.Enqueue(new ProrgressThreadData() { LogAddedEventArgs = e });
					RunProgressThreadEvent();
				}
				else
                {
                    LogAdded(this, e);
                }

            }
        }
        #endregion
        #region ReadRequestToClose
        public class ReadRequestToCloseEventArgs { public InnerProgress2 InnerProgress { get; set; } }
        /// <summary>
        /// With several subscribers, a multicast delegate returns the last handler's result, so
        /// only that answer is stored.
        /// </summary>
        public delegate bool ReadRequestToCloseHandler(object sender, ReadRequestToCloseEventArgs e);
        public void OnReadRequestToClose(ReadRequestToCloseEventArgs e)
        {
            if (!(ReadRequestToClose == null))
            {
                // The request is queued only when both flags are false; if either flag is true,
                // the handler runs at once and its answer is stored before this method returns.
                if (RunReadRequestToCloseEventInSameThread == false && RunEventsInSameThread == false)
                {
                    lock (thr2Initialize) ProrgressThreadDataQueue.Enqueue(new ProrgressThreadData() { ReadRequestToCloseEventArgs = e });
					RunProgressThreadEvent();
				}
				else
                {
                    ProgressRequestToClose = ReadRequestToClose(this, e);
                }


            }
        }
        #endregion
    }
}
