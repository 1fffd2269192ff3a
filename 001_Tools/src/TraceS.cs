using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.Serialization;

namespace Tools
{
    /// <summary>
    /// Rozširuje príslušnú triedu v System.Diagnostics.
    /// </summary>
    public class TraceS : TraceSource
    {
        /// <summary>
        /// Jedinná inštancia triedy.
        /// </summary>
        private static TraceS trace = new TraceS();

        /// <summary>
        /// Názov zdroja na sledovanie.
        /// </summary>
        public const string DefaultTraceSourceName = "MySource";

        /// <summary>
        /// Uses the source name "MySource"; the static Trace instance is built with this
        /// constructor.
        /// </summary>
        public TraceS() : base(DefaultTraceSourceName) { }

        public TraceS(string name) : base(name) { }

        /// <summary>
        /// The first of the given names that has a configured listener becomes the source name; if
        /// none qualifies, DefaultTraceSourceName is used.
        /// </summary>
        public TraceS(params string[] traceSourceNames)
            : base(GetFirstExistTraceSourceName(traceSourceNames))
        {
        }

        /// <summary>
        /// Ak je nastavené na true - potom TraceEvent metóda môže vyhodiť výnimku. V premennej this.ThrowedException je uložená
        /// vyhodená výnimka.
        /// </summary>
        private bool throwException;

        /// <summary>
        /// Jedinná inštancia triedy.
        /// </summary>
        public static TraceS Trace
        {
            get { return TraceS.trace; }
            set { TraceS.trace = value; }
        }

        /// <summary>
        /// Ak je nastavené na true - potom TraceEvent metóda môže vyhodiť výnimku. V premennej this.ThrowedException je uložená
        /// vyhodená výnimka.
        /// </summary>
        public bool ThrowException
        {
            get { return throwException; }
            set { throwException = value; }
        }

        /// <summary>
        /// Ak nastane výnimka pri TraceEvent metóde, alebo sa inej s podobným účinkom - výnimka sa zapíše do aplikačného logu.
        /// </summary>
        private bool writeThrowedExceptionToEventLog;
        /// <summary>
        /// Ak nastane výnimka pri TraceEvent metóde, alebo sa inej s podobným účinkom - výnimka sa zapíše do aplikačného logu.
        /// </summary>
        public bool WriteThrowedExceptionToEventLog
        {
            get { return writeThrowedExceptionToEventLog; }
            set { writeThrowedExceptionToEventLog = value; }
        }

        private Exception throwedException;
        /// <summary>
        /// Ak nastane výnimka pri TraceEvent metóde, alebo sa inej s podobným účinkom výnimka sa uloží do tejto premennej.
        /// </summary>
        public Exception ThrowedException
        {
            get { return throwedException; }
            set { throwedException = value; }
        }

        /// <summary>
        /// Process-wide caches of source names already probed, so each name builds at most one
        /// probe instance. They are plain lists with no locking.
        /// </summary>
        static List<string> ExistSources = new List<string>();
        static List<string> NotExistSources = new List<string>();
                                      
