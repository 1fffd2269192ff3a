/*
 * Holds the settings of a fiscal receipt device: serial link, sale mode, discounts, display,
 * printing, time checks and journal space. It is edited in a Windows Forms PropertyGrid and stored
 * through XML serialization. Each setting is a private field with a default, exposed by a public
 * property whose attributes give its grid tab, label, help text and visibility. Several setters
 * drop or reset values outside a fixed range, so a rejected value leaves the old value or zero in
 * place. Refresh computes per-property read-only flags in the DynamicAttributeManager from the
 * on/off toggles, and those flags match the toggles only as of the last call. Clone returns a
 * shallow copy.
 */
using System;
using Tools.ComponentModel.Design;
using System.ComponentModel;
using System.Windows.Forms;

namespace Galviren.Classes.Device.Pegas
{
    /*
        Note class for xml serialization
        NOTE1 */
    [System.Runtime.InteropServices.ComVisible(false)]
    public class ConfigPegasFM06 : ExpandableObject, ICloneable, IDynamicAttributeManager
    {

        #region Constants

            // Tab names
            public const string CategoryDiscount        = "2. Zľavy";
            /// <summary>
            /// The PropertyGrid sorts category tabs alphabetically, so the number at the start of
            /// each name sets the tab order, not the order of these declarations. CategoryDiscount
            /// is declared first but still shows as the second tab.
            /// </summary>
            public const string CategoryBasic           = "1. Základné";
            public const string CategoryJournal         = "3. Elektronický žurnál";
            public const string CategoryPrint           = "4. Účtenka a tlač";
            public const string CategoryExt             = "5. Rozšírené";
            public const string CategoryBarCode         = "6. Čiarový kód";

        #endregion Constants

        #region Variables

            /// <summary>
            /// Configuration format version. It has no XmlIgnore and is hidden from the grid, so it
            /// is written to and read from XML but is never shown for editing.
            /// </summary>
            private string version = "1.2.0.0";

        #endregion Variables

        #region Galviren.Classes.Pegas.ProtocolChars

            /// <summary>
            /// Default 57600 is one of the five rates listed on the Speed property.
            /// </summary>
            private int speed = 57600;
            /// <summary>
            /// COM port number, kept within 1 to 255 by the Port setter.
            /// </summary>
            private int port = 1;
            private PegasSaleMode saleMode = PegasSaleMode.Fiscal;
            /// <summary>
            /// Filled only through ProtocolVersion_. Both protocol version properties are
            /// XmlIgnore, so this value is never saved and starts over from this initializer on
            /// each load.
            /// </summary>
            private string protocolVersion = "";
            private PegasDrawerConnectionType drawerConnectionType = PegasDrawerConnectionType.Pin2;

            /// <summary>
            /// Backs the ExternalDislay property, which shows as read-only in the grid.
            /// </summary>
            private bool externalDislay = false;

            /// <summary>
            /// Definuje, či zľava sa bude počítať nie na predajnej jednotke ale až na riadku účtenky.
            /// </summary>
            private bool sendDiscountItem = true;
            /// <summary>
            /// The next three flags and discountText are sub-options of sendDiscountItem; Refresh
            /// derives their read-only state from it.
            /// </summary>
            private bool discountShowPercentage = false;
            private bool discountPrintAtEnd = false;
            private bool sendDiscountItemAsText = false;
            /// <summary>
            /// The leading spaces are part of the value and go out as the text stands.
            /// </summary>
            private string discountText = "   Aplikovaná zľava";

            /// <summary>
            /// Both demo lines carry leading spaces as part of the stored text. Neither setter
            /// trims them or checks them against displayLineLength.
            /// </summary>
            private string displayDemoTextLine1 = "     VÍTAME VÁS";
            private string displayDemoTextLine2 = "   PRÍJEMNÝ NÁKUP";
            /// <summary>
            /// Default 20 lies inside the 10 to 50 range that the DisplayLineLength setter accepts.
            /// </summary>
            private int displayLineLength = 20;
            private string externDisplayCodes = "";

            /// <summary>
            /// Logo numbers 0 to 6, where 0 means no logo. Both setters turn any other value into
            /// 0.
            /// </summary>
            private int headerBitmapId = 0;
            private int trailerBitmapId = 0;

