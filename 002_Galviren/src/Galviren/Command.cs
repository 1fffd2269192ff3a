/*
 * Commands the program can be asked to run. Each member except None carries a CommandAttribute
 * with its text name, so a text lookup through that attribute cannot reach None. Values come in
 * separate blocks: 1 to 11 for drawer, reports and application control, 31 to 33 for the display,
 * 50 to 72 for journal, sale and other device operations, and 80 for payment, so the numbers are
 * not contiguous.
 */
namespace Galviren
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public enum Command
    {
        /// <summary>
        /// Zero default with no text name.
        /// </summary>
        None = 0,

        [CommandAttribute("OTVOR_ZASUVKU")]
        OpenDrawer = 1,

        [CommandAttribute("DUPLICITNY_EXPORT")]
        PrintCopyBill = 2,

        [CommandAttribute("UZAVIERKA_X")]
        XReport = 3,

        [CommandAttribute("UZAVIERKA_Z")]
        DayReport = 4,

        [CommandAttribute("UZAVIERKA_MESACNA")]
        MonthReport = 5,

        [CommandAttribute("KONTROLA_STAVU")]
        CheckState = 6,

        [CommandAttribute("SERVER_START")]
        ServerStart = 7,

        [CommandAttribute("SERVER_STOP")]
        ServerStop = 8,

        [CommandAttribute("APP_EXIT")]
        AppExit = 9,

        [CommandAttribute("APP_MAX")]
        AppMax = 10,

        [CommandAttribute("APP_MIN")]
        AppMin = 11,

        /// <summary>
        /// The display block starts at 31, leaving 12 to 30 unused.
        /// </summary>
        [CommandAttribute("DISPLAY_ZMAZ")]
        DisplayClear = 31,

        [CommandAttribute("DISPLAY_TEXT")]
        DisplayShowText = 32,

        [CommandAttribute("DISPLAY_DEMO")]
        DisplayRunDemo = 33,

        /// <summary>
        /// Another jump to 50; values from here to 72 run without gaps.
        /// </summary>
        [CommandAttribute("CITAJ_ZURNAL")]
        LoadJournal = 50,

        [CommandAttribute("VYMAZ_ZURNAL")]
        ClearJournal = 51,

        [CommandAttribute("PREDAJ")]
        Sale = 52,

        [CommandAttribute("TLAC_DOKLADU")]
        PrintCopyDocument = 53,

        /// <summary>
        /// A member separate from CheckState (6), with its own text name, not an alias.
        /// </summary>
        [CommandAttribute("KONTROLA_STAVU2")]
        CheckState2 = 54,

        [CommandAttribute("APP_VERSION")]
        GetVersion = 55,

        [CommandAttribute("SPUSTI_PROGRAM_ZURNALU")]
        RunJournalApp = 56,

        [CommandAttribute("VKLAD_HOTOVOSTI")]
        CashIn = 57,

        [CommandAttribute("VYBER_HOTOVOSTI")]
        CashOut = 58,

        [CommandAttribute("DISPLAY_POLOZKA")]
        DisplaySaleItem = 59,

        [CommandAttribute("DISPLAY_CELKOM")]
        DisplayTotal = 60,

        [CommandAttribute("POSLEDNE_CISLO_DOKLADU")]
        GetLastBillNo = 61,

        [CommandAttribute("KOPIA_Z_UZAVIERKY")]
        CopyDayReport = 62,

        [CommandAttribute("STAV_ZURNALU")]
        GetJournalMemoryState = 63,

        [CommandAttribute("EXTERNY_EXPORT_ZURNALU")]
        ExportJournalToExternDevice = 64,

        [CommandAttribute("INTERVALOVA_UZAVIERKA")]
        PrintIntervalReport = 65,

        [CommandAttribute("ALARM_POTVRD")]
        ConfirmInspectionRequest = 66,

        [CommandAttribute("OTVORENA_ZASUVKA")]
        IsDrawerOpened = 67,

        [CommandAttribute("KONTROLA_TLAC_STAVU")]
        CheckPrintState = 68,

        [CommandAttribute("KONIEC_KOMUNIKACIE")]
        DisposeDriver = 69,

        [CommandAttribute("NASTAV_CAS")]
        SetDateTime = 70,

        [CommandAttribute("KOPIA_MESACNEJ_Z_UZAVIERKY")]
        CopyMonthReport = 71,

        [CommandAttribute("EET")]
        EET = 72,
            
        /// <summary>
        /// Stands alone at 80, after a gap from EET at 72.
        /// </summary>
        [CommandAttribute("PAY")]
        PAY = 80
    }
}
