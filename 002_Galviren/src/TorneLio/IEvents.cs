/*
 * IDispatch event interface for progress reporting; the fixed DispIds let late-bound COM clients
 * match handlers to start, progress and stop.
 */
using System.Runtime.InteropServices;

namespace TorneLio
{
    #region Structures

    [System.Runtime.InteropServices.InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IEvents
    {
        [DispId(1)]
        bool ProgressEvent(int i, int count, string text);

        [DispId(2)]
        void ProgressStartEvent();

        [DispId(3)]
        void ProgressStopEvent();
    }

    #endregion
}
