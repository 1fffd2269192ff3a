/*
 * Holds the settings for one Telbetec cash register connection, edited in a property grid and
 * stored with field defaults. Grid-visible properties carry display names, categories and
 * ordering, while hidden ones hold timing and decimal constants. Several setters silently ignore
 * out-of-range values, and the CashType setter replaces some older types with newer ones. Refresh
 * shows or hides properties through the DynamicAttributeManager based on CashType, CheckDateTime
 * and whether CashInfo is set, so it has to run again after those change. Clone makes a shallow
 * copy that shares the attribute manager, CashInfo and PropertyGrid references.
 */
using System;
using System.ComponentModel;
using Tools.ComponentModel.Design;

namespace TorneLio
{
    /// <summary>
    /// Konfiguračné data pre registračné pokladnice Telbetec
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class ConfigRegTelbetec : ExpandableObject, ICloneable, IDynamicAttributeManager
    {
        /// <summary>
        /// Category names for the grid; when categories are sorted by name, the numeric prefixes
        /// keep them in the order 1 to 4.
        /// </summary>
        public const string CategoryDiscount = "2. Zľavy";
        public const string CategoryBasic = "1. Základné";
        public const string CategoryExt = "3. Rozšírené";
        public const string CategoryCashInfo = "4. Informácie";

        #region --- PROPERTIES ---

        #region Basic (1. Základné)...

        [DisplayName("Typ reg. pokladnice")]
        [OrderProperty(100)]
        [Category(CategoryBasic)]
        [Browsable(true)]
        [Description("Typ registračnej pokladnice")]
        public CashType CashType
        {
            get { return cashType; }
            // The stored value can differ from the assigned one: FP22OT, FP23 and FP29KTR54 become
            // EuroF2100TE, FP26KTR54 becomes EuroF100T, FP27KTR54 and FP30KTR54 become EuroF200TX,
            // and FP28 becomes EuroF200TE. For example, setting FP28 and reading back returns
            // EuroF200TE. Any other type is stored unchanged. The setter does not call Refresh, so
            // the grid's visible properties keep the old type's layout until Refresh runs.
            set
            {
                cashType = value;
                if (cashType == CashType.FP22OT)
                {
                    cashType = CashType.EuroF2100TE;
                }
                else if (cashType == CashType.FP23)
                {
                    cashType = CashType.EuroF2100TE;
                }
                else if (cashType == CashType.FP26KTR54)
                {
                    cashType = CashType.EuroF100T;
                }
                else if (cashType == CashType.FP27KTR54)
                {
                    cashType = CashType.EuroF200TX;
                }
                else if (cashType == CashType.FP28)
                {
                    cashType = CashType.EuroF200TE;
                }
                else if (cashType == CashType.FP29KTR54)
                {
                    cashType = CashType.EuroF2100TE;
                }
                else if (cashType == CashType.FP30KTR54)
                {
                    cashType = CashType.EuroF200TX;
                }
            }
        }

        [DisplayName("Rýchlosť")]
        [OrderProperty(120)]
        [Category(CategoryBasic)]
        [Browsable(true), Description("Komunikačná rýchlosť")]
        [ListProperty(new object[] {9600, 38400})]
        public int Speed
        {
            // The ListProperty choices are 9600 and 38400, but the setter itself accepts any int.
            get { return speed; }
            set { speed = value; }
        }

        [DisplayName("Číslo reg. pokladnice")]
        [OrderProperty(140)]
        [Category(CategoryBasic)]
        [Browsable(true)]
        [Description("Číslo registračnej pokladnice")]
        public int CashNo
        {
            get { return cashNo; }
            set
            {
                // Out-of-range values are dropped without an exception, so the previous value
                // stays; setting 300 leaves the default 1 in place.
                if (value < 0 || value > 255) return;
                cashNo = value;
            }
        }

        [DisplayName("Port")]
        [OrderProperty(110)]
        [Category(CategoryBasic)]
        [Browsable(true)]
        [Description("Komunikačný port")]
        public int Port
        {
            get { return port; }
            set
            {
                // Only 1 to 255 is accepted; 0 or a negative value is ignored and the old port
                // stays.
                if (value < 1 || value > 255) return;
                port = value;
            }
        }

        [Browsable(false)]
        public string Version
        {
            // Hidden from the grid but, having no XmlIgnore, still written by an XmlSerializer
            // like the other hidden settings below.
            get { return version; }
            set { version = value; }
        }

        [Browsable(false)]
        public int DelayAfterAnswer
        {
            get { return delayAfterAnswer; }
            set { delayAfterAnswer = value; }
        }

        [Browsable(false)]
        public int DelayAfterSale2
        {
            // Reads and writes the delayAfterSale field, despite the different property name.
            get { return delayAfterSale; }
            set { delayAfterSale = value; }
        }

        [Browsable(false)]
        public int DelayBeforeEndingSale
        {
            get { return delayBeforeEndingSale; }
            set { delayBeforeEndingSale = value; }
        }

        [Browsable(false)]
        public int Timeout
        {
            get { return timeout; }
            set { timeout = value; }
        }

        [Browsable(false)]
        public int DelayBeforeImpulse
        {
            get { return delayBeforeImpulse; }
            set { delayBeforeImpulse = value; }
        }

        [Browsable(false)]
        public int ImpulseTime
        {
            get { return impulseTime; }
            set { impulseTime = value; }
        }

        [Browsable(false)]
        public int DelayAfterImpulse
        {
            get { return delayAfterImpulse; }
            set { delayAfterImpulse = value; }
        }

        [Browsable(false)]
        public int DecimalsQuantity
        {
            get { return decimalsQuantity; }
            set { decimalsQuantity = value; }
        }

        [Browsable(false)]
        public int DecimalsDispPrice
        {
            get { return decimalsDispPrice; }
            set { decimalsDispPrice = value; }
        }

        [Browsable(false)]
        public int DecimalsShowPrice
        {
            get { return decimalsShowPrice; }
            set { decimalsShowPrice = value; }
        }

        [Browsable(false)]
        public int DecimalsRoundPrice
        {
            get { return decimalsRoundPrice; }
            set { decimalsRoundPrice = value; }
        }

        [Browsable(false)]
        public bool ReadLastBillNo
        {
            get { return readLastBillNo; }
            set { readLastBillNo = value; }
        }

        [Browsable(false)]
        public bool AutomaticDecimalsControl
        {
            get { return automaticDecimalsControl; }
            set { automaticDecimalsControl = value; }
        }

        #endregion

        #region Advanced (3. Rozšírené)...

        [DisplayName("Kontrolovať úsporný režim")]
        [OrderProperty(420)]
        [Category(CategoryExt)]
        [Browsable(true)]
        [Description("Ak je na zariadení nastavený úsporný režim, nebude možné predávať kým nebude vypnutý.")]
        public bool ControlSafeMode
        {
            get { return controlSafeMode; }
            set { controlSafeMode = value; }
        }

        [DisplayName("Kontrolovať čas")]
        [OrderProperty(430)]
        [Category(CategoryExt)]
        [Browsable(true)]
        [Description("Definuje, či sa pred predajom bude kontrolovať, či má zariadenie správne nastavený čas.")]
        public bool CheckDateTime
        {
            get { return checkDateTime; }
            set { checkDateTime = value; }
        }

        [DisplayName(" └Tolerancia (min)")]
        [OrderProperty(440)]
        [Category(CategoryExt)]
        [Browsable(true)]
        [Description("Tolerancia odchýlky od aktuálneho času. Odporúčame 90minút. Ak dáte menej " +
                     "ako 60minút, zákazník nebude môcť predávať po časovom prechode dokiaľ zariadenie nanastavý.")]
        public int CheckDateTimeTolerance
        {
            // Shown as a child of CheckDateTime by the indented display name, and Refresh hides it
            // whenever CheckDateTime is false.
            get { return checkDateTimeTolerance; }
            set
            {
                // Accepts 0 to 300 minutes; anything else keeps the previous value, which defaults
                // to 90.
                if (value < 0 || value > 300) return;
                checkDateTimeTolerance = value;
            }
        }

        [DisplayName(" └Automatická korekcia (od 5 do 90 minút)")]
        [OrderProperty(445)]
        [Category(CategoryExt)]
        [Description("Automaticka korekcia času, ak sa zariadenie od počítača odchyľuje o viac ako 5 minút a menej" +
                     " ako 90 minút.")]
        [Browsable(true)]
        public bool TimeAutoCorrection
        {
            // Refresh shows this only when CheckDateTime is true and CashType is EuroF150Flexy,
            // EuroF50Cash or EuroF50Mini.
            get { return timeAutoCorrection; }
            set { timeAutoCorrection = value; }
        }

        [DisplayName("  └Dolná hranica (min)")]
        [OrderProperty(446)]
        [Category(CategoryExt)]
        [Description("")]
        [Browsable(false)]
        public int TimeAutoCorrectionMin
        {
            // Never shown in the grid, and nothing here checks that it stays below
            // TimeAutoCorrectionMax; defaults are 5 and 90, matching the range in the parent's
            // display name.
            get { return timeAutoCorrectionMin; }
            set { timeAutoCorrectionMin = value; }
        }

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

        [DisplayName("Kontrolovať voľné miesto žurnálu")]
        [OrderProperty(445)]
        [Category(CategoryExt)]
        [Description("Po dennnej uzávierke sa bude kontrolovať zostávajúce voľné miesto v pamäti žurnálu a ak je menej " +
                     "ako nastavená percentuálna hranice, tak to oznámi obsluhe.")]
        [Browsable(true)]
        public bool ControlFreeJournal
        {
            get { return controlFreeJournal; }
            set { controlFreeJournal = value; }
        }

        [DisplayName(" └Min. voľné miesto (%)")]
        [OrderProperty(448)]
        [Category(CategoryExt)]
        [Description("Definuje minumálne voľné miesto v pamäti žurnálu, pri ktorom ešte nebude hlásiť zaplnenú " +
                     "pamäť žurnálu. Ak sa pri dennej uzávierke zistí, že voľného miesta je pod túto hranicu, " +
                     "oznámi to obsluhe.")]
        [Browsable(true)]
        public int ControlFreeJournalTolerance
        {
            get { return controlFreeJournalTolerance; }
            set
            {
                // A percentage, so only 0 to 100 is accepted; other values are ignored and the
                // default 30 stays.
                if (value < 0 || value > 100) return;
                controlFreeJournalTolerance = value;
            }
        }

        [DisplayName("Nedovoliť dopĺňanie plat. sumy")]
        [OrderProperty(500)]
        [Category(CategoryExt)]
        [Description("Ak z predajného systému neprídu presne definované platidlá pre doklad a vznikne rozdiel " +
                     "(kladný alebo záporný), predaj nebude povolený. " +
                     "Povolí sa predaj len ak platidlá presme vyhovujú dokladu alebo nie sú zadané žiadne platidlá.")]
        [Browsable(true)]
        public bool DeniedTotalPriceWithPaymentsDiff
        {
            // Defaults to false, so payment differences are allowed unless this is switched on.
            get { return deniedTotalPriceWithPaymentsDiff; }
            set { deniedTotalPriceWithPaymentsDiff = value; }
        }

        [DisplayName("Kód externého displeja")]
        [OrderProperty(510)]
        [Category(CategoryExt)]
        [Description("Kód externého displeja, na ktorom sa budú zobrazovať informácie o aktuálnom predaji.")]
        [Browsable(true)]
        public string ExternDisplayCodes
        {
            // Starts as an empty string, not null.
            get { return externDisplayCodes; }
            set { externDisplayCodes = value; }
        }

        #endregion

        #region CashInfo (4. Informácie)...

        /// <summary>
        /// Read-only in the grid and excluded from XML, so it is never persisted; Refresh shows it
        /// only once it is non-null.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        [DisplayName("Informácie o pokladni")]
        [OrderProperty(520)]
        [ReadOnly(true)]
        [Category(CategoryCashInfo)]
        [Description("Informácie o pokladni. Zobrazia sa až po teste komunikácie.")]
        [Browsable(true)]
        public CashInfo CashInfo { get; set; }

        #endregion    

        #endregion

        #region DynamicAttributeManager

        [Browsable(false)]
        [System.Xml.Serialization.XmlIgnore]
        public DynamicAttributeManager DynamicAttributeManager
        {
            // Excluded from XML and hidden from the grid. Refresh calls it without a null check,
            // so it must not be set to null before Refresh runs.
            get { return dynamicAttributeManager; }
            set { dynamicAttributeManager = value; }
        }

        /// <summary>
        /// Recomputes the Browsable attribute of the dependent properties from the current
        /// CashType, CheckDateTime and CashInfo values.
        /// </summary>
        public void Refresh()
        {
            dynamicAttributeManager.SetAttribute(DynamicAttributeType.Browsable,
                this, "CheckDateTimeTolerance", CheckDateTime);
            // True for every CashType except EuroF150Flexy, EuroF50Cash and EuroF50Mini, and it
            // drives the visibility of the rest of the properties.
            bool reg2100OrNewCash = CashType != CashType.EuroF150Flexy &&
                                    CashType != CashType.EuroF50Cash &&
                                    CashType != CashType.EuroF50Mini;
            // The opposite test to the properties below: with EuroF50Mini and CheckDateTime true,
            // TimeAutoCorrection is shown while CashNo, Speed, ControlSafeMode, ControlFreeJournal
            // and ControlFreeJournalTolerance are hidden; with EuroF2100TE the reverse holds.
            dynamicAttributeManager.SetAttribute(DynamicAttributeType.Browsable,
                this, "TimeAutoCorrection", CheckDateTime && !reg2100OrNewCash);
            dynamicAttributeManager.SetAttribute(DynamicAttributeType.Browsable,
                this, "CashNo", reg2100OrNewCash);
            dynamicAttributeManager.SetAttribute(DynamicAttributeType.Browsable,
                this, "Speed", reg2100OrNewCash);
            dynamicAttributeManager.SetAttribute(DynamicAttributeType.Browsable,
                this, "ControlSafeMode", reg2100OrNewCash);
            dynamicAttributeManager.SetAttribute(DynamicAttributeType.Browsable,
                this, "ControlFreeJournal", reg2100OrNewCash);
            dynamicAttributeManager.SetAttribute(DynamicAttributeType.Browsable,
                this, "ControlFreeJournalTolerance", reg2100OrNewCash);
            // CashInfo appears only after it has been assigned, so a new or cloned-before-test
            // configuration keeps it hidden.
            dynamicAttributeManager.SetAttribute(DynamicAttributeType.Browsable,
                this, "CashInfo", CashInfo != null);
        }
        #endregion

        public object Clone()
        {
            // MemberwiseClone copies fields one by one, so value fields and strings are
            // independent afterwards, but the clone shares the same DynamicAttributeManager,
            // CashInfo and PropertyGrid objects with the source.
            return MemberwiseClone();
        }

        #region ---PRIVATE FIELDS---

        // Set default
        private CashType cashType;
        /// <summary>
        /// Has no initializer, so it starts at 0 ms, unlike the other delays.
        /// </summary>
        private int delayAfterAnswer;
        /// <summary>
        /// Defaults to the faster of the two listed speeds.
        /// </summary>
        private int speed = 38400;
        /// <summary>
        /// Defaults to 1, inside the 0 to 255 range the CashNo setter enforces.
        /// </summary>
        private int cashNo = 1;
        /// <summary>
        /// Defaults to 1, the lowest value the Port setter accepts.
        /// </summary>
        private int port = 1;
        private string version = "1.2.0.0";

        #region Contants from configuration peferences file
        /// <summary>
		/// Delay in millisecond after sale in cash-register.
		/// </summary>
        private int delayAfterSale = 100;
        /// <summary>
        /// Delay in millisecond before ending sale in cash-register.
        /// </summary>
        private int delayBeforeEndingSale = 800;
		/// <summary>
		/// Time in Millis (8000) for wait for result from cash-register
		/// </summary>
        private int timeout = 8000;
        /// <summary>
        /// Delay in millisecond before impulse in cash-register.
        /// </summary>
        private int delayBeforeImpulse = 20;
		/// <summary>
		/// Length of impulse in milliseconds.
		/// </summary>
        private int impulseTime = 20; 
		/// <summary>
		/// Delay in millisecond after impulse in cash-register.
		/// </summary>
        private int delayAfterImpulse = 20;
		/// <summary>
		/// Count of decimals in amount in cash-register
		/// </summary>
        private int decimalsQuantity = 3;
		/// <summary>
		/// Count of decimals in display amount in cash-register
		/// </summary>
        private int decimalsDispPrice = 2;
		/// <summary>
		/// Count of decimals in show amount in cash-register
		/// </summary>
        private int decimalsShowPrice = 2; 
		/// <summary>
		/// Count of decimals after rounding amount in cash-register
		/// </summary>
        private int decimalsRoundPrice = 2;
        /// <summary>
        /// Off by default; the grid never shows it, so only code or stored data can turn it on.
        /// </summary>
        private bool readLastBillNo = false;
        /// <summary>
        /// Before every sale program test count of decimals in amount and count of decimals in price.
        /// And set it if not same.
        /// </summary>
        private bool automaticDecimalsControl = true;
        #endregion
        /// <summary>
        /// Extended checks default to on: safe-mode control, time check with 90 minutes tolerance
        /// and automatic correction between 5 and 90 minutes.
        /// </summary>
        private bool controlSafeMode = true;
        private bool checkDateTime = true;
        private int checkDateTimeTolerance = 90;
        private bool timeAutoCorrection = true;
        private int timeAutoCorrectionMin = 5;
        private int timeAutoCorrectionMax = 90;

        /// <summary>
        /// Journal space check is on by default with a 30 percent threshold.
        /// </summary>
        private bool controlFreeJournal = true;
        private int controlFreeJournalTolerance = 30;

        /// <summary>
        /// Defaults to false, so the payment-difference check is off until set.
        /// </summary>
        private bool deniedTotalPriceWithPaymentsDiff;
        private string externDisplayCodes = "";

        /// <summary>
        /// Each new instance creates its own manager; only Clone makes two configurations share
        /// one.
        /// </summary>
        private DynamicAttributeManager dynamicAttributeManager = new DynamicAttributeManager();

        /// <summary>
        /// Holds the grid reference set through the PropertyGrid property; it is not excluded from
        /// cloning, so a copy points to the same grid.
        /// </summary>
        private System.Windows.Forms.PropertyGrid propertyGtid;

        #endregion

        [Browsable(false)]
        [System.Xml.Serialization.XmlIgnore]
        public System.Windows.Forms.PropertyGrid PropertyGrid
        {
            // Hidden and excluded from XML, so the grid reference is runtime-only and is null
            // after deserialization until assigned.
            get { return propertyGtid; }
            set { propertyGtid = value; }
        }
    }
}
