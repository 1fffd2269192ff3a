/*
 * Finds another running copy of the current executable and brings a process's main window forward
 * through user32. GetEqualProcess picks candidates by process name. Where /proc exists, it instead
 * picks them by the runtime's module name and keeps those whose command line names this program. A
 * caller can pass the process it finds to FocusRunningProcess.
 */
using System;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Tools.Sys
{
    public class ProsessService
    {
        /// <summary>
        /// Show state passed to ShowWindow to show the window in its normal size and position.
        /// </summary>
        const int WS_SHOWNORMAL = 1;

        [DllImport("User32.dll")]
        static extern bool ShowWindow(IntPtr hWnd, int state);

        [DllImport("User32.dll")]
        static extern bool SetForegroundWindow(IntPtr hWnd);

        public static Process GetEqualProcess(Process currentProcess)
        {
            if (currentProcess == null)
                return null;

            // Under Mono other copies are listed under the runtime's name; their command line names the exe.
            Process[] processes = File.Exists("/proc/self/cmdline")
                ? Process.GetProcessesByName(Path.GetFileName(currentProcess.MainModule.FileName)).Where(RunsThisExe).ToArray()
                : Process.GetProcessesByName(currentProcess.ProcessName);
            foreach (Process p in processes)
            {
                try
                {
                    // Excludes the current process itself and requires the same full module path,
                    // so a copy started from another folder does not count.
                    if (p.Id != currentProcess.Id && p.MainModule.FileName == currentProcess.MainModule.FileName)
                    {
                        return p;
                    }
                }
                catch (Win32Exception)
                {
                    // The module of a process owned by another user or session cannot be read; skip it.
                }
            }
            return null;
        }

        private static bool RunsThisExe(Process process)
        {
            // Skips the first command-line argument, which is the runtime. Any later argument
            // matches when its file name equals the entry assembly's. If the process ends before
            // its file is read, the IOException counts as no match.
            try { return File.ReadAllText("/proc/" + process.Id + "/cmdline").Split('\0').Skip(1).Any(x => Path.GetFileName(x) == Path.GetFileName(Assembly.GetEntryAssembly().Location)); }
            catch (IOException) { return false; }
        }

        public static bool FocusRunningProcess(Process process)
        {
            if (process == null)
                return false;

            try
            {
                ShowWindow(process.MainWindowHandle, WS_SHOWNORMAL);
                SetForegroundWindow(process.MainWindowHandle);
            }
            catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException) { return false; } // no user32 (Mono on Linux)
            // True only means the calls were made; their return values are not checked.
            return true;
        }
    }
}
