/*
 * Runs a Pom job round trip in one process. The constructor starts an ElfpStandIn on TCP, printing
 * to a temp file, and a SignalRHost on a free loopback port. Configure enables debug mode and
 * installs a Pom server pointing at the hub with the given token, plus fiscal printer EFOX and
 * client POM1 with key shop-1. It then builds the client and starts the servers. Tests send the
 * bill through ServerManager and expect it either printed with bill 1 or refused, depending on
 * whether the token matches the key. Dispose reloads, drops devices and restores the configuration
 * and debug flag before stopping the hub and printer.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using DeviceStandIns;
using Galviren;
using Galviren.Classes;
using Galviren.Classes.Config;
using Galviren.Classes.Device.Elfp;
using Galviren.Classes.Device.ServerService;
using Galviren.Classes.ProcessingData;
using Galviren.Properties;
using Microsoft.AspNet.SignalR.Hosting;
using Xunit;

namespace Tests
{
    // One process is both sides: the Pom hub (SignalRHost on 127.0.0.1) serves the POS server client device POM1 with the
    // key "shop-1", and the PomServer connects to it with the real SignalR client and runs the jobs on the fiscal printer EFOX.
    public class PomTests : IDisposable
    {
        const string Sale = "<blocek kodZariadenia=\"POM1\" doklad=\"PK-9\"><polozka nazov=\"Rožok\" mnozstvo=\"2\" cena=\"0.15\" dph=\"10\" /><hotovost>0.30</hotovost></blocek>";
        /// <summary>
        /// GetTempFileName creates an empty file, so the printer writes into an existing file, and
        /// Dispose deletes it.
        /// </summary>
        readonly string outFile = Path.GetTempFileName();
        readonly ConfigDriver oldConfig = GlobalGalviren.ConfigIsNull ? null : GlobalGalviren.Config;
        readonly bool oldDebug = GlobalGalviren.IsDebugMode;
        readonly ElfpStandIn printer;
        readonly SignalRHost hub;

        public PomTests() {
            printer = new ElfpStandIn(outFile);
            printer.StartTcp(0);
            // Asks the OS for a free loopback port and releases it at once, so the hub can bind
            // that number.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            hub = SignalRHost.Start("http://127.0.0.1:" + port + "/");
        }

        public void Dispose() {
            GlobalGalviren.ServerManager.LoadNewConfig(false, false);
            GlobalGalviren.DisposeOutputDevices();   // LoadNewConfig made this test's devices again
            GlobalGalviren.Config = oldConfig;
            GlobalGalviren.IsDebugMode = oldDebug;
            hub.Dispose();
            printer.Stop();
            File.Delete(outFile);
        }

        PomClient Configure(string accessToken) {
            GlobalGalviren.IsDebugMode = true; // plain http to 127.0.0.1 only in debug mode
            GlobalGalviren.Config = new ConfigDriver {
                PomServer = true, PomServerUrl = hub.Url, PomAccessToken = accessToken,
                ConfigDevices = new List<ConfigDevice> {
                    new ConfigDevice { DeviceType = DeviceType.TelbetecFP, Active = true, Codes = { "EFOX" },
                        ConfigFPTelbetec = new ConfigFPTelbetec { ConnType = ElfpConnType.TCPIP, IpAddress = "127.0.0.1", TcpPort = printer.Port, CheckDateTime = false } },
                    new ConfigDevice { DeviceType = DeviceType.POSServerClient, Active = true, Codes = { "POM1" },
                        ConfigPOSClient = new POSClientConfig { ClientType = POSClientType.PomServer, ClientKey = "shop-1" } } } };
            // Servers are not started by this reload; they start only after POM1's client is built
            // below.
            GlobalGalviren.ServerManager.LoadNewConfig(false, false);
            OutputDevice pom = GlobalGalviren.GetOutputDeviceByCode("POM1", true, null);
            pom.CreateDevice(); // as the hub's host does: PomHub takes a server only for a device whose client is built
            Task.Run(() => GlobalGalviren.ServerManager.StartServer()).Wait(); // PomServer's start is async void: off xunit's context
            // The communicator of a PomServer-type client is a PomClient, whose IsServerConnected
            // the tests poll.
            return (PomClient)pom.POSClient.Communicator;
        }

        static void WaitFor(Func<bool> condition) {
            // Checks every 100 ms for at most 20 seconds and never fails by itself, so callers
            // assert the condition afterwards.
            for (var sw = Stopwatch.StartNew(); !condition() && sw.Elapsed.TotalSeconds < 20;) Thread.Sleep(100);
        }

        [Fact]
        public void Bill_RunOnPomServersPrinter_AnswerWithBillNumberComesBack() {
            PomClient client = Configure("shop-1");
            // Waits until the client reports a connected Pom server, so the bill is not sent
            // before the server has joined the hub.
            WaitFor(() => client.IsServerConnected);
            Bill bill = GlobalGalviren.ServerManager.SendXml(new XmlTask { Xml = Sale });
            Assert.False(bill.ReturnedAnswerCollection.Any(x => x.IsError), string.Join("; ", bill.ReturnedAnswerCollection.Select(x => x.Message)));
            // NewBillNo 1 is the first bill on the freshly started printer, and it must reach the
            // client through the hub.
            Assert.Equal(1, bill.NewBillNo);
            Assert.Contains("Rožok", File.ReadAllText(outFile));
        }

        [Fact]
        public void WrongToken_HubRefusesServer_JobReportsNoServerConnected() {
            // "wrong" differs from the client key "shop-1", so the hub refuses the server.
            PomClient client = Configure("wrong");
            PomServer server = GlobalGalviren.ServerManager.AllServers.OfType<PomServer>().Single();
            WaitFor(() => !server.IsLisening); // the hub's "disconnect" packet stops the servers
            // Asserted again because WaitFor also returns on timeout.
            Assert.False(server.IsLisening);
            Assert.False(client.IsServerConnected);
            Bill bill = GlobalGalviren.ServerManager.SendXml(new XmlTask { Xml = Sale });
            // Exactly one answer must be an error, and its text must be MSS_ServerNotConnected.
            Assert.Equal(Resources.MSS_ServerNotConnected, bill.ReturnedAnswerCollection.Single(x => x.IsError).Message);
        }
    }
}
