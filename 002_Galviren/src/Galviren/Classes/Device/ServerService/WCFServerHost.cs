/*
 * Hosts the WCFPOSServer service at a URL whose scheme picks the binding: net.tcp, http or
 * net.pipe. A single host reference is kept in ClientStorage under a fixed key. Start creates or
 * reopens that host for the configured URL and replaces it when the URL has changed; Stop and
 * DestroyService close it and drop the reference. The constructor also turns on exception details
 * in faults and can open the host at once, turning a busy port into a MessageException that names
 * the host and port.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Description;
using Galviren.Core;

namespace Galviren.Classes.Device.ServerService
{
    /// <summary>
    /// Класс содержит логику управления объектом WCF
    /// для установления логики работы с объектом слушателя, который в свою очередь работает в 
    /// отдельном порту ОС и слушает запросы с клиента на сервер. 
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class WCFServerHost : ServiceHost
    {
        public const string POSServerURLDefault = "net.tcp://localhost:21209/lorviTo/POSServer";
        public const string POSServerDefaultIP = "localhost";
        public const int POSServerDefaultPort = 21209;

        private string initAddress = "";

        public WCFServerHost(string endPointAddress, bool openImmediate)
            : base(
                typeof (WCFPOSServer),
                new[] {new Uri(String.IsNullOrEmpty(endPointAddress) ? POSServerURLDefault : endPointAddress)})
        {
            if (String.IsNullOrEmpty(endPointAddress))
            {
                endPointAddress = POSServerURLDefault;
            }

            InitAddress = endPointAddress;

            var _url = new Uri(endPointAddress);

            // The scheme is matched by prefix, so "http" also covers https addresses, which get a
            // default WSHttpBinding.
            if (endPointAddress.StartsWith("net.tcp"))
            {
                // No transport or message security is used. Reader quotas and buffer sizes are
                // raised to their maximums so that large XML tasks are not rejected by size
                // limits.
                NetTcpBinding binding = new NetTcpBinding(SecurityMode.None);
                binding.ReaderQuotas = System.Xml.XmlDictionaryReaderQuotas.Max;
                binding.MaxBufferPoolSize = int.MaxValue;
                binding.MaxBufferSize = int.MaxValue;
                binding.MaxReceivedMessageSize = int.MaxValue;

                AddServiceEndpoint(typeof (IPOSServer), binding, _url);
            } else if (endPointAddress.StartsWith("http"))
            {
                AddServiceEndpoint(typeof(IPOSServer), new WSHttpBinding(), _url);
            } else if (endPointAddress.StartsWith("net.pipe"))
            {
                AddServiceEndpoint(typeof(IPOSServer), new NetNamedPipeBinding(), _url);
            } else
            {
                throw new MessageException(Properties.Resources.MSS_AddressFormatInvalid);
            }

            var metaBehavior = new ServiceMetadataBehavior
            {
                HttpGetEnabled = false
            };

            Description.Behaviors.Add(metaBehavior);

            // A debug behavior may already exist from configuration, so it is reused and switched
            // on rather than added again; the behavior collection allows only one entry per type.
            var debugBehavior = Description.Behaviors.Find<ServiceDebugBehavior>();
            if (debugBehavior == null)
            {
                Description.Behaviors.Add(new ServiceDebugBehavior { IncludeExceptionDetailInFaults = true });
            }
            else if (!debugBehavior.IncludeExceptionDetailInFaults)
            {
                debugBehavior.IncludeExceptionDetailInFaults = true;
            }

            try
            {
                // When openImmediate is false, the caller must call Open later, as Start does for
                // a stored host.
                if (openImmediate)
                {
                    Open();
                }
            }
            catch (AddressAlreadyInUseException)
            {
                // Only a busy address is translated here; other open failures propagate unchanged.
                throw new MessageException(string.Format(Properties.Resources.MSS_PortNotFree, _url.Host, _url.Port));
            }
        }

        public string InitAddress
        {
            get { return initAddress; }
            set { initAddress = value; }
        }

        private static WCFServerHost POSService
        {
            // The factory returns null, so the getter yields null until Start stores a host.
            get { return ClientStorage.GetItem<WCFServerHost>("WCFServer.POSService", () => null); }
            set { ClientStorage.SetItem("WCFServer.POSService", value); }
        }

        internal static void Start()
        {
            Start(GlobalGalviren.Config.POSServerUrl.ToString());
        }

        private static void Start(string posServerUrl)
        {
            // A host's base address is fixed at construction, so a host bound to a different URL
            // is closed and discarded, and the next check creates a new one.
            if (POSService != null && POSService.InitAddress != posServerUrl)
            {
                DestroyService();
            }

            // A new host is opened immediately. A stored host already Opened or Opening is left
            // alone; in any other state it is opened again.
            if (POSService == null)
            {
                POSService = new WCFServerHost(posServerUrl, true);
            }
            else if (POSService.State != CommunicationState.Opened && POSService.State != CommunicationState.Opening)
            {
                POSService.Open();
            }
        }

        internal static void Stop()
        {
            if (POSService != null)
            {
                DestroyService();
            }
        }

        public static bool IsLisening
        {
            // Opening counts as listening, matching the state checks in Start and DestroyService.
            get { return POSService != null && (POSService.State == CommunicationState.Opened || POSService.State == CommunicationState.Opening); }
        }

        internal static void DestroyService()
        {
            try
            {
                // Close the ServiceHost.
                if (POSService != null)
                {
                    // Close is called only in the Opened or Opening state; in any other state the
                    // reference is dropped without closing.
                    if (POSService.State == CommunicationState.Opened ||
                        POSService.State == CommunicationState.Opening)
                    {
                        POSService.Close();
                    }
                    POSService = null;
                }
            }
            catch (Exception ex)
            {
                // Errors while closing go to the global handler instead of being thrown, so Stop
                // and Dispose do not throw from here.
                GlobalGalviren.HandleException(ex, true);
            }
        }

        public static Uri GetUrlAddress(string serverIp, int port)
        {
            var builder = new UriBuilder(Uri.UriSchemeNetTcp, serverIp, port, "/lorviTo/POSServer");
            return builder.Uri;
        }
    }
}
