/*
 * Holds the settings for one cash printer target: display demo text, serial link values, discount
 * and decimal formatting, time checking, journal checks, non-fiscal banners and a nested
 * CashPrinterConfig. Nearly every member is a plain property over a private field, so a new
 * instance carries the field initializer values and nothing is checked or clamped on set.
 * Attributes from System.ComponentModel and OrderProperty name, group, describe, order and show or
 * hide some properties for a property-grid style editor. The only logic is in PrinterConfig, which
 * builds a default CashPrinterConfig on first read and takes its drawer connector from the
 * PrinterType value current at that moment.
 */
using System;
using Tools.ComponentModel.Design;
using Galviren.Classes.Device.CashPrinter;

namespace FMTelralix
{
    /// <summary>
    /// FMTelralix:
    /// Configuration info about special defined targets
    /// </summary>
    /// 
    [System.Runtime.InteropServices.ComVisible(false)]
    public class ConfigFMTelralix
    {
        /// <summary>
        /// Category labels are constants so the Category attributes below can use them, since
        /// attribute arguments must be compile-time constants; in the shown code only CategoryExt
        /// is applied.
        /// </summary>
        public const string CategoryDiscount = "2. Zľavy";
        public const string CategoryBasic = "1. Základné";
        public const string CategoryExt = "3. Rozšírené";
        public string DisplayDemoTextLine1
        {
            get { return displayDemoTextLine1; }
            set { displayDemoTextLine1 = value; }
        }
        public string DisplayDemoTextLine2
        {
            get { return displayDemoTextLine2; }
            set { displayDemoTextLine2 = value; }
        }
        /// <summary>
        /// Plain value with default 20; nothing here cuts the demo lines or other text to this
        /// length.
        /// </summary>
        public int DisplayLength
        {
            get { return displayLength; }
            set { displayLength = value; }
        }
        /// <summary>
        /// The description lets the user enter several display codes in one string, separated by
        /// commas; the default is an empty string, and this class never splits or checks the list.
        /// </summary>
        [System.ComponentModel.DisplayName("Kód externého displeja")]
        [OrderProperty(412)]
        [System.ComponentModel.Category(CategoryExt)]
        [System.ComponentModel.Description("Kód externého displeja. Môžete zadať viac displejov a oddeliť ich čiarkou.")]
        [System.ComponentModel.Browsable(true)]
        public string ExternDisplayCodes
        {
            get { return externDisplayCodes; }
            set { externDisplayCodes = value; }
        }

        /// <summary>
        /// Serial link values with defaults 115200 and 1; they are stored as given with no range
        /// check.
        /// </summary>
        public int Speed
        {
            get { return speed; }
            set { speed = value; }
        }

        public int Port
        {
            get { return port; }
            set { port = value; }
        }
        private bool discountShowPercentage;
        public bool DiscountShowPercentage
        {
            get { return discountShowPercentage; }
            set { discountShowPercentage = value; }
        }
        /// <summary>
        /// Text defaults to a fixed Slovak phrase set in the field block at the end of the class.
        /// </summary>
        public string DiscountText
        {
            get { return discountText; }
            set { discountText = value; }
        }
        public string Version
        {
            get { return version; }
            set { version = value; }
        }
        public bool AccentSesitive
        {
            get { return accentSesitive; }
            set { accentSesitive = value; }
        }
        private string memorySerialNumber;
        public string MemorySerialNumber
        {
            get { return memorySerialNumber; }
            set { memorySerialNumber = value; }
        }
        /// <summary>
        /// CheckDateTime defaults to true; it sits with TimeAutoCorrection, its bounds and
        /// CheckDateTimeTolerance as one group of time settings.
        /// </summary>
        public bool CheckDateTime
        {
            get { return checkDateTime; }
            set { checkDateTime = value; }
        }
        /// <summary>
        /// The description gives a window of 5 to 90 minutes, which matches the defaults of
        /// TimeAutoCorrectionMin (5) and TimeAutoCorrectionMax (90); changing those fields does not
        /// update this text.
        /// </summary>
        [System.ComponentModel.DisplayName(" └Automatická korekcia (od 5 do 90 minút)")]
        [OrderProperty(445)]
        [System.ComponentModel.Category(CategoryExt)]
        [System.ComponentModel.Description("Automaticka korekcia času, ak sa zariadenie od počítača odchyľuje o viac ako 5 minút a menej ako 90 minút.")]
        [System.ComponentModel.Browsable(true)]
        public bool TimeAutoCorrection
        {
            get { return timeAutoCorrection; }
            set { timeAutoCorrection = value; }
        }
        /// <summary>
        /// Browsable(false) hides this lower bound from the editor even though its DisplayName is
        /// laid out as a sub-item of TimeAutoCorrection, so it can only be changed in code or
        /// stored data.
        /// </summary>
        [System.ComponentModel.DisplayName("  └Dolná hranica (min)")]
        [OrderProperty(446)]
        [System.ComponentModel.Category(CategoryExt)]
        [System.ComponentModel.Description("")]
        [System.ComponentModel.Browsable(false)]
        public int TimeAutoCorrectionMin
        {
            get { return timeAutoCorrectionMin; }
            set { timeAutoCorrectionMin = value; }
        }

