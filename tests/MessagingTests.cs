/*
 * Runs both ends of the messaging path in one process. The constructor starts a PrinterStandIn on
 * a TCP port and a RelayStandIn on a free loopback port. Configure installs a configuration in
 * which the messaging server serves group shop1 with printer TLAC1, while client POS1 sends to a
 * chosen group through the same relay. LoadNewConfig(false, true) then starts the servers. Dispose
 * reloads with (false, false), drops the devices that reload recreated and restores the old
 * configuration before it stops the relay and the printer. The last test feeds a packet to
 * MessagingServerHub directly, with no relay involved.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using DeviceStandIns;
using Galviren;
using Galviren.Classes;
using Galviren.Classes.Config;
using Galviren.Classes.Device.CashPrinter;
using Galviren.Classes.Device.ServerService;
using Galviren.Classes.ProcessingData;
using Galviren.Properties;
using MirovikRelay;
using Xunit;

namespace Tests
{
    // One process is both sides: the cloud (messaging) server serves group "shop1" with the receipt printer TLAC1,
    // and the POS server client device POS1 (ClientType MirovikServer) sends its jobs to a group through the relay.
    public class MessagingTests : IDisposable
    {
        readonly string dir = Path.Combine(Path.GetTempPath(), "mss-" + Guid.NewGuid().ToString("N"));
        readonly ConfigDriver oldConfig = GlobalGalviren.ConfigIsNull ? null : GlobalGalviren.Config;
        readonly PrinterStandIn printer;
        readonly RelayStandIn relay = new RelayStandIn();

        public MessagingTests() {
            Directory.CreateDirectory(dir);
            printer = new PrinterStandIn(dir + "/printer.txt");
            printer.StartTcp(0);
            // Binding to port 0 makes the OS hand out a free port. The listener is stopped at once
            // so the relay can bind that same number.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            relay.Start(port);
        }

        public void Dispose() {
            GlobalGalviren.ServerManager.LoadNewConfig(false, false);
            GlobalGalviren.DisposeOutputDevices();   // LoadNewConfig made this test's devices again
            GlobalGalviren.Config = oldConfig ?? new ConfigDriver(); // not null: the hubs still closing read it
            relay.Stop();
            printer.Stop();
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// Both the server side and the client point at relay.Url. Only clientGroup varies, so a
        /// test can aim POS1 at the served group or at one nobody serves.
        /// </summary>
        OutputDevice Configure(string clientGroup) {
            GlobalGalviren.Config = new ConfigDriver {
                MirovikServer = true, MirovikServerUrl = relay.Url, MirovikDestinationGroup = "shop1",
                ConfigDevices = new List<ConfigDevice> {
                    new ConfigDevice { DeviceType = DeviceType.CashPrinter, Active = true, Codes = { "TLAC1" },
                        ConfigCashPrinter = new CashPrinterConfig { CommType = CashPrinterCommType.TCPIP, IpAddress = "127.0.0.1", TcpPort = printer.Port } },
                    new ConfigDevice { DeviceType = DeviceType.POSServerClient, Active = true, Codes = { "POS1" },
                        ConfigPOSClient = new POSClientConfig { ClientType = POSClientType.MirovikServer, MirovikServerUrl = relay.Url, MirovikDestinationGroup = clientGroup } } } };
            GlobalGalviren.ServerManager.LoadNewConfig(false, true);
            // Fails early if the messaging server did not come up, so later failures cannot be
            // blamed on a server that never listened.
            Assert.True(GlobalGalviren.ServerManager.AllServers.OfType<MessagingServer>().Single().IsLisening);
            // Looks up POS1 among the loaded devices. CreateDevice builds its driver, which the
            // tests then cast to POSServerDevice to reach POSClient and the reported device
            // states.
            OutputDevice client = GlobalGalviren.GetOutputDeviceByCode("POS1", true, null);
            client.CreateDevice();
            return client;
        }

        [Fact]
        public void Bill_ForwardedThroughRelay_PrintedAndAnswered() {
            OutputDevice client = Configure("shop1");
            Bill bill = Bill.BillFromXml("<blocek kodZariadenia=\"POS1\" doklad=\"PK-8\" mena=\"EUR\"><polozka nazov=\"Chlieb\" mnozstvo=\"1\" cena=\"1.20\" dph=\"10\" /><hotovost>2</hotovost></blocek>");
            // ok reports whether the bill went through. On failure every answer message is joined
            // into the assertion text, which shows what the server said.
            client.SendBill(bill, out bool ok, ListeningServerType.FileServer);
            Assert.True(ok, string.Join("; ", bill.ReturnedAnswerCollection.Select(x => x.Message)));
            Assert.Contains("Chlieb", File.ReadAllText(dir + "/printer.txt"));
            // The device list the server reported back must be TLAC1 then POS1, in that order,
            // each with exactly one code.
            Assert.Equal(new[] { "TLAC1", "POS1" }, ((POSServerDevice)client.OutputDriver).ServerDevicesStates.Select(x => x.DeviceCodes.Single()));
        }

        [Fact]
        public void ErrorOnServer_ReachesClientAsError() {
            OutputDevice client = Configure("shop1");
            var sw = Stopwatch.StartNew();
            // The server cannot read the task it is to test the device for: its error comes back as an exception packet.
            var ex = Assert.ThrowsAny<Exception>(() => ((POSServerDevice)client.OutputDriver).POSClient.SendXml(new XmlTask { Xml = "<blocek", Command = Command.None }, false, true));
            Assert.Contains("XML", ex.Message);
            // The bound shows that the error came back as a packet rather than after the client
            // gave up waiting.
            Assert.True(sw.Elapsed.TotalSeconds < 10);
        }

        [Fact]
        public void GroupWithoutServer_ReportedWithinWait() {
            // Nobody serves group "nobody", so the relay has no registered client to hand the job
            // to.
            OutputDevice client = Configure("nobody");
            var sw = Stopwatch.StartNew();
            Bill bill = GlobalGalviren.ServerManager.SendXml(new XmlTask { Xml = "<blocek kodZariadenia=\"POS1\"><prikaz>OTVOR_ZASUVKU</prikaz></blocek>" });
            // The single answer must carry the resource text
            // MSS_ConnectionFailedClientNotRegistered.
            Assert.Equal(Resources.MSS_ConnectionFailedClientNotRegistered, bill.ReturnedAnswerCollection.Single().Message);
            Assert.True(sw.Elapsed.TotalSeconds < 10);
        }

        [Fact]
        public void FirstPacketWithoutThisClientsState_ItsAnswerStillTaken() {
            // A hub for group pos-a with no connection at all; the test calls only its private
            // ReceivePacket(string).
            var hub = new MessagingServerHub("pos-a");
            GalvirenJob answer = null;
            hub.ReceiveAnswerEvent += (p, job, ex) => answer = job;
            // The packet's ServerState is from "relay" rather than from this client, which is the
            // first-packet case the test name describes. The answer must still reach
            // ReceiveAnswerEvent.
            var packet = new Packet { CommandText = "answer", DestinationGroups = new List<string> { "pos-a" }, ServerState = new ServerStateData { ServerName = "relay" } };
            // The job is serialized to Base64 with Encoding.Default under the key "answer", the
            // same as CommandText.
            packet.Data["answer"] = new GalvirenJob { TaskGuid = "t1" }.SerializeToBase64(Encoding.Default);
            // as the transport hands on a packet the relay sent
            typeof(MessagingServerHub).GetMethod("ReceivePacket", BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(string) }, null)
                .Invoke(hub, new object[] { packet.Serialize() });
            // The null-conditional turns a missing event into a plain assertion failure instead of
            // a NullReferenceException.
            Assert.Equal("t1", answer?.TaskGuid);
        }
    }
}
