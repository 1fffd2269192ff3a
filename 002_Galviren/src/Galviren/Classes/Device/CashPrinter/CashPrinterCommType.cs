/*
 * Lists the three ways to reach a cash printer, numbered from 1, so default(CashPrinterCommType)
 * is 0 and names none of them; each member is browsable with a localized label.
 */
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace Galviren.Classes.Device.CashPrinter
{
    [ComVisible(false)]
    public enum CashPrinterCommType
        : int
    {

        [LocalizedDescription("CashPrinterCommTypeRS232")]
        [Browsable(true)]
        RS232 = 1,

        [LocalizedDescription("CashPrinterCommTypeWindowsPrinter")]
        [Browsable(true)]
        WindowsPrinter = 2,

        [LocalizedDescription("CashPrinterCommTypeTCPIP")]
        [Browsable(true)]
        TCPIP = 3

    }
}
