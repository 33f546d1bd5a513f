/*
 * Decodes the body of a Renlato receiver init reply into a Receiver, reading every field from the
 * fixed byte positions in RXCommandOffset. The model byte decides whether one or two slots are
 * built. After that, output and headphone levels, both serial groups, PCB version, OLED dimming
 * and the two cards' firmware strings are filled in. GetModelText applies the same masked model
 * test as ToModel, so the model label always agrees with the slot count. Only ToModel converts
 * anything, and it needs a body of at least 20 bytes because the highest offset read is 19.
 */
using System;
using System.Globalization;
using System.Reflection;
using LorneDex.WS800.Model;
using LorneDex.WS800.Model.Command;
using LorneDex.WS800.Model.ModelVO;
using LorneDex.WS800.Model.Slot;
using LorneDex.WS800.Repository.Command.Adapter;
using log4net;

namespace LorneDex.WS800.Repository.Command.RenlatoCommand
{
    class GetInitAdapter : ICommandAdapter
    {
        /// <summary>
        /// One static log4net logger per class, named after GetInitAdapter through reflection on
        /// the declaring type.
        /// </summary>
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #region Implementation of ICommandAdapter
        public object ToCommandData(object model)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// commandData must be a Command. The as-cast yields null for any other type, and reading
        /// Body then throws NullReferenceException.
        /// </summary>
        public object ToModel(object commandData)
        {
            var bytes = (commandData as Model.Command.Command).Body;
            var receiver = new Receiver();
            logger.Info($"*** {MethodBase.GetCurrentMethod().Name} *** The byte that says what the device is = {bytes[RXCommandOffset.Model]} ***");
            // Only the low seven bits identify the model, so 0x81 and 0x01 both take this branch.
            // Values 1 and 3 give the two-slot layout, and every other value gives the single-slot
            // one.
            if ((bytes[RXCommandOffset.Model] & 127) == 1 || (bytes[RXCommandOffset.Model] & 127) == 3)
            {
                receiver.Mode = ReceiverMode.Renlato;
                receiver.Slots = new System.Collections.ObjectModel.ObservableCollection<Model.Slot.Slot> {
                new Model.Slot.Slot(),
                new Model.Slot.Slot() };
                // Levels arrive offset by 100: a byte of 100 becomes 0 and a byte of 90 becomes
                // -10. SetVolumeAdapter adds the 100 back when it writes a level.
                receiver.Slots[0].MainOutput.Level = bytes[RXCommandOffset.RxSlotAOutputLevel] - 100;
                receiver.Slots[1].MainOutput.Level = bytes[RXCommandOffset.RxSlotBOutputLevel] - 100;
                // A single headphone byte feeds both slots, so the two Headphone levels always
                // start out equal.
                receiver.Slots[0].Headphone.Level = receiver.Slots[1].Headphone.Level = bytes[RXCommandOffset.RxHeadphoneVolume] - 100;
            }
            else
            {
                receiver.Mode = ReceiverMode.Dialog10;
                receiver.Slots = new System.Collections.ObjectModel.ObservableCollection<Model.Slot.Slot> {
                new Model.Slot.Slot() };
                // The single-slot path never reads the slot B output byte at offset 11.
                receiver.Slots[0].MainOutput.Level = bytes[RXCommandOffset.RxSlotAOutputLevel] - 100;
                receiver.Slots[0].Headphone.Level = bytes[RXCommandOffset.RxHeadphoneVolume] - 100;
            }
            // Serial bytes 0 to 3 are kept in wire order, and SetReceiverSNAdapter writes them
            // back to the same positions.
            receiver.Serial = new SerialModel
            {
                MSB = bytes[RXCommandOffset.SerialMSB],
                MID = bytes[RXCommandOffset.SerialMID],
                MID2 = bytes[RXCommandOffset.SerialMID2],
                LS = bytes[RXCommandOffset.SerialLSB]
            };
            // Bytes 4 to 7 form a big-endian number padded to at least four digits, and byte 19 is
            // padded to two. For example, bytes 0,0,0x01,0x2C and a byte 19 of 5 give
            // "<serial>-0300-05".
            receiver.DaySN = $"{receiver.Serial.ToString(true)}-{bytes[RXCommandOffset.SerialMS] * 0x1000000 + bytes[RXCommandOffset.SerialMC] * 0x10000 + bytes[RXCommandOffset.SerialMI] * 0x100 + bytes[RXCommandOffset.SerialLS]:0000}-{bytes[RXCommandOffset.PCBProductionVersion]:00}";
            receiver.Model = GetModelText(bytes[RXCommandOffset.Model]);
            receiver.PCBVersion = AdapterUtils.ByteToVersion(bytes[RXCommandOffset.PCBVersion]);



