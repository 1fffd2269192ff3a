/*
 * Holds the settings of a cash printer so they can be edited in a WinForms PropertyGrid and kept
 * through XML serialization, where the grid-only members are marked XmlIgnore. Refresh recomputes
 * which properties the grid shows from CommType, AdvancedSettings, OpenDrawerAfterPrint and a few
 * other values, records this in a DynamicAttributeManager, and then raises RefreshPropertyGrid.
 * When a PropertyGrid is attached, setting CashPrinterType copies that type's preset values from
 * its CashPrinterTypeAttribute, raises PrinterTypedChanged and redraws the grid. The
 * DrawerConnectorType setter rebuilds OpenDrawerSequence for the current printer type, so the
 * order in which those two values are set matters. Clone returns a shallow copy.
 */
using System;
using System.Xml.Serialization;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Galviren.Properties;
using Tools.ComponentModel.Design;
using System.Drawing.Design;

namespace Galviren.Classes.Device.CashPrinter
{
    /// <summary>
    /// Hidden from COM. The class acts as its own grid data source: the attributes on each property
    /// give its localized name, description, category, order and editor. IDynamicAttributeManager
    /// lets the visibility of properties change at run time through Refresh.
    /// </summary>
    [ComVisible(false)]
    public class CashPrinterConfig : ExpandableObject, ICloneable, IDynamicAttributeManager
    {
        #region PrinterCategoryFullName

        /// <summary>
        /// These prefixes go in front of the localized category names. The grid sorts categories by
        /// their text, so the number fixes the order in which the sections appear.
        /// </summary>
        protected const string BasicCategoryNumber= "1. ";
        protected const string PrintCategoryNumber= "2. ";
        protected const string AdvancedSettingsCategoryNumber = "3. ";
        protected const string BillCategoryNumber = "4. ";
        protected const string BarCodeCategoryNumber = "6. ";

        /// <summary>
        /// Builds a throwaway attribute from the same prefix and resource key that the
        /// print-category properties use, and returns its Category text. The result therefore
        /// equals the label those properties get in the grid.
        /// </summary>
        [Browsable(false)]
        public static string PrinterCategoryFullName => new LocalizedCategoryAttribute(PrintCategoryNumber, "CashPrinter_PrintCategory").Category;

        #endregion

        #region Version

        /// <summary>
        /// Plain stored text with a fixed default. Nothing in this class reads or checks it.
        /// </summary>
        private string version = "1.2.0.0";

        [Browsable(false)]
        public string Version
        {
            get { return version; }
            set { version = value; }
        }

        #endregion


        #region Settings

        #region AdvancedSettings

        /// <summary>
        /// Most settings are shown only while this is true. Refresh reads it to hide or show them,
        /// so changing it has no visible effect until Refresh runs.
        /// </summary>
        private bool advancedSettings = false;

        [OrderProperty(105)]
        [Browsable(true)]
        [LocalizedDisplayName("CashPrinter_AdvancedSettings")]
        [LocalizedDescription("CashPrinter_AdvancedSettingsDesc")]
        [LocalizedCategory(AdvancedSettingsCategoryNumber, "CashPrinter_AdvancedSettingsCategory")]
        public virtual bool AdvancedSettings
        {
            get { return advancedSettings; }
            set { advancedSettings = value; }
        }

        #endregion

        #region CommType

        /// <summary>
        /// The default is WindowsPrinter, so on a new object Refresh shows PrinterName and hides
        /// the TCP/IP and serial fields.
        /// </summary>
        private CashPrinterCommType commType = CashPrinterCommType.WindowsPrinter;

        [LocalizedDisplayName("CashPrinter_PortType")]
        [OrderProperty(105)]
        [LocalizedCategory(BasicCategoryNumber, "CashPrinter_BasicCategory")]
        [LocalizedDescription("CashPrinter_PortTypeDesc")]
        [Browsable(true)]
        public CashPrinterCommType CommType
        {
            get { return commType; }
            set { commType = value; }
        }

        #endregion

        #region IPAddress

        /// <summary>
        /// This auto-property starts as null rather than empty. Refresh shows it only when CommType
        /// is TCPIP.
        /// </summary>
        [LocalizedDisplayName("CashPrinter_IPAddres")]
        [OrderProperty(250)]
        [LocalizedCategory(BasicCategoryNumber, "CashPrinter_BasicCategory")]
        [LocalizedDescription("CashPrinter_IPAddresDesc")]
        [Browsable(true)]
        public string IpAddress { get; set; }

        #endregion

        #region Port

        /// <summary>
        /// The default port number. The setter keeps this value whenever it is given one outside
        /// 1–65535.
        /// </summary>
        int tcpPort = 9100;

        [LocalizedDisplayName("CashPrinter_TCPPort")]
        [OrderProperty(251)]
        [LocalizedCategory(BasicCategoryNumber, "CashPrinter_BasicCategory")]
        [LocalizedDescription("CashPrinter_TCPPortDesc")]
        [Browsable(true)]
        public int TcpPort
        {
            get { return tcpPort; }
            set
            {
                // Out-of-range values are dropped without an error. For example, setting 0 or
                // 70000 leaves the previous port in place.
                if (value < 1 || value > 65535)
                    return;
                tcpPort = value;
            }
        }

