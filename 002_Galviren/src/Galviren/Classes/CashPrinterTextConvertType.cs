/*
 * Text encodings a cash printer can use. Each numbered member's value equals the code page given
 * in its description; for example, Windows1250 is 1250. None, Custom and Ascii take 0, 1 and 2
 * instead, so their values are not code pages. Only Custom uses a localized description key, and
 * the rest use fixed text.
 */
using System.Runtime.InteropServices;
using Galviren.Core;

namespace Galviren.Classes
{
    [ComVisible(false)]
    public enum CashPrinterTextConvertType
    {
        [System.ComponentModel.Description("Unicode (UTF8)")]
        None = 0,

        [System.ComponentModel.Description("Windows (1250)")]
        Windows1250 = 1250,

        [System.ComponentModel.Description("Nordic (865)")]
        Nordic = 865,

        [System.ComponentModel.Description("Latin 1 (1252)")]
        Latin1 = 1252,

        [System.ComponentModel.Description("Latin 2 (852)")]
        Latin2 = 852,

        [System.ComponentModel.Description("Euro (858)")]
        Euro = 858,

        [System.ComponentModel.Description("Cyrillic (1251)")]
        Cyrillic1251 = 1251,

        [System.ComponentModel.Description("Cyrillic (855)")]
        Cyrillic855 = 855,

        [System.ComponentModel.Description("Cyrillic #2 (866)")]
        Cyrillic2 = 866,

        [LocalizedDescription("CodePageTypeCustom")]
        Custom = 1,

        [System.ComponentModel.Description("ASCII")]
        Ascii = 2
    }
}
