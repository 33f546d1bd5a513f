namespace LorneDex.WS800.Repository.Command.Adapter;

/// <summary>
/// The slot's transmitter settings as three bytes with the bit layout of ReadStatus bytes 5, 10
/// and 12 (GetStatusAdapter), so the receiver can copy them into its status record:
/// [0] AES bit 7, channel mode bit 6, power switch bits 5-4, RF power bits 3-2, low cut bit 1,
/// pad bit 0; [1] gain lock bit 6, RF standby bit 5 (the BER bits stay 0); [2] button mode bits
/// 5-4, transmitter type bits 3-2, mute mode bit 1, lock bit 0.
/// </summary>
public class SetTelemAdapter : GenericCommandAdapter, ICommandAdapter
{
    public object ToCommandData(object model)
    {
        var slot = (Model.Slot.Slot)model;
        var settings = ((int)slot.AesEncryption << 7) & 0x80 |
                       ((int)slot.SlotMode << 6) & 0x40 |
                       ((int)slot.PowerSwitchMode << 4) & 0x30 |
                       ((int)slot.TxRfPower << 2) & 0x0C |
                       ((int)slot.LowCut << 1) & 0x02 |
                       (int)slot.Pad & 0x01;
        var rf = (slot.TxGainLock ? 0x40 : 0) |
                 ((int)slot.StandbyMode << 5) & 0x20;
        var transmitter = ((int)slot.ButtonMode << 4) & 0x30 |
                          ((int)slot.TxType << 2) & 0x0C |
                          ((int)slot.MuteMode << 1) & 0x02 |
                          (int)slot.TxLock & 0x01;
        return new[] { (byte)settings, (byte)rf, (byte)transmitter };
    }
}
