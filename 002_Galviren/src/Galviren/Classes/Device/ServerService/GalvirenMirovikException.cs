/*
 * Carries a report for one task: the task's identifier, a message and its TraceEventType severity.
 * It is turned into XML text, or Base64 of that text, and back, in the same way as GalvirenJob.
 */
using System;
using System.Diagnostics;
using System.Text;
using System.Xml.Serialization;
using Tools.Xml.Serialization;

namespace Galviren.Classes.Device.ServerService
{
    public class GalvirenMirovikException
    {
        public string TaskGuid { get; set; }
        public string Message { get; set; }
        public TraceEventType EventType { get; set; }

        public string Serialize()
        {
            return Serialization.SerializeToStr(this, typeof(GalvirenMirovikException));
        }

        public static GalvirenMirovikException Deserialize(string xml)
        {
            // The as cast yields null when the deserialized object is not a
            // GalvirenMirovikException.
            return Serialization.DeserializeFromString(xml, typeof(GalvirenMirovikException)) as GalvirenMirovikException;
        }

        public string SerializeToBase64(Encoding encoding = null)
        {
            return Convert.ToBase64String((encoding ?? Encoding.UTF8).GetBytes(this.Serialize()));
        }

        public static GalvirenMirovikException DeserializeFromBase64(string base64Xml, Encoding encoding = null)
        {
            return GalvirenMirovikException.Deserialize((encoding ?? Encoding.UTF8).GetString(Convert.FromBase64String(base64Xml)));
        }

    }
}
