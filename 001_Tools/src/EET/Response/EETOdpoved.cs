/*
 * Parses the SOAP body of an EET answer into a header, a confirmation, warnings and an error, and
 * checks it against the request it answers. The constructor finds each part with XPath in the EET
 * v3 namespace. CheckResponse accepts the answer only if it has no error, echoes the request's
 * message id and BKP, and holds a non-empty FIK.
 */
using System;
using System.Collections.Generic;
using Tools.EET.Data;
using System.Xml;
using Tools.Xml;

namespace Tools.EET.Response
{
	public class EETOdpoved
	{
		private XmlElement soapMessage;

		private EETTrzba SourceMessage { get; set; }
		public EETOdpovedHlavicka Header { get; private set; }
		public EETOdpovedPotvdenie Confirmation { get; private set; }
		public List<EETOdpovedVarovanie> Warnings { get; private set; }
		public EEOdpovedChyba Error { get; private set; }
		public bool TestEnviroment
		{
			get
			{
				if (SourceMessage == null)
					return false;
				return SourceMessage.IsTestMode;
			}
		}

		public EETOdpoved(XmlElement response, EETTrzba sourceMessage)
		{
			soapMessage = response;
			SourceMessage = sourceMessage;

			#region ArgsCheck
			if (response == null)
				throw new ArgumentNullException("response");
			#endregion

			// The queries start with //, so they search the whole owner document from its root,
			// not only inside response. Only the first Hlavicka, Potvrzeni and Chyba are used,
			// while every Varovani is collected.
			XmlNamespaceManager nsmgr = new XmlNamespaceManager(response.OwnerDocument.NameTable);

			nsmgr.AddNamespace("eet", "http://fs.mfcr.cz/eet/schema/v3");
			const String HDRN = "//eet:Hlavicka";
			if (response != null)
			{
				#region Hlavicka
				XmlElement oHeader = response.SelectSingleNode(HDRN, nsmgr) as XmlElement;
				if (oHeader != null)
					this.Header = new EETOdpovedHlavicka(oHeader);
				#endregion

				#region Potvrzeni
				XmlElement oConfirmation = response.SelectSingleNode("//eet:Potvrzeni", nsmgr) as XmlElement;
				// A Potvrzeni element without fik makes this constructor throw, which aborts the
				// whole parse.
				if (oConfirmation != null)
					this.Confirmation = new EETOdpovedPotvdenie(oConfirmation);
				#endregion

				#region Varovani
				XmlNodeList nlWarnings = response.SelectNodes("//eet:Varovani", nsmgr);
				if (nlWarnings != null &&
					nlWarnings.Count > 0)
				{
					// Warnings stays null rather than empty when the answer has no Varovani.
					this.Warnings = new List<EETOdpovedVarovanie>();
					foreach (XmlElement element in nlWarnings)
					{
						if (element != null)
							this.Warnings.Add(new EETOdpovedVarovanie(element));
					}
				}
				#endregion

				#region Chyba
				XmlElement oError = response.SelectSingleNode("//eet:Chyba", nsmgr) as XmlElement;
				if (oError != null)
					this.Error = new EEOdpovedChyba(oError);
				#endregion
			}
		}

		public bool CheckResponse()
		{
			// Message id and BKP are compared ignoring case under the current culture. The
			// request's lowercase BKP therefore matches an uppercase echo in the answer.
			return (
				this.Error == null &&
				this.Header != null &&
				this.SourceMessage != null &&
				String.Equals(this.Header.MessageIdent, this.SourceMessage.MessageIdent, StringComparison.CurrentCultureIgnoreCase) &&
				this.Confirmation != null &&
				!String.IsNullOrEmpty(this.Confirmation.FIK) &&
				String.Equals(this.Header.SupplierBkp, this.SourceMessage.BKP, StringComparison.CurrentCultureIgnoreCase)
			);
		}
	}
}
