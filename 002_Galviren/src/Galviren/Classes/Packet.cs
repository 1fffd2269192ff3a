/*
 * Represents a message exchanged between clients and the server service, carrying a command, a
 * source key, destination groups, arbitrary data and server and client state snapshots, and
 * converts it to and from indented JSON with Json.NET. Serialize and Deserialize both run
 * Normalize first. After Normalize, CommandText and SourceClientKey have been passed through the
 * GlobalGalviren helpers, and DestinationGroups is never null. The three dictionary properties
 * create an empty dictionary on first read, so their getters never return null.
 */
using Newtonsoft.Json;
using Galviren.Classes.Device.ServerService;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace Galviren.Classes
{
    public class Packet
    {
        public string CommandText { get; set; }

        public string Guid { get; set; }

        public int ClientAppType { get; set; }

        public string ClientVersion { get; set; }

        /// <summary>
        /// مبدا
        /// </summary>
        public string SourceClientKey { get; set; }

        /// <summary>
        /// مقصد
        /// </summary>
        public List<string> DestinationGroups { get; set; }

        /// <summary>
        /// زمان ایجاد
        /// </summary>
        public DateTime CreationTime { get; set; }

        /// <summary>
        /// Backing field for Data. If null is assigned through the setter, the next read replaces
        /// it with a new empty dictionary.
        /// </summary>
        private Dictionary<string, object> data;

        /// <summary>
        /// داده‌ها
        /// </summary>
        public Dictionary<string, object> Data
        {
            get
            {
                if (data == null)
                {
                    data = new Dictionary<string, object>();
                }
                return data;
            }
            set
            {
                data = value;
            }
        }

        /// <summary>
        /// اطلاعات سرور سرویس
        /// </summary>
        public ServerStateData ServerState { get; set; }

        private Dictionary<string, ClientStateData> clientsState;

        /// <summary>
        /// اطلاعات مربوط به کلاینت‌های در دسترس سرویس
        /// </summary>
        public Dictionary<string, ClientStateData> ClientsState
        {
            get
            {
                if (clientsState == null)
                {
                    clientsState = new Dictionary<string, ClientStateData>();
                }
                return clientsState;
            }
            set
            {
                clientsState = value;
            }
        }

        private Dictionary<string, object> stateValues;

        /// <summary>
        /// داده‌های تغییر یافته وضعیت سرور
        /// </summary>
        public Dictionary<string, object> StateValues
        {
            get
            {
                if (stateValues == null)
                {
                    stateValues = new Dictionary<string, object>();
                }
                return stateValues;
            }
            set
            {
                stateValues = value;
            }
        }

        /// <summary>
        /// Normalizes this instance in place before writing, so calling Serialize also changes the
        /// packet the caller holds.
        /// </summary>
        public string Serialize()
        {
            this.Normalize();
            return JsonConvert.SerializeObject(this, Formatting.Indented);
        }

        public static Packet Deserialize(string data)
        {
            // If the text is the JSON literal null, p is null and the following Normalize call
            // throws NullReferenceException.
            Packet p = JsonConvert.DeserializeObject<Packet>(data);
            p.Normalize();
            return p;
        }

        private void Normalize()
        {
            this.SourceClientKey = GlobalGalviren.TrimOrEmpty(this.SourceClientKey);

            if (this.DestinationGroups == null)
            {
                this.DestinationGroups = new List<string>();
            }

            // Select builds a new list, so a list the caller assigned to DestinationGroups is left
            // unchanged and is no longer referenced by the packet.
            this.DestinationGroups = this.DestinationGroups.Select(x => GlobalGalviren.TrimOrEmpty(x)).ToList();

            if (this.Data == null)
            {
                this.Data = new Dictionary<string, object>();
            }

            this.CommandText = GlobalGalviren.ToLowerOrEmpty(this.CommandText);

            if (this.StateValues == null)
            {
                this.StateValues = new Dictionary<string, object>();
            }
        }

        /// <summary>
        /// ایجاد یک نسخه تقریبی از بسته فعلی
        /// </summary>
        /// <remarks>همه متغیر‌های نوع ارجاع بسته اشتراک داده می‌شوند</remarks>
        public Packet Clone()
        {
            // A backing dictionary that is still null when the packet is cloned is not shared.
            // Each copy later creates its own dictionary on first read.
            return (this.MemberwiseClone() as Packet);
        }
    }
}