        /// <summary>
        /// Hidden the same way as the lower bound; the class does not keep Min at or below Max, so
        /// code that uses the pair must handle Min greater than Max.
        /// </summary>
        [System.ComponentModel.DisplayName("  └Horná hranica (min)")]
        [OrderProperty(447)]
        [System.ComponentModel.Category(CategoryExt)]
        [System.ComponentModel.Description("")]
        [System.ComponentModel.Browsable(false)]
        public int TimeAutoCorrectionMax
        {
            get { return timeAutoCorrectionMax; }
            set { timeAutoCorrectionMax = value; }
        }

        /// <summary>
        /// Defaults to 90, the same number as TimeAutoCorrectionMax, but the two are separate
        /// fields and changing one leaves the other alone.
        /// </summary>
        public int CheckDateTimeTolerance
        {
            get { return checkDateTimeTolerance; }
            set { checkDateTimeTolerance = value; }
        }
        public int Handshaking
        {
            get { return handshaking; }
            set { handshaking = value; }
        }
        private int portDelayTime;
        public int PortDelayTime
        {
            get { return portDelayTime; }
            set { portDelayTime = value; }
        }
        private int printerTypeIndex;
        public int PrinterTypeIndex
        {
            get { return printerTypeIndex; }
            set { printerTypeIndex = value; }
        }
        private bool extendedReportMode;
        public bool ExtendedReportMode
        {
            get { return extendedReportMode; }
            set { extendedReportMode = value; }
        }
        /// <summary>
        /// A new instance starts in FMTelralixSaleMode.Fiscal.
        /// </summary>
        FMTelralixSaleMode saleMode = FMTelralixSaleMode.Fiscal;
        public FMTelralixSaleMode SaleMode
        {
            get { return saleMode; }
            set { saleMode = value; }
        }
        bool printItemsTitle = true;
        public bool PrintItemsTitle
        {
            get { return printItemsTitle; }
            set { printItemsTitle = value; }
        }
        bool openBoxBeforeSale = true;
        public bool OpenBoxBeforeSale
        {
            get { return openBoxBeforeSale; }
            set { openBoxBeforeSale = value; }
        }
        private bool discountOnEndOfBill;
        public bool DiscountOnEndOfBill
        {
            get { return discountOnEndOfBill; }
            set { discountOnEndOfBill = value; }
        }
        /// <summary>
        /// PrintCodeGoods starts false and PrintCodeAlone starts true; both are plain flags with no
        /// link between them in this class.
        /// </summary>
        bool printCodeGoods = false;
        public bool PrintCodeGoods
        {
            get { return printCodeGoods; }
            set { printCodeGoods = value; }
        }
        bool printCodeAlone = true;
        public bool PrintCodeAlone
        {
            get { return printCodeAlone; }
            set { printCodeAlone = value; }
        }
        /// <summary>
        /// Each decimals value comes with a matching Show value; prices and payments default to 2
        /// places and quantities to 3, and nothing here keeps a pair equal.
        /// </summary>
        int decimalsItemPrice = 2;
        public int DecimalsItemPrice
        {
            get { return decimalsItemPrice; }
            set { decimalsItemPrice = value; }
        }
        int decimalsItemPriceShow = 2;
        public int DecimalsItemPriceShow
        {
            get { return decimalsItemPriceShow; }
            set { decimalsItemPriceShow = value; }
        }
        int decimalsPrice = 2;
        public int DecimalsPrice
        {
            get { return decimalsPrice; }
            set { decimalsPrice = value; }
        }
        int decimalsPriceShow = 2;
        public int DecimalsPriceShow
        {
            get { return decimalsPriceShow; }
            set { decimalsPriceShow = value; }
        }
        int decimalsQuantity = 3;
        public int DecimalsQuantity
        {
            get { return decimalsQuantity; }
            set { decimalsQuantity = value; }
        }
        int decimalsQuantityShow = 3;
        public int DecimalsQuantityShow
        {
            get { return decimalsQuantityShow; }
            set { decimalsQuantityShow = value; }
        }
        bool showCurrencySymbolOnItem = true;
        public bool ShowCurrencySymbolOnItem
        {
            get { return showCurrencySymbolOnItem; }
            set { showCurrencySymbolOnItem = value; }
        }
        int decimalsPaymentShow = 2;
        public int DecimalsPaymentShow
        {
            get { return decimalsPaymentShow; }
            set { decimalsPaymentShow = value; }
        }
        bool printQuantityUnitOnBill = false;
        public bool PrintQuantityUnitOnBill
        {
            get { return printQuantityUnitOnBill; }
            set { printQuantityUnitOnBill = value; }
        }

