/*
 * USB driver check result with OK 0, NOK 1, Checking 2 and Unknown 3. OK, not Unknown, is the zero
 * default.
 */
using System.ComponentModel;

namespace LorneDex.WS800.Model.Update
{
    public enum UsbDriverStatus
    {
        [Description("USB_INSTALLED_OK")]
        OK,
        [Description("USB_NOT_INSTALLED")]
        NOK,
        [Description("USB_CHECKING")]
        Checking,
        [Description("USB_UNKNOWN")]
        Unknown
    }
}
