/*
 * Holds the settings for a connection to a server, either a WCF address built from ServerIP and
 * ServerPort or a Mirovik connection with a URL, destination group, client key and its own
 * intervals. The settings are exposed to a Windows Forms property grid and to XML serialization.
 * Attribute metadata groups and orders the entries for the grid, while XmlIgnore keeps derived and
 * runtime-only members out of the stored form. Refresh recomputes which entries are read-only from
 * ClientType, AdvancedSettings, debug mode and the terminal-session state, and stores the flags in
 * the DynamicAttributeManager, so it has to run again after any of those inputs change.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Xml.Serialization;
using Galviren.Classes.Device.ServerService;
using Tools;
using Tools.ComponentModel;
using Tools.ComponentModel.Design;

// ReSharper disable once CheckNamespace
namespace Galviren.Classes.Device.ServerService {
	[ComVisible(false)]
	public class POSClientConfig : ExpandableObject, ICloneable, IDynamicAttributeManager {
		
		#region Constants
		/// <summary>
		/// Each category is a prefix plus a resource key passed together to LocalizedCategory; the
		/// numbered prefixes let the three groups sort as basic, advanced, times when the grid
		/// orders categories by name.
		/// </summary>
		public const String CategoryBasicPrefix = "1. ";
		public const String CategoryBasic = "POSClientConfig_CategoryBasic";
		public const String CategoryAdvancedPrefix = "2. ";
		public const String CategoryAdvanced = "POSClientConfig_CategoryAdvanced";
		public const String CategoryTimesPrefix = "3. ";
		public const String CategoryTimes = "POSClientConfig_CategoryTimes";
		#endregion // Constants

		#region fields
		#region ClientType
		/// <summary>
		/// Defaults apply when no stored value overrides them; the client type starts as PomServer,
		/// which Refresh treats as neither the WCF nor the Mirovik branch.
		/// </summary>
		private POSClientType clientType = POSClientType.PomServer;
		#endregion // ClientType
		#region MirovikServerUrl
		/// <summary>
		/// The Mirovik fields start empty; ClientKey replaces an empty key on its first read, while
		/// the other two stay empty until they are set.
		/// </summary>
		private String mirovikServerUrl = "";
		#endregion // MirovikServerUrl
		#region MirovikDestinationGroup
		private String mirovikDestinationGroup = "";
		#endregion // MirovikDestinationGroup
		#region ClientKey
		private String clientKey = "";
		#endregion // ClientKey
		#region ServerIP
		/// <summary>
		/// Together with serverPort this feeds ServerUrl; the host is stored exactly as given,
		/// while the port is stored only after a range check.
		/// </summary>
		private String serverIP = "localhost";
		#endregion // ServerIP
		#region TryTSClientIP
		private bool tryTSClientIP = false;
		#endregion // TryTSClientIP
		#region DnsBackup
		private bool dnsBackup = true;
		#endregion // DnsBackup
		#region ServerPort
		/// <summary>
		/// Default port; the setter keeps it unless a value in 1..65535 arrives.
		/// </summary>
		private int serverPort = 21209;
		#endregion // ServerPort
		#region AdvancedSettings
		private bool advancedSettings = false;
		#endregion // AdvancedSettings
		#region OpenTimeout
		/// <summary>
		/// The four WCF timeouts start as null, and only their setters change them; those setters
		/// accept any value, negatives included.
		/// </summary>
		private int? openTimeout = null;
		#endregion // OpenTimeout
		#region SendTimeout
		private int? sendTimeout = null;
		#endregion // SendTimeout
		#region ReceiveTimeout
		private int? receiveTimeout = null;
		#endregion // ReceiveTimeout
		#region CloseTimeout
		private int? closeTimeout = null;
		#endregion // CloseTimeout
		#region MirovikClientReconnectIntervalMs
		/// <summary>
		/// Reconnect interval in milliseconds (10000 = ten seconds); unlike the answer timeout, its
		/// setter stores any value without checks.
		/// </summary>
		private int mirovikClientReconnectIntervalMs = 10000;
		#endregion // MirovikClientReconnectIntervalMs
		#region MirovikClientAnswerTimeoutMs
		/// <summary>
		/// Zero is the starting answer timeout; the setter only ever replaces it with 0 or with a
		/// value above 30000.
		/// </summary>
		private int mirovikClientAnswerTimeoutMs = 0;
		#endregion // MirovikClientAnswerTimeoutMs
		#region DynamicAttributeManager
		/// <summary>
		/// Each config object starts with its own manager; Refresh writes the read-only flags into
		/// it, and Clone shares it with the copy.
		/// </summary>
		private DynamicAttributeManager dynamicAttributeManager = new DynamicAttributeManager();
		#endregion // DynamicAttributeManager
		#region PropertyGrid
		/// <summary>
		/// Grid reference held for callers; the XmlIgnore on its property keeps it out of the
		/// stored settings.
		/// </summary>
		private PropertyGrid propertyGtid;
		#endregion // PropertyGrid
		#endregion // fields

		#region Properties
		#region ServerUrl
		/// <summary>
		/// Computed on every read from ServerIP and ServerPort, so it has no field and is neither
		/// shown nor serialized; changing either input changes the next result.
		/// </summary>
		[Browsable(false), XmlIgnore]
		[LocalizedDisplayName("POSClientConfig_ServerUrl")]
		[OrderProperty(100)]
		[LocalizedCategory(POSClientConfig.CategoryBasicPrefix, POSClientConfig.CategoryBasic)]
		[LocalizedDescription("POSClientConfig_ServerUrlDesc")]
		public Uri ServerUrl {
			get { return WCFServerHost.GetUrlAddress(ServerIP, ServerPort); }
		}
		#endregion // ServerUrl
		#region ClientType
		[LocalizedDisplayName("POSClientConfig_ClientType")]
		[OrderProperty(100)]
		[LocalizedCategory(POSClientConfig.CategoryBasicPrefix, POSClientConfig.CategoryBasic)]
		[LocalizedDescription("POSClientConfig_ClientType")]
		[Browsable(true)]
		public POSClientType ClientType {
			get { return clientType; }
			set { clientType = value; }
		}
		#endregion // ClientType
		#region Mirovik
		#region MirovikServerUrl
		[Browsable(true)]
		[LocalizedDisplayName("POSClientConfig_MirovikServerUrl")]
		[OrderProperty(102)]
		[LocalizedCategory(POSClientConfig.CategoryBasicPrefix, POSClientConfig.CategoryBasic)]
		[LocalizedDescription("POSClientConfig_MirovikServerUrlDesc")]
		public String MirovikServerUrl {
			get { return mirovikServerUrl; }
			set { mirovikServerUrl = value; }
		}
		#endregion // MirovikServerUrl
		#region MirovikDestinationGroup
		[Browsable(true)]
		[LocalizedDisplayName("POSClientConfig_MirovikDestinationGroup")]
		[OrderProperty(103)]
		[LocalizedCategory(POSClientConfig.CategoryBasicPrefix, POSClientConfig.CategoryBasic)]
		[LocalizedDescription("POSClientConfig_MirovikDestinationGroupDesc")]
		public String MirovikDestinationGroup {
			get { return mirovikDestinationGroup; }
			set { mirovikDestinationGroup = value; }
		}
		#endregion // MirovikDestinationGroup
		#region ClientKey
		[Browsable(true)]
		[LocalizedDisplayName("POSClientConfig_ClientKey")]
		[OrderProperty(104)]
		[LocalizedCategory(POSClientConfig.CategoryBasicPrefix, POSClientConfig.CategoryBasic)]
		[LocalizedDescription("POSClientConfig_ClientKeyDesc")]
		public String ClientKey {
			// Reading the key can change state: a null or empty key is replaced by a new GUID
			// string through the setter, and every later read returns that same value.
			// XmlSerializer calls this getter while saving, so a config loaded with an empty key
			// is written back with a freshly generated one.
			get {
				if (String.IsNullOrEmpty(clientKey)) {
					ClientKey = Guid.NewGuid().ToString();
				}
				return clientKey;
			}
			set { clientKey = value; }
		}

		/// <summary>
		/// Checks the field instead of the ClientKey getter, so asking this question does not
		/// itself generate a key.
		/// </summary>
		[XmlIgnore, Browsable(false)] public bool IsClientKeyInitialized => !String.IsNullOrEmpty(clientKey);

		#endregion // ClientKey
		#endregion // Mirovik
		#region ServerIP
		[LocalizedDisplayName("POSClientConfig_ServerIP")]
		[OrderProperty(101)]
		[LocalizedCategory(POSClientConfig.CategoryBasicPrefix, POSClientConfig.CategoryBasic)]
		[LocalizedDescription("POSClientConfig_ServerIPDesc")]
		[Browsable(true)]
		public String ServerIP {
			get { return serverIP; }
			set { serverIP = value; }
		}
		#endregion // ServerIP
		#region TryTSClientIP
		[LocalizedDisplayName("└", "POSClientConfig_TryTSClientIP")]
		[OrderProperty(103)]
		[LocalizedCategory(POSClientConfig.CategoryBasicPrefix, POSClientConfig.CategoryBasic)]
		[LocalizedDescription("POSClientConfig_TryTSClientIPDesc")]
		[Browsable(true)]
		public Boolean TryTSClientIP {
			get { return tryTSClientIP; }
			set { tryTSClientIP = value; }
		}
		#endregion // TryTSClientIP
		#region DnsBackup
		[LocalizedDisplayName("└", "POSClientConfig_DnsBackup")]
		[OrderProperty(104)]
		[LocalizedCategory(POSClientConfig.CategoryBasicPrefix, POSClientConfig.CategoryBasic)]
		[LocalizedDescription("POSClientConfig_DnsBackupDesc")]
		[Browsable(true)]
		public bool DnsBackup {
			get { return dnsBackup; }
			set { dnsBackup = value; }
		}
		#endregion // DnsBackup
		#region ServerPort
		[LocalizedDisplayName("POSClientConfig_ServerPort")]
		[OrderProperty(110)]
		[LocalizedCategory(POSClientConfig.CategoryBasicPrefix, POSClientConfig.CategoryBasic)]
		[LocalizedDescription("POSClientConfig_ServerPortDesc")]
		[Browsable(true)]
		public int ServerPort {
			get { return serverPort; }
			set {
				// Out-of-range values are dropped silently, not clamped: setting 0 or 70000 leaves
				// the previous port in place, while 443 is stored.
				if (value < 1 || value > 65535) return;
				serverPort = value;
			}
		}
		#endregion // ServerPort
		#region AdvancedSettings
		[LocalizedDisplayName("POSClientConfig_AdvancedSettings")]
		[OrderProperty(410)]
		[LocalizedCategory(POSClientConfig.CategoryAdvancedPrefix, POSClientConfig.CategoryAdvanced)]
		[LocalizedDescription("POSClientConfig_AdvancedSettingsDesc")]
		[Browsable(true)]
		public bool AdvancedSettings {
			get { return advancedSettings; }
			set { advancedSettings = value; }
		}
		#region OpenTimeout
		[LocalizedDisplayName("POSClientConfig_OpenTimeout2")]
		[OrderProperty(410)]
		[LocalizedCategory(POSClientConfig.CategoryTimesPrefix, POSClientConfig.CategoryTimes)]
		[LocalizedDescription("POSClientConfig_OpenTimeout2Desc")]
		[Browsable(true)]
		public int? OpenTimeout2 {
			get { return openTimeout; }
			set { openTimeout = value; }
		}
		#endregion // OpenTimeout
		#region SendTimeout
		[LocalizedDisplayName("POSClientConfig_SendTimeout2")]
		[OrderProperty(420)]
		[LocalizedCategory(POSClientConfig.CategoryTimesPrefix, POSClientConfig.CategoryTimes)]
		[LocalizedDescription("POSClientConfig_SendTimeout2Desc")]
		[Browsable(true)]
		public int? SendTimeout2 {
			get { return sendTimeout; }
			set { sendTimeout = value; }
		}
		#endregion // SendTimeout
		#region ReceiveTimeout
		[LocalizedDisplayName("POSClientConfig_ReceiveTimeout2")]
		[OrderProperty(430)]
		[LocalizedCategory(POSClientConfig.CategoryTimesPrefix, POSClientConfig.CategoryTimes)]
		[LocalizedDescription("POSClientConfig_ReceiveTimeout2Desc")]
		[Browsable(true)]
		public int? ReceiveTimeout2 {
			get { return receiveTimeout; }
			set { receiveTimeout = value; }
		}
		#endregion // ReceiveTimeout
		#region CloseTimeout
		[LocalizedDisplayName("POSClientConfig_CloseTimeout2")]
		[OrderProperty(440)]
		[LocalizedCategory(POSClientConfig.CategoryTimesPrefix, POSClientConfig.CategoryTimes)]
		[LocalizedDescription("POSClientConfig_CloseTimeout2Desc")]
		[Browsable(true)]
		public int? CloseTimeout2 {
			get { return closeTimeout; }
			set { closeTimeout = value; }
		}
		#endregion // CloseTimeout
		#region MirovikClientReconnectIntervalMs
		[Browsable(true)]
		[LocalizedDisplayName("POSClientConfig_MirovikClientReconnectIntervalMs")]
		[OrderProperty(450)]
		[LocalizedCategory(POSClientConfig.CategoryTimesPrefix, POSClientConfig.CategoryTimes)]
		[LocalizedDescription("POSClientConfig_MirovikClientReconnectIntervalMsDesc")]
		public int MirovikClientReconnectIntervalMs {
			get { return mirovikClientReconnectIntervalMs; }
			set { mirovikClientReconnectIntervalMs = value; }
		}
		#endregion // MirovikClientReconnectIntervalMs
		#region MirovikClientAnswerTimeoutMs
		[Browsable(true)]
		[LocalizedDisplayName("POSClientConfig_MirovikClientAnswerTimeoutMs")]
		[OrderProperty(460)]
		[LocalizedCategory(POSClientConfig.CategoryTimesPrefix, POSClientConfig.CategoryTimes)]
		[LocalizedDescription("POSClientConfig_MirovikClientAnswerTimeoutMsDesc")]
		public int MirovikClientAnswerTimeoutMs {
			get { return mirovikClientAnswerTimeoutMs; }
			// Only 0 or values above 30000 are accepted; anything else, including negatives and
			// exactly 30000, is ignored. For example, 5000 leaves the old value, 30001 is stored
			// and 0 resets it.
			set {
				if (value == 0 || value > 30000) {
					mirovikClientAnswerTimeoutMs = value;
				}
			}
		}
		#endregion // MirovikClientAnswerTimeoutMs
		#endregion // AdvancedSettings

		#region ICloneable Members
		/// <summary>
		/// MemberwiseClone copies fields shallowly: value settings and strings are independent
		/// afterwards, but the copy shares the same DynamicAttributeManager and PropertyGrid
		/// instances, so Refresh on either object writes into the same manager.
		/// </summary>
		public object Clone() {
			return MemberwiseClone();
		}
		#endregion // ICloneable Members

		#region IDynamicAttributeManager Members
		[Browsable(false), XmlIgnore]
		public DynamicAttributeManager DynamicAttributeManager {
			get { return dynamicAttributeManager; }
			set { dynamicAttributeManager = value; }
		}
		#endregion

		#region PropertyGrid
		[Browsable(false), XmlIgnore]
		public PropertyGrid PropertyGrid {
			get { return propertyGtid; }
			set { propertyGtid = value; }
		}
		#endregion // PropertyGrid


		#endregion // Properties

		#region Methods

		/// <summary>
		/// Each call sets all thirteen read-only flags from the current state, naming each entry by
		/// a string that must match its property name exactly. Example: WCFServer with
		/// AdvancedSettings on and no terminal session gives true for ServerIP, DnsBackup,
		/// ServerPort and the four timeouts, and false for TryTSClientIP and every Mirovik entry.
		/// </summary>
		public void Refresh() {
			// Only the WCFServer and MirovikServer types are distinguished; for any other type every
			// flag below is false.
			Boolean posServerClient = ClientType == POSClientType.WCFServer;
			Boolean mirovikClient = ClientType == POSClientType.MirovikServer;
			// SystemInformation.TerminalServerSession is true only when the process runs in a
			// Remote Desktop session, so outside one this flag stays false even for WCFServer.
			dynamicAttributeManager.SetAttribute(DynamicAttributeType.ReadOnly, this, "TryTSClientIP", posServerClient && SystemInformation.TerminalServerSession);
			dynamicAttributeManager.SetAttribute(DynamicAttributeType.ReadOnly, this, "ServerIP", posServerClient);
			dynamicAttributeManager.SetAttribute(DynamicAttributeType.ReadOnly, this, "DnsBackup", posServerClient);
			dynamicAttributeManager.SetAttribute(DynamicAttributeType.ReadOnly, this, "ServerPort", posServerClient);
			// The four timeouts need both conditions: WCFServer with AdvancedSettings off leaves
			// all four false.
			dynamicAttributeManager.SetAttribute(DynamicAttributeType.ReadOnly, this, "OpenTimeout2", posServerClient && AdvancedSettings);
			dynamicAttributeManager.SetAttribute(DynamicAttributeType.ReadOnly, this, "SendTimeout2", posServerClient && AdvancedSettings);
			dynamicAttributeManager.SetAttribute(DynamicAttributeType.ReadOnly, this, "ReceiveTimeout2", posServerClient && AdvancedSettings);
			dynamicAttributeManager.SetAttribute(DynamicAttributeType.ReadOnly, this, "CloseTimeout2", posServerClient && AdvancedSettings);
			
			// Flag depends on the debug mode as well as the Mirovik client type.
			dynamicAttributeManager.SetAttribute(DynamicAttributeType.ReadOnly, this, "MirovikServerUrl", mirovikClient && GlobalGalviren.IsDebugMode);
			dynamicAttributeManager.SetAttribute(DynamicAttributeType.ReadOnly, this, "ClientKey", mirovikClient && GlobalGalviren.IsDebugMode);
			// Example: MirovikServer with AdvancedSettings on and debug mode off gives these two
			// true, MirovikServerUrl and ClientKey false, and MirovikDestinationGroup true.
			dynamicAttributeManager.SetAttribute(DynamicAttributeType.ReadOnly, this, "MirovikClientAnswerTimeoutMs", mirovikClient && AdvancedSettings);
			dynamicAttributeManager.SetAttribute(DynamicAttributeType.ReadOnly, this, "MirovikClientReconnectIntervalMs", mirovikClient && AdvancedSettings);
			// The destination group depends only on the client type, unlike the other Mirovik
			// entries.
			dynamicAttributeManager.SetAttribute(DynamicAttributeType.ReadOnly, this, "MirovikDestinationGroup", mirovikClient);
		}

		#endregion // Methods

	}

}
