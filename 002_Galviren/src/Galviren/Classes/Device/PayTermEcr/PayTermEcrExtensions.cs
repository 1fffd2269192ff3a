using System.Linq;

namespace Galviren.Classes.Device.PayTermEcr
{
    internal static class PayTermEcrExtensions
    {
        /// <summary>
        /// True, ak je hodnota v zozname (napr. result.InList(0, 1, 9)).
        /// </summary>
        public static bool InList<T>(this T value, params T[] list)
        {
            return list != null && list.Contains(value);
        }
    }
}