        #endregion

        #region PrinterName

        /// <summary>
        /// Starts empty, not null, so a new object never has a null printer name.
        /// </summary>
        private string printerName = "";

        /// <summary>
        /// The grid edits this value through the named editor and converter instead of plain text
        /// entry. It is shown only when CommType is WindowsPrinter.
        /// </summary>
        [LocalizedDisplayName("CashPrinter_PrinterName")]
        [OrderProperty(110)]
        [LocalizedCategory(BasicCategoryNumber, "CashPrinter_BasicCategory")]
        [LocalizedDescription("CashPrinter_PrinterNameDesc")]
        [Browsable(true)]
        [Editor(typeof(UICashPrinterSelectEditor), typeof(UITypeEditor))]
        [TypeConverter(typeof(UICashPrinterConvertor))]
        public string PrinterName
        {
            get { return printerName; }
            set { printerName = value; }
        }

        #endregion

        /// <summary>
        /// The default speed, which is also one of the entries offered by the ListProperty list
        /// below.
        /// </summary>
        private int speed = 9600;

        #region Speed

        /// <summary>
        /// ListProperty supplies the fixed set of choices offered for Speed. The setter itself
        /// stores any integer, so code can assign a value that is not in the list.
        /// </summary>
        [LocalizedDisplayName("CashPrinter_Speed")]
        [OrderProperty(130)]
        [LocalizedCategory(BasicCategoryNumber, "CashPrinter_BasicCategory")]
        [Browsable(true)]
        [LocalizedDescription("CashPrinter_SpeedDesc")]
        [ListProperty(new object[]
        {
            75,
            110,
            134,
            150,
            300,
            600,
            1200,
            1800,
            2400,
            4800,
            7200,
            9600,
            14400,
            19200,
            38400,
            57600,
            115200,
            128000
        })]
        public int Speed
        {
            get { return speed; }
            set { speed = value; }
        }

        #endregion

        /// <summary>
        /// The serial port number starts at 1, the lowest value the setter accepts.
        /// </summary>
        private int port = 1;

        #region Port

        [LocalizedDisplayName("CashPrinter_PortNumber")]
        [OrderProperty(110)]
        [LocalizedCategory(BasicCategoryNumber, "CashPrinter_BasicCategory")]
        [LocalizedDescription("CashPrinter_PortNumberDesc")]
        [Browsable(true)]
        public int Port
        {
            get { return port; }
            set
            {
                // Only 1–255 is stored. Setting 0 or 300 keeps the previous value without
                // signalling anything.
                if (value < 1 || value > 255)
                    return;
                port = value;
            }
        }

        #endregion

        /// <summary>
        /// Parity, data bits and stop bits are shown only for RS232 with AdvancedSettings on.
        /// </summary>
        private CommunicationParity parity = CommunicationParity.None;

    #region Parity

    [LocalizedDisplayName("CashPrinter_Parity")]
        [OrderProperty(150)]
        [LocalizedCategory(BasicCategoryNumber, "CashPrinter_BasicCategory")]
        [Browsable(true)]
        public CommunicationParity Parity
        {
            get { return parity; }
            set { parity = value; }
        }

        #endregion

        /// <summary>
        /// Stored as given, with no range applied, unlike Port and TcpPort.
        /// </summary>
        private int dataBits = 8;

        #region DataBits

        [LocalizedDisplayName("CashPrinter_DataBits")]
        [OrderProperty(160)]
        [LocalizedCategory(BasicCategoryNumber, "CashPrinter_BasicCategory")]
        [Browsable(true)]
        public int DataBits
        {
            get { return dataBits; }
            set { dataBits = value; }
        }
        #endregion

        private CommunicationStopBits stopBits = CommunicationStopBits.One;

        #region StopBits

        [LocalizedDisplayName("CashPrinter_StopBits")]
        [OrderProperty(170)]
        [LocalizedCategory(BasicCategoryNumber, "CashPrinter_BasicCategory")]
        [Browsable(true)]
        public CommunicationStopBits StopBits
        {
            get { return stopBits; }
            set { stopBits = value; }
        }

        #endregion

        /// <summary>
        /// Never shown in the grid, because it is marked non-browsable. It is still serialized
        /// because it has no XmlIgnore.
        /// </summary>
        private int readTimeout = 2000;

        #region ReadTimeout

        [Browsable(false)]
        public int ReadTimeout
        {
            get { return readTimeout; }
            set { readTimeout = value; }
        }

        #endregion

        #region CashPrinterType

        /// <summary>
        /// Starts at NoSet. Leaving NoSet through the setter turns formatting back on, and choosing
        /// NoSet with an attribute turns it off.
        /// </summary>
        private CashPrinterType cashPrinterType = CashPrinterType.NoSet;

