/*
 * Defines the shared settings enumerations for printers, serial links, rounding and sale items, a
 * delegate for progress values, and the device contracts ICash and ITerminal. The enums carry
 * System.ComponentModel Browsable and Description attributes or LocalizedDescription strings, so
 * code that reads them by reflection can list members with a label each. CashPrinterType members
 * also carry a CashPrinterType attribute holding per-model parameters. Every type here is
 * ComVisible(false), so none of them is exported to COM.
 */
using Galviren.Classes.Device.ServerService;
using Galviren.Core;
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace Galviren.Classes
{
    /// <summary>
    /// None is the zero value, so an unset PrinterProtocol field reads as None. Epson and Star use
    /// fixed Description text, while None uses a LocalizedDescription.
    /// </summary>
    [ComVisible(false)]
    public enum PrinterProtocol
    {
        [LocalizedDescription("UnknownPrinterProtocol")]
        [Browsable(true)]
        None = 0,

        [Browsable(true)]
        [Description("Epson")]
        Epson = 1,

        [Browsable(true)]
        [Description("Star")]
        Star = 2
    }

    /// <summary>
    /// Each printer model is one member, and its CashPrinterType attribute supplies, in order, a
    /// bool, two integers, a byte-list string, an integer, a CashPrinterTextConvertType, an
    /// optional PrinterProtocol and a second byte-list string; that last string is the same on
    /// every member. The numbers do not follow declaration order (EpsonTMU220A = 2 comes after
    /// TelbetecLKD30 = 6) and they leave gaps. Code that casts or compares models therefore depends
    /// on the numbers and not on member positions, so give a new model an unused number.
    /// </summary>
    [ComVisible(false)]
    public enum CashPrinterType
    {
        [LocalizedDescription("CashPrinterTypeNone")]
        [Browsable(true)]
        [CashPrinterType(false, 40, 56, "27, 105", 10, CashPrinterTextConvertType.Latin2, "29, 40, 76, 6, 0, 48, 69, 32, 32, 1, 1")]
        None = 0,

        [LocalizedDescription("SamsungSRP350Desc")]
        [CashPrinterType(true, 42, 56, "13, 10,29,86,1, 13, 10", 6, CashPrinterTextConvertType.Latin2, "29, 40, 76, 6, 0, 48, 69, 32, 32, 1, 1")]
        [Browsable(true)]
        SamsungSRP350 = 1,

        [LocalizedDescription("BixolonSRP275Desc")]
        [CashPrinterType(true, 33, 40, "13, 10,29,86,1, 13, 10", 10, CashPrinterTextConvertType.Latin2, "29, 40, 76, 6, 0, 48, 69, 32, 32, 1, 1")]
        [Browsable(true)]
        BixolonSRP275 = 4,

        [LocalizedDescription("TelbetecLKT20Desc")]
        [CashPrinterType(true, 42, 56, "27, 105", 6, CashPrinterTextConvertType.Latin2, "29, 40, 76, 6, 0, 48, 69, 32, 32, 1, 1")]
        [Browsable(true)]
        TelbetecLKT20 = 5,

        [LocalizedDescription("TelbetecLKD30Desc")]
        [CashPrinterType(false, 33, 40, "27, 105", 10, CashPrinterTextConvertType.Latin2, "29, 40, 76, 6, 0, 48, 69, 32, 32, 1, 1")]
        [Browsable(true)]
        TelbetecLKD30 = 6,

        [LocalizedDescription("EpsonTMU220ADesc")]
        [CashPrinterType(false, 33, 40, "27, 105", 10, CashPrinterTextConvertType.Latin2, "29, 40, 76, 6, 0, 48, 69, 32, 32, 1, 1")]
        [Browsable(true)]
        EpsonTMU220A = 2,

        /// <summary>
        /// EpsonTMT20 is the only model given CashPrinterTextConvertType.Latin1. Every other model
        /// uses Latin2 except FiskalProVX520, which uses Windows1250.
        /// </summary>
        [LocalizedDescription("EpsonTMT20Desc")]
        [CashPrinterType(true, 42, 56, "27, 105", 6, CashPrinterTextConvertType.Latin1, "29, 40, 76, 6, 0, 48, 69, 32, 32, 1, 1")]
        [Browsable(true)]
        EpsonTMT20 = 120,

        [LocalizedDescription("EpsonTMT202Desc")]
        [CashPrinterType(true, 48, 64, "27, 105", 6, CashPrinterTextConvertType.Latin2, "29, 40, 76, 6, 0, 48, 69, 32, 32, 1, 1")]
        [Browsable(true)]
        EpsonTMT202 = 122,

        [LocalizedDescription("EpsonTM88Desc")]
        [CashPrinterType(true, 42, 56, "27, 105", 6, CashPrinterTextConvertType.Latin2, "29, 40, 76, 6, 0, 48, 69, 32, 32, 1, 1")]
        [Browsable(true)]
        EpsonTM88 = 3,

        [LocalizedDescription("EpsonTMH6000Desc")]
        [CashPrinterType(true, 56, 42, "27, 105", 6, CashPrinterTextConvertType.Latin2, "29, 40, 76, 6, 0, 48, 69, 32, 32, 1, 1")]
        [Browsable(true)]
        EpsonTMH6000 = 100,

        [LocalizedDescription("EpsonTMU950Desc")]
        [CashPrinterType(true, 40, 30, "27, 105", 6, CashPrinterTextConvertType.Latin2, "29, 40, 76, 6, 0, 48, 69, 32, 32, 1, 1")]
        [Browsable(true)]
        EpsonTMU950 = 110,

        /// <summary>
        /// Only the three Star models pass PrinterProtocol.Star; every other member uses the
        /// attribute form that has no protocol argument.
        /// </summary>
        [LocalizedDescription("StarSP500Desc")]
        [CashPrinterType(false, 42, 35, "27, 100, 0", 10, CashPrinterTextConvertType.Latin2, PrinterProtocol.Star, "29, 40, 76, 6, 0, 48, 69, 32, 32, 1, 1")]
        [Browsable(true)]
        StarSP500 = 200,

        [LocalizedDescription("StarTSP650Desc")]
        [CashPrinterType(true, 48, 64, "27, 100, 0", 6, CashPrinterTextConvertType.Latin2, PrinterProtocol.Star, "29, 40, 76, 6, 0, 48, 69, 32, 32, 1, 1")]
        [Browsable(true)]
        StarTSP650 = 230,

        [LocalizedDescription("StarHSP7000Desc")]
        [CashPrinterType(true, 48, 64, "27, 100, 0", 6, CashPrinterTextConvertType.Latin2, PrinterProtocol.Star, "29, 40, 76, 6, 0, 48, 69, 32, 32, 1, 1")]
        [Browsable(true)]
        StarHSP7000 = 250,

        [LocalizedDescription("PartnerRP300Desc")]
        [CashPrinterType(true, 48, 64, "27, 105", 6, CashPrinterTextConvertType.Latin2, "29, 40, 76, 6, 0, 48, 69, 32, 32, 1, 1")]
        [Browsable(true)]
        PartnerRP300 = 300,

        [LocalizedDescription("OkPrintOK085Desc")]
        [CashPrinterType(true, 48, 24, "27, 105", 6, CashPrinterTextConvertType.Latin2, "29, 40, 76, 6, 0, 48, 69, 32, 32, 1, 1")]
        [Browsable(true)]
        OkPrintOK085 = 400,

        [LocalizedDescription("FiskalProVX520Desc")]
        [CashPrinterType(true, 42, 42, "27, 105", 6, CashPrinterTextConvertType.Windows1250, "29, 40, 76, 6, 0, 48, 69, 32, 32, 1, 1")]
        [Browsable(true)]
        FiskalProVX520 = 500,

        /// <summary>
        /// NoSet takes 999999, far from every real model number, and still carries a full attribute
        /// parameter set.
        /// </summary>
        [LocalizedDescription("CashPrinterTypeNoSet")]
        [CashPrinterType(true, 42, 56, "27, 105", 6, CashPrinterTextConvertType.Latin2, "29, 40, 76, 6, 0, 48, 69, 32, 32, 1, 1")]
        [Browsable(true)]
        NoSet = 999999
    }

    /// <summary>
    /// The numbers run None 0, Odd 1, Even 2, Mark 3, Space 4 even though the members are declared
    /// in another order, so any code that maps these by number depends on these values.
    /// </summary>
    [ComVisible(false)]
    public enum CommunicationParity
    {
        [Browsable(true)]
        [LocalizedDescription("CommunicationParityNone")]
        None = 0,

        [Browsable(true)]
        [LocalizedDescription("CommunicationParityMark")]
        Mark = 3,

        [Browsable(true)]
        [LocalizedDescription("CommunicationParityEven")]
        Even = 2,

        [Browsable(true)]
        [LocalizedDescription("CommunicationParitySpace")]
        Space = 4,

        [Browsable(true)]
        [LocalizedDescription("CommunicationParityOdd")]
        Odd = 1
    }

    [ComVisible(false)]
    public enum CommunicationStopBits
    {
        [Browsable(true)]
        [LocalizedDescription("StopBitsNone")]
        None = 0,

        [Browsable(true)]
        [Description("1")]
        One = 1,

        [Browsable(true)]
        [Description("2")]
        Two = 2,

        /// <summary>
        /// The label 1,5 uses a decimal comma, and OnePointFive is numbered 3, after Two.
        /// </summary>
        [Browsable(true)]
        [Description("1,5")]
        OnePointFive = 3
    }

    [ComVisible(false)]
    public enum DocumentType
    {
        Bill = 1,
        DayReport = 2,
        MonthReport = 2
    }

    [ComVisible(false)]
    public enum PortChangeType
    {
        [LocalizedDescription("PortChangeNone")]
        None = 0,

        [LocalizedDescription("PortChangeArrival")]
        Arrival = 1,

        [LocalizedDescription("PortChangeRemove")]
        Remove = 2
    }

    /// <summary>
    /// There is no zero member, so default(PrintMode) is 0 and matches neither OneLine nor TwoLine;
    /// set the value explicitly.
    /// </summary>
    [ComVisible(false)]
    public enum PrintMode
    {
        OneLine = 1,
        TwoLine = 2
    }

    [ComVisible(false)]
    public enum PrinterType
    {
        None = 0,
        Epson4_5 = 1,
        Epson4_2 = 2,
        Star4_5 = 3,
        Star4_2 = 4
    }

    [ComVisible(false)]
    public enum RoundType
    {
        None = 0,
        Downward = 1,
        Upward = 2,
        Arithmetic = 3,
        OnCent = 4
    }

    [ComVisible(false)]
    public enum SaleItemTask
    {
        Normal = 0,
        Storno = 1,
        Discount = 2,
        NegativeItem = 3
    }

    [ComVisible(false)]
    public enum GalvirenBillType
    {
        Default = 0,

        [Description("")]
        GermanBilZenrolia = 1
    }

    /// <summary>
    /// Passes a single int progress value to handlers of the ShowProgress events on ICash and
    /// ITerminal.
    /// </summary>
    [ComVisible(false)]
    public delegate void ShowProgressEventHandler(int progress);

    /// <summary>
    /// Most commands return bool, the day and month reports return DayReportInfo and
    /// MonthReportInfo, cash in and out return CommandReturnInfo, and the display calls return
    /// nothing. PortOpen can be set as well as read, and ShowProgress lets an implementation push
    /// int progress values to its listeners.
    /// </summary>
    [ComVisible(false)]
    public interface ICash
    {
        int CashNo { get; set; }
        bool PortOpen { get; set; }
        bool OpenCashDrawer();
        bool SendBill(Bill bill);
        bool XReport();
        DayReportInfo DayReport();
        MonthReportInfo MonthReport();
        bool TestDevice();
        bool TestPrinter();
        int GetLastBillNo();
        bool IsDrawerOpened();
        bool CopyLastBill();
        bool SetTime(DateTime dateTime);
        bool CopyLastDayReport();
        bool CopyLastMonthReport();
        bool PrintFreeText(String text);
        void DisplayRunDemo();
        void DisplayText(int position, string text);
        void DisplayClear();
        /// <summary>
        /// The MediumOfPayment argument is nullable, so callers may pass null here; CashOut has the
        /// same signature.
        /// </summary>
        CommandReturnInfo CashIn(decimal val, string text, MediumOfPayment? mop);
        CommandReturnInfo CashOut(decimal val, string text, MediumOfPayment? mop);
        void DisplayData(DisplayData data);
        JournalStateInfo GetJournalMemoryState();
        void ExportJournalToExternDevice();
        void PrintIntervalReport(IntervalReport report);
        void AffirmCurrentInspectionRequest();
        bool GetTestModeState();
        bool CheckPortIdentity(PortChangeEventArgs e);
        /// <summary>
        /// Dispose is declared here rather than inherited from IDisposable, so a variable typed
        /// ICash cannot be used in a using statement; call Dispose directly.
        /// </summary>
        void Dispose();
        event ShowProgressEventHandler ShowProgress;
    }

    /// <summary>
    /// A smaller contract than ICash. PayExecute takes a PayData and returns a PayData, and the
    /// rest is a settable PortOpen, a device test, its own Dispose (again not from IDisposable) and
    /// the same ShowProgress event.
    /// </summary>
    [ComVisible(false)]
    public interface ITerminal
    {
        bool PortOpen { get; set; }
        PayData PayExecute(PayData payData);
        bool TestDevice();
        void Dispose();
        event ShowProgressEventHandler ShowProgress;
    }
}
