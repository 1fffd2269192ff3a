/*
 * Collects command answers and turns them into a windows-1250 XML document with a dsOdpoved root.
 * When an answer has no EET or payment data of its own, the bill's data is used instead. Errors
 * and warnings can also be passed to the global handler. XmlTask holds a request either as XML
 * text or as a Bill: setting one clears the other, and the missing one is built on first read and
 * cached. Each odpoved carries the result of one command, and several of its getters supply
 * defaults when nothing was set.
 */
using Galviren.Properties;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Text;
using System.Xml.Linq;
using System.Xml.Serialization;
using System.Diagnostics;
using Tools;
using System.Windows.Forms;

namespace Galviren.Classes.ProcessingData
{
	[XmlRoot("dsOdpoved")]
	[ComVisible(false)]
	public class AnswerCollection : List<odpoved>
	{
		/// <summary>
		/// Adds only when add is true, so callers can pass a condition inline; nulls are still
		/// dropped by the one-argument overload.
		/// </summary>
		public new void Add(odpoved odpoved, Boolean add)
		{
			if (add)
				this.Add(odpoved);
		}

		/// <summary>
		/// Because this hides List.Add with new, nulls are skipped only when the call goes through
		/// an AnswerCollection reference.
		/// </summary>
		public new void Add(odpoved odpoved)
		{
			if (odpoved == null)
				return;

			base.Add(odpoved);
		}

		public void Save(String fileName, Bill bill)
		{
			String xml = GetString(bill);

			// Code page 1250 matches the encoding that GetString writes into the XML header; false
			// overwrites any existing file.
			StreamWriter outFile = new StreamWriter(fileName, false, Encoding.GetEncoding(1250));
			try
			{
				outFile.Write(xml);
			}
			finally
			{
				// Closing in finally releases the file even when Write throws.
				outFile.Close();
			}
		}

		public String GetString(Bill bill)
		{
			XElement xel = new XElement("dsOdpoved");
			foreach (odpoved o in this)
			{
				XElement element =
					new XElement("odpoved",
							new XElement("chyba", o.IsError),
							new XElement("chybaLevel", o.ErrorLevel),
							new XElement("cas", o.Time.ToString("yyyy-MM-ddTHH:mm:ss")),
							new XElement("cisloUctenky", o.BillNoStr),
							new XElement("popis", o.Message),
							new XElement("data", o.Data),
							new XElement("prikaz", o.FullCommandText),
							new XElement("server", o.ServerIsOn),
							new XElement("zariadenie", o.DeviceIsReady),
							new XElement("verzia", o.Version)
					);

				if (o.JournalStateInfo != null)
				{
					if (o.JournalStateInfo.TextMemoryState.HasValue)
						element.Add(new XElement("textovyZurnal", o.JournalStateInfo.TextMemoryState.Value));
					if (o.JournalStateInfo.BinaryMemoryState.HasValue)
						element.Add(new XElement("binarnyZurnal", o.JournalStateInfo.BinaryMemoryState.Value));
				}

				// The answer's own EET data wins, and the bill's is only a fallback; when both are
				// null, no x-fik or x-bkp elements are written.
				EETData eetData = o.EETData == null ? (bill == null ? null : bill.EETData) : o.EETData;
				if (eetData != null)
				{
					element = GlobalGalviren.AddElement<String>(element, "x-fik", eetData.FIK);
					element = GlobalGalviren.AddElement<String>(element, "x-bkp", eetData.BKP);
				}

				PayData payData = o.PayData == null ? (bill == null ? null : bill.PayData) : o.PayData;
				if (payData != null)
					element.Add(PayData.Get(payData));

				if (bill != null)
				{
					// The bill's document element goes on the root before each answer, once per
					// loop pass, not inside the answer element.
					XElement docNumber = Bill.GetBillDocNumberAndInfoElement(bill);
					if (docNumber != null)
						xel.Add(docNumber);
				}

				xel.Add(element);
			}

			// The declaration is prepended by hand because XElement.ToString does not emit one.
			return "<?xml version=\"1.0\" encoding=\"windows-1250\"?>\r\n" + xel.ToString(SaveOptions.None);
		}

