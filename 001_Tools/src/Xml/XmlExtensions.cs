using System;
using System.Xml;
using Tools.ConvertObjects;

namespace Tools.Xml
{
    /// <summary>
    /// Predstavuje rozsirujuce metody pre pracu s objektami xml.
    /// </summary>
    public static class XmlExtensions
    {
        /// <summary>
        /// A null element is treated like a missing attribute, so every getter below returns its
        /// fallback instead of throwing.
        /// </summary>
        private static XmlAttribute ElementAttribute(XmlElement element, string name)
        {
            if (element == null)
            {
                return null;
            }

            XmlAttribute attr = element.GetAttributeNode(name);
            return attr;
        }

        public static bool GetAttributeBool(this XmlElement element, string name)
        {
            XmlAttribute attr = ElementAttribute(element, name);
            if (attr == null)
            {
                // A missing attribute reads as false; the value also falls back to false if it
                // cannot be converted.
                return false;
            }

            return attr.Value.ToBool(false);
        }

        public static bool GetAttributeBool(this XmlElement element, string name, bool defaultValue)
        {
            XmlAttribute attr = ElementAttribute(element, name);
            if (attr == null)
            {
                return defaultValue;
            }

            return attr.Value.ToBool(defaultValue);
        }

        public static bool? GetAttributeBoolNullable(this XmlElement element, string name)
        {
            XmlAttribute attr = ElementAttribute(element, name);
            if (attr == null)
            {
                return null;
            }

            // Null is returned only for a missing attribute or a missing element. What an
            // unparsable value yields depends on ToBool.
            return attr.Value.ToBool();
        }

        public static int? GetAttributeInt(this XmlElement element, string name)
        {
            XmlAttribute attr = ElementAttribute(element, name);
            if (attr == null)
            {
                return null;
            }

            return attr.Value.ToInt();
        }

        /// <summary>
        /// Dostane atribut hodnoty typu Decimal.
        /// </summary>
        /// <param name="element">Element v ktorom hľadám atribút.</param>
        /// <param name="name">Názov atribútu.</param>
        /// <returns>Null, ak element nebol nájdený, alebo neexistuje hľadaný atribút v elemente, inak Hodnota atribútu konvertovaná do objektu typu Decimal, alebo Null, 
        /// ak nie je možné hodnotu atribútu v elemente konvertovať na Decimal.</returns>
        public static decimal? GetAttributeDecimal(this XmlElement element, string name)
        {
            XmlAttribute attr = ElementAttribute(element, name);
            if (attr == null)
            {
                return null;
            }

            return attr.Value.ToDecimal();
        }

        /// <summary>
        /// Dostane atribut hodnoty typu DateTime.
        /// </summary>
        /// <param name="element">Element v ktorom hľadám atribút.</param>
        /// <param name="name">Názov atribútu.</param>
        /// <param name="format">Formát.</param>
        /// <returns>Null, ak element nebol nájdený, alebo neexistuje hľadaný atribút v elemente, inak Hodnota atribútu konvertovaná do objektu typu DateTime, alebo Null, 
        /// ak nie je možné hodnotu atribútu v elemente konvertovať na DateTime.</returns>
        public static DateTime? GetAttributeDate(this XmlElement element, string name, string format)
        {
            XmlAttribute attr = ElementAttribute(element, name);
            if (attr == null)
            {
                return null;
            }

            return attr.Value.ToDateTime(format, (DateTime?)null);
        }

        /// <summary>
        /// Dostane atribut hodnoty typu DateTime.
        /// </summary>
        /// <param name="element">Element v ktorom hľadám atribút.</param>
        /// <param name="name">Názov atribútu.</param>
        /// <returns>Null, ak element nebol nájdený, alebo neexistuje hľadaný atribút v elemente, inak Hodnota atribútu konvertovaná do objektu typu DateTime, alebo Null, 
        /// ak nie je možné hodnotu atribútu v elemente konvertovať na DateTime.</returns>
        public static DateTime? GetAttributeDate(this XmlElement element, string name)
        {
            XmlAttribute attr = ElementAttribute(element, name);
            if (attr == null)
            {
                return null;
            }

            return attr.Value.ToDateTime((DateTime?)null);
        }
    }
}
