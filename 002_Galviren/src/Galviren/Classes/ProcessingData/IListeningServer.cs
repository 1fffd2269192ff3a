/*
 * Declares start and stop control and state for a listening server; its Dispose is not from
 * IDisposable, so a using statement cannot take it.
 */
namespace Galviren.Classes.ProcessingData
{
    public interface IListeningServer
    {
        void StartLisening();
        void StopLisening();
        bool IsLisening { get; }
        bool IsActive { get; }
        void Dispose();
        ListeningServerState ServerState { get; }
    }
}
