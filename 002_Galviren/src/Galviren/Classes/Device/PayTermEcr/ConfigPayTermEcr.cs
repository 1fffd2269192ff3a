using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Xml.Serialization;
using Tools.ComponentModel.Design;

namespace Galviren.Classes.Device.PayTermEcr
{
	/// <summary>
	///     PayTerm ECR device configuration.
	/// </summary>
	[ComVisible(false)]
    public class ConfigPayTermEcr : ExpandableObject, ICloneable, IDynamicAttributeManager
    {
        /// <summary> 1. Basic. </summary>
        public const string CategoryBasic = "1. Základné";

        /// <summary> 4. Receipt and print. </summary>
        public const string CategoryPrint = "4. Účtenka a tlač";

        /// <summary> 5. Extended. </summary>
        public const string CategoryExt = "5. Rozšírené";

        /// <summary> Default maximum waiting time for response (ms). </summary>
        public const int ReadTimeoutDefault = 5000;

        /// <summary> Default maximum waiting time for print (ms). </summary>
        public const int PrintTimeoutDefault = 25000;

        /// <summary>
        ///     Default constructor.
        /// </summary>
        public ConfigPayTermEcr()
        {
        }
        

		/// <summary>
		/// Stored with the configuration but hidden from the grid. It identifies the layout of the
		/// saved settings.
		/// </summary>
		private string version = "1.0.0.0";
		private int speed = 115200;

        /// <summary> Configuration version. </summary>
        [Browsable(false)]
        public string Version
        {
            get
            {
                return version;
            }
            set
            {
                version = value;
            }
        }

        /// <summary> Type of communication (TCP/IP, RS232 ...). </summary>
        [DisplayName("Typ spojenia")]
        [OrderProperty(40)]
        [Category(CategoryBasic)]
        [Browsable(true)]
        [Description("Typ spojenia zariadenia.")]
        public PtcCommType CommunicationType { get; set; } = PtcCommType.TCPIP;

        /// <summary>
        /// Bank communication type.
        /// </summary>
        [DisplayName("Typ banky")]
        [OrderProperty(10)]
        [Category(CategoryBasic)]
        [Browsable(false)]
        [Description("Typ banky komunikacie so zariadenim.")]
		public PtcBankCommType BankCommType { get; set; }

		/// <summary> Communication speed. </summary>
		[DisplayName("Rýchlosť komunikácie")]
		[OrderProperty(61)]
		[Category(CategoryBasic)]
		[Browsable(false)]
		[Description("Komunikačná rýchlosť")]
		[ListProperty(9600, 19200, 38400, 57600, 115200)]
		public int Speed
		{
			get
			{
				return speed;
			}
			set
			{
				// Only the upper bound is enforced: anything above 115200 is stored as 115200.
				// Values outside the listed speeds, including zero or negative ones, are stored as
				// given.
				if (value > 115200)
				{
					speed = 115200;
				}
				else
				{
					speed = value;
				}
			}
		}

        /// <summary>
        /// IP address of device
        /// </summary>
        [DisplayName("IP adresa")]
        [OrderProperty(50)]
        [Category(CategoryBasic)]
        [Description("IP adresa zariadenia")]
        [Browsable(true)]
        public string IpAddress { get; set; }
        
        /// <summary>
        /// Default used when the value is never set or a loaded value is rejected by the setter.
        /// </summary>
        private int tcpPort = 53535;
        /// <summary>
        /// IP port of device
        /// </summary>
        [DisplayName("TCP Port")]
        [OrderProperty(51)]
        [Category(CategoryBasic)]
        [Description("TCP Port zariadenia")]
        [Browsable(true)]
        public int TcpPort
        {
            get
            {
                return tcpPort;
            }
            set
            {
                // Values outside 1..65535 are silently ignored and the previous port stays, which
                // starts as 53535. No error reaches the grid or the XML loader.
                if (value < 1 || value > 65535)
                {
                    return;
                }
                tcpPort = value;
            }
        }

