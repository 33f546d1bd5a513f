/*
 * Holds the state of one receiver slot: its identity, RF channel, battery, output levels,
 * transmitter settings and alert flags. Most transmitter settings come as a current value, an Old*
 * value and a matching NeedToSync* flag. Receiver.Slots holds these objects, so XmlSerializer
 * writes them with the receiver. Clone copies a slot but gives the copy a channel of its own.
 */
using System;
using LorneDex.WS800.Model.ModelVO;

namespace LorneDex.WS800.Model.Slot
{
    /// <summary>
    /// One receiver slot and the transmitter paired with it. The Old* values are the last ones
    /// the receiver confirmed, and each NeedToSync* flag marks a value still waiting for it.
    /// </summary>
    public class Slot : ICloneable
    {
        /// <summary>
        /// Creates the four child objects up front so that none is null on a new slot; Clone reads
        /// RfChannel's members directly and would throw for a slot whose RfChannel is null.
        /// </summary>
        public Slot()
        {
            RfChannel = new Channel();
            Battery = new BatteryModel();
            MainOutput = new Volumn();
            Headphone = new Volumn();
        }

        public string Name { get; set; }
        public string OldName { get; set; }
        public int SlotNumber { get; set; }
        public string ReceiverAddress { get; set; }

        public Channel RfChannel { get; set; }
        public BatteryModel Battery { get; set; }
        public Volumn MainOutput { get; set; }
        public Volumn Headphone { get; set; }

        public TxStatus TxStatus { get; set; }
        public SyncStatus Sync { get; set; }
        public TransmiterType TxType { get; set; }
        /// <summary>
        /// Qualified with global:: because inside this class the bare name ChannelMode means the
        /// RenlatoChannelMode property declared next, not the enum type. It starts at Stage because
        /// the enum has no 0 member for XmlSerializer to write.
        /// </summary>
        public ChannelMode SlotMode { get; set; } = global::LorneDex.WS800.Model.Slot.ChannelMode.Stage;
        public RenlatoChannelMode ChannelMode { get; set; }
        public AesEncryption AesEncryption { get; set; }
        public string AseKey { get; set; }

        public AudioPad Pad { get; set; }
        public AudioPad OldPad { get; set; }
        public LowCut LowCut { get; set; }
        public LowCut OldLowCut { get; set; }
        public TxRfPower TxRfPower { get; set; }
        public TxRfPower OldTxRFPower { get; set; }
        public PowerSwitchMode PowerSwitchMode { get; set; }
        public PowerSwitchMode OldPowerSwitchMode { get; set; }
        public TxLock TxLock { get; set; }
        public TxLock OldTxLock { get; set; }
        public TxButtonMode ButtonMode { get; set; }
        public TxButtonMode OldTXButtonMode { get; set; }
        public RFStandbyMode StandbyMode { get; set; }
        public RFStandbyMode OldRFStandbyMode { get; set; }
        public MuteModeEnum MuteMode { get; set; }
        public LEDMode LEDMode { get; set; }
        public int TxPreampGain { get; set; }
        public int OldTxPreampGain { get; set; }
        public bool TxGainLock { get; set; }

        public int AudioLevel { get; set; }
        public int Ber { get; set; }
        /// <summary>
        /// 1 when auto scan is on, 0 when off.
        /// </summary>
        public int AutoScan { get; set; }
        public int TimeUpdates { get; set; }

        public string Alert { get; set; }
        public bool IsAlert { get; set; }
        public bool IsAlertBatteryLow { get; set; }
        public bool IsAlertBatteryRuntimeHours { get; set; }
        public bool IsAlertRFSignalLow { get; set; }
        public bool IsBadKey { get; set; }
        public bool IsDisabled { get; set; }
        public bool TourMode { get; set; }
        public bool IsEdited { get; set; }
        public bool IsLoadedPreset { get; set; }
        public bool IsOnlineMode { get; set; }
        public bool I2SMode { get; set; }
        public bool Redundancy { get; set; }

        public bool NeedToSyncButtonMode { get; set; }
        public bool NeedToSyncLowCut { get; set; }
        public bool NeedToSyncPowerSwitchMode { get; set; }
        public bool NeedToSyncRFStandbyMode { get; set; }
        public bool NeedToSyncTxLock { get; set; }
        public bool NeedToSyncTxRFPower { get; set; }
        public bool NeedToSyncTxPreampGain { get; set; }
        public bool NeedToSyncChannelNumber { get; set; }
        public bool NeedToSynName { get; set; }

        /// <summary>
        /// A member-wise copy with its own channel, so changing the copy's channel leaves this slot
        /// as it was.
        /// </summary>
        public object Clone()
        {
            // MemberwiseClone copies each field as it is, so the copy shares its Battery,
            // MainOutput and Headphone objects with this slot, and changing a level or mute on the
            // copy also changes it here.
            var copy = (Slot)MemberwiseClone();
            // Rebuilds the channel from every stored Channel property, Frequency and Diversity
            // included. ChannelNumberString needs no copy because it is read from
            // ChannelFrequencyTable. A property added to Channel is left at its default in the
            // copy unless it is also set here.
            copy.RfChannel = new Channel(RfChannel.ChannelNumber, RfChannel.RfSignalA, RfChannel.RfSignalB,
                RfChannel.RfClipA, RfChannel.RfClipB)
            {
                RfSignalAX = RfChannel.RfSignalAX,
                RfSignalBX = RfChannel.RfSignalBX,
                Frequency = RfChannel.Frequency,
                Diversity = RfChannel.Diversity
            };
            // Returned as object, as ICloneable requires, so callers cast it back to Slot.
            return copy;
        }
    }
}
