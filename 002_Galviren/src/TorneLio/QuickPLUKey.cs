/*
 * Key codes for programmable quick keys; values are sparse and not in declaration order, so a code
 * read from a device may match no member.
 */
using System;

namespace TorneLio
{
    /// <summary>
    /// Key codes of programmable quick keys
    /// </summary>
    public enum QuickPLUKey
    {
        Empty = 0,
        /// <summary>
        /// A second code for an empty key besides 0.
        /// </summary>
        Empty2 = 195,
        Key0 = 48,
        Key1 = 49,
        Key2 = 50,
        Key3 = 51,
        Key4 = 52,
        Key5 = 53,
        Key6 = 54,
        Key7 = 55,
        Key8 = 56,
        Key9 = 57,
        Key00 = 111,
        Decimal = 106,
        /// <summary>
        /// DTP at 79 is a key separate from the DPT1 to DPT10 group.
        /// </summary>
        DTP = 79,
        DPT1 = 97,
        DPT2 = 98,
        DPT3 = 99,
        DPT4 = 100,
        DPT5 = 101,
        DPT6 = 102,
        DPT7 = 103,
        DPT8 = 104,
        /// <summary>
        /// DPT9 and DPT10 do not follow DPT8 at 104 but jump to 196 and 197.
        /// </summary>
        DPT9 = 196,
        DPT10 = 197,
        Clear = 122,
        Repair = 110,
        EAN = 121,
        Scales = 108,
        Drawer = 118,
        Feed = 117,
        Multiply = 120,
        Price = 105,
        PLU = 112,
        Mode = 77,
        Kredit = 107,
        Check = 115,
        Subtotal = 109,
        Total = 116,
        Refund = 114,
        PaidOut = 44,
        ReceivedOnAccount = 46,
        Password = 113,
        Receipt = 89,
        Duplicate = 88,
        Discount = 45,
        Addon = 61,
        Question = 39,
        Calculator = 198,
    }
}
