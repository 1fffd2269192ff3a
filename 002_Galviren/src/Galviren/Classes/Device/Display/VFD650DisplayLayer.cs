/*
 * Lists single layers and their combinations with the values 49 to 55. For a combination, its
 * value minus 48 is the sum of its parts' values minus 48 (Layer1 1, Layer2 2, Layer3 4); for
 * example, Layer1_3 is 53 = 48 + 1 + 4.
 */
using System.Runtime.InteropServices;

namespace Galviren.Classes.Device.Display
{
    [ComVisible(false)]
    public enum VFD650DisplayLayer
        : int
    {
        [LocalizedDescription("Display_Layer1")]
        Layer1 = 49,

        [LocalizedDescription("Display_Layer2")]
        Layer2 = 50,

        [LocalizedDescription("Display_Layer12")]
        Layer1_2 = 51,

        [LocalizedDescription("Display_Layer3")]
        Layer3 = 52,

        [LocalizedDescription("Display_Layer13")]
        Layer1_3 = 53,

        [LocalizedDescription("Display_Layer23")]
        Layer2_3 = 54,

        [LocalizedDescription("Display_Layer123")]
        Layer1_2_3 = 55
    }
}
