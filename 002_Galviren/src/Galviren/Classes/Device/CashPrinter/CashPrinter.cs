/*
 * Drives a receipt printer reached over a serial port, a TCP connection or a Windows print queue,
 * and answers the cash-device interface mostly with fixed values. SendText is the central path. It
 * splits text items into lines that fit the font width, lets a PrepareLinesToPrint handler replace
 * them, and builds one byte list: code-page command, logo, font commands, encoded text, barcodes,
 * feed lines, cut and drawer sequences. It then sends that list through SendPacket or the raw
 * Windows printer helper. The serial port and TCP client are created lazily from Config and
 * reused, and the public printing methods close the connection in finally.
 */
#region Using

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.Sockets;
using System.Runtime.InteropServices;

using System.IO.Ports;
using System.Drawing;
using System.Text;
using System.Drawing.Printing;

using Galviren.DataAdapters;
using Galviren.Properties;
using Tools;
using Tools.Text;
using Tools.ComponentModel.Design;
using System.IO;
using static Galviren.Bill;

#endregion


namespace Galviren.Classes.Device.CashPrinter
{
    /// <summary>
    /// Besides printing, it opens the drawer, reprints the last bill, checks Epson printer status
    /// and forwards display calls to other output devices. Report, cash-movement and journal
    /// members return fixed values, return null, do nothing or throw.
    /// </summary>
    [ComVisible(false)]
    public class CashPrinter : ICash
    {
        #region Public functions
        
        /// <summary>
        /// A null config is replaced by a default one, so the constructor never leaves Config null.
        /// </summary>
        public CashPrinter(CashPrinterConfig config) {
            if (config == null) config = new CashPrinterConfig();
            this.Config = config;
        }

        #region GetPrintItems

        /// <summary>
        /// Width in characters of a normal-font line. With formatting on, font A is normal. With
        /// formatting off, no font command is ever sent, so the code treats whichever of font A or
        /// B has a width closer to 40 as the font in use, as DefaultFontIsA decides.
        /// </summary>
        internal int NormalFontLineLength { get {
            if (!Config.DisableFormating) return Config.FontALineLength;
            if (!DefaultFontIsA) return Config.FontBLineLength;
            return Config.FontALineLength;
        } }
        /// <summary>
        /// With formatting off this equals the normal width, because no switch to the alternative
        /// font is ever sent.
        /// </summary>
        internal int AlternativeFontLineLength { get {
            if (!Config.DisableFormating) return Config.FontBLineLength;
            return NormalFontLineLength; 
        } }

        /// <summary>
        /// Example: FontALineLength 42 and FontBLineLength 56 give distances 2 and 16, so A is
        /// chosen. Equal distances also pick A because the test uses &lt;=.
        /// </summary>
        internal bool DefaultFontIsA { get {
            return Math.Abs(40 - Config.FontALineLength) <= Math.Abs(40 - Config.FontBLineLength);
        } }

        /// <summary>
        /// Gives Bill.ToStringList the same two line widths that SendText later wraps with, plus
        /// the banner, footer, discount and goods-code options from Config. Bill text is therefore
        /// already laid out for this printer before it is split again.
        /// </summary>
        IBillFormatSettings DefaultFormatSettings(TotalDesc totalInfo) {
            return new DefaultBillFormatSettings(totalInfo) {
                AdditionalNonFiscalBanner = Config.DocumentBanner,
                AdditionalNonFiscalFooter = Config.DocumentFoot,
                AltLineLength = AlternativeFontLineLength,
                DisableFormating = Config.DisableFormating,
                DiscountItemText = Config.DiscountText,
                DiscountShowPercentage = Config.DiscountShowPercentage,
                NormalLineLength = NormalFontLineLength,
                PrintCode = Config.PrintCodeGoods,
                PrintCodeAlone = Config.PrintCodeAlone,
                SendDiscount = Config.SendDiscountItem,
                SendDiscountAsText = Config.SendDiscountItemAsText,
            };
        }

        /// <summary>
        /// Packs font attributes into one mode number: bit 0 from the alternative-font flag via
        /// FontAttribute.SetBit, 8 bold, 16 double height, 32 double width, 128 underline. Example:
        /// bold plus double width gives 8 + 32 = 40. SendText compares this number with the
        /// previous line's and passes it to SetFontAtt.
        /// </summary>
        internal static int GetPrintModeNo(FontAttribute fa)
        {
            // A null attribute counts as a default FontAttribute instead of failing.
            if (fa == null) fa = new FontAttribute();

            int n = FontAttribute.SetBit(0, 0, fa.AlternativeFontType); //LSB

            if (fa.Bold) n += 8;
            if (fa.DoubleHeight) n += 16;
            if (fa.DoubleWidth) n += 32;
            if (fa.Underline) n += 128; //MSB

            return n;
        }

        #endregion

        /// <summary>
        /// Uses the conversion type and code page from Config; see the static overload for how each
        /// type is handled.
        /// </summary>
        public List<byte> ConvertToPrintText(string val) {
            return ConvertToPrintText(val, Config.TextConvertType, Config.TextConvertCodePage);
        }

        /// <summary>
        /// Ascii strips national characters through ConvertNationalToBasic and encodes with code
        /// page 1250. Custom uses the configured code page, or 1250 when it is null. None sends
        /// UTF-8. Every other enum member is used as a code page number.
        /// </summary>
        public static List<byte> ConvertToPrintText(string val, CashPrinterTextConvertType textConvertType, int? textConvertCodePage)
        {
            // Null or empty text yields an empty byte list, so callers need no check of their own.
            if (string.IsNullOrEmpty(val)) return new List<byte>();
            if (textConvertType == CashPrinterTextConvertType.Ascii) {
                return Encoding.GetEncoding(1250).GetBytes(val.ConvertNationalToBasic()).ToList();
            }

            if (textConvertType == CashPrinterTextConvertType.Custom) {
                return Encoding.GetEncoding(textConvertCodePage ?? 1250).GetBytes(val).ToList();
            }

            if (textConvertType == CashPrinterTextConvertType.None) {
                return Encoding.UTF8.GetBytes(val).ToList();
            }

            // The remaining enum members are cast to int and passed to Encoding.GetEncoding, so
            // their numeric values must be code page numbers that .NET accepts. A number it
            // rejects is reported through HandleException, and encoding continues with code page
            // 865.
            var enco = (int)textConvertType;
            var conv = Encoding.UTF8;
            try {
                conv = Encoding.GetEncoding(enco);
            } catch (Exception exc) {
                conv = Encoding.GetEncoding(865);
                GlobalGalviren.HandleException(exc, false,
                    string.Format("Nastavená kódová stránka '{0}' pre tlač na účtenkovej tlačiarni nie je správna.", enco));
            }

            return conv.GetBytes(val).ToList();
        }

        /// <summary>
        /// With default options, a null flag counts as true in SendText, so paper is fed and cut
        /// and the drawer may open, as Config allows.
        /// </summary>
        public void SendText(IEnumerable<TextItem> itemsToPrint) {
            SendText(itemsToPrint, null);
        }

        /// <summary>
        /// Per-job switches for SendText. A null flag means use the default, and SendText treats
        /// the default as true for all three.
        /// </summary>
        public class PrintPaperOptions
        {
            public PrintPaperOptions() {
            }

            public PrintPaperOptions(bool? openCashDrawer, bool? cutPaper, bool? autoRollPaper) {
                CutPaper = cutPaper;
                AutoRollPaper = autoRollPaper;
                OpenCashDrawer = openCashDrawer;
            }

