/*
 * Writes the receiver's four serial bytes into a 17-byte payload at positions 0 to 3, the same
 * order GetInitAdapter reads them. The remaining 13 bytes stay zero. ToModel throws
 * NotImplementedException.
 */
using System;
using LorneDex.WS800.Model;
using LorneDex.WS800.Model.Command;
using LorneDex.WS800.Repository.Command.Adapter;

namespace LorneDex.WS800.Repository.Command.RenlatoCommand
{
    class SetReceiverSNAdapter : ICommandAdapter
    {
        #region Implementation of ICommandAdapter
        public object ToCommandData(object model)
        {
            var data = new byte[17];
            var receiver = model as Receiver;
            data[0] = receiver.Serial.MSB;
            data[1] = receiver.Serial.MID;
            data[2] = receiver.Serial.MID2;
            data[3] = receiver.Serial.LS;
            return data;
        }

        public object ToModel(object commandData)
        {
            throw new NotImplementedException();
        }
        #endregion
    }
}
