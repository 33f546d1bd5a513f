/*
 * Turns a sync reply into a TxSyncModel: body byte 0 holds the normal sync state and byte 1 the
 * tour mode sync state of eight transmitters, one bit each, unpacked into the same index of the
 * model's two arrays.
 */
using LorneDex.WS800.Model;
using LorneDex.WS800.Model.Command;
using LorneDex.WS800.Model.Slot;
using LorneDex.WS800.Repository.Command.Adapter;

namespace LorneDex.WS800.Repository.Command.RenlatoCommand
{
    class GetSyncAdapter : ICommandAdapter
    {
        #region Implementation of ICommandAdapter
        public object ToCommandData(object model)
        {
            throw new System.NotImplementedException();
        }

        public object ToModel(object commandData)
        {
            var command = commandData as Model.Command.Command;
            var bytes = command.Body;
            // Only the first two body bytes are read, so the body needs at least two.
            var bytesTX0 = bytes[0];
            var bytesTX1 = bytes[1];
            var txSyncModel = new TxSyncModel();
            // Each bit, from LSB to MSB, stands for one of the eight transmitters; a 0 bit means
            // ToSync and a 1 bit means Syncing.
            for (var cnt = 0; cnt < 8; cnt++)
            {
                txSyncModel.TxSync[cnt] = (bytesTX0 & 1) == 0 ? SyncStatus.NeedToSync : SyncStatus.SyncOK;
                txSyncModel.TxTourModeSync[cnt] = (bytesTX1 & 1) == 0 ? SyncStatus.NeedToSync : SyncStatus.SyncOK;

                // Shifting brings the next transmitter's bit into bit 0; for example, 0b00000101
                // marks transmitters 0 and 2 SyncOK and the rest NeedToSync.
                bytesTX0 = (byte)(bytesTX0 >> 1);
                bytesTX1 = (byte)(bytesTX1 >> 1);
            }
            return txSyncModel;
        }
        #endregion
    }
}
