/*
 * Parses a status reply body into a list of one or two Slot objects. Some positions given by
 * SlotDataRenlatoOffset are read directly: the RF signal bytes for each slot and a shared Options
 * flag byte. The rest of the body interleaves the slots byte by byte, with even indices for slot 1
 * and odd indices for slot 2. ToModel splits the body that way and passes each slot's list to
 * SetDataForSlot, which decodes positions 2 to 8 of that list. The result holds two slots when the
 * slot 2 signal byte is nonzero, and one otherwise.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using LorneDex.WS800.Common.Helper;
using LorneDex.WS800.Model;
using LorneDex.WS800.Model.Command;
using LorneDex.WS800.Model.Slot;
using LorneDex.WS800.Repository.Command.Adapter;
using log4net;

namespace LorneDex.WS800.Repository.Command.RenlatoCommand
{
    public class GetStatusAdapter : ICommandAdapter
    {

        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        #region Implementation of ICommandAdapter
        public object ToCommandData(object model)
        {
            throw new NotImplementedException();
        }


        public object ToModel(object commandData)
        {
            var cmd = (commandData as Model.Command.Command);
            var bytes = cmd.Body;
            // A Dialog10 leaves slot 2 at 0; a slot 2 RF signal takes the two-slot path on any channel.
            if (bytes[SlotDataRenlatoOffset.RfSignalCA] != 0)
            {
                var slot1 = new Model.Slot.Slot
                {
                    SlotNumber = 1
                };
                var slot2 = new Model.Slot.Slot {
                    SlotNumber = 2
                };
                var bytes1 = new List<byte>();
                var bytes2 = new List<byte>();
                slot1.RfChannel.RfSignalA = bytes[SlotDataRenlatoOffset.RfSignalA];
                // Each raw signal is kept as received, and a scaled 0 to 289 figure from
                // CalculateRF is stored alongside it.
                slot1.RfChannel.RfSignalAX = CalculateRF(bytes[SlotDataRenlatoOffset.RfSignalA]);
                slot1.RfChannel.RfSignalB = bytes[SlotDataRenlatoOffset.RfSignalB];
                slot1.RfChannel.RfSignalBX = CalculateRF(bytes[SlotDataRenlatoOffset.RfSignalB]);
                slot2.RfChannel.RfSignalA = bytes[SlotDataRenlatoOffset.RfSignalCA];
                slot2.RfChannel.RfSignalAX = CalculateRF(bytes[SlotDataRenlatoOffset.RfSignalCA]);
                slot2.RfChannel.RfSignalB = bytes[SlotDataRenlatoOffset.RfSignalCB];
                slot2.RfChannel.RfSignalBX = CalculateRF(bytes[SlotDataRenlatoOffset.RfSignalCB]);
                // Headphone mute (Options bit 0) and ChannelMode (bit 7) are receiver-wide flags,
                // so both slots receive the same value.
                slot1.Headphone.Mute = slot2.Headphone.Mute = (bytes[SlotDataRenlatoOffset.Options] & SlotDataRenlatoOptionBit.OptionHeadphoneMute) >> 0 & 1;
                // Each per-slot flag is one bit of Options after its mask: standby A is bit 3,
                // standby B bit 5, auto-scan A bit 1 and auto-scan B bit 2. The trailing & 1
                // reduces each to 0 or 1 before the enum cast.
                slot1.StandbyMode = (RFStandbyMode)((bytes[SlotDataRenlatoOffset.Options] & SlotDataRenlatoOptionBit.OptionStandbyModeA) >> 3 & 1);
                slot2.StandbyMode = (RFStandbyMode)((bytes[SlotDataRenlatoOffset.Options] & SlotDataRenlatoOptionBit.OptionStandbyModeB) >> 5 & 1);
                slot1.AutoScan = (bytes[SlotDataRenlatoOffset.Options] & SlotDataRenlatoOptionBit.OptionAutoPollA) >> 1 & 1;
                slot2.AutoScan = (bytes[SlotDataRenlatoOffset.Options] & SlotDataRenlatoOptionBit.OptionAutoPollB) >> 2 & 1;
                slot1.ChannelMode = slot2.ChannelMode = (RenlatoChannelMode)((bytes[SlotDataRenlatoOffset.Options] & SlotDataRenlatoOptionBit.OptionLowLatency) >> 7 & 1);
                // The bound Length - 1 keeps i + 1 in range, so with an odd body length the last
                // byte goes to neither list. SetDataForSlot reads index 8, so the body needs at
                // least 18 bytes.
                for (int i = 0; i < bytes.Length - 1; i += 2)
                {
                    bytes1.Add(bytes[i]);
                    bytes2.Add(bytes[i + 1]);
                }
                SetDataForSlot(ref slot1, bytes1);
                SetDataForSlot(ref slot2, bytes2);

                return new List<Model.Slot.Slot> { slot1, slot2 };
            }
            else
            {
                var slot1 = new Model.Slot.Slot
                {
                    SlotNumber = 1
                };
                {
                    var bytes1 = new List<byte>();
                    slot1.RfChannel.RfSignalA = bytes[SlotDataRenlatoOffset.RfSignalA];
                    slot1.RfChannel.RfSignalAX = CalculateRF(bytes[SlotDataRenlatoOffset.RfSignalA]);
                    slot1.RfChannel.RfSignalB = bytes[SlotDataRenlatoOffset.RfSignalB];
                    slot1.RfChannel.RfSignalBX = CalculateRF(bytes[SlotDataRenlatoOffset.RfSignalB]);
                    slot1.Headphone.Mute = (bytes[SlotDataRenlatoOffset.Options] & SlotDataRenlatoOptionBit.OptionHeadphoneMute) >> 0 & 1;
                    slot1.StandbyMode = (RFStandbyMode)((bytes[SlotDataRenlatoOffset.Options] & SlotDataRenlatoOptionBit.OptionStandbyModeA) >> 3 & 1);
                    slot1.AutoScan = (bytes[SlotDataRenlatoOffset.Options] & SlotDataRenlatoOptionBit.OptionAutoPollA) >> 1 & 1;
                    slot1.ChannelMode = (RenlatoChannelMode)((bytes[SlotDataRenlatoOffset.Options] & SlotDataRenlatoOptionBit.OptionLowLatency) >> 7 & 1);

                    // Only even positions are collected. This path also needs at least 18 bytes so
                    // that index 8 of bytes1 exists.
                    for (int i = 0; i < bytes.Length - 1; i += 2)
                    {
                        bytes1.Add(bytes[i]);
                    }
                    SetDataForSlot(ref slot1, bytes1);
                    return new List<Model.Slot.Slot> { slot1 };
                }
            }
        }
        #endregion

        /// <summary>
        /// Scales a raw signal byte: (90 - signal) * 7 / 5 is clamped to 0 to 100 and then
        /// multiplied by 200/69. Every step uses integer arithmetic, so each division truncates.
        /// </summary>
        private int CalculateRF(int signal)
        {
            int ratio = -signal;
            ratio += 90;
            ratio = ratio * 7 / 5;
            ratio = ratio < 0 ? 0 : ratio;
            ratio = ratio > 100 ? 100 : ratio;
            // Examples: a signal of 40 gives 70 and then 202; a signal of 10 clamps to 100 and
            // gives 289; any signal of 90 or more gives 0.
            return ratio * 2 * 100 / 69;
        }

        /// <summary>
        /// Decodes one slot's de-interleaved bytes. Index 2 is battery, 3 the TX status flags, 4
        /// audio level, 5 Ber, 6 channel number, 7 the alert flags and 8 preamp gain.
        /// </summary>
        private void SetDataForSlot(ref Model.Slot.Slot slot, List<byte> slotData)
        {
            var txStatus = slotData[3];

            // None and Scanning report Off, while Sync and LockOk report On. Any other masked
            // value leaves TxStatus unchanged.
            switch (txStatus & SlotDataRenlatoOptionBit.OptionTXStatus)
            {
                case SlotDataRenlatoOptionTxStatus.None:
                    slot.TxStatus = TxStatus.Off;
                    break;
                case SlotDataRenlatoOptionTxStatus.Sync:
                    slot.TxStatus = TxStatus.On;
                    break;
                case SlotDataRenlatoOptionTxStatus.Scanning:
                    slot.TxStatus = TxStatus.Off;
                    break;
                case SlotDataRenlatoOptionTxStatus.LockOk:
                    slot.TxStatus = TxStatus.On;
                    break;
            }
            if (slot.TxStatus != TxStatus.Off)
            {
                // The battery byte is scaled down more as it gets lower: 25 and up is kept as is,
                // 15 to 24 is multiplied by 0.9, 10 to 14 by 0.7 and below 10 by 0.5.
                var batteryLevel = slotData[2];
                double batteryVoltLevel;
                if(batteryLevel < 25 & batteryLevel >=15)
                {
                    batteryVoltLevel = batteryLevel * 0.9;
                }
                else if (batteryLevel < 15 & batteryLevel >= 10)
                {
                    batteryVoltLevel = batteryLevel * 0.7;
                }
                else if (batteryLevel < 10)
                {
                    batteryVoltLevel = batteryLevel * 0.5;
                }
                else
                {
                    batteryVoltLevel = batteryLevel;
                }
                // Examples: 30 gives round(62.4) = 62, 20 gives round(37.44) = 37, and 12 gives
                // round(17.472) = 17.
                slot.Battery.Level = (int)Math.Round((batteryVoltLevel * 2) * 1.04);
            }
            else
            {
                // While the transmitter is off, the battery byte is ignored and the level reads 0.
                slot.Battery.Level = 0;
            }

            // Each field of txStatus is shifted down to bit 0 and masked with OptionTXStatus:
            // power switch from bit 2, RF power from bit 4, low cut from bit 6 and the antenna
            // flag from bit 7. A value with no matching case leaves the property untouched, and NA
            // does the same explicitly.
            switch ((txStatus & SlotDataRenlatoOptionBit.OptionTXPowerSwitchMode) >> 2 & SlotDataRenlatoOptionBit.OptionTXStatus)
            {
                case SlotDataRenlatoPowerSwitchMode.Battery:
                    slot.PowerSwitchMode = PowerSwitchMode.OnOn;
                    break;
                case SlotDataRenlatoPowerSwitchMode.Normal:
                    slot.PowerSwitchMode = PowerSwitchMode.OnOff;
                    break;
                case SlotDataRenlatoPowerSwitchMode.MS:
                    slot.PowerSwitchMode = PowerSwitchMode.OnMute;
                    break;
                case SlotDataRenlatoPowerSwitchMode.NA:
                    break;
            }

            switch ((txStatus & SlotDataRenlatoOptionBit.OptionTxRfPower) >> 4 & SlotDataRenlatoOptionBit.OptionTXStatus)
            {
                case SlotDataRenlatoTxRfPower.Low:
                    slot.TxRfPower = TxRfPower.mw1;
                    break;
                case SlotDataRenlatoTxRfPower.Medium:
                    slot.TxRfPower = TxRfPower.mw10;
                    break;
                case SlotDataRenlatoTxRfPower.High:
                    slot.TxRfPower = TxRfPower.mw25;
                    break;
                case SlotDataRenlatoTxRfPower.Ultra:
                    slot.TxRfPower = TxRfPower.mw50;
                    break;
            }

            switch ((txStatus & SlotDataRenlatoOptionBit.OptionLowCut) >> 6 & SlotDataRenlatoOptionBit.OptionTXStatus)
            {
                case SlotDataRenlatoLowCut.Off:
                    slot.LowCut = LowCut.Off;
                    break;
                case SlotDataRenlatoLowCut.On:
                    slot.LowCut = LowCut.On;
                    break;
            }

            switch (((txStatus & SlotDataRenlatoOptionBit.OptionRFA) >> 7) & SlotDataRenlatoOptionBit.OptionTXStatus)
            {
                case SlotDataRenlatoRFA.RFA:
                    slot.RfChannel.Diversity = Diversity.AntenaB;
                    break;
                case SlotDataRenlatoRFA.RFB:
                    slot.RfChannel.Diversity = Diversity.AntenaA;
                    break;
            }

            // The audio byte is scaled so that 48 gives 100 and 24 gives 50, with integer
            // truncation. Bytes above 48 give values over 100, for example 60 gives 125.
            slot.AudioLevel = slotData[4] * 100 / 48;
            slot.Ber = slotData[5];
            slot.RfChannel.ChannelNumber = slotData[6];

            // The alert byte packs the lock flag at bit 0, TX type from bit 1, button type from
            // bit 4, mute mode from bit 6 and mute status at bit 7.
            var alert = slotData[7];
            switch (alert & SlotDataRenlatoOptionBit.OptionAlertLockTxInput)
            {
                case SlotDataRenlatoAlertLockTxInput.On:
                    slot.TxLock = TxLock.On;
                    break;
                case SlotDataRenlatoAlertLockTxInput.Off:
                    slot.TxLock = TxLock.Off;
                    break;
            }

            switch ((alert >> 1) & SlotDataRenlatoOptionBit.OptionTXTypeByte)
            {
                case SlotDataRenlatoAlertTxType.HH:
                // An Unknown transmitter type is reported as handheld.
                case SlotDataRenlatoAlertTxType.Unknown:
                    slot.TxType = TransmiterType.HandHeld;
                    break;
                case SlotDataRenlatoAlertTxType.BP:
                    slot.TxType = TransmiterType.Bodypack;
                    break;
                case SlotDataRenlatoAlertTxType.Podium:
                    slot.TxType = TransmiterType.Podium;
                    break;
                case SlotDataRenlatoAlertTxType.Boundery:
                    slot.TxType = TransmiterType.Boundary;
                    break;
            }

            switch ((alert >> 4) & SlotDataRenlatoOptionBit.OptionButtonType)
            {
                case SlotDataRenlatoButtonType.Normal:
                    slot.ButtonMode = TxButtonMode.PushToMute;
                    break;
                case SlotDataRenlatoButtonType.Momentary:
                    slot.ButtonMode = TxButtonMode.PushToTalk;
                    break;
                case SlotDataRenlatoButtonType.Toggle:
                    slot.ButtonMode = TxButtonMode.ToggleOnOff;
                    break;
            }

            switch ((alert >> 6) & SlotDataRenlatoOptionBit.OptionMuteMode)
            {
                case SlotDataRenlatoOptionMuteMode.Instant:
                    slot.MuteMode = MuteModeEnum.Hard;
                    break;
                case SlotDataRenlatoOptionMuteMode.FadeOut:
                    slot.MuteMode = MuteModeEnum.Logic;
                    break;
            }

            switch ((alert >> 7) & SlotDataRenlatoOptionBit.OptionMuteStatus)
            {
                case SlotDataRenlatoOptionMuteStatus.NotAVTxMuted:
                    // MainOutput.Mute stores the protocol constant itself, so its values are those
                    // of SlotDataRenlatoOptionMuteStatus.
                    slot.MainOutput.Mute = SlotDataRenlatoOptionMuteStatus.NotAVTxMuted;
                    break;
                case SlotDataRenlatoOptionMuteStatus.AVTxMuted:
                    slot.MainOutput.Mute = SlotDataRenlatoOptionMuteStatus.AVTxMuted;
                    break;
            }

            slot.TxPreampGain = slotData[8];
            // Pad is derived from gain alone: a gain of 15 turns it On, and 20 or more leaves it
            // Off.
            slot.Pad = slot.TxPreampGain< 20 ? AudioPad.On : AudioPad.Off;
            // Every parse resets Alert to the localized no-alert string.
            slot.Alert = ConverterHelper.GetUIString("SLOTALERT_NOALERT");
           


        }
    }
}
