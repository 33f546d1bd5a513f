/*
 * Turns a Slot's transmitter settings into a 16-byte frame; only encoding exists, as ToModel
 * throws. Byte 3 is derived rather than copied: it is 1 when TxPreampGain is below 20, so a gain
 * of 15 gives 1 and a gain of 20 gives 0.
 */
using System;
using LorneDex.WS800.Model;
using LorneDex.WS800.Model.Command;
using LorneDex.WS800.Model.Slot;
using LorneDex.WS800.Repository.Command.Adapter;

namespace LorneDex.WS800.Repository.Command.RenlatoCommand
{
    class SetTXParamsAdapter : ICommandAdapter
    {
        #region Implementation of ICommandAdapter
        public object ToCommandData(object model)
        {
            // A model that is null or not a Slot leaves slot null, so building the frame throws.
            var slot = model as Model.Slot.Slot;
            // The frame is 16 bytes and byte 14 is always 0. Enum values are sent as their numeric
            // value, so reordering those enums changes the wire data.
            var data = new byte[16]
            {
                (byte)slot.RfChannel.ChannelNumber,
                (byte)slot.TxPreampGain,
                (byte)slot.TxRfPower,
                (byte)(slot.TxPreampGain<20 ? 1 : 0),
                (byte)slot.PowerSwitchMode,
                (byte)slot.ButtonMode,
                (byte)slot.MuteMode,
                (byte)slot.TxLock,
                0, 0, 0, 0, 0, 0, 0, 0
            };
            data[8] = (byte)slot.StandbyMode;
            // Boolean settings go out as 1 for true and 0 for false.
            data[9] = (byte)(slot.TxGainLock? 1 : 0);
            data[10] = (byte)slot.LowCut;
            data[11] = (byte)(slot.Redundancy ? 1 : 0);
            data[12] = (byte)(slot.AutoScan);
            data[13] = (byte)(slot.LEDMode);
            data[15] = (byte)slot.ChannelMode;
            return data;
        }

        public object ToModel(object commandData)
        {
            throw new NotImplementedException();
        }
        #endregion
    }
}