            private bool printCodeGoods = false;
            private bool printCodeAlone = false;

            /// <summary>
            /// Time check settings in minutes. A deviation of up to 90 minutes is tolerated, and
            /// auto correction works between the 5 and 90 minute bounds.
            /// </summary>
            private bool checkDateTime = true;
            private int checkDateTimeTolerance = 90;
            private bool timeAutoCorrection = true;
            private int timeAutoCorrectionMin = 5;
            private int timeAutoCorrectionMax = 90;
            /// <summary>
            /// Number of extra copies printed for an invoice payment. The setter places no limit on
            /// it.
            /// </summary>
            private int autoInvoicePaperCopy = 1;
            /// <summary>
            /// Both texts may span lines because their properties use the multiline string editor.
            /// </summary>
            private string nonFiscalDocumentBanner = "";
            private string nonFiscalDocumentFoot = "";

            /// <summary>
            /// Definuje, či sa bude kontrolovať voľné miesto v pamäti žurnálu po dennnej
            /// uzávierke.
            /// </summary>
            private bool controlFreeJournal = true;
            /// <summary>
            /// Percentuálny rozsah definuje hranicu od kedy je kontrola voľného miesta v žurnáli
            /// považová ako nedostatočná a ako na túto skutočnosť upozorniť obslúhu.
            /// Hodnot je od 1do 100(%)
            /// </summary>
            private int controlFreeJournalTolerance = 30;

            /// <summary>
            /// Public so other code can fall back to these defaults. Both values are in
            /// milliseconds.
            /// </summary>
            public const int ReadTimeoutDefault = 5000;
            public const int PrintTimeoutDefault = 25000;

            /// <summary>
            /// Default report layout. The enum's numeric values do not follow declaration order.
            /// </summary>
            private PegasReportType reportType = PegasReportType.DataAndPayments;
            private int readTimeout = ReadTimeoutDefault;            // 5s
            private int printTimeout = PrintTimeoutDefault;           // 25s

            /// <summary>
            /// When true, a sale is refused if the payments sent do not match the document total
            /// exactly.
            /// </summary>
            private bool deniedTotalPriceWithPaymentsDiff2 = true;

            /// <summary>
            /// NotValidPaperText is a const because attribute arguments must be compile-time
            /// constants, and it is joined into the DisplayName and Description strings of
            /// PrintNotValidPaper.
            /// </summary>
            private bool printNotValidPaper = true;
            public const string NotValidPaperText = "NEPLATNÝ DOKLAD";

            /// <summary>
            /// Objekt, ktory uschovava ID zariadenia v konfiguracii a ak uzivatel
            /// zvoli kliknut na linku <a href="asd">Speciálne nastavenia</a>, tak
            /// priamo z tejto lasti je mozne vstupit do nastavenia zariadenia.
            /// </summary>
            [Browsable(false)]
            public Nullable<int> DeviceDN { get; set; }

            /// <summary>
            /// Reference to the grid that edits this object. It is set from outside through the
            /// PropertyGrid property and kept out of XML.
            /// </summary>
            private PropertyGrid propertyGtid;
        #endregion Galviren.Classes.Pegas.ProtocolChars

        #region Enums

        /// <summary>
        /// Explicit numbers for the drawer wiring; Pin2 is 1 and Pin5 is 2.
        /// </summary>
        public enum PegasDrawerConnectionType
        {
            Pin2 = 1,
            Pin5 = 2,
        }

        /// <summary>
        /// Values are numbered explicitly and out of order: DataOnlyWithZeroData is 2 and is
        /// declared last. Members must keep their numbers, not be renumbered by position.
        /// </summary>
        public enum PegasReportType
        {
            [Description("Povinné údaje a súpis platidiel")]
            DataAndPayments = 1,
            [Description("Povinné údaje a súpis platidiel (aj nulové údaje)")]
            DataAndPaymentsWithZeroData = 3,
            [Description("Len povinné údaje")]
            DataOnly = 4,
            [Description("Len povinné údaje (aj nulové údaje)")]
            DataOnlyWithZeroData = 2,
        }

