// Device stand-ins for the hosts these machines lack. Usage:
//   mono DeviceStandIns.exe printer <out-file> [--tcp <port>] [--serial <pty-path>]
using System;
using System.Threading;

namespace DeviceStandIns
{
    static class Program
    {
        static int Main(string[] args) {
            if (args.Length < 2) { Console.Error.WriteLine("usage: DeviceStandIns printer <out-file> [--tcp <port>] [--serial <pty>]"); return 2; }
            switch (args[0]) {
                case "printer":
                    var printer = new PrinterStandIn(args[1]);
                    for (int i = 2; i + 1 < args.Length; i += 2) {
                        if (args[i] == "--tcp") printer.StartTcp(int.Parse(args[i + 1]));
                        if (args[i] == "--serial") printer.StartSerial(args[i + 1]);
                    }
                    break;
                default: Console.Error.WriteLine("unknown stand-in " + args[0]); return 2;
            }
            Console.WriteLine(args[0] + " stand-in running");
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
