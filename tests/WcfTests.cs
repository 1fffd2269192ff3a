using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using DeviceStandIns;
using Galviren;
using Galviren.Classes;
using Galviren.Classes.Config;
using Galviren.Classes.Device.FiskalPRO;
using Galviren.Classes.Device.ServerService;
using Galviren.Classes.ProcessingData;
using Tools.Net.Dns;
using Xunit;

namespace Tests
{
    // One process plays both instances: its TCP/IP server (WCF, net.tcp on 127.0.0.1) runs the fiscal printer FP1, and its
    // POS server client device POS1 forwards to that server as a second instance would.
    public class WcfTests : IDisposable
    {
        readonly string dir = Path.Combine(Path.GetTempPath(), "wcf-" + Guid.NewGuid().ToString("N"));
        readonly ConfigDriver oldConfig = GlobalGalviren.ConfigIsNull ? null : GlobalGalviren.Config;
        readonly DirectoryInfo oldDnsBackup = DnsResolver.PublicResolver.BackupLocation;
        readonly FiskalProStandIn printer;

        public WcfTests() {
            Directory.CreateDirectory(dir);
            DnsResolver.PublicResolver.BackupLocation = new DirectoryInfo(dir);
            printer = new FiskalProStandIn(dir + "/printer.txt");
            // Port 0 asks for any free port, so parallel runs don't collide. Start then reads the
            // chosen port back from printer.Port.
            printer.StartTcp(0);
        }

