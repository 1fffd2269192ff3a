/*
 * Offers the fiscal and non-fiscal modes with the same values and labels as the first two Elfp
 * SaleMode members; there is no zero member.
 */
using Galviren.Classes.Device.ServerService;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace Galviren.Classes.Device.Pegas
{
    [ComVisible(false)]
    public enum PegasSaleMode
        : int
    {
        [Description("Fiskálny mód (normálny predaj)")]
        Fiscal = 1,

        [Description("Nefiskálny mód (textový mód)")]
        NoFiscal = 2
    }
}
