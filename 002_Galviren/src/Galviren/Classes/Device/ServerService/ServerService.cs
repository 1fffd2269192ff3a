using Galviren.Classes.ProcessingData;
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using Microsoft.AspNet.SignalR.Client;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Galviren.Classes.Device.ServerService
{
    [ComVisible(false)]
    public interface IPOSClientCommunicator
    {
        OutputDevice OutputDevice { get; set; }
        POSServerDevice Driver { get; set; }
        POSServerAnswer[] SendXml(XmlTask xmlTask);
        ServerState TestServer(XmlTask xmlTask);
        bool IsOpen { get; }
        void Dispose();
        void Close();
    }

    public enum ClientState
    {
        None,
        NotFound,
        Online,
        Offline,
        Deaktive,
        Block,
        NotSet
    }

    [System.CodeDom.Compiler.GeneratedCode("System.ServiceModel", "3.0.0.0")]
    [ServiceContract(ConfigurationName = "Galviren.Classes.Device.ServerService.IPOSServer")]
    [ComVisible(false)]
    public interface IPOSServer
    {
        [OperationContract(Action = "http://tempuri.org/IPOSServer/SendXml", ReplyAction = "http://tempuri.org/IPOSServer/SendXmlResponse")]
        POSServerAnswer[] SendXml(XmlTask xmlTask);

        [OperationContract(Action = "http://tempuri.org/IPOSServer/TestServerDevice", ReplyAction = "http://tempuri.org/IPOSServer/TestServerDeviceResponse")]
        ServerState TestServerDevice(XmlTask xmlTask);

        [OperationContract(Action = "http://tempuri.org/IPOSServer/TestServer", ReplyAction = "http://tempuri.org/IPOSServer/TestServerResponse")]
        ServerState TestServer();

        [OperationContract(Action = "http://tempuri.org/IPOSServer/GetServerAppVersion", ReplyAction = "http://tempuri.org/IPOSServer/GetServerAppVersionResponse")]
        String GetServerAppVersion();
    }

    [ServiceContractAttribute(CallbackContract = typeof(IMessagingClientCallback), SessionMode = SessionMode.Allowed)]
    public interface IMessagingClientCallback
    {
        [OperationContract(AsyncPattern = true)]
        IAsyncResult BeginOnReceivePacket(string packetData, AsyncCallback callback, object asyncState);

        void EndOnReceivePacket(IAsyncResult result);
    }

    [ServiceContractAttribute(CallbackContract = typeof(IMessagingClientCallback), SessionMode = SessionMode.Allowed)]
    public interface IMessagingHub
    {
        [OperationContract(AsyncPattern = true)]
        IAsyncResult BeginOnSendPacket(string packetData, AsyncCallback callback, object asyncState);

        string EndOnSendPacket(IAsyncResult result);
    }

    internal interface IMessagingHubTransportLayerProvider
    {
        bool IsListening
        {
            get;
        }

        bool IsConnected
        {
            get;
        }

        bool IsDisconnected
        {
            get;
        }

        void Dispose();
        void Initialize(
            string serverUrl,
            Action<string> onReceivePacket,
            Func<Packet> getRegistrationPacketMethod,
            int? reconnectIntervalMiliseconds
            );

        Task SendPacket(Packet packet);
    }
    
}