        /// <summary>
        /// Funkcia z pamentého pola předaného v parametri (traceSourceNames) vráti názov prvého zdroja na trasovanie, ktorý sa nachádza v konfiguračnom ficheri.
        /// </summary>
        /// <param name="traceSourceNames">Pole názvov zdrojov na trasovanie.</param>
        /// <returns>Prvý prvok, ktorý predstavuje názov stopovacieho zdroja v súbore *.config.</returns>
        static string GetFirstExistTraceSourceName(params string[] traceSourceNames)
        {
            // A null or empty array falls back to the default source name without any probing.
            if (traceSourceNames == null || traceSourceNames.Length == 0)
                return DefaultTraceSourceName;

            foreach (string traceSourceName in traceSourceNames)
            {
                // Names already known to be unconfigured are skipped before any probe instance is
                // built.
                if (!String.IsNullOrEmpty(traceSourceName) && !NotExistSources.Contains(traceSourceName))
                {
                    if (ExistSources.Contains(traceSourceName))
                    {
                        return traceSourceName;
                    }
                    else
                    {
                        // Building a TraceSource with this name loads its listeners from the
                        // .config file, which is how a configured source is told apart.
                        TraceS t = new TraceS(traceSourceName);
                        // A source with no config entry gets only the single DefaultTraceListener.
                        // More than one listener, or one of another type, means the name is
                        // configured.
                        if (t.Listeners.Count > 1 || (t.Listeners.Count == 1 && (t.Listeners[0].GetType() != typeof(DefaultTraceListener))))
                        {
                            ExistSources.Add(traceSourceName);
                            return traceSourceName;
                        }
                        else
                        {
                            // The negative result is cached too, so a later call never probes this
                            // name again.
                            NotExistSources.Add(traceSourceName);
                        }
                    }
                }
            }
            return DefaultTraceSourceName;
        }

        /// <summary>
        /// Vráti trasovací objekt značený jedným z názvov zdrojov na trasovanie (predaných v poli traceSources) 
        /// špecifikovaných v konfiguračnom ficheri. Ak žiadnej z nich nie je v konfig. súbore, alebo ak nie je ziaden
        /// názov predaný, tak ho vráti značený v DefaultTraceSourceName.
        /// </summary>
        public static TraceS GetTrace(params string[] traceSources)
        {
            // Each call returns a new instance, and its ThrowException and
            // WriteThrowedExceptionToEventLog start out false.
            return new TraceS(TraceS.GetFirstExistTraceSourceName(traceSources));
        }

        public bool TraceTimeSpan(TraceEventType eventType, string text, TimeSpan span)
        {
            // For example, a 1.5 s span appends " Trvanie: 1500 (ms)." to the text.
            return TraceEvent(eventType, 0, text + " Trvanie: " + span.TotalMilliseconds + " (ms).");
        }

        public bool TraceWarning(string text)
        {
            // Passing null as a second argument selects the params-array overload, so the
            // listeners receive an array of two items: the text and null.
            return TraceData(TraceEventType.Warning, 0, text, null);
        }

        public bool TraceWarning(string format, params object[] args)
        {
            // The formatted string is the only item in the params array. string.Format throws
            // before the try block if format or args are bad, so that exception is not routed
            // through HandleException.
            return TraceData(TraceEventType.Warning, 0, string.Format(format, args));
        }

        public bool TraceError(string text)
        {
            return TraceData(TraceEventType.Error, 0, text, null);
        }

        public bool TraceError(string format, params object[] args)
        {
            return TraceData(TraceEventType.Error, 0, string.Format(format, args));
        }

        /// <summary>
        /// Zapíše do všetkých listeners-ov objekt "data", aj definovaný typ eventType.
        /// </summary>
        public bool TraceData(TraceEventType eventType, int id, object data)
        {
            // The field is cleared first, so after the call ThrowedException describes only this
            // call: null on success.
            ThrowedException = null;

            try
            {
                base.TraceData(eventType, id, data);
                return true;
            }
            catch (Exception ex)
            {
                return HandleException(ex);
            }
        }

        /// <summary>
        /// Zapíše do všetkých listeners-ov objekty "data", aj definovaný typ eventType.
        /// </summary>
        public bool TraceData(TraceEventType eventType, int id, params object[] data)
        {
            ThrowedException = null;

            try
            {
                base.TraceData(eventType, id, data);
                return true;
            }
            catch (Exception ex)
            {
                return HandleException(ex);
            }
        }

        public bool TraceEvent(TraceEventType eventType, int id, string format, params object[] data)
        {
            ThrowedException = null;

            try
            {
                base.TraceEvent(eventType, id, format, data);
                return true;
            }
            catch (Exception ex)
            {
                return HandleException(ex);
            }
        }

