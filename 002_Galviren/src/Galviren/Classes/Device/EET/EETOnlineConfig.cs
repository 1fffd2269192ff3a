/*
 * Holds the settings of an EET-reporting receipt printer on top of the cash printer settings:
 * service mode and address, reply timeout, and where the signing certificate comes from. The
 * OnlineMode setter writes ServiceUrl for every mode that names an address. The PFX password is
 * kept only in encrypted form in Password, and CertPassword is the grid-facing view that is never
 * serialized. Refresh shows either the PFX fields or the store fields, depending on CertFromStore,
 * and hides the service fields while EET is disabled.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Xml.Serialization;
using Galviren.Classes.Device.CashPrinter;
using Tools.ComponentModel.Design;

namespace Galviren.Classes.Device.EET
{
    /// <summary>
    /// Nastavenie účtenkovej tlačiarne s evidenciou tržeb (EET): režim a adresa služby,
    /// certifikát zo súboru PFX (heslo uložené šifrovane) alebo z úložiska certifikátov.
    /// </summary>
    [ComVisible(false)]
    public class EETOnlineConfig : CashPrinterConfig
    {
        /// <summary>
        /// Shared by every EET property below, so the property grid shows them as one group.
        /// </summary>
        protected const string EETCategory = "7. EET";
        /// <summary>
        /// The two endpoints that OnlineMode writes into ServiceUrl; a new configuration starts on
        /// the playground address.
        /// </summary>
        public const string PlaygroundServiceUrl = "https://pg.eet.cz/eet/services/EETServiceSOAP/v3";
        public const string ProductionServiceUrl = "https://prod.eet.cz/eet/services/EETServiceSOAP/v3";

        /// <summary>
        /// Starts as Disabled, so nothing is reported until a mode is chosen.
        /// </summary>
        private EETOnlineMode onlineMode = EETOnlineMode.Disabled;

        /// <summary>
        /// Režim s adresou (…_PlaygroundURL / …_ProductionURL) nastaví aj ServiceUrl; vlastná
        /// adresa sa zadá až po výbere režimu (v XML je ServiceUrl uložená za OnlineMode).
        /// </summary>
        [DisplayName("Režim EET")]
        [OrderProperty(700)]
        [Category(EETCategory)]
        [Description("Vypnuto, ověřovací (test) nebo ostrý režim a adresa služby EET (produkční nebo playground).")]
        [Browsable(true)]
        public EETOnlineMode OnlineMode
        {
            get { return onlineMode; }
            set
            {
                onlineMode = value;
                // Other values, Disabled among them, leave ServiceUrl as it was.
                if (value == EETOnlineMode.Test_PlaygroundURL || value == EETOnlineMode.Production_PlaygroundURL)
                    ServiceUrl = PlaygroundServiceUrl;
                else if (value == EETOnlineMode.Test_ProductionURL || value == EETOnlineMode.Production_ProductionURL)
                    ServiceUrl = ProductionServiceUrl;
            }
        }

        [DisplayName("Adresa služby EET")]
        [OrderProperty(701)]
        [Category(EETCategory)]
        [Description("URL webové služby EET (SOAP). Nastaví se podle režimu.")]
        [Browsable(true)]
        public string ServiceUrl { get; set; } = PlaygroundServiceUrl;

        /// <summary>
        /// Defaults to 2000 ms; the setter keeps the value within 500 to 60000.
        /// </summary>
        private int serviceMaxWait = 2000;

        [DisplayName("Max. čekání na odpověď (ms)")]
        [OrderProperty(702)]
        [Category(EETCategory)]
        [Description("Jak dlouho se čeká na odpověď služby EET, v milisekundách (500 až 60000).")]
        [Browsable(true)]
        public int ServiceMaxWait
        {
            get { return serviceMaxWait; }
            // Out-of-range input is clamped rather than rejected: 100 becomes 500 and 90000
            // becomes 60000.
            set { serviceMaxWait = value < 500 ? 500 : value > 60000 ? 60000 : value; }
        }

        /// <summary>
        /// Chooses which of the two certificate sources is used and, through Refresh, which fields
        /// the grid shows.
        /// </summary>
        [DisplayName("Certifikát z úložiště")]
        [OrderProperty(710)]
        [Category(EETCategory)]
        [Description("Ano: certifikát se hledá v úložišti certifikátů podle otisku. Ne: certifikát se načte ze souboru PFX.")]
        [Browsable(true)]
        public bool CertFromStore { get; set; }

        [DisplayName("Soubor certifikátu (PFX)")]
        [OrderProperty(711)]
        [Category(EETCategory)]
        [Description("Cesta k souboru certifikátu s privátním klíčem (.pfx, .p12).")]
        [Browsable(true)]
        [Editor(typeof(System.Windows.Forms.Design.FileNameEditor), typeof(UITypeEditor))]
        public string CertPath { get; set; } = "";

        /// <summary>
        /// Heslo k PFX zašifrované (Galviren.Core.Crypto, hex); v mriežke sa zadáva cez CertPassword.
        /// </summary>
        [Browsable(false)]
        public string Password { get; set; } = "";

        /// <summary>
        /// XmlIgnore keeps this view out of serialization, so only the encrypted Password is saved.
        /// </summary>
        [XmlIgnore]
        [DisplayName("Heslo certifikátu")]
        [OrderProperty(712)]
        [Category(EETCategory)]
        [Description("Heslo k souboru certifikátu. Ukládá se zašifrované.")]
        [Browsable(true)]
        [PasswordPropertyText(true)]
        public string CertPassword
        {
            // Never returns the secret: a stored password shows as a fixed mask, and no stored
            // password shows as an empty string.
            get { return string.IsNullOrEmpty(Password) ? "" : "********"; }
            // An empty value clears the stored password; any other value is encrypted before it is
            // kept.
            set { Password = string.IsNullOrEmpty(value) ? "" : Galviren.Core.Crypto.Encrypt(value); }
        }

        /// <summary>
        /// Used together with CertStoreName and CertStoreLocation, and only when CertFromStore is
        /// set.
        /// </summary>
        [DisplayName("Otisk certifikátu")]
        [OrderProperty(713)]
        [Category(EETCategory)]
        [Description("Otisk (thumbprint) certifikátu v úložišti certifikátů.")]
        [Browsable(true)]
        public string CertThumbprint { get; set; } = "";

        [DisplayName("Úložiště certifikátů")]
        [OrderProperty(714)]
        [Category(EETCategory)]
        [Description("Název úložiště certifikátů.")]
        [Browsable(true)]
        public StoreName CertStoreName { get; set; } = StoreName.My;

        [DisplayName("Umístění úložiště")]
        [OrderProperty(715)]
        [Category(EETCategory)]
        [Description("Úložiště aktuálního uživatele nebo počítače.")]
        [Browsable(true)]
        public StoreLocation CertStoreLocation { get; set; } = StoreLocation.CurrentUser;

        /// <summary>
        /// Browsable flags are switched at run time: PFX path and password only when CertFromStore
        /// is false, thumbprint and store fields only when it is true, and service address and wait
        /// only when the mode is not Disabled.
        /// </summary>
        public override void Refresh()
        {
            DynamicAttributeManager.SetAttribute(DynamicAttributeType.Browsable, this, "CertPath", !CertFromStore);
            DynamicAttributeManager.SetAttribute(DynamicAttributeType.Browsable, this, "CertPassword", !CertFromStore);
            DynamicAttributeManager.SetAttribute(DynamicAttributeType.Browsable, this, "CertThumbprint", CertFromStore);
            DynamicAttributeManager.SetAttribute(DynamicAttributeType.Browsable, this, "CertStoreName", CertFromStore);
            DynamicAttributeManager.SetAttribute(DynamicAttributeType.Browsable, this, "CertStoreLocation", CertFromStore);
            DynamicAttributeManager.SetAttribute(DynamicAttributeType.Browsable, this, "ServiceUrl", OnlineMode != EETOnlineMode.Disabled);
            DynamicAttributeManager.SetAttribute(DynamicAttributeType.Browsable, this, "ServiceMaxWait", OnlineMode != EETOnlineMode.Disabled);
            // The base refresh runs last, after this class has set its own flags.
            base.Refresh();
        }
    }
}
