/*
 * Chooses the server type for a POS client; None is zero. PomServer is Browsable(false) and so is
 * hidden from attribute-driven lists. MirovikServer is 2 here but 3 in ListeningServerType.
 */
using System.ComponentModel;

namespace Galviren.Classes.Device.ServerService
{
    public enum POSClientType
        : int
    {

        [LocalizedDescription("POSClientType_None")]
        [Browsable(true)]
        None = 0,

        [LocalizedDescription("POSClientType_WCFServer")]
        [Browsable(true)]
        WCFServer = 1,

        [LocalizedDescription("POSClientType_Cloud")]
        [Browsable(true)]
        MirovikServer = 2,

        [LocalizedDescription("POMClientType_Cloud")]
        [Browsable(false)]
        PomServer = 3
    }
}
