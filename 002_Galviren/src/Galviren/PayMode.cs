/*
 * Payment terminal operations numbered 1 to 3 and 5, with no zero member; each has a localized
 * description key.
 */
using System.Runtime.InteropServices;
using Galviren.Core;

namespace Galviren
{
    [ComVisible(false)]
    public enum PayMode
    {
        [LocalizedDescription("PayMode_Debit")]
        Debit=1,

        [LocalizedDescription("PayMode_Refund")]
        Refund = 2,

        [LocalizedDescription("PayMode_Cancel")]
        Cancel= 3,

        [LocalizedDescription("PayMode_Reserve")]
        Reserve = 5
    }
}