        #endregion Enums

        #region Properties definition

        /// <summary>
        /// Hidden from the grid but still serialized, unlike the XmlIgnore properties.
        /// </summary>
        [Browsable(false)]
        public string Version
        {
            get { return version; }
            set { version = value; }
        }

        /// <summary>
        /// Definuje rýchlosť s ktorou je možné prenášať dáta medzi zariadením a cash boxom.
        /// </summary>
        [DisplayName("Rýchlosť komunikácie")]
        [OrderProperty(130)]
        [Category(CategoryBasic)]
        [Browsable(true)]
        [Description("Komunikačná rýchlosť")]
        [ListProperty(9600, 19200, 38400, 57600, 115200)]
        public int Speed
        {
            // The ListProperty values are not enforced here, so code or XML can store any integer.
            get { return speed; }
            set { speed = value; }
        }

        /// <summary>
        /// Definuje číslo COM portu na ktorom je zariadenie pripojené k PC.
        /// </summary>
        [DisplayName("Číslo portu")]
        [OrderProperty(110)]
        [Category(CategoryBasic)]
        [Description("Číslo komunikačného portu.")]
        [Browsable(true)]
        public int Port
        {
            get { return port; }
            set 
            {
                // Out-of-range values are ignored and the previous port is kept. For example,
                // setting 0 or 300 leaves the port at 1 if it was 1.
                if (value < 1 || value > 255)
                    return;
                port = value;
            }
        }


        [DisplayName("Mód predaja")]
        [OrderProperty(5)]
        [Category(CategoryBasic)]
        [Description("Mód predaja definuje ako sa budú účtovať účtenky. Fislákny mód je " +
                    "normálny predaj. Nefiskálny mód (textový) je mód, v ktorom sa tlačí len text" +
                    " a účtenky nie je potebné uchovávať a nie sú skutočne účtované.")]
        [Browsable(true)]
        public PegasSaleMode SaleMode
        {
            // No validation, so any PegasSaleMode value is accepted.
            get { return saleMode; }
            set { saleMode = value; }
        }

        /// <summary>
        /// Verzia komunikačného protokolu (firmware) zariadenia. Ak sa nenachádza na linke,
        /// alebo operácia komunikatcie neuspela, obsah je null.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        [System.ComponentModel.ReadOnly(true)]
        [DisplayName("Verzia protokolu (firmware)")]
        [OrderProperty(10)]
        [Category(CategoryBasic)]
        [Description("Verzia komunikačného protokolu (verzia firmware) " +
            "zariadena. Verzia sa prečíta po úspešnom teste komunikácie.")]
        [Browsable(true)]
        public string ProtocolVersion
        {
            // Getter only and ReadOnly(true), so the grid can show the version but never change
            // it. Writes go through ProtocolVersion_.
            get { return protocolVersion; }
        }

        /// <summary>
        /// Strojova verzia ProtocolVersion
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        [Browsable(false)]
        public string ProtocolVersion_
        {
            // Writable twin of ProtocolVersion over the same field. It is hidden from the grid and
            // also XmlIgnore, so setting it only affects the running instance.
            get { return protocolVersion; }
            set { protocolVersion = value; }
        }

        /// <summary>
        /// Shown read-only in the grid, but the setter still lets code and XML deserialization
        /// change it.
        /// </summary>
        [System.ComponentModel.ReadOnly(true)]
        [DisplayName("Zapojenie pokl. zásuvky")]
        [OrderProperty(140)]
        [Category(CategoryBasic)]
        [Description("Typ zapojenia pokladničnej zásuvky.")]
        [Browsable(true)]
        public PegasDrawerConnectionType DrawerConnectionType
        {
            get { return drawerConnectionType; }
            set { drawerConnectionType = value; }
        }

        /// <summary>
        /// The name is used as spelled. Like DrawerConnectionType, it is read-only only in the
        /// grid, not in code.
        /// </summary>
        [System.ComponentModel.ReadOnly(true)]
        [DisplayName("Externý displej")]
        [OrderProperty(145)]
        [Category(CategoryBasic)]
        [Description("Fiskálny modul nepoužíva interný displej ale externý displej.")]
        [Browsable(true)]
        public bool ExternalDislay
        {
            get { return externalDislay; }
            set { externalDislay = value; }
        }


