/*
 * Chooses Top, Bottom or None for a logo position; None is zero, so a default value means no
 * position, and each member is browsable with a localized label.
 */
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace Galviren.Classes.Device.CashPrinter
{
    [ComVisible(false)]
    public enum LogoPosition : int
    {

        [LocalizedDescription("CashPrinterLogoPositionNone")]
        [Browsable(true)]
        None = 0,

        [LocalizedDescription("CashPrinterLogoPositionTop")]
        [Browsable(true)]
        Top = 1,

        [LocalizedDescription("CashPrinterLogoPositionBottom")]
        [Browsable(true)]
        Bottom = 2

    }
}