            /// <summary>
            /// Cut covers Cut, CutAndRolled and Undefined; rolling covers Rolled, CutAndRolled and
            /// Undefined. Example: Rolled feeds the paper without cutting, and any other value
            /// leaves both flags false.
            /// </summary>
            public PrintPaperOptions(bool? openCashDrawer, BillCutMode billCutMode) {
                OpenCashDrawer = openCashDrawer;
                CutPaper = billCutMode == BillCutMode.Cut || billCutMode == BillCutMode.CutAndRolled || billCutMode == BillCutMode.Undefined;
                AutoRollPaper = billCutMode == BillCutMode.CutAndRolled || billCutMode == BillCutMode.Rolled || billCutMode == BillCutMode.Undefined;
            }

            public bool? CutPaper { get; set; }

            public bool? OpenCashDrawer { get; set; }

            public bool? AutoRollPaper { get; set; }

            /// <summary>
            /// Appended to every printed line and to every footer feed line of the job.
            /// </summary>
            public string NewLine = "\r\n";

            /// <summary>
            /// Applied last in SendText to the complete byte list, and its result is what gets
            /// sent. OpenCashDrawer uses it to throw away everything and send only the drawer
            /// sequence.
            /// </summary>
            public Func<List<byte>, List<byte>> FinalProcessing;

            /// <summary>
            /// Free slot that callers and PrepareLinesToPrint handlers can use to pass data;
            /// SendText itself never reads it.
            /// </summary>
            public object Tag { get; set; }
        }

        /// <summary>
        /// Works in two passes. The first splits items into printable lines, the second turns lines
        /// into bytes, and then Config.CommType picks the transport. A serial or TCP connection is
        /// left open for the caller to close.
        /// </summary>
        public void SendText(IEnumerable<TextItem> itemsToPrint, PrintPaperOptions printOptions) {
            if (printOptions == null) printOptions = new PrintPaperOptions();
            // ToList reads the sequence once so it can be walked twice; a null sequence throws
            // here.
            var itemsToPrintList = itemsToPrint.ToList();
            if (itemsToPrintList == null) return;
            // An empty list still prints one blank line, so the logo, feed, cut, drawer and
            // FinalProcessing steps below always run.
            if (itemsToPrintList.Count < 1) itemsToPrintList.Add(new TextItem(""));
            
            var linesToPrint = new List<TextItem>();
            foreach (var item in itemsToPrintList) {
                if (item == null) continue;

                // Barcode items are passed on whole without splitting. If such an item also
                // carries text, the second loop prints that text as one unsplit line before the
                // barcode.
                if (item.BarCode != null) {
                    linesToPrint.Add(item);
                    continue;
                }

                if (item.Text != null) {
                    // The text stays one line even when it is too long or has line breaks; the new
                    // item keeps only text and font and drops any barcode.
                    if (item.SuppressStringSplit) {
                        linesToPrint.Add(new TextItem(item.Text, item.TextFontAtt));
                        continue;
                    }

                    // Each item wraps at the width that FontAttribute.GetLineLength gives for its
                    // own font attributes.
                    var lineLen = FontAttribute.GetLineLength(item.TextFontAtt, NormalFontLineLength, AlternativeFontLineLength, Config.DisableFormating);
                    // Every newline style, including a lone \r, ends a line, and
                    // StringSplitOptions.None keeps empty segments so blank lines survive.
                    var txtBillLines = item.Text.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None);
                    foreach (var txtBillLine in txtBillLines) {
                        var txtBillLine1 = txtBillLine;
                        var emptyLine = false;
                        // Cuts the line into pieces of exactly lineLen characters. Example:
                        // lineLen 32 and 70 characters add two 32-character lines and leave 6
                        // characters for the add below. A piece that is only whitespace becomes
                        // one empty line, so spaces left after a full piece still produce a blank
                        // line.
                        while (true) {
                            if (string.IsNullOrEmpty(txtBillLine1.Trim())) {
                                linesToPrint.Add(new TextItem("", item.TextFontAtt));
                                emptyLine = true;
                                break;
                            }
                            else if (txtBillLine1.Length <= lineLen) {
                                break;
                            }
                            else {
                                linesToPrint.Add(new TextItem(txtBillLine1.Substring(0, lineLen), item.TextFontAtt));
                                txtBillLine1 = txtBillLine1.Substring(lineLen);
                            }
                        }
                        if (emptyLine) continue;

                        // Handlers of PrepareLinesToPrint therefore already see underlined lines
                        // at full width. Every line is padded again before encoding.
                        if (item.TextFontAtt != null && item.TextFontAtt.Underline)
                            txtBillLine1 = txtBillLine1.PadRight(lineLen, ' ');
                        linesToPrint.Add(new TextItem(txtBillLine1, item.TextFontAtt));
                    }
                }
            }

            // A handler gets the line list and the options object shared with this method and may
            // change both. Its LinesToPrint is the list that gets encoded.
            if (PrepareLinesToPrint != null) {
                var args = new PrepareLinesToPrintEventArgs(linesToPrint, printOptions);
                PrepareLinesToPrint(this, args);
                itemsToPrintList = args.LinesToPrint;
            }
            else itemsToPrintList = linesToPrint;

            var bytesToSend = new List<byte>();

            // The character-table command comes first so that all following text is read in that
            // table. It is skipped for UTF-8 output and for the FM4000 variant, and
            // GetCharTablePacket returns nothing for protocols other than Epson.
            if (Config.TextConvertType != CashPrinterTextConvertType.None && !Config.PrinterProtocolFM4000)
                OnPreparePrinterCommandBytesAndAdd(bytesToSend, GetCharTablePacket(Config.TextConvertType));

            // Logo, cut and drawer sequences are stored as text and parsed by SplitToInt with ';'
            // and ','. Each number is cast to byte, so values above 255 keep only their low 8
            // bits.
            if (!string.IsNullOrEmpty(Config.LogoSequence) && Config.Logo == LogoPosition.Top)
                OnPreparePrinterCommandBytesAndAdd(bytesToSend, Config.LogoSequence.SplitToInt(";", ",").Select(x => (byte)x).ToList());
            
            // lastTextFami starts at 0, so a first line whose mode number is 0 sends no command of
            // its own and relies on this reset.
            SetFontAtt(bytesToSend, FontAttribute.DefaultFontAtt);
            var lastTextFami = 0;
            foreach (var item in itemsToPrintList) {
                if (item.Text != null) {
                    var lineLen = FontAttribute.GetLineLength(item.TextFontAtt, NormalFontLineLength, AlternativeFontLineLength, Config.DisableFormating);
                    // Every line is padded with spaces to its full width and ends with the job's
                    // NewLine.
                    var txtBillLine = item.Text.PadRight(lineLen, ' ') + printOptions.NewLine;

                    // A font command is sent only when the mode number differs from the previous
                    // text line. Lines that follow each other with the same format share one
                    // command.
                    if (!Config.DisableFormating) {
                        var printModeNo = GetPrintModeNo(item.TextFontAtt);

                        if (printModeNo != lastTextFami) {
                            lastTextFami = printModeNo;
                            SetFontAtt(bytesToSend, printModeNo);
                        }
                    }

                    // Each line is encoded with Config's code-page settings and offered to
                    // PrepareTextBytes handlers before it is appended.
                    var buf = ConvertToPrintText(txtBillLine);
                    OnPrepareTextBytesAndAdd(bytesToSend, buf);
                }

                // A barcode is emitted only when Config.BarCodePrint is on and the code is not
                // blank. On an item with both text and a barcode, the text comes first.
                if (item.BarCode != null && Config.BarCodePrint && !string.IsNullOrWhiteSpace(item.BarCode.Code))
                    OnPrepareBarCodeBytesAndAdd(bytesToSend, item);
            }

            // Resets to the default font, so the feed lines below and the next job start
            // unformatted.
            SetFontAtt(bytesToSend, FontAttribute.DefaultFontAtt);

