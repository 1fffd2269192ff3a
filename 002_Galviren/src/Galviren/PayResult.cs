/*
 * Outcome of a payment: Approved is zero, and DeclineLocal sits apart at 9 beside the plain
 * Decline.
 */
using System.Runtime.InteropServices;
using Galviren.Core;

namespace Galviren
{
    [ComVisible(false)]
    public enum PayResult
    {
        [LocalizedDescription("PayResult_Approved")]
        Approved = 0,

        [LocalizedDescription("PayResult_Decline")]
        Decline = 1,

        [LocalizedDescription("PayResult_DeclineLocal")]
        DeclineLocal = 9
    }

}
