// Device stand-ins for the hosts these machines lack. Usage:
//   mono DeviceStandIns.exe printer <out-file> [--tcp <port>] [--serial <pty-path>] [--no-paper] [--cover-open]
//   mono DeviceStandIns.exe display <out-file> --serial <pty-path>
//   mono DeviceStandIns.exe pegas <out-file> --serial <pty-path> [--inspection] [--no-paper]
//   mono DeviceStandIns.exe elfp <out-file> [--tcp <port>] [--rs232 <pty-path>] [--usb <pty-path>] [--protocol <n>] [--inspection]
//   mono DeviceStandIns.exe fiskalpro <out-file> [--tcp <port>] [--serial <pty-path>] [--bad-xor] [--test-mode] [--delay <ms>]
//   mono DeviceStandIns.exe payterm csob|tb [--busy] [--delay <ms>] [--tcp <port>] [--serial <pty-path>]
//   mono DeviceStandIns.exe euroold <out-file> --serial <pty-path> [--model EuroF200TE|EuroF100T|EuroF2100TE|EuroF500FP|...] [--cash-no <n>]
//   mono DeviceStandIns.exe ft4000 <out-file> --serial <pty-path> [--no-paper] [--test-mode]
//   mono DeviceStandIns.exe euro <out-file> --serial <pty-path> [--model euro150|euro50|euro50mini] [--protocol <1.2>]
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
                    var printer = new PrinterStandIn(args[1]) { PaperOut = Array.IndexOf(args, "--no-paper") > 0, CoverOpen = Array.IndexOf(args, "--cover-open") > 0 };
                    for (int i = 2; i + 1 < args.Length; i++) {
                        if (args[i] == "--tcp") printer.StartTcp(int.Parse(args[i + 1]));
                        if (args[i] == "--serial") printer.StartSerial(args[i + 1]);
                    }
                    break;
                case "payterm":
                    var payTerm = new PayTermStandIn(args[1] == "tb");
                    for (int i = 2; i < args.Length; i++) {
                        if (args[i] == "--busy") payTerm.Busy = true;
                        else if (i + 1 >= args.Length) break;
                        else if (args[i] == "--delay") payTerm.Delay = int.Parse(args[++i]);
                        else if (args[i] == "--tcp") payTerm.StartTcp(int.Parse(args[++i]));
                        else if (args[i] == "--serial") payTerm.StartSerial(args[++i]);
                    }
                    break;
                case "display":
                    var display = new DisplayStandIn(args[1]);
                    if (args.Length > 3 && args[2] == "--serial") display.StartSerial(args[3]);
                    break;
                case "pegas":
                    var pegas = new PegasStandIn(args[1]) { Inspection = Array.IndexOf(args, "--inspection") > 0, PaperOut = Array.IndexOf(args, "--no-paper") > 0 };
                    int serial = Array.IndexOf(args, "--serial");
                    if (serial > 0 && serial + 1 < args.Length) pegas.StartSerial(args[serial + 1]);
                    break;
                case "elfp":
                    var elfp = new ElfpStandIn(args[1]) { Inspection = Array.IndexOf(args, "--inspection") > 0, Log = Console.Out };
                    for (int i = 2; i + 1 < args.Length; i++) {
                        if (args[i] == "--protocol") elfp.Protocol = int.Parse(args[++i]);
                        else if (args[i] == "--tcp") elfp.StartTcp(int.Parse(args[++i]));
                        else if (args[i] == "--rs232") elfp.StartRs232(args[++i]);
                        else if (args[i] == "--usb") elfp.StartUsb(args[++i]);
                    }
                    break;
                case "fiskalpro":
                    var fiskalPro = new FiskalProStandIn(args[1]) { BadXor = Array.IndexOf(args, "--bad-xor") > 0, TestMode = Array.IndexOf(args, "--test-mode") > 0 };
                    for (int i = 2; i + 1 < args.Length; i++) {
                        if (args[i] == "--delay") fiskalPro.Delay = int.Parse(args[++i]);
                        else if (args[i] == "--tcp") fiskalPro.StartTcp(int.Parse(args[++i]));
                        else if (args[i] == "--serial") fiskalPro.StartSerial(args[++i]);
                    }
                    break;
                case "euro":
                    int model = Array.IndexOf(args, "--model"), proto = Array.IndexOf(args, "--protocol"), pty = Array.IndexOf(args, "--serial");
                    var euroText = new EuroTextStandIn(args[1], model > 0 && model + 1 < args.Length ? args[model + 1] : "euro150");
                    if (proto > 0 && proto + 1 < args.Length) euroText.ProtocolVersion = args[proto + 1];
                    if (pty > 0 && pty + 1 < args.Length) euroText.StartSerial(args[pty + 1]);
                    break;
                case "euroold":
                    int oldModel = Array.IndexOf(args, "--model"), cashNo = Array.IndexOf(args, "--cash-no"), oldPty = Array.IndexOf(args, "--serial");
                    var euroOld = new EuroOldStandIn(args[1], oldModel > 0 && oldModel + 1 < args.Length ? args[oldModel + 1] : "EuroF200TE", cashNo > 0 && cashNo + 1 < args.Length ? int.Parse(args[cashNo + 1]) : 1);
                    if (oldPty > 0 && oldPty + 1 < args.Length) euroOld.StartSerial(args[oldPty + 1]);
                    break;
                case "ft4000":
                    var ft4000 = new Ft4000StandIn(args[1]) { PaperOut = Array.IndexOf(args, "--no-paper") > 0, TestMode = Array.IndexOf(args, "--test-mode") > 0 };
                    int ftPty = Array.IndexOf(args, "--serial");
                    if (ftPty > 0 && ftPty + 1 < args.Length) ft4000.StartSerial(args[ftPty + 1]);
                    break;
                default: Console.Error.WriteLine("unknown stand-in " + args[0]); return 2;
            }
            Console.WriteLine(args[0] + " stand-in running");
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
