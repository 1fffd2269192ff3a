/*
 * Holds the two control codes of a sale message: the signature code PKP and the code BKP derived
 * from it. Each is created with fixed algorithm and encoding labels, and GetXml writes them as a
 * KontrolniKody element in the EET namespace.
 */
using System.Text;
using System.Xml;

namespace Tools.EET.Data
{
	internal class EETKontrolniKody
	{
		public EETKontrolnyKod PKPCode { get; set; }
		public EETKontrolnyKod BKPCode { get; set; }

		public void CreatePkp(string code)
		{
			// PKP is labelled as an RSA2048 signature with an SHA256 digest, written as base64.
			PKPCode = new EETKontrolnyKod("pkp")
			{
				Cipher = "RSA2048",
				Digset = "SHA256",
				Encoding = "base64",
				Code = code
			};
		}

		public void CreateBkp(string code)
		{
			// BKP gets no Cipher, so its element will carry no cipher attribute.
			BKPCode = new EETKontrolnyKod("bkp")
			{
				Digset = "SHA1",
				Encoding = "base16",
				Code = code
			};
		}

		/// <summary>
		/// Each child is built in its own XmlDocument, so it must be imported before it is
		/// appended. A code that was never created is left out, and PKP always comes before BKP.
		/// </summary>
		public XmlElement GetXml()
		{
			XmlDocument doc = new XmlDocument();
			doc.PreserveWhitespace = true;

			XmlElement result = doc.CreateElement("KontrolniKody", EETTrzba.EETTrzbaNamespace);
			if (PKPCode != null)
			{
				XmlNode node = doc.ImportNode(PKPCode.GetXml(), true);
				result.AppendChild(node);
			}
			if (BKPCode != null)
			{
				XmlNode node = doc.ImportNode(BKPCode.GetXml(), true);
				result.AppendChild(node);
			}
			return result;
		}
	}
}
