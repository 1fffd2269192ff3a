/*
 * Hands a finished byte buffer to the operating system's print queue without changing it.
 * SendBytesToPrinter picks the route from the directory separator: a backslash separator goes
 * through the winspool API, and any other platform pipes the bytes into the CUPS lp command. Each
 * failure either route detects is raised as a MessageException that names the printer. No result
 * is returned, so a caller learns of success only because no exception was thrown.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;

namespace Galviren.Classes.Device.CashPrinter
{
    /// <summary>
    /// Odovzdá surové bajty tlačovému spooleru: na Windows cez winspool (typ dát RAW),
    /// inak príkazom "lp -d tlačiareň -o raw" (CUPS).
    /// </summary>
    [ComVisible(false)]
    public static class RawPrinterHelper
    {
        public static void SendBytesToPrinter(string printerName, List<byte> bytes)
        {
            // A backslash directory separator is taken to mean Windows; either way the list is
            // copied to an array, because both routes write from a byte array.
            if (Path.DirectorySeparatorChar == '\\')
                SendWinspool(printerName, bytes.ToArray());
            else
                SendLp(printerName, bytes.ToArray());
        }

        static void SendLp(string printerName, byte[] data)
        {
            // The printer name is quoted, with any embedded double quotes backslash-escaped, and
            // -o raw asks CUPS to pass the bytes through without filtering them.
            var psi = new ProcessStartInfo("lp", "-d \"" + printerName.Replace("\"", "\\\"") + "\" -o raw")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            Process lp;
            // If the process cannot be started at all, for example because lp is not installed,
            // the error is rethrown as a MessageException that wraps the original.
            try { lp = Process.Start(psi); }
            catch (Exception ex) { throw new MessageException("Tlač na tlačiareň '" + printerName + "' nie je možná: príkaz lp (CUPS) nie je k dispozícii.", ex); }
            using (lp)
            {
                lp.StandardInput.BaseStream.Write(data, 0, data.Length);
                // Closing standard input signals the end of the data; lp would otherwise keep
                // waiting for more input and never exit.
                lp.StandardInput.Close();
                // Output is read and discarded, while the error text is kept for the exception
                // message in case lp exits with a non-zero code.
                lp.StandardOutput.ReadToEnd();
                string error = lp.StandardError.ReadToEnd();
                lp.WaitForExit();
                if (lp.ExitCode != 0)
                    throw new MessageException(string.Format("Tlač na tlačiareň '{0}' zlyhala: {1}", printerName, error.Trim()));
            }
        }

        #region winspool
        /// <summary>
        /// Mirrors the Win32 DOC_INFO_1 structure with sequential layout and Unicode strings; a
        /// null output file sends the job to the printer, and the RAW data type has the spooler
        /// pass the bytes on unchanged.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        class DOCINFO
        {
            public string pDocName = "Galviren";
            public string pOutputFile = null;
            public string pDataType = "RAW";
        }

        /// <summary>
        /// Unicode winspool entry points; SetLastError lets Marshal.GetLastWin32Error report the
        /// code of the call that failed.
        /// </summary>
        [DllImport("winspool.drv", CharSet = CharSet.Unicode, SetLastError = true)] static extern bool OpenPrinter(string name, out IntPtr printer, IntPtr defaults);
        [DllImport("winspool.drv", SetLastError = true)] static extern bool ClosePrinter(IntPtr printer);
        [DllImport("winspool.drv", CharSet = CharSet.Unicode, SetLastError = true)] static extern bool StartDocPrinter(IntPtr printer, int level, [In] DOCINFO docInfo);
        [DllImport("winspool.drv", SetLastError = true)] static extern bool EndDocPrinter(IntPtr printer);
        [DllImport("winspool.drv", SetLastError = true)] static extern bool StartPagePrinter(IntPtr printer);
        [DllImport("winspool.drv", SetLastError = true)] static extern bool EndPagePrinter(IntPtr printer);
        [DllImport("winspool.drv", SetLastError = true)] static extern bool WritePrinter(IntPtr printer, byte[] data, int count, out int written);

        static void SendWinspool(string printerName, byte[] data)
        {
            IntPtr printer;
            if (!OpenPrinter(printerName, out printer, IntPtr.Zero))
                throw new MessageException(string.Format("Tlačiareň '{0}' sa nepodarilo otvoriť (chyba {1}).", printerName, Marshal.GetLastWin32Error()));
            try
            {
                int written = 0;
                // Level 1 selects the DOC_INFO_1 layout that DOCINFO mirrors.
                bool ok = StartDocPrinter(printer, 1, new DOCINFO());
                if (ok)
                {
                    // The data is written only if the page opened; page and document are ended
                    // whenever the document started, whatever the write returned.
                    ok = StartPagePrinter(printer) && WritePrinter(printer, data, data.Length, out written);
                    EndPagePrinter(printer);
                    EndDocPrinter(printer);
                }
                // A partial write also counts as a failure, for example 120 of 128 bytes written.
                if (!ok || written != data.Length)
                    throw new MessageException(string.Format("Tlač na tlačiareň '{0}' zlyhala (chyba {1}).", printerName, Marshal.GetLastWin32Error()));
            }
            finally
            {
                // The handle is released here on every path once OpenPrinter has succeeded.
                ClosePrinter(printer);
            }
        }
        #endregion
    }
}
