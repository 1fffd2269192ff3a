/*
 * Turns trace output into email: the Write, WriteLine, TraceData, TraceEvent, TraceTransfer and
 * Fail overrides feed a chain of private SendMail overloads that end in SendMail(message,
 * subject). Event-style calls put the event type and first payload in the subject and append the
 * id, payload dumps and TraceEventCache details, while plain string writes go straight to the last
 * step. That step adds the time and versions and raises two static events, shared by all
 * instances, that can supply an app version or edit or cancel the mail. It then sends over SMTP
 * and swallows any exception.
 */
using System;
using System.Diagnostics;
using System.Net.Mail;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Tools.Diagnostics
{
	public class EmailTraceListener : TraceListener
	{
		#region Delegates, events and supporting classes
		public delegate void SendTraceEmailAppVersionEventHandler(object sender, SendTraceEmailAppVersionEventArgs e);
		public delegate void SendTraceEmailEventHandler(object sender, SendTraceEmailEventArgs e);

		public class SendTraceEmailAppVersionEventArgs
		{
			public Version AppVersion { get; set; }
		}

		public class SendTraceEmailEventArgs
		{
			/// <summary>
			/// Pokiaľ je nastavené na TRUE, tak sa email neodošle.
			/// </summary>
			public bool Cancel { get; set; }
			public string Message { get; set; }
			public string Subject { get; set; }
			public string From { get; set; }
			public List<string> To { get; set; }
		}

		/// <summary>
		/// Static, so a handler attached once applies to every listener instance until it is
		/// removed.
		/// </summary>
		public static event SendTraceEmailAppVersionEventHandler SendTraceEmailAppVersion;
		public static event SendTraceEmailEventHandler SendTraceEmail;
		#endregion

		#region Members
		private const char EmailSeparator = ';';
		#endregion

		#region Properties
		private string fromAddress = "error@mail.example";

        public string FromAddress
        {
            get { return fromAddress; }
            set { fromAddress = value; }
        }

		private string toAddress = "support@mail.example;developer@mail.example";

        public string ToAddress
        {
            get { return toAddress; }
            set { toAddress = value; }
        }

		private string subjectPrefix = "";

        public string SubjectPrefix
        {
            get { return subjectPrefix; }
            set { subjectPrefix = value; }
        }

		/// <summary>
		/// Stays at the enum default, MailPriority.Normal, unless the constructor string sets it.
		/// </summary>
		private System.Net.Mail.MailPriority mailPriority;

        public System.Net.Mail.MailPriority MailPriority
        {
            get { return mailPriority; }
            set { mailPriority = value; }
        }

        /// <summary>
        /// Kept as text so the constructor string can set it; only 'true', after trimming and
        /// ignoring case, selects the configured SMTP settings.
        /// </summary>
        private string useWebConfigSMTP = "false";

        public string UseWebConfigSMTP
        {
            get { return useWebConfigSMTP; }
            set { useWebConfigSMTP = value; }
        }
		#endregion

		#region Constructors, deconstructors
		public EmailTraceListener(string initialize)
		{
			PropertyInfo[] propArray = this.GetType().GetProperties();
			foreach(PropertyInfo currProp in propArray)
			{
				// Public properties, inherited ones included, are found by a plain substring
				// search, so only the first occurrence counts and a name may also match inside
				// other text. For MailPriority='High' the name starts at 0, the quotes sit at 12
				// and 17, and Substring(13, 4) yields High; a matched name with no quote after it
				// makes Substring throw.
				int isProp = initialize.IndexOf(currProp.Name);
				if(isProp >= 0)
				{
					int indexBegin = initialize.IndexOf('\'',isProp);
					int indexEnd = initialize.IndexOf('\'',indexBegin+1);
					string currValue = initialize.Substring(indexBegin+1,indexEnd-indexBegin-1);
					// Values are strings; an enum property such as MailPriority is parsed by name.
					// A property of another type makes SetValue throw, and that exception escapes the constructor.
					currProp.SetValue(this,currProp.PropertyType.IsEnum ? Enum.Parse(currProp.PropertyType,currValue,true) : currValue,null);
				}
			}
		}
		#endregion


		#region TraceListener members
		/// <summary>
		/// String overloads bind to the two-string SendMail with the text as both body and subject,
		/// so no TraceInfo block is added.
		/// </summary>
		public override void Write(string message)
		{
			SendMail(message,message);
		}

		/// <summary>
		/// Binds to the SendMail taking a single object, so the body is only the dump of o.
		/// </summary>
		public override void Write(object o)
		{
			SendMail("","Výpis chyby",o);
		}

		public override void Write(object o, string category)
		{
			SendMail("","Výpis chyby kategórie:"+category,o);
		}

		public override void Write(string message, string category)
		{
			SendMail(message,"Výpis chyby kategórie:"+category);
		}

		public override void WriteLine(string message)
		{
			SendMail(message,message);
		}

		public override void WriteLine(object o)
		{
			SendMail("","Výpis chyby",o);
		}

		public override void WriteLine(object o, string category)
		{
			SendMail("","Výpis chyby kategórie:"+category,o);
		}

		public override void WriteLine(string message, string category)
		{
			SendMail(message,"Výpis chyby kategórie:"+category);
		}

		/// <summary>
		/// The payload goes in as obj with no array, so it appears once in subject and body and no
		/// dump is made.
		/// </summary>
		public override void TraceData(TraceEventCache eventCache, string source, TraceEventType eventType, int id, object data)
		{
			SendMail(eventCache,source,eventType,data,id,null);
		}

		/// <summary>
		/// With obj null, the first element goes into subject and body, and then every element, the
		/// first included, is dumped again joined by ', '.
		/// </summary>
		public override void TraceData(TraceEventCache eventCache, string source, TraceEventType eventType, int id, params object[] data)
		{
			SendMail(eventCache,source,eventType,null,id,data);
		}

		public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id)
		{
			SendMail(eventCache,source,eventType,"Udalosť: "+eventType.ToString(),id,null);
		}

		public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string format, params object[] args)
		{
			// The format string is applied to the args to build the message.
			SendMail(eventCache,source,eventType,args != null ? String.Format(format,args) : format,id,null);
		}

		public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string message)
		{
			SendMail(eventCache,source,eventType,message,id,null);
		}

		/// <summary>
		/// Zasiela správu, že vyvolaná časť kódu odovzdala riadenie na inú časť aplikácie.
		/// Táto časť aplikácie zaznamenáva dátum a čas tohto odovzdania. Zároveň je
		/// dôležitá aj GUID hodnota, ktorá je priradená ku každej aplikačnej doméne.
		/// </summary>
		/// <param name="eventCache">Mechanizmus ukladania do pamäti. Podľa tohto mechanizmu bude automaticky aj riadený zápis do výstupných zariadení.</param>
		/// <param name="source">Zdroj trace</param>
		/// <param name="id">Id zdroja trace</param>
		/// <param name="message">Správa</param>
		/// <param name="relatedActivityId">Id aktivity, ktorá volá túto metódu</param>
		public override void TraceTransfer(TraceEventCache eventCache, string source, int id, string message, Guid relatedActivityId)
		{
			// The related activity id travels as the only payload element, so it is dumped after
			// the message.
			SendMail(eventCache,source,TraceEventType.Transfer,message,id,new Object[]{relatedActivityId});
		}

		public override void Fail(string message)
		{
			// Fail gets no cache, so a fresh TraceEventCache captures the current stack, thread
			// and time; the two-argument form dumps detailMessage as a payload.
			SendMail(new TraceEventCache(), "", System.Diagnostics.TraceEventType.Error, message, 0, null);
		}

		public override void Fail(string message, string detailMessage)
		{
			SendMail(new TraceEventCache(), "", System.Diagnostics.TraceEventType.Error, message, 0, new object[]{detailMessage});
		}
		#endregion

		#region Private methods
		/// <summary>
		/// The subject is the event type, a space and the text of obj, or of o[0] when obj is null:
		/// Error with 'Disk full' gives 'Error Disk full'. The body starts with the same text, then
		/// the id and a blank line; a throwing ToString leaves both without the object text.
		/// </summary>
		private void SendMail(TraceEventCache eventCache, string source, TraceEventType eventType, object obj, int id, params object[] o)
		{
			string objMsg = "";
			string subject = eventType.ToString()+" ";
			if(obj != null)
			{
				try
				{
					subject += obj.ToString();
					objMsg = obj.ToString();
				}
				catch(Exception) {}
			}
			else if(o != null && o.Length > 0)
			{
				// A null first element renders as an empty string.
				subject += Convert.ToString(o[0]);
				objMsg += Convert.ToString(o[0]);
			}
			objMsg += "\nId = "+id;
			objMsg += "\n\n";
			SendMail(objMsg, eventCache, subject, o);
		}

		private void SendMail(string msg, string subject, params Object[] o)
		{
			// Passes a null cache, so in the next overload the first cache access throws and the
			// body keeps only the TraceInfo header.
			SendMail(msg, null, subject, o);
		}

		private void SendMail(string msg, TraceEventCache eventCache, string subject, params Object[] o)
		{
			string objMsg = "";
			// A null array adds no dump text.
			if(o != null)
			{
				foreach(Object obj in o)
				{
					if(objMsg != "")
						objMsg += ", ";
					objMsg += GetAllObjectProperties(obj);
				}
			}
			string eventMsg = "";
			// Cache reads sit in a try, so a failure keeps the lines appended before it and the
			// mail still goes out.
			try
			{
				eventMsg += "\n\n\n-------------- TraceInfo ------------------";
				eventMsg += "\nTraceCallstack: " + eventCache.Callstack;
				eventMsg += "\nTraceDateTime: " + eventCache.DateTime;
				eventMsg += "\nServerDateTime: " + DateTime.Now;
				eventMsg += "\nTraceProcesId: " + eventCache.ProcessId;
				eventMsg += "\nTraceThreadId: " + eventCache.ThreadId;
				eventMsg += "\nTraceTimestamp: " + eventCache.Timestamp;
				eventMsg += "\nTraceLogicalOperationStack: ";
				foreach(object currLog in eventCache.LogicalOperationStack)
				{
					if(currLog != null)
					{
						eventMsg += "\n\tItem: " + currLog.ToString();
					}
				}
			}
			catch(Exception) {}
			SendMail(msg + objMsg+eventMsg, subject);
		}

		private void SendMail(string msg, string subject, Object o)
		{
			string objMsg = GetAllObjectProperties(o);
			SendMail(msg + objMsg, subject);
		}

		private void SendMail(string message, string subject)
		{
			// Any failure while building or sending is swallowed, so trace calls never throw from
			// here and a lost mail goes unreported.
			try
			{
				// Day.month.year with six fractional second digits.
				message += "\n\nČas: "+ DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss.ffffff");
				try
				{
					// Uses the assembly of the runtime type, so a subclass in another assembly
					// reports its own version.
					message += "\n\nVerzia: "+this.GetType().Assembly.GetName().Version.ToString();
				}
				catch(Exception) {}
				
				// Handlers share one args object, so the last AppVersion set wins; a throwing
				// handler stops the rest and the line is skipped.
				if(SendTraceEmailAppVersion != null)
				{
					try
					{
						SendTraceEmailAppVersionEventArgs argsAV = new SendTraceEmailAppVersionEventArgs();
						SendTraceEmailAppVersion(this, argsAV);
						if(argsAV.AppVersion != null)
						{
							message += "\n\nVerzia aplikácie: "+argsAV.AppVersion.ToString();
						}
					}
					catch(Exception) {}
				}

				SendTraceEmailEventArgs args = new SendTraceEmailEventArgs();
				args.Message = message;
				args.Subject = subject;
				args.From = fromAddress;
				// Empty parts are dropped: 'a@x;;b@x;' gives two recipients.
				args.To = toAddress.Split(new char[]{EmailSeparator},StringSplitOptions.RemoveEmptyEntries).ToList();
				if(SendTraceEmail != null)
				{
					// Handlers may change message, subject, sender and recipients or set Cancel;
					// if one throws, Cancel is reset so the mail goes out with the edits made so
					// far.
					try
					{
						SendTraceEmail(this, args);
					}
					catch(Exception) {args.Cancel = false;}
				}
				if(!args.Cancel)
				{
					// The prefix is joined with one space only when non-empty.
					string subj = subjectPrefix+(subjectPrefix != ""? " ":"")+args.Subject;
					if(subj == null)
					{
						subj = "Unknown error";
					}
					// Line breaks and tabs are removed so the subject stays on one header line;
					// one over 255 characters becomes its first 250 plus '...', 253 in all.
					subj = subj.Replace("\n","").Replace("\r","").Replace("\t","");
					if(subj.Length>255)
					{
						subj = subj.Substring(0,250)+"...";
					}

					MailMessage msg = new MailMessage();
					msg.Priority = mailPriority;
					// A malformed From or To address throws here and the outer catch drops the
					// mail.
					msg.From = new MailAddress(args.From);
					foreach(string currTo in args.To)
					{
						msg.To.Add(currTo);
					}
					msg.Body = args.Message;
					msg.Subject = subj;
					SmtpClient client = null;
					// Unless the flag reads 'true', a fixed host on port 587 is used; otherwise
					// the parameterless SmtpClient takes host and port from the application's mail
					// settings.
					if(String.IsNullOrEmpty(UseWebConfigSMTP) || UseWebConfigSMTP.ToLower().Trim() != "true")
					{
						client = new SmtpClient("smtp.mail.example", 587);
					}
					else
					{
						client = new SmtpClient();
					}
				    client.Send(msg);
				}
				
			    // Runs whether or not the mail was cancelled, but is skipped when an earlier step
			    // throws.
			    Flush();
            }
			catch(Exception) { }
		}

		private string GetAllObjectProperties(object o)
		{
			return GetAllObjectProperties(o,0);
		}

		private string GetAllObjectProperties(object o, int i)
		{
			try
			{
				// The listener writes into the StringBuilder what its Write(object) emits, which
				// for a non-null object is its ToString text.
				TextWriterTraceListener kt = new TextWriterTraceListener();
				StringBuilder sb = new StringBuilder();
				kt.Writer = new StringWriter(sb);
				kt.Write(o);
				return sb.ToString();
			}
			catch(Exception e)
			{
				// If rendering throws, the result holds the exception message and the object's
				// text instead.
				string str = "Objekt je null.";
				if(o != null)
				{
					str = o.ToString();
				}
				return "Chyba ("+e.Message+") v module EmailTraceListener pri vyčítaní nasledovnej chyby: "+str;
			}
		}
		#endregion
	}
}