            // Bytes 0x18 to 0x1B map directly to 4.0 to 4.3, overriding the ByteToVersion result
            // set just above. Any other byte keeps the ByteToVersion value.
            switch (bytes[RXCommandOffset.PCBVersion])
            {
                case 0x18:
                    receiver.PCBVersion = 4.0;
                    break;
                case 0x19:
                    receiver.PCBVersion = 4.1;
                    break;
                case 0x1A:
                    receiver.PCBVersion = 4.2;
                    break;
                case 0x1B:
                    receiver.PCBVersion = 4.3;
                    break;
                default:
                    receiver.PCBVersion = AdapterUtils.ByteToVersion(bytes[RXCommandOffset.PCBVersion]);
                    break;
            }
            // The low six bits hold DimAfter (0 to 63) and the top two bits hold the mode. For
            // example, 0x4A gives DimAfter 10 and mode 1, which is BrightAtSyncing.
            // SetOLEDTimerAdapter builds the same layout.
            var oled = new OLEDModel
            {
                DimAfter = bytes[RXCommandOffset.RxOLEDDimAfter] & 0x3F
            };
            var mode = (bytes[RXCommandOffset.RxOLEDDimAfter] & 0xC0) >> 6;
            if (mode == 0)
            {
                oled.OledMode = OLEDModeEnum.BrightIfAnyTxOnline;
            }
            else if (mode == 1)
            {
                oled.OledMode = OLEDModeEnum.BrightAtSyncing;
            }
            else if (mode == 2)
            {
                oled.OledMode =  OLEDModeEnum.AlwayBright;
            }
            receiver.OLEDTimeout = oled;

            

            // Two cards are created whatever the mode, so a single-slot receiver still gets a
            // second card filled from offsets 15 and 17.
            receiver.RXCards = new System.Collections.Generic.List<ReceiverCardVO> {
            new ReceiverCardVO(),
            new ReceiverCardVO() };
            // Produces "<hardware version>.<firmware byte>", for example "1.2.7" when
            // ByteToVersion gives 1.2 and the byte is 7. The invariant culture keeps '.' as the
            // separator on every locale.
            receiver.RXCards[0].FrFirmwareVersion = $"{AdapterUtils.ByteToVersion(bytes[RXCommandOffset.RxFrHWVersion]).ToString("0.0", CultureInfo.InvariantCulture)}.{bytes[RXCommandOffset.RxSlotAFrFirmwareVersionByte]}";
            receiver.RXCards[1].FrFirmwareVersion = $"{AdapterUtils.ByteToVersion(bytes[RXCommandOffset.RxSlotBFrHWVersion]).ToString("0.0", CultureInfo.InvariantCulture)}.{bytes[RXCommandOffset.RxSlotBFrFirmwareVersionByte]}";
            receiver.MUX = AdapterUtils.ByteToVersion(bytes[RXCommandOffset.BluetoothVersion]);

            return receiver;
        }

        #endregion

        /// <summary>
        /// Uses the same seven-bit mask as ToModel: 0x81 and 0x01 give "Dialog 20", 0x03 and 0x83
        /// give "Dialog 20 USBC", and any other value gives "Dialog 10".
        /// </summary>
        public string GetModelText(int temp)
        {
            temp = temp & 127;
            if (temp == 1)
                return "Dialog 20";
            if (temp == 3)
                return "Dialog 20 USBC";

            return "Dialog 10";
        }

        #region Offset
        /// <summary>
        /// Indices into the init reply body. The highest index, 19, sets the minimum body length at
        /// 20 bytes.
        /// </summary>
        public static class RXCommandOffset
        {
            /// <summary>
            /// This second four-byte group is combined big-endian into the middle number of DaySN.
            /// </summary>
            public const int SerialMS = 4;
            public const int SerialMC = 5;
            public const int SerialMI = 6;
            public const int SerialLS = 7;

            /// <summary>
            /// The first four body bytes, copied unchanged into SerialModel.
            /// </summary>
            public const int SerialMSB = 0;
            public const int SerialMID = 1;
            public const int SerialMID2 = 2;
            public const int SerialLSB = 3;

            public const int Model = 8;
            public const int PCBVersion = 9;

            public const int RxSlotAOutputLevel = 10;
            public const int RxSlotBOutputLevel = 11;
            public const int RxHeadphoneVolume = 12;
            public const int RxOLEDDimAfter = 13;
            public const int RxSlotAFrFirmwareVersionByte = 14;
            public const int RxSlotBFrFirmwareVersionByte = 15;
            public const int RxFrHWVersion = 16;
            public const int RxSlotBFrHWVersion = 17;
            public const int BluetoothVersion = 18;
            public const int PCBProductionVersion = 19;
        }
        #endregion
    }
}
