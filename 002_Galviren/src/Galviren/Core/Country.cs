/*
 * Stores the current country (SK or CZ) and a path code in ClientStorage, and offers helpers that
 * branch on them. SetCurrentCountry stores the country, sets CodeForPaths, and switches the UI
 * culture of the current thread and the process default; later resource lookups through GetString
 * follow that culture. MatchCountry picks a per-country action or value. AllowedOperation gates
 * processing operations; most of the listed ones are limited to SK.
 */
using System;
using System.Text;
using System.Globalization;
using System.Threading;
using Galviren.Core;
using Galviren.Classes;

namespace Galviren.Core
{
    public class Country
    {
        public static string CodeForPaths
        {
            get
            {
                // The factory supplies "" when nothing is stored, and the trailing ?? also turns a
                // stored null into "".
                return ClientStorage.GetItem("CodeForPaths", () => { return ""; }) ?? "";
            }
            set
            {
                ClientStorage.SetItem("CodeForPaths", value);
            }
        }

        public static CountryCode CurrentCountry
        {
            get
            {
                // Defaults to SK when no country has been stored.
                return ClientStorage.GetItem("CurrentCountry", () => { return CountryCode.SK; });
            }
            set
            {
                ClientStorage.SetItem("CurrentCountry", value);
            }
        }

        public static bool IsCZ
        {
            get
            {
                return CurrentCountry == CountryCode.CZ;
            }
        }

        public static bool IsSK
        {
            get
            {
                return CurrentCountry == CountryCode.SK;
            }
        }

        /// <summary>
        /// Nastaví aktuálnu krajinu.
        /// </summary>
        /// <param name="country"></param>
        public static void SetCurrentCountry(CountryCode country)
        {
            CurrentCountry = country;
            // SK maps to an empty path code and sk-SK, and CZ maps to "CZ" and cs-CZ. Any other
            // value throws, but only after CurrentCountry has already been stored, so the stored
            // value stays changed.
            switch (country)
            {
                case CountryCode.SK:
                    CodeForPaths = "";
                    // Setting DefaultThreadCurrentUICulture as well makes threads created later,
                    // without their own culture, use the same language as the current thread.
                    Thread.CurrentThread.CurrentUICulture = CultureInfo.DefaultThreadCurrentUICulture = CultureInfo.CreateSpecificCulture("sk-sk");
                    break;
                case CountryCode.CZ:
                    CodeForPaths = "CZ";
                    Thread.CurrentThread.CurrentUICulture = CultureInfo.DefaultThreadCurrentUICulture = CultureInfo.CreateSpecificCulture("cs-cz");
                    break;
                default:
                    throw new Exception("Not supported country.");
            }
        }

        /// <summary>
        /// Runs nothing when the matching delegate is null or the country is neither SK nor CZ.
        /// </summary>
        public static void MatchCountry(Action sk, Action cz)
        {
            if (CurrentCountry == CountryCode.SK && sk != null)
            {
                sk();
            }
            else if (CurrentCountry == CountryCode.CZ && cz != null)
            {
                cz();
            }
        }

        /// <summary>
        /// Unlike the Action overload, every non-SK country takes the cz branch. A null delegate
        /// yields default(T), such as null for reference types or 0 for int.
        /// </summary>
        public static T MatchCountry<T>(Func<T> sk, Func<T> cz)
        {
            if (CurrentCountry == CountryCode.SK)
            {
                if (sk != null)                
                    return sk();
            }
            else
            {
                if (cz != null)
                    return cz();                
            }

            return default(T);
        }

        /// <summary>
        /// Every country other than SK gets the cz value.
        /// </summary>
        public static T MatchCountry<T>(T sk, T cz)
        {
            if (CurrentCountry == CountryCode.SK)
            {
                return sk;                              
            }
            else
            {                
                return cz;
            }
        }

        /// <summary>
        /// Reads the calling thread's UI culture; it is not derived from CurrentCountry.
        /// </summary>
        public static System.Globalization.CultureInfo CultureInfo
        {
            get { return System.Threading.Thread.CurrentThread.CurrentUICulture; }
        }

        internal static string GetString(string resourceName)
        {
            // ResourceManager resolves the name for the current UI culture and returns null when
            // the name is missing; GetStringOrEmpty turns that null into "".
            return Galviren.Properties.Resources.ResourceManager.GetString(resourceName);
        }

        internal static string GetStringOrEmpty(string resourceName)
        {            
            return GetString(resourceName) ?? "";
        }

        /// <summary>
        /// Operations without a case are allowed in every country. EET is the only one limited to
        /// CZ.
        /// </summary>
        public static bool AllowedOperation(Classes.ProcessingData.Operation operation)
        {
            switch (operation)
            {
                case Classes.ProcessingData.Operation.DayReport:
                    return IsSK;
                case Classes.ProcessingData.Operation.MonthReport:
                    return IsSK;
                case Classes.ProcessingData.Operation.XReport:
                    return IsSK;
                case Classes.ProcessingData.Operation.CopyDayReport:
                    return IsSK;
                case Classes.ProcessingData.Operation.CopyMonthReport:
                    return IsSK;
                case Classes.ProcessingData.Operation.CopyLastBill:
                    return IsSK;
                case Classes.ProcessingData.Operation.SetTime:
                    return IsSK;
                case Classes.ProcessingData.Operation.OpenCashDrawer:
                    return true;
                case Classes.ProcessingData.Operation.SaleBill:
                    return true;
                case Classes.ProcessingData.Operation.ReadLastBillNo:
                    return IsSK;
                case Classes.ProcessingData.Operation.ReadLastBillDate:
                    return IsSK;
                case Classes.ProcessingData.Operation.PortOpen:
                    return true;
                case Classes.ProcessingData.Operation.PrintFreeText:
                    return true;
                case Classes.ProcessingData.Operation.DisplayShowText:
                    return true;
                case Classes.ProcessingData.Operation.DisplayClear:
                    return true;
                case Classes.ProcessingData.Operation.DisplayRunDemo:
                    return true;
                case Classes.ProcessingData.Operation.CashIn:
                    return IsSK;
                case Classes.ProcessingData.Operation.CashOut:
                    return IsSK;
                case Classes.ProcessingData.Operation.DisplayData:
                    return true;
                case Classes.ProcessingData.Operation.ExportJournalToExternDevice:
                    return IsSK;
                case Classes.ProcessingData.Operation.GetJournalMemoryState:
                    return IsSK;
                case Classes.ProcessingData.Operation.PrintIntervalReport:
                    return IsSK;
                case Classes.ProcessingData.Operation.ConfirmInspectionRequest:
                    return IsSK;
                case Classes.ProcessingData.Operation.CopyDocument:
                    return IsSK;
                case Classes.ProcessingData.Operation.GetTestModeState:
                    return IsSK;
                case Classes.ProcessingData.Operation.IsDrawerOpened:
                    return true;
                case Classes.ProcessingData.Operation.EET:
                    return IsCZ;
                default:
                    return true;
            }
        }
    }
}