        [LocalizedDisplayName("CashPrinter_PrinterType")]
        [OrderProperty(205)]
        [LocalizedCategory(PrintCategoryNumber, "CashPrinter_PrintCategory")]
        [LocalizedDescription("CashPrinter_PrinterTypeDesc")]
        [Browsable(true)]
        public CashPrinterType CashPrinterType
        {
            get => cashPrinterType;
            set
            {
                // The old type is captured before the overwrite so its attribute can be examined
                // after the field holds the new value.
                CashPrinterType oldType = cashPrinterType;

                cashPrinterType = value;

                // Presets are applied only when a grid is attached. A deserialized object, or one
                // with no grid, changes only the field and keeps all its other values.
                if (PropertyGrid != null)
                {
                    // The attribute of the type being left, or null if that type has none.
                    CashPrinterTypeAttribute oldAtt = GlobalGalviren.GetAtt<CashPrinterTypeAttribute>(oldType, null);

                    // Moving away from NoSet re-enables formatting. If the new type is also NoSet
                    // and has an attribute, the check further down sets it back to true.
                    if (oldType==CashPrinterType.NoSet)
                        DisableFormating = false;

                    // Leaving a Star-protocol type resets state control to true. A new Star type
                    // then sets it back to false below. For example, going from a Star type to an
                    // Epson one ends with ControlPrinterState true.
                    if (oldAtt != null && oldAtt.PrinterProtocol == PrinterProtocol.Star)
                        ControlPrinterState = true;

                    // Without an attribute for the new type, none of the presets are copied and
                    // the earlier values stay.
                    CashPrinterTypeAttribute att = GlobalGalviren.GetAtt<CashPrinterTypeAttribute>(value, null);
                    if (att != null)
                    {
                        // These assignments overwrite any values the user set by hand for these
                        // fields with the type's presets. PrinterProtocol is copied last so the
                        // Star check below sees the new protocol.
                        CutSequence = att.CutSequence;
                        LogoSequence = att.LogoSequence;
                        FooterEnterCount = att.FooterEnterCount;
                        TextConvertType = att.TextConvertType;
                        FontALineLength = att.FontALineLength;
                        FontBLineLength = att.FontBLineLength;
                        DrawerConnectorType = DrawerConnectorType;
                        PrinterProtocol = att.PrinterProtocol;

                        // Reads the property just assigned from the attribute, so it reflects the
                        // new type rather than the old one.
                        if (PrinterProtocol == PrinterProtocol.Star)
                            ControlPrinterState = false;

                        // Choosing NoSet disables formatting, but only when NoSet has an
                        // attribute, because this check sits inside the null test.
                        if (value== CashPrinterType.NoSet)
                        {
                            DisableFormating = true;
                        }
                    }

                    switch (value)
                    {
                        case CashPrinterType.None:
                            break;
                        case CashPrinterType.SamsungSRP350:
                            break;
                        case CashPrinterType.EpsonTMU220A:
                            break;
                        default:
                            break;
                    }

                    // Raised before the grid redraw, so any change a subscriber makes appears in
                    // the same Refresh.
                    if (PrinterTypedChanged != null)
                        PrinterTypedChanged(this, EventArgs.Empty);

                    PropertyGrid.Refresh();
                }
            }
        }

        /// <summary>
        /// The sender is typed as CashPrinterConfig, so handlers can read its settings without
        /// casting.
        /// </summary>
        public delegate void PrinterTypeChangedEventHandler(CashPrinterConfig sender, EventArgs e);
        public event PrinterTypeChangedEventHandler PrinterTypedChanged;
        #endregion

        #region PrinterProtocol
        /// <summary>
        /// Overwritten by the preset whenever CashPrinterType changes with a grid attached. Refresh
        /// shows it only with AdvancedSettings on.
        /// </summary>
        private PrinterProtocol printerProtocol = PrinterProtocol.Epson;

        [Browsable(false)]
        public bool PrinterProtocolFM4000 = false;

        /// <summary>
        /// The tree-glyph prefix makes the entry read as a sub-item of the property ordered just
        /// before it.
        /// </summary>
        [LocalizedDisplayName(" └", "CashPrinter_PrinterProtocol")]
        [OrderProperty(206)]
        [LocalizedCategory(PrintCategoryNumber, "CashPrinter_PrintCategory")]
        [LocalizedDescription("CashPrinter_PrinterProtocolDesc")]
        [Browsable(true)]
        public PrinterProtocol PrinterProtocol
        {
            get { return printerProtocol; }
            set { printerProtocol = value; }
        }
        #endregion

        #region ControlPrinterState

        /// <summary>
        /// Starts true. It is forced to false for Star protocol types and back to true when a Star
        /// type is left.
        /// </summary>
        private bool controlPrinterState = true;

        [LocalizedDisplayName(" └", "CashPrinter_PrinterState")]
        [OrderProperty(207)]
        [LocalizedCategory(PrintCategoryNumber, "CashPrinter_PrintCategory")]
        [LocalizedDescription("CashPrinter_PrinterStateDesc")]
        [Browsable(true)]
        public bool ControlPrinterState
        {
            get { return controlPrinterState; }
            set { controlPrinterState = value; }
        }

        #endregion

