/*
 * Starts the Windows Forms application, or brings an already running copy to the front.
 * StartApplication first sets the country and UI culture, then reads the command-line switches and
 * asks RunningInstance for a matching process. It creates and runs the frmFrontManager main form
 * only when no such process is found or when -update is given; otherwise HandleRunningInstance
 * restores and activates the other process's main window. Exceptions raised anywhere in startup go
 * to GlobalGalviren.HandleException.
 */
using Microsoft.Win32;
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Forms = System.Windows.Forms;
using Galviren.Classes;
using Galviren.Controls;
using Galviren.Core;
using Galviren.Dataset;
using Galviren.Forms2;
using System.Diagnostics;

namespace Galviren
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class ApplicationStartup
    {
        [DllImport("User32.dll")]
        private static extern bool ShowWindowAsync(IntPtr hWnd, int nCmdShow);
        [DllImport("User32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        public static void StartApplication(string[] param, CountryCode country)
        {
            try
            {
                // The country is set before any form is created, so the UI culture that
                // SetCurrentCountry installs is already in place when later constructors read
                // localized resources.
                Country.SetCurrentCountry(country);

                // Both calls must come before the first window is created;
                // SetCompatibleTextRenderingDefault throws once any window exists.
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);


                GlobalGalviren.PortControl = new PortControl();

                Boolean debugMode = false;
                Boolean minimalizeMode = false;
                Boolean updateFlag = false;
                Boolean noUpdateFlag = false;

                //Kontrola, ci je zadany debug modus alebo minimalizovane zobrazenie alebo update flag.
                foreach (string itemParam in param)
                {
                    // Switches are matched by lowercasing, so "-MIN -Debug" sets both
                    // minimalizeMode and debugMode. Unknown arguments are ignored, and a repeated
                    // switch just sets its flag again.
                    if (itemParam.ToLower() == "-min")
                    {
                        minimalizeMode = true;
                    }
                    if (itemParam.ToLower() == "-debug")
                    {
                        debugMode = true;
                    }
                    if (itemParam.ToLower() == "-update")
                    {
                        updateFlag = true;
                    }
                    if (itemParam.ToLower() == "-noupdate")
                    {
                        noUpdateFlag = true;
                    }
                }

                var existingInstance = RunningInstance();

                // -update bypasses the single-instance check, so this process starts even while a
                // matching process is running.
                if (updateFlag || existingInstance == null)
                {
                    GlobalGalviren.ParentForm = new frmFrontManager(minimalizeMode);

                    // The debug flag is only ever raised here, never cleared.
                    if (debugMode)
                        GlobalGalviren.IsDebugMode = debugMode;

                    // -noupdate suppresses update monitoring even when the configuration enables
                    // it. The old version is cleaned up before monitoring starts.
                    if (!noUpdateFlag && GlobalGalviren.Config.CheckAutoUpdate)
                    {
                        GlobalGalviren.CleanOldVersion();
                        GlobalGalviren.Updater.StartMonitoring();
                    }

                    // Application.Run blocks until the main form closes.
                    Application.Run(GlobalGalviren.ParentForm);
                }
                else
                {
                    HandleRunningInstance(existingInstance);
                }
            }
            catch (Exception ex)
            {
                // MessageExceptions thrown by RunningInstance or HandleRunningInstance end up here
                // as well.
                Classes.GlobalGalviren.HandleException(ex, true);
            }
        }

        public static Process RunningInstance()
        {
            try
            {
                return Tools.Sys.ProsessService.GetEqualProcess(Process.GetCurrentProcess());
            }
            catch (System.ComponentModel.Win32Exception)
            {
                // A Win32Exception while inspecting processes is reported to the user as the
                // already-running message at Information level.
                throw new MessageException(Properties.Resources.ApplicationIsAlreadyRunning, TraceEventType.Information);
            }
        }

        public static void HandleRunningInstance(Process instance)
        {
            try
            {
                // The window is shown first and then made the foreground window. A missing native
                // library or entry point becomes the already-running message.
                ShowWindowAsync(instance.MainWindowHandle, 9);
                SetForegroundWindow(instance.MainWindowHandle);
            }
            catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException)
            {
                throw new MessageException(Properties.Resources.ApplicationIsAlreadyRunning, TraceEventType.Information);
            }
        }
    }
}
