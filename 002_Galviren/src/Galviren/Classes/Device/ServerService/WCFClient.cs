using System;
using System.Linq;
using System.ServiceModel;
using System.Xml.Serialization;
using Galviren.Classes.ProcessingData;
using Galviren.Core;
using Galviren.Properties;
using Tools.Net.Dns;

namespace Galviren.Classes.Device.ServerService
{
    [System.Diagnostics.DebuggerStepThrough]
    [System.CodeDom.Compiler.GeneratedCode("System.ServiceModel", "3.0.0.0")]
    [System.Runtime.InteropServices.ComVisible(false)]
    public class WCFClient : System.ServiceModel.ClientBase<IPOSServer>, IPOSClientCommunicator
    {
        private OutputDevice outputDevice;

        public WCFClient()
        {
        }

        public WCFClient(string endpointConfigurationName)
            : base(endpointConfigurationName)
        {
        }

        public WCFClient(string endpointConfigurationName, string remoteAddress)
            : base(endpointConfigurationName, remoteAddress)
        {
        }

        public WCFClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress)
            : base(endpointConfigurationName, remoteAddress)
        {
        }

        public WCFClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress)
            : base(binding, remoteAddress)
        {
        }

        /// <summary>
        /// Výstupné zariadenie
        /// </summary>
        public OutputDevice OutputDevice
        {
            get { return outputDevice; }
            set { outputDevice = value; }
        }

        public POSServerDevice Driver { get; set; }

        /// <summary> 
        ///Vykonanie príkazu v XML 
        /// </summary>
        public POSServerAnswer[] SendXml(XmlTask xmlTask)
        {
            POSServerAnswer[] ret = null;
            try
            {
                ret = Channel.SendXml(xmlTask);
            }
            catch (System.TimeoutException tex)
            {
                MessageException ex = new MessageException(Resources.MSS_TaskTimeoutException, tex);
                GlobalGalviren.RefreshFunction(false);
                this.ThrowEx(ex);
            }

            return ret;
        }



        /// <summary>
        /// Test serveru. 
        /// </summary>
        public ServerState TestServer(Galviren.Classes.ProcessingData.XmlTask xmlTask)
        {
            try
            {
                ServerState ret = null;

                if (this.Driver != null && this.Driver.ServerVersion >= new Version(1, 4, 0, 0))
                {
                    ret = Channel.TestServerDevice(xmlTask);
                }
                else
                {
                    ret = Channel.TestServer();
                }

                return ret;
            }
            catch (System.TimeoutException tex)
            {
                MessageException ex = new MessageException(Resources.MSS_TaskTimeoutException, tex);
                GlobalGalviren.RefreshFunction(false);
                this.ThrowEx(ex);

                return null;
            }
        }

        /// <summary> 
        /// Získanie klienta 
        /// </summary> 
        /// <param name="openImmediate">Či hneď otvorí spojenie: true - Open() <> false - OpenAsync()</param> 
        public static WCFClient GetNewClient(bool openImmediate, POSClientConfig config, OutputDevice outputDevice, POSServerDevice driver)
        {
            if (config == null)
            {
                throw new MessageException(Resources.MSS_ConnectionSetupIssue);
            }

            // Ak je terminálove prihlásenie 
            try
            {
                if (config.TryTSClientIP && System.Windows.Forms.SystemInformation.TerminalServerSession)
                {
                    TSManager.ClientAddress address = null;
                    try
                    {
                        TSManager tsManager = new TSManager();
                        address = tsManager.GetCurrentClientAddress();
                    }
                    catch (Exception ex)
                    {
                        GlobalGalviren.HandleException(ex, false);
                        address = null;
                    }

                    if (address == null || string.IsNullOrEmpty(address.Address))
                    {
                        if (GlobalGalviren.IsDebugMode)
                        {
                            GlobalGalviren.HandleMessage(System.Diagnostics.TraceEventType.Information
                                , string.Format("Nepodarilo sa zistiť adresu TS klienta."));
                        }
                    }
                    else
                    {
                        if (address.Address == config.ServerIP.ToLower())
                        {
                            if (GlobalGalviren.IsDebugMode)
                            {
                                GlobalGalviren.HandleMessage(System.Diagnostics.TraceEventType.Information
                                , string.Format("TS Client má rovnakú adresu ako nastavený server: {0}.", address.Address));
                            }
                        }
                        else
                        {
                            try
                            {
                                POSClientConfig tempConfig = config.Clone() as POSClientConfig;
                                tempConfig.TryTSClientIP = false;

                                if (GlobalGalviren.IsDebugMode)
                                {
                                    GlobalGalviren.HandleMessage(System.Diagnostics.TraceEventType.Information
                                    , string.Format("Začína pokus o spojenia sa cez adresu TS Clienta {0}", address.Address));
                                }

                                tempConfig.ServerIP = address.Address;
                                // Skúsi sa spraviť spojenie na zdrojovú adresu klienta na TS - ak nie je nastavená IP servera,
                                // tak error, pretože nefunguje spojenie, keď je nastavený name na server
                                WCFClient tSClient = GetNewClient(openImmediate, tempConfig, outputDevice, driver, !string.IsNullOrEmpty(config.ServerIP));
                                if (tSClient == null)
                                {
                                    throw new MessageException("", System.Diagnostics.TraceEventType.Warning);
                                }
                                else
                                {
                                    if (GlobalGalviren.IsDebugMode)
                                    {
                                        GlobalGalviren.HandleMessage(System.Diagnostics.TraceEventType.Information
                                        , string.Format("Napojenie cez adresu TS Clienta {0} bolo úspešné.", address.Address));
                                    }

                                    return tSClient;
                                }
                            }
                            catch (Exception ex)
                            {
                                GlobalGalviren.HandleMessage(System.Diagnostics.TraceEventType.Warning,
                                   string.Format(Resources.MSS_TSClientConnectionFailed, address.Address, ex.Message));

                                if (string.IsNullOrEmpty(config.ServerIP))
                                {
                                    throw ex;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                GlobalGalviren.HandleException(ex, false);
            }

            bool addressError = true;
            if (config.DnsBackup)
            {
                // ak sa nepodari volat IP adresu klienta, tak skusim pouzit DNS
                try
                {
                    if (DnsResolver.PublicResolver.ConvertToIPAddress(config.ServerIP) == null)
                    {
                        var ips = DnsResolver.PublicResolver.ResolveDns(config.ServerIP, true, ref addressError);


                        if (ips != null && ips.Count > 0)
                        {
                            if (!string.IsNullOrEmpty(LastConnectedServerHost))
                            {
                                ips = ips.OrderBy(x => (x.ToString() == LastConnectedServerHost) ? 0
                                                       : (x.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork) ? 1
                                                       : (x.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6) ? 2 : 3).ToList();
                            }

                            foreach (var ip in ips)
                            {
                                POSClientConfig tempConfig = config.Clone() as POSClientConfig;
                                tempConfig.ServerIP = ip.ToString();

                                if (addressError)
                                {
                                    GlobalGalviren.HandleMessage(System.Diagnostics.TraceEventType.Warning, 
                                        string.Format(Resources.MSS_AddressLookupProblem, config.ServerIP, tempConfig.ServerIP));
                                }

                                try
                                {
                                    WCFClient wf = GetNewClient(openImmediate, tempConfig, outputDevice, driver, GlobalGalviren.IsDebugMode);
                                    if (wf != null)
                                    {
                                        // Ukladanie posledneho hostu, na ktory sa uspesne napojil
                                        LastConnectedServerHost = ip.ToString();

                                        return wf;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    GlobalGalviren.HandleException(ex, false,
                                        string.Format(Resources.MSS_IPConnectionFailed, ip, ex.Message), addressError ? System.Diagnostics.TraceEventType.Warning : System.Diagnostics.TraceEventType.Information);
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    GlobalGalviren.HandleException(ex, false, string.Format(Resources.MSS_AddressLookupFailed, config.ServerIP, ex.Message), System.Diagnostics.TraceEventType.Error);
                }
            }

            WCFClient wcf = GetNewClient(openImmediate, config, outputDevice, driver, true);
            if (wcf != null)
            {
                LastConnectedServerHost = config.ServerIP;
            }

            return wcf;
        }

        private static string LastConnectedServerHost
        {
            get
            {
                return Galviren.Core.ClientStorage.GetItem<string>("LastConnectedServerHost", () => null);
            }
            set
            {
                Galviren.Core.ClientStorage.SetItem("LastConnectedServerHost", value);
            }
        }

        /// <summary> 
        /// Získanie klienta 
        /// </summary> 
        /// <param name="openImmediate">Či hneď otvorí spojenie: true - Open() <> false - OpenAsync()</param> 
        public static WCFClient GetNewClient(bool openImmediate, POSClientConfig config, OutputDevice outputDevice, POSServerDevice driver, bool doesntWriteExceptions)
        {
            if (config == null)
            {
                throw new MessageException(Resources.MSS_ConnectionSetupIssue);
            }

            try
            {
                NetTcpBinding binding = new NetTcpBinding(SecurityMode.None);
                binding.ReaderQuotas = System.Xml.XmlDictionaryReaderQuotas.Max;
                binding.MaxBufferPoolSize = 2147483647;
                binding.MaxBufferSize = 2147483647;
                binding.MaxReceivedMessageSize = 2147483647;

                if (config != null)
                {
                    binding.OpenTimeout = new TimeSpan(0, 0, config.OpenTimeout2 ?? 5);
                    binding.CloseTimeout = new TimeSpan(0, 0, config.CloseTimeout2 ?? 5);

                    binding.ReceiveTimeout = new TimeSpan(0, 0, config.ReceiveTimeout2 ?? 300);
                    binding.SendTimeout = new TimeSpan(0, 0, config.SendTimeout2 ?? 120);
                }
                else
                {
                    binding.OpenTimeout = new TimeSpan(0, 0, 5);
                    binding.CloseTimeout = new TimeSpan(0, 0, 5);
                    binding.ReceiveTimeout = new TimeSpan(0, 0, 300);
                    binding.SendTimeout = new TimeSpan(0, 0, 120);
                }                

                EndpointAddress endpoint = new EndpointAddress(config.ServerUrl);

                WCFClient wcf = new WCFClient(binding, endpoint);
                wcf.OutputDevice = outputDevice;
                wcf.Driver = driver;

                bool useAsyncConnect = false;
                if (openImmediate) 
                {
                    if (useAsyncConnect)
                    {
                        wcf.Open();
                    }
                    else
                    {
                        // Testovacie číslo
                        wcf.LastConnectTestResult = null;
                        int testNo = wcf.TestNoCounter++;

                        System.Threading.Thread openConnectThread = new System.Threading.Thread(new System.Threading.ParameterizedThreadStart(wcf.AsyncOpenConnection));
                        openConnectThread.CurrentUICulture = System.Threading.Thread.CurrentThread.CurrentUICulture;
                        openConnectThread.IsBackground = true;

                        ConnectTestResult connectTestResult = new ConnectTestResult()
                                                              {
                                                                  Connected = false,
                                                                  Exception = null,
                                                                  TestedClient = wcf,
                                                                  TestNo = testNo
                                                              };
                        openConnectThread.Start(connectTestResult);

                        openConnectThread.Join(new TimeSpan(0, 0, config != null ? config.OpenTimeout2 ?? 5 : 5));
                        try
                        {
                            openConnectThread.Abort();
                        }
                        catch (Exception ex)
                        {
                            if (!doesntWriteExceptions)
                            {
                                GlobalGalviren.HandleException(outputDevice, ex);
                            }
                        }

                        if (wcf.LastConnectTestResult == null || !wcf.LastConnectTestResult.Connected)
                        {
                            if (wcf.LastConnectTestResult == null)
                            {
                                throw new MessageException(string.Format(
                                                                   Resources.MSS_ConnectionFailed5, config != null ? config.OpenTimeout2 ?? 5 : 5, config.ServerIP),
                                                           System.Diagnostics.TraceEventType.Error, true);
                            }
                            else
                            {
                                throw wcf.LastConnectTestResult.Exception;
                            }
                        }
                    }
                }

                return wcf;
            }
            catch (Exception ex)
            {
                string outErrorMessage = string.Format(Resources.MSS_ConnectionFailed2, config.ServerIP);

                if (!doesntWriteExceptions)
                {
                    GlobalGalviren.HandleException(outputDevice, ex);

                    outputDevice.DeviceState.SetState(
                        outErrorMessage, System.Diagnostics.TraceEventType.Error, false, false);

                    GlobalGalviren.RefreshFunction(false);
                    GlobalGalviren.GalvirenNotifyIcon.ShowBalloonTip(outErrorMessage, System.Windows.Forms.ToolTipIcon.Warning, true);
                }

                throw new MessageException(outErrorMessage, System.Diagnostics.TraceEventType.Error, ex);
            }
        }

        private ConnectTestResult LastConnectTestResult
        {
            get { return lastConnectTestResult; }
            set { lastConnectTestResult = value; }
        }


        [System.Runtime.InteropServices.ComVisible(false)]
        private class ConnectTestResult
        {
            public int TestNo { get; set; }
            public Exception Exception { get; set; }
            public bool Connected { get; set; }
            public WCFClient TestedClient { get; set; }
        }

        private ConnectTestResult lastConnectTestResult;
        private int testNoCounter;

        public int TestNoCounter
        {
            get { return testNoCounter; }
            set { testNoCounter = value; }
        }

        private void AsyncOpenConnection(object /* ConnectTestResult*/ connectTestResultObj)
        {
            ConnectTestResult ctr = connectTestResultObj as ConnectTestResult;
            try
            {
                ctr.TestedClient.Open();
                ctr.Connected = true;
            }
            catch (Exception ex)
            {
                ctr.Connected = false;
                ctr.Exception = ex;

                return;
            }
            finally
            {
                LastConnectTestResult = ctr;
            }
        }

        public void Dispose()
        {
            this.Close();
        }

        public bool IsOpen
        {
            get
            {
                return this.State != CommunicationState.Faulted
                    && this.State != CommunicationState.Closed
                    && this.State != CommunicationState.Closing;
            }
        }

        internal void ThrowEx(Exception ex)
        {
            if (ex != null && ex.Message.IndexOf("|**| ") >= 0)
            {
                ex = new Exception(ex.Message.Substring(ex.Message.IndexOf("|**| ") + "|**| ".Length
                    , ex.Message.IndexOf("|**| ", ex.Message.IndexOf("|**| ") + "|**| ".Length) - ex.Message.IndexOf("|**| ") - "|**| ".Length), ex);
            }


            try
            {
                GlobalGalviren.HandleException(OutputDevice, ex);
            }
            catch (Exception)
            {
            }

            throw ex;
        }
    }
}
