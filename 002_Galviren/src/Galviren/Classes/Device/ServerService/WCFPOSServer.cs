/*
 * Implements the WCF service contract IPOSServer that clients call. Each request is logged with
 * the caller's address, handled inside a lock shared by all calls, and passed on to POSServerBase.
 * A finally block resets the progress display to zero whether the command succeeds or throws.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Web;
using System.Windows.Forms;
using Galviren.Classes.ProcessingData;
using Galviren.Core;

namespace Galviren.Classes.Device.ServerService
{
    /// <summary>
    /// Обработчик комманд, переданных клиентом
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    [ServiceBehavior(AddressFilterMode = AddressFilterMode.Any)]
    public class WCFPOSServer : IPOSServer
    {
        public const string MesssageTag = "|**| ";

        public WCFPOSServer()
        {
        }

        /// <summary>
        /// The lock object comes from ClientStorage under a fixed key, with a factory for the first
        /// call. Requests are serialized only while that key keeps returning the same object.
        /// </summary>
        private static object lockComm
        {
            get { return ClientStorage.GetItem("WCFServer.lockComm", () => new object()); }
        }

        public POSServerAnswer[] SendXml(XmlTask xmlTask)
        {
            // This entry is logged before the lock is taken, so it appears even while the call
            // waits behind another request.
            LogClientRequest("");
            try
            {
                lock (lockComm)
                {
                    LogClientRequest(String.Format(Properties.Resources.MSS_ActionInProgress, GetAddressAsString(), xmlTask != null ? (object)xmlTask.Guid : null));
                    if (xmlTask != null)
                    {
                        // Marks the task as arriving through WCF before it is handed on; a null
                        // task is passed through unchanged.
                        xmlTask.SourceServerType = ListeningServerType.WcfServer;
                    }
                    return POSServerBase.SendXml(xmlTask, null);
                }
            }
            finally
            {
                // Runs after the lock is released, and also when SendXml throws.
                GlobalGalviren.ShowProgress(0);
            }
        }

        public ServerState TestServer()
        {
            return TestServerDevice(null);
        }

        public ServerState TestServerDevice(XmlTask xmlTask)
        {
            LogClientRequest("");
            try
            {
                lock (lockComm)
                {
                    LogClientRequest(String.Format(Properties.Resources.MSS_TestActionInProgress, GetAddressAsString()));
                    return POSServerBase.TestServerDevice(xmlTask);
                }
            }
            finally
            {
                GlobalGalviren.ShowProgress(0);
            }
        }

        public string GetServerAppVersion()
        {
            return Application.ProductVersion;
        }

        private string GetAddressAsString()
        {
            try
            {
                var prop = OperationContext.Current.IncomingMessageProperties[RemoteEndpointMessageProperty.Name] as RemoteEndpointMessageProperty;
                // Mono's net.tcp does not tell the caller's address.
                if (prop == null)
                    return "?";
                return String.Format("{0}:{1}", prop.Address, prop.Port);
            }
            catch (Exception ex)
            {
                GlobalGalviren.HandleException(ex, false);
                return ex.Message;
            }
        }

        private void LogClientRequest(string message)
        {
            try
            {
                // The caller's HTTP host address is prefixed only when an HTTP context exists;
                // otherwise the message is logged as it is.
                if (HttpContext.Current != null && HttpContext.Current.Request != null)
                    message = string.Format("{1}: {0}", message, HttpContext.Current.Request.UserHostAddress);
                GlobalGalviren.ServerManager.LogAction(message);
            }
            catch (Exception ex)
            {
                // Logging errors are handled here and not rethrown, so a logging failure cannot
                // abort the request.
                GlobalGalviren.HandleException(ex, false, message);
            }
        }
    }
}
