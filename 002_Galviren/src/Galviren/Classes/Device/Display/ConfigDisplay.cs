namespace Galviren.Classes.Device.Display
{
    using System;
    using System.ComponentModel;
    using System.Drawing.Design;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;
    using System.Xml.Serialization;

    using Galviren.Properties;

    using Tools;
    using Tools.ComponentModel.Design;

    /// <summary>
    /// Settings object for the customer display, edited in a PropertyGrid and serialized to XML.
    /// Grid order comes from the OrderProperty values. Visibility of the advanced serial options
    /// and of the per-model demo text is switched at runtime through Refresh.
    /// </summary>
    [ComVisible(false)]
    public class ConfigDisplay : ExpandableObject, ICloneable, IDynamicAttributeManager
    {
        #region Constantes

        /// <summary>
        ///     Nome da categoria para propriedades avançadas
        /// </summary>
        public const string CategoryAdvancedSettings = "Display_AdvancedCategory";

        /// <summary>
        ///     Nome da categoria para propriedades básicas
        /// </summary>
        public const string CategoryBasic = "Display_BasicCategory";

        /// <summary>
        ///     Nome da categoria para propriedades display
        /// </summary>
        public const string CategoryDisplay = "Display_DisplayCategory";

        #endregion

        #region Configurações da Impressora Bill

        /// <summary>
        ///     Nome da categoria para propriedades modelo
        /// </summary>
        public const string CategoryBill = "Display_BillCategory";

        #endregion

        #region Vars

        /// <summary>
        ///     Versão de configuração do display
        /// </summary>
        private string version = "1.2.0.0";

        /// <summary>
        ///     Velocidade de comunicação com o DIsplay
        /// </summary>
        private int speed = 9600;

        /// <summary>
        ///     Porta serial que o DIsplay está conectado
        /// </summary>
        private int port = 1;

        /// <summary>
        ///     Habilita configurações avançadas
        /// </summary>
        private bool advancedSettings;

        /// <summary>
        ///     Tipo de paridade da comunicação
        /// </summary>
        private CommunicationParity parity;

        /// <summary>
        ///     Total de bits de dados da comunicação
        /// </summary>
        private int dataBits = 8;

        /// <summary>
        ///     Total de stop bits da comunicação serial
        /// </summary>
        private CommunicationStopBits stopBits = CommunicationStopBits.One;

        /// <summary>
        /// Value is in milliseconds, so the default is 2 seconds. It is hidden from the grid but
        /// still serialized.
        /// </summary>
        private int readTimeout = 2 * 1000;

        /// <summary>
        /// The default display type is Bixolon, so on a fresh instance Refresh shows DemoText1 and
        /// DemoText2.
        /// </summary>
        private DisplayType displayType = DisplayType.Bixolon;

        /// <summary>
        ///     Model of VFD-650 display
        /// </summary>
        private VFD650DisplayLayer vfdDisplayLayer = VFD650DisplayLayer.Layer1_2_3;

        /// <summary>
        ///     Mode of VFD-650 display
        /// </summary>
        private VFD650DisplayMode vfdDisplayMode = VFD650DisplayMode.Mode1_2;

        /// <summary>
        ///     Demonstration text for VFD-650 Layers 1-2-3 - Line 1-1
        /// </summary>
        private string vfdDemoText11 = CenterText(Resources.Display_DefaultDemoTextLine1, 20);

        /// <summary>
        ///     Demonstration text for VFD-650 Layers 1-2-3 - Line 1-2
        /// </summary>
        private string vfdDemoText12 = CenterText(Resources.Display_DefaultDemoTextLine2, 20);

        /// <summary>
        ///     Demonstration text for VFD-650 Layers 1-2-3 - Line 2-1
        /// </summary>
        private string vfdDemoText21 = CenterText(Resources.Display_DefaultDemoTextLine3, 20);

        /// <summary>
        ///     Demonstration text for VFD-650 Layers 1-2-3 - Line 2-2
        /// </summary>
        private string vfdDemoText22 = CenterText(Resources.Display_DefaultDemoTextLine4, 20);

        /// <summary>
        ///     Demonstration text for VFD-650 Layers 1-2-3 - Line 3-1
        /// </summary>
        private string vfdDemoText31 = CenterText(Resources.Display_DefaultDemoTextLine5, 20);

        /// <summary>
        ///     Demonstration text for VFD-650 Layers 1-2-3 - Line 3-2
        /// </summary>
        private string vfdDemoText32 = CenterText(Resources.Display_DefaultDemoTextLine6, 20);

        /// <summary>
        ///     Bixolon demonstration text
        /// </summary>
        private string demoText1 = CenterText(Resources.Display_DefaultShortDemoTextLine1, 20);

        /// <summary>
        ///     Bixolon demonstration text
        /// </summary>
        private string demoText2 = CenterText(Resources.Display_DefaultShortDemoTextLine2, 20);

        /// <summary>
        /// Manager de alteração de atributos dinâmicos
        /// </summary>
        private DynamicAttributeManager dynamicAttributeManager = new DynamicAttributeManager();

        /// <summary>
        /// Held here so the grid that edits this object can be reached from it. It is XmlIgnore, so
        /// it is never persisted.
        /// </summary>
        private PropertyGrid propertyGtid;

        #endregion

        /// <summary>
        ///     Versão do arquivo de configuração do display
        /// </summary>
        [Browsable(false)]
        public string Version
        {
            // This is the configuration format version, not the application version. A fresh
            // instance starts with the field default, and deserialization overwrites it with the
            // value from the file.
            get { return version; }
            set { version = value; }
        }

        /// <summary>
        ///     Abilita configurações avançadas
        /// </summary>
        [LocalizedDisplayName("Display_AdvancedSettings")]
        [OrderProperty(105)]
        [LocalizedCategory(CategoryAdvancedSettings)]
        [LocalizedDescription("Display_AdvancedSettingsDesc")]
        [Browsable(true)]
        public bool AdvancedSettings
        {
            get { return advancedSettings; }
            set { advancedSettings = value; }
        }

        /// <summary>
        ///     Velocidade de comunicação com o Display
        /// </summary>
        [LocalizedDisplayName("Display_Speed")]
        [OrderProperty(130)]
        [LocalizedCategory(CategoryBasic)]
        [Browsable(true)]
        [ListProperty(75, 110, 134, 150, 300, 600, 1200, 1800, 2400, 4800, 7200, 9600, 14400, 19200, 38400, 57600, 115200, 128000)]
        public int Speed
        {
            // Speed is not checked against the ListProperty values, so a deserialized or coded
            // value outside that list is stored as given.
            get { return speed; }
            set { speed = value; }
        }

        /// <summary>
        ///     Porta serial que o Display está conectado
        /// </summary>
        [LocalizedDisplayName("Display_Port")]
        [OrderProperty(110)]
        [LocalizedCategory(CategoryBasic)]
        [LocalizedDescription("Display_PortDesc")]
        [Browsable(true)]
        public int Port
        {
            get { return port; }
            set
            {
                // Values outside 1 to 255 are dropped without an error, and the previous port is
                // kept. That includes 0 and negative numbers.
                if (value < 1 || value > 255) return;
                port = value;
            }
        }

        /// <summary>
        ///     Tipo de paridade da comunicação serial
        /// </summary>
        [LocalizedDisplayName("Display_Parity")]
        [OrderProperty(150)]
        [LocalizedCategory(CategoryBasic)]
        [Browsable(true)]
        public CommunicationParity Parity
        {
            get { return parity; }
            set { parity = value; }
        }

        /// <summary>
        ///     Total de bits de dados da comunicação serial
        /// </summary>
        [LocalizedDisplayName("Display_DataBits")]
        [OrderProperty(160)]
        [LocalizedCategory(CategoryBasic)]
        [Browsable(true)]
        public int DataBits
        {
            // Stored without any range check.
            get { return dataBits; }
            set { dataBits = value; }
        }

        /// <summary>
        ///     Total de stop bits da comunicação serial
        /// </summary>
        [LocalizedDisplayName("Display_StopBits")]
        [OrderProperty(170)]
        [LocalizedCategory(CategoryBasic)]
        [Browsable(true)]
        public CommunicationStopBits StopBits
        {
            get { return stopBits; }
            set { stopBits = value; }
        }

        /// <summary>
        ///     Tempo limite de leitura da comunicação serial
        /// </summary>
        [Browsable(false)]
        public int ReadTimeout
        {
            get { return readTimeout; }
            set { readTimeout = value; }
        }

        [LocalizedDisplayName("Display_Type")]
        [OrderProperty(205)]
        [LocalizedCategory(CategoryDisplay)]
        [LocalizedDescription("Display_TypeDesc")]
        [Browsable(true)]
        public DisplayType DisplayType
        {
            get { return displayType; }
            set { displayType = value; }
        }

        /// <summary>
        ///     Demonstration text 
        /// </summary>
        [XmlIgnore]
        [LocalizedDisplayName("Display_DemoTextSetup")]
        [OrderProperty(210)]
        [LocalizedCategory(CategoryDisplay)]
        [LocalizedDescription("Display_DemoTextSetupDesc")]
        [Browsable(true)]
        [Editor(typeof(VFDDemoEditor), typeof(UITypeEditor))]
        public string VFDDemoConfig
        {
            // Always returns the same localized caption, whatever has been set. This property
            // exists only as a hook for VFDDemoEditor in the grid, which is why it is marked
            // XmlIgnore and its setter does nothing.
            get { return Resources.Display_ChangeDemoText; }
            set { }
        }

        /// <summary>
        ///     Modelo do display VFD-650
        /// </summary>
        [LocalizedDisplayName("Display_DemoTextLayer")]
        [OrderProperty(205)]
        [LocalizedCategory(CategoryDisplay)]
        [Browsable(false)]
        public VFD650DisplayLayer VFDDisplayLayer
        {
            get { return vfdDisplayLayer; }
            set { vfdDisplayLayer = value; }
        }

        /// <summary>
        ///     Modo do display VFD-650
        /// </summary>
        [LocalizedDisplayName("Display_DisplayMode")]
        [OrderProperty(205)]
        [LocalizedCategory(CategoryDisplay)]
        [Browsable(false)]
        public VFD650DisplayMode VFDDisplayMode
        {
            get { return vfdDisplayMode; }
            set { vfdDisplayMode = value; }
        }

        /// <summary>
        /// Centraliza o texto
        /// </summary>
        private static string CenterText(string text, int maxLength)
        {
            // Pads on the left only, so the text ends up centred in a field of maxLength with
            // nothing added on the right. For example, a 6-character text in 20 gives (20 + 6) / 2
            // = 13, so 7 spaces are added in front. Integer division rounds an odd gap down on the
            // left. A text longer than maxLength comes back unchanged, because the pad width is
            // then below its length. A null text throws before any padding is done.
            return text.PadLeft(Math.Max(0, (maxLength + text.Length) / 2));
        }

        /// <summary>
        ///     Demonstration text for VFD-650 Layers 1-2-3 - Line 1-1
        /// </summary>
        [Browsable(false)]
        public string VFDDemoText11
        {
            get { return vfdDemoText11; }
            set { vfdDemoText11 = value; }
        }

        /// <summary>
        ///     Demonstration text for VFD-650 Layers 1-2-3 - Line 1-2
        /// </summary>
        [Browsable(false)]
        public string VFDDemoText12
        {
            get { return vfdDemoText12; }
            set { vfdDemoText12 = value; }
        }

        /// <summary>
        ///     Demonstration text for VFD-650 Layers 1-2-3 - Line 2-1
        /// </summary>
        [Browsable(false)]
        public string VFDDemoText21
        {
            get { return vfdDemoText21; }
            set { vfdDemoText21 = value; }
        }

        /// <summary>
        ///     Demonstration text for VFD-650 Layers 1-2-3 - Line 2-2
        /// </summary>
        [Browsable(false)]
        public string VFDDemoText22
        {
            get { return vfdDemoText22; }
            set { vfdDemoText22 = value; }
        }

        /// <summary>
        ///     Demonstration text for VFD-650 Layers 1-2-3 - Line 3-1
        /// </summary>
        [Browsable(false)]
        public string VFDDemoText31
        {
            get { return vfdDemoText31; }
            set { vfdDemoText31 = value; }
        }

        /// <summary>
        ///     Demonstration text for VFD-650 Layers 1-2-3 - Line 3-2
        /// </summary>
        [Browsable(false)]
        public string VFDDemoText32
        {
            get { return vfdDemoText32; }
            set { vfdDemoText32 = value; }
        }

        /// <summary>
        ///     Bixolon demonstration text (line 1)
        /// </summary>
        [LocalizedDisplayName("Display_DemotTextLine1")]
        [OrderProperty(220)]
        [LocalizedCategory(CategoryDisplay)]
        [LocalizedDescription("Display_DemotTextLine1Desc")]
        [Browsable(true)]
        public string DemoText1
        {
            get { return demoText1; }
            set { demoText1 = value; }
        }

        /// <summary>
        ///     Bixolon demonstration text (line 2)
        /// </summary>
        [LocalizedDisplayName("Display_DemotTextLine2")]
        [OrderProperty(230)]
        [LocalizedCategory(CategoryDisplay)]
        [LocalizedDescription("Display_DemotTextLine2Desc")]
        [Browsable(true)]
        public string DemoText2
        {
            get { return demoText2; }
            set { demoText2 = value; }
        }

        /// <summary>
        /// Gerenciador de atributos dinâmicos
        /// </summary>
        [Browsable(false)]
        [XmlIgnore]
        public DynamicAttributeManager DynamicAttributeManager
        {
            get
            {
                return dynamicAttributeManager;
            }
            set
            {
                dynamicAttributeManager = value;
            }
        }

        /// <summary>
        ///     PropertyGrid
        /// </summary>
        [Browsable(false)]
        [XmlIgnore]
        public PropertyGrid PropertyGrid
        {
            get
            {
                return propertyGtid;
            }
            set
            {
                propertyGtid = value;
            }
        }

        /// <summary>
        /// Recomputes which properties the grid shows from the current AdvancedSettings and
        /// DisplayType. None of the setters call this, so changing AdvancedSettings or DisplayType
        /// has no visible effect until Refresh runs again. Parity, DataBits and StopBits are shown
        /// only while AdvancedSettings is true. The two short demo lines appear only for Bixolon,
        /// and the demo editor entry appears only for VFD650. Any other display type hides all
        /// three.
        /// </summary>
        public void Refresh()
        {
            // Propriedades gerais
            dynamicAttributeManager.SetAttribute(DynamicAttributeType.IsBrowsable, this, "Parity", AdvancedSettings);
            dynamicAttributeManager.SetAttribute(DynamicAttributeType.IsBrowsable, this, "DataBits", AdvancedSettings);
            dynamicAttributeManager.SetAttribute(DynamicAttributeType.IsBrowsable, this, "StopBits", AdvancedSettings);
            dynamicAttributeManager.SetAttribute(DynamicAttributeType.IsBrowsable, this, "DemoText1", DisplayType == DisplayType.Bixolon);
            dynamicAttributeManager.SetAttribute(DynamicAttributeType.IsBrowsable, this, "DemoText2", DisplayType == DisplayType.Bixolon);
            // The six VFD-650 line properties are always non-browsable and are edited through this
            // entry's editor instead.
            dynamicAttributeManager.SetAttribute(DynamicAttributeType.IsBrowsable, this, "VFDDemoConfig", DisplayType == DisplayType.VFD650);
        }

        #region ICloneable Members

        /// <summary>
        /// Shallow copy. The clone shares the same DynamicAttributeManager and PropertyGrid
        /// instances as the source, so a Refresh on either one changes browsable state through the
        /// same manager. Strings and enums are values or immutable, so the settings themselves are
        /// independent after cloning.
        /// </summary>
        public object Clone()
        {
            return MemberwiseClone();
        }

        #endregion
    }
}
