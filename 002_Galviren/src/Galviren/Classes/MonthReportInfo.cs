/*
 * Serializable data-contract record of a month report with the same members as DayReportInfo,
 * including its nested JournalStateInfo and TraceEventType-tagged text.
 */
using System;
using System.Runtime.Serialization;

namespace Galviren.Classes
{
    [Serializable]
    [DataContract]
    [System.Runtime.InteropServices.ComVisible(false)]
    public class MonthReportInfo
    {
        /// <summary>
        /// Rapor numarası
        /// </summary>
        [DataMember]
        public int? ReportNo { get; set; }

        /// <summary>
        /// Raporun yazıldığı tarih
        /// </summary>
        [DataMember]
        public DateTime? PrintDateTime { get; set; }

        /// <summary>
        /// Raporun kapandığı gün
        /// </summary>
        [DataMember]
        public DateTime? ClosedDay { get; set; }

        /// <summary>
        /// A plain bool, unlike the nullable members, so an object or serialized data that never
        /// sets it reads false.
        /// </summary>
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
