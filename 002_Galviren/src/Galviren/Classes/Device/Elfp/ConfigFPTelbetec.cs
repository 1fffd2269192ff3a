/*
 * Holds the settings for a fiscal printing device and shows them in a Windows Forms PropertyGrid,
 * using ComponentModel attributes for names, categories, order, help text and editors. The
 * settings are saved and loaded through XmlSerializer, except members marked XmlIgnore. Most
 * properties wrap a field, and the field initializer is the value kept when saved XML lacks that
 * element. Some setters silently ignore or clamp out-of-range input. Refresh recomputes which
 * properties are browsable from the current values of others, through a per-instance
 * DynamicAttributeManager, so it has to run after those values change. LoadPaymentsState asks an
 * Elfp object for the payment registration state, writes the result into PaymentsMode and its
 * description, closes the device connection, then calls Refresh and redraws any attached
 * PropertyGrid.
 */
using System;
using Tools;
using Galviren;
using System.Xml.Serialization;
using Tools.ComponentModel.Design;
using System.ComponentModel;
using Galviren.Classes;


namespace Galviren.Classes.Device.Elfp
{
    /// <summary>
    /// ComVisible(false) hides this type from COM even if the assembly as a whole is COM-visible.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class ConfigFPTelbetec : ExpandableObject, ICloneable, IDynamicAttributeManager
    {
        /// <summary>
        /// Category names shared by the properties below; the leading digit keeps the groups in
        /// this order wherever categories are sorted as text.
        /// </summary>
        public const string CategoryDiscount = "2. Zľavy";
        public const string CategoryBasic = "1. Základné";
        public const string CategoryJournal = "3. Elektronický žurnál";
        public const string CategoryPrint = "4. Účtenka a tlač";
        public const string CategoryExt = "5. Rozšírené";
        public const string CategoryBarCode = "6. Čiarový kód";

        #region Settings
        /// <summary>
        /// Not browsable but still serialized, so a stored value replaces this default on load.
        /// </summary>
        private string version = "1.2.0.0";
        
        [Browsable(false)]
        public string Version 
        { get { return version; } set { version = value; } }
       

        /// <summary>
        /// USB by default; Refresh uses this value to choose the visible group: Speed and LinkedNo
        /// for RS232, IpAddress and TcpPort for TCPIP, and PortAuto for USB.
        /// </summary>
        private ElfpConnType commType = ElfpConnType.USB;

        [DisplayName("Spôsob zapojenia")]
        [OrderProperty(105)]
        [Category(CategoryBasic)]
        [Description("Spôsob zapojenia zariadenia.")]
        [Browsable(true)]
        public ElfpConnType ConnType
        {
            get { return commType; }
            set { commType = value; }
        }

        /// <summary>
        /// ListProperty only offers the listed rates in the grid; the setter checks nothing, so any
        /// integer read from XML is kept.
        /// </summary>
        private int speed = 115200;

        [DisplayName("Rýchlosť komunikácie")]
        [OrderProperty(130)]
        [Category(CategoryBasic)]
        [Browsable(true)]
        [Description("Komunikačná rýchlosť")]
        [ListProperty(9600, 19200, 38400, 57600, 115200)]
        public int Speed
        {
            get { return speed; }
            set { speed = value; }
        }

        private int linkedNo = 2;

        [DisplayName("Číslo zariadenia")]
        [OrderProperty(133)]
        [Category(CategoryBasic)]
        [Description("Číslo zariadenia na linkovej vrstve.")]
        [Browsable(true)]
        public int LinkedNo
        {
            get { return linkedNo; }
            // A value outside 2..255 is dropped without an error and the previous value stays,
            // e.g. setting 1 on a fresh instance leaves 2.
            set { if (value < 2 || value > 255) return; linkedNo = value; }
        }

        /// <summary>
        /// Auto-property that starts as null and is not validated; it is shown only when ConnType
        /// is TCPIP.
        /// </summary>
        [DisplayName("IP Adresa")]
        [OrderProperty(150)]
        [Category(CategoryBasic)]
        [Description("IP adresa zaraidenia")]
        [Browsable(true)]
        public string IpAddress
        { get; set; }

        private int tcpPort = 49999;

        [DisplayName("TCP Port")]
        [OrderProperty(151)]
        [Category(CategoryBasic)]
        [Description("TCP port zariadenia na ktorom počúva")]
        [Browsable(true)]
        public int TcpPort
        {
            get { return tcpPort; }
            // A value outside 1..65535 is ignored and the previous port (49999 by default) stays.
            set { if (value < 1 || value > 65535) return; tcpPort = value; }
        }

        /// <summary>
        /// Shown only for USB, but its value also decides whether Port is shown. See Refresh: with
        /// USB and PortAuto true, Port is hidden; with RS232, Port is shown whatever PortAuto
        /// holds.
        /// </summary>
        bool portAuto = false;
        [DisplayName("Číslo portu - automaticky (len USB)")]
        [OrderProperty(109)]
        [Category(CategoryBasic)]
        [Description("Aplikácia nájde automaticky, na ktorom porte je EFox pripojený. Táto automatika funguje len pre EFox, ktorý je zapojený cez USB. Ak zákazník používa len jeden EFox cez USB, je vhodné nechať aplikáciu samu, nech si hľadá EFox automaticky, aby sa vyhlo problémom pri zmene portu, ktorá môže nastať samovoľne vzhľadom na operačný systém.")]
        [Browsable(true)]
        public bool PortAuto
        {
            get { return portAuto; }
            set { portAuto = value; }
        }

        private int port = 1;

        [DisplayName(" └Číslo portu")]
        [OrderProperty(110)]
        [Category(CategoryBasic)]
        [Description("Číslo komunikačného portu.")]
        [Browsable(true)]
        public int Port
        {
            get { return port; }
            // A value outside 1..255 is ignored, so an invalid stored port falls back to the
            // previous value, 1 on a fresh instance.
            set { if (value < 1 || value > 255) return; port = value; }
        }

        /// <summary>
        /// Fiscal unless a saved configuration says otherwise.
        /// </summary>
        private SaleMode saleMode = Classes.Device.Elfp.SaleMode.Fiscal;

        [DisplayName("Mód predaja")]
        [OrderProperty(5)]
        [Category(CategoryBasic)]
        [Description("Mód predaja definuje ako sa budú účtovať účtenky. Fislákny mód je normálny predaj. V tréningovom móde sa tlačia testovacie účtenky, ktoré treba uchovávať pre daňový úrad. Nefiskálny mód (textový) je mód, v ktorom sa tlačí len text a účtenky nie je potebné uchovávať.")]
        [Browsable(true)]
        public SaleMode SaleMode
        {
            get { return saleMode; }
            set { saleMode = value; }
        }

        /// <summary>
        /// XmlIgnore means this placeholder is what every loaded instance shows until
        /// LoadPaymentsState writes the device state here. The UIElfpPaymentsEditor attached below
        /// is the grid's way into that editing.
        /// </summary>
        private string paymentsMode = "Kliknite pre načítanie...";

        [XmlIgnore]
        [DisplayName("Evidencia platidiel")]
        [OrderProperty(6)]
        [Category(CategoryBasic)]
        [Description("Nastavenie platidiel.")]
        [Browsable(true)]
        [Editor(typeof(UIElfpPaymentsEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public string PaymentsMode
        {
            get { return paymentsMode; }
            set { paymentsMode = value; }
        }

        /// <summary>
        /// Not serialized and not browsable; Refresh copies it into the DescriptionAttribute of
        /// PaymentsMode, so the grid help for PaymentsMode follows whatever text LoadPaymentsState
        /// left here.
        /// </summary>
        private string paymentsModeDescription = "Nastavenie evidencie platidiel. Aby sa nastavenie zobrazilo, stlačte test komunikácie alebo kliknite na konfiguráciu nastavenia.";

        [XmlIgnore]
        [Browsable(false)]
        public string PaymentsModeDescription
        {
            get { return paymentsModeDescription; }
            set { paymentsModeDescription = value; }
        }

        /// <summary>
        /// Empty until set; nothing here checks its format.
        /// </summary>
        private string serialNumber = "";

        [DisplayName("Identifikačné číslo")]
        [OrderProperty(7)]
        [Category(CategoryBasic)]
        [Description("Identifikačné číslo zariadenia (sériové číslo), ktoré sa použije pre jednoznačnú identifikáciu zariadenia.")]
        [Browsable(true)]
        public string SerialNumber
        {
            get { return serialNumber; }
            set { serialNumber = value; }
        }

        /// <summary>
        /// One field behind two properties: ProtocolVersion is the read-only value shown in the
        /// grid, ProtocolVersion_ is the hidden writable path. Both are XmlIgnore, so the version
        /// is never persisted and starts empty after each load.
        /// </summary>
        private string protocolVersion = "";

        [ReadOnly(true)]
        [XmlIgnore]
        [DisplayName("Verzia protokolu (firmware)")]
        [OrderProperty(10)]
        [Category(CategoryBasic)]
        [Description("Verzia komunikačného protokolu (verzia firmware) zariadena. Verzia sa prečíta po úspešnom teste komunikácie.")]
        [Browsable(true)]
        public string ProtocolVersion
        {
            get { return protocolVersion; }
        }

        /// <summary>
        /// Hidden setter for the field also shown by ProtocolVersion, since a get-only property
        /// cannot be assigned from outside.
        /// </summary>
        [XmlIgnore]
        [Browsable(false)]
        public string ProtocolVersion_
        {
            get { return protocolVersion; }
            set { protocolVersion = value; }
        }

        /// <summary>
        /// Shown only while SendDiscountItem is true (see Refresh).
        /// </summary>
        bool discountShowPercentage;

        [DisplayName(" └Zobraziť aj percentuálnu zľavu")]
        [OrderProperty(210)]
        [Category(CategoryDiscount)]
        [Description("Na účtenke bude zľava vyčíslená nie len hodnotou, ale bude tam aj percentuálna zľava. Nevýhodou je, že percentuálna informácia je oveľa výrečnejšia a vo väčšine prípadov býva malá.")]
        [Browsable(true)]
        public bool DiscountShowPercentage
        {
            get { return discountShowPercentage; }
            set { discountShowPercentage = value; }
        }

        /// <summary>
        /// Master switch for the discount group: when false, Refresh hides DiscountShowPercentage,
        /// DiscountPrintAtEnd and SendDiscountItemAsText, and DiscountText as well.
        /// </summary>
        private bool sendDiscountItem = true;

        [DisplayName("Posielať zľavu")]
        [OrderProperty(200)]
        [Category(CategoryDiscount)]
        [Description("Zľava sa bude na zariadenie posielaľ ako položka. Ak túto možnosť nezvolíte, potom sa bude posielať k položkám už zľavnená cena.")]
        [Browsable(true)]
        public bool SendDiscountItem
        {
            get { return sendDiscountItem; }
            set { sendDiscountItem = value; }
        }

        /// <summary>
        /// Shown only while SendDiscountItem is true.
        /// </summary>
        bool discountPrintAtEnd;

        [DisplayName(" └Sumárne na konci dokladu")]
        [OrderProperty(205)]
        [Category(CategoryDiscount)]
        [Description("Zľava sa nebude vypisovať ku každej položke zvlášť, ale bude sa sumárne vypisovať na konci dokladu.")]
        [Browsable(true)]
        public bool DiscountPrintAtEnd
        {
            get { return discountPrintAtEnd; }
            set { discountPrintAtEnd = value; }
        }

        /// <summary>
        /// Shown only while SendDiscountItem is true; together with it, it also decides whether
        /// DiscountText is visible.
        /// </summary>
        bool sendDiscountItemAsText;

        [DisplayName(" └Zľava ako informačný text")]
        [OrderProperty(220)]
        [Category(CategoryDiscount)]
        [Description("Cena k tovaru bude zobrazená už zľavnená a pod túto cenu sa zobrazí informačne hodnota aplikovanej zľavy. Výhoda je, že na uzávierke sa nevyčísľuje hodnota zľavy. Nevýhou je menšia prehľadnosť účtenky.")]
        [Browsable(true)]
        public bool SendDiscountItemAsText
        {
            get { return sendDiscountItemAsText; }
            set { sendDiscountItemAsText = value; }
        }
  
        /// <summary>
        /// Visible only when SendDiscountItem and SendDiscountItemAsText are both true; the value
        /// is kept while hidden.
        /// </summary>
        private string discountText = "Aplikovaná zľava";

        [DisplayName("  └Informačný text")]
        [OrderProperty(230)]
        [Category(CategoryDiscount)]
        [Description("Inforačný text zľavy. Obyčajne býva \"Aplikovaná zľava\".")]
        [Browsable(true)]
        public string DiscountText
        {
            get { return discountText; }
            set { discountText = value; }
        }

        /// <summary>
        /// When true, Refresh hides both demo text lines; when false they appear for editing.
        /// </summary>
        private bool demoTextTime = true;

        [DisplayName("Display demo je čas")]
        [OrderProperty(400)]
        [Category(CategoryExt)]
        [Description("Demo text na displeji je dátum a čas. Ak nie, budete môcť nastaviť vlastný text.")]
        [Browsable(true)]
        public bool DemoTextTime
        {
            get { return demoTextTime; }
            set { demoTextTime = value; }
        }

        /// <summary>
        /// Leading spaces are part of the stored text.
        /// </summary>
        private string displayDemoTextLine1 = "   VÍTAME VÁS";

        [DisplayName(" └Display demo text 1.riadok")]
        [OrderProperty(405)]
        [Category(CategoryExt)]
        [Description("Text v prvom riadku na zobrazovacom zariadení, keď sa zobrazuje demo text.")]
        [Browsable(true)]
        public string DisplayDemoTextLine1
        {
            get { return displayDemoTextLine1; }
            set { displayDemoTextLine1 = value; }
        }

        private string displayDemoTextLine2 = " PRÍJEMNÝ NÁKUP";

        [DisplayName(" └Display demo text 2.riadok")]
        [OrderProperty(410)]
        [Category(CategoryExt)]
        [Description("Text v druhom riadku na zobrazovacom zariadení, keď sa zobrazuje demo text.")]
        [Browsable(true)]
        public string DisplayDemoTextLine2
        {
            get { return displayDemoTextLine2; }
            set { displayDemoTextLine2 = value; }
        }

        /// <summary>
        /// A value outside 10..40 is ignored and the previous length (16 by default) stays.
        /// </summary>
        int displayLineLength = 16;

        [DisplayName("Počet znakov displeja")]
        [OrderProperty(411)]
        [Category(CategoryExt)]
        [Description("Počet znakov displeja v jednom riadku.")]
        [Browsable(true)]
        public int DisplayLineLength
        {
            get { return displayLineLength; }
            set { if (value < 10 || value > 40) return; displayLineLength = value; }
        }

        /// <summary>
        /// Stored as one string as typed; nothing in this class splits the comma-separated list.
        /// </summary>
        private string externDisplayCodes = "";

        [DisplayName("Kód externého displeja")]
        [OrderProperty(412)]
        [Category(CategoryExt)]
        [Description("Kód externého displeja. Môžete zadať viac displejov a oddeliť ich čiarkou.")]
        [Browsable(true)]
        public string ExternDisplayCodes
        {
            get { return externDisplayCodes; }
            set { externDisplayCodes = value; }
        }

        /// <summary>
        /// Hidden from the grid but serialized, so it can only be changed through the saved XML or
        /// code.
        /// </summary>
        private bool printDashLineAtTop = true;

        // pomlckova ciara na zaciatku
        [Browsable(false)]
        public bool PrintDashLineAtTop
        {
            get { return printDashLineAtTop; }
            set { printDashLineAtTop = value; }
        }

        // profil formatovania
        private int formatProfileNo = 3;

        /// <summary>
        /// Serialized integer behind FormatProfile. The enum view is XmlIgnore, so only this number
        /// reaches the XML.
        /// </summary>
        [Browsable(false)]
        public int FormatProfileNo
        {
            get { return formatProfileNo; }
            set { formatProfileNo = value; }
        }

        [DisplayName("Formátovanie položiek")]
        [OrderProperty(405)]
        [Category(CategoryPrint)]
        [Description("Spôsob formátovania položiek.")]
        [Browsable(true)]
        [XmlIgnore]
        public FPFormatProfile FormatProfile
        {
            // The casts are unchecked both ways: an integer with no matching FPFormatProfile
            // member still converts and comes back as that number.
            get { return (FPFormatProfile)FormatProfileNo; }
            set { FormatProfileNo = (int)value; }
        }

        /// <summary>
        /// Created per instance, but Clone copies only the reference, so a clone edits the same
        /// collection.
        /// </summary>
        private BillItemFormats billItemFormats = new BillItemFormats();

        [DisplayName("Formátovanie dokladu")]
        [OrderProperty(405)]
        [Category(CategoryPrint)]
        [Description("Definícia formátovania dokladu.")]
        [Browsable(true)]
        [Editor(typeof(UICollectionEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public BillItemFormats BillItemFormats
        {
            get { return billItemFormats; }
            set { billItemFormats = value; }
        }

        /// <summary>
        /// Logo slot number, where 0 means no logo.
        /// </summary>
        private int headerBitmapId;

        [DisplayName("Horné grafické logo")]
        [OrderProperty(413)]
        [Category(CategoryPrint)]
        [Description("Poradové číslo horného grafického loga. Ak sa nemá tlačiť žiadne, potom nastavte 0. Maximálna výška je 512px, šírka je daná typom tlačiarne a pohybuje sa v rozmedzí 256px až 512px.")]
        [Browsable(true)]
        public int HeaderBitmapId
        {
            get { return headerBitmapId; }
            // Unlike most setters here, an out-of-range value resets to 0 instead of being
            // ignored, e.g. 9 or -1 turns the logo off.
            set { if (value < 0 || value > 8) { headerBitmapId = 0; return; } headerBitmapId = value; }
        }

        int trailerBitmapId;

        [DisplayName("Dolné grafické logo")]
        [OrderProperty(418)]
        [Category(CategoryPrint)]
        [Description("Poradové číslo dolného grafického loga. Ak sa nemá tlačiť žiadne, potom nastavte 0. Maximálna výška je 512px, šírka je daná typom tlačiarne a pohybuje sa v rozmedzí 256px až 512px.")]
        [Browsable(true)]
        public int TrailerBitmapId
        {
            get { return trailerBitmapId; }
            // Same rule as HeaderBitmapId: anything outside 0..8 becomes 0.
            set { if (value < 0 || value > 8) { trailerBitmapId = 0; return; } trailerBitmapId = value; }
        }

        bool printCodeGoods;

        // tlacit kod tovaru
        [DisplayName("Tlačiť kód tovaru")]
        [OrderProperty(420)]
        [Category(CategoryPrint)]
        [Description("Na účtenku tlačiť kód tovaru.")]
        [Browsable(true)]
        public bool PrintCodeGoods
        {
            get { return printCodeGoods; }
            set { printCodeGoods = value; }
        }

        /// <summary>
        /// Shown only while PrintCodeGoods is true.
        /// </summary>
        bool printCodeAlone;

        [DisplayName(" └Tlačiť kód na samostatný riadok")]
        [OrderProperty(421)]
        [Category(CategoryPrint)]
        [Description("Kód tovaru netlačiť za názov položky, ale tlačiť ho pred názov položky na samostatný riadok.")]
        [Browsable(true)]
        public bool PrintCodeAlone
        {
            get { return printCodeAlone; }
            set { printCodeAlone = value; }
        }

        /// <summary>
        /// When false, Refresh hides CheckDateTimeTolerance and TimeAutoCorrection.
        /// </summary>
        private bool checkDateTime = true;

        [DisplayName("Kontrolovať čas")]
        [OrderProperty(430)]
        [Category(CategoryExt)]
        [Description("Definuje, či sa pred predajom bude kontrolovať, či má zariadenie správne nastavený čas.")]
        [Browsable(true)]
        public bool CheckDateTime
        {
            get { return checkDateTime; }
            set { checkDateTime = value; }
        }

        private int checkDateTimeTolerance = 90;

        [DisplayName(" └Tolerancia (min)")]
        [OrderProperty(440)]
        [Category(CategoryExt)]
        [Description("Tolerancia odchýlky od aktuálneho času. Odporúčame 90minút. Ak dáte menej ako 60minút, zákazník nebude môcť predávať po časovom prechode dokiaľ zariadenie nanastavý.")]
        [Browsable(true)]
        public int CheckDateTimeTolerance
        {
            get { return checkDateTimeTolerance; }
            // Minutes; a value outside 0..300 is ignored and the previous tolerance (90 by
            // default) stays.
            set { if (value < 0 || value > 300) return; checkDateTimeTolerance = value; }
        }

        /// <summary>
        /// Shown only while CheckDateTime is true.
        /// </summary>
        bool timeAutoCorrection = true;

        [DisplayName(" └Automatická korekcia (od 5 do 90 minút)")]
        [OrderProperty(445)]
        [Category(CategoryExt)]
        [Description("Automaticka korekcia času, ak sa zariadenie od počítača odchyľuje o viac ako 5 minút a menej ako 90 minút.")]
        [Browsable(true)]
        public bool TimeAutoCorrection
        {
            get { return timeAutoCorrection; }
            set { timeAutoCorrection = value; }
        }

        /// <summary>
        /// Hidden but serialized lower bound in minutes. The 5..90 range written into
        /// TimeAutoCorrection's display name is literal text and does not follow these two fields.
        /// </summary>
        int timeAutoCorrectionMin = 5;

        [DisplayName("  └Dolná hranica (min)")]
        [OrderProperty(446)]
        [Category(CategoryExt)]
        [Description("")]
        [Browsable(false)]
        public int TimeAutoCorrectionMin
        {
            get { return timeAutoCorrectionMin; }
            set { timeAutoCorrectionMin = value; }
        }

        /// <summary>
        /// Hidden but serialized upper bound in minutes, paired with TimeAutoCorrectionMin.
        /// </summary>
        int timeAutoCorrectionMax = 90;
        [DisplayName("  └Horná hranica (min)")]
        [OrderProperty(447)]
        [Category(CategoryExt)]
        [Description("")]
        [Browsable(false)]
        public int TimeAutoCorrectionMax
        {
            get { return timeAutoCorrectionMax; }
            set { timeAutoCorrectionMax = value; }
        }

        /// <summary>
        /// Count of automatic copies; the setter does not check the range.
        /// </summary>
        private int autoInvoicePaperCopy = 1;

        [DisplayName("Počet automatickej kópie úhrady faktúry")]
        [OrderProperty(450)]
        [Category(CategoryExt)]
        [Description("Ak je účtovaná úhrada/vrátenie faktúry, automaticky bude vytlačený aj daný počet kópií dokladu.")]
        [Browsable(true)]
        public int AutoInvoicePaperCopy
        {
            get { return autoInvoicePaperCopy; }
            set { autoInvoicePaperCopy = value; }
        }

        /// <summary>
        /// Edited with the multiline string editor, so the value may hold line breaks.
        /// </summary>
        private string nonFiscalDocumentBanner = "";

        [DisplayName("Hlavička nefiskálneho dokladu")]
        [OrderProperty(460)]
        [Category(CategoryExt)]
        [Description("Hlavička nefiskálneho dokladu, ktorá sa celá vytlačí na začiatku každého nefiskálneho dokladu.")]
        [Browsable(true)]
        [Editor(typeof(System.ComponentModel.Design.MultilineStringEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public string NonFiscalDocumentBanner
        {
            get { return nonFiscalDocumentBanner; }
            set { nonFiscalDocumentBanner = value; }
        }

        /// <summary>
        /// Same as the banner: multiline text, no length check.
        /// </summary>
        private string nonFiscalDocumentFoot = "";

        [DisplayName("Päta nefiskálneho dokladu")]
        [OrderProperty(470)]
        [Category(CategoryExt)]
        [Description("Päta nefiskálneho dokladu, ktorá sa celá vytlačí na konci každého nefiskálneho dokladu.")]
        [Browsable(true)]
        [Editor(typeof(System.ComponentModel.Design.MultilineStringEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public string NonFiscalDocumentFoot
        {
            get { return nonFiscalDocumentFoot; }
            set { nonFiscalDocumentFoot = value; }
        }

        /// <summary>
        /// When true, Refresh hides ControlFreeJournal and ControlFreeJournalTolerance, so the
        /// free-space check can only be edited while the automatic export is off.
        /// </summary>
        private bool autoExportJournlaToSDMemory = true;

        [DisplayName("Presúvať žurnál po dennej uzávierke na SD")]
        [OrderProperty(525)]
        [Category(CategoryJournal)]
        [Description("Automaticky po dennej uzávierke presúvať elektronický žurnál na SD pamäťovú kartu.")]
        [Browsable(true)]
        public bool AutoExportJournlaToSDMemory
        {
            get { return autoExportJournlaToSDMemory; }
            set { autoExportJournlaToSDMemory = value; }
        }

        private bool controlFreeJournal = true;

        [DisplayName("Kontrolovať voľné miesto žurnálu")]
        [OrderProperty(530)]
        [Category(CategoryJournal)]
        [Description("Po dennnej uzávierke sa bude kontrolovať zostávajúce voľné miesto v pamäti žurnálu a ak je menej ako nastavená percentuálna hranice, tak to oznámi obsluhe.")]
        [Browsable(true)]
        public bool ControlFreeJournal
        {
            get { return controlFreeJournal; }
            set { controlFreeJournal = value; }
        }

        /// <summary>
        /// Percent of free journal memory.
        /// </summary>
        private int controlFreeJournalTolerance = 30;


        [DisplayName(" └Min. voľné miesto (%)")]
        [OrderProperty(540)]
        [Category(CategoryJournal)]
        [Description("Definuje minumálne voľné miesto v pamäti žurnálu, pri ktorom ešte nebude hlásiť zaplnenú pamäť žurnálu. Ak sa pri dennej uzávierke zistí, že voľného miesta je pod túto hranicu, oznámi to obsluhe.")]
        [Browsable(true)]
        public int ControlFreeJournalTolerance
        {
            get { return controlFreeJournalTolerance; }
            // A value outside 1..100 is ignored, e.g. 0 leaves the previous 30.
            set { if (value < 1 || value > 100) return; controlFreeJournalTolerance = value; }
        }

        /// <summary>
        /// Not initialized, so it starts as the enum's zero value. Refresh shows the Termo timeouts
        /// only for TermoPrinter and the Dot timeouts and sleeps only for DotPrinter; any other
        /// value hides both groups.
        /// </summary>
        PrinterMechanicType printerMechanicType2;

        [DisplayName("Typ tlačiarne")]
        [OrderProperty(550)]
        [Category(CategoryPrint)]
        [Description("Typ tlačiarne fiskálneho modulu. Odporúčame nechať automatické zistenie typu tlačiarne.")]
        [Browsable(true)]
        public PrinterMechanicType PrinterMechanicType2
        {
            get { return printerMechanicType2; }
            set { printerMechanicType2 = value; }
        }

        /// <summary>
        /// Public default that also serves as the field's initializer.
        /// </summary>
        public const int DotReadTimeoutDefault = 8000;

        private int dotReadTimeout = ConfigFPTelbetec.DotReadTimeoutDefault;

        [DisplayName(" └Max. čakanie na odpoveď (ms)")]
        [OrderProperty(560)]
        [Category(CategoryPrint)]
        [Description("Ako dlho sa má čakať na odpoveď od zariadenia (nie pri tlači, ale pri bežnej komunikácii). Default je 8000. POZOR: Táto hodnota nedefinuje, že sa vždy bude čakať daný časový interval. Ak zariadenie odpovie skôr, tak program nebude čakať než vyprší tento interval. Toto nastavenie definuje len maximálne čakanie.")]
        [Browsable(true)]
        public int DotReadTimeout
        {
            get { return dotReadTimeout; }
            set { dotReadTimeout = value; }
        }

        /// <summary>
        /// Longer default than the response timeout, for print completion.
        /// </summary>
        public const int DotReadTimeoutForPrintDefault = 25000;

        private int dotReadTimeoutForPrint = ConfigFPTelbetec.DotReadTimeoutForPrintDefault;

        [DisplayName(" └Max. čakanie na tlač (ms)")]
        [OrderProperty(565)]
        [Category(CategoryPrint)]
        [Description("Ako dlho sa má maximálne čakať na dokončenie tlače. Tento čas môže byť väčší pre ihličkovú tlačiareň. Default je 25000. POZOR: Táto hodnota nedefinuje, že sa vždy bude čakať daný časový interval. Ak zariadenie odpovie skôr, tak program nebude čakať než vyprší tento interval. Toto nastavenie definuje len maximálne čakanie.")]
        [Browsable(true)]
        public int DotReadTimeoutForPrint
        {
            get { return dotReadTimeoutForPrint; }
            set { dotReadTimeoutForPrint = value; }
        }

        /// <summary>
        /// Per-item allowance in milliseconds; like the other timeouts, the setter takes any
        /// integer.
        /// </summary>
        public const int DotReadTimeoutPerItemDefault = 2000;

        private int dotReadTimeoutPerItem = ConfigFPTelbetec.DotReadTimeoutPerItemDefault;

        [DisplayName(" └Max. čakanie na tlač položky (ms/položka)")]
        [OrderProperty(570)]
        [Category(CategoryPrint)]
        [Description("Na vytlačenie dokladu sa čaká nastavený čas na tlač dokladu a pri predaji účtenky sa navyše ešte čaká na dotlačenie položiek. Pri ihličkovej tlačiarni by tento čas na položku nemal byť mänší ako 1500 a odporúčaná hodnota je 2000. POZOR: Táto hodnota nedefinuje, že sa vždy bude čakať daný časový interval. Ak zariadenie odpovie skôr, tak program nebude čakať než vyprší tento interval. Toto nastavenie definuje len maximálne čakanie.")]
        [Browsable(true)]
        public int DotReadTimeoutPerItem
        {
            get { return dotReadTimeoutPerItem; }
            set { dotReadTimeoutPerItem = value; }
        }

        /// <summary>
        /// Item-count threshold; visible only for DotPrinter.
        /// </summary>
        int dotSleepBeforeTotalItemsOverCount = 60;

        [DisplayName(" └Čakanie na dotlač nad počet položiek")]
        [OrderProperty(580)]
        [Category(CategoryPrint)]
        [Description("Ak je účtenka príliš dlhá, je potrebné čakať na dotlač položiek, inak bude preručený predaj. Čakať na dotlač položiek je potrebné v prípade, že všetky položky nestihnú byť vytlačené do jednej minúty. To nastáva, ak je položiek viac ako 80-90. Pre toto nastavenie je preto vhodná hodnota 60, aby bola daná rezerva.")]
        [Browsable(true)]
        public int DotSleepBeforeTotalItemsOverCount
        {
            get { return dotSleepBeforeTotalItemsOverCount; }
            set { dotSleepBeforeTotalItemsOverCount = value; }
        }

        /// <summary>
        /// Milliseconds per item; visible only for DotPrinter.
        /// </summary>
        int dotSleepBeforeTotalTimeoutForItem = 1000;

        [DisplayName(" └Čakanie na dotlač na jednu položku (ms)")]
        [OrderProperty(590)]
        [Category(CategoryPrint)]
        [Description("Ak má účtenka veľa položiek, vďaka čomu sa nestihne dotlačiť do jednej minúty, je potrebné na dotlačenie počkať. Toto nastavenie rozpráva, ako dlho je v priemere tlačená jedna položka. Vo výsledku sa bude na každú položku nad počet položiek nastavený v predchádzajúcom nastavení čakať tento čas. Odporúčaná hodnota je 1000ms. ")]
        [Browsable(true)]
        public int DotSleepBeforeTotalTimeoutForItem
        {
            get { return dotSleepBeforeTotalTimeoutForItem; }
            set { dotSleepBeforeTotalTimeoutForItem = value; }
        }

        /// <summary>
        /// Termo timeout defaults follow the same pattern as the Dot ones: a public constant feeds
        /// the field initializer.
        /// </summary>
        public const int TermoReadTimeoutDefault = 8000;

        private int termoReadTimeout = ConfigFPTelbetec.TermoReadTimeoutDefault;

        [DisplayName(" └Max. čakanie na odpoveď (ms)")]
        [OrderProperty(560)]
        [Category(CategoryPrint)]
        [Description("Ako dlho sa má čakať na odpoveď od zariadenia (nie pri tlači). Tento čas môže byť malý pri termo tlačiarni. Default je 8000ms. POZOR: Táto hodnota nedefinuje, že sa vždy bude čakať daný časový interval. Ak zariadenie odpovie skôr, tak program nebude čakať než vyprší tento interval. Toto nastavenie definuje len maximálne čakanie.")]
        [Browsable(true)]
        public int TermoReadTimeout
        {
            get { return termoReadTimeout; }
            set { termoReadTimeout = value; }
        }

        /// <summary>
        /// Same default as the termo response timeout.
        /// </summary>
        public const int TermoReadTimeoutForPrintDefault = 8000;

        private int termoReadTimeoutForPrint = ConfigFPTelbetec.TermoReadTimeoutForPrintDefault;

        [DisplayName(" └Max. čakanie na tlač (ms)")]
        [OrderProperty(565)]
        [Category(CategoryPrint)]
        [Description("Ako dlho sa má maximálne čakať na dokončenie tlače. Default je 8000ms. POZOR: Táto hodnota nedefinuje, že sa vždy bude čakať daný časový interval. Ak zariadenie odpovie skôr, tak program nebude čakať než vyprší tento interval. Toto nastavenie definuje len maximálne čakanie.")]
        [Browsable(true)]
        public int TermoReadTimeoutForPrint
        {
            get { return termoReadTimeoutForPrint; }
            set { termoReadTimeoutForPrint = value; }
        }

        /// <summary>
        /// Much smaller per-item default than the dot printer's 2000.
        /// </summary>
        public const int TermoReadTimeoutPerItemDefault = 200;

        private int termoReadTimeoutPerItem = ConfigFPTelbetec.TermoReadTimeoutPerItemDefault;

        [DisplayName(" └Max. čakanie na tlač položky (ms/položka)")]
        [OrderProperty(570)]
        [Category(CategoryPrint)]
        [Description("Na odpoveď pri pradaji sa čaká maximálný nastavený čas pre tlač dokladu a pri predaji účtenky sa navyše čaká ešte na dotlačenie položiek. Default hodnota na každú položku je pri termo tlačiarni 200ms. POZOR: Táto hodnota nedefinuje, že sa vždy bude čakať daný časový interval. Ak zariadenie odpovie skôr, tak program nebude čakať než vyprší tento interval. Toto nastavenie definuje len maximálne čakanie.")]
        [Browsable(true)]
        public int TermoReadTimeoutPerItem
        {
            get { return termoReadTimeoutPerItem; }
            set { termoReadTimeoutPerItem = value; }
        }

        /// <summary>
        /// 600000 ms is 10 minutes. Not browsable, so it changes only through the XML or code.
        /// </summary>
        private int readTimeoutJournal = 600000;

        [DisplayName("Max. čakanie na presun žurnálu (ms)")]
        [OrderProperty(570)]
        [Category(CategoryJournal)]
        [Description("Ako dlho sa môže maximálne čakať na presun žurnálu. Pozor, ak sa žurnál nestihne presunúť do tohto času, tak jeho presun nepotvrdí a tým pádom sa nepresunie.")]
        [Browsable(false)]
        public int ReadTimeoutJournal
        {
            get { return readTimeoutJournal; }
            set { readTimeoutJournal = value; }
        }

        /// <summary>
        /// On by default; the setter stores whatever it is given.
        /// </summary>
        bool deniedTotalPriceWithPaymentsDiff2 = true;

        [DisplayName("Nedovoliť dopĺňanie plat. sumy")]
        [OrderProperty(600)]
        [Category(CategoryPrint)]
        [Description("Ak z predajného systému neprídu presne definované platidlá pre doklad a vznikne rozdiel (kladný alebo záporný), predaj nebude povolený. Povolí sa predaj len ak platidlá presne vyhovujú dokladu alebo nie sú zadané žiadne platidlá.")]
        [Browsable(true)]
        public bool DeniedTotalPriceWithPaymentsDiff2
        {
            get { return deniedTotalPriceWithPaymentsDiff2; }
            set { deniedTotalPriceWithPaymentsDiff2 = value; }
        }

        /// <summary>
        /// Public constant so the printing code and this setting refer to the same text.
        /// </summary>
        public const string NotValidPaperText = "NEPLATNÝ DOKLAD";

        // tlacit text NEPLATNY DOKLAD aby sa nemohol pouzit ako fiskalny
        private bool printNotValidPaper = true;

        [DisplayName("Tlačiť text \"NEPLATNÝ DOKLAD\"")]
        [OrderProperty(610)]
        [Category(CategoryPrint)]
        [Description("Každý nefiskálny doklad, ktorý obsahuje cenu tovaru alebo služby, bude označený slovami \"NEPLATNÝ DOKLAD\" v každom treťom riadku dokladu. Ak vypnete toto nastavenie, musíte si byť istý, že zákon tlač tohto textu nenariaďuje.")]
        [Browsable(true)]
        public bool PrintNotValidPaper
        {
            get { return printNotValidPaper; }
            set { printNotValidPaper = value; }
        }

        // oneskorenie pred otvorenim portu v ms
        private int delayBeforeOpenPort = 40;

        /// <summary>
        /// Hidden from the grid but serialized.
        /// </summary>
        [Browsable(false)]
        public int DelayBeforeOpenPort
        {
            get { return delayBeforeOpenPort; }
            set { delayBeforeOpenPort = value; }
        }
        #endregion
 

        #region Bar code
        /// <summary>
        /// When false, Refresh hides BarCodeType, BarCodeHeight, BarCodeStringPosition and
        /// BarCodeWidthType.
        /// </summary>
        private bool barCodePrint = true;// povolí tlač čiarových kódov, ak sú na účtenke definované. Implicitne je tlač povolená

        [DisplayName("Povoliť tlač čiarových kódov")]
        [OrderProperty(610)]
        [Category(CategoryBarCode)]
        [Description("Povolí tlač čiarových kódov, ak sú na účtenke definované.")]
        [Browsable(true)]
        public bool BarCodePrint
        {
            get { return barCodePrint; }
            set { barCodePrint = value; }
        }

        /// <summary>
        /// Code39 unless a saved configuration says otherwise.
        /// </summary>
        private BarCodeType barCodeType = BarCodeType.Code39;

        [DisplayName(" └Typ čiarového kódu")]
        [OrderProperty(610)]
        [Category(CategoryBarCode)]
        [Description("Typ tlačeného čiarového kódu.")]
        [Browsable(true)]
        public BarCodeType BarCodeType
        {
            get { return barCodeType; }
            set { barCodeType = value; }
        }

        private int barCodeHeight = 100;

        [DisplayName(" └Vyska čiarového kódu")]
        [OrderProperty(620)]
        [Category(CategoryBarCode)]
        [Description("Výška tlačeného čiarového kódu (ak ho neudá aplikácia). Povolené sú hodnoty od 1 do 255. Prednastavená hodnota 100.")]
        [Browsable(true)]
        public int BarCodeHeight
        {
            get { return barCodeHeight; }
            // Clamps rather than ignoring, so the stored value always lies in 1..255, e.g. 0
            // becomes 1 and 300 becomes 255.
            set { barCodeHeight = value < 1 ? 1 : value > 255 ? 255 : value; }
        }

        /// <summary>
        /// Hide by default; shown only while BarCodePrint is true.
        /// </summary>
        private BarCodeStringPosition barCodeStringPosition = BarCodeStringPosition.Hide;

        [DisplayName(" └Pozícia textového kódu")]
        [OrderProperty(630)]
        [Category(CategoryBarCode)]
        [Description("Či sa bude zobrazovať kód čiarového kódu a kde sa bude zobrazovať.")]
        [Browsable(true)]
        public BarCodeStringPosition BarCodeStringPosition
        {
            get { return barCodeStringPosition; }
            set { barCodeStringPosition = value; }
        }
        /// <summary>
        /// Starts as the enum's zero value.
        /// </summary>
        BarCodeWidthType barCodeWidthType;
        [DisplayName(" └Šírka čiarového kódu")]
        [OrderProperty(630)]
        [Category(CategoryBarCode)]
        [Description("Akú šírku bude mať čiarový kód. Ak zvolíte konkrétnu hodnotu a aplikácia zistí, že čiarový kód danej šírky nie je možné vytlačiť, vytlačí ho mänší.")]
        [Browsable(true)]
        public BarCodeWidthType BarCodeWidthType
        {
            get { return barCodeWidthType; }
            set { barCodeWidthType = value; }
        }
        #endregion

        #region Nepovinné
        /// <summary>
        /// XmlIgnore keeps the manager out of the saved settings; it is rebuilt by the field
        /// initializer on each new instance.
        /// </summary>
        [Browsable(false)]
        [XmlIgnore]
        public DynamicAttributeManager DynamicAttributeManager { get { return dynamicAttributeManager; } set { dynamicAttributeManager = value; } }
        /// <summary>
        /// Holds the per-property attribute overrides that Refresh writes. Clone copies this
        /// reference, so a clone and its source share the same overrides.
        /// </summary>
        private DynamicAttributeManager dynamicAttributeManager = new DynamicAttributeManager();

        #region Zobrazenie vhodných možností a refresh
        /// <summary>
        /// Recomputes grid visibility from current values and must run after any of the deciding
        /// properties change. It only records attributes in the manager and does not redraw a grid,
        /// which is why LoadPaymentsState also calls PropertyGrid.Refresh.
        /// </summary>
        public void Refresh()
        {
            // Needs both switches, so turning off SendDiscountItem hides DiscountText even when
            // SendDiscountItemAsText is still true.
            dynamicAttributeManager.SetAttribute(DynamicAttributeType.Browsable, this, "DiscountText", SendDiscountItem && SendDiscountItemAsText);
            dynamicAttributeManager.SetAttribute(DynamicAttributeType.Browsable, this, "SendDiscountItemAsText", SendDiscountItem);
            dynamicAttributeManager.SetAttribute(DynamicAttributeType.Browsable, this, "DiscountShowPercentage", SendDiscountItem);
            dynamicAttributeManager.SetAttribute(DynamicAttributeType.Browsable, this, "DiscountPrintAtEnd", SendDiscountItem);
            dynamicAttributeManager.SetAttribute(DynamicAttributeType.Browsable, this, "CheckDateTimeTolerance", CheckDateTime);

            // Checks only CheckDateTime and not TimeAutoCorrection, so TimeAutoCorrection stays
            // visible whenever the time check is on.
            dynamicAttributeManager.SetAttribute(DynamicAttributeType.Browsable, this, "TimeAutoCorrection", CheckDateTime);
            // Each timeout group is tied to exactly one printer type, so selecting TermoPrinter
            // hides all Dot settings and the other way round.
            dynamicAttributeManager.SetAttribute(DynamicAttributeType.Browsable, this, "TermoReadTimeout", PrinterMechanicType2 == PrinterMechanicType.TermoPrinter);
            dynamicAttributeManager.SetAttribute(DynamicAttributeType.Browsable, this, "TermoReadTimeoutPerItem", PrinterMechanicType2 == PrinterMechanicType.TermoPrinter);
            dynamicAttributeManager.SetAttribute(DynamicAttributeType.Browsable, this, "TermoReadTimeoutForPrint", PrinterMechanicType2 == PrinterMechanicType.TermoPrinter);
            dynamicAttributeManager.SetAttribute(DynamicAttributeType.Browsable, this, "DotReadTimeout", PrinterMechanicType2 == PrinterMechanicType.DotPrinter);
            dynamicAttributeManager.SetAttribute(DynamicAttributeType.Browsable, this, "DotReadTimeoutPerItem", PrinterMechanicType2 == PrinterMechanicType.DotPrinter);
            dynamicAttributeManager.SetAttribute(DynamicAttributeType.Browsable, this, "DotReadTimeoutForPrint", PrinterMechanicType2 == PrinterMechanicType.DotPrinter);

            dynamicAttributeManager.SetAttribute(DynamicAttributeType.Browsable, this, "DotSleepBeforeTotalTimeoutForItem", PrinterMechanicType2 == PrinterMechanicType.DotPrinter);
            dynamicAttributeManager.SetAttribute(DynamicAttributeType.Browsable, this, "DotSleepBeforeTotalItemsOverCount", PrinterMechanicType2 == PrinterMechanicType.DotPrinter);

            // Inverted condition: the free-space settings appear only when automatic export to SD
            // is off.
            dynamicAttributeManager.SetAttribute(DynamicAttributeType.Browsable, this, "ControlFreeJournal", !AutoExportJournlaToSDMemory);
            dynamicAttributeManager.SetAttribute(DynamicAttributeType.Browsable, this, "ControlFreeJournalTolerance", !AutoExportJournlaToSDMemory);

            dynamicAttributeManager.SetAttribute(DynamicAttributeType.Browsable, this, "PrintCodeAlone", PrintCodeGoods);

            // Inverted: the custom lines are editable only when the demo text is not the time.
            dynamicAttributeManager.SetAttribute(DynamicAttributeType.Browsable, this, "DisplayDemoTextLine1", !DemoTextTime);
            dynamicAttributeManager.SetAttribute(DynamicAttributeType.Browsable, this, "DisplayDemoTextLine2", !DemoTextTime);

            // cirovy kod
            dynamicAttributeManager.SetAttribute(DynamicAttributeType.Browsable, this, "BarCodeHeight", BarCodePrint);
            // All four barcode details follow the single BarCodePrint switch.
            dynamicAttributeManager.SetAttribute(DynamicAttributeType.Browsable, this, "BarCodeStringPosition", BarCodePrint);
            dynamicAttributeManager.SetAttribute(DynamicAttributeType.Browsable, this, "BarCodeType", BarCodePrint);
            dynamicAttributeManager.SetAttribute(DynamicAttributeType.Browsable, this, "BarCodeWidthType", BarCodePrint);

            // platidla
            dynamicAttributeManager.SetAttribute(DynamicAttributeType.DescriptionAttribute, this, "PaymentsMode", PaymentsModeDescription);
            
            // RS232
            dynamicAttributeManager.SetAttribute(DynamicAttributeType.Browsable, this, "Speed", ConnType == ElfpConnType.RS232);
            // RS232-only link settings; hidden for USB and TCPIP.
            dynamicAttributeManager.SetAttribute(DynamicAttributeType.Browsable, this, "LinkedNo", ConnType == ElfpConnType.RS232);

            // TCP
            dynamicAttributeManager.SetAttribute(DynamicAttributeType.Browsable, this, "IpAddress", ConnType == ElfpConnType.TCPIP);
            // Network settings appear only for TCPIP.
            dynamicAttributeManager.SetAttribute(DynamicAttributeType.Browsable, this, "TcpPort", ConnType == ElfpConnType.TCPIP);

            // com
            dynamicAttributeManager.SetAttribute(DynamicAttributeType.Browsable, this, "PortAuto", ConnType == ElfpConnType.USB );
            // Example: USB with PortAuto true hides Port; USB with PortAuto false shows it; RS232
            // always shows it, because PortAuto itself is hidden then but keeps its value.
            dynamicAttributeManager.SetAttribute(DynamicAttributeType.Browsable, this, "Port", (PortAuto == false ) || ConnType == ElfpConnType.RS232);
        }
        /// <summary>
        /// Grid currently showing this object, if any; XmlIgnore on the property keeps it out of
        /// serialization.
        /// </summary>
        System.Windows.Forms.PropertyGrid propertyGtid;

        [Browsable(false)]
        [XmlIgnore]
        public System.Windows.Forms.PropertyGrid PropertyGrid
        {
            get { return propertyGtid; }
            set { propertyGtid = value; }
        }
        #endregion

        #region ICloneable Members

        /// <summary>
        /// MemberwiseClone copies fields shallowly: value types and strings behave as independent
        /// copies, but BillItemFormats, the DynamicAttributeManager and the PropertyGrid reference
        /// are shared with the source.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }

        #endregion

        #region LoadPaymentsState
        /// <summary>
        /// Load state from fiscal module (devie)
        /// </summary>
        public void LoadPaymentsState(Elfp f)
        {
            // The inner try/finally does the cleanup and the outer catch reports errors. An
            // exception from reading f, or from the cleanup itself, ends up as an error box and
            // never reaches the caller.
            try
            {
                // If f is null, reading IsProtocol50 throws; the finally block still runs Refresh
                // and the grid refresh before the outer catch shows the message.
                try
                {
                    // description
                    if (f.IsProtocol50 == false)
                    {
                        // Devices without the newer protocol get an explanatory text in both
                        // fields instead of a state read.
                        this.PaymentsMode = "Verzia firmware nepodporuje platidlá. Nahrajte verziu 3.078.";
                        this.PaymentsModeDescription = "Verzia firmware zariadenia EFox je staršia a nepodporuje platidlá. Potrebujete verziu firmware minimálne 3.078.";
                    }
                    else
                    {
                        // Read once so that both texts below describe the same state.
                        bool state = f.PaymentsRegistration;
                        this.PaymentsMode = state ? "Evidencia platidiel je zapnutá" : "Evidencia platidiel je vypnutá";
                        this.PaymentsModeDescription = state ? "Na fiskálnom module je zapnutá evidencia platidiel. Na dennej uzavierke sa bude zobrazovat rozpis platidiel." : "Na fiskálnom module je vypnutá evidencia platidiel. Na dennej uzávierke sa nebude zobrazovat rozpis platidiel.";
                    }
                }
                finally
                {
                    // Closes the device connection after every outcome, success or exception, so
                    // the port is not left open between calls.
                    if (f != null && f.Comm != null)
                        f.Comm.Close();
                    // Refresh has to run after the new description is set, so that the
                    // PaymentsMode help text is updated before the grid is redrawn.
                    this.Refresh();
                    if (this.PropertyGrid != null)
                        this.PropertyGrid.Refresh();
                }
            }
            catch (Exception ex)
            {
                // Only the exception message is shown; the method then returns normally with
                // whatever state was written before the failure.
                GlobalGalviren.GalvirenMsg.ShowErrorBox(ex.Message);
            }
        }
        #endregion
        #endregion
    }
}
