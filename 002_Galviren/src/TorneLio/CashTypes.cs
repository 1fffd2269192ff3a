using System;
using System.Runtime.InteropServices;

namespace TorneLio
{
    /// <summary>
    /// Fixed GUID keeps the COM type identity stable; values are register model codes, so they must
    /// not be renumbered.
    /// </summary>
    [Guid("22F3256D-ECEC-3BD6-A37B-D49C9BE349EC")]
    public enum CashType
    {
        /// <summary>
        ///  Nezvolene
        /// </summary>
        [System.ComponentModel.Description("Nezvolené")]
        None = 0,

        /// <summary>
        /// Euro 2000M, 8x32 PLU
        ///  Euro 2000M (2400PLU)
        /// </summary> 
        [System.ComponentModel.Description("Euro 2000M")]
        [System.ComponentModel.Browsable(false)]
        Euro2000M = 1001,

        /// <summary>
        /// Euro 2000M ALPHA (2400PLU)
        /// </summary>
        [System.ComponentModel.Description("Euro 2000M Alpha (2400PLU)")]
        [System.ComponentModel.Browsable(false)]
        Euro2000MAlpha2400PLU = 0,

        /// <summary>
        /// Euro 2000T ALPHA (2400PLU)
        /// </summary>
        [System.ComponentModel.Description("Euro 2000T Alpha (2400PLU)")]
        [System.ComponentModel.Browsable(false)]
        Euro2000TAlpha2400PLU = 1,

        /// <summary>
        /// Euro 2000M ALPHA (10000PLU)
        /// </summary>
        [System.ComponentModel.Description("Euro 2000M Alpha (10000PLU)")]
        [System.ComponentModel.Browsable(false)]
        Euro2000MAlpha10000PLU = 4,

        /// <summary>
        /// Euro 2000T ALPHA (10000PLU)
        /// </summary>
        [System.ComponentModel.Description("Euro 2000T Alpha (10000PLU)")]
        [System.ComponentModel.Browsable(false)]
        Euro2000TAlpha10000PLU = 5,

        /// <summary>
        /// Euro 2000TE ALPHA (2400PLU)
        /// </summary>  
        [System.ComponentModel.Description("Euro 2000TE Aplha (2400PLU)")]
        [System.ComponentModel.Browsable(false)]
        Euro2000TEAlpha2400PLU = 6,

        /// <summary>
        /// Euro 2000TE ALPHA (6000PLU)
        /// </summary>
        [System.ComponentModel.Description("Euro 2000TE Alpha (6000PLU)")]
        [System.ComponentModel.Browsable(false)]
        Euro2000TEAlpha6000PLU = 7,

        /// <summary>
        /// Euro 500T HANDY (2100PLU)
        /// </summary>
        [System.ComponentModel.Description("Euro 500T Handy (2100PLU)")]
        [System.ComponentModel.Browsable(false)]
        Euro500THandy2100PLU = 10,

        /// <summary>
        /// Euro 500T HANDY (10000PLU)
        /// </summary>
        [System.ComponentModel.Description("Euro 500T Handy (10000PLU)")]
        [System.ComponentModel.Browsable(false)]
        Euro500THandy10000PLU = 11,

        /// <summary>
        /// Euro 500TX HANDY  (2100PLU)
        /// </summary>
        [System.ComponentModel.Description("Euro 500TX Handy (2100PLU)")]
        [System.ComponentModel.Browsable(false)]
        Euro500TXHandy2100PLU = 13,

        /// <summary>
        /// Euro 500TX HANDY (10000PLU)
        /// </summary>
        [System.ComponentModel.Description("Euro 500TX Handy (10000PLU)")]
        [System.ComponentModel.Browsable(false)]
        Euro500TXHandy10000PLU = 14,

        /// <summary>
        /// Euro 500TE HANDY (2400PLU)
        /// </summary>
        [System.ComponentModel.Description("Euro 500TE Handy (2400PLU)")]
        [System.ComponentModel.Browsable(false)]
        Euro500TEHandy2400PLU = 20,

        /// <summary>
        /// Euro 500TE HANDY (5400PLU)
        /// </summary>
        [System.ComponentModel.Description("Euro 500TE Handy (5400PLU)")]
        [System.ComponentModel.Browsable(false)]
        Euro500TEHandy5400PLU = 21,

