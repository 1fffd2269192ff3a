using System;
using System.Diagnostics;
using System.Reflection;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Text;

namespace Tools.Diagnostics
{
    /// <summary>
    /// Writes Windows event log entries and resolves which source to use. ExistSources and
    /// NotCreatedSources are static caches shared across all instances, so the outcome of an
    /// earlier lookup or creation changes later resolution.
    /// </summary>
    public class EventStream
    {

		#region Members
		private static string defaultSource = "WSH";
		private static List<string> notCreatedSources = new List<string>();
		private static List<string> existSources = new List<string>();
        /// <summary>
        /// Holds the last exception passed to ThrowEx, process-wide.
        /// </summary>
        private static Exception embeddedException = new Exception("");
		#endregion
        
        #region Constructors, deconstructors
        public EventStream()
        {

        }
        #endregion

        #region Properties

        private string encodingName = null;

        public string EncodingName
        {
            get { return encodingName; }
            set { encodingName = value; }
        }

		public static string DefaultSource
		{
			set
			{
				defaultSource = value;
			}
			get
			{
				return defaultSource;
			}
		}

		/// <summary>
		/// Instance alias of the static DefaultSource, so setting it changes the default for every
		/// instance.
		/// </summary>
		public string DefSource
		{
			set
			{
				DefaultSource = value;
			}
			get
			{
				return DefaultSource;
			}
		}

		private bool useDefaultSourceIfSourceNotExist = true;
        public bool UseDefaultSourceIfSourceNotExist
		{
			get
			{
				return useDefaultSourceIfSourceNotExist;
			}
			set
			{
				useDefaultSourceIfSourceNotExist = value;
			}
		}

		private bool tryToCreateNotExistSources = true;
        public bool TryToCreateNotExistSources
		{
			get
			{
				return tryToCreateNotExistSources;
			}
			set
			{
				tryToCreateNotExistSources = value;
			}
		}

		private string defaultLogName = "Application";
        public string DefaultLogName
		{
			get
			{
				return defaultLogName;
			}
			set
			{
				defaultLogName = value;
			}
		}

		public static List<string> NotCreatedSources
		{
			get
			{
				if(notCreatedSources == null)
				{
					notCreatedSources = new List<string>();
				}
				return notCreatedSources;
			}
			set
			{
				notCreatedSources = value;
			}
		}

		public static List<string> ListNotCreatedSources
		{
			get
			{
				return NotCreatedSources;
			}
			set
			{
				NotCreatedSources = value;
			}
		}

		public static List<string> ExistSources
		{
			get
			{
				if(existSources == null)
				{
					existSources = new List<string>();
				}
				return existSources;
			}
			set
			{
				existSources = value;
			}
		}

		public List<string> ListExistSources
		{
			get
			{
				return ExistSources;
			}
			set
			{
				ExistSources = value;
			}
		}

		private bool throwExIfNotWrite = true;
        public bool ThrowExIfNotWrite
		{
			get
			{
				return throwExIfNotWrite;
			}
			set
			{
				throwExIfNotWrite = value;
			}
		}
		#endregion

		#region Public methods

        public void ClearListExistSources()
        {
            ExistSources = new List<string>();
        }

        public void ClearListNotExistSources()
        {
            NotCreatedSources = new List<string>();
        }

        /// <summary>
        /// Zapíše nový záznam do Windows eventlogu.
        /// </summary>
        /// <param name="source">Source zdroj, pod ktorým bude záznam uložený, pokiaľ neexistuje vráti tento zdroj controlSourceExist(source).</param>
        /// <param name="message">Text záznamu.</param>
        /// <param name="type">Typ záznamu.</param>
        /// <param name="eventId">Id udalosti.</param>
        /// <param name="categoryId">Kategória udalosti.</param>
        /// <param name="rawData">Raw data udalosti (napr. čo sa nepodarilo uložiť do db).</param>
        public void WriteEvent(string source, string message, EventLogEntryType type)
        {
            WriteEvent(source, message, type, 0);
        }