        /// <summary>
        /// Both font line lengths are replaced by the printer type's presets when the type changes
        /// with a grid attached.
        /// </summary>
        private int fontALineLength = 42;

        #region FontALineLength

        [LocalizedDisplayName(" └", "CashPrinter_FontALength")]
        [OrderProperty(210)]
        [LocalizedCategory(PrintCategoryNumber, "CashPrinter_PrintCategory")]
        [LocalizedDescription("CashPrinter_FontALengthDesc")]
        [Browsable(true)]
        public int FontALineLength
        {
            get { return fontALineLength; }
            set { fontALineLength = value; }
        }
        #endregion

        private int fontBLineLength = 56;

        #region FontBLineLength

        [LocalizedDisplayName(" └", "CashPrinter_FontBLength")]
        [OrderProperty(211)]
        [LocalizedCategory(PrintCategoryNumber, "CashPrinter_PrintCategory")]
        [LocalizedDescription("CashPrinter_FontBLengthDesc")]
        [Browsable(true)]
        public int FontBLineLength
        {
            get { return fontBLineLength; }
            set { fontBLineLength = value; }
        }
        #endregion

        /// <summary>
        /// Set to true when the type becomes NoSet and back to false when it leaves NoSet, but only
        /// while a grid is attached.
        /// </summary>
        private bool disableFormating = false;

        #region DisableFormating

        [LocalizedDisplayName(" └", "CashPrinter_DisableFormats")]
        [OrderProperty(212)]
        [LocalizedCategory(PrintCategoryNumber, "CashPrinter_PrintCategory")]
        [LocalizedDescription("CashPrinter_DisableFormatsDesc")]
        [Browsable(true)]
        public bool DisableFormating
        {
            get { return disableFormating; }
            set { disableFormating = value; }
        }
        #endregion

        /// <summary>
        /// Default count, replaced by the type's FooterEnterCount preset.
        /// </summary>
        private int footerEnterCount = 10;

        #region FooterEnterCount

        [LocalizedDisplayName(" └", "CashPrinter_Enters")]
        [OrderProperty(215)]
        [LocalizedCategory(PrintCategoryNumber, "CashPrinter_PrintCategory")]
        [LocalizedDescription("CashPrinter_EntersDesc")]
        [Browsable(true)]
        public int FooterEnterCount
        {
            get { return footerEnterCount; }
            set { footerEnterCount = value; }
        }
        #endregion

        /// <summary>
        /// Kept as comma-separated decimal text and replaced by the type's CutSequence preset. No
        /// check is made on the format.
        /// </summary>
        private string cutSequence = "27, 105";

        #region CutSequence

        [LocalizedDisplayName(" └", "CashPrinter_CutSequence")]
        [OrderProperty(216)]
        [LocalizedCategory(PrintCategoryNumber, "CashPrinter_PrintCategory")]
        [LocalizedDescription("CashPrinter_CutSequenceDesc")]
        [Browsable(true)]
        public string CutSequence
        {
            get { return cutSequence; }
            set { cutSequence = value; }
        }
        #endregion

        #region LogoSequence

        /// <summary>
        /// Auto-property whose initializer sets the starting text. It takes the same preset
        /// replacement as CutSequence.
        /// </summary>
        [LocalizedDisplayName(" └", "CashPrinter_LogoSequence")]
        [OrderProperty(217)]
        [LocalizedCategory(PrintCategoryNumber, "CashPrinter_PrintCategory")]
        [LocalizedDescription("CashPrinter_LogoSequenceDesc")]
        [Browsable(true)]
        public string LogoSequence { get; set; } = "29, 40, 76, 6, 0, 48, 69, 32, 32, 1, 1";
        #endregion

        #region OpenDrawerAfterPrint

        /// <summary>
        /// Controls whether Refresh shows DrawerConnectorType, and whether it shows
        /// OpenDrawerSequence when AdvancedSettings is also on.
        /// </summary>
        private bool openDrawerAfterPrint = false;

        [LocalizedDisplayName("CashPrinter_OpenDrawer")]
        [OrderProperty(255)]
        [LocalizedCategory(PrintCategoryNumber, "CashPrinter_PrintCategory")]
        [LocalizedDescription("CashPrinter_OpenDrawerDesc")]
        [Browsable(true)]
        public bool OpenDrawerAfterPrint
        {
            get { return openDrawerAfterPrint; }
            set { openDrawerAfterPrint = value; }
        }
        #endregion

        #region DrawerConnectorType

        /// <summary>
        /// Starts at Pin42, matching the default text of openDrawerSequence.
        /// </summary>
        DrawerConnectorType drawerConnectorType = DrawerConnectorType.Pin42;

