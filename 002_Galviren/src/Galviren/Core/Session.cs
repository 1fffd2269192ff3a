/*
 * Session keeps one object dictionary of items per session id. Sessions is a static front that
 * builds a single ISessionsProvider on first use and forwards get, start and remove calls to it.
 * The provider is an instance of the type passed to RegisterSessionProvider, or the in-memory
 * ElleNixSessionProvider when no type is set or creation fails. Registering a type drops the
 * cached provider, and the next access builds a new one.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Galviren.Core
{
    public class Session
    {
        private Dictionary<string, Object> sessionItems = new Dictionary<string, object>();

        public readonly string SessionId;

        public Session(string sessionId)
        {
            this.SessionId = sessionId;
        }

        /// <summary>
        /// A missing key gives defaultValue. A stored value of another type makes the cast throw
        /// InvalidCastException.
        /// </summary>
        public T GetItem<T>(string key, T defaultValue)
        {
            if (!sessionItems.ContainsKey(key)) { return defaultValue; }
            return (T)sessionItems[key];
        }

        public T GetItem<T>(string key, Func<T> getInitValue)
        {
            return (T)sessionItems.TryGetOrAdd(key, () => getInitValue.Invoke());
        }

        public void SetItem<T>(string key, T value)
        {
            // This overwrites any earlier value. Storing null keeps the key, so ContainsKey is
            // then true while ContainsKeyNotNull is false.
            sessionItems[key] = value;
        }

        public bool ContainsKey(string key)
        {
            return sessionItems.ContainsKey(key);
        }

        public bool ContainsKeyNotNull(string key)
        {
            return sessionItems.ContainsKey(key) && sessionItems[key] != null;
        }
    }

    public class Sessions
    {
        private static ISessionsProvider _sessionsProvider = null;
        private static readonly object initLock = new object();
        private static Type sessionProviderType = null;

        protected static ISessionsProvider SessionProvider
        {
            get
            {
                // The outer check skips the lock once a provider exists. The inner check stops two
                // threads that both waited on the lock from each creating one.
                if (_sessionsProvider == null)
                {
                    lock (initLock)
                    {
                        if (_sessionsProvider == null)
                        {
                            try
                            {
                                if (sessionProviderType != null)
                                {
                                    // A type that does not implement ISessionsProvider makes the
                                    // as cast yield null, and the finally block below replaces
                                    // that null.
                                    _sessionsProvider = Activator.CreateInstance(sessionProviderType) as ISessionsProvider;
                                }
                            }
                            catch { }
                            finally
                            {
                                // This runs whether creation threw, was skipped or gave null, so
                                // the getter falls back to the in-memory provider.
                                if (_sessionsProvider == null)
                                {
                                    _sessionsProvider = new ElleNixSessionProvider();
                                }
                            }
                        }
                    }
                }
                return _sessionsProvider;
            }
        }

        public static void RegisterSessionProvider(Type providerType)
        {
            lock (initLock)
            {
                sessionProviderType = providerType;
                // Sessions held by the old provider are not carried over to the provider built on
                // the next access.
                _sessionsProvider = null;
            }
        }

        public static Session GetSession(string sessionId)
        {
            return SessionProvider?.GetSession(sessionId);
        }
        public static Session StartSession(string sessionId)
        {
            // Ids that are null, empty or only whitespace are rejected here, before any provider
            // is built.
            if (string.IsNullOrWhiteSpace(sessionId)) { throw new Exception("Session ID cannot be empty."); }
            return SessionProvider?.StartSession(sessionId);
        }

        public static void RemoveSession(string sessionId)
        {
            SessionProvider?.RemoveSession(sessionId);
        }

        private class ElleNixSessionProvider : ISessionsProvider
        {
            private IDictionary<string, Session> sessions = new Dictionary<string, Session>();

            public Session GetSession(string sessionId)
            {
                return sessions.TryGetValue(sessionId ?? "", null);
            }

            public Session StartSession(string sessionId)
            {
                if (string.IsNullOrWhiteSpace(sessionId)) { throw new Exception("Session ID cannot be empty."); }
                return sessions.TryGetOrAdd(sessionId, () => new Session(sessionId));
            }

            public void RemoveSession(string sessionId)
            {
                // Dictionary.Remove returns false for an unknown id without throwing, and throws
                // ArgumentNullException for a null id.
                sessions.Remove(sessionId);
            }
        }
    }
}
