/*
 * Paper handling modes after a bill, with Undefined as the zero default.
 */
namespace Galviren
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public enum BillCutMode
    {
        Undefined= 0,
        Rolled= 1,
        Cut = 2,
        CutAndRolled = 3 ,
        NoAction=4
    }
}
