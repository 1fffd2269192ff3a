/*
 * Runs as an installer class during setup. Install first registers an event-log source through
 * EventStream and, if that fails, warns and falls back to the source name "WSH". It then checks
 * the "Application" event log's maximum size and overflow policy in report-only mode, showing any
 * finding as a warning. Finally it creates a machine-wide data folder that the built-in Users
 * group can read, write and modify. Every step catches its own errors and only warns, so none of
 * them aborts the installation.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Forms;
using System.ComponentModel;
using System.Configuration.Install;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using Tools.Diagnostics;
using Microsoft.Win32;
using System.Security.Cryptography;
using System.Threading;
using System.Runtime.Serialization;
// ReSharper disable SpecifyACultureInStringConversionExplicitly
// ReSharper disable LocalizableElement

namespace JalbeTia
{
    /// <summary>
    /// Konštruktor nastavenia inštalácie
    /// </summary>
	[RunInstaller(true)]
   [ComVisible(false)]
	public class AppInsaller : System.Configuration.Install.Installer
	{
		private Container components;

        /// <summary>
        /// Konštruktor nastavenia inštalácie
        /// </summary>
		public AppInsaller()
		{
		    InitializeComponent();
        }
        /// <summary>
        /// Override for Install method of installer
        /// </summary>
        /// <param name="stateSaver"></param>
        public override void Install(IDictionary stateSaver)
        {
            base.Install(stateSaver);
            // One name is used both for the registration and as the source for the messages that
            // the log check writes. It is replaced when registration fails.
            string eventSource = "lorviTo POS Manazer";
            try
            {
                // The registration and the test write share one try, so a failure in either one
                // shows the warning and switches the source.
                new EventStream().CreateSource(eventSource, "", true);

                new EventStream().WriteEvent(eventSource, "Registrácia zdroja 'lorviTo POS Manazer'", EventLogEntryType.Information, 0);
            }
            catch (Exception exEvents)
            {
                MessageBox.Show(
                    "Inštalácia nedokázala zaregistrovať zdroj do Event-Logu (Prehliadač udalostí) operačného systému. Prosím zmente nastavenia logovania v konfiguračnom súbore.",
                    "lorviTo POS Manažér", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                // The fallback gives CheckEventLogSettings a source name to write under even when
                // registration failed.
                eventSource = "WSH";
            }
            try
            {
                // throwEx is true and tryChangeIfDoesNot is false, so the log is never changed.
                // Minimum 2000 KB, recommended 5120 KB, log "Application". Every finding arrives
                // as an exception, is shown, and installation continues.
                CheckEventLogSettings(true, false, eventSource, false, true);
            }
            catch (Exception exLog)
            {
                MessageBox.Show(exLog.Message, "lorviTo POS Manažér", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }

            // Runs whatever the outcome of the log check, and handles its own errors.
            CreateWithReadAccess();
        }

        public void CreateWithReadAccess()
        {
            // Starts as a relative path and is rooted inside the try. If GetFolderPath throws, the
            // warning shows this relative form.
            string lDirectory = Path.Combine("lorviTo", "POSManager");
            try
            {
                // Resolves under the machine-wide application data folder. CreateDirectory also
                // creates the intermediate "lorviTo" level.
                lDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), lDirectory);
                if (!Directory.Exists(lDirectory))
                {
                    Directory.CreateDirectory(lDirectory);
                }

                // dynamically fetch the localized name of the users group..
                DirectoryInfo dInfo = new DirectoryInfo(lDirectory);
                // A well-known SID is used instead of the group name, so the rule also works where
                // the Users group has a localized name.
                SecurityIdentifier s = new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null);
                DirectorySecurity dSecurity = dInfo.GetAccessControl();
                // Three Allow rules are added: Read, Write and Modify. ObjectInherit plus
                // ContainerInherit make them apply to files and subfolders created later.
                // PropagationFlags.None keeps them on the directory itself as well.
                dSecurity.AddAccessRule(
                    new FileSystemAccessRule(
                        s,
                        FileSystemRights.Read, 
                        InheritanceFlags.ObjectInherit | InheritanceFlags.ContainerInherit,
                        PropagationFlags.None, 
                        AccessControlType.Allow

                        ) );
                dSecurity.AddAccessRule(
                    new FileSystemAccessRule(
                        s,
                        FileSystemRights.Write,
                        InheritanceFlags.ObjectInherit | InheritanceFlags.ContainerInherit,
                        PropagationFlags.None,
                        AccessControlType.Allow

                        ));
                dSecurity.AddAccessRule(
                    new FileSystemAccessRule(
                        s,
                        FileSystemRights.Modify,
                        InheritanceFlags.ObjectInherit | InheritanceFlags.ContainerInherit,
                        PropagationFlags.None,
                        AccessControlType.Allow

                        ));
                // The rules added above change only the in-memory copy until this call writes the
                // access list back to the directory.
                dInfo.SetAccessControl(dSecurity);
            }
            catch (Exception ex)
            {
                // A failure only shows a warning naming the directory, so the user can grant the
                // rights by hand.
                MessageBox.Show(string.Format("Nepodarilo sa povoliť práva na zápis pre skupiny 'Users' do adresára {0}. Pokúste sa o to ručne. Výpis problému: {1}", lDirectory, ex.Message), "lorviTo POS Manažér", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Marks the check's own findings, so its catch blocks can rethrow them unchanged instead
        /// of turning them into generic failures.
        /// </summary>
        [Serializable]
        [ComVisible(false)]
        public class EventLogControlOverflowException : Exception
        {
            public EventLogControlOverflowException()
            {
            }

            public EventLogControlOverflowException(string message)
                : base(message)
            {
            }

            public EventLogControlOverflowException(string message, Exception inner)
                : base(message, inner)
            {
            }

            protected EventLogControlOverflowException(SerializationInfo info, StreamingContext context)
                : base(info, context)
            {
            }
        }

        /// <summary>
        /// Uses a 2000 KB minimum, the default recommended size and the "Application" log.
        /// </summary>
        public string CheckEventLogSettings(bool throwEx, bool tryChangeIfDoesNot, string sourceForInfo, bool writeInfoThroughTrace, bool writeInfoThroughEventStream)
        {
            return CheckEventLogSettings(throwEx, tryChangeIfDoesNot, sourceForInfo, writeInfoThroughTrace, writeInfoThroughEventStream, 2000, null, "Application");
        }

        /// <summary>
        /// Same as the full overload with the log name fixed to "Application".
        /// </summary>
        public string CheckEventLogSettings(bool throwEx, bool tryChangeIfDoesNot, string sourceForInfo, bool writeInfoThroughTrace, bool writeInfoThroughEventStream, int? minSizeKB, int? recommendedSizeKB)
        {
            return CheckEventLogSettings(throwEx, tryChangeIfDoesNot, sourceForInfo, writeInfoThroughTrace, writeInfoThroughEventStream, minSizeKB, recommendedSizeKB, "Application");
        }

        /// <summary>
        /// Finds the named log, then checks its size and then its overflow action. It returns ""
        /// when the log is acceptable or was fixed, and a message otherwise; with throwEx the
        /// message is thrown as EventLogControlOverflowException instead of returned.
        /// </summary>
        public string CheckEventLogSettings(bool throwEx, bool tryChangeIfDoesNot, string sourceForInfo, bool writeInfoThroughTrace, bool writeInfoThroughEventStream, int? minSizeKB, int? recommendedSizeKB, string eventLogName)
        {
            if (!recommendedSizeKB.HasValue)
            {
                // No value from the caller gives 5 * 1024 = 5120 KB.
                recommendedSizeKB = 5 * 1024;
            }
            string result = "";
            try
            {
                if (string.IsNullOrEmpty(sourceForInfo))
                {
                    // Lets events still be written under some source when the caller passes none.
                    sourceForInfo = "WSH";
                }

                // The log name is compared with ==, which is ordinal and case-sensitive. An
                // unmatched name falls through to the "not found" message.
                foreach (EventLog _log in EventLog.GetEventLogs())
                {
                    if (_log.Log == eventLogName)
                    {
                        string szInfoForServerLog = string.Format("EventLog (Zobrazovač udalostí) '{0}' nie je nastavený správne. Odporúčame Vám, aby ste ho nastavili tak, aby bol prepisovaný podľa potreby (prípadne pre Windows Vista a 7 nastaviť, aby bol zálohovaný, keď sa zaplní), a aby maximálna veľkosť logu bola minimálne {1}KB (v EventLog-u pravým tlačidlom na '{0}' - vyberte 'Vlastnosti' a zmente dané nastavenia).", eventLogName, recommendedSizeKB);
                        // A snapshot of the state before any change, appended to each event
                        // written for this log.
                        string szLogStateParam = string.Format(" (Loaded state = {0}, Minimum retention days = {1}, Log size = {2}KB)", _log.OverflowAction.ToString(), _log.MinimumRetentionDays, _log.MaximumKilobytes);

                        try
                        {
                            // A null minimum skips the size check entirely.
                            if (minSizeKB != null)
                            {
                                // A lifted nullable comparison: for example, 1024 < 2000 is true,
                                // so the log is too small.
                                if (_log.MaximumKilobytes < minSizeKB)
                                {
                                    // When changing is allowed, the size is set to the recommended
                                    // value and the code goes on to the overflow check. If the
                                    // setter throws, the catch below records a warning.
                                    if (tryChangeIfDoesNot)
                                    {
                                        // sets maximum size of event log to recommendedSizeKB
                                        _log.MaximumKilobytes = recommendedSizeKB.Value;
                                    }
                                    else
                                   if (_log.OverflowAction == OverflowAction.OverwriteAsNeeded)
                                    {
                                        // Report-only and too small, with the overflow action
                                        // already correct: the size problem is reported here. When
                                        // the overflow action is also wrong, the overflow check
                                        // below reports the same message. Example: 1024 KB,
                                        // OverwriteAsNeeded, tryChange false returns
                                        // szInfoForServerLog.
                                        result = szInfoForServerLog;
                                        if (writeInfoThroughEventStream)
                                        {
                                            new EventStream().WriteEvent(sourceForInfo, result + szLogStateParam, EventLogEntryType.Error);
                                        }
                                        if (throwEx)
                                        {
                                            throw new EventLogControlOverflowException(result);
                                        }
                                        return result;
                                    }
                                }
                            }
                        }
                        catch (EventLogControlOverflowException)
                        {
                            // Rethrows so the code's own finding is not downgraded to the
                            // size-change warning below.
                            throw;
                        }
                        catch (Exception exSizeChange)
                        {
                            // Records the failure and continues to the overflow check. If that
                            // check passes, the method still returns "", so the warning reaches
                            // only the event stream.
                            result = string.Format("EventLog (Zobrazovač udalostí) '{0}' - nepodarilo sa správne nastaviť maximálnu veľkosť logu na {1}KB. Odporúčame Vám nastaviť maximálnu veľkosť logu ručne.", eventLogName, recommendedSizeKB);
                            if (writeInfoThroughEventStream)
                            {
                                new EventStream().WriteEvent(sourceForInfo, result + szLogStateParam, EventLogEntryType.Warning, 0, 0, exSizeChange.Message + " in " + exSizeChange.StackTrace);
                            }
                        }
                        // Only OverwriteAsNeeded counts as correct.
                        if (_log.OverflowAction != OverflowAction.OverwriteAsNeeded)
                        {
                            if (!tryChangeIfDoesNot)
                            {
                                result = szInfoForServerLog;
                                if (writeInfoThroughEventStream)
                                {
                                    new EventStream().WriteEvent(sourceForInfo, result + szLogStateParam, EventLogEntryType.Error);
                                }

                                if (throwEx)
                                {
                                    throw new EventLogControlOverflowException(result);
                                }
                                return result;
                            }
                            try
                            {
                                // Switches the log to overwrite old entries as needed, passing 1
                                // as the retention days.
                                _log.ModifyOverflowPolicy(OverflowAction.OverwriteAsNeeded, 1);
                                // Reads the state again after the change, so the event shows both
                                // the before and the after values.
                                string szLogStateParamModifed = string.Format(" (Changed state = {0}, Minimum retention days = {1}, Log size = {2}KB)", _log.OverflowAction.ToString(), _log.MinimumRetentionDays, _log.MaximumKilobytes);
                                result = string.Format("Automatická zmena nastavenia EventLog-u: Zdroj '{0}' bol prenastavený, aby prepisoval staršie úlohy podľa potreby.", eventLogName);
                                if (writeInfoThroughEventStream)
                                {
                                    new EventStream().WriteEvent(sourceForInfo, result + szLogStateParam + szLogStateParamModifed, EventLogEntryType.Information);
                                }

                                // A successful automatic change counts as no problem. The
                                // descriptive message only goes to the event stream.
                                return "";
                            }
                            catch (Exception exModify)
                            {
                                result = szInfoForServerLog;
                                if (writeInfoThroughEventStream)
                                {
                                    new EventStream().WriteEvent(sourceForInfo, result + szLogStateParam, EventLogEntryType.Error, 0, 0, exModify.Message + " in " + exModify.StackTrace);
                                }
                                if (throwEx)
                                {
                                    throw new EventLogControlOverflowException(result, exModify);
                                }
                                return result;
                            }
                        }
                        // The log was found and nothing was reported.
                        return "";
                    }
                }
                // Reached only when no log on the machine matches eventLogName.
                result = string.Format("EventLog (Zobrazovač udalostí) '{0}' sa v počítači nenachádza.", eventLogName);
                if (writeInfoThroughEventStream)
                {
                    new EventStream().WriteEvent(sourceForInfo, result, EventLogEntryType.Error);
                }
                if (throwEx)
                {
                    throw new EventLogControlOverflowException(result);
                }
                return result;
            }
            catch (EventLogControlOverflowException exlog)
            {
                // Wraps the exception again with the same message, so the caller sees the original
                // as the inner exception.
                throw new EventLogControlOverflowException(exlog.Message, exlog);
            }
            catch (Exception ex)
            {
                // Any other failure, such as GetEventLogs or reading a property throwing, becomes
                // a message prefixed with the log name.
                result = string.Format("Kontrola nastavenia EventLog-u '{0}'. {1}", eventLogName, ex.Message);
                if (writeInfoThroughEventStream)
                {
                    new EventStream().WriteEvent(sourceForInfo, result, EventLogEntryType.Error, 0, 0, ex.Message + " in " + ex.StackTrace);
                }
                if (throwEx)
                {
                    throw new EventLogControlOverflowException(result, ex);
                }
                return result;
            }
        }

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
                // The null check covers a container that InitializeComponent never creates.
                if (components != null)
                {
                    components.Dispose();
                }
			}
            base.Dispose(disposing);
		}




		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
        private void InitializeComponent()
		{
		    //
            // AppInsaller
            //
		}
		#endregion
	}
}
