/*
 * Builds outgoing SOAP 1.1 envelopes and parses incoming SOAP 1.1 or 1.2 ones. Callers set the
 * body and optionally a certificate before GetXml, which then adds a WS-Security header signed by
 * SignSoap; Parse fills Document, Body and SOAPFault from the received text.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.Xml;

namespace Tools.Soap
{
	public class SOAPFault
	{
		public string FaultCode { get; set; }
		public string FaultMessage { get; set; }
	}

	/// <summary>
	/// SOAP 1.1 sprava: na odoslanie sa z tela a certifikatu vytvori podpisana obalka, prijata sa rozlozi na telo a chybu (Fault).
	/// </summary>
	public class SOAPMessage
	{
		public const string SoapNamespace = "http://schemas.xmlsoap.org/soap/envelope/";
		public const string Soap12Namespace = "http://www.w3.org/2003/05/soap-envelope";

		public SignSoap.SignAlgorithm SignAlgorithm { get; set; } = SignSoap.SignAlgorithm.SHA256;
		public X509Certificate2 Certificate { get; private set; }
		public XmlDocument Document { get; private set; }
		public XmlElement Body { get; private set; }
		public SOAPFault SOAPFault { get; private set; }

		private XmlElement messageBody;

		public void SetMessageBody(XmlElement body)
		{
			messageBody = body;
		}

		public void SetCertificate(X509Certificate2 certificate)
		{
			Certificate = certificate;
		}

		/// <summary>
		/// Obalka s telom; s certifikatom aj s podpisom v hlavicke.
		/// </summary>
		public XmlDocument GetXml()
		{
			// Each call builds a new document and copies messageBody into it through ImportNode,
			// so the caller's element stays in its own document.
			XmlDocument doc = new XmlDocument();
			doc.PreserveWhitespace = true;
			XmlElement envelope = doc.CreateElement("soap", "Envelope", SoapNamespace);
			doc.AppendChild(envelope);
			XmlElement header = doc.CreateElement("soap", "Header", SoapNamespace);
			envelope.AppendChild(header);
			XmlElement body = doc.CreateElement("soap", "Body", SoapNamespace);
			envelope.AppendChild(body);
			if (messageBody != null)
				body.AppendChild(doc.ImportNode(messageBody, true));

			// Signing runs after the body is in place, so SignSoap sees the finished envelope;
			// without a certificate the header stays empty.
			if (Certificate != null)
			{
				XmlElement security = doc.CreateElement("wsse", "Security", SignSoap.WsseNamespace);
				header.AppendChild(security);
				SignSoap.Sign(doc, security, Certificate, SignAlgorithm);
			}
			Document = doc;
			Body = body;
			return doc;
		}

		public static SOAPMessage Parse(string xml)
		{
			XmlDocument doc = new XmlDocument();
			doc.PreserveWhitespace = true;
			doc.LoadXml(xml);

			SOAPMessage result = new SOAPMessage() { Document = doc };
			XmlElement envelope = doc.DocumentElement;
			// Any namespace other than SOAP 1.2 is read as SOAP 1.1, and only the local name
			// Envelope is checked.
			string ns = envelope.NamespaceURI == Soap12Namespace ? Soap12Namespace : SoapNamespace;
			if (envelope.LocalName != "Envelope")
				throw new XmlException("Odpoveď nie je SOAP obálka.");
			// A missing Body leaves Body and SOAPFault null; malformed text has already made
			// LoadXml throw an XmlException.
			result.Body = envelope["Body", ns];
			XmlElement fault = result.Body == null ? null : result.Body["Fault", ns];
			if (fault != null)
			{
				result.SOAPFault = new SOAPFault();
				// SOAP 1.1 fault children are unqualified, so they are selected without a
				// namespace, while SOAP 1.2 needs the prefixed Code/Value and Reason/Text paths;
				// missing nodes give null texts.
				if (ns == SoapNamespace)
				{
					result.SOAPFault.FaultCode = InnerText(fault.SelectSingleNode("faultcode"));
					result.SOAPFault.FaultMessage = InnerText(fault.SelectSingleNode("faultstring"));
				}
				else
				{
					XmlNamespaceManager nsmgr = new XmlNamespaceManager(doc.NameTable);
					nsmgr.AddNamespace("s", Soap12Namespace);
					result.SOAPFault.FaultCode = InnerText(fault.SelectSingleNode("s:Code/s:Value", nsmgr));
					result.SOAPFault.FaultMessage = InnerText(fault.SelectSingleNode("s:Reason/s:Text", nsmgr));
				}
			}
			return result;
		}

		private static string InnerText(XmlNode node)
		{
			return node == null ? null : node.InnerText;
		}
	}
}
