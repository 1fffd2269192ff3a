/*
 * Extension methods read, create, update and remove dictionary entries by key. The create, update
 * and remove paths lock on the dictionary instance itself, so they only coordinate with other code
 * that locks the same object.
 */
using static Galviren.IEnumerableExtensions;

namespace Galviren
{
    using System.Collections.Generic;
    using System.Linq;
    public static class DictionaryExtensions
    {
        /// <summary>
        /// Checks ContainsKey before using the indexer, so a missing key never throws. Instead it
        /// returns the factory's result, or default(T) when no factory is given.
        /// </summary>
        public static T TryGetValue<K, T>(this IDictionary<K, T> dic, K key, System.Func<T> defaultValue = null)
        {
            if (!dic.ContainsKey(key))
            {
                if (defaultValue == null) return default(T);
                return defaultValue();
            }
            return dic[key];
        }
        public static T TryGetOrAdd<K, T>(this IDictionary<K, T> dic, K key, System.Func<T> create)
        {
            // The key is checked once without the lock, then again inside lock(dic). Only a caller
            // that still finds it missing runs create and stores the result, so a value added
            // meanwhile is returned rather than replaced.
            return TryGetValue(dic, key, () =>
            {
                lock (dic)
                {
                    return TryGetValue(dic, key, () =>
                    {
                        var rtn = create();
                        dic[key] = rtn;
                        return rtn;
                    });
                }
            });
        }
        public static void TryUpdate<K, T>(this IDictionary<K, T> dic, K key, System.Func<T, T> update)
        {
            lock (dic)
            {
                // A missing key is ignored and update is never called for it.
                if (dic.ContainsKey(key))
                    dic[key] = update(dic[key]);
            }
        }
        public static void TryRemove<K, T>(this IDictionary<K, T> dic, System.Func<KeyValuePair<K, T>, bool> predicte)
        {
            lock(dic)
            {
                // ToList copies the matching pairs first, so the removals don't change the
                // dictionary while Where is still enumerating it.
                Iter(dic.Where(predicte).ToList(),
                    k=>dic.Remove(k.Key));
            }
        }
    }
}
