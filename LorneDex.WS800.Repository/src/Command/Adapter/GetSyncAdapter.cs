/*
 * Decodes two bitmaps of eight transmitters each: byte 0 for sync and byte 1 for tour-mode sync. A
 * set bit means SyncOK and a clear bit NeedToSync, and both arrays must hold eight entries.
 */
using LorneDex.WS800.Model.Command;
using LorneDex.WS800.Model.Slot;

namespace LorneDex.WS800.Repository.Command.Adapter
{
    public class GetSyncAdapter:GenericCommandAdapter,ICommandAdapter
    {
        public object ToModel(object commandData)
        {
            var command = commandData as Model.Command.Command;
            var sync1Bits = command.Body[0];
            var sync2Bits = command.Body[1];

            var model = new TxSyncModel();
            // The lowest bit comes first, so 0x05 marks transmitters 0 and 2 as SyncOK.
            for (var i=0;i<8;i++)
            {
                model.TxSync[i] = (sync1Bits & 0x01) == 0 ? SyncStatus.NeedToSync : SyncStatus.SyncOK;
                model.TxTourModeSync[i] = (sync2Bits & 0x01) == 0 ? SyncStatus.NeedToSync : SyncStatus.SyncOK;
                sync1Bits >>= 1;
                sync2Bits >>= 1;
            }

            return model;
        }
    }
}
