/*
 * Holds four boolean results of a device check, ReadyForSaleErrorMessage included, all false until
 * set.
 */
namespace Galviren.Classes
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class TestDeviceInfo
    {
        public bool DeviceConnected { get; set; }
        public bool ReadyForSale { get; set; }
        public bool ReadyForSaleErrorMessage { get; set; }
        public bool ReadyForPrinting { get; set; }
    }
}