        /// <summary>
        /// The leading space and corner character in the label make the grid show this option as a
        /// child of the one above it, here SendDiscountItem.
        /// </summary>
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
        /// Parent of the discount sub-options. Refresh reads this value to compute the flags for
        /// DiscountText, SendDiscountItemAsText, DiscountShowPercentage and DiscountPrintAtEnd.
        /// </summary>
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
        /// Another child of SendDiscountItem; its read-only flag is set in Refresh from
        /// SendDiscountItem.
        /// </summary>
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
        /// The flag computed for DiscountText in Refresh depends on this value as well as on
        /// SendDiscountItem.
        /// </summary>
        [DisplayName(" └Zľava ako informačný text")]
        [OrderProperty(220)]
        [Category(CategoryDiscount)]
        [Description("Cena k tovaru bude zobrazená už zľavnená a pod túto cenu sa zobrazí " +
            "informačne hodnota aplikovanej zľavy. Výhoda je, že na uzávierke sa nevyčísľuje " +
            "hodnota zľavy. Nevýhou je menšia prehľadnosť účtenky.")]
        [Browsable(true)]
        public bool SendDiscountItemAsText
        {
            get { return sendDiscountItemAsText; }
            set { sendDiscountItemAsText = value; }
        }

        /// <summary>
        /// The two leading spaces indent this label one level deeper, under SendDiscountItemAsText.
        /// </summary>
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
        /// Text for the first line of the demo display. The setter stores any string, including one
        /// longer than DisplayLineLength.
        /// </summary>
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
        /// Hidden from the grid, so it is set only by code or XML.
        /// </summary>
        [DisplayName("Počet znakov displeja")]
        [OrderProperty(411)]
        [Category(CategoryExt)]
        [Description("Počet znakov displeja v jednom riadku.")]
        [Browsable(false)]
        public int DisplayLineLength
        {
            get { return displayLineLength; }
            set 
            {
                // Values outside 10 to 50 are ignored and the previous length stays. For example,
                // setting 8 leaves 20 in place.
                if (value < 10 || value > 50)
                    return;
                displayLineLength = value;
            }
        }

        /// <summary>
        /// Kept as one raw string. Nothing here splits the comma-separated codes or checks them.
        /// </summary>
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
        /// Category 4 tab; an OrderProperty number is attached as with every browsable setting.
        /// </summary>
        [DisplayName("Horné grafické logo")]
        [OrderProperty(413)]
        [Category(CategoryPrint)]
        [Description("Poradové číslo horného grafického loga. Ak sa nemá tlačiť žiadne, potom nastavte 0.")]
        [Browsable(true)]
        public int HeaderBitmapId
        {
            get { return headerBitmapId; }
            set 
            {
                // Unlike Port, an out-of-range value is not ignored but replaced with 0, which
                // switches the logo off. For example, setting 7 or -1 stores 0, while setting 6
                // stores 6.
                if (value < 0 || value > 6)
                {
                    headerBitmapId = 0;
                    return;
                }
                headerBitmapId = value;
            }
        }

        [DisplayName("Dolné grafické logo")]
        [OrderProperty(418)]
        [Category(CategoryPrint)]
        [Description("Poradové číslo dolného grafického loga. Ak sa nemá tlačiť žiadne, potom nastavte 0.")]
        [Browsable(true)]
        public int TrailerBitmapId
        {
            get { return trailerBitmapId; }
            set 
            {
                // Same rule as HeaderBitmapId: anything outside 0 to 6 becomes 0, meaning no
                // trailer logo.
                if (value < 0 || value > 6)
                {
                    trailerBitmapId = 0;
                    return;
                }
                trailerBitmapId = value;
            }
        }



        /// <summary>
        /// Parent of PrintCodeAlone. Refresh derives that option's read-only flag from this value.
        /// </summary>
        [DisplayName("Tlačiť kód tovaru")]
        [OrderProperty(420)]
        [Category(CategoryPrint)]
        [Description("Na účtenku tlačiť kód tovaru.")]
        [Browsable(true)]
        public bool PrintCodeGoods
        {
            get { return printCodeGoods; }
            set { printCodeGoods = value;}
        }

