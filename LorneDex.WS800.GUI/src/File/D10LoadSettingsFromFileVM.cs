/*
 * Reads a preset text file written by the matching save view model back into the active receiver.
 * The file has two header lines, then a fixed 16-line block per slot, two OLED lines and one line
 * per GPIO pin. Each slot is edited on a deep copy and stored back into the receiver's slot list.
 * When the receiver is online, changes are also queued as device commands on the shared
 * BackgroundWriteThread. Line positions are computed rather than searched, so the file must follow
 * exactly the order the save side writes.
 */
using LorneDex.WS800.GUI.Utilities;
using LorneDex.WS800.GUI.View.Help;
using LorneDex.WS800.Model;
using LorneDex.WS800.Model.Command;
using LorneDex.WS800.Model.GPIO;
using LorneDex.WS800.Model.ModelVO;
using LorneDex.WS800.Model.Slot;
using LorneDex.WS800.Model.Threading;
using LorneDex.WS800.Repository.Command.Extension;
using LorneDex.WS800.Repository.Threading;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace LorneDex.WS800.GUI.ViewModel.FileMenu
{
    public class D10LoadSettingsFromFileVM : LoadSettingsFromFileVM
    {
        public D10LoadSettingsFromFileVM(Receiver activeReceiver) : base(activeReceiver)
        {
        }

        protected override void LoadPreset(string fileName)
        {
            int perFields = 16;
            // Ends up as the index of the last slot's final line (17 + 16*(count-1)); the OLED and
            // GPIO reads after the loop advance from it one line at a time.
            int lineNumber = 0;
            int tempi;

            // A short file throws IndexOutOfRangeException and a bad number or enum name throws
            // from Parse, with no catch here, so slots already processed stay replaced and their
            // commands stay queued.
            string[] lines = System.IO.File.ReadAllLines(fileName);

            for (int i = 0; i < _activeReceiver.Slots.Count; i++)
            {
                //
                // Channel Name
                //
                Slot slot = LorneDex.WS800.Common.Utilities.ClassUtils.DeepCopy(_activeReceiver.Slots[i]);
                string str = lines[2 + perFields * i].Trim();
                // The name is only replaced, and only sent, when it differs from the current one
                // and the do-not-load-name option is off.
                if (!str.Equals(slot.Name) && !chkDoNotLoadChannelName)
                {
                    slot.Name = str;

                    if (_activeReceiver.IsOnline)
                    {
                        // Blocks the calling thread for 100 ms before each name command is queued.
                        System.Threading.Thread.Sleep(100);
                        var sendCommand
                                = new Command
                                {
                                    Device = _activeReceiver.Id,
                                    Id = RenlatoCommandType.SetTXName,
                                    Slot = i
                                }.ToCommand(slot.Name);
                        var td = new ThreadingData
                        {
                            ConAddress = _activeReceiver.Address,
                            Command = sendCommand
                        };
                        BackgroundWriteThread.Instance.Queue(td);
                    }
                }

                //
                // RF Channel
                //
                tempi = Int32.Parse(lines[3 + perFields * i]);
                slot.RfChannel.ChannelNumber = tempi;

                //
                // TX Gain
                //
                tempi = Int32.Parse(lines[4 + perFields * i]);
                slot.TxPreampGain = tempi;

                //
                // LowCut
                //
                slot.LowCut = (LowCut)Enum.Parse(typeof(LowCut), lines[5 + perFields * i]);

                //
                // Key Assignment
                //
                slot.ButtonMode = (TxButtonMode)Enum.Parse(typeof(TxButtonMode), lines[6 + perFields * i]);

                //
                // Headphone Volume
                //
                tempi = Int32.Parse(lines[7 + perFields * i]);
                slot.Headphone.Level = tempi;

                //
                // Main Out Volume
                //
                tempi = Int32.Parse(lines[8 + perFields * i]);
                slot.MainOutput.Level = tempi;
                // This volume command carries the main output level read just above.
                if (_activeReceiver.IsOnline)
                {
                    BackgroundWriteThread.Instance.Queue(_activeReceiver.Address,
                        new Command { Slot = i, Id = RenlatoCommandType.SetVolume }.ToCommand(tempi));
                }
                // Auto Mute Mode
                //
                slot.MuteMode = (MuteModeEnum)Enum.Parse(typeof(MuteModeEnum), lines[9 + perFields * i]);
                //
                // Power Switch Menu
                //
                slot.PowerSwitchMode = (PowerSwitchMode)Enum.Parse(typeof(PowerSwitchMode), lines[10 + perFields * i]);
                //
                // TX Switch Lock Mode
                //
                slot.TxLock = (TxLock)Enum.Parse(typeof(TxLock), lines[11 + perFields * i]);

                //
                // TX RF Power
                //
                slot.TxRfPower = (TxRfPower)Enum.Parse(typeof(TxRfPower), lines[12 + perFields * i]);

                //
                // TX RF Off
                //
                slot.StandbyMode = (RFStandbyMode)Enum.Parse(typeof(RFStandbyMode), lines[13 + perFields * i]);

                // LED Meter
                slot.LEDMode = (LEDMode)Enum.Parse(typeof(LEDMode), lines[17 + perFields * i]);

                // Queued after LEDMode is read but before the headphone mute, main mute and TX
                // type fields below are read into the copy.
                if (_activeReceiver.IsOnline)
                {
                    BackgroundWriteThread.Instance.Queue(_activeReceiver.Address, new Command { Slot = i, Id = RenlatoCommandType.SetTXParams }.ToCommand(slot));
                }

                //
                // Headphone Mute
                //
                tempi = Int32.Parse(lines[14 + perFields * i]);
                slot.Headphone.Mute = tempi;

                //
                // Main Out Mute
                //
                tempi = Int32.Parse(lines[15 + perFields * i]);
                slot.MainOutput.Mute = tempi;
                // This mute command carries the main output mute value read just above.
                if (_activeReceiver.IsOnline)
                {
                    BackgroundWriteThread.Instance.Queue(_activeReceiver.Address, new Command { Slot = i, Id = RenlatoCommandType.Mute }.ToCommand(tempi));
                }

                //
                // TX Type
                //
                slot.TxType = (TransmiterType)Enum.Parse(typeof(TransmiterType), lines[16 + perFields * i]);

                ///////////////////////
                //Reassign it all to the object, because we created a deep copy
                ///////////////////////
                _activeReceiver.Slots[i] = slot;
                // After the last slot this holds that slot's LEDMode line index, e.g. 33 with two
                // slots.
                lineNumber = 17 + perFields * i;
            }

            // After all slots, one more mute and volume pair is queued for slot number 1 using the
            // first slot's headphone values.
            if (_activeReceiver.IsOnline)
            {
                BackgroundWriteThread.Instance.Queue(_activeReceiver.Address, new Command { Slot = 1, Id = RenlatoCommandType.Mute }.ToCommand(_activeReceiver.Slots[0].Headphone.Mute));
                BackgroundWriteThread.Instance.Queue(_activeReceiver.Address, new Command { Slot = 1, Id = RenlatoCommandType.SetVolume }.ToCommand(_activeReceiver.Slots[0].Headphone.Level));
            }


            OLEDModel oled = new OLEDModel
            {
                DimAfter = int.Parse(lines[(lineNumber = lineNumber + 1)]),
                OledMode = (OLEDModeEnum)Enum.Parse(typeof(OLEDModeEnum), lines[(lineNumber = lineNumber + 1)])
            };
            // The receiver's OLED setting is replaced and sent only when either value differs;
            // otherwise the parsed object is discarded.
            if (oled.DimAfter != _activeReceiver.OLEDTimeout.DimAfter ||
                oled.OledMode != _activeReceiver.OLEDTimeout.OledMode)
            {
                _activeReceiver.OLEDTimeout = oled;

                if (_activeReceiver.IsOnline)
                {
                    var sendCommand
                         = new Command { Id = RenlatoCommandType.SetOLEDTimer, Device = _activeReceiver.Id, Slot = 0 }
                         .ToCommand(_activeReceiver.OLEDTimeout);
                    var td
                           = new ThreadingData
                           {
                               ConAddress = _activeReceiver.Address,
                               Command = sendCommand
                           };
                    BackgroundWriteThread.Instance.Queue(td);
                }
            }
           
            for (int i = 0; i < _activeReceiver.GPIO.Pins.Count; i++)
            {
                _activeReceiver.GPIO.Pins[i].Enabled = bool.Parse(lines[(lineNumber = lineNumber + 1)]);
            }

            // The command is built from the first two pins only, so the receiver must have at
            // least two GPIO pins here.
            if (_activeReceiver.IsOnline)
            {
                List<GPIOType> p = _activeReceiver.GPIO.Pins;
                BackgroundWriteThread.Instance.Queue(_activeReceiver.Address, new Command { Id = RenlatoCommandType.SetGPIOConfig }
                    .ToCommand(new bool[] { p[0].Enabled, p[1].Enabled }));
            }

            // Reached only when every parse succeeded; Loaded is then set and the cancel handler
            // run.
            MessageDialog.Show("NOTIFICATION", Help.GetUIString("FILE_LOAD_PRESET_FROM_DISK_MESSSAGE", fileName), MessageBoxButton.OK, MessageBoxImage.Information,
                _currentWindow);

            Loaded = true;
            ClickCancelFunction();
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