            if (!string.IsNullOrEmpty(Config.LogoSequence) && Config.Logo == LogoPosition.Bottom)
                OnPreparePrinterCommandBytesAndAdd(bytesToSend, Config.LogoSequence.SplitToInt(";", ",").Select(x => (byte)x).ToList());

            
            // Feed lines use the default-font width and are skipped when the job asks for no
            // rolling, for example free text or a copy.
            if (printOptions.AutoRollPaper ?? true) //ešte posunúť papier a odstrihnúť
                for (int i = 0; i < Config.FooterEnterCount; i++)
                    OnPrepareTextBytesAndAdd(bytesToSend, ConvertToPrintText("".PadRight(FontAttribute.GetLineLength(FontAttribute.DefaultFontAtt, NormalFontLineLength, AlternativeFontLineLength, Config.DisableFormating), ' ') + printOptions.NewLine));

            // Cut and drawer default to on when the options leave them null. The drawer also needs
            // Config.OpenDrawerAfterPrint and a configured sequence.
            if (!String.IsNullOrEmpty(Config.CutSequence) && (printOptions.CutPaper ?? true))
                OnPreparePrinterCommandBytesAndAdd(bytesToSend, Config.CutSequence.SplitToInt(";", ",").Select(x => (byte)x).ToList());

            if (Config.OpenDrawerAfterPrint && !string.IsNullOrEmpty(Config.OpenDrawerSequence) && (printOptions.OpenCashDrawer ?? true))
                OnPreparePrinterCommandBytesAndAdd(bytesToSend, Config.OpenDrawerSequence.SplitToInt(";", ",").Select(x => (byte)x).ToList());

            // Runs after every sequence has been added, so it sees and may replace the whole job.
            if (printOptions.FinalProcessing != null)
                bytesToSend = printOptions.FinalProcessing(bytesToSend);

            // For TCP, Open does nothing; SendPacket connects in its retry path when the first
            // write fails.
            if (commType == CashPrinterCommType.RS232 || commType == CashPrinterCommType.TCPIP) {
                if (GlobalGalviren.IsDebugMode)
                    GlobalGalviren.ServerManager.LogAction(string.Format("Tlač textu: {0} bytes\r\n{1}", bytesToSend.Count, itemsToPrintList.Select(x => x.Text).ToList().Join("\r\n")));

                Open();
                SendPacket(bytesToSend);
                return;
            }
            // The raw bytes go to the named Windows queue. The PrintBill instance is built only to
            // check PrinterSettings.IsValid for that name and is never printed. Any other CommType
            // prints nothing.
            if (commType == CashPrinterCommType.WindowsPrinter) {
                if (string.IsNullOrEmpty(Config.PrinterName))
                    throw new MessageException(string.Format(Resources.CashPrinter_PrinterNameMissing, Config.PrinterName));
                if (!new PrintBill { TextToPrint = "test", PrinterSettings = { PrinterName = Config.PrinterName }, PrintController = new StandardPrintController() }.PrinterSettings.IsValid)
                    throw new MessageException(string.Format(Resources.CashPrinter_PrinterNameNotFound, Config.PrinterName));
                RawPrinterHelper.SendBytesToPrinter(Config.PrinterName, bytesToSend);
                return;
            }
        }

        #region TCPIP

        /// <summary>
        /// Created on first access through TcpClient and dropped by CloseTCP, so the job after a
        /// Close gets a fresh client.
        /// </summary>
        TcpClient tcpClient = null;
        /// <summary>
        /// A new client gets a 5000 ms send timeout and Config.ReadTimeout for receiving, and any
        /// leftover stream is closed. Setting the property also clears the stream, so Stream is
        /// rebuilt from the new client.
        /// </summary>
        TcpClient TcpClient {
            get {
                if (tcpClient == null) {
                    tcpClient = new TcpClient();
                    tcpClient.SendTimeout = 5000;
                    tcpClient.ReceiveTimeout = Config.ReadTimeout;
                    Stream = null;
                }
                return tcpClient;
            }
            set {
                tcpClient = value;
                Stream = null;
            }
        }

        NetworkStream stream = null;
        /// <summary>
        /// Taken lazily from the current client. GetStream throws if the client is not connected,
        /// which SendPacket's catch handles by reconnecting. Setting a value closes the previous
        /// stream first.
        /// </summary>
        NetworkStream Stream {
            get {
                if (stream == null) {
                    stream = TcpClient.GetStream();
                }
                return stream;
            }
            set {
                if (stream != null) stream.Close();
                stream = value;
            }
        }

        /// <summary>
        /// Closing goes through the TcpClient setter, which also closes and clears the stream. With
        /// no client, it only writes a debug log entry.
        /// </summary>
        void CloseTCP() {
            if (tcpClient != null) {
                TcpClient.Close();
                TcpClient = null;
                if (GlobalGalviren.IsDebugMode) GlobalGalviren.ServerManager.LogAction(string.Format("TCPIP: Comunication closed"));
            }
            else if (GlobalGalviren.IsDebugMode) GlobalGalviren.ServerManager.LogAction(string.Format("TCPIP: Comunication object not exist"));
        }

        /// <summary>
        /// Checks the address and port before connecting and turns failures into
        /// CashPrinterCommunicationException: 700 missing address, 701 port not positive, 702 host
        /// not found or timed out. A socket that is already connected counts as success; other
        /// socket errors propagate unchanged.
        /// </summary>
        void OpenTCP() {
            try {
                if (string.IsNullOrEmpty(Config.IpAddress)) throw new CashPrinterCommunicationException(Resources.FPro_CommNotIP, TraceEventType.Error) { ErrorCode = 700 };
                if (Config.TcpPort <= 0) throw new CashPrinterCommunicationException(Resources.FPro_CommNotPort, TraceEventType.Error) { ErrorCode = 701 };

                if (GlobalGalviren.IsDebugMode) GlobalGalviren.ServerManager.LogAction(string.Format("TCPIP: Connecting to {0}:{1}", this.Config.IpAddress, this.Config.TcpPort));
                TcpClient.Connect(this.Config.IpAddress, this.Config.TcpPort);
            }
            catch (SocketException exc) {
                if (exc.SocketErrorCode == SocketError.HostNotFound) //host neexistuje
                    throw new CashPrinterCommunicationException(string.Format(Resources.FPro_CommIPNotFound, Config.IpAddress, Config.TcpPort), TraceEventType.Error) { ErrorCode = 702 };

                if (exc.SocketErrorCode == SocketError.TimedOut) //chyba spojenia
                    throw new CashPrinterCommunicationException(string.Format(Resources.FPro_CommCantConnect, Config.IpAddress, Config.TcpPort), TraceEventType.Error) { ErrorCode = 702 };
                
                if (exc.SocketErrorCode != SocketError.IsConnected)//ostatne chyby
                    throw;

                if (GlobalGalviren.IsDebugMode) GlobalGalviren.ServerManager.LogAction(string.Format("TCPIP: Comunication IsConnected"));
            }
        }

        //Vráti hodnotu true ak je stále spojenie po TCPIP
        bool IsOpenTCP {
            get {
                // A client that never connected returns false here, before any polling.
                if (!TcpClient.Connected) return false;
                if (!TcpClient.Client.Connected) return false;

                // The connection counts as alive only if the socket is writable, has no error, and
                // is not readable with nothing to read, which means the remote side closed it. The
                // check does not wait, so a printer that sends nothing is not written to again.
                if (TcpClient.Client.Poll(0, SelectMode.SelectWrite) && !TcpClient.Client.Poll(0, SelectMode.SelectError)) {
                    return !(TcpClient.Client.Poll(0, SelectMode.SelectRead) && TcpClient.Client.Available == 0);
                } else {
                    return false;
                }
            }
        }
        #endregion