		internal void HandleMessage(Boolean showMsg)
		{
			// Reports only errors and warnings that have non-empty text, each as a
			// MessageException; showMsg is passed through to the handler.
			foreach (odpoved o in this)
				if (o.EventType == TraceEventType.Error || o.EventType == TraceEventType.Warning)
					if (!String.IsNullOrEmpty(o.Message))
						GlobalGalviren.HandleException(new MessageException(o.Message, o.EventType), showMsg);
		}
	}

	[DataContract]
	[ComVisible(false)]
	public class XmlTask
	{
		/// <summary>
		/// Whichever of xml and bill was assigned last is the source; the other is derived from it.
		/// </summary>
		String xml = null;
		Bill bill = null;
		Boolean showProgress = false;
		Boolean isAsync = false;

		String guid = null;

		[DataMember]
		public String Xml
		{
			get
			{
				// The bill is serialized only while no XML is held, and the result is cached, so
				// later edits to the same bill are not picked up until Bill is assigned again.
				if (String.IsNullOrEmpty(xml) && bill != null)
					xml = bill.BillToXml();

				return xml;
			}
			set
			{
				xml = value;
				bill = null;
			}
		}

		[DataMember]
		public Boolean ShowProgress
		{
			get { return showProgress; }
			set { showProgress = value; }
		}

		[DataMember]
		public Boolean IsAsync
		{
			get { return isAsync; }
			set { isAsync = value; }
		}

		public String Guid
		{
			get
			{
				// A GUID is created on the first read when none was assigned, then stays the same
				// on later reads.
				if (String.IsNullOrEmpty(guid))
					guid = System.Guid.NewGuid().ToString();

				return guid;
			}
			set
			{
				guid = value;
			}
		}

		[XmlIgnore]
		public Bill Bill
		{
			get
			{
				// Parses the XML once and keeps the result; assigning Xml resets bill so the next
				// read parses again.
				if (bill == null && !String.IsNullOrEmpty(xml))
					bill = Galviren.Bill.BillFromXml(xml, null);

				return bill;
			}
			set
			{
				bill = value;
				xml = null;
			}
		}

		Command? command = null;
		public Command? Command
		{
			get
			{
				// Derived once through the Bill property, which may parse the XML. Any bill items
				// give Sale, otherwise the first bill command, otherwise None. A stored None has a
				// value, so it is not recomputed.
				if (!command.HasValue && Bill != null)
				{
					if (Bill.BillItems != null && Bill.BillItems.Count > 0)
						command = Galviren.Command.Sale;
					else if (Bill.Commands != null && Bill.Commands.Count > 0)
						command = Bill.Commands[0].Command;
					else
						command = Galviren.Command.None;
				}

				return command;
			}
			set
			{
				command = value;
			}
		}

		[XmlIgnore]
		public ListeningServerType SourceServerType { get; set; }
	}

	[Serializable]
	[XmlRoot("odpoved")]
	[ComVisible(false)]
	public class odpoved
	{
		public odpoved () { }

		/// <summary>
		/// Setting IsError to true turns EventType into Error.
		/// </summary>
		public odpoved(Command command, DateTime time, String errorText)
		{
			Command = command;
			Time = time;
			IsError = true;
			Message = errorText;
		}

		public odpoved(Command command, DateTime time, Int32 billNo)
		{
			Command = command;
			Time = time;

			BillNo = billNo;
		}

		public odpoved(Command command, String errorText)
		{
			Command = command;
			IsError = true;
			Message = errorText;
		}

		public odpoved(Command command, String message, TraceEventType type)
		{
			Command = command;
			EventType = type;
			Message = message;
		}

		public odpoved(String data, Command command)
		{
			Command = command;
			Data = data;
		}

		public odpoved(String data, Command command, TraceEventType type, String message)
		{
			Command = command;
			Data = data;
			EventType = type;
			Message = message;
		}

		/// <summary>
		/// Answers not marked otherwise count as Information, which means not an error.
		/// </summary>
		public TraceEventType EventType { get; set; } = TraceEventType.Information;

