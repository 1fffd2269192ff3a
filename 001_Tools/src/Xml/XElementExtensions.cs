/*
 * Typed attribute access for XElement that tolerates nulls, declared in System.Xml.Linq so it is
 * visible wherever LINQ to XML is imported. Each typed getter reads the raw text through
 * AttributeValue with nullIfMissing set, trims it and parses it with the invariant culture. It
 * returns null when the element or the attribute is missing or the text does not parse.
 */
using System.Globalization;

namespace System.Xml.Linq
{
    /// <summary>
    /// Citanie a zapis atributov XElement (hodnoty vo formate XML, nezavisle od kultury).
    /// </summary>
    public static class XElementExtensions
    {
        /// <summary>
        /// Hodnota atributu; ak chyba, null (nullIfMissing) alebo prazdny retazec.
        /// </summary>
        public static string AttributeValue(this XElement element, string name, bool nullIfMissing)
        {
            // A null element is treated like a missing attribute.
            XAttribute att = element == null ? null : element.Attribute(name);
            return att != null ? att.Value : (nullIfMissing ? null : "");
        }

        public static int? AttributeValueInt(this XElement element, string name)
        {
            int result;
            string value = element.AttributeValue(name, true);
            return value != null && int.TryParse(value.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out result) ? result : (int?)null;
        }

        public static decimal? AttributeValueDecimal(this XElement element, string name)
        {
            decimal result;
            string value = element.AttributeValue(name, true);
            // Commas become dots first, so both 1,5 and 1.5 give 1.5. NumberStyles.Number also
            // accepts group separators, which means "1,000" turns into "1.000" and yields 1.000.
            return value != null && decimal.TryParse(value.Trim().Replace(',', '.'), NumberStyles.Number, CultureInfo.InvariantCulture, out result) ? result : (decimal?)null;
        }

        public static DateTime? AttributeValueDate(this XElement element, string name)
        {
            DateTime result;
            string value = element.AttributeValue(name, true);
            return value != null && DateTime.TryParse(value.Trim(), CultureInfo.InvariantCulture, DateTimeStyles.None, out result) ? result : (DateTime?)null;
        }

        public static bool? AttributeValueBool(this XElement element, string name)
        {
            string value = element.AttributeValue(name, true);
            if (value == null)
                return null;
            switch (value.Trim().ToLowerInvariant())
            {
                // true/false and 1/0 are accepted in any letter case, with surrounding spaces
                // ignored; anything else, such as yes, gives null.
                case "true": case "1": return true;
                case "false": case "0": return false;
                default: return null;
            }
        }

        /// <summary>
        /// Prida atribut (null hodnota sa nezapise) a vrati ten isty element.
        /// </summary>
        public static XElement AddAttr(this XElement element, string name, object value)
        {
            // SetAttributeValue replaces an attribute with the same name. A null value leaves any
            // existing attribute in place rather than removing it.
            if (value != null)
                element.SetAttributeValue(name, value);
            return element;
        }
    }
}
