/*
 * Holds the settings of one device: DeviceType picks which nested per-device config applies, and
 * the others may stay null. The XmlElement attributes rename some properties when XmlSerializer
 * writes the object. The two decimal methods switch on DeviceType, take the TelbetecReg and FM4000
 * counts from the nested configs, and give fixed numbers to every other type.
 */
using TorneLio;
using FMTelralix;
using Galviren.Classes.Device.CashPrinter;
using Galviren.Classes.Device.PayTermEcr;
using Galviren.Classes.Device.FiskalPRO;
using Galviren.Classes.Device.EET;
using Galviren.Classes.Device.ServerService;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Xml.Serialization;
using Galviren.Classes.Device.Pegas;
using Galviren.Classes.Device.Display;
using Galviren.Classes.Device.Elfp;
using Galviren.Core;

namespace Galviren.Classes.Config
{
    [ComVisible(false)]
    public class ConfigDevice
    {
        /// <summary>
        /// Selects the case the decimal methods take; the default None falls through to their
        /// default branches.
        /// </summary>
        DeviceType deviceType;
        List<string> codes;

        bool active;
        /// <summary>
        /// Konfigruácia fiškálnej pokladnice Telralix - FT 4000
        /// </summary>
        private ConfigFMTelralix configFMTelralix;

        /// <summary>
        /// Konfigúrácia regsitračnej pokladnice Telbetec
        /// </summary>
        private ConfigRegTelbetec configRegTelbetec;

        /// <summary>
        /// Konfigúrácia fiškálnej pokladnice Telbetec - EFox
        /// </summary>
        private ConfigFPTelbetec configFPTelbetec;


        /// <summary>
        /// The only nested config created up front; every other one stays null until it is
        /// assigned.
        /// </summary>
        private POSClientConfig configPOSClient = new POSClientConfig();


        public DeviceType DeviceType
        {
            get { return deviceType; }
            set { deviceType = value; }
        }
        public List<string> Codes
        {
            get
            {
                // Created on first read, so the getter never returns null, even after Codes was
                // set to null.
                if (codes == null)
                {
                    codes = new List<string>();
                }
                return codes;
            }
            set { codes = value; }
        }

        public bool Active { get => active; set => active = value; }
        public ConfigFMTelralix ConfigFMTelralix { get => configFMTelralix; set => configFMTelralix = value; }
        /// <summary>
        /// The property spelling ConfigReqTelbetec differs from its field; XmlSerializer names the
        /// element after the property.
        /// </summary>
        public ConfigRegTelbetec ConfigReqTelbetec { get => configRegTelbetec; set => configRegTelbetec = value; }
        public ConfigFPTelbetec ConfigFPTelbetec { get => configFPTelbetec; set => configFPTelbetec = value; }
        public POSClientConfig ConfigPOSClient { get => configPOSClient; set => configPOSClient = value; }
        public CashPrinterConfig ConfigCashPrinter { get; set; }

        public ConfigDisplay ConfigDisplay { get; set; }

        public ConfigPegasFM06 ConfigPegasFM06 { get; set; }
        public EETOnlineConfig ConfigEETOnline { get; set; }

        /// <summary>
        /// XmlSerializer reads and writes this property under the element ConfigFiskalPRO2, not
        /// under its property name.
        /// </summary>
        [XmlElement("ConfigFiskalPRO2")]
        public ConfigFiskalPRO ConfigFiskalPRO { get; set; }

        [XmlElement("ConfigPayTermEcr")]
        public ConfigPayTermEcr ConfigPayTermEcr { get; set; }
        /// <summary>
        /// Uses the same ConfigPayTermEcr type as the property above but has its own element, so
        /// the two terminals keep separate settings.
        /// </summary>
        [XmlElement("ConfigPayTermEcrTB")]
        public ConfigPayTermEcr ConfigPayTermEcrTB { get; set; }

        /// <summary>
        /// Reuses the ConfigFiskalPRO type under an element separate from ConfigFiskalPRO.
        /// </summary>
        [XmlElement("ConfigPayFiskalPRO")]
        public ConfigFiskalPRO ConfigPayFiskalPRO { get; set; }

        /// <summary>
        /// Number of decimal places for prices. TelbetecReg and FM4000 read it from their own configs
        /// and throw if those are null; every other type gets a fixed value.
        /// </summary>
        public int GetDecimalsPrice()
        {
            // Example: POSServerClient yields 3 places, while CashPrinter or Display fall to the
            // default of 2; TelbetecFP, PegasFM06 and FiskalPRO return the same 2 as the default.
            switch (DeviceType)
            {
                case DeviceType.TelbetecReg:
                    return ConfigReqTelbetec.DecimalsDispPrice;
                case DeviceType.TelbetecFP:
                    return 2;
                case DeviceType.FM4000:
                    return ConfigFMTelralix.DecimalsPrice;
                case DeviceType.POSServerClient:
                    return 3;
                case DeviceType.PegasFM06:
                    return 2;
                case DeviceType.FiskalPRO:
                    return 2;
                default:
                    return 2;
            }
        }
        /// <summary>
        /// Number of decimal places for quantities; the same null rule applies to TelbetecReg and
        /// FM4000.
        /// </summary>
        public int GetDecimalsQuantity()
        {
            // POSServerClient has no case here, so it gets the default 3, matching its 3 price
            // decimals; only TelbetecReg and FM4000 can return something other than 3.
            switch (DeviceType)
            {
                case DeviceType.TelbetecReg:
                    return ConfigReqTelbetec.DecimalsQuantity;
                case DeviceType.TelbetecFP:
                    return 3;
                case DeviceType.FM4000:
                    return ConfigFMTelralix.DecimalsQuantity;
                case DeviceType.PegasFM06:
                    return 3;
                case DeviceType.FiskalPRO:
                    return 3;
                default:
                    return 3;
            }
        }
    }
}
