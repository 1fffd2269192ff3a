/*
 * Drives a fiscal module through a line-based request and reply protocol and builds the
 * cash-register interface on top of it. Every command goes through Send, which uses the read
 * timeout, or Print, whose timeout grows with the number of items, into Request. Request opens the
 * port on first use, writes one line, reads one reply line and throws on a wrong echo or a
 * non-zero code. Device data is cached in info and the print settings are sent once, as recorded
 * in printConfigSent. Dispose clears both and replaces the port object. A fiscal bill is sent in a
 * fixed order, and any failure after the receipt opens cancels it before the error is rethrown.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Galviren.Properties;

namespace Galviren.Classes.Device.Elfp
{
    /// <summary>
    /// Fiškálny modul EFox (DeviceType.TelbetecFP). Každá požiadavka je jeden riadok
    /// "PRÍKAZ\tREQ\tparam...\n" (cp1250) a odpoveď jeden riadok "PRÍKAZ\tRES\tkód\tdáta..."; kód 0 je úspech,
    /// inak je prvý údaj text chyby. Riadky prenáša ElfpSerialPort (USB, TCP alebo rámce RS232).
    /// Príkazy: GETDEVINFO (sériové číslo, protokol, firmware, typ tlačiarne, znakov na riadok), GETSTATUS (papier, zásuvka,
    /// tréning, kontrola), GET/SETDATETIME, GET/SETPAYREG, SETTRAINING, SETPRINTCFG, SETFORMATS; doklad OPENRECEIPT,
    /// SALEITEM;názov;množstvo;jednotka;cena;suma;dph, DISCOUNT;suma;text;dph, TEXT, PAYMENT;platidlo;suma, CLOSERECEIPT
    /// (číslo;čas), CANCELRECEIPT; OPENTEXT/CLOSETEXT; XREPORT, ZREPORT, COPYLASTBILL, OPENDRAWER, GETLASTBILL, DISPLAY,
    /// DISPLAYCLEAR, GETJOURNAL, EXPORTJOURNAL, INTERVALREPORT, CASHIN, CASHOUT, CONFIRMINSPECTION, PRINTTEXTFORMATS.
    /// </summary>
    [ComVisible(false)]
    public class Elfp : ICash
    {
        /// <summary>
        /// Encoding of each request line before it is written to the port.
        /// </summary>
        static readonly Encoding Cp1250 = Encoding.GetEncoding(1250);
        /// <summary>
        /// Day.month.year with 24-hour time, used both to send dates and to parse them from
        /// replies.
        /// </summary>
        const string DateFormat = "dd.MM.yyyy HH:mm:ss";

        /// <summary>
        /// Cached GETDEVINFO result; it is null until first read and again after Dispose.
        /// </summary>
        EFoxInfo info;
        /// <summary>
        /// Set by SendPrintConfig and cleared by Dispose, so the print settings go out once per
        /// connection.
        /// </summary>
        bool printConfigSent;

        public Elfp(ConfigFPTelbetec config)
        {
            Config = config;
            Comm = new ElfpSerialPort(config);
        }

        public ConfigFPTelbetec Config { get; private set; }
        internal ElfpSerialPort Comm { get; private set; }

        public string ProtocolAndFirmwareVersion
        {
            // Reads the device info if it is not cached yet; for protocol 50 and firmware f the
            // result is "50 (f)".
            get { return string.Format("{0} ({1})", Info.Protocol, Info.Firmware); }
        }

        /// <summary>
        /// Protokol 50 (firmware od 3.078): platidlá, evidencia platidiel a výber hotovosti.
        /// </summary>
        public bool IsProtocol50
        {
            // Every higher protocol number also counts; the first use may send GETDEVINFO.
            get { return Info.Protocol >= 50; }
        }

        public bool PaymentsRegistration
        {
            // Reading is not gated by protocol, unlike the setter; the first data field must be
            // exactly 1 for true.
            get { return Send("GETPAYREG")[0] == "1"; }
            set
            {
                if (!IsProtocol50)
                    throw new MessageException(Resources.NotSupportedCommand, TraceEventType.Warning);
                Send("SETPAYREG", value);
            }
        }

        public void SetTrainingState(bool training)
        {
            Send("SETTRAINING", training);
        }

        public string GetSerialNumber()
        {
            return ReadInfo().Serial;
        }

        public void PrintTextFormats()
        {
            Print(0, "PRINTTEXTFORMATS");
        }

        #region Communication

        class EFoxInfo
        {
            public string Serial, Firmware;
            public int Protocol, LineLength;
            public PrinterMechanicType Mechanic;
        }

        /// <summary>
        /// Lazy: the first access sends GETDEVINFO, and ReadInfo stores the result in info.
        /// </summary>
        EFoxInfo Info
        {
            get { return info ?? ReadInfo(); }
        }

        EFoxInfo ReadInfo()
        {
            var r = Send("GETDEVINFO");
            // Fields in reply order are serial, protocol, firmware, printer mechanism and
            // characters per line; numbers that fail to parse become 0.
            return info = new EFoxInfo { Serial = r[0], Protocol = ToInt(r[1]), Firmware = r[2], Mechanic = (PrinterMechanicType)ToInt(r[3]), LineLength = ToInt(r[4]) };
        }

        bool IsTermo
        {
            // This reads the field, not Info, because Send calls IsTermo and Info would call Send
            // again, recursing while nothing is cached. A configured mechanism other than None
            // wins; otherwise the cached device value applies, and before the first GETDEVINFO the
            // dot-printer timeouts are used.
            get { return (Config.PrinterMechanicType2 != PrinterMechanicType.None ? Config.PrinterMechanicType2 : info == null ? PrinterMechanicType.DotPrinter : info.Mechanic) == PrinterMechanicType.TermoPrinter; }
        }

        string[] Send(string command, params object[] args)
        {
            return Request(IsTermo ? Config.TermoReadTimeout : Config.DotReadTimeout, command, args);
        }

        /// <summary>
        /// Príkaz, ktorý tlačí: čaká sa čas na tlač a čas na každú položku.
        /// </summary>
        string[] Print(int items, string command, params object[] args)
        {
            // Example: with a base of 5000 ms and 200 ms per item, a receipt of 10 items waits up
            // to 7000 ms; commands without items pass 0 and get only the base.
            int timeout = IsTermo ? Config.TermoReadTimeoutForPrint + items * Config.TermoReadTimeoutPerItem
                : Config.DotReadTimeoutForPrint + items * Config.DotReadTimeoutPerItem;
            return Request(timeout, command, args);
        }

        string[] Request(int timeout, string command, object[] args)
        {
            // Line shape: the command, REQ, then each argument, all tab-separated and ending in a
            // newline; Send("PAYMENT", 2, 15.5m) gives the fields PAYMENT, REQ, 2 and 15.5.
            var line = new StringBuilder(command).Append("\tREQ");
            foreach (object arg in args)
                line.Append('\t').Append(Format(arg));
            byte[] bytes = Cp1250.GetBytes(line.Append('\n').ToString());

            // The timeout is set before every command because normal commands, printing commands
            // and the journal export each use their own value.
            Comm.ReadTimeout = timeout;
            // Opened lazily, so the first command after construction or Dispose opens the
            // connection.
            if (!Comm.IsOpen)
                Comm.Open();
            // Stale bytes from an earlier late reply are dropped so they cannot be read as the
            // answer to this command.
            Comm.DiscardInBuffer();
            Comm.Write(bytes, 0, bytes.Length);
            string reply = Comm.ReadLine();

            // A null reply counts as empty and fails the check below; a trailing CR is stripped
            // before splitting.
            string[] f = (reply ?? "").TrimEnd('\r').Split('\t');
            // Only the echoed command and the code field are checked, and at least command, marker
            // and code must be present.
            if (f.Length < 3 || f[0] != command)
                throw new ElfpCommunicationException(string.Format("EFox neodpovedal správne na príkaz {0}: '{1}'.", command, reply), TraceEventType.Error);
            // For a non-zero code the fourth field, if present, is the device's error text, and
            // the code is kept in ErrorCode (0 if it is not numeric).
            if (f[2] != "0")
                throw new ElfpCommunicationException(string.Format("EFox: {0} (chyba {1}).", f.Length > 3 ? f[3] : command, f[2]), TraceEventType.Error) { ErrorCode = ToInt(f[2]) };
            // Callers get only the data after the code: a reply of GETLASTBILL, RES, 0, 123 yields
            // ["123"], and success with no data yields an empty array.
            return f.Skip(3).ToArray();
        }

        static string Format(object arg)
        {
            // Null sends an empty field and bools go as 1 or 0; dates and decimals use the
            // invariant culture, so the decimal separator is a dot.
            if (arg == null) return "";
            if (arg is bool) return (bool)arg ? "1" : "0";
            if (arg is DateTime) return ((DateTime)arg).ToString(DateFormat, CultureInfo.InvariantCulture);
            if (arg is decimal) return ((decimal)arg).ToString(CultureInfo.InvariantCulture);
            // Other values are turned into text with tab, CR and LF replaced by spaces, so a value
            // can neither split a field nor end the line early.
            return arg.ToString().Replace('\t', ' ').Replace('\r', ' ').Replace('\n', ' ');
        }

        static int ToInt(string s)
        {
            int i;
            // Anything that is not a plain integer becomes 0 instead of throwing.
            return int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out i) ? i : 0;
        }

        static DateTime ToDate(string s)
        {
            DateTime d;
            // An unparseable date yields the computer's current time instead of an exception.
            return DateTime.TryParseExact(s, DateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out d) ? d : DateTime.Now;
        }

        /// <summary>
        /// Stav: došiel papier, otvorená zásuvka, tréningový mód, požiadavka na potvrdenie kontroly.
        /// </summary>
        bool[] Status()
        {
            // Index 0 is read by TestPrinter, 1 by IsDrawerOpened, 2 by the training checks and 3
            // by TestPrinter; a flag is true only when its field is exactly 1.
            return Send("GETSTATUS").Select(x => x == "1").ToArray();
        }

        /// <summary>
        /// Nastavenia tlače z konfigurácie (profil, logá, čiarový kód, formáty častí dokladu) sa pošlú
        /// raz po pripojení.
        /// </summary>
        void SendPrintConfig()
        {
            // Enum settings are cast to int so that Format sends their numbers, not their names.
            Send("SETPRINTCFG", Config.FormatProfileNo, Config.PrintDashLineAtTop, Config.HeaderBitmapId, Config.TrailerBitmapId,
                Config.BarCodePrint, (int)Config.BarCodeType, Config.BarCodeHeight, (int)Config.BarCodeWidthType, (int)Config.BarCodeStringPosition);
            Send("SETFORMATS", Config.BillItemFormats.Select(x => string.Format("{0},{1},{2}", (int)x.Destination, x.LineNo, x.TextNo)).ToArray());
            // Set only after both commands succeed; if either throws, the flag stays false and the
            // next TestDevice tries again.
            printConfigSent = true;
        }

        void CheckDateTime()
        {
            DateTime device = ToDate(Send("GETDATETIME")[0]);
            // Absolute difference in minutes, so a device clock that runs fast and one that runs
            // slow are treated alike.
            double diff = Math.Abs((device - DateTime.Now).TotalMinutes);
            // Automatic correction covers only the band from min to max. With min 1, max 60 and
            // tolerance 5, a clock 30 minutes off is corrected and one 90 minutes off throws. A
            // clock 3 minutes off passes whether or not correction is enabled.
            if (Config.TimeAutoCorrection && diff >= Config.TimeAutoCorrectionMin && diff <= Config.TimeAutoCorrectionMax)
            {
                SetTime(DateTime.Now);
                GlobalGalviren.ServerManager.LogAction(string.Format("Čas EFoxu ({0:dd.MM.yyyy HH:mm}) bol opravený na čas počítača.", device));
            }
            else if (diff > Config.CheckDateTimeTolerance)
            {
                throw new MessageException(string.Format("Čas EFoxu ({0:dd.MM.yyyy HH:mm}) sa líši od času počítača o {1:0} min. Nastavte čas.", device, diff), TraceEventType.Warning);
            }
        }

        /// <summary>
        /// Tender numbers on the device; cash and every medium not listed map to 1.
        /// </summary>
        static int TenderNo(MediumOfPayment mop)
        {
            switch (mop)
            {
                case MediumOfPayment.CreditCard: return 2;
                case MediumOfPayment.Cheque: return 3;
                case MediumOfPayment.EatTicket: return 4;
                case MediumOfPayment.Partial: return 5;
                default: return 1;
            }
        }

        #endregion

        #region Bill

        /// <summary>
        /// Platidlá dokladu; bez platidiel celá suma v hotovosti. Rozdiel sa dopĺňa hotovosťou, len ak to
        /// nastavenie dovolí; inak preplatok odmietne aplikácia a nedoplatok EFox pri uzavretí dokladu.
        /// </summary>
        List<KeyValuePair<int, decimal>> GetPayments(Bill bill, decimal total)
        {
            // None, cash-back and zero amounts are never sent as payments.
            var pays = bill.Payments.Where(x => x.MediumOfPayment != MediumOfPayment.None && x.MediumOfPayment != MediumOfPayment.CashBack && x.PaymentValue != 0)
                .Select(x => new KeyValuePair<int, decimal>(TenderNo(x.MediumOfPayment), x.PaymentValue)).ToList();
            // Cash-back lowers the amount counted as paid: card 30.00 with cash-back 10.00 counts
            // as 20.00.
            decimal paid = pays.Sum(x => x.Value) - bill.Payments.Where(x => x.MediumOfPayment == MediumOfPayment.CashBack).Sum(x => x.PaymentValue);
            // For a total of 20.00 with 15.00 paid by card, and filling allowed, the list becomes
            // card 15.00 plus cash 5.00. If the amount paid equals the total, or the difference is
            // on the side the setting does not handle, the list stays as it is.
            if (pays.Count == 0)
                pays.Add(new KeyValuePair<int, decimal>(1, total));
            else if (paid < total && !Config.DeniedTotalPriceWithPaymentsDiff2)
                pays.Add(new KeyValuePair<int, decimal>(1, total - paid));
            else if (paid > total && Config.DeniedTotalPriceWithPaymentsDiff2)
                throw new MessageException(string.Format("Platidlá ({0:0.00}) prevyšujú sumu dokladu ({1:0.00}).", paid, total), TraceEventType.Error);
            // Older protocols get a single cash payment of the summed amounts, so card 15.00 and
            // cash 5.00 become cash 20.00.
            if (!IsProtocol50)
                pays = new List<KeyValuePair<int, decimal>> { new KeyValuePair<int, decimal>(1, pays.Sum(x => x.Value)) };
            return pays;
        }

        void SendItem(BillItem item, Dictionary<decimal, decimal> discountsAtEnd)
        {
            // The quantity is made unsigned and re-signed from the price below; price and discount
            // carry the sign of the line, and a missing quantity counts as 1.
            decimal q = Math.Abs(item.Quantity ?? 1), price = item.Price ?? 0, d = item.DiscountValue, vat = item.Dph?.Value ?? 0;
            string name = item.Name ?? "";
            // The code goes either on its own TEXT line before the item or at the end of the name.
            if (Config.PrintCodeGoods && !string.IsNullOrEmpty(item.Code))
            {
                if (Config.PrintCodeAlone)
                    Send("TEXT", item.Code);
                else
                    name += " " + item.Code;
            }
            // True when the discount is sent as a separate DISCOUNT command, either right away or
            // at the end of the receipt.
            bool discountItem = d != 0 && Config.SendDiscountItem && !Config.SendDiscountItemAsText;
            // Otherwise the discount is folded into the item: amount is the discounted line total
            // and the unit price is worked out from it. For example, 3 × 1.00 with 0.50 off sends
            // amount 2.50 and unit 0.833, and a zero quantity gives unit 0.
            decimal amount = discountItem || d == 0 ? price : item.TotalPrice;
            decimal unit = discountItem || d == 0 ? Math.Abs(item.UnitPrice ?? 0) : q == 0 ? 0 : Math.Round(Math.Abs(amount) / q, 3, MidpointRounding.AwayFromZero);
            // A negative line is sent with a negative quantity, so a storno of 2 × 1.50 goes as -2
            // with amount -3.00.
            Send("SALEITEM", name, price < 0 ? -q : q, item.UnitText, unit, amount, vat);

            // Without SendDiscountItem the discount is already inside the amount, so nothing more
            // is sent.
            if (d == 0 || !Config.SendDiscountItem)
                return;
            string text = Config.DiscountText;
            // An explicit percentage wins; otherwise it is worked out from the amounts, so 0.30
            // off 3.00 shows as 10%.
            if (Config.DiscountShowPercentage && price != 0)
                text += string.Format(CultureInfo.InvariantCulture, " {0:0.##}%", item.DiscountPercent ?? Math.Round(Math.Abs(d / price) * 100, 2));
            // As text, the line shows the discount negated (0.30 prints as -0.30), and the item
            // amount already includes it. End-of-receipt discounts are summed per VAT rate, so
            // 0.30 and 0.50 at the same rate become one 0.80 discount.
            if (Config.SendDiscountItemAsText)
                Send("TEXT", string.Format(CultureInfo.InvariantCulture, "{0} {1:0.00}", text, -d));
            else if (Config.DiscountPrintAtEnd)
                discountsAtEnd[vat] = (discountsAtEnd.ContainsKey(vat) ? discountsAtEnd[vat] : 0) + d;
            else
                Send("DISCOUNT", d, text, vat);
        }

        void SendFiscalBill(Bill bill)
        {
            // Null lines are skipped here and in the loop; the payment total is the sum of the
            // discounted sale lines.
            var items = bill.BillItems.Where(x => x != null).ToList();
            var saleItems = items.Where(x => x.ItemType == ItemType.Normal).ToList();
            var pays = GetPayments(bill, saleItems.Sum(x => x.TotalPrice));
            bool training = Config.SaleMode == SaleMode.Training;
            // Training mode is switched only when the device's state differs from the sale mode.
            if (Status()[2] != training)
                SetTrainingState(training);

            // Opened before the try, so a failure up to this point does not send CANCELRECEIPT.
            Send("OPENRECEIPT", bill.DocumentIdent);
            try
            {
                var discountsAtEnd = new Dictionary<decimal, decimal>();
                var footer = new List<string>();
                bool afterTotal = false;
                int n = 0;
                foreach (var item in items)
                {
                    // Text and separator lines after a total line are held back and printed after
                    // the payments.
                    if (item.ItemType == ItemType.TotalSumar)
                        afterTotal = true;
                    else if (item.ItemType == ItemType.Normal)
                    {
                        SendItem(item, discountsAtEnd);
                        // Progress runs from 10 to 80 with integer division; four items report 27,
                        // 45, 62 and 80.
                        ShowProgress?.Invoke(10 + ++n * 70 / saleItems.Count);
                    }
                    else if (item.ItemType == ItemType.TextItem || item.ItemType == ItemType.SeparatorItem)
                    {
                        // A separator is a dash line as wide as the device line; other line types,
                        // such as logo lines, are not sent.
                        string text = item.ItemType == ItemType.TextItem ? item.Name ?? "" : new string('-', Info.LineLength);
                        if (afterTotal)
                            footer.Add(text);
                        else
                            Send("TEXT", text);
                    }
                }
                // End-of-receipt discounts follow all items, one per VAT rate, each with the plain
                // discount text.
                foreach (var d in discountsAtEnd)
                    Send("DISCOUNT", d.Value, Config.DiscountText, d.Key);

                // Ihličková tlačiareň pri dlhom doklade musí dotlačiť položky pred súčtom.
                if (!IsTermo && n > Config.DotSleepBeforeTotalItemsOverCount)
                    Thread.Sleep((n - Config.DotSleepBeforeTotalItemsOverCount) * Config.DotSleepBeforeTotalTimeoutForItem);
                // Before the payments, a dot printer with more items than the threshold pauses for
                // (items − threshold) × the per-item time; 25 items over a threshold of 20 at 300
                // ms wait 1.5 s.
                foreach (var p in pays)
                    Send("PAYMENT", p.Key, p.Value);
                foreach (var text in footer)
                    Send("TEXT", text);

                // The close waits according to the number of sale lines, and its reply gives the
                // bill number and time, which are stored on the bill.
                var r = Print(n, "CLOSERECEIPT");
                bill.NewBillNo = ToInt(r[0]);
                bill.NewBillSaleDate = ToDate(r[1]);
            }
            catch (Exception)
            {
                // Any error after opening tries to cancel the receipt, and then the original
                // exception propagates.
                CancelDocument();
                throw;
            }
        }

        /// <summary>
        /// Nefiškálny (textový) doklad: riadky dokladu s hlavičkou a pätou nefiškálneho dokladu; ak
        /// obsahuje ceny, každý tretí riadok je "NEPLATNÝ DOKLAD".
        /// </summary>
        void SendTextBill(Bill bill)
        {
            // The line width comes from the device, so this may send GETDEVINFO before the text
            // document is opened.
            var settings = new Bill.DefaultBillFormatSettings(bill.TotalInfo)
            {
                AdditionalNonFiscalBanner = Config.NonFiscalDocumentBanner,
                AdditionalNonFiscalFooter = Config.NonFiscalDocumentFoot,
                NormalLineLength = Info.LineLength,
                AltLineLength = Info.LineLength,
                SendDiscount = Config.SendDiscountItem,
                SendDiscountAsText = Config.SendDiscountItemAsText,
                DiscountShowPercentage = Config.DiscountShowPercentage,
                DiscountItemText = Config.DiscountText,
                PrintCode = Config.PrintCodeGoods,
                PrintCodeAlone = Config.PrintCodeAlone
            };
            // One formatted entry can span several lines, so CRs are dropped and the text is
            // split, giving each TEXT command a single line.
            var lines = bill.ToStringList(settings).SelectMany(x => (x.Text ?? "").Replace("\r", "").Split('\n')).ToList();
            // The marker applies only when the setting is on and the bill has at least one sale
            // line.
            bool notValid = Config.PrintNotValidPaper && bill.BillItems.Any(x => x != null && x.ItemType == ItemType.Normal);

            Send("OPENTEXT");
            try
            {
                for (int i = 0; i < lines.Count; i++)
                {
                    Send("TEXT", lines[i]);
                    // Inserted after the odd indexes, that is, after every second bill line.
                    if (notValid && i % 2 == 1)
                        Send("TEXT", ConfigFPTelbetec.NotValidPaperText);
                }
                // The close waits as it would for a receipt with one item per text line.
                Print(lines.Count, "CLOSETEXT");
            }
            catch (Exception)
            {
                CancelDocument();
                throw;
            }
        }

        void CancelDocument()
        {
            try
            {
                // An error while cancelling is reported but swallowed, so the caller sees the
                // error that caused the cancel.
                Send("CANCELRECEIPT");
            }
            catch (Exception ex)
            {
                GlobalGalviren.HandleException(ex, false);
            }
        }

        #endregion

        #region ICash

        public int CashNo { get; set; }

        public bool PortOpen
        {
            get { return Comm.IsOpen; }
            set
            {
                if (value)
                    Comm.Open();
                else
                    Comm.Close();
            }
        }

        public event ShowProgressEventHandler ShowProgress;

        public bool OpenCashDrawer()
        {
            Send("OPENDRAWER");
            return true;
        }

        public bool SendBill(Bill bill)
        {
            ShowProgress?.Invoke(10);
            // Non-fiscal bills and the no-fiscal sale mode print as text and skip both the copies
            // and the drawer.
            if (bill.NonFiscal || Config.SaleMode == SaleMode.NoFiscal)
            {
                SendTextBill(bill);
                return true;
            }
            SendFiscalBill(bill);
            ShowProgress?.Invoke(85);

            // Copies are the requested count plus the configured extra for paper-payment bills; 1
            // plus 1 reprints the last bill twice.
            int copies = (bill.CountOfCopies ?? 0) + (bill.BillType == BillType.PaperPayment ? Config.AutoInvoicePaperCopy : 0);
            for (int i = 0; i < copies; i++)
                CopyLastBill();
            // The flag is nullable, and only an explicit true opens the drawer.
            if (bill.AutoOpenDrawer == true)
                OpenCashDrawer();
            return true;
        }

        public bool XReport()
        {
            Print(0, "XREPORT");
            return true;
        }

        /// <summary>
        /// Denná uzávierka; potom sa žurnál presunie na SD kartu, alebo sa skontroluje jeho voľné miesto.
        /// Chyba po vytlačení uzávierky sa vráti ako upozornenie.
        /// </summary>
        public DayReportInfo DayReport()
        {
            var r = Print(0, "ZREPORT");
            // ReportPrinted stays true once ZREPORT has returned; later problems do not undo it.
            var report = new DayReportInfo { ReportPrinted = true, ReportNo = ToInt(r[0]), ClosedDay = ToDate(r[1]), PrintDateTime = DateTime.Now };
            try
            {
                // Export and the free-space check exclude each other, and export takes precedence.
                if (Config.AutoExportJournlaToSDMemory)
                    ExportJournalToExternDevice();
                else if (Config.ControlFreeJournal)
                {
                    report.JournalStateInfo = GetJournalMemoryState();
                    // Warns when the free percentage of the text part falls below the tolerance,
                    // for example 8 against 10.
                    if (report.JournalStateInfo.TextMemoryState < Config.ControlFreeJournalTolerance)
                    {
                        report.ReportInfoType = TraceEventType.Warning;
                        report.RerortInfoText = "Pamäť žurnálu sa zapĺňa. " + report.JournalStateInfo.Message;
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors from the export or the check become a warning on the report instead of an
                // exception.
                report.ReportInfoType = TraceEventType.Warning;
                report.RerortInfoText = ex.Message;
            }
            return report;
        }

        public MonthReportInfo MonthReport()
        {
            throw new MessageException(Resources.NotSupportedCommand);
        }

        /// <summary>
        /// Spojenie a údaje zariadenia, nastavenia tlače (raz) a čas zariadenia.
        /// </summary>
        public bool TestDevice()
        {
            // Always refreshes the cached info, even when it was already read.
            ReadInfo();
            // The print settings go out only once per connection.
            if (!printConfigSent)
                SendPrintConfig();
            if (Config.CheckDateTime)
                CheckDateTime();
            return true;
        }

        public bool TestPrinter()
        {
            var status = Status();
            // A paper-out flag or an open inspection request stops the test with a warning; the
            // drawer and training flags are not checked.
            if (status[0])
                throw new MessageException("V EFoxe došiel papier.", TraceEventType.Warning);
            if (status[3])
                throw new MessageException("EFox žiada potvrdiť požiadavku na kontrolu.", TraceEventType.Warning);
            return true;
        }

        public int GetLastBillNo()
        {
            return ToInt(Send("GETLASTBILL")[0]);
        }

        public bool IsDrawerOpened()
        {
            return Status()[1];
        }

        public bool CopyLastBill()
        {
            Print(0, "COPYLASTBILL");
            return true;
        }

        public bool SetTime(DateTime dateTime)
        {
            Send("SETDATETIME", dateTime);
            return true;
        }

        public bool CopyLastDayReport()
        {
            throw new MessageException(Resources.NotSupportedCommand);
        }

        public bool CopyLastMonthReport()
        {
            throw new MessageException(Resources.NotSupportedCommand);
        }

        public bool PrintFreeText(string text)
        {
            throw new MessageException(Resources.NotSupportedCommand);
        }

        public void DisplayRunDemo()
        {
            DisplayClear();
            if (Config.DemoTextTime)
            {
                DisplayText(1, DateTime.Now.ToString("dd.MM.yyyy"));
                // The second display line starts at the line length plus one, so 21 for lines of
                // 20 characters.
                DisplayText(Config.DisplayLineLength + 1, DateTime.Now.ToString("HH:mm"));
            }
            else
            {
                DisplayText(1, Config.DisplayDemoTextLine1);
                DisplayText(Config.DisplayLineLength + 1, Config.DisplayDemoTextLine2);
            }
        }

        public void DisplayText(int position, string text)
        {
            Send("DISPLAY", Config.ExternDisplayCodes, position, text);
        }

        public void DisplayClear()
        {
            Send("DISPLAYCLEAR", Config.ExternDisplayCodes);
        }

        public CommandReturnInfo CashIn(decimal val, string text, MediumOfPayment? mop)
        {
            // A null medium means cash, tender 1.
            var r = Print(0, "CASHIN", val, text, TenderNo(mop ?? MediumOfPayment.Cash));
            return new CommandReturnInfo { DocumentNo = ToInt(r[0]), DocumentDate = ToDate(r[1]) };
        }

        public CommandReturnInfo CashOut(decimal val, string text, MediumOfPayment? mop)
        {
            // Unlike CashIn, cash-out requires protocol 50.
            if (!IsProtocol50)
                throw new MessageException(Resources.NotSupportedCommand, TraceEventType.Warning);
            var r = Print(0, "CASHOUT", val, text, TenderNo(mop ?? MediumOfPayment.Cash));
            return new CommandReturnInfo { DocumentNo = ToInt(r[0]), DocumentDate = ToDate(r[1]) };
        }

        public void DisplayData(DisplayData data)
        {
            // Null data leaves the display as it is.
            if (data != null)
                DisplayText(1, data.GetText(2, Config.DisplayLineLength));
        }

        public JournalStateInfo GetJournalMemoryState()
        {
            var r = Send("GETJOURNAL");
            int text = ToInt(r[0]), binary = ToInt(r[1]);
            return new JournalStateInfo { TextMemoryState = text, BinaryMemoryState = binary, Message = string.Format("Voľné miesto žurnálu: textová časť {0} %, binárna časť {1} %.", text, binary) };
        }

        public void ExportJournalToExternDevice()
        {
            // Uses its own journal timeout instead of the read or print timeouts.
            Request(Config.ReadTimeoutJournal, "EXPORTJOURNAL", new object[0]);
        }

        public void PrintIntervalReport(IntervalReport report)
        {
            // D selects a range of dates and C a range of numbers.
            if (report.StartEndIsDate)
                Print(0, "INTERVALREPORT", "D", report.StartDate.ToString("dd.MM.yyyy"), report.EndDate.ToString("dd.MM.yyyy"), report.Detail);
            else
                Print(0, "INTERVALREPORT", "C", report.StartNo, report.EndNo, report.Detail);
        }

        public void AffirmCurrentInspectionRequest()
        {
            Send("CONFIRMINSPECTION");
        }

        public bool GetTestModeState()
        {
            return Status()[2];
        }

        /// <summary>
        /// USB s automatickým portom: port EFoxu podľa mena; inak číslo portu (TCP nemá port).
        /// </summary>
        public bool CheckPortIdentity(PortChangeEventArgs e)
        {
            // A TCP connection has no COM port, so no port change ever matches it.
            if (Config.ConnType == ElfpConnType.TCPIP)
                return false;
            // Automatic USB matches by the lowercased friendly name of the port instead of by port
            // number.
            if (Config.ConnType == ElfpConnType.USB && Config.PortAuto)
                return GlobalGalviren.ToLowerOrEmpty(e.PortFriendlyName).Contains("efox");
            return Config.Port == e.COMPortNo;
        }

        /// <summary>
        /// Zatvorí port; nové spojenie (a pri automatickom porte nové hľadanie EFoxu) začne odznova.
        /// </summary>
        public void Dispose()
        {
            try
            {
                Comm.Close();
                Comm.ClosePort(false);
            }
            finally
            {
                // These run even if closing throws, so the next command opens a fresh port and
                // TestDevice reads the info again and resends the settings.
                Comm = new ElfpSerialPort(Config);
                info = null;
                printConfigSent = false;
            }
        }

        #endregion
    }
}
