/*
 * Keeps an ordered list of key/value string pairs and converts it to and from text such as
 * "a=1;b=2;", with the separator after every entry. Keys may repeat: Add appends, while SetValue
 * first removes every entry with that key. Lookups by key treat an empty value as absent, typed
 * reads go through GlobalGalviren.ConvertType, and objects are stored as Base64 XML. GetList
 * parses text back and records its separator on the new list, so ToString writes the same format.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Galviren.Classes
{
    #region StringParameterList

    [Serializable]
    [System.Runtime.InteropServices.ComVisible(false)]
    public class StringParameterList : List<StringParameter>
    {
        private const string DefaultSeparator = ";";
        private string separator = DefaultSeparator;


        /// <summary>
        /// Two lists are equal when their key-sorted texts match, so entry order does not matter
        /// but each side's separator does.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is StringParameterList && obj != null)
                return (obj as StringParameterList).ToString(true) == ToString(true);
            return base.Equals(obj);
        }

        public string ToString(bool sort)
        {
            string result = "";

            if (sort)
            {
                // LINQ orderby is stable, so entries sharing a key keep their insertion order;
                // null items are skipped. Example: [b=2, a=1] gives "a=1;b=2;".
                foreach (var item in from x in this orderby x.Key select x)
                    if (item != null)
                        result += String.Format("{0}={1}{2}", item.Key, item.Value, Separator);
            }
            else
            {
                foreach (var item in this)
                    if (item != null)
                        result += String.Format("{0}={1}{2}", item.Key, item.Value, Separator);
            }

            return result;
        }

        public override string ToString()
        {
            return ToString(true);
        }

        public void Add(string key, string value)
        {
            Add(key, value, false);
        }

        public void Add(string key, string value, bool removePrevious)
        {
            // Replacing a key moves it to the end: [a=1, b=2] with SetValue("a", "3") becomes
            // [b=2, a=3].
            if (removePrevious) RemoveKey(key);
            base.Add(new StringParameter(key, value));
        }

        public bool Contains(string key, string value)
        {
            return this.Any(x => x.Key == key && x.Value == value);
        }

        public bool ContainsValue(string value)
        {
            return this.Any(x => x.Value == value);
        }

        public bool ContainsKey(string key)
        {
            // Entries with a null or empty value do not count; the two-argument overload with true
            // finds them.
            return this.Any(x => x.Key == key && !String.IsNullOrEmpty(x.Value));
        }

        public bool ContainsKey(string key, bool trueIfExistEmpty)
        {
            if (!trueIfExistEmpty)
                return this.Any(x => x.Key == key && !String.IsNullOrEmpty(x.Value));

            return this.Any(x => x.Key == key);
        }

        public List<String> GetValues(string key)
        {
            return this.Where(x => x.Key == key).Select(y => y.Value).ToList();
        }

        /// <summary>
        /// Conversion and fallback to defaultValue are left to GlobalGalviren.ConvertType; a missing
        /// or empty value reaches it as null.
        /// </summary>
        public object GetValue(string key, Type type, object defaultValue)
        {
            return GlobalGalviren.ConvertType(GetValue(key), type, defaultValue);
        }

        public bool GetValueBoolean(string key)
        {
            return GetValueBoolean(key, false);
        }

        public bool GetValueBoolean(string key, bool defaultValue)
        {
            return (bool)GetValue(key, typeof(bool), defaultValue);
        }

        public int? GetValueInt(string key)
        {
            return GetValueInt(key, null);
        }

        public int? GetValueInt(string key, int? defaultValue)
        {
            return (int?)GetValue(key, typeof(int), defaultValue);
        }

        public string GetValue(string key)
        {
            // ContainsKey needs one non-empty entry, but the first entry with the key is returned:
            // for [a=, a=5] the result is an empty string, not "5".
            if (!ContainsKey(key)) return null;
            return this.Where(x => x.Key == key).FirstOrDefault().Value;
        }

        public int RemoveKey(string key)
        {
            return RemoveAll(x => x.Key == key);
        }

        public void SetValue(string key, string value)
        {
            Add(key, value, true);
        }

        public static StringParameterList GetList(string text)
        {
            return GetList(text, DefaultSeparator);
        }

        public static StringParameterList GetList(string text, string separator)
        {
            StringParameterList result = new StringParameterList();
            // Set before parsing, so both the split and later ToString calls use the caller's
            // separator.
            result.Separator = separator;

            if (String.IsNullOrEmpty(text)) return result;

            // Empty pieces from doubled or trailing separators are removed, so "a=1;;b=2;" yields
            // two entries.
            foreach (var sp in text.Split(new string[] { result.Separator }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (String.IsNullOrEmpty(sp)) continue;

                // Entries without an '=' are dropped silently; the key ends at the first '=' and
                // the rest, including any further '=', is the value.
                string[] k_v = sp.Split(new char[] { '=' }, 2);
                // Duplicate keys in the text are all kept.
                if (k_v.Length == 2) result.Add(k_v[0], k_v[1], false);
            }

            return result;
        }

        public string Separator
        {
            get { return separator; }
            set { separator = value; }
        }

        /// <summary>
        /// The object is XML-serialized and Base64-encoded so that the separator cannot appear in
        /// the stored value. A null object is stored as an empty value.
        /// </summary>
        public void SetValueObject(string key, object o, Type type)
        {
            string value = "";
            // Base64 may end with '=' padding, which GetList keeps because only the first '='
            // separates key from value. Encoding.Default is used here and in GetValueObject alike.
            if (o != null) value = Convert.ToBase64String(Encoding.Default.GetBytes(Tools.Xml.Serialization.Serialization.SerializeToStr(o, type)));
            SetValue(key, value);
        }

        public object GetValueObject(string key, Type type, object defaultValue)
        {
            string value = GetValue(key);
            // A missing or empty value, including one written for a null object, returns
            // defaultValue without deserializing.
            if (String.IsNullOrEmpty(value)) return defaultValue;
            value = Encoding.Default.GetString(Convert.FromBase64String(value));
            return Tools.Xml.Serialization.Serialization.DeserializeFromString(value, type);
        }
    }

    #endregion

    #region StringParameter

    [Serializable]
    [System.Runtime.InteropServices.ComVisible(false)]
    public class StringParameter
    {
        /// <summary>
        /// The parameterless constructor lets XmlSerializer create instances, writing Key and Value
        /// as attributes.
        /// </summary>
        public StringParameter() { }

        public StringParameter(string key, string val)
        {
            this.key = key;
            this.val = val;
        }

        string key;
        [System.Xml.Serialization.XmlAttribute]
        public string Key
        {
            get { return key; }
            set { key = value; }
        }

        string val;
        [System.Xml.Serialization.XmlAttribute]
        public string Value
        {
            get { return val; }
            set { val = value; }
        }

        public override string ToString()
        {
            // Gives "key: 'value'", a different form from the list's "key=value" text.
            return String.Format("{0}: '{1}'", Key, Value);
        }
    }

    #endregion
}
