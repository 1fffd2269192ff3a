/*
 * Numbers the layers 49 to 51 in a row, so Layer3 is 51 here but 52 in VFD650DisplayLayer; do not
 * cast between the two enums.
 */
using System.Runtime.InteropServices;

namespace Galviren.Classes.Device.Display
{
    [ComVisible(false)]
    public enum VFD650Layer
        : int
    {
        Layer1 = 49,

        Layer2 = 50,

        Layer3 = 51
    }
}
