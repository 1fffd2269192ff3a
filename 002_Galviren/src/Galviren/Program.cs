using System;
using System.Linq;
using Galviren.Core;

namespace Galviren
{
    static class Program
    {
        /// <summary>
        /// Galviren.exe [-min] [-debug] [-update] [-noupdate] [-cz]; without -cz the country is SK.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            // Without a handler Mono ends the message loop on an exception thrown in an event handler.
            System.Windows.Forms.Application.ThreadException += (s, e) => Classes.GlobalGalviren.HandleException(e.Exception, true);
            ApplicationStartup.StartApplication(args, args.Any(x => x.ToLower() == "-cz") ? CountryCode.CZ : CountryCode.SK);
        }
    }
}