        /// <summary>
        /// Reads one status byte for TestDevice. Over TCP a read failure becomes code 906 and an
        /// unreadable stream code 900. Over serial a timeout becomes a MessageException. The debug
        /// log in finally records the wait time whether or not a byte arrived.
        /// </summary>
        private byte[] ReceiveByte() {
            string receiveString = null;
            var sw = Stopwatch.StartNew();

            try {
                if (commType == CashPrinterCommType.TCPIP) {
                    if (!Stream.CanRead) throw new CashPrinterCommunicationException("TCPIP: Nie je možné čítať údaje.", TraceEventType.Error) { ErrorCode = 900 };
                    try {
                        int receivedByte = Stream.ReadByte();
                        return new byte[] { (byte)receivedByte };
                    }
                    catch (Exception) { //ak sa prejavila chyba tak ide o velmi zavaznu chybu
                        throw new CashPrinterCommunicationException(Resources.FPro_CommNotAnswer, TraceEventType.Error) { ErrorCode = 906 };
                    }
                }

                int receivedByte2 = SerialPort.ReadByte();
                return new byte[] { (byte)receivedByte2 };
            }
            catch (TimeoutException exc) { //ak sa prejavila chyba tak ide o velmi zavaznu chybu
                throw new MessageException(Resources.FPro_CommNotAnswer, TraceEventType.Error, exc);
            }
            finally {
                sw.Stop();
                if (GlobalGalviren.IsDebugMode) GlobalGalviren.ServerManager.LogAction(string.Format("Čakanie na odpoveď: {0}ms, odpoveď: '{1}'", sw.Elapsed.TotalMilliseconds, receiveString ?? ""));
            }
        }

        /// <summary>
        /// Reads one reply. Over TCP this is whatever a single Read returns, at most 1024 bytes.
        /// Over serial it is the text up to the port's NewLine "\n", and the NewLine itself is not
        /// included.
        /// </summary>
        private byte[] ReceiveDataLine() {
            string receiveString = null;
            var sw = Stopwatch.StartNew();

            try {
                if (commType == CashPrinterCommType.TCPIP) {
                    if (!Stream.CanRead) throw new CashPrinterCommunicationException("TCPIP: Nie je možné čítať údaje.", TraceEventType.Error) { ErrorCode = 900 };

                    try {
                        var receiveBufLen = 1024; // maximálna pamäť použitá pri komunikácii
                        if (receiveBufLen < 1 || receiveBufLen > 65536) { //kontrola rozmedzia
                            throw new CashPrinterCommunicationException(Resources.FPro_CommLenght, TraceEventType.Error) { ErrorCode = 901 };
                        }

                        var data = new Byte[receiveBufLen];

                        // Read may return fewer bytes than were asked for, so the array is cut to
                        // the count actually read.
                        Int32 readDataLen = Stream.Read(data, 0, receiveBufLen);

                        data = data.Take(readDataLen).ToArray();
                        return data;
                    }
                    catch (Exception) {
                        throw;
                    }
                }

                // The line is encoded back with code page 1250, the encoding the port decodes it with.
                return Encoding.GetEncoding(1250).GetBytes(SerialPort.ReadLine());
            }
            catch (TimeoutException exc) { //ak sa prejavila chyba tak ide o velmi zavaznu chybu
                throw new MessageException(Resources.FPro_CommNotAnswer, TraceEventType.Error, exc);
            }
            finally {
                sw.Stop();
                if (GlobalGalviren.IsDebugMode) GlobalGalviren.ServerManager.LogAction(string.Format("Čakanie na odpoveď: {0}ms, odpoveď: '{1}'", sw.Elapsed.TotalMilliseconds, receiveString ?? ""));
            }
        }

        /// <summary>
        /// Builds a packet from mixed values. A bool becomes '1' or '0', a decimal its text with
        /// comma replaced by dot, an int[] each element cast to byte, anything else its ToString
        /// with each char cast to byte. Nulls are skipped, so a null args array sends an empty
        /// packet. Example: (true, 12.5m, "A") sends '1','1','2','.','5','A'.
        /// </summary>
        public void SendPacket(params object[] args)
        {
            if (args == null) {
                args = new[] {
                    (byte[]) null
                };
            }
            var sendData = new List<byte>();
            
            foreach (var v in args) {
                if (v == null) continue;
                var t = v.GetType();
                if (t == typeof(bool)) sendData.Add((bool)v ? (byte)'1' : (byte)'0');
                else if (t == typeof(decimal) || t == typeof(decimal?))
                    sendData.AddRange(v.ToString().Replace(",", ".").Select(x => (byte)x));
                else if (t == typeof(int[]))
                    sendData.AddRange(((int[])v).Select(x => (byte)x));
                else sendData.AddRange(v.ToString().Select(x => (byte)x));
            }
            SendPacket(sendData);
        }
        
        /// <summary>
        /// Sends raw bytes on the transport chosen by CommType. Any type other than TCP goes to the
        /// serial port.
        /// </summary>
        public void SendPacket(List<byte> sendData) {
            if (commType == CashPrinterCommType.TCPIP) {
                try {
                    Stream.Write(sendData.ToArray(), 0, sendData.Count);
                    // After every write the connection is checked. On a failure (no connection yet,
                    // or closed by the printer) the client is closed, reconnected once and the
                    // whole packet is written again. A second failure is not caught.
                    if (!IsOpenTCP) throw new CashPrinterCommunicationException(Resources.FPro_CommNotConnection, TraceEventType.Error) { ErrorCode = 800 };
                }
                catch (Exception) {
                    if (GlobalGalviren.IsDebugMode) GlobalGalviren.ServerManager.LogAction(string.Format("TCPIP: Stream closed, trying reconnect"));
                    CloseTCP();
                    OpenTCP();
                    Stream.Write(sendData.ToArray(), 0, sendData.Count);
                }
            } else {
                // The port is opened if needed and stale input is discarded, so the next
                // ReceiveByte reads the printer's reply to this packet.
                SerialPort.OpenPort();
                SerialPort.DiscardInBuffer();
                SerialPort.Write(sendData.ToArray(), 0, sendData.Count);
            }
        }
        #endregion

        #region Public members
        
        /// <summary>
        /// Read on every call, so changes affect the next job. The serial port and TCP client keep
        /// the settings they were created with until they are recreated.
        /// </summary>
        public CashPrinterConfig Config { get; set; }

        public DeviceType DeviceType {
            get {
                return Galviren.DeviceType.CashPrinter;
            }
        }

        public string MyDeviceName {
            get { return DeviceType.GetDescription(); }
        }

        /// <summary>
        /// Always 0, and assignments are ignored.
        /// </summary>
        public int CashNo    {
            get { 
                return 0;
            }
            set {
            }
        }

        /// <summary>
        /// Only serial has a real open state. Other transports always report open, and setting the
        /// value does nothing for them.
        /// </summary>
        public bool PortOpen {
            get {
                if (commType == CashPrinterCommType.RS232 && SerialPort != null)
                    return SerialPort.IsOpen;
                return true;
            }
            set {
                if (commType == CashPrinterCommType.RS232 && SerialPort != null) {
                    if (value)
                        SerialPort.OpenPort();
                    else
                        SerialPort.ClosePort();
                }
            }
        }

        /// <summary>
        /// Sends an empty job whose FinalProcessing throws away the blank line and returns only the
        /// drawer sequence. Returns false without sending when no sequence is configured, and
        /// closes the connection even if sending throws.
        /// </summary>
        public bool OpenCashDrawer() {
            if (string.IsNullOrEmpty(Config.OpenDrawerSequence)) return false;
            try {
                SendText(new List<TextItem>(), new PrintPaperOptions(true, false, false) { FinalProcessing = x => Config.OpenDrawerSequence.SplitToInt(";", ",").Select(b => (byte)b).ToList() });
                return true;
            }
            finally {
                Disconnect();
            }
        }

