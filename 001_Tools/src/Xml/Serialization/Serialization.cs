/*
 * Converts objects to and from XML with XmlSerializer. Serialize parses the text produced by
 * SerializeToStr into an XmlDocument. Deserialize reads a file and, when the type implements
 * IXmlSerializationUpdate, raises the object's Version one step at a time to RequestVersion, then
 * saves the file back if any step reported a change. The DeserializeFromString overloads either
 * let exceptions through or, on request, return a caller-supplied default.
 */
using System;
using System.Xml.Serialization;
using System.IO;
using System.Xml;

namespace Tools.Xml.Serialization
{
    public class Serialization
    {
        public static XmlDocument Serialize(Object o, Type type)
        {
            return Serialize(o, type, null);
        }

        public static XmlDocument Serialize(Object o, Type type, XmlSerializerNamespaces xmlNamespaces)
        {
            string xmlStr = Serialization.SerializeToStr(o, type, xmlNamespaces);

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xmlStr);

            return doc;
        }

        public static string SerializeToStr(Object o, Type type)
        {
            return SerializeToStr(o, type, null);
        }

        public static string SerializeToStr(Object o, Type type, XmlSerializerNamespaces xmlNamespaces)
        {
            XmlSerializer serializer = new XmlSerializer(type);
            StringWriter sw = new StringWriter();

            if (xmlNamespaces == null)
            {
                xmlNamespaces = new XmlSerializerNamespaces();
            }

            // The xsi and xsd prefixes are added to whatever namespaces the caller passed, so the
            // caller's own XmlSerializerNamespaces object gets these entries too.
            xmlNamespaces.Add("xsi", "http://www.w3.org/2001/XMLSchema-instance");
            xmlNamespaces.Add("xsd", "http://www.w3.org/2001/XMLSchema");

            if (xmlNamespaces != null)
                serializer.Serialize(sw, o, xmlNamespaces);

            return sw.GetStringBuilder().ToString();
        }

        /// <summary>
        /// Deserialize from file.
        /// </summary>
        public static Object Deserialize(string path, Type type)
        {
            // A missing file gives null instead of an exception, so callers must handle null.
            if (new FileInfo(path).Exists == false)
                return null;

            Object o;
            StreamReader reader = new StreamReader(path);
            XmlSerializer deserializer = new XmlSerializer(type);
            deserializer.UnreferencedObject += new UnreferencedObjectEventHandler(deserializer_UnreferencedObject);

            XmlReaderSettings settings = new XmlReaderSettings();
            settings.IgnoreWhitespace = true;

            XmlReader xReader = XmlReader.Create(reader, settings);
            try
            {
                o = deserializer.Deserialize(xReader);
            }
            finally
            {
                xReader.Close();
                reader.Close();
            }

            // The interface is looked up by its short name only, and the later casts rely on this
            // match.
            if (type.GetInterface(typeof(IXmlSerializationUpdate).Name) != null)
            {
                SerializationUpdateStatus updateStatus = SerializationUpdateStatus.NoChanges;

                // The loop ends only when Version equals RequestVersion or an exception is thrown.
                // For example, with Version 1.0 and RequestVersion 1.2, GetNewVersion(1.0) returns
                // 1.1, Update(1.1) runs and Version becomes 1.1; the next pass steps to 1.2 and
                // stops.
                while (true)
                {
                    if (new Version(((IXmlSerializationUpdate)o).Version) > new Version(((IXmlSerializationUpdate)o).RequestVersion))
                    {
                        throw new SerializationUpdateException(SerializationUpdateError.NewestVersion);
                    }
                    if (new Version(((IXmlSerializationUpdate)o).Version) == new Version(((IXmlSerializationUpdate)o).RequestVersion))
                    {
                        break;
                    }

                    Version newVersion = ((IXmlSerializationUpdate)o).GetNewVersion(new Version(((IXmlSerializationUpdate)o).Version));
                    // A null step means no upgrade rule is defined for the current version.
                    if (newVersion == null)
                    {
                        throw new SerializationUpdateException(SerializationUpdateError.UnupdateVersion);
                    }

                    // A step that would pass the requested version is rejected, so the object
                    // never ends above RequestVersion.
                    if (newVersion > new Version(((IXmlSerializationUpdate)o).RequestVersion))
                    {
                        throw new SerializationUpdateException(SerializationUpdateError.NewestVersion);
                    }

                    // One step reporting Updated is enough to mark the whole object for saving,
                    // even if later steps report no changes.
                    if (((IXmlSerializationUpdate)o).Update(newVersion) == SerializationUpdateStatus.Updated)
                    {
                        updateStatus = SerializationUpdateStatus.Updated;
                    }

                    ((IXmlSerializationUpdate)o).Version = newVersion.ToString();
                }

                if (updateStatus == SerializationUpdateStatus.Updated)
                {
                    // The upgraded object is written back over the file it came from, so the next
                    // load starts at the new version.
                    Serialization.Serialize(o, type).Save(path);
                }
            }

            return o;
        }

        /// <summary>
        /// The handler does nothing, so elements the serializer cannot place are ignored.
        /// </summary>
        private static void deserializer_UnreferencedObject(object sender, UnreferencedObjectEventArgs e)
        {
        }

        /// <summary>
        /// Unlike the other overloads, this one returns no default and lets any parse exception
        /// reach the caller.
        /// </summary>
        public static Object DeserializeFromString(string xml, Type type)
        {
            XmlSerializer deserializer = new XmlSerializer(type);

            XmlReader xReader = XmlReader.Create(new System.IO.StringReader(xml));
            return deserializer.Deserialize(xReader);
        }

        /// <summary>
        /// Metoda, ktora deserializuje veci a ak je nastaveny parameter throwEx na true, tak posiela dalej vynimky.
        /// </summary>
        public static Object DeserializeFromString(string xml, Type type, bool throwEx, Object defaultValue)
        {
            Exception ex = null;
            return Serialization.DeserializeFromString(xml, type, throwEx, defaultValue, ref ex);
        }

        /// <summary>
        /// Metoda, ktora deserializuje veci a ak je nastaveny parameter throwEx na true, tak posiela dalej vynimky.
        /// </summary>
        public static Object DeserializeFromString(string xml, Type type, bool throwEx, Object defaultValue, ref Exception ex)
        {
            try
            {
                ex = null;
                // Null or empty input returns defaultValue without creating a serializer, and ex
                // stays null.
                if (String.IsNullOrEmpty(xml))
                {
                    return defaultValue;
                }

                XmlSerializer deserializer = new XmlSerializer(type);

                XmlReader xReader = XmlReader.Create(new System.IO.StringReader(xml));

                Object o = deserializer.Deserialize(xReader);

                // A null result from the serializer is also replaced by defaultValue.
                if (o == null)
                {
                    o = defaultValue;
                }

                return o;
            }
            catch (Exception expt)
            {
                // The exception is always stored in ex, whether it is then rethrown or
                // defaultValue is returned.
                ex = expt;

                if (throwEx)
                {
                    throw expt;
                }

                return defaultValue;
            }
        }
    }
}
