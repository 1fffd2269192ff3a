/*
 * Holds one job exchanged with the server: an XML task, the server answers, the server state and a
 * command name. The job can be turned into XML text, or into Base64 of that text, and back.
 * TaskGuid keeps the job's identifier in step with the task's own Guid.
 */
using Galviren.Classes.ProcessingData;
using System;
using System.Text;
using System.Xml.Serialization;
using Tools.Xml.Serialization;

namespace Galviren.Classes.Device.ServerService
{
    public class GalvirenJob
    {
        private string jobTaskGuid;
        public XmlTask XmlTask { get; set; }

        public string TaskGuid
        {
            get
            {
                // A stored identifier wins over the task's Guid, so a value set through the setter
                // still holds if XmlTask is replaced later.
                if (!string.IsNullOrEmpty(jobTaskGuid))
                {
                    return jobTaskGuid;
                } 

                if (XmlTask != null)
                {
                    return XmlTask.Guid;
                }

                // When there is neither a stored value nor a task, a fresh Guid is made and
                // cached, so repeated reads return the same value.
                jobTaskGuid = Guid.NewGuid().ToString();
                return jobTaskGuid;
            }
            set
            {
                jobTaskGuid = value;
                if (XmlTask != null)
                {
                    XmlTask.Guid = value;
                }
            }
        }
        public POSServerAnswer[] ServerAnswer { get; set; }
        public ServerState ServerState { get; set; }
        public string CommandName { get; set; }

        public string Serialize()
        {
            return Serialization.SerializeToStr(this, typeof(GalvirenJob));
        }

        public static GalvirenJob Deserialize(string xml)
        {
            return Serialization.DeserializeFromString(xml, typeof(GalvirenJob)) as GalvirenJob;
        }

        /// <summary>
        /// Both directions default to UTF-8. DeserializeFromBase64 must be given the same encoding
        /// that was used here, or the XML text will not round-trip.
        /// </summary>
        public string SerializeToBase64(Encoding encoding = null)
        {
            return Convert.ToBase64String((encoding ?? Encoding.UTF8).GetBytes(this.Serialize()));
        }

        public static GalvirenJob DeserializeFromBase64(string base64Xml, Encoding encoding = null)
        {
            return GalvirenJob.Deserialize((encoding ?? Encoding.UTF8).GetString(Convert.FromBase64String(base64Xml)));
        }
    }
}
