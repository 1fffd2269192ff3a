/*
 * Drives a Pegas FM06 fiscal printer over a serial port through ICash, turning bills, reports,
 * cash movements and display output into one-line text commands. Every device call goes through
 * Send, which opens the port, formats arguments with Field, writes one CR LF terminated line and
 * reads one reply line, returning the fields after OK or throwing MessageException. Receipts are
 * wrapped by Document: it sends OPEN, runs a body of ITEM, DISCOUNT, TEXT and PAY commands, then
 * sends CLOSE, and sends CANCEL if anything in between fails. The serial port is created lazily
 * from Config and is shared by all calls until PortOpen is set false or Dispose closes it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO.Ports;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Galviren.Properties;

namespace Galviren.Classes.Device.Pegas
{
    /// <summary>
    /// Fiškálna tlačiareň Pegas FM06 na sériovom porte (ConfigPegasFM06). Protokol: riadky v cp1250 ukončené CR LF,
    /// polia oddelené ';'. Požiadavka "PRÍKAZ;pole;...", odpoveď "OK;pole;..." alebo "ERR;kód;text".
    /// Doklad: OPEN;mód (PegasSaleMode: 1 fiškálny, 2 nefiškálny);logo hore;logo dole, potom ITEM;názov;množstvo;cena;dph,
    /// DISCOUNT;text;suma;dph, TEXT;písmo;text, PAY;platidlo;suma a CLOSE (OK;číslo;dátum); pri chybe CANCEL.
    /// Ďalej VERSION, STATUS (OK;čas;bez papiera;požiadavka na kontrolu;otvorený doklad), XREPORT/ZREPORT;typ, COPY, TIME;čas,
    /// DRAWER;zapojenie, LASTBILL, CASHIN/CASHOUT;suma;platidlo;text, JOURNAL, INTERVAL;D|C;od;do;detail, INSPECTION,
    /// DISPLAY;pozícia;text, DISPLAYCLEAR.
    /// </summary>
    [ComVisible(false)]
    public class PegasFM06 : ICash
    {
        /// <summary>
        /// Receipt width in characters, used for separator lines and for both line lengths of the
        /// non-fiscal layout.
        /// </summary>
        const int LineLength = 36;
        /// <summary>
        /// The single layout for every date sent to or parsed from the device: day.month.year
        /// followed by 24-hour time with seconds.
        /// </summary>
        const string DateFormat = "dd.MM.yyyy HH:mm:ss";
        /// <summary>
        /// Code page 1250 encodes the bytes that Send writes and is also set as the port's Encoding
        /// for ReadLine.
        /// </summary>
        static readonly Encoding Cp1250 = Encoding.GetEncoding(1250);
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        /// <summary>
        /// Null until the SerialPort getter first runs; PortOpen's getter and Dispose treat null as
        /// no port.
        /// </summary>
        GalvirenSerialPort serialPort;

        public PegasFM06(ConfigPegasFM06 config)
        {
            // A null config is replaced with defaults, so later Config reads need no null checks.
            Config = config ?? new ConfigPegasFM06();
        }

        public ConfigPegasFM06 Config { get; private set; }

        public GalvirenSerialPort SerialPort
        {
            get
            {
                // Port and speed are read from Config only on first access, so later changes to
                // them do not affect an already created port. With NewLine set to LF, ReadLine
                // stops at the LF of a CR LF reply.
                if (serialPort == null)
                    serialPort = new GalvirenSerialPort("COM" + Config.Port, Config.Speed, Parity.None, 8, StopBits.One) { NewLine = "\n", Encoding = Cp1250 };
                return serialPort;
            }
        }

        /// <summary>
        /// Verzia protokolu a firmvéru, ako ju zariadenie oznámilo pri poslednom TestDevice.
        /// </summary>
        public string ProtocolAndFirmwareVersion { get; private set; }

        #region Protocol

        /// <summary>
        /// Pošle príkaz a vráti polia odpovede za "OK" (aspoň answerFields); odmietnutie (ERR), neúplnú odpoveď aj mlčanie
        /// zariadenia hlási ako MessageException.
        /// Tlačové príkazy čakajú PrintTimeout, ostatné ReadTimeout.
        /// </summary>
        string[] Send(int answerFields, bool print, string command, params object[] args)
        {
            // Each command opens the port through the PortOpen setter, so callers never open it
            // themselves, and open failures surface as MessageException.
            PortOpen = true;
            // Produces, for example, ITEM;Bread;2;0.65;20 from the command and its decimal args,
            // with each argument passed through Field.
            string line = string.Join(";", new[] { command }.Concat(args.Select(Field)));
            var port = SerialPort;
            // Drops bytes left over from an earlier reply, so the line read below belongs to this
            // command.
            port.DiscardInBuffer();
            byte[] data = Cp1250.GetBytes(line + "\r\n");
            port.Write(data, 0, data.Length);
            // Only the read waits on this timeout: PrintTimeout for printing commands, ReadTimeout
            // for all others.
            port.ReadTimeout = print ? Config.PrintTimeout : Config.ReadTimeout;
            string answer;
            // Strips the CR left before the LF that ReadLine consumed.
            try { answer = port.ReadLine().TrimEnd('\r'); }
            catch (TimeoutException ex)
            {
                throw new MessageException(string.Format("Pegas FM06 na porte {0} neodpovedá (príkaz {1}).", port.PortName, command), TraceEventType.Error, ex);
            }
            if (GlobalGalviren.IsDebugMode)
                GlobalGalviren.ServerManager.LogAction("Pegas FM06: " + line + " -> " + answer);
            var fields = answer.Split(';');
            // answerFields is the minimum number of data fields after OK. With 2, the reply
            // OK;15;date has three fields and passes, while OK;15 is rejected as incomplete.
            if (fields[0] == "OK" && fields.Length > answerFields)
                return fields.Skip(1).ToArray();
            // An ERR reply reports the device's code and text joined with spaces. Any other reply,
            // including an OK with too few fields, is quoted whole.
            throw new MessageException(string.Format("Pegas FM06 odmietol príkaz {0}: {1}", command, fields[0] == "ERR" ? string.Join(" ", fields.Skip(1)) : "neúplná odpoveď " + answer));
        }

        static string Field(object value)
        {
            // Decimals keep up to four places without trailing zeros (2.50 becomes 2.5, 1.23456
            // becomes 1.2346). DateTimes use DateFormat, everything else goes through the
            // invariant Convert.ToString, and null becomes an empty field.
            string s = value is decimal ? ((decimal)value).ToString("0.####", Inv) : value is DateTime ? ((DateTime)value).ToString(DateFormat, Inv) : Convert.ToString(value, Inv);
            // A value cannot add fields or end the command line early, because semicolons become
            // commas and line breaks become spaces.
            return (s ?? "").Replace(';', ',').Replace('\r', ' ').Replace('\n', ' ');
        }

        static DateTime ParseDate(string s)
        {
            // Throws FormatException if the device replies in any other layout.
            return DateTime.ParseExact(s, DateFormat, Inv);
        }

        /// <summary>
        /// Otvorí doklad, pošle jeho obsah a zatvorí ho; ak niečo zlyhá, otvorený doklad zruší.
        /// Vráti polia odpovede na CLOSE (číslo dokladu, dátum).
        /// </summary>
        string[] Document(PegasSaleMode mode, Action body)
        {
            // OPEN is sent outside the try, so if it fails no CANCEL follows, because no document
            // was opened.
            Send(0, false, "OPEN", (int)mode, Config.HeaderBitmapId, Config.TrailerBitmapId);
            try
            {
                body();
                // CLOSE must return at least the document number and the date.
                return Send(2, true, "CLOSE");
            }
            catch
            {
                // A failing CANCEL is only reported, so the rethrow below still carries the
                // original error.
                try { Send(0, false, "CANCEL"); }
                catch (Exception ex) { GlobalGalviren.HandleException(ex, false); }
                throw;
            }
        }

        void PrintNonFiscal(IEnumerable<TextItem> lines)
        {
            Document(PegasSaleMode.NoFiscal, () =>
            {
                foreach (var l in lines)
                    Send(0, false, "TEXT", l.TextFontAtt.FontAttDefNo, l.Text);
            });
        }

        static IEnumerable<TextItem> SplitLines(string text, FontAttribute font)
        {
            // Splits on LF and trims a trailing CR from each piece, so CR LF and LF text give the
            // same lines; null text gives one empty line.
            return (text ?? "").Split('\n').Select(x => new TextItem(x.TrimEnd('\r'), font));
        }

        #endregion

        #region ICash

        public int CashNo { get; set; }

        public bool PortOpen
        {
            get { return serialPort != null && serialPort.IsOpen; }
            set
            {
                if (!value)
                {
                    if (serialPort != null) serialPort.ClosePort();
                    return;
                }
                // Goes through the getter, so the port is created first if needed.
                try { SerialPort.OpenPort(); }
                catch (Exception ex)
                {
                    throw new MessageException(string.Format("Port {0} pre Pegas FM06 sa nepodarilo otvoriť: {1}", SerialPort.PortName, ex.Message), ex);
                }
            }
        }

        public event ShowProgressEventHandler ShowProgress;

        void ShowProgressMethod(int progress)
        {
            if (ShowProgress != null) ShowProgress(progress);
        }

        /// <summary>
        /// Overí spojenie a verziu; otvorený doklad z prerušenej úlohy zruší. Rozdiel času v rozsahu automatickej
        /// korekcie opraví, väčší ako tolerancia a nepotvrdená požiadavka na kontrolu sú varovania (predaj nie je pripravený).
        /// </summary>
        public bool TestDevice()
        {
            // The VERSION reply fields, joined with spaces.
            ProtocolAndFirmwareVersion = string.Join(" ", Send(1, false, "VERSION"));
            // STATUS fields after OK: 0 is device time, 1 is out of paper, 2 is inspection
            // request, 3 is open document; all four are required.
            var st = Send(4, false, "STATUS");
            // Cancels a document that is still open before any other check.
            if (st[3] == "1")
                Send(0, false, "CANCEL");
            DateTime deviceTime;
            // If the device time does not parse, the time check is skipped without a message.
            if (Config.CheckDateTime && DateTime.TryParseExact(st[0], DateFormat, Inv, DateTimeStyles.None, out deviceTime))
            {
                double diff = Math.Abs((deviceTime - DateTime.Now).TotalMinutes);
                // With auto-correction between 1 and 10 minutes and a tolerance of 5, a 3-minute
                // difference resets the clock, 15 minutes throws a warning, and 0.5 minutes does
                // nothing.
                if (Config.TimeAutoCorrection && diff >= Config.TimeAutoCorrectionMin && diff <= Config.TimeAutoCorrectionMax)
                    SetTime(DateTime.Now);
                else if (diff > Config.CheckDateTimeTolerance)
                    throw new MessageException(string.Format("Čas vo fiškálnej tlačiarni ({0}) sa líši od času počítača o {1:0} min.", st[0], diff), TraceEventType.Warning);
            }
            // Checked after the time handling, so a clock correction has already been sent when
            // this warning is thrown.
            if (st[2] == "1")
                throw new MessageException("Pegas FM06 žiada potvrdiť požiadavku na kontrolu.", TraceEventType.Warning);
            return true;
        }

        public bool TestPrinter()
        {
            // STATUS field 1 is the paper flag.
            if (Send(4, false, "STATUS")[1] == "1")
                throw new MessageException("V tlačiarni Pegas FM06 došiel papier.");
            return true;
        }

        /// <summary>
        /// Fiškálny doklad (položky, zľavy, texty, platidlá), alebo text dokladu ako nefiškálny doklad, keď je účtenka
        /// nefiškálna alebo je zvolený nefiškálny mód predaja.
        /// </summary>
        public bool SendBill(Bill bill)
        {
            if (bill == null) return false;
            if (bill.NonFiscal || Config.SaleMode == PegasSaleMode.NoFiscal)
            {
                var lines = NonFiscalLines(bill);
                // Prints the text CountOfCopies + 1 times, each as a separate non-fiscal document:
                // 2 copies give 3 prints, and null gives 1.
                for (int i = 0; i <= (bill.CountOfCopies ?? 0); i++)
                    PrintNonFiscal(lines);
                return true;
            }
            // Payments are computed before OPEN, so a payment mismatch throws before any document
            // is opened on the device.
            var payments = Payments(bill);
            var closed = Document(PegasSaleMode.Fiscal, () =>
            {
                var atEnd = new Dictionary<decimal, decimal>();
                var items = bill.BillItems.Where(x => x != null).ToList();
                // Texty za <suma/> sa tlačia až za súčtom a platidlami.
                var footer = new List<BillItem>();
                bool afterTotal = false;
                for (int i = 0; i < items.Count; i++)
                {
                    // Once a TotalSumar item appears, afterTotal stays true. From then on every
                    // non-Normal item, including the TotalSumar item itself, is held for the
                    // footer, while Normal items are still sent in order.
                    afterTotal |= items[i].ItemType == ItemType.TotalSumar;
                    if (afterTotal && items[i].ItemType != ItemType.Normal)
                        footer.Add(items[i]);
                    else
                        SendItem(items[i], atEnd);
                    // Progress runs from 10 to 85 with integer division: 4 items report 28, 47, 66
                    // and 85.
                    ShowProgressMethod(10 + 75 * (i + 1) / items.Count);
                }
                // Discounts collected per VAT rate under DiscountPrintAtEnd are sent after all
                // items as negated amounts; rates that sum to zero are skipped.
                foreach (var d in atEnd.Where(x => x.Value != 0))
                    Send(0, false, "DISCOUNT", Config.DiscountText.Trim(), -d.Value, d.Key);
                foreach (var p in payments)
                    Send(0, false, "PAY", (int)p.MediumOfPayment, p.PaymentValue);
                // Footer items are not Normal, so SendItem prints them as text and never touches
                // atEnd.
                footer.ForEach(x => SendItem(x, atEnd));
            });
            // int.Parse and ParseDate throw if CLOSE returns a malformed number or date, even
            // though the document is already closed.
            bill.NewBillNo = int.Parse(closed[0], Inv);
            bill.NewBillSaleDate = ParseDate(closed[1]);
            // Copies are the larger of the bill's count and, for PaperPayment bills only,
            // AutoInvoicePaperCopy; for example, a count of 1 and a setting of 2 give 2 COPY
            // commands.
            int copies = Math.Max(bill.CountOfCopies ?? 0, bill.BillType == BillType.PaperPayment ? Config.AutoInvoicePaperCopy : 0);
            for (int i = 0; i < copies; i++)
                CopyLastBill();
            // Opens the drawer only when the nullable flag is explicitly true.
            if (bill.AutoOpenDrawer == true)
                OpenCashDrawer();
            return true;
        }

        /// <summary>
        /// Platidlá pre doklad (bez vydávku). Rozdiel oproti sume dokladu je zakázaný (DeniedTotalPriceWithPaymentsDiff2),
        /// inak sa chýbajúca suma doplní v hotovosti.
        /// </summary>
        List<Bill.Payment> Payments(Bill bill)
        {
            decimal total = bill.TotalInfo.Total ?? 0;
            var list = bill.Payments.Where(x => x.MediumOfPayment != MediumOfPayment.None && x.MediumOfPayment != MediumOfPayment.CashBack).ToList();
            // CashBack is excluded from the list and subtracted from the paid sum: 50 in cash plus
            // 10 cashback gives a paid sum of 40.
            decimal paid = list.Sum(x => x.PaymentValue) - bill.Payments.Where(x => x.MediumOfPayment == MediumOfPayment.CashBack).Sum(x => x.PaymentValue);
            // The mismatch check applies only when at least one payment is listed; a bill with
            // none gets its full total as cash below.
            if (list.Count > 0 && paid != total && Config.DeniedTotalPriceWithPaymentsDiff2)
                throw new MessageException(string.Format(Inv, "Platidlá ({0:0.00}) nezodpovedajú sume dokladu ({1:0.00}).", paid, total));
            // An underpayment is filled with cash: a total of 12.40 with a 10 card payment adds
            // 2.40 in cash. An overpayment is sent unchanged.
            if (total > paid)
                list.Add(new Bill.Payment(MediumOfPayment.Cash, total - paid, bill.CurrencySymbol));
            return list;
        }

        void SendItem(BillItem item, Dictionary<decimal, decimal> atEnd)
        {
            // Text and separator items print as TEXT with the item's font number; every other
            // non-Normal type is skipped.
            switch (item.ItemType)
            {
                case ItemType.TextItem:
                    Send(0, false, "TEXT", (int)item.Font, item.Name);
                    return;
                case ItemType.SeparatorItem:
                    Send(0, false, "TEXT", (int)item.Font, new string('-', LineLength));
                    return;
                case ItemType.Normal:
                    break;
                default:
                    return;
            }
            decimal q = item.Quantity ?? 1, vat = item.Dph?.Value ?? 0, d = item.DiscountValue;
            bool code = Config.PrintCodeGoods && !string.IsNullOrEmpty(item.Code);
            // With PrintCodeAlone the code goes on its own TEXT line before the item; otherwise it
            // is appended to the item name.
            if (code && Config.PrintCodeAlone)
                Send(0, false, "TEXT", 0, item.Code);
            bool discountLine = d != 0 && Config.SendDiscountItem && !Config.SendDiscountItemAsText;
            // With a separate DISCOUNT line the item is sent at its Price and the discount
            // follows; otherwise it is sent at TotalPrice. The unit price is amount divided by
            // quantity, rounded to four places: 10 over 3 gives 3.3333. A zero quantity gives 0.
            decimal amount = discountLine ? (item.Price ?? 0) : item.TotalPrice;
            Send(0, false, "ITEM", (item.Name ?? "") + (code && !Config.PrintCodeAlone ? " " + item.Code : ""), q, q != 0 ? Math.Round(amount / q, 4) : 0m, vat);
            if (d == 0 || !Config.SendDiscountItem)
                return;
            string text = Config.DiscountText.Trim();
            if (Config.DiscountShowPercentage)
                text += " " + (item.DiscountPercent ?? (item.Price != 0 ? Math.Round(Math.Abs(d / item.Price.Value) * 100, 2) : 0)).ToString("0.##", Inv) + "%";
            if (Config.SendDiscountItemAsText)
                Send(0, false, "TEXT", 0, text + " " + (-d).ToString("0.00", Inv));
            else if (Config.DiscountPrintAtEnd)
                atEnd[vat] = (atEnd.ContainsKey(vat) ? atEnd[vat] : 0) + d;
            else
                Send(0, false, "DISCOUNT", text, -d, vat);
        }

        /// <summary>
        /// Riadky nefiškálneho dokladu s hlavičkou a pätou z nastavení; doklad s cenami má v každom treťom riadku NotValidPaperText.
        /// </summary>
        List<TextItem> NonFiscalLines(Bill bill)
        {
            var settings = new Bill.DefaultBillFormatSettings(bill.TotalInfo)
            {
                AdditionalNonFiscalBanner = Config.NonFiscalDocumentBanner, AdditionalNonFiscalFooter = Config.NonFiscalDocumentFoot,
                NormalLineLength = LineLength, AltLineLength = LineLength, SendDiscount = Config.SendDiscountItem,
                SendDiscountAsText = Config.SendDiscountItemAsText, DiscountShowPercentage = Config.DiscountShowPercentage,
                DiscountItemText = Config.DiscountText, PrintCode = Config.PrintCodeGoods, PrintCodeAlone = Config.PrintCodeAlone
            };
            var lines = bill.ToStringList(settings).SelectMany(x => SplitLines(x.Text, x.TextFontAtt)).ToList();
            // The marker is added only when the bill has at least one Normal item.
            if (Config.PrintNotValidPaper && bill.BillItems.Any(x => x != null && x.ItemType == ItemType.Normal))
                for (int i = 2; i <= lines.Count; i += 3)
                    lines.Insert(i, new TextItem(ConfigPegasFM06.NotValidPaperText));
            return lines;
        }

        public bool OpenCashDrawer()
        {
            Send(0, false, "DRAWER", (int)Config.DrawerConnectionType);
            return true;
        }

        public bool XReport()
        {
            Send(0, true, "XREPORT", (int)Config.ReportType);
            return true;
        }

        /// <summary>
        /// Denná uzávierka; pri kontrole žurnálu hlási varovanie, keď voľného miesta je menej ako nastavená hranica.
        /// </summary>
        public DayReportInfo DayReport()
        {
            // ZREPORT must return the report number and the closed day.
            var r = Send(2, true, "ZREPORT", (int)Config.ReportType);
            var info = new DayReportInfo { ReportPrinted = true, ReportNo = int.Parse(r[0], Inv), ClosedDay = ParseDate(r[1]), PrintDateTime = DateTime.Now, ReportInfoType = TraceEventType.Information };
            if (Config.ControlFreeJournal)
            {
                try
                {
                    info.JournalStateInfo = GetJournalMemoryState();
                    // A missing percentage counts as 100, so only reported values can trigger the
                    // warning: text 30 and binary 8 with a tolerance of 10 give a warning.
                    if (Math.Min(info.JournalStateInfo.TextMemoryState ?? 100, info.JournalStateInfo.BinaryMemoryState ?? 100) < Config.ControlFreeJournalTolerance)
                    {
                        info.ReportInfoType = TraceEventType.Warning;
                        info.RerortInfoText = info.JournalStateInfo.Message;
                    }
                }
                catch (Exception ex)
                {
                    // A failed journal query becomes a warning on the result; the report has
                    // already been printed.
                    info.ReportInfoType = TraceEventType.Warning;
                    info.RerortInfoText = ex.Message;
                }
            }
            return info;
        }

        public MonthReportInfo MonthReport() { throw new MessageException(Resources.NotSupportedCommand); }

        public int GetLastBillNo()
        {
            return int.Parse(Send(1, false, "LASTBILL")[0], Inv);
        }

        public bool IsDrawerOpened() { throw new MessageException(Resources.NotSupportedCommand); }

        public bool CopyLastBill()
        {
            Send(0, true, "COPY");
            return true;
        }

        public bool SetTime(DateTime dateTime)
        {
            // Field formats the time with DateFormat.
            Send(0, false, "TIME", dateTime);
            return true;
        }

        public bool CopyLastDayReport() { throw new MessageException(Resources.NotSupportedCommand); }

        public bool CopyLastMonthReport() { throw new MessageException(Resources.NotSupportedCommand); }

        public bool PrintFreeText(string text)
        {
            PrintNonFiscal(SplitLines(text, null).ToList());
            return true;
        }

        /// <summary>
        /// Nefiškálny doklad s textom v každom formáte písma (číslo pred textom je číslo formátu).
        /// </summary>
        public void PrintTextFormats()
        {
            PrintNonFiscal(new[] { new TextItem(Resources.CashPrinter_FontFormatsTitle) }
                .Concat(FontAttribute.GetTemplateList(false, false).Select(f => new TextItem(f.FontAttDefNo + ". " + Resources.CashPrinter_FontFormatsNonFiscalText, f)))
                .Concat(new[] { new TextItem(Resources.CashPrinter_FontFormatsDesc) }).ToList());
        }

        /// <summary>
        /// Displej zariadenia (2 riadky po DisplayLineLength znakov, lineárne pozície od 1), pri externom displeji
        /// zariadenia s kódmi ExternDisplayCodes.
        /// </summary>
        void Display(Action<ICash> external, string command, params object[] args)
        {
            // With an external display, the action runs on the other device through
            // CashPrinter.WithExternalDislay with ExternDisplayCodes, and this device's command is
            // not sent.
            if (Config.ExternalDislay)
                CashPrinter.CashPrinter.WithExternalDislay(Config.ExternDisplayCodes, external);
            else
                Send(0, false, command, args);
        }

        public void DisplayRunDemo()
        {
            int n = Config.DisplayLineLength;
            Display(c => c.DisplayRunDemo(), "DISPLAY", 1, (Config.DisplayDemoTextLine1 ?? "").PadRight(n).Substring(0, n) + Config.DisplayDemoTextLine2);
        }

        /// <summary>
        /// Text na pozíciu; zvyšok riadku, na ktorom text končí, sa vyplní medzerami.
        /// </summary>
        public void DisplayText(int position, string text) { Display(c => c.DisplayText(position, text), "DISPLAY", position, Galviren.Classes.Device.Display.Display.PadToLineEnd(text ?? "", position, Config.DisplayLineLength)); }

        public void DisplayClear() { Display(c => c.DisplayClear(), "DISPLAYCLEAR"); }

        public void DisplayData(DisplayData data) { Display(c => c.DisplayData(data), "DISPLAY", 1, data.GetText(2, Config.DisplayLineLength)); }

        public CommandReturnInfo CashIn(decimal val, string text, MediumOfPayment? mop) { return CashMove("CASHIN", val, text, mop); }

        public CommandReturnInfo CashOut(decimal val, string text, MediumOfPayment? mop) { return CashMove("CASHOUT", val, text, mop); }

        CommandReturnInfo CashMove(string command, decimal val, string text, MediumOfPayment? mop)
        {
            // A null payment medium is sent as Cash; the reply must contain the document number
            // and date.
            var r = Send(2, true, command, val, (int)(mop ?? MediumOfPayment.Cash), text);
            return new CommandReturnInfo { DocumentNo = int.Parse(r[0], Inv), DocumentDate = ParseDate(r[1]) };
        }

        /// <summary>
        /// Voľné miesto v pamäti žurnálu v percentách (textová a dátová časť).
        /// </summary>
        public JournalStateInfo GetJournalMemoryState()
        {
            var r = Send(2, false, "JOURNAL");
            int text = int.Parse(r[0], Inv), binary = int.Parse(r[1], Inv);
            return new JournalStateInfo { TextMemoryState = text, BinaryMemoryState = binary, Message = string.Format("Voľné miesto v pamäti žurnálu: textová časť {0} %, dátová časť {1} %.", text, binary) };
        }

        public void ExportJournalToExternDevice() { throw new MessageException(Resources.NotSupportedCommand); }

        public void PrintIntervalReport(IntervalReport report)
        {
            // Date ranges are sent as D with day.month.year values, number ranges as C; Detail is
            // sent as 1 or 0.
            if (report.StartEndIsDate)
                Send(0, true, "INTERVAL", "D", report.StartDate.ToString("dd.MM.yyyy", Inv), report.EndDate.ToString("dd.MM.yyyy", Inv), report.Detail ? 1 : 0);
            else
                Send(0, true, "INTERVAL", "C", report.StartNo, report.EndNo, report.Detail ? 1 : 0);
        }

        public void AffirmCurrentInspectionRequest()
        {
            Send(0, false, "INSPECTION");
        }

        /// <summary>
        /// Pegas nemá tréningový mód; doklady sa neúčtujú v nefiškálnom móde predaja.
        /// </summary>
        public bool GetTestModeState()
        {
            // Reports test mode whenever the sale mode is non-fiscal.
            return Config.SaleMode == PegasSaleMode.NoFiscal;
        }

        public bool CheckPortIdentity(PortChangeEventArgs e)
        {
            return Config.Port == e.COMPortNo;
        }

        public void Dispose()
        {
            // Closes the port only if one was ever created.
            if (serialPort != null)
                serialPort.ClosePort(false);
        }

        #endregion
    }
}
