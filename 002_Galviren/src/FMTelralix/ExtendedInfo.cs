/*
 * Holds a snapshot of device and printer status as independent settable properties; each one reads
 * or writes its own private field, with no validation, derived values or links between properties,
 * so the code filling an instance decides what the values mean and keeps them consistent.
 */
namespace FMTelralix
{
    /// <summary>
    /// Keeps the class hidden from COM clients even when the assembly as a whole is exposed to COM.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class ExtendedInfo
    {
        /// <summary>
        /// String fields start as null until set, so readers of the string properties must handle
        /// null.
        /// </summary>
        private string memorySN;
        private string printerType;
        private string printerState;
        /// <summary>
        /// Flags start false, so an instance that was never filled looks like an idle printer with
        /// no errors.
        /// </summary>
        private bool printerBusy;
        private bool printerPE;
        private bool printerACK;
        private bool printerOk;
        private bool saleInProgress;
        private bool testMode;
        private bool fmActive;
        private bool displayDtr;
        /// <summary>
        /// Counts accept any int, including negative values; nothing here checks their range.
        /// </summary>
        private int countRestDayReport;
        private int countRestBills;
        
        public string MemorySN
        {
            get { return memorySN; }
            set { memorySN = value; }
        }

        public string PrinterType
        {
            get { return printerType; }
            set { printerType = value; }
        }

        public string PrinterState
        {
            get { return printerState; }
            set { printerState = value; }
        }

        // printer says it is busy
        public bool PrinterBusy
        {
            get { return printerBusy; }
            set { printerBusy = value; }
        }

        // printer has problem with paper
        public bool PrinterPE
        {
            get { return printerPE; }
            set { printerPE = value; }
        }

        public bool PrinterACK
        {
            get { return printerACK; }
            set { printerACK = value; }
        }

        /// <summary>
        /// PrinterOk is stored on its own, not computed from PrinterBusy or PrinterPE, so it can
        /// disagree with them unless the caller sets all three together.
        /// </summary>
        public bool PrinterOk
        {
            get { return printerOk; }
            set { printerOk = value; }
        }

        public bool SaleInProgress
        {
            get { return saleInProgress; }
            set { saleInProgress = value; }
        }

        // is test mode active
        public bool TestMode
        {
            get { return testMode; }
            set { testMode = value; }
        }

        // is FM protocol active
        public bool FMActive
        {
            get { return fmActive; }
            set { fmActive = value; }
        }

        // does FM supports DTR display
        public bool DisplayDtr
        {
            get { return displayDtr; }
            set { displayDtr = value; }
        }

        public int CountRestDayReport
        {
            get { return countRestDayReport; }
            set { countRestDayReport = value; }
        }

        // how much space left for bills in FM
        public int CountRestBills
        {
            get { return countRestBills; }
            set { countRestBills = value; }
        }
    }
}