        /// <summary>
        /// EURO 500FP HANDY
        /// </summary>
        [System.ComponentModel.Description("Euro 500FP Handy")]
        [System.ComponentModel.Browsable(false)]
        Euro500FPHandy = 64,

        /// <summary>
        /// Euro 100T F
        /// </summary>
        [System.ComponentModel.Description("Euro 100T F")]
        EuroF100T = 67,

        /// <summary>
        /// Euro 200TE F
        /// </summary>
        [System.ComponentModel.Description("Euro 200TE F")]
        EuroF200TE = 70,

        /// <summary>
        /// Euro 200TX F
        /// </summary>
        [System.ComponentModel.Description("Euro 200TX F")]
        EuroF200TX = 71,

        /// <summary>
        /// Euro 2100TE F
        /// </summary>
        [System.ComponentModel.Description("Euro 2100TE F")]
        EuroF2100TE = 72,

        /// <summary>
        /// Euro 2000T F
        /// </summary>
        [System.ComponentModel.Description("Euro 2000T F")]
        EuroF2000T = 75,

        /// <summary>
        ///  Euro 2000TE F
        /// </summary>
        [System.ComponentModel.Description("Euro 2000TE F")]
        EuroF2000TE = 76,

        /// <summary>
        /// Euro 500T HANDY F
        /// </summary>
        [System.ComponentModel.Description("Euro 500T Handy F")]
        EuroF500THandy = 77,

        /// <summary>
        /// Euro 500TE Handy F
        /// </summary>
        [System.ComponentModel.Description("Euro 500TE Handy F")]
        EuroF500TEHandy = 78,

        /// <summary>
        /// Euro 500 TX Handy F
        /// </summary>
        [System.ComponentModel.Description("Euro 500TX Handy F")]
        EuroF500TXHandy = 79,

        /// <summary>
        /// Euro 500 FP dotykový registračný systém
        /// </summary>
        [System.ComponentModel.Description("Euro 500 FP F")]
        EuroF500FP = 80,

        /// <summary>
        /// Euro 50 Mini
        /// </summary>
        [System.ComponentModel.Description("Euro 50 Mini/Medi/Smart")]
        [System.ComponentModel.Browsable(true)]
        EuroF50Mini = 10001,

        /// <summary>
        /// Euro 150 Flexy
        /// </summary>
        [System.ComponentModel.Description("Euro 150 Flexy")]
        [System.ComponentModel.Browsable(true)]
        EuroF150Flexy = 10002,

        /// <summary>
        /// Euro 50 Cash
        /// </summary>
        [System.ComponentModel.Description("Euro 50 Cash")]
        [System.ComponentModel.Browsable(true)]
        EuroF50Cash = 10003,

        /// <summary>
        /// Kódy typu zariadenia 22..30; ConfigRegTelbetec.CashType ich prevedie na podporovaný model.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        FP22OT = 22,
        [System.ComponentModel.Browsable(false)]
        FP23 = 23,
        [System.ComponentModel.Browsable(false)]
        FP26KTR54 = 26,
        [System.ComponentModel.Browsable(false)]
        FP27KTR54 = 27,
        [System.ComponentModel.Browsable(false)]
        FP28 = 28,
        [System.ComponentModel.Browsable(false)]
        FP29KTR54 = 29,
        [System.ComponentModel.Browsable(false)]
        FP30KTR54 = 30,

        /// <summary>
        /// Euro 130T F / Euro 102T F (kódy 27, 30 / 28 z Cash.ConvertCashType)
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        EuroF130T = FP27KTR54,
        [System.ComponentModel.Browsable(false)]
        EuroF102T = FP28,
    }

    /// <summary>
    /// Short model family codes; only the 10001 to 10003 values equal their CashType counterparts.
    /// </summary>
    [ComVisible(false)]
    public enum CashShortType
    {
        Unknown = 0,
        EuroF2100 = 14,
        EuroF100 = 15,
        EuroF200 = 16,
        EuroF2000TAlpha = 17,
        EuroF2000TEAlpha = 18,
        EuroF500THandy = 19,
        EuroF500TEHandy = 20,
        EuroF500TXHandy = 21,
        EuroF500FP = 22,
        EuroF50Mini = 10001,
        EuroF150Flexy = 10002,
        EuroF50Cash = 10003,
    }
}