        /// <summary>
        /// Default used when the value is never set or a loaded value is rejected by the setter.
        /// </summary>
        private int port = 9;
		/// <summary> Port number. </summary>
		[DisplayName("Číslo portu")]
		[OrderProperty(60)]
		[Category(CategoryBasic)]
		[Description("Číslo komunikačného portu.")]
		[Browsable(true)]
        public int Port
		{
			get
			{
				return port;
			}
			set
			{
				// Values outside 1..255 are silently ignored and the previous value stays, which
				// starts as 9.
				if (value < 1 || value > 255)
				{
					return;
				}
				port = value;
			}
		}

        private string protocolVersion = "";
        /// <summary> Protocol version (firmware version). </summary>
        [XmlIgnore]
        [Browsable(false)]
        [ReadOnly(true)]
        [DisplayName("Verzia protokolu (firmware)")]
        [OrderProperty(10)]
        [Category(CategoryBasic)]
        [Description("Verzia komunikačného protokolu (verzia firmware) zariadena. Prečíta po úspešnom teste komunikácie.")]
        public string ProtocolVersion
        {
            // No setter here, so the grid shows the value read-only and XML serialization skips
            // it. The value comes only from ProtocolVersionNo or ProtocolVersion_.
            get
            {
                return protocolVersion;
            }
        }

        private decimal protocolVersionNo = 0;
        /// <summary>
        /// Protocol version as a decimal number.
        /// </summary>
        [XmlIgnore]
        [Browsable(false)]
        [ReadOnly(true)]
        public decimal ProtocolVersionNo
        {
            get
            {
                return protocolVersionNo;
            }
            set
            {
                // Writing the number always rewrites the text. Writing the text through
                // ProtocolVersion_ leaves the number unchanged, so the two can differ.
                protocolVersionNo = value;
                // Formats with up to three decimals, rounding the rest, and swaps a comma decimal
                // separator for a dot so the text does not depend on the current culture.
                // Examples: 2.5 gives "2.5", and 1.23456 gives "1.235".
                protocolVersion = protocolVersionNo.ToString(@"####.###").Replace(',','.');
            }
        }

        /// <summary> Protocol version (firmware version) - WITHOUT limit. </summary>
        [XmlIgnore]
        [Browsable(false)]
        public string ProtocolVersion_
        {
            get
            {
                return protocolVersion;
            }
            set
            {
                // Sets the text directly with no format or length rule and does not touch
                // protocolVersionNo.
                protocolVersion = value;
            }
        }

        /// <summary>
        /// Not serialized. It is filled at run time and starts empty, so SerialNoText is empty
        /// until it is set.
        /// </summary>
        private string serialNo = "";
        /// <summary> Serial No. </summary>
        [XmlIgnore]
        [Browsable(false)]
        public string SerialNo
        {
            get
            {
                return serialNo;
            }
            set
            {
                serialNo = value;
            }
        }

        /// <summary> Serial No. in string.</summary>
        [XmlIgnore]
        [Browsable(false)]
        [ReadOnly(true)]
        [DisplayName("Seriové číslo")]
        [OrderProperty(12)]
        [Category(CategoryBasic)]
        [Description("Seriové číslo zariadenia. Prečíta po úspešnom teste komunikácie.")]
        public string SerialNoText
        {
            get
            {
                return serialNo;
            }
        }
        

        private int readTimeout = ReadTimeoutDefault;
		/// <summary> Maximum waiting time for response (ms). </summary>
		[DisplayName("Max. čakanie na odpoveď (ms)")]
		[OrderProperty(560)]
		[Category(CategoryBasic)]
		[Description("Ako dlho sa má čakať na odpoveď od zariadenia (nie pri tlači, ale pri bežnej komunikácii). Default je 5000. POZOR: Táto hodnota nedefinuje, že sa vždy bude čakať daný časový interval. Ak zariadenie odpovie skôr, tak program nebude čakať než vyprší tento interval. Toto nastavenie definuje len maximálne čakanie.")]
		[Browsable(true)]
		public int ReadTimeout
		{
			get
			{
				return readTimeout;
			}
			// No range check, so zero or negative values are stored as given. The value is in
			// milliseconds.
			set
			{
				readTimeout = value;
			}
		}