		public DateTime Time { get; set; } = DateTime.Now;

		public Boolean IsError
		{
			get
			{
				return EventType == TraceEventType.Error || EventType == TraceEventType.Warning;
			}
			set
			{
				// Setting true forces Error, while false only turns Error back into Information.
				// For example, a Warning set to false stays a Warning, so IsError still reads
				// true.
				EventType = value ? TraceEventType.Error : EventType;

				if (EventType == TraceEventType.Error && !value)
					EventType = TraceEventType.Information;
			}
		}

		[XmlIgnore]
		public EETData EETData { get; set; }

		[XmlIgnore]
		public PayData PayData { get; set; }

		public Int32 ErrorLevel
		{
			get
			{
				// Critical, Error and Warning give 1 and everything else gives 0. When
				// EventTypeApp is set it takes precedence, and a Warning then gives 2.
				if (!EventTypeApp.HasValue)
					switch (EventType)
					{
						case TraceEventType.Critical:
							return 1;
						case TraceEventType.Error:
							return 1;
						case TraceEventType.Information:
							return 0;
						case TraceEventType.Verbose:
							return 0;
						case TraceEventType.Warning:
							return 1;
						default:
							return 0;
					}
				else
					switch (EventTypeApp.Value)
					{
						case TraceEventType.Critical:
							return 1;
						case TraceEventType.Error:
							return 1;
						case TraceEventType.Information:
							return 0;
						case TraceEventType.Verbose:
							return 0;
						case TraceEventType.Warning:
							return 2;
						default:
							return 0;
					}
			}
			// Assigned values are ignored; the level always comes from the event types.
			set { }
		}

		public TraceEventType? EventTypeApp { get; set; }

		public String Message { get; set; }

		public Int32 BillNo
		{
			get
			{
				// Reads BillNoStr through ToInt, with 0 as the fallback value.
				return GlobalGalviren.ToInt (BillNoStr, 0).Value;
			}
			set
			{
				// A nonzero value is stored as text. Zero empties BillNoStr when it holds a number
				// and leaves non-numeric text as it is: "12" becomes "", and "ABC" stays "ABC".
				BillNoStr = value != 0 ? value.ToString() : GlobalGalviren.ToInt(BillNoStr, null) == null ? BillNoStr : "";
			}
		}

		public String BillNoStr { get; set; }

		public String Data { get; set; }

		protected String fullCommandText = null;
		public String FullCommandText
		{
			get
			{
				// Text that was set explicitly wins; otherwise the text comes from ServerManager
				// for the current Command.
				if (!String.IsNullOrEmpty(fullCommandText))
					return fullCommandText;

				return ServerManager.GetCmdTextS(Command);
			}
			set
			{
				fullCommandText = value;
			}
		}

		public Command Command { get; set; }

		Boolean? serverIsOn = null;
		public Boolean? ServerIsOn
		{
			get
			{
				// When unset, this is true if embedded or if any server is running, checked anew
				// on each read.
				return serverIsOn ?? (GlobalGalviren.Embedded || GlobalGalviren.AnyServerIsRunning);
			}
			set
			{
				serverIsOn = value;
			}
		}

		Boolean? deviceIsReady = null;
		public Boolean? DeviceIsReady
		{
			get
			{
				// When unset, the device counts as ready.
				return deviceIsReady ?? true;
			}
			set
			{
				deviceIsReady = value;
			}
		}

		public MonthReportInfo MonthReportInfo { get; set; }
		public DayReportInfo DayReportInfo { get; set; }

		JournalStateInfo journalStateInfo = null;
		public JournalStateInfo JournalStateInfo
		{
			get
			{
				// Falls back to the day report's journal info only when none was set directly.
				if (journalStateInfo == null && DayReportInfo != null)
					return DayReportInfo.JournalStateInfo;
				else
					return journalStateInfo;
			}
			set
			{
				journalStateInfo = value;
			}
		}

		/// <summary>
		/// Filled from the global version when the answer is created.
		/// </summary>
		public String Version { get; set; } = GlobalGalviren.GalvirenVersion;
	}
}
