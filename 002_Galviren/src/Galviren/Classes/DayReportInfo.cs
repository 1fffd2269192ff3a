/*
 * Serializable data-contract record of one day report: its number and times, whether it printed,
 * the journal memory state, and a TraceEventType level with accompanying text.
 */
using System;
using System.Runtime.Serialization;

namespace Galviren.Classes
{
    [Serializable]
    [DataContract]
    [System.Runtime.InteropServices.ComVisible(false)]
    public class DayReportInfo
    {
        [DataMember]
        public int? ReportNo { get; set; }

        [DataMember]
        public DateTime? PrintDateTime { get; set; }

        [DataMember]
        public DateTime? ClosedDay { get; set; }

        [DataMember]
        public bool ReportPrinted { get; set; }

        [DataMember]
        public JournalStateInfo JournalStateInfo { get; set; }

        [DataMember]
        public System.Diagnostics.TraceEventType ReportInfoType { get; set; }

        [DataMember]
        public string RerortInfoText { get; set; }
    }
}
