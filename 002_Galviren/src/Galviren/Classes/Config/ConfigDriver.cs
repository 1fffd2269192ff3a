/*
 * Loads, migrates and saves the application's settings, which are serialized as XML either to a
 * file or, in embedded mode, to a string kept in EmbeddedStrConfig. Load picks the source from
 * GlobalGalviren.Embedded and the static TestModeUseFile switch. When nothing usable comes back,
 * it falls back to a country-specific default configuration. It then moves settings from the
 * single-device legacy properties into the ConfigDevices list and fills in missing client keys for
 * Mirovik server clients. Save makes the same choice of target, so in embedded mode the caller
 * must read EmbeddedStrConfig afterwards to keep the result. The rest of the class holds settings
 * whose field initializers give the values a new instance starts with.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Diagnostics;
using System.IO;
using Tools.Xml.Serialization;
using TOOLS = Tools;
using System.Xml;
using System.Xml.Serialization;
using System.Runtime.InteropServices;
using Galviren.Core;

namespace Galviren.Classes.Config
{
    [ComVisible(false)]
    public class ConfigDriver
    {
        /// <summary>
        /// This field is static and so shared by every instance. ConfigFileFullName resolves it
        /// through GlobalGalviren.GetFilePath on each read, so changing it redirects later
        /// parameterless Load and Save calls.
        /// </summary>
        private static string configFileRawName = "POSManagerConfigServer.xml";
        public static string ConfigFileRawName
        {
            get { return ConfigDriver.configFileRawName; }
            set { ConfigDriver.configFileRawName = value; }
        }
        public static string ConfigFileFullName
        {
            get { return GlobalGalviren.GetFilePath(ConfigDriver.ConfigFileRawName); }
        }
        /// <summary>
        /// Receives the serialized XML when Save runs in embedded mode. Load takes its embedded
        /// string as a parameter and does not read this property.
        /// </summary>
        private string embeddedStrConfig;
        public string EmbeddedStrConfig
        {
            get { return embeddedStrConfig; }
            set { embeddedStrConfig = value; }
        }

        /// <summary>
        /// Because it is static, setting it affects every later Load and Save in the process, not
        /// only one instance.
        /// </summary>
        private static bool testModeUseFile = false;
        /// <summary>
        /// When true, Load and Save use the file even when GlobalGalviren.Embedded is set.
        /// </summary>
        public static bool TestModeUseFile
        {
            get { return ConfigDriver.testModeUseFile; }
            set { ConfigDriver.testModeUseFile = value; }
        }

        /// <summary>
        /// Returns a usable configuration on every path except the rethrow in the catch block. An
        /// empty or failed read yields the default configuration, and LoadFailed tells the caller
        /// whether an exception occurred. filePath is read only when the file branch is taken, and
        /// embeddedStrConfig only in the embedded branches.
        /// </summary>
        public static ConfigDriver Load(string filePath, bool throwExIfError, string embeddedStrConfig)
        {
            try
            {
                object obj = null;
                // Embedded mode with no stored string, such as a first start, leaves obj null. The
                // default configuration is then built below instead of trying to parse an empty
                // string.
                if (!TestModeUseFile && GlobalGalviren.Embedded && string.IsNullOrEmpty(embeddedStrConfig))
                {
                    obj = null;
                }
                else if (!TestModeUseFile && GlobalGalviren.Embedded)
                {
                    obj = Serialization.DeserializeFromString(embeddedStrConfig, typeof(ConfigDriver));
                    if (GlobalGalviren.IsDebugParams("EmbeddedConfigLoad"))
                        GlobalGalviren.ServerManager.LogAction("Initialise embedded: " + embeddedStrConfig);
                }
                else
                {
                    // This is the file branch, taken when not embedded or when TestModeUseFile is
                    // set. Any exception thrown here is handled in the catch block, which returns
                    // the defaults with LoadFailed set.
                    obj = Serialization.Deserialize(filePath, typeof(ConfigDriver));
                }
                // The as cast turns both a null result and an object of another type into null,
                // and either case falls back to the defaults.
                ConfigDriver result = obj as ConfigDriver;
                if (result == null)
                    result = GetDefaultDriverConfiguration();

                // Reset explicitly so that a successful load never reports failure, whatever value
                // the deserialized object carries. Only the catch block sets it to true.
                result.LoadFailed = false;
                // Migration from the legacy single-device layout. It runs when the list is absent,
                // or when the list is empty while the legacy DeviceTypeDelete names a device. If
                // the list is null and DeviceTypeDelete is None, the result is just an empty list.
                if (result.ConfigDevices == null || (result.ConfigDevices.Count < 1 && result.DeviceTypeDelete != DeviceType.None))
                {
                    result.ConfigDevices = new List<ConfigDevice>();

                    // The single migrated device copies the four legacy per-device configs, is
                    // active, and takes the legacy device type. The legacy properties themselves
                    // are left unchanged.
                    if (result.DeviceTypeDelete != DeviceType.None)
                        result.ConfigDevices.Add(new ConfigDevice()
                        {
                            ConfigFPTelbetec = result.ConfigFPTelbetecDelete,
                            ConfigReqTelbetec = result.ConfigReqTelbetecDelete,
                            ConfigPOSClient = result.ConfigPOSClientDelete,
                            ConfigFMTelralix = result.ConfigFMTelralixDelete,
                            Active = true,
                            DeviceType = result.DeviceTypeDelete
                        });
                }
                else if (GlobalGalviren.Embedded && !string.IsNullOrEmpty(result.ClientKey))
                {
                    // Runs only when no migration happened. Hands the embedded ClientKey, in list
                    // order, to Mirovik server clients whose key is not yet set. Clients that
                    // already have a key keep it.
                    var enabledClients = result.ConfigDevices.Where(x => x.DeviceType == DeviceType.POSServerClient && x.ConfigPOSClient != null && x.ConfigPOSClient.ClientType == Device.ServerService.POSClientType.MirovikServer && !x.ConfigPOSClient.IsClientKeyInitialized).ToList();
                    // Example with ClientKey "SHOP-01" and three matching clients: the first gets
                    // "SHOP-01". For the others the last three characters are replaced, giving
                    // "SHOP" + "-" + "02" and then "SHOP-03", because idx starts at 1 and is
                    // raised before each use.
                    if (enabledClients.Count > 0)
                    {
                        enabledClients[0].ConfigPOSClient.ClientKey = result.ClientKey;
                        var idx = 1;
                        foreach (var client in enabledClients.Skip(1))
                        {
                            idx++;
                            // A ClientKey shorter than three characters makes Substring throw. The
                            // exception lands in the catch block, and the default configuration is
                            // returned instead.
                            client.ConfigPOSClient.ClientKey = result.ClientKey.Substring(0, result.ClientKey.Length - 3) + "-" + idx.ToString().PadLeft(2, '0');
                        }
                    }
                }
                return result;
            }
            catch (Exception ex)
            {
                // Reached for any exception in the try block, including parse errors and
                // exceptions from the migration steps above.
                GlobalGalviren.HandleException(ex);
                // we prepared it for the first start. It is generated then.
                if (GlobalGalviren.Embedded && !string.IsNullOrEmpty(embeddedStrConfig))
                {
                    // Only a non-empty embedded string is reported as corrupted. With
                    // throwExIfError the caller gets a MessageException instead of a
                    // configuration. Otherwise the user sees a warning and loading continues with
                    // the defaults.
                    if (throwExIfError)
                        throw new MessageException(Properties.Resources.ConfigurationCorrupted, TraceEventType.Error, false);
                    else
                    {
                        embeddedStrConfig = "";
                        // no configuration found. Will load default.
                        MessageBox.Show(Properties.Resources.ConfigurationCorrupted, Properties.Resources.ProductNameEmbeddedClient,
                                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }

                }
                // Uses fresh defaults rather than any partly loaded object, and marks them so
                // callers can tell the stored settings were not read.
                ConfigDriver config = GetDefaultDriverConfiguration();
                config.loadFailed = true;
                return config;
            }
        }

        /// <summary>
        /// Hands two factories to Country.MatchCountry, which chooses the result. Each factory
        /// builds a configuration with one active device. The first is a TelbetecFP printer with
        /// code "EFox" and automatic port detection; the second is an EET device with code "EET"
        /// and a new EETOnlineConfig. PomServer is on only outside embedded mode.
        /// </summary>
        private static ConfigDriver GetDefaultDriverConfiguration()
        {
            return Country.MatchCountry(
                () => new ConfigDriver()
                {
                    PomServer = !GlobalGalviren.Embedded,
                    ConfigDevices = new List<ConfigDevice>
                    {
                        new ConfigDevice()
                        {
                            Active = true,
                            Codes = new List<string>() {"EFox"},
                            DeviceType = DeviceType.TelbetecFP,
                            ConfigFPTelbetec = new Device.Elfp.ConfigFPTelbetec() { PortAuto = true }
                        }
                    }
                },
                () => new ConfigDriver()
                {
                    PomServer = !GlobalGalviren.Embedded,
                    ConfigDevices = new List<ConfigDevice>
                    {
                        new ConfigDevice()
                        {
                            Active = true,
                            Codes = new List<string>() {"EET"},
                            DeviceType = DeviceType.EET,
                            ConfigEETOnline = new Device.EET.EETOnlineConfig()
                        }
                    }
                }
                );
        }

        /// <summary>
        /// Same as the three-argument overload, with the path taken from ConfigFileFullName.
        /// </summary>
        public static ConfigDriver Load(bool throwExIfError, string embeddedStrConfig)
        {
            return Load(ConfigFileFullName, throwExIfError, embeddedStrConfig);
        }

        /// <summary>
        /// In embedded mode nothing is written to disk unless TestModeUseFile is set. The XML then
        /// lands only in EmbeddedStrConfig and must be stored by the caller.
        /// </summary>
        public void Save(string filePath)
        {

            if (!TestModeUseFile && GlobalGalviren.Embedded)
            {
                EmbeddedStrConfig = Serialization.SerializeToStr(this, typeof(ConfigDriver));
            }
            else
            {
                // Creates the target directory first so that doc.Save can write to a path whose
                // folder does not exist yet.
                FileInfo config = new FileInfo(filePath);
                if (!config.Directory.Exists)
                    config.Directory.Create();

                // A forced GUID from GlobalGalviren overrides KelpDBGuid on this instance before
                // writing, so the value also stays changed in memory after Save. Only the file
                // branch applies it.
                if (!string.IsNullOrEmpty(GlobalGalviren.ForceKelpDBGuidInConfig))
                    KelpDBGuid = GlobalGalviren.ForceKelpDBGuidInConfig;

                // The whole document is built by Serialization.Serialize before doc.Save writes it
                // to filePath.
                XmlDocument doc = Serialization.Serialize(this, typeof(ConfigDriver));
                doc.Save(filePath);
            }
        }

        public void Save()
        {
            Save(ConfigFileFullName);
        }

        #region vlastnosti
        #region file

        private bool createOutputFile = true;
        /// <summary>
        /// Určuje, jestli se má kromě Elcomího outputu vytvořit i XML výstup
        /// </summary>
        public bool CreateOutputFile
        {
            get { return createOutputFile; }
            set { createOutputFile = value; }
        }
        #endregion

        /// <summary>
        /// Computed on every read from the IP and port fields, so it follows changes to either and
        /// has no setter of its own.
        /// </summary>
        public Uri POSServerUrl
        {
            get
            {
                return Device.ServerService.WCFServerHost.GetUrlAddress(posServerIP, posServerPort);
            }
        }

        #region nastavení datového formátu

        private string posServerIP = "localhost";
        public string POSServerIP
        {
            get { return posServerIP; }
            set { posServerIP = value; }
        }

        private int posServerPort = 21209;
        public int POSServerPort
        {
            get { return posServerPort; }
            set { posServerPort = value; }
        }

        private string clientKey = null;
        public string ClientKey
        {
            get { return clientKey; }
            set { clientKey = value; }
        }

        /// <summary>
        /// Stays null until the getter first runs or a value is assigned.
        /// </summary>
        private string serverClientKey = null;
        public string ServerClientKey
        {
            get
            {
                // Filled lazily on first read: ClientKey is copied when it is set, otherwise a new
                // GUID string is created. The value is cached in the field, so later reads on this
                // instance return the same key until it is assigned again.
                if (string.IsNullOrEmpty(serverClientKey))
                {
                    if (!string.IsNullOrEmpty(ClientKey))  //špatně nastavený systém - takhle to bude kompatibilní s ostatníma POS
                        serverClientKey = ClientKey;
                    else
                        serverClientKey = Guid.NewGuid().ToString();
                }
                return serverClientKey;
            }
            set { serverClientKey = value; }
        }

        #endregion nastavení datového formátu


        private bool posServer = false;
        public bool POSServer
        {
            get { return posServer; }
            set { posServer = value; }
        }

        private bool pomServer = false;
        public bool PomServer
        {
            get { return pomServer; }
            set { pomServer = value; }
        }


        public string PomServerUrl { get; set; }

        public string PomAccessToken { get; set; }

        public double PomServerTransportTimeout { get; set; } = 5000;

        private bool mirovikServer = false;
        public bool MirovikServer
        {
            get { return mirovikServer; }
            set { mirovikServer = value; }
        }

        public string MirovikServerUrl { get; set; }

        public string MirovikDestinationGroup { get; set; }

        public int MirovikClientReconnectIntervalMs { get; set; }

        private bool fileServer = false;
        public bool FileServer
        {
            get { return fileServer; }
            set { fileServer = value; }
        }

        private bool fileWatcher = true;
        public bool FileWatcher
        {
            get { return fileWatcher; }
            set { fileWatcher = value; }
        }




        private bool autoRun = true;
        public bool AutoRun
        {
            get { return autoRun; }
            set { autoRun = value; }
        }

        /// <summary>
        /// The default folder paths are resolved through GlobalGalviren.GetFilePath when the
        /// instance is constructed. The getters return trimmed text, and the setters call ToString
        /// on the value, so they need a non-null argument.
        /// </summary>
        private string successfulFolderPath = GlobalGalviren.GetFilePath("Successful");
        public string SuccessfulFolderPath
        {
            get { return successfulFolderPath.Trim(); }
            set { successfulFolderPath = value.ToString(); }
        }

        internal const string PosManPassword = "POSMAN_PASSWORD_HASH_PLACEHOLDER";
        internal const string EmptyPassword = "2122914021714301784233128915223624866126";

        /// <summary>
        /// Both passwords start as the EmptyPassword constant. AdminPassword is trimmed on read,
        /// while UserPassword is returned as stored.
        /// </summary>
        private string adminPassword = EmptyPassword;
        public string AdminPassword
        {
            get { return adminPassword.Trim(); }
            set { adminPassword = value.ToString(); }
        }

        private string userPassword = EmptyPassword;
        public string UserPassword
        {
            get { return userPassword; }
            set { userPassword = value; }
        }

        private string failedFolderPath = GlobalGalviren.GetFilePath("Failed");
        public string FailedFolderPath
        {
            get { return failedFolderPath.Trim(); }
            set { failedFolderPath = value.ToString(); }
        }


        private string workingFolderPath = GlobalGalviren.GetFilePath("Working");
        public string WorkingFolderPath
        {
            get { return workingFolderPath.Trim(); }
            set { workingFolderPath = value.ToString(); }
        }

        private int fileCodePage = 1250;
        public int FileCodePage
        {
            get { return fileCodePage; }
            set { fileCodePage = value; }
        }

        private int interval = 1000;
        public int Interval
        {
            get { return interval; }
            set { interval = value; }
        }

        private int repeatNo = 3;
        public int RepeatNo
        {
            get { return repeatNo; }
            set { repeatNo = value; }
        }

        private int repeatTimeout = 500;
        public int RepeatTimeout
        {
            get { return repeatTimeout; }
            set { repeatTimeout = value; }
        }

        private bool tryIcon = true;
        public bool TryIcon
        {
            get { return tryIcon; }
            set { tryIcon = value; }
        }

        private bool disableCommandFile = false;
        public bool DisableCommandFile
        {
            get { return disableCommandFile; }
            set { disableCommandFile = value; }
        }
        #region Další parametry
        private bool isFirstRun = true;
        /// <summary>
        /// True pokud se jedná o první spuštění aplikace.
        /// </summary>
        public bool IsFirstRun
        {
            get { return isFirstRun; }
            set { isFirstRun = value; }
        }

        private string currentVerionApp = "";
        /// <summary>
        /// Název verze aplikace.
        /// </summary>
        public string CurrentVersionApp
        {
            get { return currentVerionApp.Trim(); }
            set { currentVerionApp = value.ToString(); }
        }

        private bool balloonEnabled = false;
        public bool BalloonEnabled
        {
            get { return balloonEnabled; }
            set { balloonEnabled = value; }
        }

        private bool automaticPortControl = true;
        public bool AutomaticPortControl
        {
            get { return automaticPortControl; }
            set { automaticPortControl = value; }
        }

        private bool log = true;
        public bool Log
        {
            get { return log; }
            set { log = value; }
        }

        public bool LogBills { get; set; }

        public bool LogAllCommands { get; set; }

        private GalvirenBillType billType;
        public GalvirenBillType BillType
        {
            get { return billType; }
            set { billType = value; }
        }

        private bool allowReports;
        public bool AllowReports
        {
            get { return allowReports; }
            set { allowReports = value; }
        }

        private bool checkAutoUpdate = true;
        public bool CheckAutoUpdate
        {
            get { return checkAutoUpdate; }
            set { checkAutoUpdate = value; }
        }

        private bool allowUserFunctions = true;
        public bool AllowUserFunctions
        {
            get { return allowUserFunctions; }
            set { allowUserFunctions = value; }
        }

        private bool printCopyLastBillAuto = false;
        /// <summary>
        /// Pokud je true, aktivuje se při funkci Uživatel volitba Kopie poslední účtenky.
        /// </summary>
        public bool PrintCopyLastBillAuto
        {
            get { return printCopyLastBillAuto; }
            set { printCopyLastBillAuto = value; }
        }

        private bool deleteReturnFile = true;
        public bool DeleteReturnFile
        {
            get { return deleteReturnFile; }
            set { deleteReturnFile = value; }
        }

        private bool keepSerialPortOpen = false;
        public bool KeepSerialPortOpen
        {
            get { return keepSerialPortOpen; }
            set { keepSerialPortOpen = value; }
        }

        /// <summary>
        /// The getter creates a ConfigEmbedded on demand, so the Embedded property never returns
        /// null.
        /// </summary>
        private ConfigEmbedded embedded;
        public ConfigEmbedded Embedded
        {
            get
            {
                if (embedded == null)
                    embedded = new ConfigEmbedded();
                return embedded;
            }
            set { embedded = value; }
        }

        private bool showLogs = true;
        public bool ShowLogs
        {
            get { return showLogs; }
            set { showLogs = value; }
        }
        #endregion
        #endregion

        #region Obsolete

        /// <summary>
        /// For backward compatibility only. use ConfigDevices.
        /// </summary>
        private FMTelralix.ConfigFMTelralix configFMTelralix = null;
        /// <summary>
        /// Legacy per-device settings. The XmlElement names bind the old top-level elements to
        /// these Delete-suffixed properties, and Load copies them into a ConfigDevices entry when
        /// the list needs migrating.
        /// </summary>
        [XmlElement("ConfigFMTelralix")]
        public FMTelralix.ConfigFMTelralix ConfigFMTelralixDelete
        {
            get { return configFMTelralix; }
            set { configFMTelralix = value; }
        }
        /// <summary>
        /// For backward compatibility only. use ConfigDevices
        /// </summary>
        private TorneLio.ConfigRegTelbetec configRegTelbetec = null;
        [XmlElement("ConfigReqTelbetec")]
        public TorneLio.ConfigRegTelbetec ConfigReqTelbetecDelete
        {
            get { return configRegTelbetec; }
            set { configRegTelbetec = value; }
        }
        /// <summary>
        /// For backward compatibility only. use ConfigDevices
        /// </summary>
        private Device.Elfp.ConfigFPTelbetec configFPTelbetec = null;
        [XmlElement("ConfigFPTelbetec")]
        public Device.Elfp.ConfigFPTelbetec ConfigFPTelbetecDelete
        {
            get { return configFPTelbetec; }
            set { configFPTelbetec = value; }
        }
        /// <summary>
        /// For backward compatibility only. use ConfigDevices
        /// </summary>
        private Device.ServerService.POSClientConfig configPOSClient = new Device.ServerService.POSClientConfig();
        /// <summary>
        /// Unlike the other legacy properties, which start null, this one starts as a new
        /// POSClientConfig on a fresh instance.
        /// </summary>
        [XmlElement("ConfigPOSClient")]
        public Device.ServerService.POSClientConfig ConfigPOSClientDelete
        {
            get { return configPOSClient; }
            set { configPOSClient = value; }
        }

        /// <summary>
        /// For backward compatibility only. use ConfigDevices
        /// </summary>
        private DeviceType deviceType = DeviceType.None;
        /// <summary>
        /// None means there is no legacy device. Load uses this to decide whether to add a migrated
        /// device.
        /// </summary>
        [XmlElement("DeviceType")]
        public DeviceType DeviceTypeDelete
        {
            get { return deviceType; }
            set { deviceType = value; }
        }

        #endregion
        /// <summary>
        /// Set by Load: false after any successful read or fallback to the defaults, and true when
        /// an exception forced the defaults.
        /// </summary>
        private bool loadFailed;
        public bool LoadFailed
        {
            get { return loadFailed; }
            set { loadFailed = value; }
        }

        private string version = "1.2.0.0";
        public string Version
        {
            get { return version; }
            set { version = value; }
        }

        #region Nastavení AppData

        private bool allowChangeAppDataFolder;
        public bool AllowChangeAppDataFolder
        {
            get { return false; }
            set { allowChangeAppDataFolder = value; }
        }

        public string AppDataFolderPath { get; set; }

        #endregion

        public bool AllowUserTestSale { get; set; }

        /// <summary>
        /// Can be null after deserialization. Load replaces null with a list before returning, so
        /// every configuration it returns has one.
        /// </summary>
        public List<ConfigDevice> ConfigDevices { get; set; }

        public bool OpenDrawerBeforeSale { get; set; }

        public string KelpDBGuid { get; set; }
    }
}