        [LocalizedDisplayName(" └", "CashPrinter_DrawerConnectorType")]
        [OrderProperty(256)]
        [LocalizedCategory(PrintCategoryNumber, "CashPrinter_PrintCategory")]
        [LocalizedDescription("CashPrinter_DrawerConnectorTypeDesc")]
        [Browsable(true)]
        public DrawerConnectorType DrawerConnectorType {
            get { return drawerConnectorType; }
            set
            {
                // The field is stored first, and the switch then reads the field, so the sequence
                // always follows the value just set.
                drawerConnectorType = value;
                // Looks up the attribute of the current CashPrinterType. CashPrinterType should
                // therefore be set before this property, or the sequence comes from the wrong type
                // or from the fallback.
                var att = GlobalGalviren.GetAtt<CashPrinterTypeAttribute>(CashPrinterType, null);
                switch (drawerConnectorType)
                {
                    // No connector means no sequence to send, so the text is cleared to empty.
                    case DrawerConnectorType.None:
                        OpenDrawerSequence = "";
                        break;
                    case DrawerConnectorType.Pin42:
                        // Uses the type's own Pin42 sequence. When the type has no attribute, the
                        // fixed fallback text is used instead.
                        OpenDrawerSequence = att == null ? "27, 112, 0, 20, 150" : att.OpenDrawerSequencePin42;
                        break;
                    case DrawerConnectorType.Pin45:
                        OpenDrawerSequence = att == null ? "27, 112, 1, 20, 150" : att.OpenDrawerSequencePin45;
                        break;
                    // Any enum value not listed above clears the sequence, the same as None.
                    default:
                        OpenDrawerSequence = "";
                        break;
                }
            }
        }
        #endregion

        #region OpenDrawerSequence

        /// <summary>
        /// Matches the Pin42 fallback text, so a new object is consistent with its default
        /// connector type. Any later direct assignment replaces the derived sequence.
        /// </summary>
        string openDrawerSequence = "27, 112, 0, 20, 150";

        [LocalizedDisplayName(" └", "CashPrinter_DrawerSequence")]
        [OrderProperty(257)]
        [LocalizedCategory(PrintCategoryNumber, "CashPrinter_PrintCategory")]
        [LocalizedDescription("CashPrinter_DrawerSequenceDesc")]
        [Browsable(true)]
        public string OpenDrawerSequence
        {
            get { return openDrawerSequence; }
            set { openDrawerSequence = value; }
        }
        #endregion

        #region TextConvertType
        /// <summary>
        /// Replaced by the type's TextConvertType preset. Choosing Custom makes Refresh show
        /// TextConvertCodePage, provided AdvancedSettings is on.
        /// </summary>
        CashPrinterTextConvertType textConvertType = CashPrinterTextConvertType.Latin2;

        [LocalizedDisplayName("CashPrinter_ConvertType")]
        [OrderProperty(260)]
        [LocalizedCategory(PrintCategoryNumber, "CashPrinter_PrintCategory")]
        [LocalizedDescription("CashPrinter_ConvertTypeDesc")]
        [Browsable(true)]
        public CashPrinterTextConvertType TextConvertType
        {
            get { return textConvertType; }
            set { textConvertType = value; }
        }
        #endregion

        /// <summary>
        /// Shown only when AdvancedSettings is on and TextConvertType is Custom. The value is
        /// stored without any check.
        /// </summary>
        int textConvertCodePage = 0;

        #region TextConvertCodePage

        [LocalizedDisplayName(" └", "CashPrinter_CodePage")]
        [OrderProperty(270)]
        [LocalizedCategory(PrintCategoryNumber, "CashPrinter_PrintCategory")]
        [LocalizedDescription("CashPrinter_CodePageDesc")]
        [Browsable(true)]
        public int TextConvertCodePage
        {
            get { return textConvertCodePage; }
            set { textConvertCodePage = value; }
        }
        #endregion

        #region Discount
        #region SendDiscountItem

        /// <summary>
        /// This and the other bill-category properties are virtual, so a derived config can
        /// override how each is stored.
        /// </summary>
        bool sendDiscountItem = false;

        [LocalizedDisplayName("CashPrinter_DiscountItem")]
        [OrderProperty(200)]
        [LocalizedCategory(BillCategoryNumber, "CashPrinter_BillCategory")]
        [LocalizedDescription("CashPrinter_DiscountItemDesc")]
        [Browsable(true)]
        public virtual bool SendDiscountItem
        {
            get { return sendDiscountItem ; }
            set { sendDiscountItem = value; }
        }
        #endregion

        #region DiscountShowPercentage
        bool discountShowPercentage  = false;

        [LocalizedDisplayName(" └", "CashPrinter_ShowPercentage")]
        [OrderProperty(210)]
        [LocalizedCategory(BillCategoryNumber, "CashPrinter_BillCategory")]
        [LocalizedDescription("CashPrinter_ShowPercentageDesc")]
        [Browsable(true)]
        public virtual bool DiscountShowPercentage
        {
            get { return discountShowPercentage; }
            set { discountShowPercentage = value; }
        }
        #endregion

        #region SendDiscountItemAsText

        bool sendDiscountItemAsText = false;

        [LocalizedDisplayName(" └", "CashPrinter_DiscountAsText")]
        [OrderProperty(220)]
        [LocalizedCategory(BillCategoryNumber, "CashPrinter_BillCategory")]
        [LocalizedDescription("CashPrinter_DiscountAsTextDesc")]
        [Browsable(true)]
        public virtual bool SendDiscountItemAsText
        {
            get { return sendDiscountItemAsText ; }
            set { sendDiscountItemAsText = value; }
        }
        #endregion

