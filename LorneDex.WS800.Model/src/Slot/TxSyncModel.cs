namespace LorneDex.WS800.Model.Slot
{
    /// <summary>
    /// Sync state of up to eight transmitters, one entry per slot, for normal and tour mode.
    /// </summary>
    public class TxSyncModel
    {
        public TxSyncModel()
        {
            TxSync = new SyncStatus[8];
            TxTourModeSync = new SyncStatus[8];
        }

        public SyncStatus[] TxSync { get; set; }

        public SyncStatus[] TxTourModeSync { get; set; }
    }
}
