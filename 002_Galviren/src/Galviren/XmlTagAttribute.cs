/*
 * An attribute that tags any code element with an XML tag name and a numeric priority. One element
 * may carry several tags, and derived members do not inherit them.
 */
using System;
using System.Drawing.Design;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Mail;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Windows.Forms.Design;
using System.Windows.Forms;
using Ionic.Zip;

namespace Galviren
{
    [AttributeUsage(AttributeTargets.All, Inherited = false, AllowMultiple = true)]
    public class XmlTagAttribute : Attribute
    {
        public XmlTagAttribute(string xmlTag, int priority)
        {
            XmlTag = xmlTag;
            Priority = priority;
        }
        public string XmlTag { get; set; }
        public int Priority { get; set; }
    }
}
