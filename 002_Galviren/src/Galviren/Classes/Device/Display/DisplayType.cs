/*
 * Selects one of two display kinds, numbered 1 and 2; there is no zero member, so an unset
 * DisplayType matches neither.
 */
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace Galviren.Classes.Device.Display
{
    [ComVisible(false)]
    public enum DisplayType
    : int
    {
        [Browsable(true)]
        [Description("VFD-650 (VFD-450)")]
        VFD650 = 1,

        [Browsable(true)]
        [Description("Standard / Bixolon")]
        Bixolon = 2
    }
}
