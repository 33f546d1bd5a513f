/*
 * Turns a transmitter info reply into a TransmitterVO holding the hub firmware and PCC versions, a
 * composed serial number and a model name; TxModel maps the model code in byte 8 to a localization
 * key that ConverterHelper.GetUIString turns into text.
 */
using System;
using LorneDex.WS800.Common.Helper;
using LorneDex.WS800.Model;
using LorneDex.WS800.Model.Command;
using LorneDex.WS800.Model.ModelVO;
using LorneDex.WS800.Model.TX;
using LorneDex.WS800.Repository.Command.Adapter;

namespace LorneDex.WS800.Repository.Command.RenlatoCommand
{
    class GetTXInfoAdapter : ICommandAdapter
    {
        #region Implementation of ICommandAdapter
        public object ToCommandData(object model)
        {
            throw new NotImplementedException();
        }

        public object ToModel(object commandData)
        {
            // The body must hold at least 13 bytes, since byte 12 is the highest one read.
            var bytes = (commandData as Model.Command.Command).Body;
            return new TransmitterVO
            {
                HubFirmwareVersion = $"{AdapterUtils.ByteToVersion(bytes[10])}.{bytes[11]}",
                SerialNumber = $"{bytes[0] * 0x1000000 + bytes[1] * 0x10000 + bytes[2] * 0x100 + bytes[3]:0000}-{bytes[4] * 0x1000000 + bytes[5] * 0x10000 + bytes[6] * 0x100 + bytes[7]:0000}-{bytes[12]:00}",
                PCCVersion = AdapterUtils.ByteToVersion(bytes[9]).ToString(),
                Model = ConverterHelper.GetUIString(TxModel(bytes[8]))
            };
        }

        /// <summary>
        /// This returns a localization key, not display text; codes 0 and 1 both mean bodypack, and
        /// anything above 8 falls back to "TM8".
        /// </summary>
        public static string TxModel(int index)
        {
            switch (index)
            {
                case 0x0:
                case 0x1:
                    return "TRANSMITTER_BODYPACK";
                case 0x2:
                    return "TRANSMITTER_HANDHELD";
                case 0x3:
                    return "TRANSMITTER_PODIUM";
                case 0x4:
                    return "TRANSMITTER_BOUNDARY";
                case 0x5:
                    return "TM5";
                case 0x6:
                    return "TM6";
                case 0x7:
                    return "TM7";
                case 0x8:
                    return "TM8";
                default:
                    return "TM8";
            }
        }

        #endregion
    }
}
