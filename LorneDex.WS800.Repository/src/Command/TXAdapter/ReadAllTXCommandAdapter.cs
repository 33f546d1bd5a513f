/*
 * Decodes a transmitter's information reply body into a TxInfoModel; encoding is not supported and
 * throws. Fields are read by fixed byte position, so the body must hold at least 22 bytes.
 */
using System;
using LorneDex.WS800.Model;
using LorneDex.WS800.Model.Command;
using LorneDex.WS800.Model.TX;
using LorneDex.WS800.Repository.Command.Adapter;

namespace LorneDex.WS800.Repository.Command.TXAdapter
{
    class ReadAllTXCommandAdapter : ICommandAdapter
    {
        #region Implementation of ICommandAdapter
        public object ToCommandData(object model)
        {
            throw new System.NotImplementedException();
        }

        public object ToModel(object commandData)
        {
            // The body is reached through an as-cast, so a null or non-Command argument throws
            // here.
            var bytes = (commandData as Model.Command.Command).Body;
            // Byte 3 packs the date: its high four bits give Year and its low four give Month, so
            // 0x5C gives year 5 and month 12.
            var txInfo = new Model.TX.TxInfoModel
            {
                SerialNumber = new SerialModel { MID = bytes[0], LS = bytes[1] },
                Year = bytes[3] >> 4,
                Month = bytes[3] & 0x0f,
                Day = bytes[4],
                TxType = (TxTypeEnum)bytes[2],
                TxEEVersion = AdapterUtils.ByteToVersion(bytes[12]),
                TxHubVersion = AdapterUtils.ByteToVersion(bytes[5]),
                TxRfVersion = AdapterUtils.ByteToVersion(bytes[6]),
                Compressed = bytes[20] == 1
            };
            // Band is forced true whenever the hub version is below 5.1, whatever byte 19 holds.
            txInfo.Band = (bytes[19] == 0 || txInfo.TxHubVersion < 5.1);
            txInfo.PCBVersion = AdapterUtils.ByteToVersion(bytes[7]);
            // Only the exact value 0xB3 turns switch mode on.
            txInfo.SwitchMode = bytes[21] == 0xB3;


            return txInfo;
        }
        #endregion
    }
}
