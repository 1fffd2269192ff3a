/*
 * A driver for a FiskalPRO printer/terminal behind the ICash and ITerminal interfaces. Most public
 * operations go through Run, which wraps communication errors with their code and closes the port
 * afterwards. Inside, Exec sends one command via Send, reads the ';'-separated reply, checks the
 * trailing status and returns the remaining fields. SendBill may first charge the card through
 * LowPay, then opens a document, sends items, payments and footer, and ends it, cancelling the
 * open document if any step throws. One lazily created port instance is reused by every call.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using Galviren.Classes.ProcessingData;
using Galviren.Properties;

namespace Galviren.Classes.Device.FiskalPRO
{
    /// <summary>
    /// Fiškálna tlačiareň a platobný terminál FiskalPRO (ConfigFiskalPRO, aj pre PayFiskalPRO) cez FiskalPROSerialPort.
    /// Protokol Native: rámec 01 01 LEN DATA XOR; EPSON: ESC DATA CR LF a odpoveď jeden riadok.
    /// DATA príkazu: názov a polia oddelené ';' (cp1250). Odpoveď: polia oddelené ';', posledné pole je stavový bajt
    /// (06 = OK); chyba je len stavový bajt.
    ///   INFO -> verzia protokolu;výrobné číslo     STAV -> čas yyyyMMddHHmmss;testovací režim;zásuvka otvorená;posledná účtenka
    ///   DOKLAD;fiškálny;úhrada faktúry   POLOZKA;názov;množstvo;jednotka;cena spolu;dph   ZLAVA;text;suma;dph   TEXT;text
    ///   PLATBA;platidlo;suma;autorizačný kód   KONIEC -> číslo dokladu;čas   ZRUS (zruší otvorený doklad)   KOPIA
    ///   UZAVIERKA_X   UZAVIERKA_Z;typ -> číslo;čas   UZAVIERKA_I;D|C;od;do;podrobná   CAS;yyyyMMddHHmmss   ZASUVKA;pin
    ///   DISPLEJ;pozícia;text   DISPLEJ_ZMAZ   ZURNAL -> textový žurnál %;binárny žurnál %   VKLAD|VYBER;suma;text;platidlo -> číslo;čas
    ///   KONTROLA (potvrdí výzvu na kontrolu)
    ///   KARTA;PayMode;suma;uid;referencia -> 10 (platba prebieha), potom autorizačný kód;karta;značka;terminál;uid;12
    ///   alebo dôvod;0F (zamietnutá).
    /// </summary>
    [ComVisible(false)]
    public class FiskalPRODriver : ICash, ITerminal
    {
        /// <summary>
        /// Used as the field delimiter in both directions; Send turns it into ',' inside string
        /// fields so text cannot split a field.
        /// </summary>
        const char Separator = ';';
        const byte ESC = 0x1B;
        const int StatusCardPayment = 0x10;
        const int StatusCardPaymentOK = 0x12;
        const int StatusPaymentError = 0x0F;
        /// <summary>
        /// Applied as the read timeout while the device keeps reporting that a card payment is in
        /// progress.
        /// </summary>
        const int PayTimeout = 180000;
        const string TimeFormat = "yyyyMMddHHmmss";

        private FiskalPROSerialPort serialPort;

        public FiskalPRODriver(ConfigFiskalPRO config)
        {
            // A null config is replaced with defaults, so Config is never null.
            Config = config ?? new ConfigFiskalPRO();
        }

        public ConfigFiskalPRO Config { get; private set; }
        /// <summary>
        /// Created on first use and reused afterwards; Run only closes it, so later calls work on
        /// the same instance.
        /// </summary>
        internal FiskalPROSerialPort SerialPort { get { return serialPort ?? (serialPort = new FiskalPROSerialPort(Config)); } }

        private bool EscMode { get { return Config.AppProtocol == FiskalPROProtocol.EPSON; } }
        /// <summary>
        /// Terminal mode makes TestPrinter and DisplayRunDemo return without contacting the device.
        /// </summary>
        private bool IsTerminal { get { return Config.AppMode == FiskalPROMode.PT; } }

        #region Komunikácia

        /// <summary>
        /// Pošle príkaz a vráti aspoň count polí odpovede (bez stavového bajtu); stav iný ako 06 vyhodí výnimku.
        /// </summary>
        private string[] Exec(string command, int count, params object[] fields)
        {
            Send(command, fields);
            // count + 1 accounts for the trailing status field; for example, LowState asks for 5
            // fields and gets 4 back.
            string[] pars = SerialPort.ReceivePars(Separator, count + 1, EscMode);
            // The status is checked before it is stripped, so an error reply throws here and
            // callers never index into it.
            SerialPort.CheckOK(pars.Last());
            return pars.Take(pars.Length - 1).ToArray();
        }

        private void Send(string command, params object[] fields)
        {
            // The argument list alternates separators and fields after the command; for example,
            // Send("ZASUVKA", 1) builds {"ZASUVKA", ';', 1}.
            var args = new List<object> { command };
            foreach (object field in fields)
            {
                args.Add(Separator);
                // Non-string fields such as bools and decimals are passed as objects, and the port
                // does their formatting; CR and LF in strings become spaces so one field stays on
                // one line.
                args.Add(field is string ? ((string)field).Replace(Separator, ',').Replace('\r', ' ').Replace('\n', ' ') : field);
            }
            // Čas na odpoveď: dotazy na stav ReadTimeout, tlač PrintTimeout. Nastaví sa aj po odoslaní, lebo nové
            // TCP spojenie berie ReadTimeout z konfigurácie.
            int timeout = command == "INFO" || command == "STAV" ? Config.ReadTimeout : Math.Max(Config.ReadTimeout, Config.PrintTimeout);
            SerialPort.ReadTimeout = timeout;
            // EPSON mode prefixes the ESC byte itself; native mode leaves framing to SendPacket.
            if (EscMode)
                SerialPort.SendPacketESC(new object[] { ESC }.Concat(args).ToArray());
            else
                SerialPort.SendPacket(args.ToArray());
            SerialPort.ReadTimeout = timeout;
        }

        /// <summary>
        /// Jedna úloha: chybu spojenia doplní o jej kód (napr. 902), spojenie sa vždy zatvorí.
        /// </summary>
        private T Run<T>(Func<T> job)
        {
            try
            {
                return job();
            }
            catch (FiskalPROSerialPort.FiskalPROCommunicationException ex)
            {
                // Only communication exceptions are rewrapped; any other exception propagates
                // unchanged, and the finally block closes the port in both cases.
                throw new MessageException(ErrorText(ex), ex.EventType, ex);
            }
            finally
            {
                SerialPort.Close();
            }
        }

        private void Run(Action job)
        {
            Run(() => { job(); return true; });
        }

        private static string ErrorText(Exception ex)
        {
            // Looks at the exception itself first, then its inner exception, so an already wrapped
            // MessageException still yields the message with its code.
            var fex = ex as FiskalPROSerialPort.FiskalPROCommunicationException ?? ex.InnerException as FiskalPROSerialPort.FiskalPROCommunicationException;
            return fex == null ? ex.Message : string.Format("{0} (kód {1})", fex.Message, fex.ErrorCode);
        }

        private static int ToInt(string value)
        {
            int i;
            // Empty or unparseable text yields 0, so a returned bill or report number of 0 means
            // the field could not be read.
            return int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out i) ? i : 0;
        }

        private static DateTime? ToDate(string value)
        {
            DateTime d;
            // Any format other than the exact 14-digit one yields null; callers such as SendBill
            // then fall back to the local time.
            return DateTime.TryParseExact(value, TimeFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out d) ? d : (DateTime?)null;
        }

        /// <summary>
        /// STAV: čas zariadenia, testovací režim, otvorená zásuvka, číslo poslednej účtenky.
        /// </summary>
        private string[] LowState()
        {
            return Exec("STAV", 4);
        }

        private void CheckTime(DateTime? deviceTime)
        {
            if (!Config.CheckDateTime || !deviceTime.HasValue)
                return;
            // The absolute difference means a device clock that is ahead or behind is treated the
            // same way.
            double diff = Math.Abs((deviceTime.Value - DateTime.Now).TotalMinutes);
            // Auto-correction takes precedence inside its window. For example, with window 1 to 60
            // and tolerance 5, a 30-minute gap resets the clock, while a 90-minute gap falls
            // through and throws.
            if (Config.TimeAutoCorrection && diff >= Config.TimeAutoCorrectionMin && diff <= Config.TimeAutoCorrectionMax)
                Exec("CAS", 0, DateTime.Now.ToString(TimeFormat));
            else if (diff > Config.CheckDateTimeTolerance)
                throw new MessageException(string.Format("{0} ({1:dd.MM.yyyy HH:mm:ss})", Resources.FPro_CommErrorTime, deviceTime.Value), TraceEventType.Error);
        }

        #endregion

        #region ITerminal

        public PayData PayExecute(PayData payData)
        {
            if (payData == null)
                throw new MessageException("Príkaz PAY nemá údaje platby (payData).");
            try
            {
                // PayExecute does not use Run, because LowPay turns every failure into fields of
                // payData instead of throwing; only the port closing and the progress reset are
                // left to the finally block.
                return LowPay(payData);
            }
            finally
            {
                SerialPort.Close();
                ShowProgressMethod(0);
            }
        }

        /// <summary>
        /// Platba kartou; výsledok aj chyba (napr. 902) sa vrátia v payData.
        /// </summary>
        private PayData LowPay(PayData payData)
        {
            try
            {
                // This is thrown inside the try block, so it ends as a DeclineLocal result rather
                // than an exception.
                if (payData.PayMode == PayMode.Reserve)
                    throw new MessageException("Platobný terminál nepodporuje rezerváciu sumy na karte.");
                ShowProgressMethod(10);
                Send("KARTA", (int)payData.PayMode, payData.suma, payData.uid, payData.referencia);
                // The first reply is read with the timeout Send chose for a non-status command;
                // later replies use PayTimeout.
                string[] pars = SerialPort.ReceivePars(Separator, 1, EscMode);
                // Kým platba prebieha (10), čaká sa na zákazníka a banku.
                while (pars.Last().LastOrDefault() == StatusCardPayment)
                {
                    ShowProgressMethod(30);
                    SerialPort.ReadTimeout = PayTimeout;
                    pars = SerialPort.ReceivePars(Separator, 1, EscMode);
                }
                ShowProgressMethod(70);
                int status = pars.Last().LastOrDefault();
                payData.dat_vykonane = DateTime.Now;
                // Approval needs status 12 and at least six fields: five data fields plus the
                // status.
                if (status == StatusCardPaymentOK && pars.Length >= 6)
                {
                    payData.odpoved = PayResult.Approved;
                    payData.autorizacny_kod = pars[0];
                    payData.karta_cislo = pars[1];
                    payData.karta_znacka = pars[2];
                    payData.terminal = pars[3];
                    payData.uid = pars[4];
                }
                else if (status == StatusPaymentError)
                {
                    payData.odpoved = PayResult.Decline;
                    payData.ErrorType = 1;
                    payData.ErrorNo = status;
                    // The decline reason comes from the first field only when the reply has more
                    // than one field and that field is not empty; otherwise a generic text is
                    // used, and ErrorNo is 15.
                    payData.ErrorMessage = pars.Length > 1 && pars[0].Length > 0 ? pars[0] : Resources.FPro_CommPaymentError;
                }
                else
                {
                    // Any other status goes to CheckOK, which throws for a device error; if it
                    // passes, the reply is still rejected. Both paths end in the catch block.
                    SerialPort.CheckOK(pars.Last());
                    throw new MessageException(Resources.FPro_CommBadAnswer);
                }
            }
            catch (Exception ex)
            {
                payData.odpoved = PayResult.DeclineLocal;
                payData.ErrorType = 1;
                // Communication failures keep their own code; every other failure is recorded as
                // 500.
                payData.ErrorNo = (ex as FiskalPROSerialPort.FiskalPROCommunicationException)?.ErrorCode ?? 500;
                payData.ErrorMessage = ErrorText(ex);
            }
            // Runs for every outcome, including local declines, because the catch block does not
            // rethrow.
            GlobalGalviren.ServerManager.LogAction("Vykonanie platby: " + payData.ToString());
            return payData;
        }

        #endregion

        #region ICash

        public int CashNo
        {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }

        public bool PortOpen
        {
            get { return SerialPort.IsOpen; }
            set
            {
                if (value)
                    SerialPort.Open();
                else
                    SerialPort.Close();
            }
        }

        public event ShowProgressEventHandler ShowProgress;

        /// <summary>
        /// Progress milestones are 10/30/70 during a card payment and 10/40/80 while printing a
        /// bill; PayExecute resets the progress to 0.
        /// </summary>
        private void ShowProgressMethod(int progress)
        {
            if (ShowProgress != null)
                ShowProgress(progress);
        }

        public bool TestDevice()
        {
            return Run(() =>
            {
                string[] info = Exec("INFO", 2);
                decimal version;
                // An unparseable version is stored as 0 instead of failing the test.
                Config.ProtocolVersionNo = decimal.TryParse(info[0], NumberStyles.Number, CultureInfo.InvariantCulture, out version) ? version : 0m;
                Config.SerialNo = info[1];
                return true;
            });
        }

        public bool TestPrinter()
        {
            if (IsTerminal)
                return true;
            return Run(() =>
            {
                // Field 0 of STAV is the device time; CheckTime may correct it or throw.
                CheckTime(ToDate(LowState()[0]));
                return true;
            });
        }

        public bool SendBill(Bill bill)
        {
            return Run(() =>
            {
                ShowProgressMethod(10);
                // None and CashBack entries are dropped; if nothing remains, one cash payment of
                // the total is used, or of 0 when the total is null.
                var payments = bill.Payments.Where(x => x.MediumOfPayment != MediumOfPayment.None && x.MediumOfPayment != MediumOfPayment.CashBack).ToList();
                decimal total = bill.TotalInfo.Total ?? 0;
                if (payments.Count == 0)
                    payments.Add(new Bill.Payment(MediumOfPayment.Cash, total, bill.CurrencySymbol));
                // Absolute values let refunds be checked too; for example, total -10 with payments
                // of -8 throws.
                if (!bill.NonFiscal && Config.DeniedTotalPriceWithPaymentsDiff2
                    && Math.Abs(payments.Sum(x => x.PaymentValue)) < Math.Abs(total))
                    throw new MessageException(string.Format("Súčet platieb je menší ako suma účtenky {0:0.00}.", total));

                // Platba kartou na termináli zariadenia pred tlačou účtenky.
                decimal card = payments.Where(x => x.MediumOfPayment == MediumOfPayment.CreditCard).Sum(x => x.PaymentValue);
                // A bill that already carries PayData is not charged again here, and non-fiscal
                // bills never reach the terminal.
                if (!bill.NonFiscal && card != 0 && Config.UsePayTerminal && bill.PayData == null)
                {
                    // A card refund can be turned into cash lines instead, which skips the
                    // terminal.
                    if (card < 0 && Config.RefundCreditCardPaymentAsCash)
                        payments = payments.Select(x => x.MediumOfPayment == MediumOfPayment.CreditCard ? new Bill.Payment(MediumOfPayment.Cash, x.PaymentValue, x.CurrencySymbol) : x).ToList();
                    else
                    {
                        // The terminal receives the absolute amount with the direction in the
                        // mode; for example, a card sum of -12.50 becomes a Refund of 12.50.
                        bill.PayData = LowPay(new PayData(card < 0 ? PayMode.Refund : PayMode.Debit, FontAttribute.DefaultFontAtt, null, Math.Abs(card), bill.DocumentIdent, DateTime.Now));
                        // A failed payment returns false with an answer attached before any
                        // document is opened, so nothing is printed.
                        if (bill.PayData.ErrorType == 1)
                        {
                            bill.ReturnedAnswerCollection.Add(new odpoved(Command.Sale, bill.PayData.ErrorMessage) { PayData = bill.PayData });
                            return false;
                        }
                    }
                }
                ShowProgressMethod(40);

                // The two flags are whether the document is fiscal and whether the bill is a paper
                // payment.
                Exec("DOKLAD", 0, !bill.NonFiscal, bill.BillType == BillType.PaperPayment);
                try
                {
                    if (bill.NonFiscal)
                        LowNonFiscalLines(bill);
                    else
                    {
                        var footer = LowItems(bill);
                        foreach (var p in payments)
                            Exec("PLATBA", 0, (int)p.MediumOfPayment, p.PaymentValue, p.MediumOfPayment == MediumOfPayment.CreditCard ? bill.PayData?.autorizacny_kod : null);
                        // Texts that followed the TotalSumar item are printed only after all
                        // payments.
                        footer.ForEach(LowText);
                    }
                    string[] end = Exec("KONIEC", 2);
                    bill.NewBillNo = ToInt(end[0]);
                    // A device time that cannot be read is replaced with the local time.
                    bill.NewBillSaleDate = ToDate(end[1]) ?? DateTime.Now;
                }
                catch (Exception)
                {
                    // Asks the device to cancel the open document; a failure here is only handled
                    // so that the original exception is the one rethrown.
                    try { Exec("ZRUS", 0); }
                    catch (Exception ex) { GlobalGalviren.HandleException(ex, false); }
                    throw;
                }
                ShowProgressMethod(80);

                // For example, 1 requested copy plus 2 configured paper-payment copies prints
                // KOPIA three times.
                int copies = (bill.CountOfCopies ?? 0) + (bill.BillType == BillType.PaperPayment ? Config.AutoInvoicePaperCopy : 0);
                for (int i = 0; i < copies; i++)
                    Exec("KOPIA", 0);
                if (bill.AutoOpenDrawer == true)
                    Exec("ZASUVKA", 0, (int)Config.DrawerConnectionType);
                return true;
            });
        }

        /// <summary>
        /// Položky fiškálnej účtenky; zľava podľa nastavenia ako položka, ako text alebo len v cene (na konci, ak DiscountPrintAtEnd).
        /// Vráti texty za &lt;suma/&gt;, ktoré sa tlačia až za platbami.
        /// </summary>
        private List<string> LowItems(Bill bill)
        {
            var atEnd = new List<Action>();
            var footer = new List<string>();
            bool afterTotal = false;
            foreach (var item in bill.BillItems.Where(x => x != null))
            {
                // Once a TotalSumar item is seen, this stays true, so every later text or
                // separator goes to the footer.
                afterTotal |= item.ItemType == ItemType.TotalSumar;
                Action<string> lowText = afterTotal ? (Action<string>)footer.Add : LowText;
                if (item.ItemType == ItemType.TextItem)
                    lowText(item.Name);
                else if (item.ItemType == ItemType.SeparatorItem)
                    lowText(new string('-', 32));
                // Only Normal items become sales lines; every other item type at most adds text.
                if (item.ItemType != ItemType.Normal)
                    continue;

                decimal discount = item.DiscountValue;
                // When the discount goes as its own ZLAVA line, POLOZKA carries the pre-discount
                // Price; otherwise it carries TotalPrice, which already includes the discount.
                bool discountItem = discount != 0 && Config.SendDiscountItem && !Config.SendDiscountItemAsText;
                bool code = Config.PrintCodeGoods && !string.IsNullOrEmpty(item.Code);
                if (code && Config.PrintCodeAlone)
                    LowText(item.Code);
                string name = (item.Name ?? "") + (code && !Config.PrintCodeAlone ? " " + item.Code : "");
                decimal dph = item.Dph?.Value ?? 0;
                Exec("POLOZKA", 0, name, item.Quantity ?? 1, item.UnitText ?? "", discountItem ? item.Price ?? 0 : item.TotalPrice, dph);
                // If discount items are switched off, the discount exists only inside the item
                // price.
                if (discount == 0 || !Config.SendDiscountItem)
                    continue;

                string text = (Config.DiscountText ?? "").Trim();
                // DiscountPercent is used when set; otherwise it is computed as |discount / price|
                // × 100, for example 2 on a price of 8 gives "25%", with 0 when the price is 0.
                if (Config.DiscountShowPercentage)
                    text += " " + (item.DiscountPercent ?? (item.Price.GetValueOrDefault() != 0 ? Math.Round(Math.Abs(discount / item.Price.Value) * 100, 2) : 0)).ToString("0.##", CultureInfo.InvariantCulture) + "%";
                Action send = discountItem
                    ? (Action)(() => Exec("ZLAVA", 0, text, -discount, dph))
                    : () => LowText(text + " " + (-discount).ToString("0.00", CultureInfo.InvariantCulture));
                // Deferred discounts run after every item has been sent, in item order.
                if (Config.DiscountPrintAtEnd)
                    atEnd.Add(send);
                else
                    send();
            }
            atEnd.ForEach(x => x());
            return footer;
        }

        private void LowNonFiscalLines(Bill bill)
        {
            string invalid = Config.PrintNotValidPaper ? ConfigFiskalPRO.NotValidPaperText : "";
            var settings = new Bill.DefaultBillFormatSettings(bill.TotalInfo)
            {
                AdditionalNonFiscalBanner = string.Join("\n", new[] { invalid, Config.NonFiscalDocumentBanner }.Where(x => !string.IsNullOrEmpty(x))),
                AdditionalNonFiscalFooter = string.Join("\n", new[] { Config.NonFiscalDocumentFoot, invalid }.Where(x => !string.IsNullOrEmpty(x))),
                SendDiscount = Config.SendDiscountItem,
                SendDiscountAsText = Config.SendDiscountItemAsText,
                DiscountShowPercentage = Config.DiscountShowPercentage,
                DiscountItemText = Config.DiscountText,
                PrintCode = Config.PrintCodeGoods,
                PrintCodeAlone = Config.PrintCodeAlone
            };
            // Non-fiscal content is laid out by the Bill itself, and each resulting line is sent
            // as a TEXT command.
            foreach (var line in bill.ToStringList(settings))
                LowText(line.Text);
        }

        private void LowText(string text)
        {
            // CR is removed and the text is split on LF, so each line is its own TEXT command;
            // null text sends one empty line.
            foreach (string line in (text ?? "").Replace("\r", "").Split('\n'))
                Exec("TEXT", 0, line);
        }

        public bool PrintFreeText(string text)
        {
            return Run(() =>
            {
                // Both flags are false, so the free text is printed as a non-fiscal document.
                Exec("DOKLAD", 0, false, false);
                LowText(text);
                Exec("KONIEC", 2);
                return true;
            });
        }

        public bool XReport()
        {
            return Run(() => { Exec("UZAVIERKA_X", 0); return true; });
        }

        public DayReportInfo DayReport()
        {
            return Run(() =>
            {
                string[] report = Exec("UZAVIERKA_Z", 2, (int)Config.ReportType);
                return new DayReportInfo { ReportPrinted = true, ReportNo = ToInt(report[0]), ClosedDay = ToDate(report[1]), PrintDateTime = DateTime.Now };
            });
        }

        public void PrintIntervalReport(IntervalReport report)
        {
            // The interval is selected by date ("D" with yyyyMMdd) or by document number ("C").
            Run(() => Exec("UZAVIERKA_I", 0, report.StartEndIsDate ? "D" : "C",
                report.StartEndIsDate ? report.StartDate.ToString("yyyyMMdd") : report.StartNo.ToString(),
                report.StartEndIsDate ? report.EndDate.ToString("yyyyMMdd") : report.EndNo.ToString(), report.Detail));
        }

        public bool CopyLastBill()
        {
            return Run(() => { Exec("KOPIA", 0); return true; });
        }

        public bool SetTime(DateTime dateTime)
        {
            return Run(() => { Exec("CAS", 0, dateTime.ToString(TimeFormat)); return true; });
        }

        public bool OpenCashDrawer()
        {
            return Run(() => { Exec("ZASUVKA", 0, (int)Config.DrawerConnectionType); return true; });
        }

        public int GetLastBillNo()
        {
            // Field 3 of STAV is the last bill number, 0 when unreadable.
            return Run(() => ToInt(LowState()[3]));
        }

        public bool IsDrawerOpened()
        {
            return Run(() => LowState()[2] == "1");
        }

        public bool GetTestModeState()
        {
            return Run(() => LowState()[1] == "1");
        }

        public CommandReturnInfo CashIn(decimal val, string text, MediumOfPayment? mop)
        {
            return Run(() => LowCash("VKLAD", val, text, mop));
        }

        public CommandReturnInfo CashOut(decimal val, string text, MediumOfPayment? mop)
        {
            return Run(() => LowCash("VYBER", val, text, mop));
        }

        private CommandReturnInfo LowCash(string command, decimal val, string text, MediumOfPayment? mop)
        {
            // A missing medium of payment is sent as cash.
            string[] doc = Exec(command, 2, val, text ?? "", (int)(mop ?? MediumOfPayment.Cash));
            return new CommandReturnInfo { DocumentNo = ToInt(doc[0]), DocumentDate = ToDate(doc[1]) };
        }

        public JournalStateInfo GetJournalMemoryState()
        {
            return Run(() =>
            {
                string[] journal = Exec("ZURNAL", 2);
                return new JournalStateInfo { TextMemoryState = ToInt(journal[0]), BinaryMemoryState = ToInt(journal[1]) };
            });
        }

        public void AffirmCurrentInspectionRequest()
        {
            Run(() => Exec("KONTROLA", 0));
        }

        public void DisplayRunDemo()
        {
            if (IsTerminal)
                return;
            Run(() =>
            {
                Exec("DISPLEJ_ZMAZ", 0);
                Exec("DISPLEJ", 0, 1, Config.DisplayDemoTextLine1);
                // Positions count across display lines; with a line length of 20, the second line
                // starts at 21.
                Exec("DISPLEJ", 0, Config.DisplayLineLength + 1, Config.DisplayDemoTextLine2);
            });
        }

        public void DisplayText(int position, string text)
        {
            Run(() => Exec("DISPLEJ", 0, position, text ?? ""));
        }

        public void DisplayClear()
        {
            Run(() => Exec("DISPLEJ_ZMAZ", 0));
        }

        public void DisplayData(DisplayData data)
        {
            if (data != null)
                DisplayText(1, data.GetText(2, Config.DisplayLineLength));
        }

        public bool CheckPortIdentity(PortChangeEventArgs e)
        {
            // Only an RS232 connection on the COM port named in the event counts as this device's
            // port.
            return Config.CommunicationType == CommunicationType.RS232 && Config.Port == e.COMPortNo;
        }

        public bool CopyLastDayReport() { throw new NotSupportedException(); }
        public bool CopyLastMonthReport() { throw new NotSupportedException(); }
        public MonthReportInfo MonthReport() { throw new NotSupportedException(); }
        public void ExportJournalToExternDevice() { throw new NotSupportedException(); }

        public void Dispose()
        {
            // Nothing is closed when the port was never created.
            if (serialPort != null)
                serialPort.ClosePort(false);
        }
        #endregion
    }
}
