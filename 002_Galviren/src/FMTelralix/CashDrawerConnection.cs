using System.Runtime.InteropServices;

namespace FMTelralix
{
    /// <summary>
    /// Where the cash drawer is wired for the Telralix device.
    /// </summary>
    [ComVisible(false)]
    public enum CashDrawerConnection
    {
        [System.ComponentModel.Description("Bez pokl. zás.")]
        None = 0,

        [System.ComponentModel.Description("Pokl. zás. cez tlačiareň")]
        Printer = 1,

        [System.ComponentModel.Description("Pokl. zás. cez FM")]
        Device = 2
    }
}
