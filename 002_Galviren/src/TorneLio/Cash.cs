/*
 * Gives COM and .NET callers one front end to several models of cash register. Callers pick a
 * model through CashType or Initialize, fill local collections of PLUs, departments, tax rates and
 * quick keys, then call Send, Read and Delete methods that move them over a serial port. Each
 * operation branches on the current CashType and forwards to one of four drivers: Euro50Mini,
 * Euro50Cash, Euro150Flexy or clsCash. These drivers are created lazily or rebuilt by Initialize2.
 * Settings the EuroF50Mini, EuroF50Cash and EuroF150Flexy models do not take are answered with
 * fixed values and their setters are ignored, while other models go through clsCash and its
 * EuroComm link. Long operations are bracketed by ProgressStart and ProgressStop, and every
 * failure passes through ThrowEx, which logs it, stops progress and rethrows it as a static
 * CashException; CashType should be set before Port and the other model-dependent settings, since
 * each branches on the type at the moment it runs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using TorneLio.Euro150;
using TorneLio.Euro50;
using Microsoft.Win32;
using Galviren.Classes;
using Galviren.Core;
using Galviren.Properties;

namespace TorneLio
{
    /// <summary>
    /// Rozhranie do pokladni. Ovladac pre TorneLio prostrednictvom COM componentov.<br/>
    /// Podporované typy pokladní je definovaná v <see cref="CashType"/>.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("EFFC6C60-1CE1-34BD-A471-9F91242E7CC0")]
    [ProgId("Vendorix.Galviren.TorneLioRegister")]
    [ComSourceInterfaces(typeof(IEvents))]
    public class Cash : IDisposable
    {
        #region private variables

        /// <summary>
        /// Driver for every CashType other than EuroF50Mini, EuroF50Cash and EuroF150Flexy. It also
        /// owns the EuroComm link that Config, SystemFlag, CashType, MemoryModule and
        /// ControlSafeMode use even when one of those three models is selected.
        /// </summary>
        private clsCash icash;
        /// <summary>
        /// Driver for EuroF50Cash, created on first use by the Euro50Cash property or replaced by
        /// Initialize2 with one built from a full configuration.
        /// </summary>
        private Euro50Cash euro50Cash;
        /// <summary>
        /// Driver for EuroF50Mini, created the same way through the Euro50 property.
        /// </summary>
        private Euro50Mini euro50;
        /// <summary>
        /// Driver for EuroF150Flexy, created the same way through the Euro150 property.
        /// </summary>
        private Euro150Flexy euro150;
        /// <summary>
        /// Copied into a driver's serial port only when that driver is created, so changing it
        /// later leaves existing drivers with the value they were built with.
        /// </summary>
        private bool keepSerialPortOpen;
        /// <summary>
        /// Filled lazily from EuroComm, through the out argument of TestCommunication, or by
        /// ReadSystemFlag.
        /// </summary>
        private SystemFlag systemFlag;
        /// <summary>
        /// For the three Euro models this field is the only record of the port, and their lazy
        /// getters read it through Port when they build a driver.
        /// </summary>
        private int port;
        /// <summary>
        /// Stored for every type but handed to a serial port only for clsCash models.
        /// </summary>
        private int speed;
        /// <summary>
        /// Always holds a value already passed through ConvertCashType by the CashType setter.
        /// </summary>
        private CashType cashType;
        /// <summary>
        /// Static, so one progress session is tracked for the whole process; ProgressStop does
        /// nothing while it is false, which makes repeated stops harmless.
        /// </summary>
        private static bool isRunn = false;
        /// <summary>
        /// Local working collections: Send methods upload them, and Read methods replace them or
        /// merge data from the register into them.
        /// </summary>
        private DPHCollection dphCollection = new DPHCollection();
        private PLUCollection pluCollection = new PLUCollection();
        private DPTCollection dptCollection = new DPTCollection();
        private QuickPLUCollection quickPLUCollection = new QuickPLUCollection();
        private SaledPLUCollection saledPLUCollection = new SaledPLUCollection();
        private Journal journal = new Journal();
        /// <summary>
        /// Static, so the last error from any Cash instance is seen through every instance's
        /// CashException property; ThrowEx replaces it on each failure.
        /// </summary>
        private static CashException cashException = new CashException(Resources.UnknownError);
        /// <summary>
        /// Shared progress window started and stopped by ProgressStart and ProgressStop for all
        /// instances.
        /// </summary>
        private static Tools.Windows.Forms.Progress progress = new Tools.Windows.Forms.Progress();

        #endregion

        /// <summary>
        /// Vytvorenie inštancie
        /// </summary>
        public Cash()
        { }

        /// <summary>
        /// Reads and writes a process-wide setting held by Country, not a value kept per instance;
        /// the int is cast directly to and from Galviren.Core.CountryCode with no range check.
        /// </summary>
        public int CountryCode
        {
            get
            {
                return (int)Country.CurrentCountry;
            }
            set
            {
                Country.SetCurrentCountry((Galviren.Core.CountryCode)value);
            }
        }

        /// <summary>
        /// Privátný, vnútorný manažér na možnosť použitia na C#
        /// </summary>
        public clsCash clsCash
        {
            get
            {
                // Created with default settings on first access, and KeepSerialPortOpen is copied
                // only at that moment. Many properties reach EuroComm through this getter, so it
                // can create a clsCash even while a Euro model is in use.
                if (icash == null)
                {
                    icash = new clsCash();
                    icash.EuroComm.SerialPort.KeepSerialPortOpen = KeepSerialPortOpen;
                }
                return icash;
            }
            set
            {
                icash = value;
            }
        }

        /// <summary>
        /// Privátný, vnútorný manažér na možnosť použitia na C#
        /// </summary>
        public Euro50Cash Euro50Cash
        {
            get
            {
                // Built on first access from a configuration that carries only the current Port
                // value; Initialize2 replaces it with one built from the full settings.
                if (euro50Cash == null)
                {
                    euro50Cash = new Euro50Cash(new ConfigRegTelbetec { Port = Port});
                    euro50Cash.SerialPort.KeepSerialPortOpen = KeepSerialPortOpen;
                }
                return euro50Cash;
            }
            set
            {
                euro50Cash = value;
            }
        }

        /// <summary>
        /// Privátný, vnútorný manažér na možnosť použitia na C#
        /// </summary>
        public Euro50Mini Euro50
        {
            get
            {
                if (euro50 == null)
                {
                    // Same lazy pattern as Euro50Cash: only the port is configured, and
                    // KeepSerialPortOpen is copied once.
                    euro50 = new Euro50Mini(new ConfigRegTelbetec { Port = Port });
                    euro50.SerialPort.KeepSerialPortOpen = KeepSerialPortOpen;
                }
                return euro50;
            }
            set
            {
                euro50 = value;
            }
        }

        /// <summary>
        /// Privátný, vnútorný manažér na možnosť použitia na C#
        /// </summary>
        public Euro150Flexy Euro150
        {
            get
            {
                if (euro150 == null)
                {
                    // Same lazy pattern, with the port taken from the Port property, which for
                    // this model returns the stored field.
                    euro150 = new Euro150Flexy(new ConfigRegTelbetec { Port = Port });
                    euro150.SerialPort.KeepSerialPortOpen = KeepSerialPortOpen;
                }
                return euro150;
            }
            set
            {
                euro150 = value;
            }
        }

        #region Delegates definitions

        /// <summary>
        /// Definícia delegate metody pre <see cref="Cash.ProgressEvent"/>
        /// </summary>
        /// <param name="i"></param>
        /// <param name="count"></param>
        /// <param name="text"></param>
        /// <returns></returns>
        public delegate bool ProgressHandler(int i, int count, string text);
        /// <summary>
        /// Definícia delegate metody pre <see cref="Cash.ProgressStartEvent"/>
        /// </summary>
        public delegate void ProgressStartHandler();
        /// <summary>
        /// Definícia delegate metody pre <see cref="Cash.ProgressStopEvent"/>
        /// </summary>
        public delegate void ProgressStopHandler();

        #endregion
        #region COM registration

        /// <summary>
        /// Registers the component for use from COM programs. 
        /// </summary>
        /// <param name="key">Component Category key</param>
        [ComRegisterFunction]
        public static void RegisterClass(string key)
        {
            // Runs during COM registration with the full path of the class key. Any registry
            // failure is swallowed, so registration itself never fails here.
            try
            {
                StringBuilder sb = new StringBuilder(key);
                // Stripping the prefix makes the path relative to Registry.ClassesRoot, e.g.
                // HKEY_CLASSES_ROOT\CLSID\{guid} becomes CLSID\{guid}.
                sb.Replace(@"HKEY_CLASSES_ROOT\", "");
                RegistryKey k = Registry.ClassesRoot.OpenSubKey(sb.ToString(), true);
                // Adds an empty Control subkey under the class key.
                k.CreateSubKey("Control").Close();
                RegistryKey ctrl = k.OpenSubKey("InprocServer32", true);
                // Writes the assembly location as the CodeBase value of InprocServer32, so the
                // registered entry points at the assembly's path.
                ctrl.SetValue("CodeBase", Assembly.GetExecutingAssembly().CodeBase);
                ctrl.Close();
                k.Close();
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Unregister the component from the Windows Registry.
        /// </summary>
        /// <param name="key">Component category key.</param>
        [ComUnregisterFunction]
        public static void UnregisterClass(string key)
        {
            // Runs during COM unregistration on the same relative key path. DeleteSubKey with
            // false as its second argument does not throw when the subkey is missing, and any
            // other failure is swallowed.
            try
            {
                StringBuilder sb = new StringBuilder(key);
                sb.Replace(@"HKEY_CLASSES_ROOT\", "");
                RegistryKey k = Registry.ClassesRoot.OpenSubKey(sb.ToString(), true);
                k.DeleteSubKey("Control", false);
                k.OpenSubKey("InprocServer32", true);
                k.DeleteSubKey("CodeBase", false);
                k.Close();
            }
            catch (Exception) { }
        }

        #endregion
        #region Events

        /// <summary>
        /// Událosť nastáva pri zobrazení progresu pre operácie ako je SendQuickPLUs a iné
        /// </summary>
        public static event Cash.ProgressHandler ProgressEvent;
        /// <summary>
        /// Událosť nastáva pri spustení začiatku progresu pre operácie ako je SendQuickPLUs a iné
        /// </summary>
        public static event Cash.ProgressStartHandler ProgressStartEvent;
        /// <summary>
        /// Událosť nastáva pri ukončení progresu pre operácie ako je SendQuickPLUs a iné
        /// </summary>
        public static event Cash.ProgressStopHandler ProgressStopEvent;

        /// <summary>
        /// Raises ProgressStartEvent, starts the shared progress bar, marks the session running and
        /// resets the window to zero with the initialization text. isRunn is set only after
        /// StartProgress returns, so if starting fails, ProgressStop later has nothing to undo.
        /// Errors are swallowed and logged only in debug mode, so a progress display problem never
        /// aborts a register operation.
        /// </summary>
        internal static void ProgressStart()
        {
            try
            {
                if (ProgressStartEvent != null)
                    ProgressStartEvent();
                ProgressBar.StartProgress();
                isRunn = true;
                Tools.Windows.Forms.Progress.ProgressForm.ProgressSet(0, Resources.InitializationInProgress);
            }
            catch (Exception ex)
            {
                if (GlobalGalviren.IsDebugMode) GlobalGalviren.HandleException(ex, false, "Problém pri spustení zobrazania priebehu (progress bar).");
            }
        }

        internal static void ProgressStop()
        {
            try
            {
                // Returns at once unless a session is running. The flag is cleared before anything
                // else, so a second call does nothing, such as the ProgressStop in ThrowEx
                // followed by the one in a finally block.
                if (!isRunn) return;
                isRunn = false;
                if (ProgressStopEvent != null)
                    ProgressStopEvent();
                // The window is set back to zero with the finishing text before the bar is
                // stopped.
                Tools.Windows.Forms.Progress.ProgressForm.ProgressSet(0, Resources.FinishingInProgress);
                ProgressBar.StopProgress();
            }
            catch (Exception ex)
            {
                if (GlobalGalviren.IsDebugMode) GlobalGalviren.HandleException(ex, false, "Problém pri ukončení zobrazania priebehu (progress bar).");
            }
        }

        /// <summary>
        /// Forwards a step number, total and text to subscribers. The handler's bool result is not
        /// read, and the method returns false. An exception from a handler goes through ThrowEx and
        /// reaches the caller as a CashException.
        /// </summary>
        internal static bool Progress(int i, int count, string text)
        {
            try
            {
                if (ProgressEvent != null)
                    ProgressEvent(i, count, text);
            }
            catch (Exception e1)
            {
                ThrowEx(e1);
            }
            return false;
        }

        #endregion
        #region Public properties

        /// <summary>
        /// Error class obsahujúca kód a text chyby
        /// </summary>
        public CashException CashException
        {
            get
            {
                try
                {
                    // Falls back to a fresh empty CashException if the static field was set to
                    // null.
                    return cashException != null ? cashException : new CashException();
                }
                catch (Exception e)
                {
                    ThrowEx(e);
                }
                return null;
            }
            set
            {
                try
                {
                    // Writes the static field, so the assigned value is shared by all instances.
                    cashException = value;
                }
                catch (Exception e1)
                {
                    ThrowEx(e1);
                }
            }
        }

        [ComVisible(false)]
        /// <summary>
        /// Obsahuje parametre pre Elcomí pokladničky, pokiaľ je k jednému portu zapojených viac pokladničiek
        /// </summary>
        public ConfigRegTelbetec Config
        {
            get
            {
                // Passes through to the clsCash EuroComm link, creating clsCash if needed,
                // whatever the CashType.
                return EuroComm.Config;
            }
            set
            {
                EuroComm.Config = value;
            }
        }

        [ComVisible(false)]
        /// <summary>
        /// Objekt na úrovni COM portu, nastavuje sa pri združenom spojení s EAT komponentami a používateľ si ho nemusí vypĺňať sám. Môže slúžiť na zrýchlenie tlače s viacerými COM komponentami
        /// </summary>
        public clsComm EuroComm
        {
            // Always the clsCash link, even when a Euro model driver handles the actual
            // operations.
            get { return clsCash.EuroComm; }
        }

        internal static Tools.Windows.Forms.Progress ProgressBar
        {
            get
            {
                try
                {
                    // Static accessor for the shared window used by ProgressStart and
                    // ProgressStop.
                    return progress;
                }
                catch (Exception e)
                {
                    ThrowEx(e);
                    return null;
                }
            }
            set
            {
                try
                {
                    progress = value;
                }
                catch (Exception e1)
                {
                    ThrowEx(e1);
                }
            }
        }

        public bool KeepSerialPortOpen
        {
            get
            {
                // Set this before the first driver access or before Initialize, because
                // Initialize2 and the lazy getters copy it only when a driver is built.
                return keepSerialPortOpen;
            }
            set
            {
                keepSerialPortOpen = value;
            }
        }

        /// <summary>
        /// Kolekcia dane
        /// </summary>
        public DPHCollection DPHs
        {
            get
            {
                try
                {
                    // Returned as held. It is null only if a caller assigned null, and AddDPH then
                    // creates a new one.
                    return dphCollection;
                }
                catch (Exception e)
                {
                    ThrowEx(e);
                    return null;
                }
            }
            set
            {
                try
                {
                    dphCollection = value;
                }
                catch (Exception e1)
                {
                    ThrowEx(e1);
                }
            }
        }

        /// <summary>
        /// Stav systémového príznaku
        /// </summary>
        public SystemFlag SystemFlag
        {
            get
            {
                try
                {
                    // Created on first read from the clsCash EuroComm link; TestCommunication and
                    // ReadSystemFlag replace it later.
                    if (systemFlag == null)
                        systemFlag = new SystemFlag(EuroComm);
                    return systemFlag;
                }
                catch (Exception e)
                {
                    ThrowEx(e);
                    return null;
                }
            }
            set
            {
                try
                {
                    systemFlag = value;
                }
                catch (Exception e1)
                {
                    ThrowEx(e1);
                }
            }
        }

        /// <summary>
        /// Kolekcia PLU
        /// </summary>
        public PLUCollection PLUs
        {
            get
            {
                try
                {
                    // ReadReportPLUs with allPLUs and ReadSaledPLUs swap in a new collection
                    // object, so a reference taken before those calls no longer sees the current
                    // list.
                    return pluCollection;
                }
                catch (Exception e)
                {
                    ThrowEx(e);
                    return null;
                }
            }
            set
            {
                try
                {
                    pluCollection = value;
                }
                catch (Exception e1)
                {
                    ThrowEx(e1);
                }
            }
        }

        /// <summary>
        /// Kolekcia DPT
        /// </summary>
        public DPTCollection DPTs
        {
            get
            {
                try
                {
                    // SendPLUs-style upload of this collection happens in SendDPTs, which passes
                    // it to the driver as held.
                    return dptCollection;
                }
                catch (Exception e)
                {
                    ThrowEx(e);
                    return null;
                }
            }
            set { dptCollection = value; }
        }

        /// <summary>
        /// Kolekcia quickPLU
        /// </summary>
        public QuickPLUCollection QuickPLUs
        {
            get
            {
                try
                {
                    // AddQuickPLU is the route that rejects duplicate numbers; assigning a
                    // collection here bypasses that check.
                    return quickPLUCollection;
                }
                catch (Exception e)
                {
                    ThrowEx(e);
                    return null;
                }
            }
            set
            {
                try
                {
                    quickPLUCollection = value;
                }
                catch (Exception e1)
                {
                    ThrowEx(e1);
                }
            }
        }

        /// <summary>
        /// Kolekcia predaných PLU
        /// </summary>
        public SaledPLUCollection SaledPLUs
        {
            get
            {
                try
                {
                    // Replaced wholesale by ReadSaledPLUs with the collection the driver returns.
                    return saledPLUCollection;
                }
                catch (Exception e)
                {
                    ThrowEx(e);
                    return null;
                }
            }
            set
            {
                try
                {
                    saledPLUCollection = value;
                }
                catch (Exception e1)
                {
                    ThrowEx(e1);
                }
            }
        }

        /// <summary>
        /// Zoznam jednotlivých riadkov pokladničného pásu
        /// </summary>
        public Journal Journal
        {
            get
            {
                try
                {
                    // ReadJournal and DeleteJournal always throw, so no method in this class fills
                    // this list.
                    return journal;
                }
                catch (Exception e)
                {
                    ThrowEx(e);
                    return null;
                }
            }
            set
            {
                try
                {
                    journal = value;
                }
                catch (Exception e1)
                {
                    ThrowEx(e1);
                }
            }
        }

        public int CountPLUs
        {
            get
            {
                try
                {
                    // Reports 0 for a collection set to null instead of failing; the same rule
                    // holds for every Count property.
                    return pluCollection == null ? 0 : pluCollection.Count;
                }
                catch (Exception e)
                {
                    ThrowEx(e);
                    return 0;
                }
            }
        }

        public int CountDPHs
        {
            get
            {
                try
                {
                    // Tax rate count, 0 when the collection is null.
                    return dphCollection == null ? 0 : dphCollection.Count;
                }
                catch (Exception e)
                {
                    ThrowEx(e);
                    return 0;
                }
            }
        }

        public int CountDPTs
        {
            get
            {
                try
                {
                    // Department count, 0 when the collection is null.
                    return dptCollection == null ? 0 : dptCollection.Count;
                }
                catch (Exception e)
                {
                    ThrowEx(e);
                    return 0;
                }
            }
        }

        public int CountQuickPLUs
        {
            get
            {
                try
                {
                    // Quick PLU count, 0 when the collection is null.
                    return quickPLUCollection == null ? 0 : quickPLUCollection.Count;
                }
                catch (Exception e)
                {
                    ThrowEx(e);
                    return 0;
                }
            }
        }

        public int CountSaledPLUs
        {
            get
            {
                try
                {
                    // Sold PLU count, 0 when the collection is null.
                    return saledPLUCollection == null ? 0 : saledPLUCollection.Count;
                }
                catch (Exception e)
                {
                    ThrowEx(e);
                    return 0;
                }
            }
        }

        public int CountJournal
        {
            get
            {
                try
                {
                    // Journal line count, 0 when the journal is null.
                    return journal == null ? 0 : journal.Count;
                }
                catch (Exception e)
                {
                    ThrowEx(e);
                    return 0;
                }
            }
        }

        /// <summary>
        /// Vráti/Nastaví port na ktorom je pripojená pokladňa
        /// </summary>
        public int Port
        {
            get
            {
                try
                {
                    // For the three Euro models the stored field is returned and no driver is
                    // asked.
                    if (this.CashType == CashType.EuroF50Mini || this.CashType == CashType.EuroF150Flexy || this.CashType == CashType.EuroF50Cash)
                    {
                        return port;
                    }
                    // Other models read the clsCash port name, lower-case it and strip "com", e.g.
                    // COM3 becomes "3". That text is then converted with ToInt, given 0 as its
                    // argument.
                    return this.clsCash.EuroPacket.EuroComm.SerialPort.PortName.ToLower().Replace("com", "").ToInt(0).Value;
                }
                catch (Exception e)
                {
                    ThrowEx(e);
                }
                return 0;
            }
            set
            {
                try
                {
                    // The field is stored first, so a Euro driver created later by its lazy getter
                    // takes this port. After that, only the driver matching CashType at this
                    // moment gets PortName "COM" + value, e.g. 3 gives COM3; a Euro driver that
                    // already exists for another type keeps its old port.
                    port = value;
                    if (this.CashType == CashType.EuroF50Mini)
                    {
                        Euro50.SerialPort.PortName = "COM" + value;
                    }
                    else if (this.CashType == CashType.EuroF50Cash)
                    {
                        Euro50Cash.SerialPort.PortName = "COM" + value;
                    }
                    else if (this.CashType == CashType.EuroF150Flexy)
                    {
                        Euro150.SerialPort.PortName = "COM" + value;
                    }
                    else
                    {
                        this.clsCash.EuroPacket.EuroComm.SerialPort.PortName = "COM" + value;
                    }
                }
                catch (Exception e1)
                {
                    ThrowEx(e1);
                }
            }
        }

        /// <summary>
        /// Vráti/Nastaví rýchlosť serioveho portu
        /// </summary>
        public int Speed
        {
            get
            {
                try
                {
                    // The three Euro models return the stored field; other models read the baud
                    // rate from the clsCash serial port.
                    if (this.CashType == CashType.EuroF50Mini || this.CashType == CashType.EuroF150Flexy  || this.CashType == CashType.EuroF50Cash)
                    {
                        return speed;
                    }
                    return this.clsCash.EuroPacket.EuroComm.SerialPort.BaudRate;
                }
                catch (Exception e)
                {
                    ThrowEx(e);
                }
                return 0;
            }
            set
            {
                try
                {
                    // Stored for every type, but the three Euro models return before anything
                    // reaches a port; only clsCash models get the baud rate.
                    speed = value;
                    if (this.CashType == CashType.EuroF50Mini || this.CashType == CashType.EuroF150Flexy  || this.CashType == CashType.EuroF50Cash)
                    { return; }
                    this.clsCash.EuroPacket.EuroComm.SerialPort.BaudRate = value;
                }
                catch (Exception e1)
                {
                    ThrowEx(e1);
                }
            }
        }

        /// <summary>
        /// Vráti/Nastaví typ používaných pokladničiek
        /// </summary>
        public CashType CashType
        {
            get
            {
                try
                {
                    return cashType;
                }
                catch (Exception e)
                {
                    ThrowEx(e);
                    return CashType.EuroF100T;
                }
            }
            set
            {
                try
                {
                    // The value is normalized first, e.g. 23 becomes EuroF150Flexy. It is then
                    // stored both here and on EuroComm, which creates clsCash if it does not exist
                    // yet. No driver is rebuilt here; Initialize builds one from a full
                    // configuration.
                    var t150 = ConvertCashType((int)value);
                    cashType = (CashType)t150;
                    EuroComm.CashType = (CashType)t150;
                }
                catch (Exception e)
                {
                    ThrowEx(e);
                }
            }
        }

        /// <summary>
        /// Vráti/Nastaví počet desatných miest číslic ceny zobrazenej na pokladníčnom displeji
        /// </summary>
        public int DecimalsDispPrice
        {
            get
            {
                // The three Euro models report a fixed 2 without contacting a device.
                if (this.CashType == CashType.EuroF50Mini || this.CashType == CashType.EuroF150Flexy || this.CashType == CashType.EuroF50Cash)
                {
                    return 2;
                }
                try
                {
                    return this.clsCash.DecimalsDispPrice;
                }
                catch (Exception e)
                {
                    ThrowEx(e);
                }
                finally
                {
                    // Runs after every read, including a failed one, setting clsCash.PortOpen to
                    // false once the value has been fetched.
                    this.clsCash.PortOpen = false;
                }
                return 0;
            }
            set
            {
                // Assignments are ignored for the three Euro models.
                if (this.CashType == CashType.EuroF50Mini || this.CashType == CashType.EuroF150Flexy || this.CashType == CashType.EuroF50Cash)
                {
                    return;
                }
                try
                {
                    this.clsCash.DecimalsDispPrice = value;
                }
                catch (Exception e1)
                {
                    ThrowEx(e1);
                }
            }
        }

        /// <summary>
        /// Vráti/Nastaví počet desatných miest číslic ceny
        /// </summary>
        public int DecimalsPrice
        {
            get
            {
                // Fixed at 2 for the three Euro models.
                if (this.CashType == CashType.EuroF50Mini || this.CashType == CashType.EuroF150Flexy || this.CashType == CashType.EuroF50Cash)
                {
                    return 2;
                }
                try
                {
                    // The getter reads the display-price decimals from clsCash, the same source
                    // DecimalsDispPrice uses.
                    return this.clsCash.DecimalsDispPrice;
                }
                catch (Exception e)
                {
                    ThrowEx(e);
                }
                finally
                {
                    this.clsCash.PortOpen = false;
                }
                return 0;
            }
            set
            {
                if (this.CashType == CashType.EuroF50Mini || this.CashType == CashType.EuroF150Flexy || this.CashType == CashType.EuroF50Cash)
                {
                    return;
                }
                try
                {
                    // The rounding decimals are written first, then the display decimals, each
                    // through its own property, so a failure in the second leaves the first
                    // already applied. A CashException from either is caught here and passed
                    // through ThrowEx again, which wraps it a second time.
                    DecimalsRoundPrice = value;
                    DecimalsDispPrice = value;
                }
                catch (Exception e1)
                {
                    ThrowEx(e1);
                }
            }
        }

        /// <summary>
        /// Vráti/Nastaví počet desatných miest číslic ceny po zaokrúhlení
        /// </summary>
        public int DecimalsRoundPrice
        {
            get
            {
                if (this.CashType == CashType.EuroF50Mini || this.CashType == CashType.EuroF150Flexy || this.CashType == CashType.EuroF50Cash)
                {
                    // Fixed at 2 for the three Euro models; others read the rounding decimals from
                    // clsCash and then set PortOpen to false.
                    return 2;
                }
                try
                {
                    return this.clsCash.DecimalsRoundPrice;
                }
                catch (Exception e)
                {
                    ThrowEx(e);
                }
                finally
                {
                    this.clsCash.PortOpen = false;
                }
                return 0;
            }
            set
            {
                if (this.CashType == CashType.EuroF50Mini || this.CashType == CashType.EuroF150Flexy || this.CashType == CashType.EuroF50Cash)
                {
                    return;
                }
                try
                {
                    this.clsCash.DecimalsRoundPrice = value;
                }
                catch (Exception e)
                {
                    ThrowEx(e);
                }
            }
        }

        /// <summary>
        /// Vráti/Nastaví počet desatných miest číslic množstva produktu
        /// </summary>
        public int DecimalsQuantity
        {
            get
            {
                if (this.CashType == CashType.EuroF50Mini || this.CashType == CashType.EuroF150Flexy || this.CashType == CashType.EuroF50Cash)
                {
                    // Fixed at 3 for the three Euro models; others read the quantity decimals from
                    // clsCash.
                    return 3;
                }
                try
                {
                    return this.clsCash.DecimalsQuantity;
                }
                catch (Exception e)
                {
                    ThrowEx(e);
                }
                return 0;
            }
            set
            {
                if (this.CashType == CashType.EuroF50Mini || this.CashType == CashType.EuroF150Flexy || this.CashType == CashType.EuroF50Cash)
                {
                    return;
                }
                try
                {
                    this.clsCash.DecimalsQuantity = value;
                }
                catch (Exception e1)
                {
                    ThrowEx(e1);
                }
            }
        }

        /// <summary>
        /// Vráti/Nastaví číslo pokladňného zariadenia
        /// </summary>
        public int CashNo
        {
            get
            {
                try
                {
                    // The three Euro models always report register number 1 and ignore
                    // assignments; other models keep the number on the EuroComm link under
                    // clsCash.EuroPacket.
                    if (this.CashType == CashType.EuroF50Mini || this.CashType == CashType.EuroF150Flexy || this.CashType == CashType.EuroF50Cash)
                    {
                        return 1;
                    }
                    return this.clsCash.EuroPacket.EuroComm.CashNo;
                }
                catch (Exception e)
                {
                    ThrowEx(e);
                }
                return 0;
            }
            set
            {
                if (this.CashType == CashType.EuroF50Mini || this.CashType == CashType.EuroF150Flexy || this.CashType == CashType.EuroF50Cash)
                {
                    return;
                }
                try
                {
                    this.clsCash.EuroPacket.EuroComm.CashNo = value;
                }
                catch (Exception e1)
                {
                    ThrowEx(e1);
                }
            }
        }

        /// <summary>
        /// Doplnková pamäť na pokladničnej páske
        /// </summary>
        public bool MemoryModule
        {
            get
            {
                try
                {
                    // Read and written on the clsCash link's CashOptions for every CashType, with
                    // no branch for the Euro models.
                    return EuroComm.CashOptions.MemoryModule;
                }
                catch (Exception e)
                {
                    ThrowEx(e);
                }
                return false;
            }
            set
            {
                try
                {
                    EuroComm.CashOptions.MemoryModule = value;
                }
                catch (Exception e1)
                {
                    ThrowEx(e1);
                }
            }
        }

        /// <summary>
        /// Nastaví na true, ak sa má pri načítaní informácii z pokladničného zariadenia, načítať aj aktuálna hodnota dph
        /// </summary>
        public bool DynamicDph
        {
            get
            {
                // The three Euro models always report true; others read AutomaticReadDph from
                // EuroComm.
                if (this.CashType == CashType.EuroF50Mini || this.CashType == CashType.EuroF150Flexy || this.CashType == CashType.EuroF50Cash)
                {
                    return true;
                }
                try
                {
                    return EuroComm.AutomaticReadDph;
                }
                catch (Exception e)
                {
                    ThrowEx(e);
                }
                return false;
            }
            set
            {
            }
        }

        /// <summary>
        /// Nastaví na true, ak sa má pri načítaní informácii z pokladničného zariadenia, načítať aj aktuálna hodnota desatných miest
        /// </summary>
        public bool DynamicDecimalsCount
        {
            get
            {
                // True for the three Euro models, whose setter branch also ignores assignments;
                // others use AutomaticDecimalsControl on EuroComm.
                if (this.CashType == CashType.EuroF50Mini || this.CashType == CashType.EuroF150Flexy || this.CashType == CashType.EuroF50Cash)
                {
                    return true;
                }
                try
                {
                    return EuroComm.AutomaticDecimalsControl;
                }
                catch (Exception e)
                {
                    ThrowEx(e);
                }
                return false;
            }
            set
            {
                if (this.CashType == CashType.EuroF50Mini || this.CashType == CashType.EuroF150Flexy || this.CashType == CashType.EuroF50Cash)
                {
                    return;
                }
                try
                {
                    EuroComm.AutomaticDecimalsControl = value;
                }
                catch (Exception e1)
                {
                    ThrowEx(e1);
                }
            }
        }

        /// <summary>
        /// Kontrola dph
        /// </summary>
        public bool ControlDph
        {
            get
            {
                // True for the three Euro models; others read ControlDph from EuroComm.
                if (this.CashType == CashType.EuroF50Mini || this.CashType == CashType.EuroF150Flexy || this.CashType == CashType.EuroF50Cash)
                {
                    return true;
                }
                try
                {
                    return EuroComm.ControlDph;
                }
                catch (Exception e)
                {
                    ThrowEx(e);
                }
                return false;
            }
            set
            {
            }
        }

        /// <summary>
        /// Kontrola dátumu a času pokladnice
        /// </summary>
        public bool ControlDateTime
        {
            get
            {
                // True for the three Euro models; others read CheckDateTime on the clsCash packet
                // object, and the setter writes it there.
                if (this.CashType == CashType.EuroF50Mini || this.CashType == CashType.EuroF150Flexy || this.CashType == CashType.EuroF50Cash)
                {
                    return true;
                }
                try
                {
                    return this.clsCash.EuroPacket.CheckDateTime;
                }
                catch (Exception e)
                {
                    ThrowEx(e);
                }
                return false;
            }
            set
            {
                if (this.CashType == CashType.EuroF50Mini || this.CashType == CashType.EuroF150Flexy || this.CashType == CashType.EuroF50Cash)
                {
                    return;
                }
                try
                {
                    this.clsCash.EuroPacket.CheckDateTime = value;
                }
                catch (Exception e1)
                {
                    ThrowEx(e1);
                }
            }
        }

        /// <summary>
        /// Tolerancia pri kontrole dátumu a času pokladnice
        /// </summary>
        public int CheckDateTimeTolerance
        {
            get
            {
                if (this.CashType == CashType.EuroF50Mini || this.CashType == CashType.EuroF150Flexy || this.CashType == CashType.EuroF50Cash)
                {
                    // The three Euro models report 90; others read the tolerance from the clsCash
                    // packet object, and the setter writes it there.
                    return 90;
                }
                try
                {
                    return this.clsCash.EuroPacket.CheckDateTimeTolerance;
                }
                catch (Exception e)
                {
                    ThrowEx(e);
                }
                return 0;
            }
            set
            {
                if (this.CashType == CashType.EuroF50Mini || this.CashType == CashType.EuroF150Flexy || this.CashType == CashType.EuroF50Cash)
                {
                    return;
                }
                try
                {
                    this.clsCash.EuroPacket.CheckDateTimeTolerance = value;
                }
                catch (Exception e1)
                {
                    ThrowEx(e1);
                }
            }
        }

        /// <summary>
        /// Kontrola počtu desatinných miest
        /// </summary>
        public bool ControlDecimalsCount
        {
            get
            {
                // True for the three Euro models; others read and write the EuroComm member named
                // ControlDecimlasCount.
                if (this.CashType == CashType.EuroF50Mini || this.CashType == CashType.EuroF150Flexy || this.CashType == CashType.EuroF50Cash)
                {
                    return true;
                }
                try
                {
                    return EuroComm.ControlDecimlasCount;
                }
                catch (Exception e)
                {
                    ThrowEx(e);
                }
                return false;
            }
            set
            {
                if (this.CashType == CashType.EuroF50Mini || this.CashType == CashType.EuroF150Flexy || this.CashType == CashType.EuroF50Cash)
                {
                    return;
                }
                try
                {
                    EuroComm.ControlDecimlasCount = value;
                }
                catch (Exception e1)
                {
                    ThrowEx(e1);
                }
            }
        }

        /// <summary>
        /// Bezpečný režim komunikácie
        /// </summary>
        public bool ControlSafeMode
        {
            get
            {
                try
                {
                    // No Euro branch here: the flag always lives on the clsCash EuroComm link.
                    return EuroComm.ControlSafeMode;
                }
                catch (Exception e)
                {
                    ThrowEx(e);
                }
                return false;
            }
            set
            {
                try
                {
                    EuroComm.ControlSafeMode = value;
                }
                catch (Exception e1)
                {
                    ThrowEx(e1);
                }
            }
        }

        /// <summary>
        /// Hodnota v ms predstavuje cakaci cas skumania stavu komunikacie s pokladnicou
        /// </summary>
        public int Timeout
        {
            get
            {
                if (this.CashType == CashType.EuroF50Mini || this.CashType == CashType.EuroF150Flexy || this.CashType == CashType.EuroF50Cash)
                {
                    // The three Euro models report 2000 ms and ignore assignments; others read and
                    // write the timeout on the clsCash EuroComm link.
                    return 2000;
                }
                try
                {
                    return this.clsCash.EuroPacket.EuroComm.Timeout;
                }
                catch (Exception e)
                {
                    ThrowEx(e);
                }
                return 0;
            }
            set
            {
                if (this.CashType == CashType.EuroF50Mini || this.CashType == CashType.EuroF150Flexy || this.CashType == CashType.EuroF50Cash)
                {
                    return;
                }
                try
                {
                    this.clsCash.EuroPacket.EuroComm.Timeout = value;
                }
                catch (Exception e1)
                {
                    ThrowEx(e1);
                }
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Inicializuje pripojenie k pokladnici podľa zadaných parametrov.
        /// </summary>
        /// <param name="port"></param>
        /// <param name="speed"></param>
        /// <param name="type"></param>
        /// <param name="cashNo"></param>
        /// <param name="decimalsPrice"></param>
        /// <param name="decimalsQuantity"></param>
        public void Initialize(int port, int speed, CashType type, int cashNo, int decimalsPrice, int decimalsQuantity)
        {
            try
            {
                // The type is normalized before it goes into the configuration, so Initialize2
                // branches on the converted value, e.g. 29 selects the EuroF150Flexy driver.
                type = (CashType)ConvertCashType((int)type);
                // A fresh configuration is built on every call, so nothing from an earlier Config
                // carries over. decimalsPrice fills only DecimalsDispPrice.
                var newConfig = new ConfigRegTelbetec();
                newConfig.Port = port;
                newConfig.Speed = speed;
                newConfig.CashType = type;
                newConfig.CashNo = cashNo;
                newConfig.DecimalsDispPrice = decimalsPrice;
                newConfig.DecimalsQuantity = decimalsQuantity;
                // The driver is built from newConfig as for the settings page, so port, speed, type,
                // register number and decimals all take effect.
                Initialize2(newConfig);
            }
            catch (Exception e)
            {
                // Failures while building a driver also go through ThrowEx and reach the caller as
                // a CashException.
                ThrowEx(e);
            }
        }

        internal void Initialize2(ConfigRegTelbetec config)
        {
            // The configuration is stored on the current clsCash link first, creating one if
            // needed, before the driver for config.CashType is built.
            Config = config;
            if (config.CashType == CashType.EuroF50Mini)
            {
                Euro50 = new Euro50Mini(config);
                Euro50.SerialPort.KeepSerialPortOpen = KeepSerialPortOpen;
                // For the Euro models, assigning CashType also pushes the type onto EuroComm, so
                // CreatePLU and similar calls see the new model.
                CashType = config.CashType;
            }
            else if (config.CashType == CashType.EuroF150Flexy)
            {
                euro150 = new Euro150Flexy(config);
                // KeepSerialPortOpen is copied into each newly built driver, exactly as the lazy
                // getters do.
                euro150.SerialPort.KeepSerialPortOpen = KeepSerialPortOpen;
                CashType = config.CashType;
            }
            else if (config.CashType == CashType.EuroF50Cash)
            {
                Euro50Cash = new Euro50Cash(config);
                Euro50Cash.SerialPort.KeepSerialPortOpen = KeepSerialPortOpen;
                CashType = config.CashType;
            }
            else
            {
                // Replacing clsCash also replaces the EuroComm link. Config, SystemFlag and
                // options read later therefore come from this new object, built from the full
                // configuration.
                clsCash = new clsCash(config);
                clsCash.EuroComm.SerialPort.KeepSerialPortOpen = KeepSerialPortOpen;
            }
        }

        /// <summary>
        /// Prevedie typ zariadenia pre pokladnicu
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        int ConvertCashType(int type)
        {
            // Collapses the listed numeric codes onto existing models: 22, 23 and 29 become
            // EuroF150Flexy, 26 becomes EuroF50Mini, 27 and 30 become EuroF130T, and 28 becomes
            // EuroF102T. Any other value, e.g. 5, is returned unchanged. Both Initialize and the
            // CashType setter use it, so either entry point yields the same model.
            switch (type)
            {
                case 22:
                    return (int)CashType.EuroF150Flexy;
                case 23:
                    return (int)CashType.EuroF150Flexy;
                case 26:
                    return (int)CashType.EuroF50Mini;
                case 27:
                    return (int)CashType.EuroF130T;
                case 28:
                    return (int)CashType.EuroF102T;
                case 29:
                    return (int)CashType.EuroF150Flexy;
                case 30:
                    return (int)CashType.EuroF130T;
            }
            return type;
        }

        /// <summary>
        /// Vymaže zoznam všetkých <see cref="PLU"/> v objekte
        /// </summary>
        public void ClearPLUs()
        {
            try
            {
                // Only the local list is emptied; nothing is sent to the register.
                if (PLUs != null)
                {
                    PLUs.Clear();
                }
            }
            catch (Exception e)
            {
                ThrowEx(e);
            }
        }

        /// <summary>
        /// Vytvorí nový objekt <see cref="PLU"/>
        /// </summary>
        /// <returns></returns>
        public PLU CreatePLU()
        {
            try
            {
                // The PLU is built for the CashType currently held by EuroComm, so set CashType or
                // call Initialize before creating PLUs.
                return new PLU(EuroComm.CashType);
            }
            catch (Exception e)
            {
                ThrowEx(e);
            }
            return null;
        }

        /// <summary>
        /// Pridá <paramref name="plu">PLU</paramref> do objektu.
        /// </summary>
        /// <param name="plu"></param>
        public void AddPLU(PLU plu)
        {
            try
            {
                // A null collection is recreated first. Unlike AddQuickPLU, no duplicate PLU
                // numbers are checked.
                if (pluCollection == null)
                    pluCollection = new PLUCollection();
                pluCollection.Add(plu);
            }
            catch (Exception e)
            {
                ThrowEx(e);
            }
        }

        /// <summary>
        /// Nahraj zoznam <see cref="PLU"/>
        /// </summary>
        public void SendPLUs()
        {
            try
            {
                // The progress session starts before the branch. The finally block stops it
                // whether the upload succeeds or ThrowEx has already stopped it.
                ProgressStart();
                if (this.CashType == CashType.EuroF50Mini)
                {
                    // Every branch sends the whole local collection, with quantities, through the
                    // driver for the current type.
                    Euro50.SendPLUWithQuantity(pluCollection);
                }
                else if (this.CashType == CashType.EuroF50Cash)
                {
                    Euro50Cash.SendPLUWithQuantity(pluCollection);
                }
                else if (this.CashType == CashType.EuroF150Flexy)
                {
                    Euro150.SendPLUWithQuantity(pluCollection);
                }
                else
                {
                    clsCash.SendPLUWithQuantity(pluCollection);
                }
            }
            catch (Exception e)
            {
                ThrowEx(e);
            }
            finally
            {
                ProgressStop();
            }
        }

        /// <summary>
        /// Vymaže PLU z pamäti pokladničného zariadenia.
        /// </summary>
        public void DeletePLUs()
        {
            try
            {
                // The local collection is passed to the current driver's DeletePLU; this method
                // does not clear the local list itself.
                ProgressStart();
                if (this.CashType == CashType.EuroF50Mini)
                {
                    Euro50.DeletePLU(pluCollection);
                }
                else if (this.CashType == CashType.EuroF50Cash)
                {
                    Euro50Cash.DeletePLU(pluCollection);
                }
                else if (this.CashType == CashType.EuroF150Flexy)
                {
                    Euro150.DeletePLU(pluCollection);
                }
                else
                {
                    clsCash.DeletePLU(pluCollection);
                }
            }
            catch (Exception e)
            {
                ThrowEx(e);
            }
            finally
            {
                ProgressStop();
            }
        }

        /// <summary>
        /// Prečítaj <see cref="PLU"/> z pokladničného zariadenia
        /// </summary>
        /// <param name="allPLUs">Načíta všetky PLU pokladnice.</param>
        public void ReadPLUs(bool allPLUs)
        {
            // Same as ReadReportPLUs, so sold quantities and sums are always attached to the PLUs
            // read.
            ReadReportPLUs(allPLUs);
        }

        /// <summary>
        /// Prečítaj <see cref="PLU"/> a prirad k nim počet predaneho tovaru
        /// </summary>
        public void ReadReportPLUs(bool allPLUs)
        {
            try
            {
                ProgressStart();
                if (this.CashType != CashType.EuroF50Mini && this.CashType != CashType.EuroF150Flexy  && this.CashType != CashType.EuroF50Cash)
                {
                    // Only clsCash models refresh their cash info first, with false as argument;
                    // the three Euro drivers are asked directly.
                    clsCash.EuroPacket.EuroComm.ReloadCashInfo(false);
                }
                // Start and end begin as sentinels for a running minimum and maximum. With local
                // PLUs numbered 5, 12 and 8, the loop yields start 5 and end 12, so the driver is
                // asked for 12 - 5 + 1 = 8 PLUs from number 5, gaps included.
                int startPLU = 999999999, endPLU = 0;
                if (!allPLUs)
                {
                    foreach (var plu in pluCollection)
                    {
                        if (plu.PluNumber < startPLU)
                            startPLU = plu.PluNumber;
                        if (plu.PluNumber > endPLU)
                            endPLU = plu.PluNumber;
                    }
                }
                else
                {
                    // For a full read, the range runs from 1 to the PLU count on the clsCash
                    // link's CashOptions, even for Euro models; e.g. 500 gives start 1 and a count
                    // of 500.
                    startPLU = 1;
                    endPLU = EuroComm.CashOptions.CountPLU;
                }

                // Fresh collection that will hold the PLUs read back, each carrying its sold
                // totals.
                PLUCollection plus = new PLUCollection();
                SaledPLUCollection sps = null;
                if (this.CashType == CashType.EuroF50Mini)
                {
                    sps = Euro50.ReadReportPLU(startPLU, endPLU - startPLU + 1);
                }
                else if (this.CashType == CashType.EuroF50Cash)
                {
                    sps = Euro50Cash.ReadReportPLU(startPLU, endPLU - startPLU + 1);
                }
                else if (this.CashType == CashType.EuroF150Flexy)
                {
                    sps = Euro150.ReadReportPLU(startPLU, endPLU - startPLU + 1);
                }
                else
                {
                    sps = clsCash.ReadReportPLU(startPLU, endPLU - startPLU + 1);
                }
                // Each SaledPLU's quantity and sum are copied onto its PLU before the PLU is kept,
                // so callers see sales figures directly on PLU objects.
                foreach (var sp in sps)
                {
                    sp.PLU.TotalQuantity = sp.TotalQuantity;
                    sp.PLU.TotalSum      = sp.TotalSum;
                    plus.Add(sp.PLU);
                }
                // For a partial read, each local PLU whose number came back is replaced by the
                // read object, matched by PluNumber. Local PLUs the register did not return stay
                // unchanged, and read PLUs with no local counterpart are dropped. Example: local 5
                // and 12, register returns 5, 8 and 12; the result holds the read 5 and 12, and 8
                // is discarded.
                if (!allPLUs)
                {
                    for (int i2 = 0; i2 < pluCollection.Count; i2 += 1)
                    {
                        foreach (var plu in plus)
                        {
                            if (plu.PluNumber == pluCollection[i2].PluNumber)
                            {
                                pluCollection[i2] = plu;
                            }
                        }
                    }
                }
                else
                {
                    // A full read replaces the collection object with everything read in the
                    // range.
                    pluCollection = plus;
                }
                // This diagnostic dump of every PLU with its tax rate runs only when the debug
                // parameter TelbetecRegDPHTest is set.
                if (GlobalGalviren.DebugModeParams.GetValueBoolean("TelbetecRegDPHTest"))
                {
                    // Each entry is formatted as PLU, number, =, name, and the rate in "(dph N%)",
                    // then joined with ", ", e.g. "PLU5=Bread(dph 20%)".
                    GlobalGalviren.HandleMessage(TraceEventType.Information, string.Format("Zoznam PLU: {0}",
                        GlobalGalviren.Join(
                            pluCollection.Select(x => string.Format("PLU{0}={1}(dph {2}%)", x.PluNumber, x.Name, x.DPH)).ToList(), ", ")), false);
                }
            }
            catch (Exception e)
            {
                ThrowEx(e);
            }
            finally
            {
                ProgressStop();
            }
        }

        /// <summary>
        /// Načíta zoznam všetkých predaných <see cref="PLU"/>.
        /// </summary>
        public void ReadSaledPLUs()
        {
            try
            {
                ProgressStart();
                // The old contents are cleared, then the field is replaced by the collection the
                // driver returns.
                saledPLUCollection.Clear();
                if (this.CashType == CashType.EuroF50Mini)
                {
                    saledPLUCollection = Euro50.ReadSaledPLUCollection();
                }
                else if (this.CashType == CashType.EuroF50Cash)
                {
                    saledPLUCollection = Euro50Cash.ReadSaledPLUCollection();
                }
                else if (this.CashType == CashType.EuroF150Flexy)
                {
                    saledPLUCollection = Euro150.ReadSaledPLUCollection();
                }
                else
                {
                    saledPLUCollection = clsCash.ReadSaledPLUCollection();
                }
                // The PLU list is rebuilt from the returned sold entries only, so any local PLU
                // not in that collection disappears from the list.
                if (pluCollection == null) pluCollection = new PLUCollection();
                pluCollection.Clear();
                foreach (var saledPLU in saledPLUCollection)
                {
                    // Totals are copied onto each PLU the same way as in ReadReportPLUs.
                    saledPLU.PLU.TotalQuantity = saledPLU.TotalQuantity;
                    saledPLU.PLU.TotalSum = saledPLU.TotalSum;
                    pluCollection.Add(saledPLU.PLU);
                }
                // Same debug-only dump, listing the sold PLUs.
                if (GlobalGalviren.DebugModeParams.GetValueBoolean("TelbetecRegDPHTest"))
                {
                    GlobalGalviren.HandleMessage(TraceEventType.Information, string.Format("Zoznam predanych PLU: {0}",
                        GlobalGalviren.Join(
                            saledPLUCollection.Select(x => string.Format("PLU{0}={1}(dph {2}%)", x.PLU.PluNumber, x.PLU.Name, x.PLU.DPH)).ToList(), ", ")), false);
                }
            }
            catch (Exception e)
            {
                ThrowEx(e);
            }
            finally
            {
                ProgressStop();
            }
        }

        /// <summary>
        /// Zmazanie tabulky <see cref="SaledPLU"/> - predaných tovarov
        /// </summary>
        /// <param name="printReport">Vytlaci zostavu</param>
        public void DeleteSaledPLUs(bool printReport)
        {
            try
            {
                // printReport is passed unchanged to whichever driver matches the current type.
                // The local SaledPLUs collection is not cleared here.
                ProgressStart();
                if (this.CashType == CashType.EuroF50Mini)
                {
                    Euro50.DeleteSaledPLU(printReport);
                }
                else if (this.CashType == CashType.EuroF50Cash)
                {
                    Euro50Cash.DeleteSaledPLU(printReport);
                }
                else if (this.CashType == CashType.EuroF150Flexy)
                {
                    Euro150.DeleteSaledPLU(printReport);
                }
                else
                {
                    clsCash.DeleteSaledPLU(printReport);
                }
            }
            catch (Exception e)
            {
                ThrowEx(e);
            }
            finally
            {
                ProgressStop();
            }
        }

        /// <summary>
        /// Načítanie jednotlivých riadkov z pokladničného pásu (nepodporované)
        /// </summary>
        public void ReadJournal()
        {
            try
            {
                // Always throws, and ThrowEx turns the MessageException into a CashException. The
                // ProgressStop in the finally block does nothing, since no session was started
                // here.
                throw new MessageException(Resources.NotSupportedCommand);
            }
            catch (Exception e)
            {
                ThrowEx(e);
            }
            finally
            {
                ProgressStop();
            }
        }

        /// <summary>
        /// Vynuluje pamať záznamov o predajoch (nepodporované)
        /// </summary>
        public void DeleteJournal()
        {
            try
            {
                // Always throws the same way as ReadJournal, for every CashType.
                throw new MessageException(Resources.NotSupportedCommand);
            }
            catch (Exception e)
            {
                ThrowEx(e);
            }
            finally
            {
                ProgressStop();
            }
        }

        /// <summary>
        /// Pomocny prikaz: Vyprázdní lokálnu pamať <see cref="DPT"/>
        /// </summary>
        public void ClearDPTs()
        {
            try
            {
                // Only the local department list is emptied; nothing is sent to the register.
                if (DPTs != null)
                {
                    DPTs.Clear();
                }
            }
            catch (Exception e)
            {
                ThrowEx(e);
            }
        }

        /// <summary>
        /// Vytvorí nový objekt <see cref="DPT"/>
        /// </summary>
        /// <returns></returns>
        public DPT CreateDPT()
        {
            try
            {
                // The DPT is tied to the clsCash EuroComm link regardless of CashType.
                return new DPT(EuroComm);
            }
            catch (Exception e)
            {
                ThrowEx(e);
            }
            return null;
        }

        /// <summary>
        /// Pridanie <see cref="DPT"/> do objektu
        /// </summary>
        /// <param name="dpt"></param>
        public void AddDPT(DPT dpt)
        {
            try
            {
                // A null collection is recreated first, and no duplicate check is made.
                if (dptCollection == null)
                    dptCollection = new DPTCollection();
                dptCollection.Add(dpt);
            }
            catch (Exception e)
            {
                ThrowEx(e);
            }
        }

        /// <summary>
        /// Nahranie všetkých <see cref="DPT"/> do pokladničného zariadenia
        /// </summary>
        public void SendDPTs()
        {
            try
            {
                ProgressStart();
                if (this.CashType == CashType.EuroF50Mini)
                {
                    // The three Euro drivers get the DecimalsPrice property, which is a fixed 2
                    // for them.
                    Euro50.SendDPTCollection(dptCollection, DecimalsPrice);
                }
                else if (this.CashType == CashType.EuroF50Cash)
                {
                    Euro50Cash.SendDPTCollection(dptCollection, DecimalsPrice);
                }
                else if (this.CashType == CashType.EuroF150Flexy)
                {
                    Euro150.SendDPTCollection(dptCollection, DecimalsPrice);
                }
                else
                {
                    // clsCash models pass the display and show decimals read from clsCash itself.
                    clsCash.SendDPTCollection(dptCollection, clsCash.DecimalsDispPrice, clsCash.DecimalsShowPrice);
                }
            }
            catch (Exception e)
            {
                ThrowEx(e);
            }
            finally
            {
                ProgressStop();
            }
        }

        public void AddDPH(DPH dph)
        {
            try
            {
                // Appends to the local tax list without checking for duplicates, recreating it if
                // null. SendDPHs always throws, so this list is never uploaded by this class.
                if (dphCollection == null)
                    dphCollection = new DPHCollection();
                dphCollection.Add(dph);
            }
            catch (Exception e)
            {
                ThrowEx(e);
            }
        }

        /// <summary>
        /// Pomocny prikaz: Vyprázdní lokalnu pamať <see cref="DPH"/>
        /// </summary>
        public void ClearDPHs()
        {
            try
            {
                if (DPHs != null)
                {
                    DPHs.Clear();
                }
            }
            catch (Exception e)
            {
                ThrowEx(e);
            }
        }

        /// <summary>
        /// Vytvorí nový objekt <see cref="DPH"/>
        /// </summary>
        /// <returns></returns>
        public DPH CreateDPH(int index)
        {
            try
            {
                // The index is handed to the DPH constructor unchanged; no range is checked here.
                return new DPH(index);
            }
            catch (Exception e)
            {
                ThrowEx(e);
            }
            return null;
        }

        /// <summary>
        /// Nahraj dane do pokladničného zariadenia (nepodporované).
        /// </summary>
        public void SendDPHs()
        {
            try
            {
                // Always throws through ThrowEx, for every CashType.
                throw new MessageException(Resources.NotSupportedCommand);
            }
            catch (Exception e)
            {
                ThrowEx(e);
            }
            finally
            {
                ProgressStop();
            }
        }

        /// <summary>
        /// Prečítaj dane z pokladnice a naplň objekt
        /// </summary>
        public void ReadDPHs()
        {
            try
            {
                // Replaces the local tax collection with the one the current driver returns,
                // discarding any DPH added with AddDPH.
                ProgressStart();
                if (this.CashType == CashType.EuroF50Mini)
                {
                    dphCollection = Euro50.ReadDPH();
                }
                else if (this.CashType == CashType.EuroF50Cash)
                {
                    dphCollection = Euro50Cash.ReadDPH();
                }
                else if (this.CashType == CashType.EuroF150Flexy)
                {
                    dphCollection = Euro150.ReadDPH();
                }
                else
                {
                    dphCollection = clsCash.ReadDPH();
                }
            }
            catch (Exception e)
            {
                ThrowEx(e);
            }
            finally
            {
                ProgressStop();
            }
        }

        /// <summary>
        /// Otestuje komunikáciu s pokladnicou.
        /// </summary>
        /// <returns></returns>
        public bool TestCommunication()
        {
            try
            {
                // For the three Euro models the driver's TestDevice result is returned directly;
                // the finally block still stops progress after the value is computed.
                ProgressStart();
                if (this.CashType == CashType.EuroF50Mini)
                {
                    return Euro50.TestDevice();
                }
                if (this.CashType == CashType.EuroF50Cash)
                {
                    return Euro50Cash.TestDevice();
                }
                if (this.CashType == CashType.EuroF150Flexy)
                {
                    return Euro150.TestDevice();
                }
                // The packet's SystemFlag is cleared before the test, and TestDevice writes its
                // flag into this instance's systemFlag field through the out argument.
                clsCash.EuroPacket.SystemFlag = null;
                return clsCash.TestDevice(out systemFlag);
            }
            catch (Exception e)
            {
                ThrowEx(e);
            }
            finally
            {
                ProgressStop();
            }
            // Failures surface as a CashException from ThrowEx, not as a false result.
            return false;
        }

        /// <summary>
        /// Zatvorenie portu
        /// </summary>
        public void Dispose()
        {
            try
            {
                // Closes the serial port of the driver for the current type, with false as
                // argument. Reaching Euro50, Euro50Cash or Euro150 through their properties
                // creates a driver if none exists yet. Errors are swallowed so Dispose never
                // throws, and ProgressStop ends any session left running.
                if (this.CashType == CashType.EuroF50Mini)
                {
                    Euro50.SerialPort.ClosePort(false);
                }
                else if (this.CashType == CashType.EuroF50Cash)
                {
                    Euro50Cash.SerialPort.ClosePort(false);
                }
                else if (this.CashType == CashType.EuroF150Flexy)
                {
                    Euro150.SerialPort.ClosePort(false);
                }
                else
                {
                    // The clsCash branch also clears the packet's SystemFlag before closing the
                    // port.
                    clsCash.EuroPacket.SystemFlag = null;
                    clsCash.EuroPacket.EuroComm.SerialPort.ClosePort(false);
                }
            }
            catch (Exception) { }
            finally
            {
                ProgressStop();
            }
        }

        /// <summary>
        /// Načítanie systémových <see cref="SystemFlag"/> pokladne
        /// </summary>
        public void ReadSystemFlag()
        {
            try
            {
                ProgressStart();
                // The three Euro models do not read flags from the device; a new SystemFlag is
                // built from the clsCash EuroComm link instead. Other models read the flag through
                // clsCash.
                if (this.CashType == CashType.EuroF50Mini || this.CashType == CashType.EuroF150Flexy || this.CashType == CashType.EuroF50Cash)
                {
                    this.SystemFlag = new SystemFlag(EuroComm);
                }
                else
                {
                    this.SystemFlag = clsCash.ReadSystemFlag();
                }
            }
            catch (Exception e)
            {
                ThrowEx(e);
            }
            finally
            {
                ProgressStop();
            }
        }

        /// <summary>
        /// Nahranie a nastavenie 8 používateľných jednotiek pokladničného zariavenia
        /// </summary>
        /// <param name="unit1"></param>
        /// <param name="unit2"></param>
        /// <param name="unit3"></param>
        /// <param name="unit4"></param>
        /// <param name="unit5"></param>
        /// <param name="unit6"></param>
        /// <param name="unit7"></param>
        /// <param name="unit8"></param>
        public void SendUnitItems(string unit1, string unit2, string unit3, string unit4, string unit5, string unit6, string unit7, string unit8)
        {
            try
            {
                ProgressStart();
                if (this.CashType == CashType.EuroF50Mini)
                {
                    // Euro drivers take the eight names as a list in the order unit1 to unit8,
                    // while clsCash takes them as eight arguments. Values, null included, are
                    // passed on unchanged.
                    List<string> items = new List<string>() { unit1, unit2, unit3, unit4, unit5, unit6, unit7, unit8 };
                    Euro50.SendUnitItems(items);
                }
                else if (this.CashType == CashType.EuroF50Cash)
                {
                    List<string> items = new List<string>() { unit1, unit2, unit3, unit4, unit5, unit6, unit7, unit8 };
                    Euro50Cash.SendUnitItems(items);
                }
                else if (this.CashType == CashType.EuroF150Flexy)
                {
                    List<string> items = new List<string>() { unit1, unit2, unit3, unit4, unit5, unit6, unit7, unit8 };
                    Euro150.SendUnitItems(items);
                }
                else
                {
                    clsCash.SendUnitItems(unit1, unit2, unit3, unit4, unit5, unit6, unit7, unit8);
                }
            }
            catch (Exception e)
            {
                ThrowEx(e);
            }
            finally
            {
                ProgressStop();
            }
        }

        /// <summary>
        /// Vráti nový objekt <see cref="QuickPLU"/>
        /// </summary>
        /// <returns></returns>
        public QuickPLU CreateQuickPLU()
        {
            try
            {
                // Unlike CreatePLU and CreateDPT, it takes no settings from EuroComm.
                return new QuickPLU();
            }
            catch (Exception e)
            {
                ThrowEx(e);
            }
            return null;
        }

        /// <summary>
        /// Pridanie <see cref="QuickPLU"/>
        /// </summary>
        /// <param name="quickPLU"></param>
        public void AddQuickPLU(QuickPLU quickPLU)
        {
            try
            {
                if (quickPLUCollection == null)
                    quickPLUCollection = new QuickPLUCollection();
                // Rejects a QuickPLU whose number is already in the collection, keeping numbers
                // unique when added through here. For example, adding number 4 twice throws on the
                // second call and leaves one entry.
                foreach (var qPLU in quickPLUCollection)
                {
                    if (qPLU.QuickPLUNumber == quickPLU.QuickPLUNumber)
                    {
                        throw new MessageException(string.Format(Resources.QuickPLUNotFound, quickPLU.QuickPLUNumber));
                    }
                }
                quickPLUCollection.Add(quickPLU);
            }
            catch (Exception e)
            {
                ThrowEx(e);
            }
        }

        /// <summary>
        /// Vyprázdnenie kolekcie QuickPLU
        /// </summary>
        /// <returns></returns>
        public void ClearQuickPLUs()
        {
            try
            {
                // Empties only the local list; nothing is sent to the register.
                quickPLUCollection.Clear();
            }
            catch (Exception e)
            {
                ThrowEx(e);
            }
        }
        
        /// <summary>
        /// Nahranie všetkých <see cref="QuickPLU"/> do pokladne
        /// </summary>
        public void SendQuickPLUs()
        {
            // Uses merge mode true; call SendQuickPLUsMerge directly to pass false.
            SendQuickPLUsMerge(true);
        }

        /// <summary>
        /// Nahranie <see cref="QuickPLU"/> z objektu do pokladnice.
        /// </summary>
        /// <param name="mergeExistQPLU"></param>
        public void SendQuickPLUsMerge(bool mergeExistQPLU)
        {
            try
            {
                // Quick PLUs go only through clsCash. The three Euro models are rejected before
                // the progress session starts, so the ProgressStop in the finally block then does
                // nothing.
                if (this.CashType == CashType.EuroF50Mini || this.CashType == CashType.EuroF150Flexy || this.CashType == CashType.EuroF50Cash)
                {
                    throw new MessageException(Resources.QuickPLUNotSupported);
                }

                ProgressStart();
                // mergeExistQPLU is handed to clsCash.SendQuickPLU unchanged, along with the whole
                // local collection.
                clsCash.SendQuickPLU(quickPLUCollection, mergeExistQPLU);
            }
            catch (Exception e)
            {
                ThrowEx(e);
            }
            finally
            {
                ProgressStop();
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Central failure path: traces the exception with a timestamp and GalvirenVersion, stops
        /// any progress session, then stores a new CashException wrapping the original in the
        /// static field and throws it. It never returns normally, so code after each call is not
        /// reached on failure. Callers catch Exception, so a CashException from a nested property
        /// call is wrapped again by the outer ThrowEx.
        /// </summary>
        private static void ThrowEx(Exception ex)
        {
            try
            {
                // Tracing errors are ignored so the original exception still gets thrown.
                System.Diagnostics.Trace.TraceError(DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss.ffffff: ") + "Automatic throwed exeption\n" + GlobalGalviren.GalvirenVersion + "\n{0}", ex);
            }
            catch (Exception) { }
            ProgressStop();
            // Stored before throwing, so the CashException property reports the same object the
            // caller receives.
            cashException = new CashException(ex);
            throw cashException;
        }

        #endregion
    }
}
