/*
 * Models one control code as an XML element named by Name, with the code as its text and cipher,
 * digest and encoding attributes.
 */
using System;
using System.Text;
using System.Xml;

namespace Tools.EET.Data
{
	internal class EETKontrolnyKod
	{
		public string Code { get; set; }
		public string Name { get; private set; }
		public string Digset { get; set; }
		public string Encoding { get; set; }
		public string Cipher { get; set; }

		public EETKontrolnyKod(string name)
		{
			this.Name = name;
		}

		public XmlElement GetXml()
		{
			XmlDocument doc = new XmlDocument();
			doc.PreserveWhitespace = true;

			XmlElement result = doc.CreateElement(Name, EETTrzba.EETTrzbaNamespace);
			// Null values are written as empty strings, so the element and its attributes always
			// exist.
			result.InnerText = Code != null ? Code : "";
			// The cipher attribute is written only when Cipher is non-empty, so BKP has none.
			// Digest and encoding are always written.
			if (!String.IsNullOrEmpty(Cipher))
				result.SetAttribute("cipher", Cipher != null ? Cipher : "");
			result.SetAttribute("digest", Digset != null ? Digset : "");
			result.SetAttribute("encoding", Encoding != null ? Encoding : "");
			return result;
		}
	}
}
