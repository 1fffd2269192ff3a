/*
 * Gets, starts and removes Session objects, each keyed by a string session id.
 */
namespace Galviren.Core
{
    public interface ISessionsProvider
    {
        Session GetSession(string sessionId);
        Session StartSession(string sessionId);
        void RemoveSession(string sessionId);
    }
}
