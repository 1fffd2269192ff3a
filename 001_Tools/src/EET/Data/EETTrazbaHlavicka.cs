/*
 * Builds the Hlavicka header of an outgoing sale message from a message id, a send time, a
 * first-send flag and an optional verification flag.
 */
using System;
using System.Xml;

namespace Tools.EET.Data
{
	internal class EETTrazbaHlavicka
	{
		public string MessageIdent { get; set; }
		public DateTime MessageDate { get; set; }
		public bool FirstSent { get; set; }
		public bool? IsTestMode { get; set; }

		public EETTrazbaHlavicka(String guid, DateTime messageDate, bool firstSent, bool? testMode)
		{
			this.MessageIdent = guid;
			this.MessageDate = messageDate;
			this.FirstSent = firstSent;
			this.IsTestMode = testMode;

		}

		public XmlElement GetXml()
		{
			XmlDocument doc = new XmlDocument();
			doc.PreserveWhitespace = true;

			XmlElement result = doc.CreateElement("Hlavicka", EETTrzba.EETTrzbaNamespace);
			result.SetAttribute("uuid_zpravy", MessageIdent != null ? MessageIdent : "");
			// The send time is written to the second, followed by its UTC offset (zzz, such as
			// +01:00).
			result.SetAttribute("dat_odesl", MessageDate.ToString("yyyy-MM-ddTHH:mm:sszzz"));
			// bool.ToString yields True or False, so the value is lowercased to true or false for
			// the XML.
			result.SetAttribute("prvni_zaslani", FirstSent.ToString().ToLower());
			// overeni is written only when a test flag was given. Null leaves the attribute out
			// entirely.
			if (IsTestMode != null)
				result.SetAttribute("overeni", (IsTestMode ?? false).ToString().ToLower());
			return result;
		}
	}
}
