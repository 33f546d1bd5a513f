/*
 * Builds a TransmitterVO from a transmitter ID reply, and the body must hold at least 18 bytes.
 * Bytes 16 and 17 form the hub firmware string in the same "<version>.<byte>" shape as the
 * receiver cards. Byte 8 is mapped through GetTXInfoAdapter.TxModel to a key, which is then
 * localized with ConverterHelper.GetUIString.
 */
using System;
using System.Globalization;
using LorneDex.WS800.Common.Helper;
using LorneDex.WS800.Model.Command;
using LorneDex.WS800.Model.ModelVO;
using LorneDex.WS800.Repository.Command.Adapter;

namespace LorneDex.WS800.Repository.Command.RenlatoCommand
{
    class RenlatoTXGetIDAdapter : ICommandAdapter
    {
        #region Implementation of ICommandAdapter
        public object ToCommandData(object model)
        {
            throw new NotImplementedException();
        }

        public object ToModel(object commandData)
        {
            var bytes = (commandData as Model.Command.Command).Body;
            return new TransmitterVO
            {
                HubFirmwareVersion = $"{AdapterUtils.ByteToVersion(bytes[16]).ToString("0.0", CultureInfo.InvariantCulture)}.{bytes[17]}",
                Model = ConverterHelper.GetUIString(GetTXInfoAdapter.TxModel(bytes[8]))
            };
        }
        #endregion
    }
}
