/*
 * An exception type derived from MessageException whose constructors all pass their arguments
 * straight to the base and which adds only a settable integer error code.
 */
using System;
using System.Diagnostics;
using System.Runtime.Serialization;

namespace Galviren.Classes.Device.CashPrinter
{
	[Serializable]
	public class CashPrinterCommunicationException : MessageException
	{
		#region Constructors (5) 

		public CashPrinterCommunicationException()
			: base()
		{ }

		public CashPrinterCommunicationException(string message)
			: base(message)
		{ }

		public CashPrinterCommunicationException(string message, TraceEventType eventType)
			: base(message, eventType)
		{ }

		public CashPrinterCommunicationException(string message, Exception inner)
			: base(message, inner)
		{ }

		protected CashPrinterCommunicationException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{ }

		#endregion Constructors 

		/// <summary>
		/// No constructor sets this, so it stays 0 until a caller assigns it after construction.
		/// </summary>
		public int ErrorCode { get; set; }
	}
}
