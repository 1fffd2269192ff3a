/*
 * Reads the answer header: the message id, the BKP echoed by the service, the receive time and the
 * rejection time.
 */
using System;
using Tools.Xml;
using System.Xml;

namespace Tools.EET.Response
{
	public class EETOdpovedHlavicka
	{
		public String MessageIdent { get; private set; }
		public DateTime MessageDate { get; private set; }
		public DateTime? MessageErrorDate { get; private set; }
		public String SupplierBkp { get; private set; }

		public EETOdpovedHlavicka(XmlElement response)
		{
			if (response != null)
			{
				// XmlElement.GetAttribute returns an empty string for a missing attribute, so
				// these two properties are never null here.
				this.MessageIdent = response.GetAttribute("uuid_zpravy");
				this.SupplierBkp = response.GetAttribute("bkp");

				// Without a readable dat_prij, the local current time is used; dat_odmit stays
				// null instead.
				this.MessageDate = response.GetAttributeDate("dat_prij") ?? DateTime.Now;
				this.MessageErrorDate = response.GetAttributeDate("dat_odmit");
			}
		}
	}
}
