using System.ComponentModel;
using System.Runtime.InteropServices;

namespace Galviren.Classes.Device.Elfp
{
    [ComVisible(false)]
    public enum ElfpConnType
        : int
    {
        [Description("USB")]
        [Browsable(true)]
        USB = 1,

        [Description("RS232")]
        [Browsable(true)]
        RS232 = 2,

        [Description("TCP/IP")]
        [Browsable(true)]
        TCPIP = 3
    }

    /// <summary>
    /// None asks for the mechanism to be detected automatically.
    /// </summary>
    [ComVisible(false)]
    public enum PrinterMechanicType
        : int
    {
        [Description("Zistiť automaticky")]
        [Browsable(true)]
        None = 0,

        [Description("Ihličková tlačiareň")]
        DotPrinter = 1,

        [Description("Termo tlačiareň")]
        TermoPrinter = 2
    }


    /// <summary>
    /// The training mode has no counterpart in PegasSaleMode or FiskalPROSaleMode.
    /// </summary>
    [ComVisible(false)]
    public enum SaleMode
        : int
    {
        [Description("Fiskálny mód (normálny predaj)")]
        Fiscal = 1,

        [Description("Nefiskálny mód (textový mód)")]
        NoFiscal = 2,

        [Description("Tréningový mód")]
        Training = 3
    }
}
