/*
 * Signs a whole SOAP envelope with an enveloped XML-DSig signature and checks such signatures.
 * Sign builds a SignedXml over the document with an empty-URI reference, exclusive
 * canonicalization and RSA with SHA-1 or SHA-256. It embeds the certificate and appends the
 * signature under an element the caller chooses. Validate finds the first ds:Signature and checks
 * it against the key in that signature's KeyInfo. SOAPWebRequest uses the result to fill SOAPSign.
 */
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;

namespace Tools.Soap
{
	public enum SOAPSignValidation
	{
		NotSigned,
		Valid,
		Invalid
	}

	/// <summary>
	/// Obalovy (enveloped) podpis XML-DSig celej SOAP obalky; podpis sa vklada do hlavicky wsse:Security.
	/// </summary>
	public static class SignSoap
	{
		public enum SignAlgorithm
		{
			SHA1,
			SHA256
		}

		public const string WsseNamespace = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd";

		public static void Sign(XmlDocument envelope, XmlElement signatureParent, X509Certificate2 certificate, SignAlgorithm algorithm)
		{
			// Only RSA keys are supported. A certificate without a private RSA key fails here,
			// before the document is changed.
			RSA key = certificate.GetRSAPrivateKey();
			if (key == null)
				throw new CryptographicException("Certifikát neobsahuje súkromný kľúč RSA.");

			SignedXml signedXml = new SignedXml(envelope);
			signedXml.SigningKey = key;
			signedXml.SignedInfo.CanonicalizationMethod = SignedXml.XmlDsigExcC14NTransformUrl;
			signedXml.SignedInfo.SignatureMethod = algorithm == SignAlgorithm.SHA256 ? SignedXml.XmlDsigRSASHA256Url : SignedXml.XmlDsigRSASHA1Url;

			// The empty URI covers the whole document. The enveloped transform removes the
			// signature itself from the digest, so appending it inside the same document keeps the
			// digest valid.
			Reference reference = new Reference("");
			reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
			reference.AddTransform(new XmlDsigExcC14NTransform());
			reference.DigestMethod = algorithm == SignAlgorithm.SHA256 ? SignedXml.XmlDsigSHA256Url : SignedXml.XmlDsigSHA1Url;
			signedXml.AddReference(reference);

			KeyInfo keyInfo = new KeyInfo();
			keyInfo.AddClause(new KeyInfoX509Data(certificate));
			signedXml.KeyInfo = keyInfo;

			signedXml.ComputeSignature();
			// signatureParent must belong to envelope. ImportNode makes the signature element
			// owned by envelope so it can be appended there.
			signatureParent.AppendChild(envelope.ImportNode(signedXml.GetXml(), true));
		}

		/// <summary>
		/// Overi podpis dokumentu verejnym klucom z jeho KeyInfo.
		/// </summary>
		public static SOAPSignValidation Validate(XmlDocument document)
		{
			XmlNodeList signatures = document.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl);
			if (signatures.Count == 0)
				return SOAPSignValidation.NotSigned;
			try
			{
				SignedXml signedXml = new SignedXml(document);
				// Only the first signature in document order is checked.
				signedXml.LoadXml((XmlElement)signatures[0]);
				return signedXml.CheckSignature() ? SOAPSignValidation.Valid : SOAPSignValidation.Invalid;
			}
			catch (CryptographicException)
			{
				// Signature data that SignedXml cannot load or process is reported as Invalid
				// rather than thrown.
				return SOAPSignValidation.Invalid;
			}
		}
	}
}
