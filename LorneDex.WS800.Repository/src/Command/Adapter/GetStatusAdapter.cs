/*
 * Decodes a status reply into one Slot for each 14-byte block, unpacking RF, transmitter, audio,
 * battery, volume and BER fields from bit masks at fixed offsets within the block. The final body
 * byte is read separately as an eight-entry mute bit array. That array is stored in a static
 * Receiver field when the command's Slot is 0 or 4. Slot numbers are 1-based and follow on from
 * command.Slot.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using LorneDex.WS800.Model;
using LorneDex.WS800.Model.Command;
using LorneDex.WS800.Model.Slot;
using log4net;

namespace LorneDex.WS800.Repository.Command.Adapter
{
    public class GetStatusAdapter : GenericCommandAdapter, ICommandAdapter
    {
        /// <summary>
        /// Masks by block byte: byte 4 holds Diversity, TxStatus, BatType and both antenna clips.
        /// Byte 5 holds AesStatus, ChannelMode, PowerSwitchMode, TxRfPower, LowCut and AudioPad.
        /// Byte 10 holds RfStandby, TxGainLock and MsBerBits, byte 12 holds ButtonMode, TxModel,
        /// LogicMute and TxLock, and byte 13 holds TxPreampGain.
        /// </summary>
        private const int BytesPerSlot = 14;
        private const int Diversity = 0b10000000;
        private const int TxStatus = 0b01100000;
        private const int BatType = 0b00011000;
        private const int AntenaClipA = 0b00000010;
        private const int AntenaClipB = 0b00000001;
        private const int AesStatus = 0b10000000;
        private const int ChannelMode = 0b01000000;
        private const int PowerSwitchMode = 0b00110000;
        private const int TxRfPower = 0b00001100;
        private const int LowCut = 0b00000010;
        private const int AudioPad = 0b00000001;
        private const int RfStandby = 0b00100000;
        private const int MsBerBits = 0b00000111;
        private const int ButtonMode = 0b00110000;
        private const int TxModel = 0b00001100;
        private const int LogicMute = 0b00000010;
        private const int TxLock = 0b00000001;
        private const int TxPreampGain = 0b00111111;
        private const int TxGainLock = 0b01000000;

        public object ToCommandData(object model)
        {
            return null;
        }
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        public object ToModel(object commandData)
        {
            var command = commandData as Model.Command.Command;
             
            var body = command.Body;
            var slot = command.Slot;
            // The last byte becomes an array of eight bits, with index 0 as bit 0.
            var muteData = ConvertToIntArray(body[command.Body.Length-1]);
            // A body of 14 × n + 1 bytes gives n slots, because the trailing mute byte lies in the
            // remainder that integer division drops.
            var slotsLength =command.Body.Length / BytesPerSlot;
            var models = new List<Slot>();
            for (var i = 0; i < slotsLength; i++)
            {
                var model = new Slot();
                var index = i * BytesPerSlot;
                var antennaClipA = (body[index + 4] & AntenaClipA) >> AdapterUtils.Shift(AntenaClipA);
                var antennaClipB = (body[index + 4] & AntenaClipB) >> AdapterUtils.Shift(AntenaClipB);
                model.RfChannel = new Channel(body[index + 3], body[index], body[index + 1], antennaClipA, antennaClipB);

                //Scaling audio level to a range between 0 and 100 
                model.AudioLevel = (body[index + 2])* 100 / 48;
                model.RfChannel.Diversity = (Diversity) ((body[index + 4] & Diversity) >> AdapterUtils.Shift(Diversity));
                model.TxStatus = (TxStatus) ((body[index + 4] & TxStatus) >> AdapterUtils.Shift(TxStatus));
                model.AesEncryption = (AesEncryption)((body[index + 5] & AesStatus) >> AdapterUtils.Shift(AesStatus));
                model.SlotMode = (ChannelMode)((body[index + 5] & ChannelMode) >> AdapterUtils.Shift(ChannelMode));
                model.PowerSwitchMode = (PowerSwitchMode) ((body[index + 5] & PowerSwitchMode) >> AdapterUtils.Shift(PowerSwitchMode));
                model.TxRfPower = (TxRfPower) ((body[index + 5] & TxRfPower) >> AdapterUtils.Shift(TxRfPower));
                model.LowCut = (LowCut) ((body[index + 5] & LowCut) >> AdapterUtils.Shift(LowCut));

                // AudioPad is bit 0, so it needs no shift.
                model.Pad = (AudioPad) (body[index + 5] & AudioPad);
                var type = (body[index + 4] & BatType) >> AdapterUtils.Shift(BatType);
                model.Battery = new BatteryModel(body[index + 6], body[index + 7], (BatteryType) type);
                // Volume bytes are offset by 100, so raw 100 gives 0 and raw 90 gives -10.
                model.MainOutput = new Volumn(body[index + 8]-100);
                model.Headphone = new Volumn(body[index + 9]-100);
                model.StandbyMode = (RFStandbyMode) ((body[index + 10] & RfStandby) >> AdapterUtils.Shift(RfStandby));
                // BER is an 11-bit value, with bits 0 to 2 of byte 10 above byte 11. Low bits 2
                // with byte 11 = 0x10 give 512 + 16 = 528.
                model.Ber = ((body[index + 10] & MsBerBits) << 8) + body[index + 11];
                model.TxGainLock = ((body[index + 10] & TxGainLock) >> AdapterUtils.Shift(TxGainLock))==1 ? true : false;
                model.ButtonMode = (TxButtonMode)((body[index + 12] & ButtonMode) >> AdapterUtils.Shift(ButtonMode));
                model.TxType = (TransmiterType)((body[index + 12] & TxModel) >> AdapterUtils.Shift(TxModel));
                model.MuteMode = (MuteModeEnum)((body[index + 12] & LogicMute) >> AdapterUtils.Shift(LogicMute));
                model.TxLock =(TxLock) ((body[index + 12] & TxLock) >> AdapterUtils.Shift(TxLock));
                model.TxPreampGain = body[index + 13] & TxPreampGain;
                // With command.Slot 4, block 0 becomes slot 5.
                model.SlotNumber = i + slot + 1;

                // This sits inside the loop, so the same array is assigned once per block. Any
                // other starting slot leaves both static fields untouched.
                if (slot == 4) //Headphones mute data
                    Receiver.HP_MUTE_DATA = muteData;
                else if(slot == 0) //Main Out mute data
                    Receiver.MAIN_MUTE_DATA = muteData;

                models.Add(model);
            }
            return models;
        }

        private static int[] ConvertToIntArray(byte bytes)
        {
            // The binary text omits leading zeros; reversing it puts bit 0 first, and the entries
            // it does not reach stay 0. For example, 0x05 gives 1, 0, 1, then five zeros.
            var temp=System.Convert.ToString((int)bytes,2).ToCharArray();
            var value = new int[8];
            var intBytes = temp.Select(c => (int)char.GetNumericValue(c)).ToList();
            intBytes.Reverse();

            for (int i = 0; i < intBytes.Count; i++)
            {
                value[i] = intBytes[i];
            }

            return value;
        }
    }
}
