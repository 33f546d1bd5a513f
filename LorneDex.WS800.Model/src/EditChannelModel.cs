using LorneDex.WS800.Model.Slot;

namespace LorneDex.WS800.Model
{
    /// <summary>
    /// The values the edit-channel dialogs work on before they are written back to the slot.
    /// AppliedSlots has one entry per slot of the largest receiver (8), indexed SlotNumber - 1.
    /// </summary>
    public class EditChannelModel : ModelBase
    {
        private bool _rfStandby;
        private bool _muteMode;

        public int SlotNumber { get; set; }

        public string Name { get; set; }

        public int Channel { get; set; }

        public string ChannelString { get; set; }

        public int TxGain { get; set; }

        public bool DisableTxGain { get; set; }

        public AudioPad Pad { get; set; }

        public TxRfPower TxRfPower { get; set; }

        public PowerSwitchMode PowerButtonMode { get; set; }

        public bool RfStandby
        {
            get { return _rfStandby; }
            set { Set(ref _rfStandby, value); }
        }

        public bool MuteMode
        {
            get { return _muteMode; }
            set { Set(ref _muteMode, value); }
        }

        public bool TxLock { get; set; }

        public TxButtonMode TxButtonMode { get; set; }

        public bool LowCut { get; set; }

        public bool LEDMode { get; set; }

        public TransmiterType TxType { get; set; }

        public bool[] AppliedSlots { get; set; } = new bool[8];
    }
}
