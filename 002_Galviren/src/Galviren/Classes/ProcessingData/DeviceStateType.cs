/*
 * Unknown is zero, so a state that was never set reads as Unknown.
 */
using System.Runtime.InteropServices;

namespace Galviren.Classes.ProcessingData
{
    [ComVisible(false)]
    public enum DeviceStateType :
        int
    {
        Unknown = 0,

        Connected = 1,

        Error = 2,

        Warning = 3
    }
}