        /// <summary>
        /// Only matters together with PrintCodeGoods, as shown by its indented label.
        /// </summary>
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
        /// Parent of CheckDateTimeTolerance and TimeAutoCorrection. Both get their read-only flags
        /// from this value in Refresh.
        /// </summary>
        [DisplayName("Kontrolovať čas")]
        [OrderProperty(430)]
        [Category(CategoryExt)]
        [Description("Definuje, či sa pred predajom bude kontrolovať, či má zariadenie správne nastavený čas.")]
        [Browsable(true)]
        public bool CheckDateTime
        {
            get { return checkDateTime; }
            set { checkDateTime = value;}
        }

        [DisplayName(" └Tolerancia (min)")]
        [OrderProperty(440)]
        [Category(CategoryExt)]
        [Description("Tolerancia odchýlky od aktuálneho času. Odporúčame 90minút. Ak dáte menej " +
            "ako 60minút, zákazník nebude môcť predávať po časovom prechode dokiaľ zariadenie " +
            "nanastavý.")]
        [Browsable(true)]
        public int CheckDateTimeTolerance
        {
            get { return checkDateTimeTolerance; }
            set 
            {
                // Values outside 0 to 300 minutes are dropped and the old tolerance stays. For
                // example, 400 leaves 90 in place, while 0 is accepted.
                if (value < 0 || value > 300)
                {
                    return;
                }
                else
                {
                    checkDateTimeTolerance = value; 
                }                
            }
        }

        /// <summary>
        /// The 5 and 90 minute figures in the label match the defaults of TimeAutoCorrectionMin and
        /// TimeAutoCorrectionMax, but those two properties can be changed without this label
        /// changing.
        /// </summary>
        [DisplayName(" └Automatická korekcia (od 5 do 90 minút)")]
        [OrderProperty(445)]
        [Category(CategoryExt)]
        [Description("Automaticka korekcia času, ak sa zariadenie od počítača odchyľuje " +
            "o viac ako 5 minút a menej ako 90 minút.")]
        [Browsable(true)]
        public bool TimeAutoCorrection
        {
            get { return timeAutoCorrection; }
            set { timeAutoCorrection = value; }
        }

        /// <summary>
        /// Hidden and not validated, so code or XML can store any value here, including one above
        /// TimeAutoCorrectionMax.
        /// </summary>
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
        /// Upper bound of the auto correction window in minutes. Like the lower bound, it is hidden
        /// and accepts any integer.
        /// </summary>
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
        /// Any integer is stored, including zero or a negative number.
        /// </summary>
        [DisplayName("Počet automatickej kópie úhrady faktúry")]
        [OrderProperty(450)]
        [Category(CategoryExt)]
        [Description("Ak je účtovaná úhrada/vrátenie faktúry, automaticky bude vytlačený " +
            "aj daný počet kópií dokladu.")]
        [Browsable(true)]
        public int AutoInvoicePaperCopy
        {
            get { return autoInvoicePaperCopy; }
            set { autoInvoicePaperCopy = value; }
        }

        /// <summary>
        /// The Editor attribute gives this property the multiline text editor in the grid, so the
        /// value can hold line breaks.
        /// </summary>
        [DisplayName("Hlavička nefiskálneho dokladu")]
        [OrderProperty(460)]
        [Category(CategoryExt)]
        [Description("Hlavička nefiskálneho dokladu, ktorá sa celá vytlačí na začiatku " +
            "každého nefiskálneho dokladu.")]
        [Browsable(true)]
        [Editor(typeof(System.ComponentModel.Design.MultilineStringEditor),
            typeof(System.Drawing.Design.UITypeEditor))]              
        public string NonFiscalDocumentBanner
        {
            get { return nonFiscalDocumentBanner; }
            set { nonFiscalDocumentBanner = value; }
        }