        public bool TraceEvent(TraceEventType eventType, int id)
        {
            ThrowedException = null;

            try
            {
                base.TraceEvent(eventType, id);
                return true;
            }
            catch (Exception ex)
            {
                return HandleException(ex);
            }
        }

        public bool TraceEvent(TraceEventType eventType, int id, string message)
        {
            ThrowedException = null;

            try
            {
                base.TraceEvent(eventType, id, message);
                return true;
            }
            catch (Exception ex)
            {
                return HandleException(ex);
            }
        }

        public bool TraceInformation(string message)
        {
            ThrowedException = null;

            try
            {
                base.TraceInformation(message);
                return true;
            }
            catch (Exception ex)
            {
                return HandleException(ex);
            }
        }

        public bool TraceInformation(string format, params object[] args)
        {
            ThrowedException = null;

            try
            {
                base.TraceInformation(format, args);
                return true;
            }
            catch (Exception ex)
            {
                return HandleException(ex);
            }
        }

        public bool TraceTransfer(int id, string message, Guid relatedActivityId)
        {
            ThrowedException = null;

            try
            {
                base.TraceTransfer(id, message, relatedActivityId);
                return true;
            }
            catch (Exception ex)
            {
                return HandleException(ex);
            }
        }

        /// <summary>
        /// Shared failure path for every Trace* wrapper. It records the exception, optionally logs
        /// it, then either rethrows or returns false.
        /// </summary>
        private bool HandleException(Exception ex)
        {
            ThrowedException = ex;

            // Failures while writing to the event log are swallowed, so logging the error can
            // never replace the original exception.
            try
            {
                if (WriteThrowedExceptionToEventLog)
                {
                    new Diagnostics.EventStream().WriteEvent(null, "Nepodarilo sa zapísať udalosť. Dôvod: " + ex.Message, EventLogEntryType.Error, 0, 0, null);
                }
            }
            catch (Exception)
            {
                { }
            }

            if (ThrowException)
            {
                // The original exception is wrapped, so callers catch a plain Exception whose
                // InnerException holds the listener's own failure.
                throw new Exception(ex.Message, ex);
            }

            return false;
        }

        /// <summary>
        /// Metóda kontroluje pri zdroji udalostí, či má príslušný EventLog nastavenú maximálnu veľkosť
        /// aspoň na 2000 KB a či svoje zapisovania udalosti prepisuje podľa potreby.
        /// Pri neočakávaných chybách vráti reťazec popisujúci chybu, ktorá nastala, ale neskončí program aj
        /// keby toto nastavenie nebolo v poriadku. Ak tam nie je uložená informácia o nedostatočnom nastavení,
        /// tak nebola nájdená chyba.
        /// </summary>
        /// <returns>Reťazec, ktorý popisuje chybu, alebo informáciu ani jeho chybovým stave.
        /// Informácia o nenájdenom EventLog-u, alebo o nenájdenom zdroji.</returns>
        public static string CheckEventLogSettings(bool throwEx, bool tryChangeIfDoesNot, bool writeInfoThroughTrace, bool writeInfoThroughEventStream)
        {
            // Uses the defaults: the "Application" log, a minimum of 2000 KB and a recommended
            // size of 5120 KB.
            return CheckEventLogSettings(throwEx, tryChangeIfDoesNot, (string)null, writeInfoThroughTrace, writeInfoThroughEventStream, 2000, null, "Application");
        }

