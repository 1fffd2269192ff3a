/*
 * Kinds of device a configuration can drive. Browsable(false) hides IPPrinter and
 * FiskalPROTerminal from property grids and similar ComponentModel browsing. Fixed Description
 * texts name specific models, while LocalizedDescription gives a key instead.
 */
using System.ComponentModel;
using System.Runtime.InteropServices;
using Galviren.Core;

namespace Galviren
{
    [ComVisible(false)]
    public enum DeviceType
    {
        /// <summary>
        /// Not selected
        /// </summary>
        [LocalizedDescription("DeviceTypeNotSelected")]
        None = 0,

        /// <summary>
        /// Values start at 6; unlisted numbers are not valid types.
        /// </summary>
        [Browsable(true)]
        [Description("Telbetec - EFox")]
        TelbetecFP = 6,

        [Browsable(true)]
        [Description("Telralix - FT4000")]
        FM4000 = 7,

        [Browsable(true)]
        [Description("Telbetec - reg. pokladňa")]
        TelbetecReg = 8,

        /// <summary>
        /// ConfigDevice gives this type 3 price decimals, the only type with that value.
        /// </summary>
        [Browsable(true)]
        [Description("lorviTo POS Manažér - Server")]
        POSServerClient = 9,

        [Browsable(true)]
        [LocalizedDescription("DeviceTypeCashPrinter")]
        CashPrinter = 10,

        [Browsable(true)]
        [LocalizedDescription("DeviceTypeDisplay")]
        Display = 11,
      
        [Browsable(true)]
        [Description("BOWA – Pegas FM06/Pegassino FT (v2)")]
        PegasFM06 = 12,

        [Browsable(true)]
        [Description("Elektronická Evidence Tržeb")]
        EET = 13,

        /// <summary>
        /// Printer on the network; no longer offered, no driver.
        /// </summary>
        [Browsable(false)]
        IPPrinter = 14,

        [Browsable(true)]
        [Description("A3Soft - FiskalPRO")]
        FiskalPRO = 15,
        
        /// <summary>
        /// Jumps to 50 after FiskalPRO at 15, leaving 16 to 49 unused; this hidden member still has
        /// a description key.
        /// </summary>
        [Browsable(false)]
        [LocalizedDescription("DeviceTypeFiskalPROTerminal")]
        FiskalPROTerminal = 50,

        /// <summary>
        /// The three payment terminal types continue from 51 to 53.
        /// </summary>
        [Browsable(true)]
        [Description("Plat.Terminál - CSOB")]
        PayTermEcr = 51,

        [Browsable(true)]
        [Description("Plat.Terminál - Tatrabanka")]
        PayTermEcrTB = 52,
             
        [Browsable(true)]
        [Description("Plat.Terminál - FiskalPRO")]
        PayFiskalPRO = 53
    }
}
