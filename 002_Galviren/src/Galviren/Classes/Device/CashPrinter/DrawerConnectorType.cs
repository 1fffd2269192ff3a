/*
 * Chooses the connector a cash drawer uses; None is the zero value, so an unset setting reads as
 * None, and all three members are browsable with localized labels.
 */
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace Galviren.Classes.Device.CashPrinter
{
    [ComVisible(false)]
    public enum DrawerConnectorType
    {

        [LocalizedDescription("DrawerConnectorTypeNone")]
        [Browsable(true)]
        None = 0,

        [LocalizedDescription("DrawerConnectorTypePin42")]
        [Browsable(true)]
        Pin42 = 1,

        [LocalizedDescription("DrawerConnectorTypePin45")]
        [Browsable(true)]
        Pin45 = 2
    }
}