        #region DiscountText

        /// <summary>
        /// Taken from the application resources when the object is built, so its default text
        /// follows the resources in use at that time.
        /// </summary>
        string discountText = Properties.Resources.CashPrinter_DiscountTextDefault;

        [LocalizedDisplayName("  └", "CashPrinter_DiscountText")]
        [OrderProperty(230)]
        [LocalizedCategory(BillCategoryNumber, "CashPrinter_BillCategory")]
        [LocalizedDescription("CashPrinter_DiscountTextDesc")]
        [Browsable(true)]
        public virtual string DiscountText
        {
            get { return discountText; }
            set { discountText = value; }
        }
        #endregion
        #endregion

        #region Print code

        /// <summary>
        /// Refresh shows this and PrintCodeAlone only with AdvancedSettings on.
        /// </summary>
        private bool printCodeGoods = false;

        #region PrintCodeGoods

        [LocalizedDisplayName("CashPrinter_PrintCodes")]
        [OrderProperty(420)]
        [LocalizedCategory(BillCategoryNumber, "CashPrinter_BillCategory")]
        [LocalizedDescription("CashPrinter_PrintCodesDesc")]
        [Browsable(true)]
        public virtual bool PrintCodeGoods
        {
            get { return printCodeGoods; }
            set { printCodeGoods = value; }
        }

        private bool printCodeAlone = false;

        [LocalizedDisplayName(" └", "CashPrinter_PrintCodeAlone")]
        [OrderProperty(421)]
        [LocalizedCategory(BillCategoryNumber, "CashPrinter_BillCategory")]
        [LocalizedDescription("CashPrinter_PrintCodeAloneDesc")]
        [Browsable(true)]
        public virtual bool PrintCodeAlone
        {
            get { return printCodeAlone; }
            set { printCodeAlone = value; }
        }
        #endregion

        #region ExternDisplayCodes

        /// <summary>
        /// Auto-property that starts as empty text rather than null.
        /// </summary>
        [LocalizedDisplayName("CashPrinter_ExternalDisplayCodes")]
        [OrderProperty(495)]
        [LocalizedCategory(BillCategoryNumber, "CashPrinter_BillCategory")]
        [LocalizedDescription("CashPrinter_ExternalDisplayCodesDesc")]
        [Browsable(true)]
        public virtual string ExternDisplayCodes { get; set; } = "";
        #endregion
        #endregion

        #region DocumentBanner

        string documentBanner = "";

        /// <summary>
        /// The WinForms MultilineStringEditor lets the header be edited as several lines in the
        /// grid.
        /// </summary>
        [LocalizedDisplayName("CashPrinter_Header")]
        [OrderProperty(480)]
        [LocalizedCategory(BillCategoryNumber, "CashPrinter_BillCategory")]
        [LocalizedDescription("CashPrinter_HeaderDesc")]
        [Browsable(true)]
        [Editor(typeof(MultilineStringEditor), typeof(UITypeEditor))]
        public virtual string DocumentBanner
        {
            get { return documentBanner; }
            set { documentBanner = value; }
        }
        #endregion

        #region DocumentFoot
        string documentFoot = "";

        [LocalizedDisplayName("CashPrinter_Footer")]
        [OrderProperty(490)]
        [LocalizedCategory(BillCategoryNumber, "CashPrinter_BillCategory")]
        [LocalizedDescription("CashPrinter_FooterDesc")]
        [Browsable(true)]
        [Editor(typeof(MultilineStringEditor), typeof(UITypeEditor))]
        public virtual string DocumentFoot
        {
            get { return documentFoot; }
            set { documentFoot = value; }
        }
        #endregion

        #region Logo
        /// <summary>
        /// No initializer, so Logo starts at the enum's default value.
        /// </summary>
        [LocalizedDisplayName("CashPrinter_Logo")]
        [OrderProperty(491)]
        [LocalizedCategory(BillCategoryNumber, "CashPrinter_BillCategory")]
        [LocalizedDescription("CashPrinter_LogoDesc")]
        [Browsable(true)]
        public virtual LogoPosition Logo { get; set; }
        #endregion

        #region BarCode

        #region BarCodePrint
        /// <summary>
        /// The barcode properties are not named in Refresh, so their visibility is never changed
        /// there.
        /// </summary>
        private bool barCodePrint = false;

        [LocalizedDisplayName("CashPrinter_BarCodeAllow")]
        [OrderProperty(601)]
        [LocalizedCategory(BarCodeCategoryNumber, "CashPrinter_BarCodeCategory")]
        [LocalizedDescription("CashPrinter_BarCodeAllowDesc")]
        [Browsable(true)]
        public bool BarCodePrint
        {
            get { return barCodePrint; }
            set { barCodePrint = value; }
        }
        #endregion

        #region BarCodeType
        private BarCodeType barCodeType = BarCodeType.Code39;

