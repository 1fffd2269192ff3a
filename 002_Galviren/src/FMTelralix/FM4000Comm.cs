/*
 * Drives a fiscal module on a serial line as an ICash device. Every operation goes through Send:
 * it opens the port when needed, writes one command line, reads one reply line, and either returns
 * the fields after OK or throws MessageException. The port and the CashPrinter are created on
 * first use and shared by all calls. Receipts are wrapped by Document, which sends OPEN, runs a
 * body of ITEM, DISCOUNT, TEXT and PAY commands, and sends CLOSE, or CANCEL if anything inside
 * fails. Free text is formatted by the CashPrinter and forwarded line by line as TEXT commands.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO.Ports;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Galviren;
using Galviren.Classes;
using Galviren.Classes.Device.CashPrinter;
using Galviren.Properties;
using Tools.Text;

namespace FMTelralix
{
    /// <summary>
    /// Ovládač fiškálneho modulu Telralix FT4000 (ConfigFMTelralix) na sériovom porte: Speed, 8N1, Handshake = Handshaking,
    /// ReadTimeout, po každej odpovedi pauza PortDelayTime. Protokol: riadky v cp1250 ukončené CR LF, polia oddelené ';'.
    /// Požiadavka "PRÍKAZ;pole;...", odpoveď "OK;pole;..." alebo "ERR;kód;text".
    /// Doklad: OPEN;mód (FMTelralixSaleMode: 1 fiškálny, 2 nefiškálny, 3 tréningový);PrintMode (1 položka v jednom riadku, 2 v dvoch),
    /// potom ITEM;názov;množstvo;cena;dph, DISCOUNT;text;suma;dph, TEXT;riadok, PAY;platidlo;suma a CLOSE (OK;číslo;dátum); pri chybe CANCEL.
    /// TEXT nesie riadok tlačiarne v nárečí FM4000 (CashPrinter s PrinterProtocolFM4000): ^N normálne písmo, ^E!n písmo n
    /// (bity ako ESC ! n), ^^ znak '^'. Ďalej INFO (ExtendedInfo, 13 polí), TIME[;čas], XREPORT, ZREPORT (OK;číslo;dátum),
    /// COPY;typ[;dátum;číslo] (typ DocumentType; bez dátumu posledný doklad), DRAWER;CashDrawerConnection, LASTBILL,
    /// CASHIN/CASHOUT;suma;platidlo;text, INTERVAL;D|C;od;do;detail, DISPLAY;pozícia;text, DISPLAYCLEAR.
    /// </summary>
    [ComVisible(false)]
    public class FM4000Comm : ICash
    {
        /// <summary>
        /// Used both for dates sent as fields and for parsing the dates returned by CLOSE, ZREPORT,
        /// TIME, LASTBILL and the cash moves.
        /// </summary>
        const string DateFormat = "dd.MM.yyyy HH:mm:ss";
        static readonly Encoding Cp1250 = Encoding.GetEncoding(1250);
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        /// <summary>
        /// Created on first use by the SerialPort property; closed when PortOpen is set to false or
        /// by Dispose.
        /// </summary>
        GalvirenSerialPort serialPort;
        CashPrinter printer;

        public FM4000Comm(ConfigFMTelralix config)
        {
            // A null config gets a default ConfigFMTelralix, so Config is never null.
            Config = config ?? new ConfigFMTelralix();
        }

        public ConfigFMTelralix Config { get; private set; }

        public GalvirenSerialPort SerialPort
        {
            get
            {
                // Port settings are read only when the port is created; later changes to Config do
                // not reach an existing port. Replies end with CR LF, and NewLine is LF, so
                // ReadLine stops at LF and Send trims the remaining CR.
                if (serialPort == null)
                    serialPort = new GalvirenSerialPort("COM" + Config.Port, Config.Speed, Parity.None, 8, StopBits.One)
                        { NewLine = "\n", Encoding = Cp1250, ReadTimeout = Config.ReadTimeout, Handshake = (Handshake)Config.Handshaking };
                return serialPort;
            }
        }

        /// <summary>
        /// Tlačiareň za modulom: CashPrinter v nárečí FM4000 s dĺžkami riadkov a formátovaním z PrinterConfig, ktorého bajty
        /// idú do TEXT príkazov (PrintLines).
        /// </summary>
        CashPrinter Printer
        {
            get
            {
                if (printer == null)
                {
                    var pc = Config.PrinterConfig;
                    printer = new CashPrinter(new CashPrinterConfig
                    {
                        PrinterProtocolFM4000 = true, CommType = CashPrinterCommType.RS232, FontALineLength = pc.FontALineLength, FontBLineLength = pc.FontBLineLength,
                        DisableFormating = pc.DisableFormating, TextConvertType = Config.AccentSesitive ? CashPrinterTextConvertType.Windows1250 : CashPrinterTextConvertType.Ascii
                    }) { SerialPort = SerialPort };
                    // Each '^' byte in printer text is doubled, because the module uses ^ as the
                    // prefix of its font codes; 1^2 goes out as 1^^2.
                    printer.PrepareTextBytes += (s, e) => e.NewDataToSend = e.NewDataToSend.SelectMany(b => b == '^' ? new[] { b, b } : new[] { b }).ToList();
                }
                return printer;
            }
        }

        #region Protocol

        /// <summary>
        /// Pošle príkaz (pole byte[] ide bez zmeny) a vráti polia odpovede za "OK" (aspoň answerFields); odmietnutie (ERR),
        /// neúplnú odpoveď aj mlčanie modulu hlási ako MessageException.
        /// </summary>
        string[] Send(int answerFields, string command, params object[] args)
        {
            // Every command sets PortOpen, so callers need no separate step to open the port.
            PortOpen = true;
            var data = new List<byte>(Cp1250.GetBytes(command));
            foreach (var a in args)
            {
                data.Add((byte)';');
                // byte[] arguments, which are TEXT lines already encoded by PrintLines, are
                // appended unchanged. Every other value goes through Field and cp1250.
                data.AddRange(a as byte[] ?? Cp1250.GetBytes(Field(a)));
            }
            data.AddRange(new byte[] { 13, 10 });
            var port = SerialPort;
            // Stale input is discarded so that the line read next answers this command.
            port.DiscardInBuffer();
            port.Write(data.ToArray(), 0, data.Count);
            string answer;
            // ReadLine is limited by ReadTimeout; silence beyond it becomes a "not responding"
            // MessageException that names the port and command.
            try { answer = port.ReadLine().TrimEnd('\r'); }
            catch (TimeoutException ex)
            {
                throw new MessageException(string.Format("Fiškálny modul FT4000 na porte {0} neodpovedá (príkaz {1}).", port.PortName, command), TraceEventType.Error, ex);
            }
            if (Config.PortDelayTime > 0)
                Thread.Sleep(Config.PortDelayTime);
            if (GlobalGalviren.IsDebugMode)
                GlobalGalviren.ServerManager.LogAction("FT4000: " + command + " -> " + answer);
            var fields = answer.Split(';');
            // answerFields is the minimum number of fields after OK. For example, Send(2, "CLOSE")
            // needs OK;number;date, so a bare OK raises the incomplete-answer error.
            if (fields[0] == "OK" && fields.Length > answerFields)
                return fields.Skip(1).ToArray();
            // For ERR the code and text are joined with spaces; any other reply is quoted whole.
            throw new MessageException(string.Format("Fiškálny modul FT4000 odmietol príkaz {0}: {1}", command, fields[0] == "ERR" ? string.Join(" ", fields.Skip(1)) : "neúplná odpoveď " + answer));
        }

        string Field(object value)
        {
            // Decimals get up to four decimal places with a dot, so 12.50m gives 12.5 and 1.23456m
            // gives 1.2346; dates use DateFormat.
            string s = value is decimal ? ((decimal)value).ToString("0.####", Inv) : value is DateTime ? ((DateTime)value).ToString(DateFormat, Inv) : Convert.ToString(value, Inv);
            // A ';' or a line break inside a value would split the field or the line, so ';'
            // becomes ',' and CR or LF become spaces.
            s = (s ?? "").Replace(';', ',').Replace('\r', ' ').Replace('\n', ' ');
            // Without AccentSesitive, diacritics are stripped, so Káva is sent as Kava.
            return Config.AccentSesitive ? s : s.ConvertNationalToBasic();
        }

        static DateTime ParseDate(string s)
        {
            return DateTime.ParseExact(s, DateFormat, Inv);
        }

        /// <summary>
        /// Otvorí doklad, pošle jeho obsah a zatvorí ho; ak niečo zlyhá, otvorený doklad zruší. Vráti polia odpovede na CLOSE.
        /// </summary>
        string[] Document(FMTelralixSaleMode mode, Action body)
        {
            // OPEN stays outside the try: if it is refused, no document is open and nothing is
            // cancelled.
            Send(0, "OPEN", (int)mode, (int)Config.PrintMode);
            try
            {
                body();
                return Send(2, "CLOSE");
            }
            catch
            {
                // A failing CANCEL is only reported, so the exception rethrown is the one from the
                // body or CLOSE.
                try { Send(0, "CANCEL"); }
                catch (Exception ex) { GlobalGalviren.HandleException(ex, false); }
                throw;
            }
        }

        /// <summary>
        /// Riadky textu (s písmom) v otvorenom doklade: CashPrinter ich zalomí a označí písmo, každý riadok ide ako TEXT.
        /// </summary>
        void PrintLines(IEnumerable<TextItem> lines)
        {
            // FinalProcessing receives the formatted bytes, sends them as TEXT commands, and
            // returns an empty list in their place.
            Printer.SendText(lines, new CashPrinter.PrintPaperOptions(false, false, false)
            {
                NewLine = "\n",
                FinalProcessing = bytes =>
                {
                    // Only LF-terminated pieces are sent, each without its LF; bytes A LF B LF
                    // give TEXT;A and TEXT;B.
                    for (int start = 0, end; (end = bytes.IndexOf(10, start)) >= 0; start = end + 1)
                        Send(0, "TEXT", bytes.GetRange(start, end - start).ToArray());
                    return new List<byte>();
                }
            });
        }

        void PrintNonFiscal(IEnumerable<TextItem> lines)
        {
            Document(FMTelralixSaleMode.NoFiscal, () => PrintLines(lines));
        }

        #endregion

        #region ICash

        public int CashNo { get; set; }

        public bool PortOpen
        {
            get { return serialPort != null && serialPort.IsOpen; }
            set
            {
                // Closing a port that was never created does nothing, while opening creates it
                // through SerialPort.
                if (!value)
                {
                    if (serialPort != null) serialPort.ClosePort();
                    return;
                }
                try { SerialPort.OpenPort(); }
                catch (Exception ex)
                {
                    throw new MessageException(string.Format("Port {0} pre fiškálny modul FT4000 sa nepodarilo otvoriť: {1}", SerialPort.PortName, ex.Message), ex);
                }
            }
        }

        public event ShowProgressEventHandler ShowProgress;

        void ShowProgressMethod(int progress)
        {
            if (ShowProgress != null) ShowProgress(progress);
        }

        /// <summary>
        /// Stav modulu a jeho tlačiarne (INFO).
        /// </summary>
        public ExtendedInfo GetExtendedInfo()
        {
            // INFO must return at least 13 fields. Indexes 3 to 10 are 0/1 flags, where only "1"
            // counts as true, and 11 and 12 are integer counts.
            var r = Send(13, "INFO");
            Func<int, bool> flag = i => r[i] == "1";
            return new ExtendedInfo
            {
                MemorySN = r[0], PrinterType = r[1], PrinterState = r[2], PrinterBusy = flag(3), PrinterPE = flag(4), PrinterACK = flag(5), PrinterOk = flag(6),
                SaleInProgress = flag(7), TestMode = flag(8), FMActive = flag(9), DisplayDtr = flag(10), CountRestDayReport = int.Parse(r[11], Inv), CountRestBills = int.Parse(r[12], Inv)
            };
        }

        /// <summary>
        /// Overí modul (aktívny, výrobné číslo pamäte ako v nastaveniach), zruší doklad prerušenej úlohy; rozdiel času v rozsahu
        /// automatickej korekcie opraví, väčší ako tolerancia je varovanie (predaj nie je pripravený).
        /// </summary>
        public bool TestDevice()
        {
            var info = GetExtendedInfo();
            // The checks run in order: activation, then memory serial, then cancelling a sale left
            // open by an interrupted job, then the clock. An empty MemorySerialNumber skips the
            // serial comparison.
            if (!info.FMActive)
                throw new MessageException("Fiškálny modul FT4000 nie je aktivovaný.", TraceEventType.Error);
            if (!string.IsNullOrEmpty(Config.MemorySerialNumber) && Config.MemorySerialNumber != info.MemorySN)
                throw new MessageException(string.Format("Pripojený je iný fiškálny modul (pamäť {0}, v nastaveniach {1}).", info.MemorySN, Config.MemorySerialNumber), TraceEventType.Error);
            if (info.SaleInProgress)
                Send(0, "CANCEL");
            DateTime deviceTime;
            // A TIME reply that does not match DateFormat skips the clock check without an error.
            if (Config.CheckDateTime && DateTime.TryParseExact(Send(1, "TIME")[0], DateFormat, Inv, DateTimeStyles.None, out deviceTime))
            {
                double diff = Math.Abs((deviceTime - DateTime.Now).TotalMinutes);
                // Example with a window of 1 to 10 min and a tolerance of 5: a module 8 min off is
                // corrected. At 20 min off it is outside the window and over the tolerance, so a
                // warning is thrown.
                if (Config.TimeAutoCorrection && diff >= Config.TimeAutoCorrectionMin && diff <= Config.TimeAutoCorrectionMax)
                    SetTime(DateTime.Now);
                else if (diff > Config.CheckDateTimeTolerance)
                    throw new MessageException(string.Format("Čas vo fiškálnom module ({0:dd.MM.yyyy HH:mm}) sa líši od času počítača o {1:0} min.", deviceTime, diff), TraceEventType.Warning);
            }
            return true;
        }

        public bool TestPrinter()
        {
            var info = GetExtendedInfo();
            if (info.PrinterPE)
                throw new MessageException("V tlačiarni fiškálneho modulu FT4000 došiel papier.", TraceEventType.Error);
            if (!info.PrinterOk)
                throw new MessageException(string.Format("Tlačiareň fiškálneho modulu FT4000 nie je pripravená: {0}", info.PrinterState), TraceEventType.Error);
            return true;
        }

        /// <summary>
        /// Doklad v móde predaja z nastavení (fiškálny alebo tréningový), alebo text dokladu ako nefiškálny doklad, keď je účtenka
        /// nefiškálna alebo je zvolený nefiškálny mód.
        /// </summary>
        public bool SendBill(Bill bill)
        {
            if (bill == null) return false;
            if (bill.NonFiscal || Config.SaleMode == FMTelralixSaleMode.NoFiscal)
            {
                var settings = new Bill.DefaultBillFormatSettings(bill.TotalInfo)
                {
                    AdditionalNonFiscalBanner = Config.NonFiscalDocumentBanner, AdditionalNonFiscalFooter = Config.NonFiscalDocumentFoot,
                    NormalLineLength = Printer.NormalFontLineLength, AltLineLength = Printer.AlternativeFontLineLength, DisableFormating = Config.PrinterConfig.DisableFormating,
                    SendDiscount = Config.SendDiscountItem, SendDiscountAsText = Config.SendDiscountItemAsText, DiscountShowPercentage = Config.DiscountShowPercentage,
                    DiscountItemText = Config.DiscountText, PrintCode = Config.PrintCodeGoods, PrintCodeAlone = Config.PrintCodeAlone
                };
                var lines = bill.ToStringList(settings);
                // Non-fiscal documents are printed CountOfCopies + 1 times; 2 copies print three
                // documents.
                for (int i = 0; i <= (bill.CountOfCopies ?? 0); i++)
                    PrintNonFiscal(lines);
                return true;
            }
            // Built before OPEN, so a missing amount is already topped up with cash when PAY
            // commands are sent.
            var payments = Payments(bill);
            var closed = Document(Config.SaleMode, () =>
            {
                // Discount totals per VAT rate, filled only when DiscountOnEndOfBill is set, and
                // sent after all items as one DISCOUNT per nonzero rate.
                var atEnd = new Dictionary<decimal, decimal>();
                var items = bill.BillItems.Where(x => x != null).ToList();
                for (int i = 0; i < items.Count; i++)
                {
                    SendItem(items[i], atEnd);
                    // Progress runs from 10 to 85 over the items; 4 items report 28, 47, 66 and
                    // 85.
                    ShowProgressMethod(10 + 75 * (i + 1) / items.Count);
                }
                foreach (var d in atEnd.Where(x => x.Value != 0))
                    Send(0, "DISCOUNT", Config.DiscountText.Trim(), -d.Value, d.Key);
                foreach (var p in payments)
                    Send(0, "PAY", PaymentNo(p.MediumOfPayment), p.MediumOfPayment == MediumOfPayment.CashBack ? -p.PaymentValue : p.PaymentValue);
            });
            bill.NewBillNo = int.Parse(closed[0], Inv);
            bill.NewBillSaleDate = ParseDate(closed[1]);
            // Here copies come from the module journal after the original, so 2 copies send two
            // COPY commands.
            for (int i = 0; i < (bill.CountOfCopies ?? 0); i++)
                CopyLastBill();
            if (bill.AutoOpenDrawer == true)
                OpenCashDrawer();
            return true;
        }

        /// <summary>
        /// Platidlá dokladu; chýbajúca suma sa doplní v hotovosti.
        /// </summary>
        List<Bill.Payment> Payments(Bill bill)
        {
            decimal total = bill.TotalInfo.Total ?? 0;
            var list = bill.Payments.Where(x => x.MediumOfPayment != MediumOfPayment.None).ToList();
            // Example: total 10, card 7 and cash back 1 gives paid 6, so 4 in cash is added.
            // Overpayment adds nothing.
            decimal paid = list.Sum(x => x.MediumOfPayment == MediumOfPayment.CashBack ? -x.PaymentValue : x.PaymentValue);
            if (total > paid)
                list.Add(new Bill.Payment(MediumOfPayment.Cash, total - paid, bill.CurrencySymbol));
            return list;
        }

        int PaymentNo(MediumOfPayment mop)
        {
            // Partial and CashBack use their configured numbers, or 5 and 6 when unset; other
            // media send their enum value.
            return mop == MediumOfPayment.Partial ? Config.PaymentPartialNo ?? 5 : mop == MediumOfPayment.CashBack ? Config.PaymentCashBackNo ?? 6 : (int)mop;
        }

        void SendItem(BillItem item, Dictionary<decimal, decimal> atEnd)
        {
            // Text items print their name, and separator items print a dash line as wide as the
            // normal font.
            if (item.ItemType == ItemType.TextItem || item.ItemType == ItemType.SeparatorItem)
            {
                PrintLines(new[] { new TextItem(item.ItemType == ItemType.TextItem ? item.Name : new string('-', Printer.NormalFontLineLength), item.Font) });
                return;
            }
            // All other non-Normal item types are skipped without any command.
            if (item.ItemType != ItemType.Normal)
                return;
            // A missing quantity counts as 1 and a missing VAT rate as 0.
            decimal q = Math.Round(item.Quantity ?? 1, Config.DecimalsQuantity), vat = item.Dph?.Value ?? 0, d = item.DiscountValue;
            bool code = Config.PrintCodeGoods && !string.IsNullOrEmpty(item.Code);
            if (code && Config.PrintCodeAlone)
                PrintLines(new[] { new TextItem(item.Code) });
            // With a separate discount line, the item is sent at Price and the discount follows;
            // otherwise TotalPrice already contains it.
            bool discountLine = d != 0 && Config.SendDiscountItem && !Config.SendDiscountItemAsText;
            decimal amount = discountLine ? (item.Price ?? 0) : item.TotalPrice;
            // Unit price is amount / quantity rounded; for example, 9.99 for 3 pieces at 2
            // decimals gives 3.33. Zero quantity sends price 0.
            Send(0, "ITEM", (item.Name ?? "") + (code && !Config.PrintCodeAlone ? " " + item.Code : ""), q, q != 0 ? Math.Round(amount / q, Config.DecimalsItemPrice) : 0m, vat);
            if (d == 0 || !Config.SendDiscountItem)
                return;
            string text = Config.DiscountText.Trim();
            if (Config.DiscountShowPercentage)
                text += " " + (item.DiscountPercent ?? (item.Price != 0 ? Math.Round(Math.Abs(d / item.Price.Value) * 100, 2) : 0)).ToString("0.##", Inv) + "%";
            if (Config.SendDiscountItemAsText)
                PrintLines(new[] { new TextItem(text + " " + (-d).ToString("0.00", Inv)) });
            else if (Config.DiscountOnEndOfBill)
                atEnd[vat] = (atEnd.ContainsKey(vat) ? atEnd[vat] : 0) + d;
            else
                Send(0, "DISCOUNT", text, -d, vat);
        }

        /// <summary>
        /// Zásuvka podľa zapojenia (cez tlačiareň alebo priamo na modul); bez zásuvky false.
        /// </summary>
        public bool OpenCashDrawer()
        {
            // Without a drawer, nothing is sent to the module.
            if (Config.CashDrawerConnection == CashDrawerConnection.None)
                return false;
            Send(0, "DRAWER", (int)Config.CashDrawerConnection);
            return true;
        }

        public bool XReport()
        {
            Send(0, "XREPORT");
            return true;
        }

        /// <summary>
        /// Denná uzávierka; pri kontrole žurnálu je varovanie, keď zostáva menej dokladov ako nastavená hranica.
        /// </summary>
        public DayReportInfo DayReport()
        {
            var r = Send(2, "ZREPORT");
            var info = new DayReportInfo { ReportPrinted = true, ReportNo = int.Parse(r[0], Inv), ClosedDay = ParseDate(r[1]), PrintDateTime = DateTime.Now, ReportInfoType = TraceEventType.Information };
            // The journal check makes two more INFO calls and turns the result into a warning when
            // fewer bills remain than the tolerance.
            if (Config.ControlFreeJournal)
            {
                info.JournalStateInfo = GetJournalMemoryState();
                if (GetExtendedInfo().CountRestBills < Config.ControlFreeJournalTolerance)
                {
                    info.ReportInfoType = TraceEventType.Warning;
                    info.RerortInfoText = info.JournalStateInfo.Message;
                }
            }
            return info;
        }

        /// <summary>
        /// Operations the module lacks throw MessageException with NotSupportedCommand.
        /// </summary>
        public MonthReportInfo MonthReport() { throw new MessageException(Resources.NotSupportedCommand); }

        public int GetLastBillNo()
        {
            return int.Parse(Send(2, "LASTBILL")[0], Inv);
        }

        public bool IsDrawerOpened() { throw new MessageException(Resources.NotSupportedCommand); }

        public bool CopyLastBill()
        {
            Send(0, "COPY", (int)DocumentType.Bill);
            return true;
        }

        /// <summary>
        /// Kópia dokladu z žurnálu modulu: účtenka podľa dátumu a čísla, uzávierka podľa dátumu.
        /// </summary>
        public void PrintCopyDocument(DocumentType documentType, DateTime date, int documentNo)
        {
            // The date is sent without time; documentNo goes through Field.
            Send(0, "COPY", (int)documentType, date.ToString("dd.MM.yyyy", Inv), documentNo);
        }

        public bool SetTime(DateTime dateTime)
        {
            // The DateTime goes through Field and so uses DateFormat.
            Send(0, "TIME", dateTime);
            return true;
        }

        public bool CopyLastDayReport()
        {
            Send(0, "COPY", (int)DocumentType.DayReport);
            return true;
        }

        public bool CopyLastMonthReport() { throw new MessageException(Resources.NotSupportedCommand); }

        public bool PrintFreeText(string text)
        {
            PrintNonFiscal(new[] { new TextItem(text) });
            return true;
        }

        /// <summary>
        /// Displej modulu (lineárne pozície od 1, riadky po DisplayLength znakov), pri externom displeji zariadenia s kódmi ExternDisplayCodes.
        /// </summary>
        void Display(Action<ICash> external, string command, params object[] args)
        {
            // With external display codes, the lambda goes to CashPrinter.WithExternalDislay and
            // no command is sent to the module.
            if (!string.IsNullOrWhiteSpace(Config.ExternDisplayCodes))
                CashPrinter.WithExternalDislay(Config.ExternDisplayCodes, external);
            else
                Send(0, command, args);
        }

        public void DisplayRunDemo()
        {
            int n = Config.DisplayLength;
            Display(c => c.DisplayRunDemo(), "DISPLAY", 1, (Config.DisplayDemoTextLine1 ?? "").PadRight(n).Substring(0, n) + Config.DisplayDemoTextLine2);
        }

        public void DisplayText(int position, string text) { Display(c => c.DisplayText(position, text), "DISPLAY", position, text); }

        public void DisplayClear() { Display(c => c.DisplayClear(), "DISPLAYCLEAR"); }

        public void DisplayData(DisplayData data) { Display(c => c.DisplayData(data), "DISPLAY", 1, data.GetText(2, Config.DisplayLength)); }

        public CommandReturnInfo CashIn(decimal val, string text, MediumOfPayment? mop) { return CashMove("CASHIN", val, text, mop); }

        public CommandReturnInfo CashOut(decimal val, string text, MediumOfPayment? mop) { return CashMove("CASHOUT", val, text, mop); }

        CommandReturnInfo CashMove(string command, decimal val, string text, MediumOfPayment? mop)
        {
            // Without a medium, Cash is used. The reply must hold the document number and date.
            var r = Send(2, command, val, PaymentNo(mop ?? MediumOfPayment.Cash), text);
            return new CommandReturnInfo { DocumentNo = int.Parse(r[0], Inv), DocumentDate = ParseDate(r[1]) };
        }

        /// <summary>
        /// Koľko dokladov a denných uzávierok sa ešte zmestí do fiškálnej pamäte.
        /// </summary>
        public JournalStateInfo GetJournalMemoryState()
        {
            var info = GetExtendedInfo();
            return new JournalStateInfo { Message = string.Format("Vo fiškálnej pamäti zostáva miesto na {0} dokladov a {1} denných uzávierok.", info.CountRestBills, info.CountRestDayReport) };
        }

        public void ExportJournalToExternDevice() { throw new MessageException(Resources.NotSupportedCommand); }

        public void PrintIntervalReport(IntervalReport report)
        {
            if (report.StartEndIsDate)
                Send(0, "INTERVAL", "D", report.StartDate.ToString("dd.MM.yyyy", Inv), report.EndDate.ToString("dd.MM.yyyy", Inv), report.Detail ? 1 : 0);
            else
                Send(0, "INTERVAL", "C", report.StartNo, report.EndNo, report.Detail ? 1 : 0);
        }

        public void AffirmCurrentInspectionRequest() { throw new MessageException(Resources.NotSupportedCommand); }

        /// <summary>
        /// Testovací mód modulu, alebo tréningový mód predaja.
        /// </summary>
        public bool GetTestModeState()
        {
            // Training sale mode answers without querying the module.
            return Config.SaleMode == FMTelralixSaleMode.Training || GetExtendedInfo().TestMode;
        }

        public bool CheckPortIdentity(PortChangeEventArgs e)
        {
            return Config.Port == e.COMPortNo;
        }

        public void Dispose()
        {
            if (serialPort != null)
                serialPort.ClosePort(false);
        }

        #endregion
    }
}
