/*
 * Keeps a client identifier in the logical call context and maps it to a Session held by
 * Core.Sessions. When no identifier is set, "Single" is used. WithClient hands a new identifier to
 * GlobalGalviren.OnSetCurrentSessionId for the length of one call and hands back the previous
 * value afterwards. Session starts a session on first access when the lookup finds none.
 */
using System;
using Galviren.Classes;

namespace Galviren.Core
{
    public class ClientSessionManagement
    {
        internal static string ClientIdentThread
        {
            get
            {
                // LogicalGetData data flows with the logical call context, so work started from
                // this context sees the same value.
                return System.Runtime.Remoting.Messaging.CallContext.LogicalGetData("ClientIdentThread") as string;
            }
            set 
            {
                System.Runtime.Remoting.Messaging.CallContext.LogicalSetData("ClientIdentThread", value);
            }
        }

        public static string ClientIdent 
        {
            get
            {
                return ClientIdentThread ?? "Single";                
            }            
        }

        public static Session QuerySession
        {
            get
            {
                return Core.Sessions.GetSession(ClientIdent);
            }            
        }

        public static void ClearCurrentSession()
        {
            Core.Sessions.RemoveSession(ClientIdent); 
        }

        public static Session Session
        {
            get
            {
                // When the lookup yields no session, the fallback starts a new one for the same
                // ClientIdent.
                return QuerySession.IfNone(() => { return Core.Sessions.StartSession(ClientIdent); });
            }
        }

        public static void WithClient(string ident, Action action)
        {
            // Wraps the Action as a Func<bool>, so both overloads share the switch-and-restore
            // logic; the bool result is discarded.
            WithClient(ident, () => { action(); return true;});
        }

        public static T WithClient<T>(string ident, Func<T> action)
        {
            // The previous identifier is captured before switching, so the finally block can
            // restore it even when the action throws.
            var current = ClientIdentThread;

            // A null or empty ident leaves the current identifier untouched, but the finally block
            // still reports the restore.
            if (!String.IsNullOrEmpty(ident))
                SetCurrentSessionId(ident);

            try
            {
                return action();
            }
            finally 
            {
                // A whitespace-only previous value counts as none and is reported as empty rather
                // than restored.
                if (!String.IsNullOrWhiteSpace(current))
                    SetCurrentSessionId(current);
                else
                    SetCurrentSessionIdEmpty();
            }
        }
        
        internal static void SetCurrentSessionId(string ident)
        {
            // Exceptions from the event handler are swallowed, so switching never throws. In
            // WithClient's finally block, this keeps a handler failure from masking the action's
            // own exception.
            try
            {
                Classes.GlobalGalviren.OnSetCurrentSessionId(null, new GlobalGalviren.SetCurrentSessionIdArgs { SessionId = ident });
            }
            catch { }
        }

        internal static void SetCurrentSessionIdEmpty()
        {
            try
            {
                // Empty arguments leave SessionId at its default.
                Classes.GlobalGalviren.OnSetCurrentSessionId(null, new GlobalGalviren.SetCurrentSessionIdArgs());
            }
            catch { }
        }
    }
}
