/*
 * Defines the PayTermEcr link type and bank option; both start at 0, so unset values are RS232 and
 * CSOB.
 */
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace Galviren.Classes.Device.PayTermEcr
{
    [ComVisible(false)]
    public enum PtcCommType
        : int
    {
        [Description("RS232 alebo USB")]
        RS232 = 0,

        [Description("TCP/IP")]
        TCPIP = 1
    }

    [ComVisible(false)]
    public enum PtcBankCommType
        : int
    {
        [Description("CSOB")]
        CSOB = 0,

        [Description("Tatrabanka")]
        TB = 1
    }
}
