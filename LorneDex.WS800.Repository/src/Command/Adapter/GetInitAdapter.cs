/*
 * Decodes the receiver's init reply into a Receiver model. It reads the serial, mode and model
 * byte, version and date bytes, total hours and per-pair I2S flags, plus an extended block of
 * settings when the body is longer than 20 bytes. Byte 4 feeds several fields at once. Its low
 * three bits choose eight or four slots, other bits give the connector, Dante and compression
 * flags, and its low seven bits index the model string table in GetModelText. GetBandFromModel
 * then reads that string, so Model has to be set before Band.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using LorneDex.WS800.Model;
using LorneDex.WS800.Model.Command;
using LorneDex.WS800.Model.Slot;

namespace LorneDex.WS800.Repository.Command.Adapter
{
    public class GetInitAdapter : GenericCommandAdapter,ICommandAdapter
    {
        /// <summary>
        /// MODE, AUDIO_CONNECTOR and DANTE are masks on byte 4, PHANTOM and HEADPHONE_MODE on byte
        /// 24, and MONTH takes the low nibble of byte 6.
        /// </summary>
        private const int HEADPHONE_MODE = 0b00000010;
        private const int PHANTOM = 1;
        private const int MODE = 7;
        private const int AUDIO_CONNECTOR = 2;
        private const int DANTE = 8;
        private const int CHANNEL_COUNT = 0x10;
        private const int YEAR = 0x78;
        private const int MONTH = 0x0F;
 
        public object ToModel(object commandData)
        {
            // Byte 0 is not read here; the serial number takes bytes 1 to 3, most significant
            // first.
            var body = (commandData as Model.Command.Command).Body;
            var model = new Receiver()
            {
                Serial =
                    new SerialModel()
                    {
                        MSB = body[1],
                        MID = body[2],
                        LS = body[3]
                    }
            };
            // The masked value, 0 to 7, is printed in decimal and parsed as octal, and for a
            // single digit both readings agree, so mode equals the low three bits of byte 4.
            var mode = Convert.ToInt32((body[4] & MODE).ToString(), 8);

            // Values 1 to 4 select WS880 and 0 or 5 to 7 select WS840. For example, byte 4 = 0x0B
            // gives 3 and so WS880. This agrees with GetModelText, where the same low-bit values
            // name DS88 and DS84 parts.
            model.Mode = (mode > 0 && mode < 5) ? ReceiverMode.WS880 : ReceiverMode.WS840;
            // Slot count follows the mode: eight for WS880, four otherwise. The I2S loop below
            // indexes Slots up to size - 1, so the list must be filled first.
            var size = (model.Mode == ReceiverMode.WS880 ? 8 : 4);
            model.Slots = new ObservableCollection<Slot>();
            // The loop counts down only to add size entries; every entry is a fresh, identical
            // Slot, so the order has no effect.
            for (var i = size - 1; i >= 0; i--) model.Slots.Add(new Slot());
           
            // Bit 1 of byte 4 gives the audio connector type.
            var audioConnector = (body[4] & AUDIO_CONNECTOR) >> AdapterUtils.Shift(AUDIO_CONNECTOR);
            model.AudioConnector = (AudioConnectorType) audioConnector;
            // Bit 3 is read inverted: IsDante is true when the bit is clear.
            var isDante = (body[4] & DANTE) >> AdapterUtils.Shift(DANTE);
            model.IsDante = isDante==0;
            // The whole byte is passed so GetModelText sees bit 7, the compression flag, as well
            // as the low seven bits that pick the string.
            model.Model = GetModelText(body[4]);
            // Byte 4 selects 16 channels in the low eight values of each sixteen-value block (1 to
            // 8, 17 to 24 and so on) and 32 channels in the high eight. Operators here are
            // non-short-circuit, and & binds tighter than |, so each pair forms one range. The
            // compression bit is masked off first, and value 0 also falls into the 16-channel case.
            var channelCode = body[4] & 0x7F;
            model.ChannelCount = ((channelCode < 9 | channelCode > 0x10 & channelCode < 25 | channelCode > 32 & channelCode < 41 |
                                   channelCode > 48 & channelCode < 57 | channelCode > 64 & channelCode < 73 |
                                   channelCode > 80 & channelCode < 89 | channelCode > 96 & channelCode < 105 | channelCode > 112 &
                                   channelCode < 121)
                ? ChannelMode.Stage
                : ChannelMode.Conference);
            // Body bytes are unsigned, so shifting right by 7 leaves only bit 7, giving 0 or 1.
            var compressionFlag = body[4] >> 7;
            model.Compressed = compressionFlag == 1;
            // Band is true only when the model text contains M915, M725, M618 or M499. The other
            // suffixes, and the plain numeric text from GetModelText's default branch, give false.
            model.Band = GetBandFromModel(model.Model);
            model.ReceiverVersion = AdapterUtils.ByteToVersion(body[5]);
            // VisibleTourMode compares the raw version byte, not the converted version, with 87.
            model.VisibleTourMode = body[5] >= 87;
            // The high nibble of byte 6 is a year offset added to 2011; for example, 0x52 gives
            // offset 5. The low nibble, masked and shifted with AdapterUtils.Shift, gives a
            // zero-based month that gets 1 added. The day comes from byte 8, because byte 7 holds
            // MUX.
            var year = body[6] >> 4;
            var month = (body[6] & MONTH) >> AdapterUtils.Shift(MONTH);
            var day = body[8];
            // DateTime throws ArgumentOutOfRangeException when the month or day falls outside the
            // calendar.
            model.DateCode = new DateTime(2011 + year, 1 + month, day);
            model.MUX = AdapterUtils.ByteToVersion(body[7]);
            // Total hours come as three bytes in bytes 9 to 11, most significant first.
            model.TotalHours = new TotalHoursModel()
            {
                MSB = body[9],
                MID = body[10],
                LS = body[11]
            };
            // Each I2S byte covers a pair of slots: bytes 12, 14, 16 and 18 for eight slots, or 12
            // and 14 for four. The odd slot copies its even partner. A byte of 1 means I2SMode
            // false, and any other value means true.
            for (var i = 0; i < size; i+=2)
            {
                model.Slots[i].I2SMode = !(body[12 + i] == 1);
                model.Slots[i+1].I2SMode = model.Slots[i].I2SMode;
            }
            // Bodies longer than 20 bytes carry an extended block that is read up to byte 28, so
            // such a body needs at least 29 bytes.
            if (body.Length > 20)
            {
                model.PCBVersion = AdapterUtils.ByteToPCB(body[20]);
                // Byte 24 holds phantom power in bit 0 and headphone jack mode in bit 1.
                var phantom = (body[24] & PHANTOM) >> AdapterUtils.Shift(PHANTOM);
                model.PhantomMode = (PhantomPowerModeEnum)phantom;
                var headphone = (body[24] & HEADPHONE_MODE) >> AdapterUtils.Shift(HEADPHONE_MODE);
                model.HeadphoneJackMode = (HeadphoneModeEnum) headphone;
                model.CardsPresent = body[25];
                model.PLLMode = body[26];
                // Byte 27 packs the OLED mode and dim delay into three ranges. From 0 to 0x3C the
                // byte is the delay itself, from 0x41 to 0x7C it has 0x40 taken off, and above
                // 0x7C it has 128 taken off. For example, 0x45 gives delay 5 with BrightAtSyncing,
                // and 0x8A gives 10 with AlwayBright. Values 0x3D to 0x40 match no branch and
                // leave the new OLEDModel's defaults in place.
                var oled = new OLEDModel();
                if (body[27]<=0x3C)
                {
                    oled.DimAfter = body[27];
                    oled.OledMode = OLEDModeEnum.BrightIfAnyTxOnline;
                }  

                if (body[27] <= 0x7C && body[27] >= 0x41)
                {
                    oled.DimAfter = body[27] - 0x40;
                    oled.OledMode = OLEDModeEnum.BrightAtSyncing;
                }

                if (body[27] > 0x7C)
                {
                    oled.DimAfter = body[27]-128;
                    oled.OledMode = OLEDModeEnum.AlwayBright;
                }

                model.OLEDTimeout = oled;
                // Only a value of exactly 1 in byte 28 marks Dante as available.
                model.DanteAvalaible = body[28] == 1;
            }
            return model;
        }
        

        private bool GetBandFromModel(string model)
        {
            var models = new List<string>() { "M915", "M725", "M618", "M499" };
            // string.Contains is ordinal and case-sensitive, so the codes match only in upper
            // case, anywhere in the text.
            return models.Any(item => model.Contains(item));
        }

        /// <summary>
        /// Maps the low seven bits of the model byte to a model string. When bit 7 is set, the S in
        /// the fourth field is replaced by C.
        /// </summary>
        public string GetModelText(int temp)
        {
            // Bit 7 is read before masking so the compression flag survives. This gives 0 or 1
            // only when temp holds a byte value; anything above 255 leaves the flag false.
            var compressionFlag = (temp >> 7) == 1;
            // Masking keeps bits 0 to 6, so 0x89 (137) selects case 9 with the flag set.
            temp &= Convert.ToInt32("01111111", 2);
            string model;
            // Within each block of sixteen values, offsets 0 to 3 and 8 to 11 name DS88 parts and
            // offsets 4 to 7 and 12 to 15 name DS84. Odd values carry X in the second field and
            // even values E. The third field is D for the first two of each four and N for the
            // other two. The fourth field is S in the first eight and C in the last eight, and
            // each block has a single suffix.
            switch (temp)
            {

                case 1:
                    model = "DS88-X-D-S-N-M915";
                    break;
                case 2:
                    model = "DS88-E-D-S-N-M915";
                    break;
                case 3:
                    model = "DS88-X-N-S-N-M915";
                    break;
                case 4:
                    model = "DS88-E-N-S-N-M915";
                    break;
                case 5:
                    model = "DS84-X-D-S-N-M915";
                    break;
                case 6:
                    model = "DS84-E-D-S-N-M915";
                    break;
                case 7:
                    model = "DS84-X-N-S-N-M915";
                    break;
                case 8:
                    model = "DS84-E-N-S-N-M915";
                    break;
                case 9:
                    model = "DS88-X-D-C-N-M915";
                    break;
                case 10:
                    model = "DS88-E-D-C-N-M915";
                    break;
                case 11:
                    model = "DS88-X-N-C-N-M915";
                    break;
                case 12:
                    model = "DS88-E-N-C-N-M915";
                    break;
                case 13:
                    model = "DS84-X-D-C-N-M915";
                    break;
                case 14:
                    model = "DS84-E-D-C-N-M915";
                    break;
                case 15:
                    model = "DS84-X-N-C-N-M915";
                    break;
                case 16:
                    model = "DS84-E-N-C-N-M915";
                    break;
                // strings-------725
                case 17:
                    model = "DS88-X-D-S-N-M725";
                    break;
                case 18:
                    model = "DS88-E-D-S-N-M725";
                    break;
                case 19:
                    model = "DS88-X-N-S-N-M725";
                    break;
                case 20:
                    model = "DS88-E-N-S-N-M725";
                    break;
                case 21:
                    model = "DS84-X-D-S-N-M725";
                    break;
                case 22:
                    model = "DS84-E-D-S-N-M725";
                    break;
                case 23:
                    model = "DS84-X-N-S-N-M725";
                    break;
                case 24:
                    model = "DS84-E-N-S-N-M725";
                    break;
                case 25:
                    model = "DS88-X-D-C-N-M725";
                    break;
                case 26:
                    model = "DS88-E-D-C-N-M725";
                    break;
                case 27:
                    model = "DS88-X-N-C-N-M725";
                    break;
                case 28:
                    model = "DS88-E-N-C-N-M725";
                    break;
                case 29:
                    model = "DS84-X-D-C-N-M725";
                    break;
                case 30:
                    model = "DS84-E-D-C-N-M725";
                    break;
                case 31:
                    model = "DS84-X-N-C-N-M725";
                    break;
                case 32:
                    model = "DS84-E-N-C-N-M725";
                    break;

                // strings-------618
                case 33:
                    model = "DS88-X-D-S-N-M618";
                    break;
                case 34:
                    model = "DS88-E-D-S-N-M618";
                    break;
                case 35:
                    model = "DS88-X-N-S-N-M618";
                    break;
                case 36:
                    model = "DS88-E-N-S-N-M618";
                    break;
                case 37:
                    model = "DS84-X-D-S-N-M618";
                    break;
                case 38:
                    model = "DS84-E-D-S-N-M618";
                    break;
                case 39:
                    model = "DS84-X-N-S-N-M618";
                    break;
                case 40:
                    model = "DS84-E-N-S-N-M618";
                    break;
                case 41:
                    model = "DS88-X-D-C-N-M618";
                    break;
                case 42:
                    model = "DS88-E-D-C-N-M618";
                    break;
                case 43:
                    model = "DS88-X-N-C-N-M618";
                    break;
                case 44:
                    model = "DS88-E-N-C-N-M618";
                    break;
                case 45:
                    model = "DS84-X-D-C-N-M618";
                    break;
                case 46:
                    model = "DS84-E-D-C-N-M618";
                    break;
                case 47:
                    model = "DS84-X-N-C-N-M618";
                    break;
                case 48:
                    model = "DS84-E-N-C-N-M618";
                    break;

                // strings-------499
                case 49:
                    model = "DS88-X-D-S-N-M499";
                    break;
                case 50:
                    model = "DS88-E-D-S-N-M499";
                    break;
                case 51:
                    model = "DS88-X-N-S-N-M499";
                    break;
                case 52:
                    model = "DS88-E-N-S-N-M499";
                    break;
                case 53:
                    model = "DS84-X-D-S-N-M499";
                    break;
                case 54:
                    model = "DS84-E-D-S-N-M499";
                    break;
                case 55:
                    model = "DS84-X-N-S-N-M499";
                    break;
                case 56:
                    model = "DS84-E-N-S-N-M499";
                    break;
                case 57:
                    model = "DS88-X-D-C-N-M499";
                    break;
                case 58:
                    model = "DS88-E-D-C-N-M499";
                    break;
                case 59:
                    model = "DS88-X-N-C-N-M499";
                    break;
                case 60:
                    model = "DS88-E-N-C-N-M499";
                    break;
                case 61:
                    model = "DS84-X-D-C-N-M499";
                    break;
                case 62:
                    model = "DS84-E-D-C-N-M499";
                    break;
                case 63:
                    model = "DS84-X-N-C-N-M499";
                    break;
                case 64:
                    model = "DS84-E-N-C-N-M499";
                    break;

                // strings-------930
                case 65:
                    model = "DS88-X-D-S-N-M930";
                    break;
                case 66:
                    model = "DS88-E-D-S-N-M930";
                    break;
                case 67:
                    model = "DS88-X-N-S-N-M930";
                    break;
                case 68:
                    model = "DS88-E-N-S-N-M930";
                    break;
                case 69:
                    model = "DS84-X-D-S-N-M930";
                    break;
                case 70:
                    model = "DS84-E-D-S-N-M930";
                    break;
                case 71:
                    model = "DS84-X-N-S-N-M930";
                    break;
                case 72:
                    model = "DS84-E-N-S-N-M930";
                    break;
                case 73:
                    model = "DS88-X-D-C-N-M930";
                    break;
                case 74:
                    model = "DS88-E-D-C-N-M930";
                    break;
                case 75:
                    model = "DS88-X-N-C-N-M930";
                    break;
                case 76:
                    model = "DS88-E-N-C-N-M930";
                    break;
                case 77:
                    model = "DS84-X-D-C-N-M930";
                    break;
                case 78:
                    model = "DS84-E-D-C-N-M930";
                    break;
                case 79:
                    model = "DS84-X-N-C-N-M930";
                    break;
                case 80:
                    model = "DS84-E-N-C-N-M930";
                    break;

                // strings-------800
                case 81:
                    model = "DS88-X-D-S-N-M800";
                    break;
                case 82:
                    model = "DS88-E-D-S-N-M800";
                    break;
                case 83:
                    model = "DS88-X-N-S-N-M800";
                    break;
                case 84:
                    model = "DS88-E-N-S-N-M800";
                    break;
                case 85:
                    model = "DS84-X-D-S-N-M800";
                    break;
                case 86:
                    model = "DS84-E-D-S-N-M800";
                    break;
                case 87:
                    model = "DS84-X-N-S-N-M800";
                    break;
                case 88:
                    model = "DS84-E-N-S-N-M800";
                    break;
                case 89:
                    model = "DS88-X-D-C-N-M800";
                    break;
                case 90:
                    model = "DS88-E-D-C-N-M800";
                    break;
                case 91:
                    model = "DS88-X-N-C-N-M800";
                    break;
                case 92:
                    model = "DS88-E-N-C-N-M800";
                    break;
                case 93:
                    model = "DS84-X-D-C-N-M800";
                    break;
                case 94:
                    model = "DS84-E-D-C-N-M800";
                    break;
                case 95:
                    model = "DS84-X-N-C-N-M800";
                    break;
                case 96:
                    model = "DS84-E-N-C-N-M800";
                    break;

                // strings-------586
                case 97:
                    model = "DS88-X-D-S-N-M586";
                    break;
                case 98:
                    model = "DS88-E-D-S-N-M586";
                    break;
                case 99:
                    model = "DS88-X-N-S-N-M586";
                    break;
                case 100:
                    model = "DS88-E-N-S-N-M586";
                    break;
                case 101:
                    model = "DS84-X-D-S-N-M586";
                    break;
                case 102:
                    model = "DS84-E-D-S-N-M586";
                    break;
                case 103:
                    model = "DS84-X-N-S-N-M586";
                    break;
                case 104:
                    model = "DS84-E-N-S-N-M586";
                    break;
                case 105:
                    model = "DS88-X-D-C-N-M586";
                    break;
                case 106:
                    model = "DS88-E-D-C-N-M586";
                    break;
                case 107:
                    model = "DS88-X-N-C-N-M586";
                    break;
                case 108:
                    model = "DS88-E-N-C-N-M586";
                    break;
                case 109:
                    model = "DS84-X-D-C-N-M586";
                    break;
                case 110:
                    model = "DS84-E-D-C-N-M586";
                    break;
                case 111:
                    model = "DS84-X-N-C-N-M586";
                    break;
                case 112:
                    model = "DS84-E-N-C-N-M586";
                    break;

                // strings-------550
                case 113:
                    model = "DS88-X-D-S-N-M550";
                    break;
                case 114:
                    model = "DS88-E-D-S-N-M550";
                    break;
                case 115:
                    model = "DS88-X-N-S-N-M550";
                    break;
                case 116:
                    model = "DS88-E-N-S-N-M550";
                    break;
                case 117:
                    model = "DS84-X-D-S-N-M550";
                    break;
                case 118:
                    model = "DS84-E-D-S-N-M550";
                    break;
                case 119:
                    model = "DS84-X-N-S-N-M550";
                    break;
                case 120:
                    model = "DS84-E-N-S-N-M550";
                    break;
                case 121:
                    model = "DS88-X-D-C-N-M550";
                    break;
                case 122:
                    model = "DS88-E-D-C-N-M550";
                    break;
                case 123:
                    model = "DS88-X-N-C-N-M550";
                    break;
                case 124:
                    model = "DS88-E-N-C-N-M550";
                    break;
                case 125:
                    model = "DS84-X-D-C-N-M550";
                    break;
                case 126:
                    model = "DS84-E-D-C-N-M550";
                    break;
                case 127:
                    model = "DS84-X-N-C-N-M550";
                    break;
                case 128:
                    model = "DS84-E-N-C-N-M550";
                    break;
                default:
                    // Value 0, and any other value without a case, returns from here, so the
                    // S-to-C rewrite below never runs for it. With bit 7 clear, the result is the
                    // decimal text, for example "0".
                    model = temp.ToString();
                    return compressionFlag?"C" : model;
            }
            // Index 9 is the fourth field's letter: the string is rebuilt from chars 0 to 8, then
            // "C", then chars 10 to 16. For example, "DS88-X-D-S-N-M915" becomes
            // "DS88-X-D-C-N-M915".
            if (compressionFlag && model.Length>=17)
            {
                // Entries whose fourth field is already C come out unchanged; for example, case 9
                // with bit 7 set still reads DS88-X-D-C-N-M915.
                var modelTail = model.Substring(10, 7);
                model = model.Substring(0, 9);
                model += ('C');
                model += modelTail;
            }

            return model;
        }
    }
}