        public void WriteEvent(string source, string message, EventLogEntryType type, int eventId)
        {
            WriteEvent(source, message, type, eventId, 0, null);
        }

        public void WriteEvent(string source,string message,EventLogEntryType type,int eventId,int categoryId, string rawData)
		{
			try
			{
				source = ControlSourceExist(source,true);
                if (string.IsNullOrEmpty(rawData))
                {
                    rawData = "";
                }
                if (string.IsNullOrEmpty(message))
                {
                    message = "";
                }
				// The category is cast to short, so values outside the short range wrap. Raw data
				// is encoded with EncodingName when set, otherwise with Encoding.Default. A null
				// source from ControlSourceExist, or an unknown encoding name, ends in the catch.
				EventLog.WriteEntry(source,message,type,eventId,(short)categoryId, string.IsNullOrEmpty(this.EncodingName) ? Encoding.Default.GetBytes(rawData) : Encoding.GetEncoding(this.EncodingName).GetBytes(rawData));
			}
			catch(Exception e)
			{
				// Every failure is traced via Trace.TraceError and recorded as EmbeddedException.
				// It is rethrown only when ThrowExIfNotWrite is true.
				ThrowEx(e,this.ThrowExIfNotWrite);
			}
		}
        #endregion

        #region Private methods
        internal static void ThrowEx(Exception ex)
        {
            ThrowEx(ex, true);
        }

        /// <summary>
        /// Tracing errors are ignored so that the original exception is still recorded and
        /// optionally rethrown.
        /// </summary>
        internal static void ThrowEx(Exception ex, bool throwEx)
        {
            try
            {
                WriteEx(ex);
            }
            catch (Exception)
            {

            }
            embeddedException = ex;
            if (throwEx)
            {
                // Rethrowing the stored instance resets its stack trace to this point.
                throw embeddedException;
            }
        }
		
            