        /// <summary>
        /// Formatted lines of the last bill sent through SendBill, reused by CopyLastBill; null
        /// until a bill is printed.
        /// </summary>
        List<TextItem> lastBill;

        public event ShowProgressEventHandler ShowProgress;

        /// <summary>
        /// Tlač účtu
        /// </summary>
        public virtual bool SendBill(Bill bill) {
            // A null bill returns false. A failure while printing propagates as an exception and
            // never becomes a false result.
            if (bill == null) return false;
            try {
                // The lines are stored for CopyLastBill before printing, so they are kept even if
                // the print then fails.
                var totItemsTxt = bill.ToStringList(DefaultFormatSettings(bill.TotalInfo));
                lastBill = totItemsTxt;
                ShowProgressMethod(10);

                // CountOfCopies counts extra copies: null or 0 prints once, 2 prints three times.
                // Each copy is a separate job with its own feed, cut and drawer step.
                var numberOfCopies = (bill.CountOfCopies ?? 0) + 1;
                for (int i = 0; i < numberOfCopies; i++)
                    SendText(totItemsTxt, new PrintPaperOptions(bill.AutoOpenDrawer, bill.BillCutMode));

                if (GlobalGalviren.IsDebugMode)
                    GlobalGalviren.ServerManager.LogAction(string.Format("Text vytlaceny"));

                ShowProgressMethod(93);
                // The bill gets number 0, the same value GetLastBillNo always returns.
                bill.NewBillNo = 0;
                ShowProgressMethod(95);
            }
            finally {
                if (GlobalGalviren.IsDebugMode)
                    GlobalGalviren.ServerManager.LogAction(string.Format("Disconnecting"));
                Disconnect();
            }
            return true;
        }

        /// <summary>
        /// Prints the font sample page and closes the connection even if printing throws.
        /// </summary>
        public void PrintTextFormats() {
            try {
                var items = GetTextFormatsTemplate();
                PrintFreeText(items);
            }
            finally {
                Disconnect();
            }
        }

        /// <summary>
        /// For i = 0 to 3, bit 0 of i stands for alternative size and bit 1 for alternative colour.
        /// Every case except the plain i = 0 adds a heading, and each case lists its font templates
        /// numbered by FontAttDefNo. Example: i = 3 sets both bits and uses the size-and-colour
        /// title.
        /// </summary>
        public static List<TextItem> GetTextFormatsTemplate() {
            var items = new List<TextItem>();
            items.Add(new TextItem("\r\n" + Resources.CashPrinter_FontFormatsTitle + "\r\n\r\n\r\n"));
            for (int i = 0; i < 4; i++) {
                var altSize = FontAttribute.GetBit(i, 0);
                var altColour = FontAttribute.GetBit(i, 1);
                if (altSize | altColour) {
                    items.Add(new TextItem("\r\n\r\n\r\n\r\n"));
                    var title = "";
                    if (altSize && !altColour) title = Resources.CashPrinter_FontFormatsAlternativeFontSize;
                    if (!altSize & altColour) title = Resources.CashPrinter_FontFormatsAlternativeFontColour;
                    if (altSize & altColour) title = Resources.CashPrinter_FontFormatsAlternativeFontSizeAndColour;
                    items.Add(new TextItem(title));
                    items.Add(new TextItem("\r\n\r\n"));
                }

                foreach (var fontAtt in FontAttribute.GetTemplateList(altSize, altColour))
                    items.Add(new TextItem(fontAtt.FontAttDefNo.ToString() + ". " + Resources.CashPrinter_FontFormatsNonFiscalText, fontAtt));
            }
            items.Add(new TextItem("\r\n\r\n\r\n" + Resources.CashPrinter_FontFormatsDesc + "\r\n\r\n"));
            return items;
        }

        #region Summary

        /// <summary>
        /// Reports: X and day reports return false and null, and the month operations throw a
        /// not-supported MessageException.
        /// </summary>
        public bool XReport() { return false; }

        public DayReportInfo DayReport() { return null; }

        public MonthReportInfo MonthReport()
        {
            throw new MessageException(Resources.NotSupportedCommand);
        }

        public bool CopyLastMonthReport()
        {
            throw new MessageException(Resources.NotSupportedCommand);
        }

        #endregion

        #region Device