        private int printTimeout = PrintTimeoutDefault;
		/// <summary> Maximum waiting time for print (ms). </summary>
		[DisplayName("Max. čakanie na odpoveď (ms)")]
		[OrderProperty(560)]
		[Category(CategoryPrint)]
		[Description("Ako dlho sa má čakať na odpoveď od zariadenia (nie pri tlači, ale pri bežnej komunikácii). Default je 5000. POZOR: Táto hodnota nedefinuje, že sa vždy bude čakať daný časový interval. Ak zariadenie odpovie skôr, tak program nebude čakať než vyprší tento interval. Toto nastavenie definuje len maximálne čakanie.")]
		[Browsable(false)]
		public int PrintTimeout
		{
			get
			{
				return printTimeout;
			}
			// No range check. The value is in milliseconds and defaults to PrintTimeoutDefault.
			set
			{
				printTimeout = value;
			}
		}

        private bool readCustomerText;
        /// <summary> Read customer text from device and print it on the receipt. </summary>
        [DisplayName("Čítať potvrdenie pre zákazníka")]
		[OrderProperty(600)]
		[Category(CategoryExt)]
        [Description("Priamo zo zariadenia sa číta potvrdenie pre zákazníka pre tlač na účtenke.")]
        [Browsable(false)]
        public bool ReadCustomerText
        {
            get
            {
                return readCustomerText;
            }
            set
            {
                readCustomerText = value;
            }
        }


        /// <summary>
        /// Each instance starts with its own manager. The manager is not serialized, so after
        /// loading from XML the read-only flags must be rebuilt with Refresh.
        /// </summary>
        private DynamicAttributeManager dynamicAttributeManager = new DynamicAttributeManager();
        /// <summary>
        /// Využíva sa pri ladení a programovaní. Umožňuje nastaviť jednotlivé atribúty za behu aplikácie.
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
        /// Not serialized. It stays null until the grid showing this object assigns it.
        /// </summary>
        private PropertyGrid propertyGtid;
        /// <summary>
        /// Odkaz na aktuálny objekt PropertyGrid ktorý zobrazuje informácie o konfigurácii - obsahuje odkaz na túto triedu v .SelectedObject. 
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

        /// <summary> Refresh dynamic attribute manager. </summary>
        public void Refresh()
        {
            // Read-only flags depend on CommunicationType at the moment of the call, so call this
            // again after the type changes. RS232 makes Speed and Port editable, and TCPIP makes
            // IpAddress and TcpPort editable.
            dynamicAttributeManager.SetAttribute(DynamicAttributeType.ReadOnly, this, nameof(Speed),
                CommunicationType == PtcCommType.RS232);
            dynamicAttributeManager.SetAttribute(DynamicAttributeType.ReadOnly, this, nameof(Port),
                CommunicationType == PtcCommType.RS232);

            dynamicAttributeManager.SetAttribute(DynamicAttributeType.ReadOnly, this, nameof(IpAddress),
                CommunicationType == PtcCommType.TCPIP);
            dynamicAttributeManager.SetAttribute(DynamicAttributeType.ReadOnly, this, nameof(TcpPort),
                CommunicationType == PtcCommType.TCPIP);
        }

        /// <summary> Clone object. </summary>
        public object Clone()
        {
            // Shallow copy. The clone shares the same DynamicAttributeManager and PropertyGrid
            // references as the original, so attribute changes made through one are seen by the
            // other. Strings and value fields are independent.
            return MemberwiseClone();
        }
    }
}
