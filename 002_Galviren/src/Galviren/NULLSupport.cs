/*
 * Helpers branch on whether a value is null. Every overload goes through the two-function Match,
 * which calls ifNone for null and otherwise ifSome.
 */
using System;
namespace Galviren
{
    public static class NULLSupport
    {
        public static R Match<T, R>(this T obj, Func<T, R> ifSome, Func<R> ifNone)
           => obj == null ? ifNone() : ifSome(obj);
        /// <summary>
        /// Each action is wrapped in a function that returns a dummy true, so it can reuse the
        /// value-returning Match.
        /// </summary>
        public static void Match<T>(this T obj, Action<T> ifSome, Action ifNone)
            => Match(obj, __ => { ifSome(obj); return true; }, () => { ifNone(); return true; });
        public static void IfNone<T>(this T obj, Action ifNone)
            => Match(obj, __ => {}, ifNone);
        /// <summary>
        /// Returns obj itself when it is not null, otherwise the fallback's result.
        /// </summary>
        public static T IfNone<T>(this T obj, Func<T> ifNone)
             => Match(obj, __ => obj, ifNone);
        public static void IfSome<T>(this T obj, Action<T> ifSome)
            => Match(obj, ifSome, () => {});
    }
}
