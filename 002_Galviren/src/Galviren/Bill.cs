/*
 * Models a sale bill or command batch and converts it between the windows-1250 bill XML and
 * printer text lines. BillFromFile reads the file, retrying reads that fail with an I/O error, and
 * hands the text to BillFromXml. BillFromXml fills the header values from attributes or same-named
 * child elements, collects items, commands, EET data and pay data in document order, and sorts
 * payments by the priority in their medium's XmlTag attribute. ToStringList walks the items and
 * inserts the summary (total, payments, change, VAT table, EET lines, document line) once, at the
 * first "suma" line or at the end. BillToXml writes the same layout back.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Galviren.Classes;
using Galviren.Classes.ProcessingData;
using Galviren.Properties;
using Tools.ComponentModel.Design;
using Tools.GalvirenIO;

namespace Galviren
{
    /// <summary>
    /// A bill (sale document) or a batch of commands, read from and written to the bill XML
    /// ("blocek" root: items, texts, payments, commands, EET data; see BillFromXml).
    /// </summary>
    [ComVisible(false)]
    public class Bill
    {
        #region Data

        public DeviceInfo DeviceInfo { get; set; }
        /// <summary>
        /// The POS program's own document number, echoed in the answer.
        /// </summary>
        public string DocumentIdent { get; set; }
        /// <summary>
        /// The lists start empty rather than null; BillFromXml adds to BillItems and Commands
        /// directly, and ToStringList skips null entries but not a null list.
        /// </summary>
        public List<BillItem> BillItems { get; set; } = new List<BillItem>();
        public List<Payment> Payments { get; set; } = new List<Payment>();
        public List<CommandDef> Commands { get; set; } = new List<CommandDef>();
        public BillType BillType { get; set; }
        public bool NonFiscal { get; set; }
        /// <summary>
        /// Whether the sender wants an answer (file server: the .xin file); true unless the bill says otherwise.
        /// </summary>
        public bool RerutnAnswer { get; set; } = true;
        /// <summary>
        /// Extra copies to print (null or 0: the bill once).
        /// </summary>
        public int? CountOfCopies { get; set; }
        public bool? AutoOpenDrawer { get; set; }
        public BillCutMode BillCutMode { get; set; }
        public string CurrencySymbol { get; set; }
        public int CreditCardNo { get; set; }
        public EETData EETData { get; set; }
        public PayData PayData { get; set; }

        public AnswerCollection ReturnedAnswerCollection { get; set; } = new AnswerCollection();
        /// <summary>
        /// These are not read from XML; GetBillDocNumberAndInfoElement writes the number only when
        /// it is positive and the date only when it is not DateTime.MinValue.
        /// </summary>
        public int NewBillNo { get; set; }
        public DateTime NewBillSaleDate { get; set; }

        public FileInfo FileInfo { get; set; }
        public string OriginalXml { get; set; }

        /// <summary>
        /// The total line: its text and font come from the bill's "suma" line when there is one;
        /// it is printed when the bill sells anything.
        /// </summary>
        public TotalDesc TotalInfo
        {
            get
            {
                // Only the first "suma" line counts. Example: sale items with TotalPrice 2.50 and
                // 1.20 give PrintTotal true and a total of 3.70; a bill with no sale items gives
                // PrintTotal false and 0.
                var sum = BillItems.FirstOrDefault(x => x != null && x.ItemType == ItemType.TotalSumar);
                var font = sum?.Font ?? new FontAttribute { Bold = true, DoubleHeight = true };
                return new TotalDesc(SaleItems.Any(), SaleItems.Sum(x => x.TotalPrice), string.IsNullOrEmpty(sum?.Name) ? Resources.BillTotal : sum.Name, CurrencySymbol ?? GlobalGalviren.PrimaryCurrencySymbol, font);
            }
        }

        IEnumerable<BillItem> SaleItems
        {
            // Only Normal items are sales; text, separator, "suma" and logo lines add nothing to
            // the total or the VAT table.
            get { return BillItems.Where(x => x != null && x.ItemType == ItemType.Normal); }
        }

        [ComVisible(false)]
        public class Payment
        {
            public Payment()
            {
            }

            public Payment(MediumOfPayment mediumOfPayment, decimal paymentValue, string currencySymbol)
            {
                MediumOfPayment = mediumOfPayment;
                PaymentValue = paymentValue;
                CurrencySymbol = currencySymbol;
            }

            public MediumOfPayment MediumOfPayment { get; set; }
            public decimal PaymentValue { get; set; }
            public string CurrencySymbol { get; set; }
        }

        #endregion

        #region Print format

        public interface IBillFormatSettings
        {
            TotalDesc TotalInfo { get; }
            string AdditionalNonFiscalBanner { get; }
            string AdditionalNonFiscalFooter { get; }
            int NormalLineLength { get; }
            int AltLineLength { get; }
            bool DisableFormating { get; }
            /// <summary>
            /// Discounts get their own line; otherwise the item shows the discounted price.
            /// </summary>
            bool SendDiscount { get; }
            /// <summary>
            /// With SendDiscount: the item shows the discounted price and an information line below it.
            /// </summary>
            bool SendDiscountAsText { get; }
            bool DiscountShowPercentage { get; }
            string DiscountItemText { get; }
            bool PrintCode { get; }
            /// <summary>
            /// With PrintCode: the code goes on its own line before the name instead of after it.
            /// </summary>
            bool PrintCodeAlone { get; }
        }

        [ComVisible(false)]
        public class DefaultBillFormatSettings : IBillFormatSettings
        {
            public DefaultBillFormatSettings(TotalDesc totalInfo)
            {
                TotalInfo = totalInfo;
            }

            public TotalDesc TotalInfo { get; set; }
            public string AdditionalNonFiscalBanner { get; set; }
            public string AdditionalNonFiscalFooter { get; set; }
            public int NormalLineLength { get; set; } = 42;
            public int AltLineLength { get; set; } = 56;
            public bool DisableFormating { get; set; }
            public bool SendDiscount { get; set; }
            public bool SendDiscountAsText { get; set; }
            public bool DiscountShowPercentage { get; set; }
            public string DiscountItemText { get; set; }
            public bool PrintCode { get; set; }
            public bool PrintCodeAlone { get; set; }
        }

        /// <summary>
        /// The bill as printer lines: banner, the lines in bill order (the total, payments, VAT
        /// recapitulation and EET codes at the "suma" line or after the last line), footer.
        /// </summary>
        public List<TextItem> ToStringList(IBillFormatSettings settings)
        {
            // Without settings, the defaults (42 and 56 columns, no discount or code options) use
            // this bill's own TotalInfo.
            var s = settings ?? new DefaultBillFormatSettings(TotalInfo);
            var lines = new List<TextItem>();
            if (!string.IsNullOrEmpty(s.AdditionalNonFiscalBanner)) lines.Add(new TextItem(s.AdditionalNonFiscalBanner, new FontAttribute()));
            // The flag makes the summary appear once: later "suma" lines are skipped, and the
            // summary is appended after the last line only when no "suma" line came.
            bool summary = false;
            foreach (var item in BillItems.Where(x => x != null))
            {
                switch (item.ItemType)
                {
                    // Logo items match no case and add no text line.
                    case ItemType.Normal: AddItem(lines, item, s); break;
                    case ItemType.TextItem: lines.Add(new TextItem(item.Name ?? "", item.Font)); break;
                    case ItemType.SeparatorItem: lines.Add(new TextItem(new string('-', Width(item.Font, s)), item.Font)); break;
                    case ItemType.TotalSumar:
                        if (!summary) AddSummary(lines, s);
                        summary = true;
                        break;
                }
            }
            if (!summary) AddSummary(lines, s);
            if (!string.IsNullOrEmpty(s.AdditionalNonFiscalFooter)) lines.Add(new TextItem(s.AdditionalNonFiscalFooter, new FontAttribute()));
            return lines;
        }

        static int Width(FontAttribute font, IBillFormatSettings s)
        {
            // A non-positive normal length falls back to 42 and a non-positive alternate length
            // falls back to the normal one before GetLineLength picks by font.
            int normal = s.NormalLineLength > 0 ? s.NormalLineLength : 42;
            return FontAttribute.GetLineLength(font, normal, s.AltLineLength > 0 ? s.AltLineLength : normal, s.DisableFormating);
        }

        static void AddCols(List<TextItem> lines, string left, string right, int width, FontAttribute font = null)
        {
            font = font ?? new FontAttribute();
            // The two texts share a line only with at least one space between them. Example: at
            // width 42, a 6-character left text and a 4-character right text fit, and the right
            // text is padded to 36 so that it ends at column 42. Otherwise the left text takes one
            // line and the right text is right-aligned on the next.
            if (left.Length + right.Length + 1 <= width)
                lines.Add(new TextItem(left + right.PadLeft(width - left.Length), font));
            else
            {
                lines.Add(new TextItem(left, font));
                lines.Add(new TextItem(right.PadLeft(width), font));
            }
        }

        static string Money(decimal value)
        {
            // Printing uses the UI culture's decimal separator, while ParseDec reads either
            // separator; Num drops trailing zeros, so 21 prints as "21" and 2.5 as "2.5" in that
            // culture's style.
            return value.ToString("0.00", Thread.CurrentThread.CurrentUICulture);
        }

        static string Num(decimal value)
        {
            return value.ToString("0.###", Thread.CurrentThread.CurrentUICulture);
        }

        void AddItem(List<TextItem> lines, BillItem item, IBillFormatSettings s)
        {
            int w = Width(null, s);
            decimal q = item.Quantity ?? 1, price = item.Price ?? 0, d = item.DiscountValue;
            // The shown amount already includes the discount when discounts are not sent
            // separately or are sent as text. Example: quantity 2 with a discount and SendDiscount
            // false gives amount = TotalPrice and unit = TotalPrice / 2.
            bool discounted = d != 0 && (!s.SendDiscount || s.SendDiscountAsText);
            decimal amount = discounted ? item.TotalPrice : price;
            // With a zero quantity the unit price comes from UnitPrice, so there is no division by
            // zero.
            decimal unit = discounted && q != 0 ? amount / q : (item.UnitPrice ?? 0);
            string rate = item.Dph?.Value != null ? " " + Num(item.Dph.Value.Value) + "%" : "";
            bool code = s.PrintCode && !string.IsNullOrEmpty(item.Code);
            if (code && s.PrintCodeAlone) lines.Add(new TextItem(item.Code, new FontAttribute()));
            string name = (item.Name ?? "") + (code && !s.PrintCodeAlone ? " " + item.Code : "");
            // One piece with no unit text fits on one line. Otherwise the name goes first and then
            // a quantity line such as "  2 ks x 5,00"; the unit price is shown unsigned, while the
            // amount keeps its sign.
            if (q == 1 && string.IsNullOrEmpty(item.UnitText))
                AddCols(lines, name, Money(amount) + rate, w);
            else
            {
                lines.Add(new TextItem(name, new FontAttribute()));
                AddCols(lines, "  " + Num(q) + (string.IsNullOrEmpty(item.UnitText) ? "" : " " + item.UnitText) + " x " + Money(Math.Abs(unit)), Money(amount) + rate, w);
            }
            // A discount line follows only when discounts are sent separately and the item has
            // one.
            if (d == 0 || !s.SendDiscount) return;
            string label = "  " + (s.DiscountItemText ?? "").Trim();
            if (s.DiscountShowPercentage)
                label += " " + Num(item.DiscountPercent ?? (price != 0 ? Math.Round(Math.Abs(d / price) * 100, 2) : 0)) + "%";
            // The discount prints negated, so 1.50 shows as -1,50. As text it follows the label on
            // the same line without column alignment; otherwise it is right-aligned with the VAT
            // rate.
            if (s.SendDiscountAsText) lines.Add(new TextItem(label + " " + Money(-d), new FontAttribute()));
            else AddCols(lines, label, Money(-d) + rate, w);
        }

        void AddSummary(List<TextItem> lines, IBillFormatSettings s)
        {
            var sale = SaleItems.ToList();
            // With no sale items nothing of the summary is printed, not even the document line.
            if (sale.Count == 0) return;
            int w = Width(null, s);
            // A total from the settings takes precedence over the bill's own.
            var total = s.TotalInfo ?? TotalInfo;
            if (total.PrintTotal)
            {
                lines.Add(new TextItem(new string('-', w), new FontAttribute()));
                AddCols(lines, total.Text ?? "", Money(total.Total ?? 0) + (string.IsNullOrEmpty(total.Currency) ? "" : " " + total.Currency), Width(total.Font, s), total.Font);
            }
            // Payments with medium None are skipped, and a payment's currency is shown only when
            // it is set and differs from the total's.
            foreach (var p in Payments.Where(x => x.MediumOfPayment != MediumOfPayment.None))
                AddCols(lines, EnumTypeConverter.GetDescription(p.MediumOfPayment), Money(p.PaymentValue) + (p.CurrencySymbol != total.Currency && !string.IsNullOrEmpty(p.CurrencySymbol) ? " " + p.CurrencySymbol : ""), w);
            // The change is every payment except None and CashBack, minus the total. Example:
            // total 8.40 and cash 10.00 give 1.60, printed only when there is a cash payment and
            // no explicit CashBack payment.
            decimal change = Payments.Where(x => x.MediumOfPayment != MediumOfPayment.None && x.MediumOfPayment != MediumOfPayment.CashBack).Sum(x => x.PaymentValue) - (total.Total ?? 0);
            if (change > 0 && Payments.Any(x => x.MediumOfPayment == MediumOfPayment.Cash) && !Payments.Any(x => x.MediumOfPayment == MediumOfPayment.CashBack))
                AddCols(lines, EnumTypeConverter.GetDescription(MediumOfPayment.CashBack), Money(change), w);

            if (!NonFiscal)
            {
                // The VAT table has an 8-character rate column, and the rest of the width is split
                // between base and tax, each at least 8 wide. At width 42 both columns are 17.
                int col = Math.Max((w - 8) / 2, 8);
                lines.Add(new TextItem("DPH".PadRight(8) + "základ".PadLeft(col) + "daň".PadLeft(w - 8 - col), new FontAttribute()));
                foreach (var g in sale.GroupBy(x => x.Dph?.Value ?? 0).OrderByDescending(x => x.Key))
                {
                    // The tax is gross minus the rounded net, so base and tax always add up to the
                    // gross. Example: rate 20 with gross 12.00 gives net 10.00 and tax 2.00. Items
                    // without a rate count under 0%, and the highest rate is listed first.
                    decimal gross = g.Sum(x => x.TotalPrice), net = Math.Round(gross / (1 + g.Key / 100), 2, MidpointRounding.AwayFromZero);
                    lines.Add(new TextItem((Num(g.Key) + "%").PadRight(8) + Money(net).PadLeft(col) + Money(gross - net).PadLeft(w - 8 - col), new FontAttribute()));
                }
            }

            var e = EETData;
            if (e != null)
            {
                // The EET lines have no font. FIK is printed when present; otherwise PKP.
                if (!string.IsNullOrEmpty(e.dic_popl)) lines.Add(new TextItem("DIČ: " + e.dic_popl, null));
                lines.Add(new TextItem(string.Format("Provozovna: {0}  Pokladna: {1}", e.id_provoz, e.id_pokl), null));
                lines.Add(new TextItem(string.Format("Účtenka č.: {0}  {1:dd.MM.yyyy HH:mm:ss}", e.porad_cis, e.dat_trzby), null));
                // rezim 1 means the simplified mode; any other value prints the standard one.
                lines.Add(new TextItem("Režim tržby: " + (e.rezim == 1 ? "zjednodušený" : "běžný"), null));
                if (!string.IsNullOrEmpty(e.BKP)) lines.Add(new TextItem("BKP: " + e.BKP, null));
                if (!string.IsNullOrEmpty(e.FIK)) lines.Add(new TextItem("FIK: " + e.FIK, null));
                else if (!string.IsNullOrEmpty(e.PKP)) lines.Add(new TextItem("PKP: " + e.PKP, null));
            }
            // The right column is the time of printing, not NewBillSaleDate.
            AddCols(lines, DocumentIdent ?? "", DateTime.Now.ToString("dd.MM.yyyy HH:mm"), w);
        }

        #endregion

        #region XML

        /// <summary>
        /// Reads a bill or command file. The root's name is free ("blocek"); its attributes:
        /// kodZariadenia, doklad, nefiskalny, odpoved, kopie, otvorZasuvku, rezanie, mena,
        /// uhradaFaktury, cisloKarty. Children in order: polozka, text, oddelovac, suma, logo, the
        /// payments by their XmlTag (hotovost, kredit, ...), prikaz, eetData, payData. Any value
        /// may also be given as a child element of the same name.
        /// </summary>
        public static Bill BillFromXml(string xml, string fileName = null)
        {
            XElement root;
            try
            {
                // Any parse error becomes a MessageException that keeps the original exception as
                // its inner exception.
                root = XDocument.Parse(xml).Root;
            }
            catch (Exception ex)
            {
                throw new MessageException("Účtenka nemá správny formát XML: " + ex.Message, ex);
            }

            // FileInfo is set only when a file name is given; it is passed on to each command.
            var bill = new Bill { OriginalXml = xml, FileInfo = string.IsNullOrEmpty(fileName) ? null : new FileInfo(fileName) };
            string code = Val(root, "kodZariadenia");
            if (!string.IsNullOrEmpty(code)) bill.DeviceInfo = new DeviceInfo { Code = code };
            bill.DocumentIdent = Val(root, "doklad");
            bill.NonFiscal = Bool(root, "nefiskalny") ?? false;
            // A missing or unreadable value keeps the defaults: answer on, fiscal, invoice payment
            // off, cut mode Undefined, card number 0.
            bill.RerutnAnswer = Bool(root, "odpoved") ?? true;
            bill.CountOfCopies = Int(root, "kopie");
            bill.AutoOpenDrawer = Bool(root, "otvorZasuvku");
            bill.BillCutMode = EnumVal<BillCutMode>(root, "rezanie") ?? BillCutMode.Undefined;
            bill.CurrencySymbol = Val(root, "mena");
            bill.BillType = Bool(root, "uhradaFaktury") == true ? BillType.PaperPayment : BillType.None;
            bill.CreditCardNo = Int(root, "cisloKarty") ?? 0;

            var payments = new List<Payment>();
            // Children are read in document order, so item order and the summary position in
            // ToStringList follow the file; element names that are neither known nor a payment tag
            // are skipped here.
            foreach (XElement e in root.Elements())
            {
                switch (e.Name.LocalName)
                {
                    case "polozka": bill.BillItems.Add(BillItem.FromXml(e, ItemType.Normal)); break;
                    case "text": bill.BillItems.Add(BillItem.FromXml(e, ItemType.TextItem)); break;
                    case "oddelovac": bill.BillItems.Add(BillItem.FromXml(e, ItemType.SeparatorItem)); break;
                    case "suma": bill.BillItems.Add(BillItem.FromXml(e, ItemType.TotalSumar)); break;
                    case "logo": bill.BillItems.Add(BillItem.FromXml(e, ItemType.Logo)); break;
                    case "prikaz": bill.Commands.Add(CommandDef.FromXml(e, bill.FileInfo)); break;
                    case "eetData": bill.EETData = EETData.Get(e); break;
                    case "payData": bill.PayData = PayData.Get(e); break;
                    default:
                        // MediumFromTag also accepts enum names. A medium without an XmlTag sorts
                        // last, because PriorityOf gives it int.MaxValue, and OrderBy keeps
                        // document order among equal priorities.
                        var mop = MediumFromTag(e.Name.LocalName);
                        if (mop.HasValue)
                            payments.Add(new Payment(mop.Value, Dec(e, "suma") ?? ParseDec(e.Value) ?? 0, Val(e, "mena") ?? bill.CurrencySymbol ?? GlobalGalviren.PrimaryCurrencySymbol));
                        break;
                }
            }
            // Non-cash payments first, cash after them and cash back last (XmlTag priority).
            bill.Payments = payments.OrderBy(x => PriorityOf(x.MediumOfPayment)).ToList();
            return bill;
        }

        /// <summary>
        /// Reads a bill or command file (windows-1250); null when it cannot be read or parsed.
        /// </summary>
        public static Bill BillFromFile(string fileFullName)
        {
            // An IOException on an existing file is retried after 200 ms up to five times. The
            // sixth failure, a missing file or any other error goes to the handler and returns
            // null.
            for (int i = 0; ; i++)
            {
                try
                {
                    using (var sr = new FileStreamServices().GetStreamReader(fileFullName, Encoding.GetEncoding(1250), 1000))
                        return BillFromXml(sr.ReadToEnd(), fileFullName);
                }
                catch (IOException) when (i < 5 && File.Exists(fileFullName))
                {
                    Thread.Sleep(200);
                }
                catch (Exception ex)
                {
                    GlobalGalviren.HandleException(ex, false);
                    return null;
                }
            }
        }

        public string BillToXml()
        {
            // Defaults are passed as null (nefiskalny only when true, odpoved only when false,
            // rezanie unless Undefined), matching the defaults BillFromXml applies when a value is
            // missing.
            var root = new XElement("blocek")
                .AddAttr("kodZariadenia", DeviceInfo?.Code).AddAttr("doklad", DocumentIdent)
                .AddAttr("nefiskalny", NonFiscal ? (bool?)true : null).AddAttr("odpoved", RerutnAnswer ? null : (bool?)false)
                .AddAttr("kopie", CountOfCopies).AddAttr("otvorZasuvku", AutoOpenDrawer)
                .AddAttr("rezanie", BillCutMode != BillCutMode.Undefined ? BillCutMode.ToString() : null).AddAttr("mena", CurrencySymbol)
                .AddAttr("uhradaFaktury", BillType == BillType.PaperPayment ? (bool?)true : null).AddAttr("cisloKarty", CreditCardNo != 0 ? (int?)CreditCardNo : null);
            foreach (var item in BillItems.Where(x => x != null))
                root.Add(item.ToXml());
            // Payments whose medium has no XmlTag are not written, since their element would have
            // no name; a payment's currency is written only when it differs from the bill's.
            foreach (var p in Payments.Where(x => TagOf(x.MediumOfPayment) != null))
                root.Add(new XElement(TagOf(p.MediumOfPayment), p.PaymentValue).AddAttr("mena", p.CurrencySymbol != CurrencySymbol ? p.CurrencySymbol : null));
            foreach (var c in Commands.Where(x => x != null))
                root.Add(c.ToXml());
            if (EETData != null) root.Add(EETData.Get(EETData));
            if (PayData != null) root.Add(PayData.Get(PayData));
            // The declaration names windows-1250 to match BillFromFile, but the returned string is
            // not encoded by this method.
            return "<?xml version=\"1.0\" encoding=\"windows-1250\"?>\r\n" + root.ToString();
        }

        /// <summary>
        /// The answer's "doklad" element: the POS document number and the printed bill's number and
        /// date; null when the bill carries none of them.
        /// </summary>
        public static XElement GetBillDocNumberAndInfoElement(Bill bill)
        {
            if (bill == null || (string.IsNullOrEmpty(bill.DocumentIdent) && bill.NewBillNo <= 0)) return null;
            var x = new XElement("doklad");
            if (!string.IsNullOrEmpty(bill.DocumentIdent)) x.Add(new XElement("cislo", bill.DocumentIdent));
            if (bill.NewBillNo > 0) x.Add(new XElement("cisloUctenky", bill.NewBillNo));
            // The time is written in a sortable form without a time zone.
            if (bill.NewBillSaleDate != DateTime.MinValue) x.Add(new XElement("cas", bill.NewBillSaleDate.ToString("yyyy-MM-ddTHH:mm:ss")));
            return x;
        }

        internal static string Val(XElement e, string name)
        {
            // An attribute wins over a child element of the same name; when there is neither, the
            // result is null.
            return (string)e.Attribute(name) ?? (string)e.Element(name);
        }

        static decimal? ParseDec(string s)
        {
            decimal d;
            // A comma becomes a dot before invariant parsing, so "12,5" and "12.5" both give 12.5,
            // while "1,234.5" becomes "1.234.5" and gives null. Empty or invalid text also gives
            // null.
            return s != null && decimal.TryParse(s.Trim().Replace(',', '.'), NumberStyles.Number, CultureInfo.InvariantCulture, out d) ? d : (decimal?)null;
        }

        internal static decimal? Dec(XElement e, string name)
        {
            return ParseDec(Val(e, name));
        }

        internal static int? Int(XElement e, string name)
        {
            int i;
            string s = Val(e, name);
            return s != null && int.TryParse(s.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out i) ? i : (int?)null;
        }

        internal static bool? Bool(XElement e, string name)
        {
            string s = (Val(e, name) ?? "").Trim().ToLowerInvariant();
            // "true" and "1" give true, "false" and "0" give false, ignoring case; anything else,
            // including a missing value, gives null, so the caller's default applies.
            return s == "true" || s == "1" ? true : s == "false" || s == "0" ? false : (bool?)null;
        }

        internal static T? EnumVal<T>(XElement e, string name) where T : struct
        {
            T v;
            string s = Val(e, name);
            // Case is ignored, and Enum.TryParse also accepts numeric text, including numbers
            // without a named member.
            return s != null && Enum.TryParse(s.Trim(), true, out v) ? v : (T?)null;
        }

        static XmlTagAttribute XmlTagOf(MediumOfPayment mop)
        {
            // A value without a named member turns into a number string, so GetField finds nothing
            // and the result is null.
            var field = typeof(MediumOfPayment).GetField(mop.ToString());
            return field == null ? null : (XmlTagAttribute)Attribute.GetCustomAttribute(field, typeof(XmlTagAttribute));
        }

        internal static string TagOf(MediumOfPayment mop)
        {
            return XmlTagOf(mop)?.XmlTag;
        }

        static int PriorityOf(MediumOfPayment mop)
        {
            return XmlTagOf(mop)?.Priority ?? int.MaxValue;
        }

        /// <summary>
        /// The medium named by its XmlTag ("hotovost", "kredit", ...) or by its enum name.
        /// </summary>
        internal static MediumOfPayment? MediumFromTag(string tag)
        {
            if (string.IsNullOrEmpty(tag)) return null;
            // The first medium whose tag or name matches the trimmed text, ignoring case, is
            // returned.
            foreach (MediumOfPayment m in Enum.GetValues(typeof(MediumOfPayment)))
                if (string.Equals(TagOf(m), tag.Trim(), StringComparison.OrdinalIgnoreCase) || string.Equals(m.ToString(), tag.Trim(), StringComparison.OrdinalIgnoreCase))
                    return m;
            return null;
        }

        #endregion
    }
}