        private static void WriteEx(Exception ex)
        {
			Trace.TraceError(DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss.ffffff\n")+Assembly.GetExecutingAssembly().GetName().Version.ToString()+"\n{0}",ex);
        }

        /// <summary>
        /// Podľa <see cref="UseDefaultSourceIfSourceNotExist"/> vráti defaultné source v prípade, že override-nuté nie je možné použiť.
        /// </summary>
        /// <param name="source">Source zdroj, pod ktorý chconeme ukladať záznamy.</param>
        /// <returns>Vráti source zdroj, pod ktorý budú ukladané záznamy.</returns>
		private string ControlSourceExist(string source, bool throwEx)
		{
			if(string.IsNullOrEmpty(source))
			{
				return source;
			}
			foreach(string currSource in ExistSources)
			{
				if(currSource == source)
				{
					return source;
				}
			}
			foreach(string currSource in NotCreatedSources)
			{
				if(currSource == source)
				{
					// A non-short-circuit &, which gives the same result as && here.
					if(!this.UseDefaultSourceIfSourceNotExist & throwEx)
					{
						throw new Exception(String.Format("Zdroj {0} neexistuje a nemôže byť vytvorený, pretože nemáte požadované práva.",source));
					}
					// The fallback DefaultSource is returned without checking whether it exists.
					return this.UseDefaultSourceIfSourceNotExist ? DefaultSource: null;
				}
			}

			if(this.ExistSource(source))
			{
				return source;
			}
			// Creation is attempted only once per source. A failure puts the source into
			// NotCreatedSources, and later calls take the cached branch until that list is
			// cleared.
			if(this.TryToCreateNotExistSources && this.CreateSource(source,this.DefaultLogName,false))
			{
				return source;
			}
			
			if(this.UseDefaultSourceIfSourceNotExist)
			{
				return DefaultSource;
			}
			if(throwEx)
            {
			// No way found the source.
				throw new Exception(String.Format("Zdroj {0} neexistuje a nemôže byť vytvorený, pretože nemáte požadované práva.",source));
			}
			return null;
		}
		#endregion

		#region Suporting methods
		/// <summary>
		/// Skontroluje, či zadaný source zdroj existuje v servery.
		/// </summary>
		/// <param name="source">Source zdroj, ktorý chceme overiť.</param>
		/// <returns>Výsledok či source zdroj existuje (true) alebo nie(false).</returns>
		public bool ExistSource(string source)
		{
			try
			{
				bool result = EventLog.SourceExists(source);
				if(result)
				{
					// Add does not check for duplicates, so repeated checks can grow ExistSources.
					// Remove takes out only one copy.
					ExistSources.Add(source);
				}
				else
				{
					ExistSources.Remove(source);
				}
				return result;
			}
			catch(Exception e)
			{
				// Errors such as missing permissions are traced but not thrown, and the source is
				// treated as absent.
				ThrowEx(e,false);
				ExistSources.Remove(source);
				return false;
			}
		}

		/// <summary>
		/// Vytvorí nový source zdroj v servery.
		/// </summary>
		/// <param name="source">Source zdroj, ktorý chceme vytvoriť.</param>
		/// <param name="logName">Log name - zadefinuje log, kde sa source bude nachádzať táto hodnota by mala alebo nemusela byť rovnaká, ako source hodnota.</param>
		/// <returns>Výsledok či source zdroj bol alebo nevytvorený v servery.</returns>
		/// <example>
		/// <code lang="C#">
		/// CreateSource("Aplikácia","Aplikácia",true);
		/// CreateSource("WSH","Aplikácia",true);
		/// </code>
		/// </example>
		public bool CreateSource(string source, string logName, bool controlExist)
		{
			if(string.IsNullOrEmpty(source))
			{
				return false;
			}
			try
			{
				if(controlExist && ExistSource(source))
				{
					return true;
				}

				if(string.IsNullOrEmpty(logName))
				{
					logName = DefaultLogName;
				}
				// Creating an event source usually needs administrative rights. A failure records
				// the source in NotCreatedSources.
				EventLog.CreateEventSource(source, logName);
				ExistSources.Add(source);
				NotCreatedSources.Remove(source);
				return true;
			}
			catch(Exception e)
			{
				ThrowEx(e,false);
				ExistSources.Remove(source);
				NotCreatedSources.Add(source);
				return false;
			}
		}

		/// <summary>
		/// Zmaže daný source zdroj zo servera.
		/// </summary>
		/// <param name="source">Source zdroj, ktoý chceme zmazať.</param>
		/// <returns>Výsledok či bol source zdroj zmazaný (true) alebo nie (false).</returns>
		/// <example>
		/// <code lang="C#">
		/// DeleteSource("Aplikácia");
		/// </code>
		/// </example>
		public bool DeleteSource(string source)
		{
			if(string.IsNullOrEmpty(source))
			{
				// Null or empty input counts as already deleted.
				return true;
			}
			try
			{
				// A failed existence check also returns true here, because ExistSource reports
				// false instead of throwing.
				if(!this.ExistSource(source))
				{
					return true;
				}
				EventLog.DeleteEventSource(source);
				ExistSources.Remove(source);
				NotCreatedSources.Remove(source);
				return true;
			}
			catch(Exception e)
			{
				ThrowEx(e,false);
				ExistSources.Remove(source);
				NotCreatedSources.Remove(source);
				return false;
			}
		}
		#endregion

		#region EmbeddedException
		/// <summary>
		/// Vráti posledú vyvolanú chybovú hlášku.
		/// </summary>
		[XmlIgnore]
		public global::System.Exception EmbeddedException
		{
			get
            {
                try
                {
                    return embeddedException != null ? embeddedException : new Exception();
                }
                catch (Exception e)
                {
                    ThrowEx(e);
                }
                return null;
            }
			set
            {
                try
                {
				    embeddedException = value;
				}
                catch (Exception e)
                {
                    ThrowEx(e);
                }
            }
		}
		#endregion
	}
}
