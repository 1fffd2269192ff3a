/*
 * Bar code symbologies numbered 1 to 8; only the zero member None carries a description attribute.
 */
using System.Runtime.InteropServices;
using Galviren.Core;

namespace Galviren
{
    [ComVisible(false)]
    public enum BarCodeType
    {

        [LocalizedDescription("Automatic")]
        None = 0,
        EAN8 = 1,
        EAN13 = 2,
        Code39 = 3,
        Code128 = 4,
        UPCA = 5,
        UPCB = 6,
        ITF=7,
        CODABAR=8
    }
}
