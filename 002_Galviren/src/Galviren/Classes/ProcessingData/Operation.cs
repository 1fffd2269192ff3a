/*
 * Lists the device operations. With no explicit values, each number is the member's position, from
 * DayReport 0 to PAY 27, so inserting a member renumbers every later one and changes any number
 * already stored or exchanged.
 */
using System.Runtime.InteropServices;

namespace Galviren.Classes.ProcessingData
{
    [ComVisible(false)]
    public enum Operation
        : int
    {
        DayReport,
        MonthReport,
        XReport,
        CopyDayReport,
        CopyMonthReport,
        CopyLastBill,
        SetTime,
        OpenCashDrawer,
        SaleBill,
        ReadLastBillNo,
        ReadLastBillDate,
        PortOpen,
        PrintFreeText,
        DisplayShowText,
        DisplayClear,
        DisplayRunDemo,
        CashIn,
        CashOut,
        DisplayData,
        ExportJournalToExternDevice,
        GetJournalMemoryState,
        PrintIntervalReport,
        ConfirmInspectionRequest,
        CopyDocument,
        GetTestModeState,
        IsDrawerOpened,
        EET,
        PAY
    }
}
