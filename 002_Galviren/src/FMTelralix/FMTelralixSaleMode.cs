/*
 * Sale modes for the Telralix device; numbering starts at 1, so a zero default matches no member.
 */
using System.Runtime.InteropServices;

namespace FMTelralix
{
    [ComVisible(false)]
    public enum FMTelralixSaleMode
    {
        [System.ComponentModel.Description("Fiskálny mód (normálny predaj)")]
        Fiscal = 1,

        [System.ComponentModel.Description("Nefiskálny mód (textový mód)")]
        NoFiscal = 2,

        [System.ComponentModel.Description("Tréningový mód")]
        Training = 3
    }
}