        [DisplayName("Päta nefiskálneho dokladu")]
        [OrderProperty(470)]
        [Category(CategoryExt)]
        [Description("Päta nefiskálneho dokladu, ktorá sa celá vytlačí na konci " +
            "každého nefiskálneho dokladu.")]
        [Browsable(true)]
        [Editor(typeof(System.ComponentModel.Design.MultilineStringEditor),
            typeof(System.Drawing.Design.UITypeEditor))]      
        public string NonFiscalDocumentFoot
        {
            get { return nonFiscalDocumentFoot; }
            set { nonFiscalDocumentFoot = value; }
        }



        /// <summary>
        /// Parent of ControlFreeJournalTolerance, whose read-only flag Refresh computes from this
        /// value.
        /// </summary>
        [DisplayName("Kontrolovať voľné miesto žurnálu")]
        [OrderProperty(530)]
        [Category(CategoryJournal)]
        [Description("Po dennnej uzávierke sa bude kontrolovať zostávajúce voľné miesto v " +
            "pamäti žurnálu a ak je menej ako nastavená percentuálna hranice, tak to oznámi " +
            "obsluhe.")]
        [Browsable(true)]
        public bool ControlFreeJournal
        {
            get { return controlFreeJournal; }
            set { controlFreeJournal = value; }
        }

        [DisplayName(" └Min. voľné miesto (%)")]
        [OrderProperty(540)]
        [Category(CategoryJournal)]
        [Description("Definuje minumálne voľné miesto v pamäti žurnálu, pri ktorom ešte nebude hlásiť " +
            "zaplnenú pamäť žurnálu. Ak sa pri dennej uzávierke zistí, že voľného miesta je pod túto hranicu, " +
            "oznámi to obsluhe.")]
        [Browsable(true)]
        public int ControlFreeJournalTolerance
        {
            get { return controlFreeJournalTolerance; }
            set 
            {
                // Values outside 1 to 100 percent are ignored. For example, 0 keeps the previous
                // value, normally 30.
                if (value < 1 || value > 100)
                    return;
                controlFreeJournalTolerance = value;
            }
        }




        /// <summary>
        /// Stored as the enum, so XML holds the member name rather than its number.
        /// </summary>
        [DisplayName("Formát uzávierky")]
        [OrderProperty(550)]
        [Category(CategoryPrint)]
        [Description("Formát tlačenej uzávierky definuje aké hodnoty sa na uzávierke vytlačia.")]
        [Browsable(true)]
        public PegasReportType ReportType
        {
            get { return reportType; }
            set { reportType = value; }
        }

        /// <summary>
        /// Maximum wait in milliseconds for a normal device reply. The setter accepts any value.
        /// </summary>
        [DisplayName("Max. čakanie na odpoveď (ms)")]
        [OrderProperty(560)]
        [Category(CategoryPrint)]
        [Description("Ako dlho sa má čakať na odpoveď od zariadenia (nie pri tlači, " +
            "ale pri bežnej komunikácii). Default je 5000. POZOR: Táto hodnota nedefinuje, že" +
            " sa vždy bude čakať daný časový interval. Ak zariadenie odpovie skôr, tak program " +
            "nebude čakať než vyprší tento interval. Toto nastavenie definuje len maximálne " +
            "čakanie.")]
        [Browsable(true)]
        public int ReadTimeout
        {
            get { return readTimeout; }
            set { readTimeout = value; }
        }

        /// <summary>
        /// Hidden from the grid, so the print timeout can be changed only through code or XML. Its
        /// default is PrintTimeoutDefault, 25000 ms.
        /// </summary>
        [DisplayName("Max. čakanie na odpoveď (ms)")]
        [OrderProperty(560)]
        [Category(CategoryPrint)]
        [Description("Ako dlho sa má čakať na odpoveď od zariadenia (nie pri tlači, " +
            "ale pri bežnej komunikácii). Default je 5000. POZOR: Táto hodnota nedefinuje, že" +
            " sa vždy bude čakať daný časový interval. Ak zariadenie odpovie skôr, tak program " +
            "nebude čakať než vyprší tento interval. Toto nastavenie definuje len maximálne " +
            "čakanie.")]
        [Browsable(false)]
        public int PrintTimeout
        {
            get { return printTimeout; }
            set { printTimeout = value; }
        }