        /// <summary>
        /// Marked Obsolete, but PrinterConfig still reads this property to choose the drawer pin,
        /// so its value counts until the nested config has been built.
        /// </summary>
        private Galviren.Classes.PrinterType printerType = Galviren.Classes.PrinterType.Epson4_2;
        [Obsolete("Presmerovane na PrinterConfig.Drawer....nieco")]
        public Galviren.Classes.PrinterType PrinterType
        {
            get { return printerType; }
            set { printerType = value; }
        }
        private Galviren.Classes.PrintMode printMode = Galviren.Classes.PrintMode.TwoLine;
        public Galviren.Classes.PrintMode PrintMode
        {
            get { return printMode; }
            set { printMode = value; }
        }
        /// <summary>
        /// Defaults to CashDrawerConnection.Printer.
        /// </summary>
        CashDrawerConnection cashDrawerConnection = CashDrawerConnection.Printer;
        public CashDrawerConnection CashDrawerConnection
        {
            get { return cashDrawerConnection; }
            set { cashDrawerConnection = value; }
        }
        /// <summary>
        /// NumberOfPriceDigitsOnBill defaults to 4 and DefaultDigitsPrice to 6; they are
        /// independent values.
        /// </summary>
        int numberOfPriceDigitsOnBill = 4;
        public int NumberOfPriceDigitsOnBill
        {
            get { return numberOfPriceDigitsOnBill; }
            set { numberOfPriceDigitsOnBill = value; }
        }
        bool printUnitText = true;
        public bool PrintUnitText
        {
            get { return printUnitText; }
            set { printUnitText = value; }
        }

        private bool cutName = false;
        public bool CutName
        {
            get { return cutName; }
            set { cutName = value; }
        }
        private bool cutCode = false;
        public bool CutCode
        {
            get { return cutCode; }
            set { cutCode = value; }
        }
        /// <summary>
        /// Discount item flags: SendDiscountItem starts true, while SendDiscountItemAsText and
        /// DiscountShowNegative start false.
        /// </summary>
        bool sendDiscountItem = true;
        public bool SendDiscountItem
        {
            get { return sendDiscountItem; }
            set { sendDiscountItem = value; }
        }
        private bool sendDiscountItemAsText = false;
        public bool SendDiscountItemAsText
        {
            get { return sendDiscountItemAsText; }
            set { sendDiscountItemAsText = value; }
        }
        private bool discountShowNegative = false;
        public bool DiscountShowNegative
        {
            get { return discountShowNegative; }
            set { discountShowNegative = value; }
        }