        public void Dispose() {
            // Runs while this test's config is still set, so its server and POS1 are torn down
            // before the old config comes back. The printer stops after that, and the folder it
            // writes to is deleted last.
            GlobalGalviren.ServerManager.LoadNewConfig(false, false);
            GlobalGalviren.DisposeOutputDevices();   // LoadNewConfig made this test's devices again
            GlobalGalviren.Config = oldConfig;
            DnsResolver.PublicResolver.BackupLocation = oldDnsBackup;
            printer.Stop();
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// The listener is stopped so the server can bind the port; another process could take it
        /// in between.
        /// </summary>
        static int FreePort() {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        // The server listens on serverPort; POS1 connects to serverIp:clientPort (DNS backup on: a name is looked up first).
        OutputDevice Start(int serverPort, int clientPort, string serverIp) {
            GlobalGalviren.Config = new ConfigDriver {
                POSServer = true, POSServerIP = "127.0.0.1", POSServerPort = serverPort, PomServer = false,
                ConfigDevices = new List<ConfigDevice> {
                    new ConfigDevice { DeviceType = DeviceType.FiskalPRO, Active = true, Codes = { "FP1" },
                        ConfigFiskalPRO = new ConfigFiskalPRO { IpAddress = "127.0.0.1", TcpPort = printer.Port } },
                    new ConfigDevice { DeviceType = DeviceType.POSServerClient, Active = true, Codes = { "POS1" },
                        ConfigPOSClient = new POSClientConfig { ClientType = POSClientType.WCFServer, ServerIP = serverIp, DnsBackup = true, ServerPort = clientPort, OpenTimeout2 = 30 } } } };
            GlobalGalviren.ServerManager.LoadNewConfig(false, true);
            // Exactly one WCF server must exist and be listening before POS1 is fetched, or the
            // test fails here instead of in a sale.
            Assert.True(GlobalGalviren.ServerManager.AllServers.OfType<WCFServer>().Single().IsLisening);
            return GlobalGalviren.GetOutputDeviceByCode("POS1", true, null);
        }

        [Fact]
        public void SettingsGrid_TimeoutCanBeEnteredAndCleared() {
            var config = new POSClientConfig();
            var timeout = System.ComponentModel.TypeDescriptor.GetProperties(config)["OpenTimeout2"];
            timeout.SetValue(config, timeout.Converter.ConvertFrom("45"));
            Assert.Equal(45, config.OpenTimeout2);
            // An empty entry must clear the timeout to null, not fail conversion.
            timeout.SetValue(config, timeout.Converter.ConvertFrom(""));
            Assert.Null(config.OpenTimeout2);
        }

        const string Sale = "<blocek kodZariadenia=\"POS1\" doklad=\"PK-7\"><polozka nazov=\"Rožok\" mnozstvo=\"2\" cena=\"0.15\" dph=\"10\" /><hotovost>1</hotovost></blocek>";
        const string Commands = "<blocek kodZariadenia=\"POS1\"><prikaz>UZAVIERKA_X</prikaz><prikaz>OTVOR_ZASUVKU</prikaz><prikaz>POSLEDNE_CISLO_DOKLADU</prikaz></blocek>";

        // The sale takes the file server's way (OutputDevice.SendBill), the commands the way of a task from the network or
        // EmbeddedCash (ServerManager.SendXml).
        [Fact]
        public void SaleAndCommands_RunOnServersDevice_AnswersComeBack() {
            int port = FreePort();
            // Same port on both sides. "localhost" is a name, so with DnsBackup on it is looked up
            // first.
            OutputDevice client = Start(port, port, "localhost");
            Bill bill = Bill.BillFromXml(Sale);
            client.SendBill(bill, out bool ok, ListeningServerType.FileServer);

            Assert.True(ok, bill.ReturnedAnswerCollection.GetString(bill));
            // xUnit builds a new instance per test, so the printer is fresh and the first bill is
            // number 1.
            Assert.Equal(1, printer.LastBillNo);
            Assert.Equal(1, bill.NewBillNo);
            Assert.Equal("1", bill.ReturnedAnswerCollection.Single(x => x.Command == Command.Sale).BillNoStr);
            Assert.Contains("Rožok", File.ReadAllText(dir + "/printer.txt"));

            Bill commands = GlobalGalviren.ServerManager.SendXml(new XmlTask { Xml = Commands });
            Assert.Equal(new[] { Command.XReport, Command.OpenDrawer, Command.GetLastBillNo }, commands.ReturnedAnswerCollection.Select(x => x.Command).ToArray());
            Assert.DoesNotContain(commands.ReturnedAnswerCollection, x => x.IsError);
            // The last answer is POSLEDNE_CISLO_DOKLADU, which must report the sale printed above.
            Assert.Equal(1, commands.ReturnedAnswerCollection.Last().BillNo);
            Assert.Contains("X uzávierka", File.ReadAllText(dir + "/printer.txt"));
            // POS1 sees the server's devices, including itself.
            Assert.Equal(new[] { "FP1", "POS1" }, ((POSServerDevice)client.OutputDriver).ServerDevicesStates.Select(x => x.DeviceCodes.Single()));
        }

        // The device test (as from the menu) connected, then server A restarted: the sale during the outage fails, the next
        // one connects anew.
        [Fact]
        public void ServerRestarted_NextSaleConnectsAnew() {
            int port = FreePort();
            OutputDevice client = Start(port, port, "127.0.0.1");
            WCFServer server = GlobalGalviren.ServerManager.AllServers.OfType<WCFServer>().Single();
            Func<bool> sale = () => { client.SendBill(Bill.BillFromXml(Sale), out bool ok, ListeningServerType.FileServer); return ok; };
            // Connect first, so the restart breaks a connection that is already open.
            Assert.True(client.TestDeviceReady(false, true));
            server.StopLisening();
            Assert.False(sale());
            server.StartLisening();
            Assert.True(sale());
            // The sale during the outage printed nothing, so only one bill exists.
            Assert.Equal(1, printer.LastBillNo);
        }

        [Fact]
        public void ServerNotListening_SaleAndCommandsAnswerItsNotReachable() {
            // Two separate ports: POS1 dials one where no server listens.
            OutputDevice client = Start(FreePort(), FreePort(), "127.0.0.1");
            Bill bill = Bill.BillFromXml(Sale);
            client.SendBill(bill, out bool ok, ListeningServerType.FileServer);
            Bill commands = GlobalGalviren.ServerManager.SendXml(new XmlTask { Xml = Commands });

            Assert.False(ok);
            Assert.Equal(0, printer.LastBillNo);
            Assert.All(bill.ReturnedAnswerCollection.Concat(commands.ReturnedAnswerCollection), x => {
                Assert.True(x.IsError);
                Assert.Contains("Nepodarilo sa pripojiť na server", x.Message);
            });
        }
    }
}
