// Example POS host for TorneLio.Cash: does what a POS program does through COM to program a TorneLio register.
// Usage: TorneLioHost <port> <speed> <register type> <job> [file]   (register 1, 2 price and 3 quantity decimals;
// progress goes to stderr, so the output of plu-read can be compared with the file that plu-send took)
//   jobs: test, plu-send <file>, plu-read, sales-read, sales-clear (prints the PLU report), dph-read, dpt-send <file>, units <file>
// Files (UTF-8, one record a line, fields separated by ';'): PLUs "number;name;price;VAT %;barcode;stock",
// departments "number;name;VAT %", units one line of up to 8 names "ks;kg;l;bal".
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using TorneLio;

namespace TorneLioHost
{
    static class Program
    {
        static int Main(string[] a)
        {
            var f = a.Length > 4 ? File.ReadAllLines(a[4]).Where(l => l.Trim() != "").Select(l => l.Split(';')).ToList() : null;
            var cash = new Cash();
            Cash.ProgressEvent += (i, count, text) => { Console.Error.WriteLine("Progress {0}/{1} {2}", i, count, text); return false; };
            try
            {
                cash.Initialize(int.Parse(a[0]), int.Parse(a[1]), (CashType)Enum.Parse(typeof(CashType), a[2]), 1, 2, 3);
                switch (a[3])
                {
                    case "test":
                        Console.WriteLine("TestCommunication: " + cash.TestCommunication());
                        break;
                    case "plu-send":
                        foreach (var x in f)
                        {
                            var plu = cash.CreatePLU();
                            plu.PluNumber = int.Parse(x[0]); plu.Name = x[1]; plu.Price = D(x[2]); plu.DPH = D(x[3]); plu.BarCode = x[4]; plu.Quantity = D(x[5]);
                            cash.AddPLU(plu);
                        }
                        cash.SendPLUs();
                        Console.WriteLine("{0} PLUs sent", f.Count);
                        break;
                    case "plu-read":
                        cash.ReadPLUs(true);
                        foreach (var p in cash.PLUs.Where(p => p.Name != ""))   // the register's empty PLU places are left out
                            Console.WriteLine(string.Join(";", p.PluNumber, p.Name, p.Price.ToString("0.00", CultureInfo.InvariantCulture), N(p.DPH), p.BarCode, N(p.Quantity)));
                        break;
                    case "sales-read":
                        cash.ReadSaledPLUs();
                        cash.PLUs.ForEach(p => Console.WriteLine(string.Join(";", p.PluNumber, p.Name, N(p.TotalQuantity), N(p.TotalSum))));
                        break;
                    case "sales-clear":
                        cash.DeleteSaledPLUs(true);
                        Console.WriteLine("Sales cleared");
                        break;
                    case "dph-read":
                        cash.ReadDPHs();
                        cash.DPHs.ForEach(d => Console.WriteLine("{0};{1};{2}", d.DphIndex, d.Name, N(d.DphVal)));
                        break;
                    case "dpt-send":
                        foreach (var x in f)
                        {
                            var dpt = cash.CreateDPT();
                            dpt.DPTNumber = int.Parse(x[0]); dpt.Name = x[1]; dpt.DPH = D(x[2]);
                            cash.AddDPT(dpt);
                        }
                        cash.SendDPTs();
                        Console.WriteLine("{0} departments sent", f.Count);
                        break;
                    case "units":
                        var u = f[0].Concat(Enumerable.Repeat("", 8)).ToArray();
                        cash.SendUnitItems(u[0], u[1], u[2], u[3], u[4], u[5], u[6], u[7]);
                        Console.WriteLine("Units sent: " + string.Join(";", u.Take(8)));
                        break;
                    default:
                        Console.WriteLine("Unknown job " + a[3]);
                        return 2;
                }
                return 0;
            }
            catch (CashException e)
            {
                Console.WriteLine("Refused: " + e.Message);
                return 1;
            }
            finally
            {
                cash.Dispose();
            }
        }

        static decimal D(string s) => decimal.Parse(s.Replace(',', '.'), CultureInfo.InvariantCulture);

        static string N(decimal d) => d.ToString("0.###", CultureInfo.InvariantCulture);
    }
}