        [LocalizedDisplayName(" └", "CashPrinter_BarCodeType")]
        [OrderProperty(610)]
        [LocalizedCategory(BarCodeCategoryNumber, "CashPrinter_BarCodeCategory")]
        [LocalizedDescription("CashPrinter_BarCodeTypeDesc")]
        [Browsable(true)]
        public BarCodeType BarCodeType
        {
            get { return barCodeType; }
            set { barCodeType = value; }
        }
        #endregion

        #region BarCodeHeight
        private int barCodeHeight = 50;

        [LocalizedDisplayName(" └", "CashPrinter_BarCodeHeight")]
        [OrderProperty(620)]
        [LocalizedCategory(BarCodeCategoryNumber, "CashPrinter_BarCodeCategory")]
        [LocalizedDescription("CashPrinter_BarCodeHeightDesc")]
        [Browsable(true)]
        public int BarCodeHeight
        {
            get { return barCodeHeight; }
            // Clamped to 1–255 instead of being rejected. For example, 0 becomes 1 and 300 becomes
            // 255.
            set { barCodeHeight = value < 1 ? 1 : value > 255 ? 255 : value; }
        }
        #endregion

        #region BarCodeStringPosition
        private BarCodeStringPosition barCodeStringPosition = BarCodeStringPosition.Hide;

        [LocalizedDisplayName(" └", "CashPrinter_BarCodeTextPosition")]
        [OrderProperty(630)]
        [LocalizedCategory(BarCodeCategoryNumber, "CashPrinter_BarCodeCategory")]
        [LocalizedDescription("CashPrinter_BarCodeTextPositionDesc")]
        [Browsable(true)]
        public BarCodeStringPosition BarCodeStringPosition
        {
            get { return barCodeStringPosition; }
            set { barCodeStringPosition = value; }
        }
        #endregion

        #region BarCodeWidthType
        private int barCodeWidthType = 2;

        [LocalizedDisplayName(" └", "CashPrinter_BarCodeWidth")]
        [OrderProperty(630)]
        [LocalizedCategory(BarCodeCategoryNumber, "CashPrinter_BarCodeCategory")]
        [LocalizedDescription("CashPrinter_BarCodeWidthDesc")]
        [Browsable(true)]
        public int BarCodeWidth
        {
            get { return barCodeWidthType; }
            // Clamped to 2–6. For example, 1 becomes 2 and 9 becomes 6. The field behind it is
            // barCodeWidthType while the property is named BarCodeWidth.
            set { barCodeWidthType = value < 2 ? 2 : value > 6 ? 6 : value; }
        }
        #endregion
        #endregion

        #region DynamicAttributeManager
        /// <summary>
        /// Holds the Browsable and ListProperty overrides that Refresh sets for each property name.
        /// </summary>
        DynamicAttributeManager dynamicAttributeManager = new DynamicAttributeManager();

        /// <summary>
        /// Not serialized. A deserialized object therefore starts with the fresh manager from the
        /// field initializer until Refresh fills it.
        /// </summary>
        [Browsable(false)]
        [XmlIgnore()]
        public DynamicAttributeManager DynamicAttributeManager
        {
            get { return dynamicAttributeManager; }
            set { dynamicAttributeManager = value; }
        }
        #endregion

        #region PropertyGrid
        /// <summary>
        /// Null until the owner assigns a grid. While it is null, the CashPrinterType setter skips
        /// all presets and the grid redraw.
        /// </summary>
        PropertyGrid propertyGtid;

        [Browsable(false)]
        [XmlIgnore()]
		public PropertyGrid PropertyGrid
        {
            get { return propertyGtid; }
            set { propertyGtid = value; }
        }
        #endregion

