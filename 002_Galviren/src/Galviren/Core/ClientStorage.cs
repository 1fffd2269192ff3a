/*
 * Static helpers that read, write and check items in the session reached through
 * ClientSessionManagement.Session, so callers need no session reference of their own.
 */
using System;

namespace Galviren.Core
{
    public class ClientStorage
    {
        public static T GetItem<T>(string key, Func<T> getInitValue)
        {
            return ClientSessionManagement.Session.GetItem<T>(key, getInitValue);
        }

        public static void SetItem<T>(string key, T value)
        {
            ClientSessionManagement.Session.SetItem<T>(key, value);
        }

        public static bool IsSet(string key)
        {
            return ClientSessionManagement.Session.ContainsKeyNotNull(key);
        }
    }
}
