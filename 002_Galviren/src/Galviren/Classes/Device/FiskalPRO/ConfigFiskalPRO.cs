/*
 * Holds the connection, receipt, display and printing settings of a fiscal device and presents
 * them in a WinForms property grid. Each browsable property carries a localized display name,
 * category, description and sort order. Some setters clamp out-of-range values and others silently
 * ignore them. Members marked XmlIgnore, including the values read back from the device such as
 * protocol version and serial number, are left out of XML serialization. Refresh must be called
 * after relevant values change: it recomputes which properties the grid shows, from the
 * communication type, the discount and time-check flags, the current country and the application
 * mode. Clone produces a shallow copy.
 */
using System;
using Tools;
using System.Security.Cryptography;
using System.Xml.Serialization;
using Galviren.Core;
using Galviren.Properties;
using System.Windows.Forms;
using Tools.ComponentModel.Design;
using System.ComponentModel;

namespace Galviren.Classes.Device.FiskalPRO
{
    /// <summary>
    /// ComVisible(false) keeps the class out of COM type exposure. ExpandableObject and
    /// IDynamicAttributeManager tie it to the grid, and ICloneable is satisfied by the shallow
    /// Clone at the end.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class ConfigFiskalPRO : ExpandableObject, ICloneable, IDynamicAttributeManager
    {

        /// <summary>
        /// These numbered prefixes are passed as the first argument of every LocalizedCategory
        /// attribute, next to a resource key. AdvancedSettingsCategoryNumber ("3. ") and
        /// BillCategoryNumber ("4. ") are declared further down.
        /// </summary>
        protected const string BasicCategoryNumber = "1. ";
        protected const string PrintCategoryNumber = "2. ";
        private string version = "1.0.0.0";
        /// <summary>
        /// ReadTimeoutDefault and PrintTimeoutDefault are the initial values of readTimeout and
        /// printTimeout. Both are public constants, so other code can compare against them.
        /// </summary>
        public const int ReadTimeoutDefault = 5000;
        public const int PrintTimeoutDefault = 25000;
        /// <summary>
        /// This is the numeric backing value for ProtocolVersionNo. Assigning through that property
        /// also rewrites the protocolVersion text.
        /// </summary>
        private decimal protocolVersionNo = 0m;
        #region ==== PROPERTIES ====

        [Browsable(false)]
        public string Version
        {
            get { return version; }
            set { version = value; }
        }
        protected const string AdvancedSettingsCategoryNumber = "3. ";
        #region ==== BASIC ====

        /// <summary>
        /// The default is the highest rate offered by ListProperty. Refresh shows this property
        /// only when CommunicationType is RS232.
        /// </summary>
        private int speed = 115200;
        [LocalizedDisplayName("FPro_Speed")]
        [OrderProperty(61)]
        [LocalizedCategory(BasicCategoryNumber, "FPro_BasicCategory")]
        [Browsable(false)]
        [LocalizedDescription("FPro_SpeedDesc")]
        [ListProperty(9600, 19200, 38400, 57600, 115200)]
        public int Speed
        {
            get
            {
                return speed;
            }

            set
            {
                // Only the upper bound is enforced: 230400 is stored as 115200, while zero,
                // negative values or rates outside the list are stored unchanged.
                if (value > 115200)
                    speed = 115200;
                else
                    speed = value;
            }
        }

        /// <summary>
        /// TCPIP is the default. Refresh reads this property to choose between the serial fields
        /// (Speed, Port) and IpAddress.
        /// </summary>
        [LocalizedDisplayName("FPro_PortType")]
        [OrderProperty(40)]
        [LocalizedCategory(BasicCategoryNumber, "FPro_BasicCategory")]
        [Browsable(true)]
        [LocalizedDescription("FPro_PortTypeDesc")]
        public CommunicationType CommunicationType { get; set; } = CommunicationType.TCPIP;

        /// <summary>
        /// IpAddress has no validation and starts as null. It is visible only while
        /// CommunicationType is TCPIP.
        /// </summary>
        [LocalizedDisplayName("FPro_IPAddress")]
        [OrderProperty(50)]
        [LocalizedCategory(BasicCategoryNumber, "FPro_BasicCategory")]
        [LocalizedDescription("FPro_IPAddressDesc")]
        [Browsable(true)]
        public string IpAddress { get; set; }

        /// <summary>
        /// The default is 6090. The property is not browsable and Refresh never toggles it, so it
        /// is changed only from code or from serialized data.
        /// </summary>
        private int tcpPort = 6090;
        [LocalizedDisplayName("FPro_TCPPort")]
        [OrderProperty(51)]
        [LocalizedCategory(BasicCategoryNumber, "FPro_BasicCategory")]
        [LocalizedDescription("FPro_TCPPortDesc")]
        [Browsable(false)]
        public int TcpPort
        {
            get { return tcpPort; }
            set
            {
                // Values outside 1..65535 are discarded without an error, and the previous value
                // stays. For example, setting 0 leaves 6090 in place.
                if (value < 1
                    || value > 65535
                    )
                    return;
                tcpPort = value;
            }
        }

        /// <summary>
        /// The default is 9. The grid shows Port only for RS232 connections.
        /// </summary>
        private int port = 9;
        [LocalizedDisplayName("FPro_PortNo")]
        [OrderProperty(60)]
        [LocalizedCategory(BasicCategoryNumber, "FPro_BasicCategory")]
        [LocalizedDescription("FPro_PortNoDesc")]
        [Browsable(true)]
        public int Port
        {
            get { return port; }
            set
            {
                // Values outside 1..255 are ignored rather than clamped. Setting 300, for example,
                // keeps the current number.
                if (value < 1
                    || value > 255
                    )
                    return;
                port = value;
            }
        }

        /// <summary>
        /// SaleMode is neither serialized nor browsable, so it lives only for the lifetime of the
        /// object and starts at Fiscal.
        /// </summary>
        private FiskalPROSaleMode saleMode = FiskalPROSaleMode.Fiscal;
        [Browsable(false)]
        [System.Xml.Serialization.XmlIgnore]
        [ReadOnly(true)]
        [LocalizedDisplayName("FPro_ModeSale")]
        [OrderProperty(5)]
        [LocalizedCategory(BasicCategoryNumber, "FPro_BasicCategory")]
        [LocalizedDescription("FPro_ModeSaleDesc")]
        public FiskalPROSaleMode SaleMode
        {
            get { return saleMode; }
            set
            {
                saleMode = value;
            }
        }

        /// <summary>
        /// This text backs both ProtocolVersion and ProtocolVersion_. It is filled through
        /// ProtocolVersionNo or ProtocolVersion_ and is never serialized.
        /// </summary>
        private string protocolVersion = "";
        [Browsable(true)]
        [System.Xml.Serialization.XmlIgnore]
        [ReadOnly(true)]
        [LocalizedDisplayName("FPro_ProtocolNo")]
        [OrderProperty(10)]
        [LocalizedCategory(BasicCategoryNumber, "FPro_BasicCategory")]
        [LocalizedDescription("FPro_ProtocolNoDesc")]
        public string ProtocolVersion
        {
            // ProtocolVersion has a getter only, so the grid shows it as read-only text.
            get { return protocolVersion; }
        }


        /// <summary>
        /// ProtocolVersionNo is the numeric form of the protocol version. It is hidden and not
        /// serialized, and its setter keeps the displayed text in step with it.
        /// </summary>
        [Browsable(false)]
        [System.Xml.Serialization.XmlIgnore]
        [ReadOnly(true)]
        public decimal ProtocolVersionNo
        {
            get { return protocolVersionNo; }
            set
            {
                protocolVersionNo = value;
                // The '#' format drops insignificant zeros, and the comma replacement forces a
                // dot. For example, 2.10m under a comma-decimal culture gives "2,1", which becomes
                // "2.1". A value of 0 gives an empty string.
                protocolVersion = protocolVersionNo.ToString("####.###").Replace(',', '.');
            }
        }

        /// <summary>
        /// ProtocolVersion_ writes the text directly without touching protocolVersionNo, so after
        /// using it the numeric and text forms can differ.
        /// </summary>
        [XmlIgnore]
        [Browsable(false)]
        public string ProtocolVersion_
        {
            get { return protocolVersion; }
            set { protocolVersion = value; }
        }

        /// <summary>
        /// serialNo is shared by SerialNo, which is writable and hidden, and SerialNoText, which is
        /// read-only and shown. Neither is serialized.
        /// </summary>
        private string serialNo = "";

        [Browsable(false)]
        [System.Xml.Serialization.XmlIgnore]
        public string SerialNo
        {
            get { return serialNo; }
            set { serialNo = value; }
        }

        [Browsable(true)]
        [System.Xml.Serialization.XmlIgnore]
        [ReadOnly(true)]
        [LocalizedDisplayName("FPro_SerialNo")]
        [OrderProperty(12)]
        [LocalizedCategory(BasicCategoryNumber, "FPro_BasicCategory")]
        [LocalizedDescription("FPro_SerialNoDesc")]
        public string SerialNoText
        {
            get { return serialNo; }
        }

        /// <summary>
        /// AppModeText returns the enum name of appMode. It is hidden, and the editable AppMode
        /// property below is what the grid offers.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        [Browsable(false)]
        [ReadOnly(true)]
        [LocalizedDisplayName("FPro_AppMode")]
        [OrderProperty(15)]
        [LocalizedCategory(BasicCategoryNumber, "FPro_BasicCategory")]
        [LocalizedDescription("FPro_AppModeDesc")]
        public string AppModeText
        {
            get { return appMode.ToString(); }
        }


        /// <summary>
        /// FP is the default, so Refresh's isECR flag is true for a fresh instance. The grid shows
        /// AppMode only when Country.CurrentCountry is SK.
        /// </summary>
        private FiskalPROMode appMode = FiskalPROMode.FP;
        [Browsable(true)]
        [LocalizedDisplayName("FPro_AppMode")]
        [OrderProperty(130)]
        [LocalizedCategory(BasicCategoryNumber, "FPro_BasicCategory")]
        [LocalizedDescription("FPro_AppModeDesc")]
        public FiskalPROMode AppMode
        {
            get { return appMode; }
            set { appMode = value; }
        }

        /// <summary>
        /// AppProtocol is shown only when Country.CurrentCountry is CZ. It starts at Native.
        /// </summary>
        private FiskalPROProtocol appProtocol = FiskalPROProtocol.Native;
        [Browsable(true)]
        [LocalizedDisplayName("FPro_AppProtocol")]
        [OrderProperty(190)]
        [LocalizedCategory(BasicCategoryNumber, "FPro_BasicCategory")]
        [LocalizedDescription("FPro_AppProtocolDesc")]
        public FiskalPROProtocol AppProtocol
        {
            get { return appProtocol; }
            set { appProtocol = value; }
        }

        /// <summary>
        /// The members have explicit values 1 and 2, so no member equals 0.
        /// </summary>
        public enum FiskalPRODrawerConnectionType
        {
            Pin2 = 1,
            Pin7 = 2
        }


        /// <summary>
        /// The grid marks DrawerConnectionType read-only, but its setter is public and the value is
        /// serialized. Refresh shows it only when isECR is true.
        /// </summary>
        private FiskalPRODrawerConnectionType drawerConnectionType = FiskalPRODrawerConnectionType.Pin2;
        [ReadOnly(true)]
        [Browsable(true)]
        [LocalizedDisplayName("FPro_CashDrawer")]
        [OrderProperty(140)]
        [LocalizedCategory(BasicCategoryNumber, "FPro_BasicCategory")]
        [LocalizedDescription("FPro_CashDrawerDesc")]
        public FiskalPRODrawerConnectionType DrawerConnectionType
        {
            get { return drawerConnectionType; }
            set { drawerConnectionType = value; }
        }



        /// <summary>
        /// usePayTerminal is combined with isECR in Refresh to decide whether
        /// RefundCreditCardPaymentAsCash is visible.
        /// </summary>
        private bool usePayTerminal = false;
        [Browsable(true)]
        [LocalizedDisplayName("FPro_POSTerminal")]
        [OrderProperty(139)]
        [LocalizedCategory(BasicCategoryNumber, "FPro_BasicCategory")]
        [LocalizedDescription("FPro_POSTerminalDesc")]
        public bool UsePayTerminal
        {
            get { return usePayTerminal; }
            set { usePayTerminal = value; }
        }



        /// <summary>
        /// This option is visible only when AppMode is ECR or FP and UsePayTerminal is true.
        /// </summary>
        private bool refundCreditCardPaymentAsCash = false;
        [Browsable(true)]
        [LocalizedDisplayName("FPro_PTPayCash")]
        [OrderProperty(140)]
        [LocalizedCategory(BasicCategoryNumber, "FPro_BasicCategory")]
        [LocalizedDescription("FPro_PTPayCashDesc")]
        public bool RefundCreditCardPaymentAsCash
        {
            get { return refundCreditCardPaymentAsCash; }
            set { refundCreditCardPaymentAsCash = value; }
        }

        #endregion


        #region ==== BILL ====
        /// <summary>
        /// BillCategoryNumber is the "4. " prefix used by every property in the BILL region.
        /// </summary>
        protected const string BillCategoryNumber = "4. ";

        /// <summary>
        /// The backing field is declared below the property. The " └" prefix and order 210 place
        /// this entry after SendDiscountItem (order 200). Refresh shows it only when
        /// SendDiscountItem is true, though a later isECR call in Refresh also targets it.
        /// </summary>
        [LocalizedDisplayName(" └", "FPro_DisplayDiscountPer")]
        [OrderProperty(210)]
        [LocalizedCategory(BillCategoryNumber, "FPro_BillCategory")]
        [LocalizedDescription("FPro_DisplayDiscountPerDesc")]
        [Browsable(true)]
        public bool DiscountShowPercentage
        {
            get { return discountShowPercentage; }
            set { discountShowPercentage = value; }
        }


        /// <summary>
        /// sendDiscountItem defaults to true. It is the parent switch for DiscountShowPercentage,
        /// DiscountPrintAtEnd, SendDiscountItemAsText and, together with the as-text flag,
        /// DiscountText.
        /// </summary>
        private bool sendDiscountItem = true;
        [Browsable(true)]
        [LocalizedDisplayName("FPro_SendDiscount")]
        [OrderProperty(200)]
        [LocalizedCategory(BillCategoryNumber, "FPro_BillCategory")]
        [LocalizedDescription("FPro_SendDiscountDesc")]
        public bool SendDiscountItem
        {
            get { return sendDiscountItem; }
            set { sendDiscountItem = value; }
        }

        private bool discountShowPercentage = false;

        private bool discountPrintAtEnd = false;
        [Browsable(true)]
        [LocalizedDisplayName(" └", "FPro_DiscountEnd")]
        [OrderProperty(205)]
        [LocalizedCategory(BillCategoryNumber, "FPro_BillCategory")]
        [LocalizedDescription("FPro_DiscountEndDesc")]
        public bool DiscountPrintAtEnd
        {
            get { return discountPrintAtEnd; }
            set { discountPrintAtEnd = value; }
        }

        /// <summary>
        /// This field is uninitialized and therefore false. DiscountText is shown only when both
        /// SendDiscountItem and this flag are true.
        /// </summary>
        private bool sendDiscountItemAsText;

        [Browsable(true)]
        [LocalizedDisplayName(" └", "FPro_DiscountTextInfo")]
        [OrderProperty(220)]
        [LocalizedCategory(BillCategoryNumber, "FPro_BillCategory")]
        [LocalizedDescription("FPro_DiscountTextInfoDesc")]
        public bool SendDiscountItemAsText
        {
            get { return sendDiscountItemAsText; }
            set { sendDiscountItemAsText = value; }
        }

        /// <summary>
        /// The default text is the resource string prefixed with three spaces. It is read when the
        /// object is constructed, so it follows the resource culture in effect at that moment.
        /// </summary>
        private string discountText = "   " + Properties.Resources.FPro_DiscountTextDefault;

        [Browsable(true)]
        [LocalizedDisplayName("  └", "FPro_DiscountText")]
        [OrderProperty(230)]
        [LocalizedCategory(BillCategoryNumber, "FPro_BillCategory")]
        [LocalizedDescription("FPro_DiscountTextDesc")]
        public string DiscountText
        {
            get { return discountText; }
            set { discountText = value; }
        }


        #endregion

        #region ==== ADVANCED SETTINGS ====
        /// <summary>
        /// Both display defaults are resource strings with leading spaces, five here and three for
        /// the second line, read at construction. They are visible only when isECR is true.
        /// </summary>
        private string displayDemoTextLine1 = "     " + Properties.Resources.FPro_DisplayText1Def;
        [Browsable(true)]
        [LocalizedDisplayName(" └", "FPro_DisplayText1")]
        [OrderProperty(405)]
        [LocalizedCategory(AdvancedSettingsCategoryNumber, "FPro_AdvancedSettingsCategory")]
        [LocalizedDescription("FPro_DisplayText1Desc")]
        public string DisplayDemoTextLine1
        {
            get { return displayDemoTextLine1; }
            set { displayDemoTextLine1 = value; }
        }


        private string displayDemoTextLine2 = "   " + Properties.Resources.FPro_DisplayText2Def;
        [Browsable(true)]
        [LocalizedDisplayName(" └", "FPro_DisplayText2")]
        [OrderProperty(410)]
        [LocalizedCategory(AdvancedSettingsCategoryNumber, "FPro_AdvancedSettingsCategory")]
        [LocalizedDescription("FPro_DisplayText2Desc")]
        public string DisplayDemoTextLine2
        {
            get { return displayDemoTextLine2; }
            set { displayDemoTextLine2 = value; }
        }


        /// <summary>
        /// DisplayLineLength is hidden from the grid and defaults to 20.
        /// </summary>
        private int displayLineLength = 20;
        [LocalizedDisplayName("FPro_DisplayCol")]
        [OrderProperty(411)]
        [LocalizedCategory(AdvancedSettingsCategoryNumber, "FPro_AdvancedSettingsCategory")]
        [LocalizedDescription("FPro_DisplayColDesc")]
        [Browsable(false)]
        public int DisplayLineLength
        {
            get { return displayLineLength; }
            set
            {
                // Values below 10 or above 80 are ignored, so 5 or 100 leave the current length
                // unchanged.
                if (value < 10 || value > 80) return;
                displayLineLength = value;
            }
        }

        /// <summary>
        /// The name ExternalDislay is kept as written because it is also the serialized element
        /// name. Changing it would break reading of stored settings.
        /// </summary>
        private bool externalDislay = false;
        [Browsable(true)]
        [LocalizedDisplayName("FPro_DisplayExt")]
        [OrderProperty(411)]
        [LocalizedCategory(AdvancedSettingsCategoryNumber, "FPro_AdvancedSettingsCategory")]
        [LocalizedDescription("FPro_DisplayExtDesc")]
        public bool ExternalDislay
        {
            get { return externalDislay; }
            set { externalDislay = value; }
        }


        /// <summary>
        /// ExternDisplayCodes is a free-form string with no validation, shown only when isECR is
        /// true.
        /// </summary>
        private string externDisplayCodes = "";
        [Browsable(true)]
        [LocalizedDisplayName("FPro_DisplayKod")]
        [OrderProperty(412)]
        [LocalizedCategory(AdvancedSettingsCategoryNumber, "FPro_AdvancedSettingsCategory")]
        [LocalizedDescription("FPro_DisplayKodDesc")]
        public string ExternDisplayCodes
        {
            get { return externDisplayCodes; }
            set { externDisplayCodes = value; }
        }

        /// <summary>
        /// HeaderBitmapId is hidden but serialized. It sits in the print category despite its
        /// position in the ADVANCED SETTINGS region.
        /// </summary>
        private int headerBitmapId = 0;
        [Browsable(false)]
        [LocalizedDisplayName("FPro_LogoUp")]
        [OrderProperty(413)]
        [LocalizedCategory(PrintCategoryNumber, "FPro_PrintCategory")]
        [LocalizedDescription("FPro_LogoUpDesc")]
        public int HeaderBitmapId
        {
            get { return headerBitmapId; }
            set
            {
                // Unlike most setters here, an out-of-range value resets the field to 0 instead of
                // being ignored. Setting 7, for example, stores 0.
                if (value < 0 || value > 6)
                    headerBitmapId = 0;
                else
                    headerBitmapId = value;
            }
        }

        /// <summary>
        /// TrailerBitmapId uses the same 0..6 rule as HeaderBitmapId, and any other value falls
        /// back to 0.
        /// </summary>
        private int trailerBitmapId = 0;
        [Browsable(false)]
        [LocalizedDisplayName("FPro_LogoDown")]
        [OrderProperty(418)]
        [LocalizedCategory(PrintCategoryNumber, "FPro_PrintCategory")]
        [LocalizedDescription("FPro_LogoDownDesc")]
        public int TrailerBitmapId
        {
            get { return trailerBitmapId; }
            set
            {
                if (value < 0 || value > 6)
                    trailerBitmapId = 0;
                else
                    trailerBitmapId = value;
            }
        }

        /// <summary>
        /// printCodeGoods is hidden from the grid, yet Refresh uses it to show or hide
        /// PrintCodeAlone. It can therefore only be set from code or from serialized data.
        /// </summary>
        private bool printCodeGoods = false;
        [Browsable(false)]
        [LocalizedDisplayName("FPro_IdemCode")]
        [OrderProperty(420)]
        [LocalizedCategory(PrintCategoryNumber, "FPro_PrintCategory")]
        [LocalizedDescription("FPro_IdemCodeDesc")]
        public bool PrintCodeGoods
        {
            get { return printCodeGoods; }
            set { printCodeGoods = value; }
        }

        private bool printCodeAlone = false;
        [Browsable(true)]
        [LocalizedDisplayName(" └", "FPro_IdemCodeRow")]
        [OrderProperty(421)]
        [LocalizedCategory(PrintCategoryNumber, "FPro_PrintCategory")]
        [LocalizedDescription("FPro_IdemCodeRowDesc")]
        public bool PrintCodeAlone
        {
            get { return printCodeAlone; }
            set { printCodeAlone = value; }
        }

        /// <summary>
        /// checkDateTime defaults to true. It gates the visibility of CheckDateTimeTolerance and
        /// TimeAutoCorrection.
        /// </summary>
        private bool checkDateTime = true;
        [Browsable(true)]
        [LocalizedDisplayName("FPro_CeckTime")]
        [OrderProperty(430)]
        [LocalizedCategory(AdvancedSettingsCategoryNumber, "FPro_AdvancedSettingsCategory")]
        [LocalizedDescription("FPro_CeckTimeDesc")]
        public bool CheckDateTime
        {
            get { return checkDateTime; }
            set { checkDateTime = value; }
        }

        private int checkDateTimeTolerance = 90;
        [LocalizedDisplayName(" └", "FPro_TimeTol")]
        [OrderProperty(440)]
        [LocalizedCategory(AdvancedSettingsCategoryNumber, "FPro_AdvancedSettingsCategory")]
        [LocalizedDescription("FPro_TimeTolDesc")]
        [Browsable(true)]
        public int CheckDateTimeTolerance
        {
            get { return checkDateTimeTolerance; }
            set
            {
                // Values outside 0..300 are ignored, so the default 90 survives an attempt to set
                // -1 or 500.
                if (value < 0 || value > 300)
                    return;
                checkDateTimeTolerance = value;
            }
        }

        /// <summary>
        /// The TimeAutoCorrection visibility depends only on CheckDateTime. Refresh does not
        /// evaluate TimeAutoCorrection itself for any other property.
        /// </summary>
        private bool timeAutoCorrection = true;
        [LocalizedDisplayName(" └", "FPro_TimeAuto")]
        [OrderProperty(445)]
        [LocalizedCategory(AdvancedSettingsCategoryNumber, "FPro_AdvancedSettingsCategory")]
        [LocalizedDescription("FPro_TimeAutoDesc")]
        [Browsable(true)]
        public bool TimeAutoCorrection
        {
            get { return timeAutoCorrection; }
            set { timeAutoCorrection = value; }
        }


        /// <summary>
        /// TimeAutoCorrectionMin and TimeAutoCorrectionMax are hidden, and their setters store any
        /// value without range checks. The defaults are 5 and 90.
        /// </summary>
        private int timeAutoCorrectionMin = 5;
        [LocalizedDisplayName("  └", "FPro_TimeAutoDw")]
        [OrderProperty(446)]
        [LocalizedCategory(AdvancedSettingsCategoryNumber, "FPro_AdvancedSettingsCategory")]
        [LocalizedDescription("FPro_TimeAutoDwDesc")]
        [Browsable(false)]
        public int TimeAutoCorrectionMin
        {
            get { return timeAutoCorrectionMin; }
            set { timeAutoCorrectionMin = value; }
        }


        private int timeAutoCorrectionMax = 90;
        [LocalizedDisplayName("  └", "FPro_TimeAutoUp")]
        [OrderProperty(447)]
        [LocalizedCategory(AdvancedSettingsCategoryNumber, "FPro_AdvancedSettingsCategory")]
        [LocalizedDescription("FPro_TimeAutoUpDesc")]
        [Browsable(false)]
        public int TimeAutoCorrectionMax
        {
            get { return timeAutoCorrectionMax; }
            set { timeAutoCorrectionMax = value; }
        }



        /// <summary>
        /// AutoInvoicePaperCopy starts at 1 and is stored without range checks. It is shown only
        /// when isECR is true.
        /// </summary>
        private int autoInvoicePaperCopy = 1;
        [Browsable(true)]
        [LocalizedDisplayName("FPro_CopyInvoice")]
        [OrderProperty(450)]
        [LocalizedCategory(AdvancedSettingsCategoryNumber, "FPro_AdvancedSettingsCategory")]
        [LocalizedDescription("FPro_CopyInvoiceDesc")]
        public int AutoInvoicePaperCopy
        {
            get { return autoInvoicePaperCopy; }
            set { autoInvoicePaperCopy = value; }
        }

        /// <summary>
        /// The MultilineStringEditor lets the grid edit line breaks inside NonFiscalDocumentBanner
        /// and NonFiscalDocumentFoot.
        /// </summary>
        private string nonFiscalDocumentBanner = "";
        [LocalizedDisplayName("FPro_NonInvoide")]
        [OrderProperty(460)]
        [LocalizedCategory(AdvancedSettingsCategoryNumber, "FPro_AdvancedSettingsCategory")]
        [LocalizedDescription("FPro_NonInvoideDesc")]
        [Editor(typeof(System.ComponentModel.Design.MultilineStringEditor), typeof(System.Drawing.Design.UITypeEditor))]
        [Browsable(true)]
        public string NonFiscalDocumentBanner
        {
            get { return nonFiscalDocumentBanner; }
            set { nonFiscalDocumentBanner = value; }
        }

        private string nonFiscalDocumentFoot = "";
        [Browsable(true)]
        [LocalizedDisplayName("FPro_MemNonInvoice")]
        [OrderProperty(470)]
        [LocalizedCategory(AdvancedSettingsCategoryNumber, "FPro_AdvancedSettingsCategory")]
        [LocalizedDescription("FPro_MemNonInvoiceDesc")]
        [Editor(typeof(System.ComponentModel.Design.MultilineStringEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public string NonFiscalDocumentFoot
        {
            get { return nonFiscalDocumentFoot; }
            set { nonFiscalDocumentFoot = value; }
        }

        /// <summary>
        /// DeviceDN is nullable and hidden, but it is serialized because it has no XmlIgnore.
        /// </summary>
        [Browsable(false)]
        public int? DeviceDN { get; set; }

        /// <summary>
        /// Each report format carries a LocalizedDescription resource key for its display text. The
        /// members start at 1.
        /// </summary>
        public enum FiskalPROReportType
        {
            [LocalizedDescription("FPro_ZReportNormal")]
            ReportNormal = 1,
            [LocalizedDescription("FPro_ZReportDetail")]
            ReportDetailed = 2
        }

        private FiskalPROReportType reportType = FiskalPROReportType.ReportNormal;
        [Browsable(true)]
        [LocalizedDisplayName("FPro_ZReportFormat")]
        [OrderProperty(550)]
        [LocalizedCategory(PrintCategoryNumber, "FPro_PrintCategory")]
        [LocalizedDescription("FPro_ZReportFormatDesc")]
        public FiskalPROReportType ReportType
        {
            get { return reportType; }
            set { reportType = value; }
        }

        /// <summary>
        /// readTimeout starts at ReadTimeoutDefault, and its setter accepts any integer, including
        /// zero or negative values.
        /// </summary>
        private int readTimeout = ReadTimeoutDefault;

        [Browsable(true)]
        [LocalizedDisplayName("FPro_TimeWaitAnsw")]
        [OrderProperty(560)]
        [LocalizedCategory(BasicCategoryNumber, "FPro_BasicCategory")]
        [LocalizedDescription("FPro_TimeWaitAnswDesc")]
        public int ReadTimeout
        {
            get { return readTimeout; }
            set { readTimeout = value; }
        }

        /// <summary>
        /// PrintTimeout shares its display name and order with ReadTimeout but is hidden, so only
        /// ReadTimeout appears in the grid.
        /// </summary>
        private int printTimeout = PrintTimeoutDefault;
        [Browsable(false)]
        [LocalizedDisplayName("FPro_TimeWaitAnsw")]
        [OrderProperty(560)]
        [LocalizedCategory(PrintCategoryNumber, "FPro_PrintCategory")]
        [LocalizedDescription("FPro_TimeWaitAnswPDesc")]
        public int PrintTimeout
        {
            get { return printTimeout; }
            set { printTimeout = value; }
        }

        /// <summary>
        /// This option defaults to true and is visible only when isECR is true.
        /// </summary>
        private bool deniedTotalPriceWithPaymentsDiff2 = true;
        [Browsable(true)]
        [LocalizedDisplayName("FPro_PaymentAuto")]
        [OrderProperty(600)]
        [LocalizedCategory(PrintCategoryNumber, "FPro_PrintCategory")]
        [LocalizedDescription("FPro_PaymentAutoDesc")]
        public bool DeniedTotalPriceWithPaymentsDiff2
        {
            get { return deniedTotalPriceWithPaymentsDiff2; }
            set { deniedTotalPriceWithPaymentsDiff2 = value; }
        }

        private bool printNotValidPaper = true;
        [Browsable(true)]
        [LocalizedDisplayName("FPro_PrintNonFiscalText")]
        [OrderProperty(610)]
        [LocalizedCategory(PrintCategoryNumber, "FPro_PrintCategory")]
        [LocalizedDescription("FPro_PrintNonFiscalTextDesc")]
        public bool PrintNotValidPaper
        {
            get { return printNotValidPaper; }
            set { printNotValidPaper = value; }
        }


        /// <summary>
        /// NotValidPaperText is a constant, not a property, so it is neither serialized nor listed
        /// in the grid.
        /// </summary>
        public const string NotValidPaperText = "NEPLATNÝ DOKLAD";

        #endregion

        #endregion



        /// <summary>
        /// Each instance starts with its own manager. Because the property below is settable and
        /// Clone copies references, two instances can end up sharing one manager.
        /// </summary>
        DynamicAttributeManager dynamicAttributeManager = new DynamicAttributeManager();

        [Browsable(false)]
        [XmlIgnore]
        public DynamicAttributeManager DynamicAttributeManager { get => dynamicAttributeManager; set => dynamicAttributeManager = value; }

        /// <summary>
        /// Refresh recomputes browsability for the dependent properties and must be called after
        /// any change to their inputs, because no setter calls it. The calls run in order: the
        /// connection and flag rules come first, then the mode rules based on isECR.
        /// DiscountShowPercentage, DiscountPrintAtEnd, SendDiscountItemAsText and DiscountText are
        /// each set twice, and the isECR-based call comes last.
        /// </summary>
        public void Refresh()
        {
            // Speed and Port belong to the serial connection, while IpAddress belongs to TCP/IP.
            // Exactly one group is visible for either of those two types.
            dynamicAttributeManager.SetAttribute(DynamicAttributeType.Browsable, this, nameof(Speed), CommunicationType == CommunicationType.RS232);
            dynamicAttributeManager.SetAttribute(DynamicAttributeType.Browsable, this, nameof(Port), CommunicationType == CommunicationType.RS232);
            dynamicAttributeManager.SetAttribute(DynamicAttributeType.Browsable, this, nameof(IpAddress), CommunicationType == CommunicationType.TCPIP);
            // DiscountText needs both flags. For example, SendDiscountItem true with
            // SendDiscountItemAsText false hides it in this pass.
            dynamicAttributeManager.SetAttribute(DynamicAttributeType.Browsable, this, nameof(DiscountText), SendDiscountItem && SendDiscountItemAsText);
            dynamicAttributeManager.SetAttribute(DynamicAttributeType.Browsable, this, nameof(SendDiscountItemAsText), SendDiscountItem);
            dynamicAttributeManager.SetAttribute(DynamicAttributeType.Browsable, this, nameof(DiscountShowPercentage), SendDiscountItem);
            dynamicAttributeManager.SetAttribute(DynamicAttributeType.Browsable, this, nameof(DiscountPrintAtEnd), SendDiscountItem);
            dynamicAttributeManager.SetAttribute(DynamicAttributeType.Browsable, this, nameof(CheckDateTimeTolerance), CheckDateTime);
            dynamicAttributeManager.SetAttribute(DynamicAttributeType.Browsable, this, nameof(TimeAutoCorrection), CheckDateTime);
            dynamicAttributeManager.SetAttribute(DynamicAttributeType.Browsable, this, nameof(PrintCodeAlone), PrintCodeGoods);
            // Country.CurrentCountry is read on every call, so a country change takes effect only
            // at the next Refresh. Any country other than SK and CZ hides both AppMode and
            // AppProtocol.
            dynamicAttributeManager.SetAttribute(DynamicAttributeType.Browsable, this, nameof(AppMode), Country.CurrentCountry == CountryCode.SK);
            dynamicAttributeManager.SetAttribute(DynamicAttributeType.Browsable, this, nameof(AppProtocol), Country.CurrentCountry == CountryCode.CZ);

            // isECR is true for the ECR and FP modes and false for any other FiskalPROMode. With
            // the default FP it is true.
            bool isECR = (AppMode == FiskalPROMode.ECR || AppMode == FiskalPROMode.FP);
            // This call reads the usePayTerminal field directly. With AppMode FP and
            // UsePayTerminal false, it passes false.
            dynamicAttributeManager.SetAttribute(DynamicAttributeType.Browsable, this, nameof(RefundCreditCardPaymentAsCash), isECR && usePayTerminal);
            // These discount calls ignore SendDiscountItem. With SendDiscountItem false and
            // AppMode FP, the earlier pass gave false for DiscountText but this pass passes true.
            dynamicAttributeManager.SetAttribute(DynamicAttributeType.Browsable, this, nameof(DiscountShowPercentage), isECR);
            dynamicAttributeManager.SetAttribute(DynamicAttributeType.Browsable, this, nameof(SendDiscountItem), isECR);
            dynamicAttributeManager.SetAttribute(DynamicAttributeType.Browsable, this, nameof(DiscountPrintAtEnd), isECR);
            dynamicAttributeManager.SetAttribute(DynamicAttributeType.Browsable, this, nameof(SendDiscountItemAsText), isECR);
            dynamicAttributeManager.SetAttribute(DynamicAttributeType.Browsable, this, nameof(DiscountText), isECR);
            // The remaining calls tie the terminal, drawer, display, document text, report and
            // payment options to isECR alone.
            dynamicAttributeManager.SetAttribute(DynamicAttributeType.Browsable, this, nameof(UsePayTerminal), isECR);
            dynamicAttributeManager.SetAttribute(DynamicAttributeType.Browsable, this, nameof(DrawerConnectionType), isECR);
            dynamicAttributeManager.SetAttribute(DynamicAttributeType.Browsable, this, nameof(DisplayDemoTextLine1), isECR);
            dynamicAttributeManager.SetAttribute(DynamicAttributeType.Browsable, this, nameof(DisplayDemoTextLine2), isECR);
            dynamicAttributeManager.SetAttribute(DynamicAttributeType.Browsable, this, nameof(ExternalDislay), isECR);
            dynamicAttributeManager.SetAttribute(DynamicAttributeType.Browsable, this, nameof(ExternDisplayCodes), isECR);
            dynamicAttributeManager.SetAttribute(DynamicAttributeType.Browsable, this, nameof(AutoInvoicePaperCopy), isECR);
            dynamicAttributeManager.SetAttribute(DynamicAttributeType.Browsable, this, nameof(NonFiscalDocumentBanner), isECR);
            dynamicAttributeManager.SetAttribute(DynamicAttributeType.Browsable, this, nameof(NonFiscalDocumentFoot), isECR);
            dynamicAttributeManager.SetAttribute(DynamicAttributeType.Browsable, this, nameof(ReportType), isECR);
            dynamicAttributeManager.SetAttribute(DynamicAttributeType.Browsable, this, nameof(DeniedTotalPriceWithPaymentsDiff2), isECR);
            dynamicAttributeManager.SetAttribute(DynamicAttributeType.Browsable, this, nameof(PrintNotValidPaper), isECR);



        }


        #region ==== DESIGNER ====
        /// <summary>
        /// PropertyGrid holds a reference to the grid that edits this object. It is not serialized,
        /// and Refresh does not use it.
        /// </summary>
        [Browsable(false)]
        [XmlIgnore]
        public PropertyGrid PropertyGrid
        {
            get { return propertyGtid; }
            set { propertyGtid = value; }
        }

        private PropertyGrid propertyGtid;
        #endregion


        /// <summary>
        /// MemberwiseClone copies fields one by one. Strings and value settings become independent,
        /// but the clone keeps the same DynamicAttributeManager and PropertyGrid references as the
        /// original, so Refresh on the clone writes to the shared manager.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }
    }
}
