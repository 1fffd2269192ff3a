/*
 * Data-contract record of journal memory state, a message with two optional state numbers, carried
 * inside the day and month report records.
 */
using System;
using System.Runtime.Serialization;

namespace Galviren.Classes
{
    [Serializable]
    [DataContract]
    [System.Runtime.InteropServices.ComVisible(false)]
    public class JournalStateInfo
    {
        [DataMember]
        public string Message { get; set; }
        [DataMember]
        public int? TextMemoryState { get; set; }
        [DataMember]
        public int? BinaryMemoryState { get; set; }
    }
}
