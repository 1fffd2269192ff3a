/*
 * Represents one sale message. The constructor builds a header with a fresh GUID and the current
 * time, builds the data part from the arguments, and then computes the PKP and BKP control codes
 * from that data. The read-only properties expose these values to the sender and to response
 * checking; they return null, 0 or false when the message was built from null arguments. GetXml
 * assembles a Trzba element with the header, data and control codes, in that order, for use as a
 * SOAP body.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using Tools.Security;

namespace Tools.EET.Data
{
	public class EETTrzba
	{
		/// <summary>
		/// Carries all input for one sale. Certificate is required, because its private key signs
		/// the control codes.
		/// </summary>
		public class EETTrzbaArgs
		{
			public bool FirstSent { get; set; }
			public bool? TestMode { get; set; }
			public X509Certificate2 Certificate { get; set; }
			public String Dic { get; set; }
			public String DicOfDelegation { get; set; }
			public int OfficeId { get; set; }
			public String CashDeskId { get; set; }
			public String PaperNo { get; set; }
			public DateTime PaperSuppliedDate { get; set; }
			public decimal PaperTotalPriceDph { get; set; }
			public decimal? PaperBaseTaxWithTaxExemtion { get; set; }
			public decimal? PaperBaseTax1 { get; set; }
			public decimal? PaperTax1 { get; set; }
			public decimal? PaperBaseTax2 { get; set; }
			public decimal? PaperTax2 { get; set; }
			public decimal? PaperBaseTax3 { get; set; }
			public decimal? PaperTax3 { get; set; }
			public decimal? TotalPriceInTravelAgencyDphMode { get; set; }
			public decimal? PaperUsedGoodsTotalPriceTax1 { get; set; }
			public decimal? PaperUsedGoodsTotalPriceTax2 { get; set; }
			public decimal? PaperUsedGoodsTotalPriceTax3 { get; set; }
			public decimal? PaperTotalPriceForNextSettlement { get; set; }
			public decimal? PaperTotalPriceIsSettlement { get; set; }
			public EETMod PaymentMode { get; set; }
		}

		public const String EETTrzbaNamespace = "http://fs.mfcr.cz/eet/schema/v3";

		public X509Certificate2 Certificate { get; private set; }
		private EETTrazbaHlavicka Header { get; set; }
		private EETTrzbaData Data { get; set; }
		private EETKontrolniKody CheckSums { get; set; }

		public string PKP
		{
			get
			{
				if (CheckSums == null || CheckSums.PKPCode == null)
					return null;
				return CheckSums.PKPCode.Code;
			}
		}

		public string BKP
		{
			get
			{
				if (CheckSums == null || CheckSums.BKPCode == null)
					return null;
				return CheckSums.BKPCode.Code;
			}
		}

		public int OfficeId
		{
			get
			{
				if (Data == null)
					return 0;
				return Data.OfficeId;
			}
		}

		public string CashDeskId
		{
			get
			{
				if (Data == null)
					return null;
				return Data.CashDeskId;
			}
		}

		public string MessageIdent
		{
			get
			{
				if (Header == null)
					return null;
				return Header.MessageIdent;
			}
		}

		/// <summary>
		/// A missing header and an unset test flag both count as not being in test mode.
		/// </summary>
		public bool IsTestMode
		{
			get
			{
				if (Header == null)
					return false;
				var header = Header.IsTestMode;
				if (header == null)
					return false;
				return header ?? false;
			}
		}

		/// <summary>
		/// With null args nothing is built, and GetXml then yields an empty Trzba element.
		/// CreateChecksums must run last because it reads Data and Certificate; a null Certificate
		/// makes it throw.
		/// </summary>
		public EETTrzba(EETTrzbaArgs args)
		{
			if (args != null)
			{
				Certificate = args.Certificate;
				Header = new EETTrazbaHlavicka(Guid.NewGuid().ToString(), DateTime.Now, args.FirstSent, args.TestMode);
				Data = new EETTrzbaData(args);
				CreateChecksums();
			}
		}

		/// <summary>
		/// Joins DIC, office id, cash desk id, receipt number, supplied date and total price, in
		/// that fixed order, with the vertical bar (code point 124). This string is what gets
		/// signed, so changing its order or formatting changes both codes.
		/// </summary>
		private string GetChecksumToken()
		{
			List<String> vals = new List<string>();
			vals.Add(Data.Dic);
			vals.Add(Data.OfficeId.ToString());
			vals.Add(Data.CashDeskId);
			vals.Add(Data.PaperNo);
			vals.Add(Data.PaperSuppliedDateStr);
			vals.Add(Data.PaperTotalPriceDphStr);
			return string.Join(Char.ConvertFromUtf32(124), vals.ToArray());
		}

		/// <summary>
		/// Signs the token with RSA and SHA-256 to get PKP as base64, then hashes the signature
		/// bytes to get BKP as lowercase hex. When the certificate has no private key, both codes
		/// stay empty strings but are still created.
		/// </summary>
		private void CreateChecksums()
		{
			string ss = GetChecksumToken();
			string bkp = "";
			string pkp = "";
			RSACryptoServiceProvider rsaBase = (RSACryptoServiceProvider)Certificate.PrivateKey;
			if (rsaBase != null)
			{
				// A throwaway provider supplies the default provider type and name. These are
				// combined with the certificate's key container name so that the same key is
				// reopened, with NoPrompt so that no user interface appears.
				CspKeyContainerInfo info = new RSACryptoServiceProvider().CspKeyContainerInfo;
				var rsa = rsaBase as RSACryptoServiceProvider;
				String containerName = rsa.CspKeyContainerInfo.KeyContainerName;
				CspParameters cp = new CspParameters(info.ProviderType, info.ProviderName, containerName);
				cp.Flags = cp.Flags | CspProviderFlags.NoPrompt;

				// Mono neotvori kluc certifikatu cez meno kontajnera (vytvoril by novy kluc), podpisuje sa priamo klucom certifikatu.
				bool mono = Type.GetType("Mono.Runtime") != null;
				using (RSACryptoServiceProvider safeRsa = mono ? null : new RSACryptoServiceProvider(cp))
				{
					// Encoding.Default depends on the runtime and machine, so any non-ASCII
					// characters in the token are encoded accordingly before signing.
					byte[] data = Encoding.Default.GetBytes(ss);
					byte[] sign = (safeRsa ?? rsa).SignData(data, CryptoConfig.MapNameToOID("SHA256"));
					pkp = Convert.ToBase64String(sign);
					// BitConverter output such as 0A-1B loses its dashes and is lowercased to
					// 0a1b.
					bkp = (BitConverter.ToString(SH1HashService.GetSH1Hash(sign))).Replace("-", "").ToLower();
					// Only a hex string of exactly 40 characters is split into five dash-separated
					// groups of eight. Any other length leaves bkp unchanged.
					bkp = System.Text.RegularExpressions.Regex.Replace(bkp, "^(........)(........)(........)(........)(........)$", "$1-$2-$3-$4-$5");
				}
			}

			CheckSums = new EETKontrolniKody();
			CheckSums.CreatePkp(pkp);
			CheckSums.CreateBkp(bkp);
		}

		/// <summary>
		/// Each part is built in a separate document and must be imported, because appending a node
		/// from another document throws. Null parts are skipped.
		/// </summary>
		public XmlElement GetXml()
		{
			XmlDocument doc = new XmlDocument();
			doc.PreserveWhitespace = true;

			XmlElement result = doc.CreateElement("Trzba", EETTrzbaNamespace);
			if (Header != null)
			{
				XmlNode node = doc.ImportNode(Header.GetXml(), true);
				result.AppendChild(node);
			}
			if (Data != null)
			{
				XmlNode node = doc.ImportNode(Data.GetXml(), true);
				result.AppendChild(node);
			}
			if (CheckSums != null)
			{
				XmlNode node = doc.ImportNode(CheckSums.GetXml(), true);
				result.AppendChild(node);
			}
			return result;
		}
	}
}