        /// <summary>
        /// Metóda kontroluje pri zdroji udalostí, či má príslušný EventLog nastavenú maximálnu veľkosť
        /// aspoň na minSizeKB KB a či svoje zapisovania udalosti prepisuje podľa potreby.
        /// Pri neočakávaných chybách vráti reťazec popisujúci chybu, ktorá nastala, ale neskončí program aj
        /// keby toto nastavenie nebolo v poriadku. Ak tam nie je uložená informácia o nedostatočnom nastavení,
        /// tak nebola nájdená chyba.
        /// </summary>
        /// <param name="throwEx">Hovorí o tom, či sa majú chyby posielať na ďalšiu úroveň - sú poslené ako výnimka EventLogControlOverflowException alebo sú vrátené ako reťazec s informáciou o chybe.</param>
        /// <param name="tryChangeIfDoesNot">Hovorí o tom, či sa má pokúsiť nastaviť vlastnosti eventLog-u, keď nie sú správny. Ak sú nastavené, tak je tento parameter ignorovaný.</param>
        /// <param name="minSizeKB">Minimálna veľkosť log-u v Kb-ch. Default vel. je 2000 KB, pri hodnote je null.</param>
        /// <param name="recommendedSizeKB">Odporúčaná veľkosť pri nesprávnom nastavení. Default vel. je 5120 KB pri hodnote is null.</param>
        public static string CheckEventLogSettings(bool throwEx, bool tryChangeIfDoesNot, string sourceForInfo, bool writeInfoThroughTrace, bool writeInfoThroughEventStream, int? minSizeKB, int? recommendedSizeKB)
        {
            return CheckEventLogSettings(throwEx, tryChangeIfDoesNot, sourceForInfo, writeInfoThroughTrace, writeInfoThroughEventStream, minSizeKB, recommendedSizeKB, "Application");
        }

