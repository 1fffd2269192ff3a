using System.Runtime.InteropServices;

namespace TorneLio
{
    /// <summary>
    /// Command bytes of the register protocol; each value is sent as is, so the numbers must match
    /// the device.
    /// </summary>
    [ComVisible(false)]
    public enum Commnad
    {
        /// <summary>
        /// The Description text is what users see; the region headings group commands by protocol
        /// section.
        /// </summary>
        [System.ComponentModel.Description("Neznámy príkaz")]
        None = 0,

        #region OnLine průmyslový provoz

        /// <summary>
        /// Declared before DayReport but has a higher value; only the value matters, not the order.
        /// </summary>
        [System.ComponentModel.Description("Online predaj")]
        OnLine = 18,

        #endregion OnLine průmyslový provoz

        #region  Příkazy pro manažerské účely pokladen

        /// <summary>
        /// [13] => Denná Z uzávierka
        /// </summary>
        [System.ComponentModel.Description("Denná Z uzávierka")]
        DayReport = 13,

        /// <summary>
        /// [14] => Mesačná M uzávierka
        /// </summary>
        [System.ComponentModel.Description("Mesačná M uzávierka")]
        MonthReport = 14,

        /// <summary>
        /// [17] 19d => Nastavenie kurzu sekundárenej meny
        /// </summary>
        [System.ComponentModel.Description("Nastavenie kurzu sekundárenej meny")]
        SecondaryCurse = 17,

        #endregion

        #region  Programování a čtení dat v blocích

        /// <summary>
        /// [157](9d) => Čítanie PLU
        /// </summary>
        [System.ComponentModel.Description("Čítanie PLU")]
        ReadPLU = 157,

        /// <summary>
        /// [29] => Posielanie PLU 
        /// </summary>
        [System.ComponentModel.Description("Posielanie PLU ")]
        SetPLUWithoutQuantity = 29,

        /// <summary>
        /// [30] => Posielanie PLU 
        /// </summary>
        [System.ComponentModel.Description("Posielanie PLU ")]
        SetPLUWithQuantity = 30,

        #region Čtení denních informací (používá se při každé uzávěrce)

        /// <summary>
        /// [152] => Zistenie počtu PLU s nenulovým obratom
        /// </summary>
        [System.ComponentModel.Description("Zistenie počtu PLU s nenulovým obratom")]
        ReadCountSaledPLU = 152,

        /// <summary>
        /// [159] => Čítanie denného predaja
        /// </summary>
        [System.ComponentModel.Description("Čítanie denného predaja")]
        ReadSaledPLU = 159,

        /// <summary>
        /// [158] => Čítanie správy PLU
        /// </summary>
        [System.ComponentModel.Description("Čítanie správy PLU")]
        ReadReportPLU = 158,

        /// <summary>
        /// [12] => Vymazanie denného predaja
        /// </summary>
        [System.ComponentModel.Description("Vymazanie denného predaja")]
        DeleteSaledPLU = 12,

        #endregion Čtení denních informací (používá se při každé uzávěrce)

        #region Žurnál

        /// <summary>
        /// [164](3d) => Zistenie dlžky žurnálu
        /// </summary>
        [System.ComponentModel.Description("Zistenie dĺžky žurnálu")]
        JournalSize = 164,

        /// <summary>
        /// [162] => Čítanie žurnálu
        /// </summary>
        [System.ComponentModel.Description("Čítanie žurnálu")]
        ReadTextJournal = 162,

        /// <summary>
        /// [163] => Čítanie a mazanie žurnálu
        /// </summary>
        [System.ComponentModel.Description("Čítanie a mazanie žurnálu")]
        ReadAndDeleteTextJournal = 163,

        /// <summary>
        /// [35] => Vymazanie textového žurnálu
        /// </summary>
        [System.ComponentModel.Description("Vymazanie textového žurnálu")]
        DeleteTextJournal = 35,

        /// <summary>
        /// [33] => Vymazanie binárneho žurnálu
        /// </summary>
        [System.ComponentModel.Description("Vymazanie binárneho žurnálu")]
        DeleteBinaryJournal = 33,

        #endregion

        #endregion Programování a čtení dat v blocích

        #region Programování pokladen

        /// <summary>
        /// [16] => Programovanie predajných jednotiek
        /// </summary>
        [System.ComponentModel.Description("Programovanie predajných jednotiek")]
        SendUnitItem = 16,

        /// <summary>
        /// [4] => Programovanie tovarových skupín
        /// </summary>
        [System.ComponentModel.Description("Programovanie tovarových skupín")]
        SendDPT = 4,

        /// <summary>
        /// [46] => Programovanie programovateľných kláves
        /// </summary>
        [System.ComponentModel.Description("Programovanie programovateľných kláves")]
        SendQuickPLU = 46,

        /// <summary>
        /// [174] => Čítanie programovateľných kláves
        /// </summary>
        [System.ComponentModel.Description("Čítanie programovateľných kláves")]
        ReadQuickPLU = 174,

        /// <summary>
        /// [133](3d) => Čítanie daňových hladín
        /// </summary>
        [System.ComponentModel.Description("Čítanie daňových hladín")]
        ReadDPH = 133,

        /// <summary>
        /// [5] => Programovanie daňových hladín
        /// </summary>
        [System.ComponentModel.Description("Programovanie daňových hladín")]
        SendDPH = 5,

        /// <summary>
        /// [129] => Čítanie systémových príznakov
        /// </summary>
        [System.ComponentModel.Description("Čítanie systémových príznakov")]
        ReadSystemFlag = 129,

        #endregion

        #region Pomocné příkazy

        /// <summary>
        /// [144](3d) => Čítanie merných jednotiek
        /// </summary>
        [System.ComponentModel.Description("Čítanie merných jednotiek")]
        ReadUnitItems = 144,

        /// <summary>
        /// [255] => Čítanie parametrov pokladne
        /// </summary>
        [System.ComponentModel.Description("Čítanie parametrov pokladne")]
        ReadInfo = 255,

        #endregion

        #region Ovládání zařízení pokladen

        /// <summary>
        /// [65] => Otvorenie pokladničnej zásuvky
        /// </summary>
        [System.ComponentModel.Description("Otvorenie pokladničnej zásuvky")]
        OpenCashDrawer = 65,

        /// <summary>
        /// [66] => Tlač intervalovej uzávierky
        /// </summary>
        [System.ComponentModel.Description("Tlač intervalovej uzávierky")]
        PrintIntervalReport = 66,

        /// <summary>
        /// [67] => Vklad/výber z pokladničnej zásuvky
        /// </summary>
        [System.ComponentModel.Description("Vklad/výber z pokladničnej zásuvky")]
        CashInOut = 67,

        /// <summary>
        /// [155] => Čítanie fiškálnych informácií
        /// </summary>
        [System.ComponentModel.Description("Čítanie fiškálnych informácií")]
        ReadFiscalInfo = 155,

        #endregion
    }
}
