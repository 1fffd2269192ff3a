/*
 * Iter runs an action on each element of a sequence, in enumeration order.
 */
using System.Collections.Generic;
using static Galviren.NULLSupport;
namespace Galviren
{
    public class IEnumerableExtensions
    {
        public static void Iter<T>(IEnumerable<T> list, System.Action<T> iter)
        {
            foreach (T val in list)
                iter(val);
        }
    }

}