        /// <summary>
        /// An auto-property with no initializer, so it starts false, and Browsable(false) keeps it
        /// out of the editor.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public bool HideDPHTitleOnDiscount { get; set; }

        int defaultDigitsPrice = 6;
        public int DefaultDigitsPrice
        {
            get { return defaultDigitsPrice; }
            set { defaultDigitsPrice = value; }
        }

        /// <summary>
        /// Journal check is on by default with a tolerance of 5000, set in the field block at the
        /// end of the class.
        /// </summary>
        [System.ComponentModel.DisplayName("Kontrolovať voľné miesto žurnálu")]
        [OrderProperty(530)]
        [System.ComponentModel.Description("")]
        [System.ComponentModel.Browsable(true)]
        public bool ControlFreeJournal
        {
            get { return controlFreeJournal; }
            set { controlFreeJournal = value; }
        }
        [System.ComponentModel.DisplayName(" └Min. počet zostavajucih dokladov")]
        [OrderProperty(540)]
        [System.ComponentModel.Description("")]
        [System.ComponentModel.Browsable(true)]
        public int ControlFreeJournalTolerance
        {
            get { return controlFreeJournalTolerance; }
            set { controlFreeJournalTolerance = value; }
        }

        /// <summary>
        /// MultilineStringEditor lets the editor enter line breaks; both banner and foot default to
        /// an empty string, not null.
        /// </summary>
        [System.ComponentModel.DisplayName("Hlavička nefiskálneho odokaldu")]
        [OrderProperty(460)]
        [System.ComponentModel.Description("Hlavička nefiskálneho dokladu, ktorá sa celá vytlačí na začiatku každého nefiskálneho dokladu.")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Editor(typeof(System.ComponentModel.Design.MultilineStringEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public string NonFiscalDocumentBanner
        {
            get { return nonFiscalDocumentBanner; }
            set { nonFiscalDocumentBanner = value; }
        }
        [System.ComponentModel.DisplayName("Päta nefiskálneho odokaldu")]
        [OrderProperty(470)]
        [System.ComponentModel.Description("Päta nefiskálneho dokladu, ktorá sa celá vytlačí na konci každého nefiskálneho dokladu.")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Editor(typeof(System.ComponentModel.Design.MultilineStringEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public string NonFiscalDocumentFoot
        {
            get { return nonFiscalDocumentFoot; }
            set { nonFiscalDocumentFoot = value; }
        }

        /// <summary>
        /// A nullable int that stays null until assigned, so null means no payment number was set.
        /// It shares OrderProperty(530) with PaymentPartialNo and ControlFreeJournal, so that
        /// number alone does not fix their order.
        /// </summary>
        [System.ComponentModel.DisplayName("Číslo platidla výdavku")]
        [OrderProperty(530)]
        [System.ComponentModel.Description("")]
        [System.ComponentModel.Browsable(true)]
        public int? PaymentCashBackNo { get; set; }

        [System.ComponentModel.DisplayName("Číslo platidla splatok")]
        [OrderProperty(530)]
        [System.ComponentModel.Description("")]
        [System.ComponentModel.Browsable(true)]
        public int? PaymentPartialNo { get; set; }


        /// <summary>
        /// Defaults to 2000; no unit or check is applied here.
        /// </summary>
        int readTimeout = 2000;
        public int ReadTimeout
        {
            get { return readTimeout; }
            set { readTimeout = value; }
        }

        /// <summary>
        /// Backing field for the nested printer config; it starts null and is filled on first read
        /// of PrinterConfig.
        /// </summary>
        CashPrinterConfig printerConfig;
        public CashPrinterConfig PrinterConfig
        {
            get
            {
                // A null field triggers a build, so the first get creates the default object and
                // later gets return that same instance. Setting null makes the next get build a
                // new default.
                if (printerConfig == null)
                {
                    // Drawer pin example: with the default PrinterType Epson4_2 the condition is
                    // false and Pin42 is chosen. Only Epson4_5 or Star4_5 give Pin45. The choice
                    // is made once, so setting PrinterType after the first read does not change
                    // it.
                    printerConfig = new CashPrinterConfig()
                    {
                        AdvancedSettings = true

                        ,
                        CommType = CashPrinterCommType.RS232 // for back compatiblity

                        ,
                        // Toto sa použije pri uložení konfigurácie. Pri aktualizácií starých dát, sa nemusí ešte použiť.
                        CashPrinterType = Galviren.Classes.CashPrinterType.NoSet

                        ,
                        // Toto sa použije pri uložení konfigurácie. Pri aktualizácií starých dát, sa nemusí ešte použiť.
                        DrawerConnectorType =
                            PrinterType == Galviren.Classes.PrinterType.Epson4_5 ||
                            PrinterType == Galviren.Classes.PrinterType.Star4_5
                            ? DrawerConnectorType.Pin45 : DrawerConnectorType.Pin42

                        ,
                        FontBLineLength = 54
                        ,
                        FontALineLength = 40
                    };
                }

                // Returns the stored instance, so changes made through it stay on this
                // configuration object.
                return printerConfig;
            }
            // The setter takes the given object as is, including null, and does not copy or check
            // it.
            set
            {
                printerConfig = value;
            }
        }

        public bool PrintNotValidPaper
        {
            get { return printNotValidPaper; }
            set { printNotValidPaper = value; }
        }

        /// <summary>
        /// Defaults to 0 because its field has no initializer; the description recommends 500 ms
        /// for printers that need a pause after formatted extra text.
        /// </summary>
        [System.ComponentModel.DisplayName("Čakať X ms po formatovanem texte")]
        [OrderProperty(470)]
        [System.ComponentModel.Description("Niekedy je potrebné na zariadenie čakať ak sa tlačia formatovane doplnkove texty s položkami. Odporučaná hodnota 500")]
        [System.ComponentModel.Browsable(true)]
        public int PrintTextDelay
        {
            get { return printTextDelay; }
            set { printTextDelay = value; }
        }

        /// <summary>
        /// Initializers for the fields behind the properties above; the class has no constructor,
        /// so these values apply to every new instance.
        /// </summary>
        private string displayDemoTextLine1 = "     VITAME VAS";
        private string displayDemoTextLine2 = "   PRIJEMNY NAKUP";
        private int displayLength = 20;

        private string externDisplayCodes = "";

        private int speed = 115200;
        private int port = 1;
        private string discountText = "Aplikovaná zľava";
        private string version = "1.2.0.0";
        private bool accentSesitive = true;
        private bool checkDateTime = true;
        /// <summary>
        /// The time bounds default to 5 and 90, the same window the TimeAutoCorrection description
        /// gives.
        /// </summary>
        private bool timeAutoCorrection = true;
        private int timeAutoCorrectionMin = 5;
        private int timeAutoCorrectionMax = 90;
        private int checkDateTimeTolerance = 90;
        /// <summary>
        /// Handshaking defaults to 2; the value goes to the property unchanged.
        /// </summary>
        private int handshaking = 2;

        private bool controlFreeJournal = true;
        private int controlFreeJournalTolerance = 5000;
        private string nonFiscalDocumentBanner = "";
        private string nonFiscalDocumentFoot = "";

        /// <summary>
        /// PrintNotValidPaper defaults to true.
        /// </summary>
        private bool printNotValidPaper = true;
        /// <summary>
        /// Left without an initializer, so PrintTextDelay starts at 0 and no delay is set until a
        /// value is assigned.
        /// </summary>
        private int printTextDelay;
    }
}
