using System;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using System.Xml.Xsl;
using System.Xml.XPath;

namespace Tools.Xml
{
    public class XmlService
    {
        /// <summary>
        /// Pripája jeden dokument k druhému. Pripojí všetky bližšie uzly druhého dokumentu prvému tak,
        /// že sa vzťahujú k hornej úrovni (document element). XML deklarácia (prvý riadok súboru), sa oboma 
        /// dokumentmi nemení.
        /// </summary>
        public static XmlDocument JoinXml(XmlDocument firstXml, XmlDocument joinXml)
        {
            // Only the child nodes of joinXml's root are copied; the root element itself and any
            // nodes outside it are not.
            foreach (XmlNode node in joinXml.DocumentElement.ChildNodes)
            {
                XmlService.JoinXmlNode(firstXml, node);
            }

            return firstXml;
        }

        /// <summary>
        /// Pridá uzol, ktorý sa vzťahuje k hornej úrovni daného XmlDocumentu (document element).
        /// XML deklarácia (prvý riadok súboru) v ňom sa nemení.
        /// </summary>
        public static XmlDocument JoinXmlNode(XmlDocument xmlDoc, XmlNode node)
        {
            // Import makes a deep copy owned by xmlDoc. Appending a node from another document
            // directly would throw.
            XmlNode newNode = xmlDoc.ImportNode(node, true);
            xmlDoc.DocumentElement.AppendChild(newNode);
            return xmlDoc;
        }

        /// <summary>
        /// Vráti objekt XslCompiledTransform v pripravenom stave na transformáciu.
        /// </summary>
        public static XslCompiledTransform GetXslCompiledTransform(string xslFilePath)
        {
            // The out readers are discarded without being closed, so the file handle stays open
            // until finalization.
            StreamReader sr; XmlReader r;
            return GetXslCompiledTransform(xslFilePath, out sr, out r);
        }

        /// <summary>
        /// Vráti objekt XslCompiledTransform v pripravenom stave na transformáciu.
        /// </summary>
        public static XslCompiledTransform GetXslCompiledTransform(string xslFilePath, out StreamReader sr, out XmlReader r)
        {
            XslCompiledTransform xsl = new XslCompiledTransform(false);

            // The caller owns sr and r and must close them after the transform.
            sr = new StreamReader(xslFilePath);
            r = XmlReader.Create(sr);
            // This enables the XSLT document() function and embedded script, and external
            // references resolve through XmlUrlResolver.
            XsltSettings settings = new XsltSettings(true, true);
            xsl.Load(r, settings, new XmlUrlResolver());

            return xsl;
        }

        public static string XslTransformDocument(string xmlFilePath, string xslFilePath)
        {
            return XmlService.XslTransformDocument(xmlFilePath, xslFilePath, null);
        }

        public static string XslTransformDocument(string xmlFilePath, string xslFilePath, XsltArgumentList args)
        {
            XmlDocument doc = new XmlDocument();
            // With no resolver, loading the input never fetches a DTD or external entities.
            doc.XmlResolver = null;
            doc.Load(xmlFilePath);
            return XmlService.XslTransformDocument(doc, xslFilePath, args);
        }

        public static string XslTransformDocument(string xmlFilePath, XslCompiledTransform xsl)
        {
            return XmlService.XslTransformDocument(xmlFilePath, xsl, null);
        }

        public static string XslTransformDocument(string xmlFilePath, XslCompiledTransform xsl, XsltArgumentList args)
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(xmlFilePath);
            return XmlService.XslTransformDocument(doc, xsl, args);
        }

        public static string XslTransformDocument(XmlDocument doc, string xslFilePath)
        {
            return XmlService.XslTransformDocument(doc, xslFilePath, null);
        }

        public static string XslTransformDocument(XmlDocument doc, string xslFilePath, XsltArgumentList args)
        {
            StreamReader sr; XmlReader r;
            XslCompiledTransform xsl = GetXslCompiledTransform(xslFilePath, out sr, out r);

            try
            {
                return XmlService.XslTransformDocument(doc, xsl, args);
            }
            finally
            {
                try { if (r != null) { r.Close(); } }
                catch (Exception) { }

                try { if (sr != null) { sr.Close(); } }
                catch (Exception) { }
            }
        }

        public static string XslTransformDocument(XmlDocument doc, XslCompiledTransform xsl)
        {
            return XmlService.XslTransformDocument(doc, xsl, null);
        }

        public static string XslTransformDocument(XmlDocument doc, XslCompiledTransform xsl, XsltArgumentList args)
        {
            // A plain StringWriter reports UTF-16, so the output's XML declaration would claim
            // UTF-16. This writer makes it say UTF-8.
            MyStringWriter sw = new MyStringWriter(Encoding.UTF8);

            xsl.Transform(doc, args, sw);

            return sw.GetStringBuilder().ToString();
        }

        /// <summary>
        /// Zabezpeci, ze sa ziska string builder stringu v UTF8 kodovani. Standardna trieda to nezabezpecuje.
        /// </summary>
        private class MyStringWriter : StringWriter
        {
            private Encoding _enc;
            public MyStringWriter(Encoding newEncoding)
            {
                _enc = newEncoding;
            }
            public override Encoding Encoding
            {
                get { return _enc; }
            }
        }
    }
}