        /// <summary>
        /// Without ControlPrinterState, reports success unchecked. For Epson over serial or TCP, it
        /// sends the four DLE EOT status queries with n = 1 to 4 and reads one byte after each.
        /// DecodePrinterStateEpson then throws on faults. Other protocols and the Windows queue are
        /// never queried.
        /// </summary>
        public bool TestDevice()
        {
            if (!Config.ControlPrinterState) return true;

            if (Config.PrinterProtocol == PrinterProtocol.Epson) {
                if (commType == CashPrinterCommType.TCPIP || commType == CashPrinterCommType.RS232) {
                    Open();
                    try {
                        SendPacket(new List<byte>() { 0x10, 0x04, 0x01, }); //Transmit printer status
                        var r1 = ReceiveByte();
                        SendPacket(new List<byte>() { 0x10, 0x04, 0x02, }); //Transmit offline printer status
                        var r2 = ReceiveByte();
                        SendPacket(new List<byte>() { 0x10, 0x04, 0x03, }); //Transmit error status
                        var r3 = ReceiveByte();
                        SendPacket(new List<byte>() { 0x10, 0x04, 0x04, }); //Transmit continuous paper sensor stop
                        var r4 = ReceiveByte();
                        DecodePrinterStateEpson(r1[0], r2[0], r3[0], r4[0]);
                    }
                    catch (MessageException) {
                        throw; //a priori len preposielame chybu dalej
                    }
                    catch (TimeoutException exc) {
                        throw new MessageException(string.Format(Resources.CashPrinter_PrintingBroken, exc.Message), TraceEventType.Error, exc);
                    }
                    catch (Exception exc) {
                        throw new MessageException(string.Format(Resources.CashPrinter_StateCheckFailed, exc.Message), TraceEventType.Error, exc);
                    }
                    finally {
                        Close();
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Only the serial port is opened here. TCP connects inside SendPacket, and the Windows
        /// queue needs no connection.
        /// </summary>
        public void Open()
        {
            if (commType == CashPrinterCommType.RS232) {
                SerialPort.OpenPort();
                return;
            }
        }

        /// <summary>
        /// TCP always drops the client, so the next job reconnects. Serial closes only when the
        /// port is open.
        /// </summary>
        public void Close()
        {
            if (commType == CashPrinterCommType.TCPIP) { CloseTCP(); return; }
            if (commType == CashPrinterCommType.RS232) {
                if (!IsOpen) return;
                SerialPort.ClosePort();
                return;
            }
        }

        /// <summary>
        /// TCP always reports open whatever the socket state, and Windows printing reports closed.
        /// </summary>
        public bool IsOpen {
            get {
                if (commType == CashPrinterCommType.TCPIP) return true;
                if (commType == CashPrinterCommType.RS232 && SerialPort != null)
                    return SerialPort.IsOpen;
                return false;
            }
        }
        #endregion

        #endregion

        #region Private members

        /// <summary>
        /// ASCII control-code values used in Epson-style command sequences.
        /// </summary>
        const byte DLE = 0x10;
        const byte EOT = 0x04;
        const byte ESC = 0x1B;
        const byte GS = 0x1D;

        GalvirenSerialPort serialPort = null;

        /// <summary>
        /// Created once from Config: port "COM" plus Config.Port, "\n" as line end, code page 1250
        /// for text, DTR on. serialPort is assigned before ComClearButffer runs, so that method's
        /// own use of SerialPort gets this instance. Errors there are passed to HandleException and
        /// the port is still returned.
        /// </summary>
        public GalvirenSerialPort SerialPort {
            get {
                if (serialPort == null) {
                    serialPort = new GalvirenSerialPort("COM" + Config.Port, Config.Speed,
                        (Parity)Config.Parity, Config.DataBits, (StopBits)Config.StopBits);
                    serialPort.ReadTimeout = Config.ReadTimeout;
                    serialPort.NewLine = "\n";
                    serialPort.Encoding = Encoding.GetEncoding(1250);
                    serialPort.DtrEnable = true;
                    try {
                        ComClearButffer();
                    }
                    catch (Exception exc) {
                        GlobalGalviren.HandleException(exc, false);
                    }
                    finally {
                        serialPort.ClosePort(false);
                    }
                }
                return serialPort;
            }
            set {
                serialPort = value;
            }
        }

        /// <summary>
        /// Vyčistí vstupný buffer RS232
        /// </summary>
        void ComClearButffer() {
            // Has an effect only for RS232; the port is left closed afterwards.
            if (commType == CashPrinterCommType.RS232) {

                SerialPort.OpenPort();
                SerialPort.DiscardInBuffer();
                SerialPort.ClosePort();

            }
        }

        /// <summary>
        /// Read from Config each time, so changing CommType switches the transport for the next
        /// call.
        /// </summary>
        CashPrinterCommType commType { get { return Config.CommType; } }
        
        #region CodeConvert

        
        #region Nesting

        /// <summary>
        /// DataToSend is the job buffer built so far, and NewDataToSend is the chunk about to be
        /// appended, which a handler may replace.
        /// </summary>
        public class AddBytesForSendEventArgs
        {
            public AddBytesForSendEventArgs() {}

            public AddBytesForSendEventArgs(List<byte> dataToSend, List<byte> newDataToSend) {
                DataToSend = dataToSend;
                NewDataToSend = newDataToSend;
            }

            public List<byte> DataToSend { get; set; }

            public List<byte> NewDataToSend { get; set; }
        }

        public delegate void AddBytesForSendEventHandler(object sender, AddBytesForSendEventArgs e);

        public event AddBytesForSendEventHandler PreparePrinterCommandBytes;
        public event AddBytesForSendEventHandler PrepareTextBytes;

        /// <summary>
        /// Appends the chunk after handlers have had their chance to change it; with no handler,
        /// the chunk is appended unchanged.
        /// </summary>
        public void OnPreparePrinterCommandBytesAndAdd(List<byte> dataToSend, List<byte> addDataToSend) {
            var e = new AddBytesForSendEventArgs(dataToSend, addDataToSend);
            if (PreparePrinterCommandBytes != null) PreparePrinterCommandBytes(this, e);
            dataToSend.AddRange(e.NewDataToSend);
        }

        public void OnPrepareTextBytesAndAdd(List<byte> dataToSend, List<byte> addDataToSend) {
            var e = new AddBytesForSendEventArgs(dataToSend, addDataToSend);
            if (PrepareTextBytes != null) PrepareTextBytes(this, e);
            dataToSend.AddRange(e.NewDataToSend);
        }

        /// <summary>
        /// Emits a barcode as optional text before, GS 0x68 height, GS 0x77 width, GS 0x48 label
        /// position, GS 0x66 font, then GS 0x6B with type number m, the encoded code and a closing
        /// 0, then optional text after. Every part goes through PrepareTextBytes, not the command
        /// event.
        /// </summary>
        public void OnPrepareBarCodeBytesAndAdd(List<byte> dataToSend, TextItem t) {
            if (t.BarCode == null || string.IsNullOrWhiteSpace(t.BarCode.Code)) return;

            // An item type of None falls back to Config.BarCodeType. A type missing from the
            // switch produces no bytes at all, not even the before and after texts.
            var barType = t.BarCode.CodeType == BarCodeType.None ? Config.BarCodeType : t.BarCode.CodeType;
            var m = 0;
            switch (barType) {
                case BarCodeType.UPCA: m = 0; break;
                case BarCodeType.UPCB: m = 1; break;
                case BarCodeType.EAN13: m = 2; break;
                case BarCodeType.EAN8: m = 3; break;
                case BarCodeType.Code39: m = 4; break;
                case BarCodeType.ITF: m = 5; break;
                case BarCodeType.CODABAR: m = 6; break;
                default: return;
            }

            if (!string.IsNullOrWhiteSpace(t.BarCode.TextBefore))
                OnPrepareTextBytesAndAdd(dataToSend, ConvertToPrintText(t.BarCode.TextBefore));

            // Item height and width override Config. Both are cast to byte, so only 0 to 255 keeps
            // its value.
            var height = new byte[] { 0x1D, 0x68, (byte)(t.BarCode.Height ?? Config.BarCodeHeight) };
            OnPrepareTextBytesAndAdd(dataToSend, height.ToList());

            var width = new byte[] { 0x1D, 0x77, (byte)(t.BarCode.WidthIndex ?? Config.BarCodeWidth) };
            OnPrepareTextBytesAndAdd(dataToSend, width.ToList());

            // The label position is 1 above the code, 2 below it, or 0 hidden. None on the item
            // falls back to Config.
            var labelSettings = t.BarCode.CodeStringPosition == BarCodeStringPosition.None ? Config.BarCodeStringPosition : t.BarCode.CodeStringPosition;
            int labelPosition = 0;
            switch (labelSettings) {
                case BarCodeStringPosition.AboveCode: labelPosition = 1; break;
                case BarCodeStringPosition.BelowCode: labelPosition = 2; break;
                case BarCodeStringPosition.Hide:
                case BarCodeStringPosition.None:
                default: labelPosition = 0; break;
            }

            var labelSet = new byte[] { 0x1D, 0x48, (byte)labelPosition };
            OnPrepareTextBytesAndAdd(dataToSend, labelSet.ToList());

            byte[] fontSet = { 0x1d, 0x66, 0x30 };
            OnPrepareTextBytesAndAdd(dataToSend, fontSet.ToList());

            var barCodeStr = t.BarCode.Code;
            // Code 39 data gets '*' added at both ends unless it already starts with one. Example:
            // "123" becomes "*123*".
            if ((barType == BarCodeType.Code128 || barType == BarCodeType.Code39) && barCodeStr.FirstOrDefault() != '*')
                barCodeStr = "*" + barCodeStr + "*";

            var barData = new[] { (byte)0x1D, (byte)0x6B, (byte)m }
                .Concat(ConvertToPrintText(barCodeStr))
                .Concat(new byte[] { 00 });
            OnPrepareTextBytesAndAdd(dataToSend, barData.ToList());

            if (!string.IsNullOrWhiteSpace(t.BarCode.TextAfter))
                OnPrepareTextBytesAndAdd(dataToSend, ConvertToPrintText(t.BarCode.TextAfter));
        }

        public delegate void PrepareLinesToPrintEventHandler(object sender, PrepareLinesToPrintEventArgs e);

        /// <summary>
        /// Raised once per SendText, after the lines are split and before any bytes are built.
        /// </summary>
        public event PrepareLinesToPrintEventHandler PrepareLinesToPrint;

        public class PrepareLinesToPrintEventArgs
        {
            public PrepareLinesToPrintEventArgs() {}

            public PrepareLinesToPrintEventArgs(List<TextItem> linesToPrint, PrintPaperOptions printOptions) {
                LinesToPrint = linesToPrint;
                PrintOptions = printOptions;
            }

            public List<TextItem> LinesToPrint { get; set; }

            public PrintPaperOptions PrintOptions { get; set; }
        }

        /// <summary>
        /// Draws TextToPrint in 8 pt bold Courier at the top-left corner. SendText builds one only
        /// to check that the printer name is valid.
        /// </summary>
        [ComVisible(false)]
        public class PrintBill : PrintDocument
        {
            public PrintBill() {
            }

            public string TextToPrint { get; set; }

            protected override void OnPrintPage(PrintPageEventArgs e) {
                base.OnPrintPage(e);
                var font = new Font("Courier", 8f, FontStyle.Bold);
                e.Graphics.DrawString(TextToPrint, font, Brushes.Black, 0f, 0f);
            }
        }

        /// <summary>
        /// Writes font commands unless formatting is disabled. For Epson the mode number is cast to
        /// a byte: FM4000 sends a two-byte command for mode 0 and a four-byte command carrying the
        /// byte otherwise, and plain Epson sends ESC, 0x21 and the byte. Other protocols get one
        /// command per attribute.
        /// </summary>
        public void SetFontAtt(List<byte> bytesToSend, FontAttribute fontAtt) {
            if (Config.DisableFormating) return;

            if (Config.PrinterProtocol == PrinterProtocol.Epson) //Protokol Epson
            {
                if (Config.PrinterProtocolFM4000) {//FM4000
                    if ((int)fontAtt == 0) OnPreparePrinterCommandBytesAndAdd(bytesToSend, new List<byte>() { 0x5E, 0x4E });
                    else OnPreparePrinterCommandBytesAndAdd(bytesToSend, new List<byte>() { 0x5E, 0x45, 0x21, (byte)fontAtt });
                }
                else { //Konvencionalny Epson
                    OnPreparePrinterCommandBytesAndAdd(bytesToSend, new List<byte>() { 0x1b, 0x21, (byte)fontAtt });
                }

            }
            else {
                OnPreparePrinterCommandBytesAndAdd(bytesToSend, new List<byte>() { 0x1B, 0x57, fontAtt.DoubleWidth ? (byte)1 : (byte)0 });
                OnPreparePrinterCommandBytesAndAdd(bytesToSend, new List<byte>() { 0x1B, 0x68, fontAtt.DoubleHeight ? (byte)1 : (byte)0 });
                OnPreparePrinterCommandBytesAndAdd(bytesToSend, new List<byte>() { 0x1B, fontAtt.Bold ? (byte)0x45 : (byte)0x46 });
                OnPreparePrinterCommandBytesAndAdd(bytesToSend, new List<byte>() { 0x1B, 0x1E, 0x43, fontAtt.AlternativeColor ? (byte)1 : (byte)0 });
                OnPreparePrinterCommandBytesAndAdd(bytesToSend, new List<byte>() { 0x1B, 0x2D, fontAtt.Underline ? (byte)1 : (byte)0 });
                // The font number depends on which font is normal. With font A as normal, an
                // alternative-font item gets 1 and a plain item 0; otherwise the values swap. With
                // formatting on, font A is always normal.
                OnPreparePrinterCommandBytesAndAdd(bytesToSend, new List<byte>() { 0x1B, fontAtt.AlternativeFontType ? (NormalFontLineLength == Config.FontALineLength ? (byte)0x01 : (byte)0x00) : (NormalFontLineLength == Config.FontALineLength ? (byte)0x00 : (byte)0x01) });
            }

        }

        /// <summary>
        /// Alias of Close used by the finally blocks of the printing methods.
        /// </summary>
        public void Disconnect() {
            Close();
        }

        #endregion

        #region State Decode

        /// <summary>
        /// Turns the four Epson status bytes into exceptions. Later checks overwrite earlier ones,
        /// so priority runs open cover, hardware, unknown hardware, cutter, stuck paper, no paper.
        /// Bit 6 of the offline byte counts only when nothing else was found. A near-end warning
        /// alone throws an informational MessageException shown as a balloon. Example: state2 = 4
        /// reports the open cover.
        /// </summary>
        void DecodePrinterStateEpson(int state1, int state2, int state3, int state4) {
            var msg1 = "";
            var msg2 = "";
            if (GetBit(state4, 2) || GetBit(state4, 3)) msg1 = Resources.CashPrinter_NoPaperSoon;
            if (GetBit(state4, 5) || GetBit(state4, 6)) msg2 = Resources.CashPrinter_NoPaper;
            if (GetBit(state3, 2)) msg2 = Resources.CashPrinter_StuckPaper;
            if (GetBit(state3, 3)) msg2 = Resources.CashPrinter_BrokenCutter;
            if (GetBit(state3, 5)) msg2 = Resources.CashPrinter_UnknownHWProblem;
            if (GetBit(state3, 6)) msg2 = Resources.CashPrinter_HWProblem;
            if (GetBit(state2, 2)) msg2 = Resources.CashPrinter_OpenCover;
            if (GetBit(state2, 6) && string.IsNullOrEmpty(msg2)) msg2 = Resources.CashPrinter_WrongState;
            if (!string.IsNullOrEmpty(msg2))
                throw new MessageException(msg2, TraceEventType.Error);

            if (!string.IsNullOrEmpty(msg1))
                throw new MessageException(msg1, TraceEventType.Information) { ShowBallon = true, EventTypeApp = TraceEventType.Information };
        }

        /// <summary>
        /// Builds the ESC 0x74 command that selects the printer's character table for the
        /// conversion type. Unmapped types and protocols other than Epson get an empty list, so
        /// nothing is sent.
        /// </summary>
        private List<byte> GetCharTablePacket(CashPrinterTextConvertType codePage)
        {
            if (Config.PrinterProtocol == PrinterProtocol.Epson) //Požíjeme epson konštandy...
            {
                byte? k = null; 
                switch (codePage)
                {
                    case CashPrinterTextConvertType.Windows1250: k = (byte)45; break;
                    case CashPrinterTextConvertType.Nordic: k = (byte)5; break;
                    case CashPrinterTextConvertType.Latin1: k = (byte)0; break;
                    case CashPrinterTextConvertType.Latin2: k = (byte)18; break;
                    case CashPrinterTextConvertType.Euro: k = (byte)19; break;
                    case CashPrinterTextConvertType.Cyrillic1251: k = (byte)46; break;
                    case CashPrinterTextConvertType.Cyrillic855: k = (byte)34; break;
                    case CashPrinterTextConvertType.Cyrillic2: k = (byte)17; break;
                    case CashPrinterTextConvertType.Ascii: k = (byte)0; break;
                    default:
                        break;
                }
                if (k != null)
                    return new List<byte>() { 0x1B, 0x74, (byte)k };
            }
            return new List<byte>();
        }

        #endregion
        
        #region Format

        /// <summary>
        /// Complete Code 39 sequence with fixed height, width, label-below and font settings, the
        /// data wrapped in '*' and a closing 0.
        /// </summary>
        private byte[] FormatToCode39(string data) {
            var b1 = new byte[] { 0x1D, 0x68, 100 }; //dĺžka v bodoch
            var b2 = new byte[] { 0x1D, 0x77, 2 };
            var b3 = new byte[] { 0x1D, 0x48, 2 }; //bude na spodku
            var b4 = new byte[] { 0x1D, 0x66, 1 }; //fontVBarCode
            var b5 = new byte[] { 0x1D, 0x6B, 0x04 };
            var barData = b1.Concat(b2).Concat(b3).Concat(b4).Concat(b5)
                .Concat(Encoding.UTF8.GetBytes("*" + data + "*"))
                .Concat(new byte[] { 00 });
            return barData.ToArray();
        }

        /// <summary>
        /// Complete EAN-13 sequence with fixed settings, a GS 0x4C margin of 0, and the data
        /// encoded as UTF-8 followed by 0.
        /// </summary>
        private byte[] FormatToEAN13(string data) {
            var b1 = new byte[] { 0x1D, 0x68, 82 }; //dĺžka v bodoch
            var b2 = new byte[] { 0x1D, 0x77, 2 }; //šírka
            var b3 = new byte[] { 0x1D, 0x48, 2 }; //bude na spodku
            var b4 = new byte[] { 0x1D, 0x66, 1 }; //fontVBarCode

            var b5 = new byte[] { 0x1D, 0x4C, 0x00, 0x00 };
            var b6 = new byte[] { 0x1D, 0x6B, 0x02 };
            var barData = b1.Concat(b2).Concat(b3).Concat(b4).Concat(b5).Concat(b6)
                .Concat(Encoding.UTF8.GetBytes(data))
                .Concat(new byte[] { 00 });
            return barData.ToArray();
        }

        /// <summary>
        /// QR sequence made of GS 0x28 0x6B blocks. The data block length is the string length plus
        /// 3, split into low and high bytes. Example: 300 characters give n = 303, nL = 47, nH = 1.
        /// </summary>
        private byte[] FormatToQR(string qrdata) {
            var n = qrdata.Length + 3;
            var nL = (byte)(n % 256);
            var nH = (byte)(n / 256);
            var b1 = new byte[] { 0x1D, 0x28, 0x6B, 0x04, 0x00, 0x31, 0x41, 0x32, 0x00 }; // model 2
            var b2 = new byte[] { 0x1D, 0x28, 0x6B, 0x03, 0x00, 0x31, 0x43, 0x03 }; //size
            var b3 = new byte[] { 0x1D, 0x28, 0x6B, 0x03, 0x00, 0x31, 0x45, 0x31 };
            var b4 = new byte[] { 0x1D, 0x28, 0x6B, nL, nH, 0x31, 0x50, 0x30 }; //nese data
            var b5 = new byte[] { 0x1D, 0x28, 0x6B, 0x03, 0x00, 0x31, 0x51, 0x30 }; //odosle data
            var qrData = b1.Concat(b2).Concat(b3).Concat(b4).Concat(Encoding.UTF8.GetBytes(qrdata)).Concat(b5);
            return qrData.ToArray();
        }
        #endregion


        /// <summary>
        /// Example: number 0x44 with bit 2 gives 0x44 &amp; 4 = 4, so true; bit 3 gives 0, so
        /// false.
        /// </summary>
        internal bool GetBit(int number, int bit) {
            return ((number & (int)Math.Pow(2, bit)) > 0);
        }
        #endregion

        #endregion

        #region ICash implementation
        /// <summary>
        /// Returns fixed values: the printer test passes, the last bill number is 0 and the drawer
        /// reports closed.
        /// </summary>
        public bool TestPrinter() {
            return true;
        }

        public int GetLastBillNo() {
            return 0;
        }

        public bool IsDrawerOpened() {
            return false;
        }

        /// <summary>
        /// Reprints the stored lines of the last bill with a copy heading in front. The copy never
        /// opens the drawer but is fed and cut. Throws when this instance has printed no bill yet.
        /// </summary>
        public bool CopyLastBill() {
            if (lastBill == null) throw new MessageException("Nie je vytlačený žiadny doklad, z ktorého by sa dala tlačiť kópia.");
            try {
                SendText(new[] { new TextItem(Resources.CommandPrintCopyBill) }.Concat(lastBill), new PrintPaperOptions(false, BillCutMode.Undefined));
                return true;
            }
            finally {
                Disconnect();
            }
        }

        public bool SetTime(DateTime dateTime) {
            return false;
        }

        public bool CopyLastDayReport() {
            return false;
        }

        /// <summary>
        /// Prints one text item without feed, cut or drawer, then closes the connection.
        /// </summary>
        public bool PrintFreeText(string text) {
            try {
                SendText(new List<TextItem>() { new TextItem(text) }, new PrintPaperOptions(false, false, false));
                return true;
            }
            finally {
                Disconnect();
            }
        }

        /// <summary>
        /// Uses default options, so feed, cut and drawer follow Config, then closes the connection.
        /// </summary>
        public bool PrintFreeText(List<TextItem> text) {
            try {
                SendText(text);
                return true;
            }
            finally {
                Disconnect();
            }
        }

        public void DisplayRunDemo() {
            WithExternalDislay(c => c.DisplayRunDemo());
        }

        public void DisplayText(int position, string text) {
            WithExternalDislay(c => c.DisplayText(position, text));
        }

        public void DisplayClear() {
            WithExternalDislay(c => c.DisplayClear());
        }

        public void DisplayData(DisplayData data) {
            WithExternalDislay(c => c.DisplayData(data));
        }
        
        private void WithExternalDislay(Action<ICash> action) { WithExternalDislay(Config.ExternDisplayCodes, action); }

        /// <summary>
        /// Runs the action on every output device whose codes match one of the comma- or
        /// semicolon-separated codes, compared in lower case. With no codes, it targets all Display
        /// devices. A device without a driver is used only if it is active and CreateDevice
        /// succeeds. Errors go to each device's handler, so the other devices still run.
        /// </summary>
        internal static void WithExternalDislay(string externDisplayCodes, Action<ICash> action) {
            var codes = GlobalGalviren.SplitToString(externDisplayCodes, ",", ";")
                            .Select(x => x.ToLowerOrDefault())
                            .Where(x => !string.IsNullOrWhiteSpace(x))
                            .ToList();

            foreach (var device in GlobalGalviren.OutputDevices
                .Where(x => codes.Any(y => x.ConfigDevice.Codes.Select(c => c.ToLowerOrDefault()).Contains(y)) || (codes.Count == 0 && x.ConfigDevice.DeviceType == Galviren.DeviceType.Display))
                .Where(x => x.OutputDriver != null || x.ConfigDevice.Active && x.CreateDevice())) {
                try {
                    action(device.OutputDriver);
                }
                catch (Exception exc) {
                    device.HandleException(exc, false);
                }
            }
        }

        /// <summary>
        /// Cash movements and journal operations return null or do nothing for this printer.
        /// </summary>
        public CommandReturnInfo CashIn(decimal val, string text, MediumOfPayment? mop) {
            return null;
        }

        public CommandReturnInfo CashOut(decimal val, string text, MediumOfPayment? mop) {
            return null;
        }

        public JournalStateInfo GetJournalMemoryState() {
            return null;
        }

        public void ExportJournalToExternDevice() {
        }

        #endregion

        #region I Cash2010

        /// <summary>
        /// Interval report and inspection request are accepted without effect, and test mode always
        /// reports off.
        /// </summary>
        public void PrintIntervalReport(IntervalReport report)
        {
            
        }

        public void AffirmCurrentInspectionRequest()
        {
            
        }

        public bool GetTestModeState()
        {
            return false;
        }

        #endregion

        #region IPortIdentity Members

        /// <summary>
        /// Matches when the port-change event names the COM port number from Config.
        /// </summary>
        public bool CheckPortIdentity(PortChangeEventArgs e)
        {
            return Config.Port == e.COMPortNo;
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Closes the serial port only for RS232. Reading SerialPort here creates the port if it
        /// was never used.
        /// </summary>
        public void Dispose() {
            if (Config.CommType == CashPrinterCommType.RS232)
                SerialPort.ClosePort(false);
        }
        #endregion

        /// <summary>
        /// Raises ShowProgress only when it has subscribers; SendBill reports the values 10, 93 and
        /// 95.
        /// </summary>
        void ShowProgressMethod(int progress) {
            if (ShowProgress != null) ShowProgress(progress);
        }
    }
}
