/*
 * Writes the active receiver's settings to a text file, one value per line, in the exact order the
 * matching load view model reads them back. The file holds a timestamp line, a header-plus-version
 * line, 16 lines per slot, two OLED lines and one line per GPIO pin. Before a slot's values are
 * written, several transmitter fields on the live slot may be reset to their stored previous
 * values. A successful write shows a notification, sets Saved and runs the cancel handler, while a
 * failure is only logged.
 */
using LorneDex.WS800.GUI.Utilities;
using LorneDex.WS800.GUI.View.Help;
using LorneDex.WS800.Model;
using LorneDex.WS800.Model.ModelVO;
using LorneDex.WS800.Model.Slot;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace LorneDex.WS800.GUI.ViewModel.FileMenu
{
    public class D10SaveSettingsToFileVM : SaveSettingsToFileVM
    {
        public D10SaveSettingsToFileVM(Receiver activeReceiver) : base(activeReceiver)
        {
        }

        protected override void SavePreset(string fileName)
        {
            List<string> systemPresetList = new List<string>();

            systemPresetList.Add(DateTime.Now.ToString());
            systemPresetList.Add($"{RenlatoFileHeader}{Module.AppVersion}");

            foreach (Slot item in _activeReceiver.Slots)
            {
                systemPresetList.Add(item.Name);
                systemPresetList.Add(item.RfChannel.ChannelNumber.ToString());

                // For any slot whose transmitter is not Off, the six fields below are reset to
                // their Old values on the receiver's own slot object, not a copy, so saving also
                // changes the in-memory settings.
                if (item.TxStatus != TxStatus.Off)
                {
                    if (item.LowCut != item.OldLowCut)
                    {
                        item.LowCut = item.OldLowCut;
                    }

                    if (item.ButtonMode != item.OldTXButtonMode)
                    {
                        item.ButtonMode = item.OldTXButtonMode;
                    }

                    if (item.PowerSwitchMode != item.OldPowerSwitchMode)
                    {
                        item.PowerSwitchMode = item.OldPowerSwitchMode;
                    }

                    if (item.TxLock != item.OldTxLock)
                    {
                        item.TxLock = item.OldTxLock;
                    }

                    if (item.TxRfPower != item.OldTxRFPower)
                    {
                        item.TxRfPower = item.OldTxRFPower;
                    }

                    if (item.StandbyMode != item.OldRFStandbyMode)
                    {
                        item.StandbyMode = item.OldRFStandbyMode;
                    }
                }
                // These 14 lines plus name and channel make up the 16-line block, and their order
                // must match the loader's offsets, e.g. LEDMode last at offset 17 and TxType at
                // 16.
                systemPresetList.Add(item.TxPreampGain.ToString());
                systemPresetList.Add(item.LowCut.ToString());
                systemPresetList.Add(item.ButtonMode.ToString());
                systemPresetList.Add(item.Headphone.Level.ToString());
                systemPresetList.Add(item.MainOutput.Level.ToString());
                systemPresetList.Add(item.MuteMode.ToString());
                systemPresetList.Add(item.PowerSwitchMode.ToString());
                systemPresetList.Add(item.TxLock.ToString());
                systemPresetList.Add(item.TxRfPower.ToString());
                systemPresetList.Add(item.StandbyMode.ToString());
                systemPresetList.Add(item.Headphone.Mute.ToString());
                systemPresetList.Add(item.MainOutput.Mute.ToString());
                systemPresetList.Add(item.TxType.ToString());
                systemPresetList.Add(item.LEDMode.ToString());

            }

            // The OLED lines follow the last slot block, where the loader reads them.
            systemPresetList.Add(_activeReceiver.OLEDTimeout.DimAfter.ToString());
            systemPresetList.Add(_activeReceiver.OLEDTimeout.OledMode.ToString());

            // If GPIO is null, the lifted comparison with null is false, so no pin lines are
            // written.
            for (int i = 0; i < _activeReceiver.GPIO?.Pins.Count; i++)
            {
                systemPresetList.Add(_activeReceiver.GPIO.Pins[i].Enabled.ToString());
            }

            // Any exception from the write or the dialog is logged and swallowed; Saved is then
            // not set and the cancel handler is not run.
            try
            {
                System.IO.File.WriteAllLines(fileName, systemPresetList);

                MessageDialog.ShowInfo("NOTIFICATION", Help.GetUIString("FILE_SAVE_PRESET_TO_DISK_MESSSAGE", fileName), _currentWindow, MessageBoxButton.OK);

                Saved = true;

                ClickCancelFunction();

            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        /// <summary>
        /// Brings the first open Dialog10Window to the front; First throws
        /// InvalidOperationException if none is open.
        /// </summary>
        protected override void SetCancelWithReceiverMode(Receiver activeReceiver)
        {
            Application.Current.Windows.OfType<Dialog10Window>().First().Activate();
        }
    }
}
