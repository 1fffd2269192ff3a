/*
 * Whether a sale is sent, printed or both; SendAndPrint is the zero default.
 */
using System.Runtime.InteropServices;

namespace Galviren
{
    [ComVisible(false)]
    public enum EETSaleMode
    {
        SendAndPrint=0 ,
        Print=1, 
        Send =2     
    }
}
