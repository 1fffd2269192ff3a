/*
 * Maps four brightness levels, labelled 40% to 100%, to the values 49 to 52; with no zero member,
 * default(BixolonBrightness) names no level.
 */
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace Galviren.Classes.Device.Display
{
    [ComVisible(false)]
    public enum BixolonBrightness
        : int
    {
        [Browsable(true)]
        [Description("40%")]
        N40 = 49,

        [Browsable(true)]
        [Description("60%")]
        N60 = 50,

        [Browsable(true)]
        [Description("80%")]
        N80 = 51,

        [Browsable(true)]
        [Description("100%")]
        N100 = 52
    }    
}