        #region Refresh()
        /// <summary>
        /// Recomputes visibility from the current settings and then asks listeners to redraw. It
        /// does not call PropertyGrid.Refresh itself, so a grid changes only through a
        /// RefreshPropertyGrid handler or another refresh. The property names are given as text and
        /// must match the property names exactly.
        /// </summary>
        public virtual void Refresh()
        {
            // Example: with CommType TCPIP and AdvancedSettings off, IpAddress is shown and
            // TcpPort is hidden. Turning AdvancedSettings on shows TcpPort as well.
            dynamicAttributeManager.SetAttribute(DynamicAttributeType.Browsable, this, "IpAddress", CommType == CashPrinterCommType.TCPIP);
            dynamicAttributeManager.SetAttribute(DynamicAttributeType.Browsable, this, "TcpPort", CommType == CashPrinterCommType.TCPIP && AdvancedSettings);

            // Speed and Port appear for every RS232 configuration, while the finer serial settings
            // below also need AdvancedSettings.
            dynamicAttributeManager.SetAttribute(DynamicAttributeType.Browsable, this, "Speed", CommType == CashPrinterCommType.RS232);
            dynamicAttributeManager.SetAttribute(DynamicAttributeType.Browsable, this, "Port", CommType == CashPrinterCommType.RS232);
            dynamicAttributeManager.SetAttribute(DynamicAttributeType.Browsable, this, "Parity", CommType == CashPrinterCommType.RS232 && AdvancedSettings);
            dynamicAttributeManager.SetAttribute(DynamicAttributeType.Browsable, this, "DataBits", CommType == CashPrinterCommType.RS232 && AdvancedSettings);
            dynamicAttributeManager.SetAttribute(DynamicAttributeType.Browsable, this, "StopBits", CommType == CashPrinterCommType.RS232 && AdvancedSettings);

            // Each CommType shows its own connection fields: PrinterName for WindowsPrinter,
            // IpAddress for TCPIP, and Speed and Port for RS232.
            dynamicAttributeManager.SetAttribute(DynamicAttributeType.Browsable, this, "PrinterName", CommType == CashPrinterCommType.WindowsPrinter);
            dynamicAttributeManager.SetAttribute(DynamicAttributeType.Browsable, this, "FontALineLength", AdvancedSettings);
            dynamicAttributeManager.SetAttribute(DynamicAttributeType.Browsable, this, "FontBLineLength", AdvancedSettings);

            dynamicAttributeManager.SetAttribute(DynamicAttributeType.Browsable, this, "PrinterProtocol", AdvancedSettings);
            dynamicAttributeManager.SetAttribute(DynamicAttributeType.Browsable, this, "DisableFormating", AdvancedSettings);
            dynamicAttributeManager.SetAttribute(DynamicAttributeType.Browsable, this, "CutSequence", AdvancedSettings);
            dynamicAttributeManager.SetAttribute(DynamicAttributeType.Browsable, this, "LogoSequence", AdvancedSettings);
            // Reads the field directly. It holds the same value as the TextConvertType property.
            dynamicAttributeManager.SetAttribute(DynamicAttributeType.Browsable, this, "TextConvertCodePage", AdvancedSettings && textConvertType == CashPrinterTextConvertType.Custom);
            dynamicAttributeManager.SetAttribute(DynamicAttributeType.Browsable, this, "TextConvertType", AdvancedSettings);

            // State control is offered only for serial connections in advanced mode.
            dynamicAttributeManager.SetAttribute(DynamicAttributeType.Browsable, this, "ControlPrinterState", CommType == CashPrinterCommType.RS232 && AdvancedSettings);
            dynamicAttributeManager.SetAttribute(DynamicAttributeType.Browsable, this, "DrawerConnectorType", OpenDrawerAfterPrint);
            dynamicAttributeManager.SetAttribute(DynamicAttributeType.Browsable, this, "OpenDrawerSequence", OpenDrawerAfterPrint && AdvancedSettings);

            // This sets a ListProperty override instead of Browsable, switched on only while the
            // protocol is Star.
            dynamicAttributeManager.SetAttribute(DynamicAttributeType.ListProperty, this, "ControlPrinterState", PrinterProtocol == PrinterProtocol.Star);

            // The discount, header, footer, logo, code and footer-count settings are all tied to
            // AdvancedSettings alone.
            dynamicAttributeManager.SetAttribute(DynamicAttributeType.Browsable, this, "DiscountShowPercentage", AdvancedSettings );
            dynamicAttributeManager.SetAttribute(DynamicAttributeType.Browsable, this, "SendDiscountItem", AdvancedSettings);
            dynamicAttributeManager.SetAttribute(DynamicAttributeType.Browsable, this, "SendDiscountItemAsText", AdvancedSettings);
            dynamicAttributeManager.SetAttribute(DynamicAttributeType.Browsable, this, "DiscountText", AdvancedSettings);
            dynamicAttributeManager.SetAttribute(DynamicAttributeType.Browsable, this, "PrintCodeGoods", AdvancedSettings);
            dynamicAttributeManager.SetAttribute(DynamicAttributeType.Browsable, this, "PrintCodeAlone", AdvancedSettings);

            dynamicAttributeManager.SetAttribute(DynamicAttributeType.Browsable, this, "DocumentBanner", AdvancedSettings);
            dynamicAttributeManager.SetAttribute(DynamicAttributeType.Browsable, this, "DocumentFoot", AdvancedSettings);
            dynamicAttributeManager.SetAttribute(DynamicAttributeType.Browsable, this, "Logo", AdvancedSettings);
            dynamicAttributeManager.SetAttribute(DynamicAttributeType.Browsable, this, "ExternDisplayCodes", AdvancedSettings);
            dynamicAttributeManager.SetAttribute(DynamicAttributeType.Browsable, this, "FooterEnterCount", AdvancedSettings);

            dynamicAttributeManager.SetAttribute(DynamicAttributeType.Browsable, this, "OpenDrawerAfterPrint", AdvancedSettings);

            // Listeners are notified after every override is written, so they see the full new
            // state.
            if (RefreshPropertyGrid != null)
                RefreshPropertyGrid(this, EventArgs.Empty);
        }

        public delegate void RefreshPropertyGridEventHandler(CashPrinterConfig sender, EventArgs e);
        public event RefreshPropertyGridEventHandler RefreshPropertyGrid;
        #endregion

        #region ICloneable
        /// <summary>
        /// MemberwiseClone makes a shallow copy: the clone shares the DynamicAttributeManager, the
        /// PropertyGrid reference and the event subscriber lists with the original. Strings and
        /// value fields are independent because strings cannot be modified.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }
        #endregion

        #endregion
    }
}
