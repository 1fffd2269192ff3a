/*
 * Bill kinds; None is the zero default and PaperPayment the only other.
 */
namespace Galviren
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public enum BillType
    {
        None = 0,
        PaperPayment = 1
    }
}
