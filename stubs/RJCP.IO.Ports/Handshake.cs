// Stand-in for RJCP.IO.Ports.Handshake (RJCP serial library): the values the code sets, mapped onto System.IO.Ports.Handshake by SerialPortStream.
namespace RJCP.IO.Ports
{
    /// <summary>
    /// Flow control of a SerialPortStream. None is the plain default; RtsXOn is what the WS800 flash
    /// (UpgradeRXFlashVM) sets: RTS/CTS and XON/XOFF together.
    /// </summary>
    public enum Handshake
    {
        None,
        RtsXOn
    }
}
