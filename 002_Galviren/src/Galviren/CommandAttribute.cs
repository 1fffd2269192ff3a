/*
 * Marks code elements with command identifiers and turns an identifier into a localized display
 * title. The attribute stores only the identifier string. Title looks the identifier up each time
 * it is read, through a fixed switch that returns the matching Resources string. An unknown
 * identifier throws instead of returning a title.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using Galviren.Classes;
using Galviren.Properties;

namespace Galviren
{
    /// <summary>
    /// AllowMultiple lets one target carry several command identifiers. Inherited = false means
    /// reflection over a subclass does not report the base class's commands.
    /// </summary>
    [ComVisibleAttribute(false), AttributeUsage(AttributeTargets.All, AllowMultiple = true, Inherited = false)]
    public sealed class CommandAttribute : Attribute
    {
        string ident;

        /// <summary>
        /// Any string, including null or an unknown identifier, is accepted here. An invalid value
        /// only surfaces as an error when Title is read.
        /// </summary>
        public CommandAttribute(string ident)
        {
            this.Ident = ident;
        }

        public string Ident
        {
            get { return ident; }
            // Ident stays writable after construction, so Title reflects whatever value is current
            // when it is read.
            set { ident = value; }
        }

        public string Title
        {
            get
            {
                // Matching is exact and case-sensitive. For example, "app_exit" does not match
                // "APP_EXIT" and falls to the default branch.
                switch (Ident)
                {
                    case "OTVOR_ZASUVKU": return Resources.CommandOpenDrawer;
                    case "DUPLICITNY_EXPORT": return Resources.CommandPrintCopyBill;
                    case "UZAVIERKA_X": return Resources.CommandXReport;
                    case "UZAVIERKA_Z": return Resources.CommandDayReport;
                    case "UZAVIERKA_MESACNA": return Resources.CommandMonthReport;
                    case "KONTROLA_STAVU": return Resources.CommandCheckState;
                    case "SERVER_START": return Resources.CommandServerStart;
                    case "SERVER_STOP": return Resources.CommandServerStop;
                    case "APP_EXIT": return Resources.CommandAppExit;
                    case "APP_MAX": return Resources.CommandAppMax;
                    case "APP_MIN": return Resources.CommandAppMin;
                    case "DISPLAY_ZMAZ": return Resources.CommandDisplayClear;
                    case "DISPLAY_TEXT": return Resources.CommandDisplayShowText;
                    case "DISPLAY_DEMO": return Resources.CommandDisplayRunDemo;
                    case "CITAJ_ZURNAL": return Resources.CommandLoadJournal;
                    case "VYMAZ_ZURNAL": return Resources.CommandClearJournal;
                    case "PREDAJ": return Resources.CommandSale;
                    case "TLAC_DOKLADU": return Resources.CommandPrintCopyDocument;
                    case "KONTROLA_STAVU2": return Resources.CommandCheckState2;
                    case "APP_VERSION": return Resources.CommandGetVersion;
                    case "SPUSTI_PROGRAM_ZURNALU": return Resources.CommandRunJournalApp;
                    case "VKLAD_HOTOVOSTI": return Resources.CommandCashIn;
                    case "VYBER_HOTOVOSTI": return Resources.CommandCashOut;
                    case "DISPLAY_POLOZKA": return Resources.CommandDisplaySaleItem;
                    case "DISPLAY_CELKOM": return Resources.CommandDisplayTotal;
                    case "POSLEDNE_CISLO_DOKLADU": return Resources.CommandGetLastBillNo;
                    case "KOPIA_Z_UZAVIERKY": return Resources.CommandCopyDayReport;
                    case "STAV_ZURNALU": return Resources.CommandGetJournalMemoryState;
                    case "EXTERNY_EXPORT_ZURNALU": return Resources.CommandExportJournalToExternDevice;
                    case "INTERVALOVA_UZAVIERKA": return Resources.CommandPrintIntervalReport;
                    case "ALARM_POTVRD": return Resources.CommandConfirmInspectionRequest;
                    case "OTVORENA_ZASUVKA": return Resources.CommandIsDrawerOpened;
                    case "KONTROLA_TLAC_STAVU": return Resources.CommandCheckPrintState;
                    case "KONIEC_KOMUNIKACIE": return Resources.CommandDisposeDriver;
                    case "NASTAV_CAS": return Resources.CommandSetDateTime;
                    case "KOPIA_MESACNEJ_Z_UZAVIERKY": return Resources.CommandCopyMonthReport;
                    case "EET": return Resources.CommandEET;
                    case "PAY": return Resources.CommandPAY;
                    // Any identifier outside this list, including null, throws a MessageException
                    // carrying the localized not-supported text. A new command identifier needs
                    // its own case here before Title can be read for it.
                    default: throw new MessageException(Resources.NotSupportedCommand);
                }
            }
        }


    }
}