        /// <summary>
        /// The property name is used as it stands. The default is true.
        /// </summary>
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
        /// The const is built into the label and description at compile time.
        /// </summary>
        [DisplayName("Tlačiť text \""+NotValidPaperText+"\"")]
        [OrderProperty(610)]
        [Category(CategoryPrint)]
        [Description("Každý nefiskálny doklad, ktorý obsahuje cenu tovaru alebo služby, " +
            "bude označený slovami \"" + NotValidPaperText + "\" v každom treťom riadku dokladu. Ak vypnete " +
            "toto nastavenie, musíte si byť istý, že zákon tlač tohto textu nenariaďuje.")]
        [Browsable(true)]
        public bool PrintNotValidPaper
        {
            get { return printNotValidPaper; }
            set { printNotValidPaper = value; }
        }

        /// <summary>
        /// Created inline so Refresh always has a manager to write into. It is XmlIgnore, so it is
        /// rebuilt by this initializer on every new or deserialized instance.
        /// </summary>
        private DynamicAttributeManager dynamicAttributeManager = new DynamicAttributeManager();
        [Browsable(false)]
        [System.Xml.Serialization.XmlIgnore]
        public DynamicAttributeManager DynamicAttributeManager
        {
            get { return dynamicAttributeManager; }
            set { dynamicAttributeManager = value; }
        }

        /// <summary>
        /// Kept out of XML because it holds a live Windows Forms control, and hidden from the grid
        /// that shows this very object.
        /// </summary>
        [Browsable(false)]
        [System.Xml.Serialization.XmlIgnore]
        public PropertyGrid PropertyGrid
        {
            get { return propertyGtid; }
            set { propertyGtid = value; }
        }
        #endregion

        #region Events hendlers

        /// <summary>
        /// Recomputes the read-only attribute of each dependent property from its parent toggle and
        /// stores it in dynamicAttributeManager. Later toggle changes are not reflected until this
        /// method runs again.
        /// </summary>
        public void Refresh()
        {
            // Passes true only when SendDiscountItem and SendDiscountItemAsText are both true. For
            // example, with SendDiscountItem false, the value is false whatever
            // SendDiscountItemAsText holds.
            dynamicAttributeManager.SetAttribute(DynamicAttributeType.Readonly, this, "DiscountText",
                SendDiscountItem ? SendDiscountItemAsText : false);
            // The expression X ? true : false equals X, so these three discount sub-options get
            // exactly the value of SendDiscountItem.
            dynamicAttributeManager.SetAttribute(DynamicAttributeType.Readonly, this, "SendDiscountItemAsText",
                SendDiscountItem ? true : false);
            dynamicAttributeManager.SetAttribute(DynamicAttributeType.Readonly, this, "DiscountShowPercentage",
                SendDiscountItem ? true : false);
            dynamicAttributeManager.SetAttribute(DynamicAttributeType.Readonly, this, "DiscountPrintAtEnd",
                SendDiscountItem ? true : false);
            // The flags for CheckDateTimeTolerance and TimeAutoCorrection follow CheckDateTime.
            // TimeAutoCorrectionMin and Max get no flag here, since they are not browsable.
            dynamicAttributeManager.SetAttribute(DynamicAttributeType.Readonly, this, "CheckDateTimeTolerance",
                CheckDateTime ? true : false);
            dynamicAttributeManager.SetAttribute(DynamicAttributeType.Readonly, this, "TimeAutoCorrection",
                CheckDateTime ? true : false);
            // PrintCodeAlone follows PrintCodeGoods.
            dynamicAttributeManager.SetAttribute(DynamicAttributeType.Readonly, this, "PrintCodeAlone",
                PrintCodeGoods ? true : false);
            // ControlFreeJournalTolerance follows ControlFreeJournal.
            dynamicAttributeManager.SetAttribute(DynamicAttributeType.Readonly, this, "ControlFreeJournalTolerance",
                ControlFreeJournal ? true : false);
        }

        #endregion Events hendlers

        #region ICloneable Members

        public object Clone()
        {
            // MemberwiseClone copies value fields and string references, but the copy shares the
            // same DynamicAttributeManager and PropertyGrid instances as the original.
            return this.MemberwiseClone();
        }

        #endregion
    }
}
