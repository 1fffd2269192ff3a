/*
 * None is 0, but the server numbers differ from POSClientType, so convert by name rather than by
 * cast.
 */
namespace Galviren.Classes.ProcessingData
{
    public enum ListeningServerType
        : int
    {
        None = 0,

        FileServer = 1,

        WcfServer = 2,

        MirovikServer = 3,

        PomServer = 4
    }
}
