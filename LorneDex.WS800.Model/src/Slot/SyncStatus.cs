/*
 * Sync state where SyncOK is 1 and NeedToSync is 0, the zero default.
 */
using System.ComponentModel;

namespace LorneDex.WS800.Model.Slot
{
    public enum SyncStatus
    {
        [Description("SYNC_OK")]
        SyncOK = 1,
        [Description("NEED_TO_SYNC")]
        NeedToSync = 0
    }
}
