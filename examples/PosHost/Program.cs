// Example POS host for EmbeddedCash: does what a POS program does through COM, with the .NET events in
// place of the IPOSManager/IPOSManagerProgress sinks. Usage: PosHost <printer-port> [bill.xml]
// (start the printer stand-in first: mono DeviceStandIns.exe printer /tmp/out.txt --tcp <printer-port>)
using System;
using System.IO;
using System.Text;
using System.Threading;
using JalbeTia;

namespace PosHost
{
    static class Program
    {
        const string Bill = "<blocek kodZariadenia=\"TLAC1\" doklad=\"{0}\"><polozka nazov=\"Rozok\" mnozstvo=\"4\" cena=\"0.12\" dph=\"10\" />" +
            "<polozka nazov=\"Mlieko\" mnozstvo=\"2\" cena=\"1.09\" dph=\"10\" /><suma /><hotovost>5.00</hotovost></blocek>";

        static int Main(string[] a)
        {
            string config = "<ConfigDriver><ConfigDevices><ConfigDevice><DeviceType>CashPrinter</DeviceType><Active>true</Active>" +
                "<Codes><string>TLAC1</string></Codes><ConfigCashPrinter><CashPrinterType>EpsonTMT20</CashPrinterType><CommType>TCPIP</CommType><IpAddress>localhost</IpAddress>" +
                $"<TcpPort>{a[0]}</TcpPort></ConfigCashPrinter></ConfigDevice></ConfigDevices></ConfigDriver>";
            string bill = a.Length > 1 ? File.ReadAllText(a[1], Encoding.GetEncoding(1250)) : string.Format(Bill, "PK-1");
            var ec = new EmbeddedCash();
            var answers = new CountdownEvent(2);
            ec.AsyncAnswerEvent += (ident, task, xml) => { Console.WriteLine("AsyncAnswerEvent {0}:\n{1}", ident, xml); answers.Signal(); };
            ec.ProgressStart += (p, t) => Console.WriteLine("ProgressStart {0}% {1}", p, t);
            ec.ProgressStop += (p, t) => Console.WriteLine("ProgressStop {0}% {1}", p, t);
            ec.ProgressValueChanged += (p, t) => Console.WriteLine("ProgressValueChanged {0}% {1}", p, t);
            ec.ProgressInfiniteChanged += i => Console.WriteLine("ProgressInfiniteChanged " + i);
            ec.ProgressLogAdd += l => Console.WriteLine("ProgressLogAdd " + l);
            ec.ReadRequestToClose += () => false;

            ec.SendSync(bill);
            Console.WriteLine("SendSync before Initialize:\n" + ec.Answer);
            ec.CountryCode = 0;
            ec.Initialize(config);
            ec.SendSync(bill);
            Console.WriteLine("SendSync:\n" + ec.Answer);
            ec.SendSync("<blocek><polozka");
            Console.WriteLine("SendSync of a malformed bill:\n{0}\nCashException: {1}", ec.Answer, ec.CashException.Message);
            ec.SendAsync(string.Format(Bill, "PK-2"), true);
            ec.SendAsync(string.Format(Bill, "PK-3"), true);
            answers.Wait(60000);
            Thread.Sleep(1000); // the worker stops its progress after the last answer
            ec.ProgressEventsAreRequested = true; // the host asks for the progress events of TestProgress
            ec.TestProgress();
            Console.WriteLine("Config:\n" + ec.Config(config)); // opens the settings dialog: change, then "Uložiť"
            ec.Dispose();
            return 0;
        }
    }
}
