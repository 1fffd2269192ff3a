/*
 * Drives a write-only 2×20 customer display on a serial port. Each display action builds a byte
 * list of control codes and ASCII text, mostly through TextBytes, and passes it to Send, which
 * uses the port created on first access. Positions run linearly from 1 to 40 and are turned into a
 * column and row only when the cursor command is written. The ICash members that have nothing to
 * do with a display return false, null or 0, except MonthReport and CopyLastMonthReport, which
 * throw.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Runtime.InteropServices;
using Galviren.Properties;

namespace Galviren.Classes.Device.Display
{
    /// <summary>
    /// Zákaznícky displej 2×20 (pozície 1..40) na sériovom porte, len zápis:
    /// FF zmaže displej, US '$' x y nastaví kurzor (stĺpec 1..20, riadok 1..2), za ním text (ASCII bez diakritiky).
    /// VFD-650: ESC 'S' n uloží obsah displeja do vrstvy n ('1'..'3'), ESC 'D' l m spustí demo vrstiev l ('1'..'7') v režime m ('1'..'3').
    /// Standard / Bixolon: demo sú texty DemoText1 a DemoText2.
    /// </summary>
    [ComVisible(false)]
    public class Display : ICash
    {
        public const int LineLength = 20;
        /// <summary>
        /// Positions 1..20 are row 1 and 21..40 are row 2.
        /// </summary>
        public const int Positions = 2 * LineLength;

        const byte FF = 0x0C;
        const byte ESC = 0x1B;
        const byte US = 0x1F;

        private readonly ConfigDisplay config;
        private GalvirenSerialPort serialPort;

        public Display(ConfigDisplay config)
        {
            this.config = config ?? new ConfigDisplay();
        }

        public GalvirenSerialPort SerialPort
        {
            get
            {
                // The port is built once, from the config values read at its first access.
                if (serialPort == null)
                {
                    serialPort = new GalvirenSerialPort("COM" + config.Port, config.Speed, (Parity)config.Parity, config.DataBits, (StopBits)config.StopBits);
                    serialPort.ReadTimeout = config.ReadTimeout;
                }
                return serialPort;
            }
        }

        /// <summary>
        /// Pošle bajty; port otvorený volajúcim nechá otvorený, inak ho po zápise zatvorí.
        /// </summary>
        private void Send(List<byte> data)
        {
            // Capturing the state before opening keeps Send from closing a port that was opened
            // through PortOpen.
            bool wasOpen = SerialPort.IsOpen;
            SerialPort.OpenPort();
            try
            {
                SerialPort.Write(data.ToArray(), 0, data.Count);
            }
            finally
            {
                if (!wasOpen) SerialPort.ClosePort();
            }
        }

        /// <summary>
        /// Kurzor na pozíciu a text; text sa oreže na koniec displeja (pozícia 40)
        /// a zvyšok riadku, na ktorom končí, sa vyplní medzerami.
        /// </summary>
        private static List<byte> TextBytes(int position, string text)
        {
            // Positions outside 1..40 throw before anything is sent.
            if (position < 1 || position > Positions)
                throw new MessageException(string.Format("Pozícia na displeji {0} je mimo 1 až {1}.", position, Positions));
            text = text ?? "";
            // Text is cut at the last position, e.g. at position 35 at most 6 characters remain.
            text = text.Substring(0, Math.Min(text.Length, Positions - position + 1));
            text = PadToLineEnd(text, position, LineLength);
            // Column and row are sent as raw byte values, not digits: position 25 gives column 5,
            // row 2.
            var data = new List<byte> { US, (byte)'$', (byte)((position - 1) % LineLength + 1), (byte)((position - 1) / LineLength + 1) };
            data.AddRange(CashPrinter.CashPrinter.ConvertToPrintText(text, CashPrinterTextConvertType.Ascii, null));
            return data;
        }

        /// <summary>
        /// Text od pozície (lineárne od 1) doplnený medzerami do konca riadku, na ktorom končí.
        /// </summary>
        internal static string PadToLineEnd(string text, int position, int lineLength)
        {
            // The length rounds the end position up to a line boundary. At position 5, "abc"
            // becomes 16 characters and fills columns 5..20. At position 15, 20 characters become
            // 26 and end at column 20 of row 2. Empty text counts as length 1, so at position 21
            // it still blanks all 20 columns of row 2.
            return text.PadRight((position + Math.Max(text.Length, 1) + lineLength - 2) / lineLength * lineLength - position + 1);
        }

        public void LowVFDRunDemo(VFD650DisplayLayer layer, VFD650DisplayMode mode)
        {
            Send(new List<byte> { ESC, (byte)'D', (byte)layer, (byte)mode });
        }

        public void LowVFDDisplayText(int position, string text)
        {
            Send(TextBytes(position, text));
        }

        public void LowVFDSaveDisplay(VFD650Layer layer)
        {
            Send(new List<byte> { ESC, (byte)'S', (byte)layer });
        }

        #region ICash
        /// <summary>
        /// The display has no cash number; assignments are ignored.
        /// </summary>
        public int CashNo { get { return 0; } set { } }

        public bool PortOpen
        {
            get { return SerialPort.IsOpen; }
            set
            {
                if (value) SerialPort.OpenPort();
                else SerialPort.ClosePort();
            }
        }

        public event ShowProgressEventHandler ShowProgress;
        public bool OpenCashDrawer() { return false; }
        public bool SendBill(Bill bill) { return false; }
        public bool XReport() { return false; }
        public DayReportInfo DayReport() { return null; }
        public MonthReportInfo MonthReport() { throw new MessageException(Resources.NotSupportedCommand); }

        /// <summary>
        /// Displej neodpovedá; test je otvorenie jeho portu.
        /// </summary>
        public bool TestDevice()
        {
            // An empty write still opens the port when it is closed, so opening errors reach the
            // caller. True comes back whenever Send returns.
            Send(new List<byte>());
            return true;
        }

        public bool TestPrinter() { return true; }
        public int GetLastBillNo() { return 0; }
        public bool IsDrawerOpened() { return false; }
        public bool CopyLastBill() { return false; }
        public bool SetTime(DateTime dateTime) { return false; }
        public bool CopyLastDayReport() { return false; }
        public bool CopyLastMonthReport() { throw new MessageException(Resources.NotSupportedCommand); }
        public bool PrintFreeText(string text) { return false; }

        public void DisplayRunDemo()
        {
            if (config.DisplayType == DisplayType.VFD650)
            {
                LowVFDRunDemo(config.VFDDisplayLayer, config.VFDDisplayMode);
                return;
            }
            // The clear and both lines go out in one Send, so the port is opened at most once.
            var data = new List<byte> { FF };
            // Demo text 1 is forced to exactly 20 characters so it covers only row 1. TextBytes
            // trims and pads demo text 2 for row 2.
            data.AddRange(TextBytes(1, (config.DemoText1 ?? "").PadRight(LineLength).Substring(0, LineLength)));
            data.AddRange(TextBytes(LineLength + 1, config.DemoText2));
            Send(data);
        }

        public void DisplayText(int position, string text)
        {
            Send(TextBytes(position, text));
        }

        public void DisplayClear()
        {
            Send(new List<byte> { FF });
        }

        public CommandReturnInfo CashIn(decimal val, string text, MediumOfPayment? mop) { return null; }
        public CommandReturnInfo CashOut(decimal val, string text, MediumOfPayment? mop) { return null; }

        /// <summary>
        /// Položka alebo súčet na oba riadky (DisplayData.GetText).
        /// </summary>
        public void DisplayData(DisplayData data)
        {
            if (data == null) return;
            // Padding to 40 overwrites both rows even when the text is short. TextBytes cuts
            // anything longer than 40.
            Send(TextBytes(1, data.GetText(2, LineLength).PadRight(Positions)));
        }

        public JournalStateInfo GetJournalMemoryState() { return null; }
        public void ExportJournalToExternDevice() { }
        public void PrintIntervalReport(IntervalReport report) { }
        public void AffirmCurrentInspectionRequest() { }
        public bool GetTestModeState() { return false; }

        public bool CheckPortIdentity(PortChangeEventArgs e)
        {
            return config.Port == e.COMPortNo;
        }

        public void Dispose()
        {
            // Checking the field rather than the property keeps Dispose from creating a port only
            // to close it.
            if (serialPort != null) serialPort.ClosePort(false);
        }
        #endregion
    }
}
