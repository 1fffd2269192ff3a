// Example Pom hub host: the side where a POS server client device with ClientType PomServer lives. It serves
// the hub PomHub at http://127.0.0.1:<port>/signalr (SignalRHost of stubs/SignalRServer in place of the ASP.NET/Owin
// host) and sends a bill through that device to the Galviren that connects as Pom server with the device's ClientKey
// as its access token. Usage: PomHost <port> <client-key> [bill.xml]   (the bill's device code is POM1)
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using Galviren;
using Galviren.Classes;
using Galviren.Classes.Config;
using Galviren.Classes.Device.ServerService;
using Galviren.Classes.ProcessingData;
using Microsoft.AspNet.SignalR.Hosting;

namespace PomHost
{
    static class Program
    {
        static int Main(string[] a)
        {
            GlobalGalviren.IsDebugMode = true; // the log shows the job-status packets ("Receive status")
            GlobalGalviren.Config = new ConfigDriver {
                ConfigDevices = new List<ConfigDevice> {
                    new ConfigDevice { DeviceType = DeviceType.POSServerClient, Active = true, Codes = { "POM1" },
                        ConfigPOSClient = new POSClientConfig { ClientType = POSClientType.PomServer, ClientKey = a[1] } } } };
            GlobalGalviren.ServerManager.ActionLogged += Console.WriteLine;
            OutputDevice device = GlobalGalviren.GetOutputDeviceByCode("POM1", true, null);
            device.CreateDevice(); // PomHub takes a Pom server only for a device whose client is built
            string bill = a.Length > 2 ? File.ReadAllText(a[2], Encoding.GetEncoding(1250))
                : "<blocek kodZariadenia=\"POM1\" doklad=\"PK-1\" mena=\"EUR\"><polozka nazov=\"Rožok\" mnozstvo=\"2\" cena=\"0.15\" dph=\"10\" /><hotovost>0.30</hotovost></blocek>";

            using (SignalRHost.Start("http://127.0.0.1:" + a[0] + "/"))
            {
                Console.WriteLine("PomHub at http://127.0.0.1:{0}/signalr; waiting up to 30 s for a Pom server with key {1}...", a[0], a[1]);
                var pomClient = (PomClient)device.POSClient.Communicator;
                for (var sw = Stopwatch.StartNew(); !pomClient.IsServerConnected && sw.Elapsed.TotalSeconds < 30;)
                    System.Threading.Thread.Sleep(500);

                Bill answer = GlobalGalviren.ServerManager.SendXml(new XmlTask { Xml = bill });
                foreach (odpoved o in answer.ReturnedAnswerCollection)
                    Console.WriteLine("Answer: {0} {1} {2}", o.Command, o.EventType, o.Message);
                Console.WriteLine("Bill number: {0}", answer.NewBillNo);
                GlobalGalviren.ServerManager.ActionLogged -= Console.WriteLine;
                return answer.ReturnedAnswerCollection.Any(x => x.IsError) ? 1 : 0;
            }
        }
    }
}