        /// <summary>
        /// Metóda kontroluje pri zdroji udalostí, či má príslušný EventLog nastavenú maximálnu veľkosť
        /// aspoň na minSizeKB KB a či svoje zapisovania udalosti prepisuje podľa potreby.
        /// Pri neočakávaných chybách vráti reťazec popisujúci chybu, ktorá nastala, ale neskončí program aj
        /// keby toto nastavenie nebolo v poriadku. Ak tam nie je uložená informácia o nedostatočnom nastavení,
        /// tak nebola nájdená chyba.
        /// </summary>
        /// <param name="throwEx">Hovorí o tom, či sa majú chyby posielať na ďalšiu úroveň - sú poslené ako výnimka EventLogControlOverflowException alebo sú vrátené ako reťazec s informáciou o chybe.</param>
        /// <param name="tryChangeIfDoesNot">Hovorí o tom, či sa má pokúsiť nastaviť vlastnosti eventLog-u, keď nie sú správny. Ak sú nastavené, tak je tento parameter ignorovaný.</param>
        /// <param name="minSizeKB">Minimálna veľkosť log-u v Kb-ch. Default vel. je 2000 KB, pri hodnote je null.</param>
        /// <param name="recommendedSizeKB">Odporúčaná veľkosť pri nesprávnom nastavení. Default vel. je 5120 KB pri hodnote is null.</param>
        public static string CheckEventLogSettings(bool throwEx, bool tryChangeIfDoesNot, string sourceForInfo, bool writeInfoThroughTrace, bool writeInfoThroughEventStream, int? minSizeKB, int? recommendedSizeKB, string eventLogName)
        {
            // A null recommendedSizeKB becomes 5120 KB and a null minSizeKB becomes 2000 KB.
            if (! recommendedSizeKB.HasValue)
            {
                recommendedSizeKB = 5120;
            }

            if (! minSizeKB.HasValue)
            {
                minSizeKB = 2000;
            }

            string exStr = "";
            try
            {
                if (String.IsNullOrEmpty(sourceForInfo))
                {
                    // Messages written through EventStream use the default source when none is
                    // given.
                    sourceForInfo = Diagnostics.EventStream.DefaultSource;
                }

                // The log is found by comparing its exact name against every log on the machine.
                // If nothing matches, control falls through to the "not found" message below.
                foreach (System.Diagnostics.EventLog eventLog in System.Diagnostics.EventLog.GetEventLogs())
                {
                    if (eventLog.Log == eventLogName)
                    {
                        string errClean = String.Format("EventLog (Zobrazovač udalostí) '{0}' nie je nastavený správne." +
                        " Odporúčame Vám, aby ste ho nastavili tak, aby bol prepisovaný podľa potreby (prípadne pre Windows Vista a 7 nastaviť," +
                        " aby bol zálohovaný, keď sa zaplní), a aby maximálna veľkosť logu bola minimálne {1}KB " +
                        "(v EventLog-u pravým tlačidlom na '{0}' - vyberte 'Vlastnosti' a zmente dané nastavenia).", eventLogName, recommendedSizeKB);

                        // The state is captured before any change, so later messages show the
                        // values as they were loaded.
                        string add = String.Format(" (Loaded state = {0}, Minimum retention days = {1}, Log size = {2}KB)", eventLog.OverflowAction.ToString(), eventLog.MinimumRetentionDays, eventLog.MaximumKilobytes);
                        try
                        {
                            // When changes are allowed, a size below minSizeKB is set to the
                            // recommended value. A failure lands in the catch
                            // below and is reported only as a warning.
                            if (tryChangeIfDoesNot && eventLog.MaximumKilobytes < minSizeKB.Value)
                            {
                                eventLog.MaximumKilobytes = recommendedSizeKB.Value;
                            }
                            else if (eventLog.MaximumKilobytes < minSizeKB.Value)
                            {
                                exStr = errClean;

                                if (writeInfoThroughEventStream)
                                {
                                    new Diagnostics.EventStream().WriteEvent(sourceForInfo, exStr + add, EventLogEntryType.Error, 0, 0, null);
                                }

                                if (writeInfoThroughTrace)
                                {
                                    TraceS.Trace.TraceData(TraceEventType.Error, 0, exStr + add);
                                }

                                if (throwEx)
                                {
                                    // This exception is caught by the outer handler and rethrown
                                    // wrapped, so callers get a second
                                    // EventLogControlOverflowException with this one as
                                    // InnerException.
                                    throw new TraceS.EventLogControlOverflowException(exStr);
                                }
                                else
                                {
                                    return exStr;
                                }
                            }
                        }
                        catch (TraceS.EventLogControlOverflowException)
                        {
                            throw;
                        }
                        catch (Exception ex)
                        {
                            // A failed size change does not end the check; the overflow-policy
                            // check below still runs.
                            exStr = String.Format("EventLog (Zobrazovač udalostí) '{0}' - nepodarilo sa správne nastaviť maximálnu veľkosť logu na {1}KB. Odporúčame Vám nastaviť maximálnu veľkosť logu ručne.", eventLogName, recommendedSizeKB);
                            if (writeInfoThroughEventStream)
                            {
                                new Diagnostics.EventStream().WriteEvent(sourceForInfo, exStr + add, EventLogEntryType.Warning, 0, 0, ex.Message + " in " + ex.StackTrace.ToString());
                            }

                            if (writeInfoThroughTrace)
                            {
                                TraceS.Trace.TraceData(TraceEventType.Warning, 0, exStr + add, ex);
                            }
                        }

                        // The policy is read again here. Only a log not set to OverwriteAsNeeded
                        // reaches the rest of this block.
                        if (eventLog.OverflowAction != System.Diagnostics.OverflowAction.OverwriteAsNeeded)
                        {
                            if (! tryChangeIfDoesNot)
                            {
                                exStr = errClean;

                                if (writeInfoThroughEventStream)
                                {
                                    new Diagnostics.EventStream().WriteEvent(sourceForInfo, exStr + add, EventLogEntryType.Error, 0, 0, null);
                                }

                                if (writeInfoThroughTrace)
                                {
                                    TraceS.Trace.TraceData(TraceEventType.Error, 0, exStr + add);
                                }

                                if (throwEx)
                                {
                                    throw new TraceS.EventLogControlOverflowException(exStr);
                                }
                                else
                                {
                                    return exStr;
                                }
                            }
                            else
                            {
                                try
                                {
                                    // The second argument, 1, is the retention-days value passed
                                    // with OverwriteAsNeeded.
                                    eventLog.ModifyOverflowPolicy(System.Diagnostics.OverflowAction.OverwriteAsNeeded, 1);
                                    // The state is read after the change, so the information
                                    // message shows both the loaded state and the changed state.
                                    string addCh = String.Format(" (Changed state = {0}, Minimum retention days = {1}, Log size = {2}KB)", eventLog.OverflowAction.ToString(), eventLog.MinimumRetentionDays, eventLog.MaximumKilobytes);

                                    exStr = String.Format("Automatická zmena nastavenia EventLog-u: Zdroj '{0}' bol prenastavený, aby prepisoval staršie úlohy podľa potreby.", eventLogName);

                                    if (writeInfoThroughEventStream)
                                    {
                                        new Diagnostics.EventStream().WriteEvent(sourceForInfo, exStr + add + addCh, EventLogEntryType.Information, 0, 0, null);
                                    }

                                    if (writeInfoThroughTrace)
                                    {
                                        TraceS.Trace.TraceData(TraceEventType.Information, 0, exStr + add + addCh);
                                    }

                                    // A successful automatic change counts as success and returns
                                    // an empty string, even though exStr holds the information
                                    // message.
                                    return "";
                                }
                                catch (Exception ex)
                                {
                                    exStr = errClean;

                                    if (writeInfoThroughEventStream)
                                    {
                                        new Diagnostics.EventStream().WriteEvent(sourceForInfo, exStr + add, EventLogEntryType.Error, 0, 0, ex.Message + " in " + ex.StackTrace.ToString());
                                    }

                                    if (writeInfoThroughTrace)
                                    {
                                        TraceS.Trace.TraceData(TraceEventType.Error, 0, exStr + add, ex);
                                    }

                                    if (throwEx)
                                    {
                                        throw new TraceS.EventLogControlOverflowException(exStr, ex);
                                    }
                                    else
                                    {
                                        return exStr;
                                    }
                                }
                            }
                        }

                        // An empty string means the log was found and no problem was reported.
                        return "";
                    }
                }

                exStr = String.Format("EventLog (Zobrazovač udalostí) '{0}' sa v počítači nenachádza.", eventLogName);
                if (writeInfoThroughEventStream)
                {
                    new Diagnostics.EventStream().WriteEvent(sourceForInfo, exStr, EventLogEntryType.Error, 0, 0, null);
                }

                if (writeInfoThroughTrace)
                {
                    TraceS.Trace.TraceData(TraceEventType.Error, 0, exStr);
                }

                if (throwEx)
                {
                    throw new TraceS.EventLogControlOverflowException(exStr);
                }
                else
                {
                    return exStr;
                }
            }
            catch (TraceS.EventLogControlOverflowException ex)
            {
                throw new TraceS.EventLogControlOverflowException(ex.Message, ex);
            }
            catch (Exception ex)
            {
                exStr = String.Format("Kontrola nastavenia EventLog-u '{0}'. {1}", eventLogName, ex.Message);
                if (writeInfoThroughEventStream)
                {
                    new Diagnostics.EventStream().WriteEvent(sourceForInfo, exStr, EventLogEntryType.Error, 0, 0, ex.Message + " in " + ex.StackTrace.ToString());
                }

                if (writeInfoThroughTrace)
                {
                    TraceS.Trace.TraceData(TraceEventType.Error, 0, exStr);
                }

                if (throwEx)
                {
                    throw new TraceS.EventLogControlOverflowException(exStr, ex);
                }
                else
                {
                    return exStr;
                }
            }
        }

        /// <summary>
        /// Thrown by CheckEventLogSettings only when throwEx is true. The serialization constructor
        /// keeps it usable across remoting boundaries.
        /// </summary>
        [Serializable]
        public class EventLogControlOverflowException : Exception
        {
            public EventLogControlOverflowException() { }
            public EventLogControlOverflowException(string message) : base(message) { }
            public EventLogControlOverflowException(string message, Exception inner) : base(message, inner) { }
            protected EventLogControlOverflowException(
              SerializationInfo info,
              StreamingContext context)
                : base(info, context)
            {
            }
        }

    }
}
