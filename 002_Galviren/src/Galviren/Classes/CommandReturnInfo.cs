/*
 * Holds the number and date of a document a command produced; either may be null when not set.
 */
using System;

namespace Galviren.Classes
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class CommandReturnInfo
    {
        public int? DocumentNo { get; set; }

        /// <summary>
        /// Dokumentin kesildiği tarih
        /// </summary>
        public DateTime? DocumentDate { get; set; }
    }
}
