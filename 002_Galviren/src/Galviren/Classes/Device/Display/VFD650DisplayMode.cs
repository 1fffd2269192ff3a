/*
 * Follows the same scheme as the display layers: Mode1 is 49 and Mode2 is 50, so Mode1_2 is 51 =
 * 48 + 1 + 2.
 */
using System.Runtime.InteropServices;

namespace Galviren.Classes.Device.Display
{
    [ComVisible(false)]
    public enum VFD650DisplayMode
        : int
    {
        [LocalizedDescription("Display_TextMode1")]
        Mode1 = 49,

        [LocalizedDescription("Display_TextMode2")]
        Mode2 = 50,

        [LocalizedDescription("Display_TextMode12")]
        Mode1_2 = 51
    }
}
