/*
 * Where the text of a bar code is printed; the zero value None uses the same Automatic description
 * key as BarCodeType.None.
 */
using System.Runtime.InteropServices;
using Galviren.Core;

namespace Galviren
{
    [ComVisible(false)]
    public enum BarCodeStringPosition
    {
        [LocalizedDescription("Automatic")]
        None = 0,

        [LocalizedDescription("BarCodeStringPositionHide")]
        Hide = 1,

        [LocalizedDescription("BarCodeStringPositionAboveCode")]
        AboveCode = 2,

        [LocalizedDescription("BarCodeStringPositionBelowCode")]
        BelowCode = 3
    }
}
