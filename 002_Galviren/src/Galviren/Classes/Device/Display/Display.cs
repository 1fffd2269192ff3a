using System;
using System.Runtime.InteropServices;

namespace Galviren.Classes.Device.Display
{
    /// <summary>
    /// Zákaznícky displej (ConfigDisplay). Ovládač príde s vlastným issue; dovtedy sú tu len
    /// konštruktor a členy, ktoré volajúci používajú.
    /// </summary>
    [ComVisible(false)]
    public class Display : ICash
    {
        private readonly ConfigDisplay config;

        public Display(ConfigDisplay config)
        {
            this.config = config;
        }

        public GalvirenSerialPort SerialPort { get { throw new NotImplementedException(); } }

        public void LowVFDRunDemo(VFD650DisplayLayer layer, VFD650DisplayMode mode) { throw new NotImplementedException(); }
        public void LowVFDDisplayText(int position, string text) { throw new NotImplementedException(); }
        public void LowVFDSaveDisplay(VFD650Layer layer) { throw new NotImplementedException(); }

        #region ICash
        public int CashNo { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
        public bool PortOpen { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
        public event ShowProgressEventHandler ShowProgress;
        public bool OpenCashDrawer() { throw new NotImplementedException(); }
        public bool SendBill(Bill bill) { throw new NotImplementedException(); }
        public bool XReport() { throw new NotImplementedException(); }
        public DayReportInfo DayReport() { throw new NotImplementedException(); }
        public MonthReportInfo MonthReport() { throw new NotImplementedException(); }
        public bool TestDevice() { throw new NotImplementedException(); }
        public bool TestPrinter() { throw new NotImplementedException(); }
        public int GetLastBillNo() { throw new NotImplementedException(); }
        public bool IsDrawerOpened() { throw new NotImplementedException(); }
        public bool CopyLastBill() { throw new NotImplementedException(); }
        public bool SetTime(DateTime dateTime) { throw new NotImplementedException(); }
        public bool CopyLastDayReport() { throw new NotImplementedException(); }
        public bool CopyLastMonthReport() { throw new NotImplementedException(); }
        public bool PrintFreeText(string text) { throw new NotImplementedException(); }
        public void DisplayRunDemo() { throw new NotImplementedException(); }
        public void DisplayText(int position, string text) { throw new NotImplementedException(); }
        public void DisplayClear() { throw new NotImplementedException(); }
        public CommandReturnInfo CashIn(decimal val, string text, MediumOfPayment? mop) { throw new NotImplementedException(); }
        public CommandReturnInfo CashOut(decimal val, string text, MediumOfPayment? mop) { throw new NotImplementedException(); }
        public void DisplayData(DisplayData data) { throw new NotImplementedException(); }
        public JournalStateInfo GetJournalMemoryState() { throw new NotImplementedException(); }
        public void ExportJournalToExternDevice() { throw new NotImplementedException(); }
        public void PrintIntervalReport(IntervalReport report) { throw new NotImplementedException(); }
        public void AffirmCurrentInspectionRequest() { throw new NotImplementedException(); }
        public bool GetTestModeState() { throw new NotImplementedException(); }
        public bool CheckPortIdentity(PortChangeEventArgs e) { throw new NotImplementedException(); }
        public void Dispose() { throw new NotImplementedException(); }
        #endregion
    }
}
