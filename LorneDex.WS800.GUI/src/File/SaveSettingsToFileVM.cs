/*
 * Backs the dialog that writes the active receiver's settings to a .ssf file the user chooses. The
 * constructor wires the save, cancel and window-loaded commands, and the loaded window is kept as
 * the owner for later message dialogs. The receiver mode picks the format: Renlato and Dialog10 go
 * through SavePreset, which writes named values one per line, while other modes use a numeric
 * legacy layout written inline. Both paths first copy stored Old values back onto the live slots.
 * After a successful save, both set Saved and close through ClickCancelFunction.
 */
using LorneDex.WS800.Common.MVVM;
using LorneDex.WS800.GUI.Utilities;
using LorneDex.WS800.GUI.View.Help;
using LorneDex.WS800.Model;
using LorneDex.WS800.Model.GPIO;
using LorneDex.WS800.Model.Slot;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;
using WPFLocalizeExtension.Engine;
using Module = LorneDex.WS800.GUI.Utilities.Module;

namespace LorneDex.WS800.GUI.ViewModel.FileMenu
{
    /// <summary>
    /// Class SaveSettingsToFileVM.
    /// Implements the <see cref="ViewModelBase" />
    /// </summary>
    /// <seealso cref="ViewModelBase" />
    public class SaveSettingsToFileVM : ViewModelBase
    {
        #region Fields


        /// <summary>
        /// Written as the second line of the legacy file, followed directly by the application
        /// version.
        /// </summary>
        public const string FileHeader = "LorneDex System File ";
        /// <summary>
        /// Files for RENLATO and D10 receivers start with this header instead, written by
        /// SavePreset.
        /// </summary>
        public const string RenlatoFileHeader = "LorneDex Renlato System File ";
        /// <summary>
        /// The logger
        /// </summary>
        public readonly static log4net.ILog logger = log4net.LogManager.
            GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// The receiver whose slots, GPIO and OLED settings are saved. It is set once in the
        /// constructor and also decides the file name, the format and which window is reactivated.
        /// </summary>
        protected Receiver _activeReceiver;
        /// <summary>
        /// Null until WindowLoaded runs, and used as the owner of the confirmation dialogs.
        /// </summary>
        protected Window _currentWindow;
        #endregion

        #region Commands

        /// <summary>
        /// Click Save the settings to a file. see 'ClickSavePresetFunction' Method.
        /// </summary>
        public ICommand ClickSavePreset
        {
            get;
            set;
        }
        /// <summary>
        /// Set true only after a file is written and the confirmation is shown. A failed SavePreset
        /// leaves it unchanged.
        /// </summary>
        public bool Saved { get; set; }

        /// <summary>
        /// Click Close the dialog. see 'ClickCancelFunction' Method.
        /// </summary>
        public ICommand ClickCancel
        {
            get;
            set;
        }

        #endregion

        /// <summary>
        /// Raised by ClickCancelFunction after both a cancel and a successful save, so the view can
        /// close the dialog.
        /// </summary>
        public event EventHandler ClosingRequest;

        public ICommand WindowLoaded
        {
            get; set;
        }
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="SaveSettingsToFileVM"/> class.
        /// </summary>
        public SaveSettingsToFileVM(Receiver activeReceiver)
        {
            ClickSavePreset = new RelayCommand(param =>
            {
                ClickSavePresetFunction();
            });

            ClickCancel = new RelayCommand(param =>
            {
                ClickCancelFunction();
            });

            WindowLoaded = new RelayCommand(param =>
            {
                // The command parameter is expected to be the window. Any other object leaves
                // _currentWindow null.
                Window_Loaded(param as Window);
            });

            _activeReceiver = activeReceiver;
        }

        #endregion


        #region Methods

        public void Window_Loaded(Window window)
        {
            _currentWindow = window;
        }

        public void ClickCancelFunction()
        {
            // The main window is reactivated before the close request is raised, so focus returns
            // to it.
            SetCancelWithReceiverMode(_activeReceiver);
            ClosingRequest?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void SetCancelWithReceiverMode(Receiver activeReceiver)
        {
            // This reads _activeReceiver rather than the parameter, and Dialog10 falls into the
            // WS800Window branch. First throws if no window of the chosen type is open.
            if (_activeReceiver.Mode == ReceiverMode.Renlato)
            {
                Application.Current.Windows.OfType<RenlatoWindow>().First().Activate();
            }
            else
            {
                Application.Current.Windows.OfType<WS800Window>().First().Activate();
            }
        }

        /// <summary>
        /// Opens a file dialog box for saving the settings to the PC as file.
        /// </summary>
        public void ClickSavePresetFunction()
        {
            // The suggested file name depends on the receiver mode. Modes other than RENLATO and
            // D10 keep "ws800".
            SaveFileDialog dlg = new SaveFileDialog();
            dlg.FileName = "ws800";

            if (_activeReceiver.Mode == ReceiverMode.Renlato)
            {
                dlg.FileName = "dialog20";
            }
            else if (_activeReceiver.Mode == ReceiverMode.Dialog10)
            {
                dlg.FileName = "dialog10";
            }

            dlg.DefaultExt = ".ssf";
            dlg.Filter = "System Settings files (*.ssf)|*.ssf|All files (*.*)|*.*";
            dlg.RestoreDirectory = true;

            // ShowDialog returns a nullable bool. Anything but true, including a dialog that was
            // just closed, writes nothing.
            var saveAttempt = dlg.ShowDialog();

            if (saveAttempt == true)
            {
                // RENLATO and D10 both use the line-per-value format in SavePreset and return. The
                // legacy format below is only for other modes.
                if (_activeReceiver.Mode == ReceiverMode.Renlato)
                {
                    SavePreset(dlg.FileName);
                    return;
                }
                else if (_activeReceiver.Mode == ReceiverMode.Dialog10)
                {
                    SavePreset(dlg.FileName);
                    return;
                }
                // The legacy write is not wrapped in a try, so an I/O failure escapes the command
                // with no confirmation shown. Nothing below writes for Renlato or Dialog10,
                // because both return above.
                using (StreamWriter sw = new StreamWriter(dlg.FileName))
                {
                    // The layout is a date line, a header line, a twelve-line block per slot, then
                    // three lines per slot, then one line per GPIO pin, the RS232 flag and the
                    // packed OLED value.
                    sw.WriteLine(DateTime.Now);
                    sw.WriteLine(FileHeader + Module.AppVersion);

                    foreach (Slot rxSlot in _activeReceiver.Slots)
                    {
                        // Save data.
                        sw.WriteLine(rxSlot.Name);
                        sw.WriteLine(rxSlot.RfChannel.ChannelNumber);

                        // Make sure OldPad and OldTxPreampGain values are saved
                        if (rxSlot.TxPreampGain != rxSlot.OldTxPreampGain)
                        {
                            // Gain and pad are reset to their stored values for every slot. The
                            // settings further down are reset only while the transmitter is not
                            // off.
                            rxSlot.TxPreampGain = rxSlot.OldTxPreampGain;
                        }

                        var gainToSave = rxSlot.TxPreampGain;

                        if (rxSlot.Pad != rxSlot.OldPad)
                        {
                            rxSlot.Pad = rxSlot.OldPad;
                        }

                        if (rxSlot.Pad == AudioPad.On)
                        {
                            // With the pad on, the gain is stored negated and a zero gain becomes
                            // -20, so gain 10 is written as -10 and gain 0 as -20. With the pad
                            // off, the gain is written unchanged.
                            gainToSave = rxSlot.TxPreampGain == 0 ? -20 : 0 - rxSlot.TxPreampGain;
                        }

                        // The gain value is saved as the actual value based on pad value.
                        sw.WriteLine(gainToSave);

                        // When the transmitter is off, these settings are written with their
                        // current values instead of the stored ones.
                        if (rxSlot.TxStatus != TxStatus.Off)
                        {
                            // Restore the stored values.
                            if (rxSlot.LowCut != rxSlot.OldLowCut)
                            {
                                rxSlot.LowCut = rxSlot.OldLowCut;
                            }

                            if (rxSlot.ButtonMode != rxSlot.OldTXButtonMode)
                            {
                                rxSlot.ButtonMode = rxSlot.OldTXButtonMode;
                            }

                            if (rxSlot.PowerSwitchMode != rxSlot.OldPowerSwitchMode)
                            {
                                rxSlot.PowerSwitchMode = rxSlot.OldPowerSwitchMode;
                            }

                            if (rxSlot.TxLock != rxSlot.OldTxLock)
                            {
                                rxSlot.TxLock = rxSlot.OldTxLock;
                            }

                            if (rxSlot.TxRfPower != rxSlot.OldTxRFPower)
                            {
                                rxSlot.TxRfPower = rxSlot.OldTxRFPower;
                            }

                            if (rxSlot.StandbyMode != rxSlot.OldRFStandbyMode)
                            {
                                rxSlot.StandbyMode = rxSlot.OldRFStandbyMode;
                            }
                        }

                        sw.WriteLine((int)rxSlot.LowCut);
                        sw.WriteLine((int)rxSlot.ButtonMode);
                        // Levels are offset by 100, so a level of -30 is written as 70.
                        sw.WriteLine((100 + rxSlot.Headphone.Level).ToString());
                        sw.WriteLine((100 + rxSlot.MainOutput.Level).ToString());
                        sw.WriteLine((int)rxSlot.MuteMode);
                        sw.WriteLine((int)rxSlot.PowerSwitchMode);
                        sw.WriteLine((int)rxSlot.TxLock);
                        sw.WriteLine((int)rxSlot.TxRfPower);
                        sw.WriteLine((int)rxSlot.StandbyMode);
                    }

                    // This second pass runs after all slot blocks, so a reader finds each slot's
                    // mute flags and transmitter type after the last slot's twelve lines.
                    foreach (Slot rxSlot in _activeReceiver.Slots)
                    {
                        // A mute value of exactly 1 is written as True, and any other value as
                        // False.
                        sw.WriteLine(rxSlot.MainOutput.Mute == 1 ? "True" : "False");
                        sw.WriteLine(rxSlot.Headphone.Mute == 1 ? "True" : "False");
                        sw.WriteLine((int)rxSlot.TxType);
                    }

                    // Store GPIO options
                    foreach (GPIOType gpioType in _activeReceiver.GPIO.Pins)
                    {
                        sw.WriteLine((int)gpioType.PinConfig);
                    }

                    // The RS232 flag takes one line, holding 1 or 0.
                    sw.WriteLine(_activeReceiver.GPIO.IsRS232 ? 1 : 0);

                    // Store OLED Timeout options
                    switch (_activeReceiver.OLEDTimeout.OledMode)
                    {
                        // 00 - 60seconds
                        case OLEDModeEnum.BrightIfAnyTxOnline:
                            // The OLED mode is packed into the same number as the dim time by
                            // adding 0, 64 or 128. For example, DimAfter 30 in BrightAtSyncing
                            // mode is written as 94.
                            sw.WriteLine(_activeReceiver.OLEDTimeout.DimAfter);
                            break;
                        // 01 - Waking up each day
                        case OLEDModeEnum.BrightAtSyncing:
                            sw.WriteLine(_activeReceiver.OLEDTimeout.DimAfter + 64);
                            break;
                        // 02 - Always On
                        default:
                            // Any mode other than the two above takes the 128 offset, not just
                            // Always On.
                            sw.WriteLine(_activeReceiver.OLEDTimeout.DimAfter + 128);
                            break;
                    }
                }
                // This runs only after the writer is disposed, so the file is complete when the
                // message shows.
                MessageDialog.Show("NOTIFICATION", Utilities.Help.GetUIString("FILE_SAVE_PRESET_TO_DISK_MESSSAGE", dlg.FileName), MessageBoxButton.OK, MessageBoxImage.Asterisk, _currentWindow);
                Saved = true;
                ClickCancelFunction();
            }
        }

        /// <summary>
        /// Unlike the legacy layout, values are written with ToString, and gain and levels are
        /// written raw, with no pad adjustment or 100 offset. Only LowCut through StandbyMode are
        /// restored from stored values; gain and pad are not.
        /// </summary>
        protected virtual void SavePreset(string fileName)
        {
            List<String> lines = new List<string>();

            lines.Add(DateTime.Now.ToString());
            lines.Add(RenlatoFileHeader + Module.AppVersion);
            // Each slot gives seventeen lines: name, channel and gain, then each setting in order
            // through LEDMode.
            foreach (Slot rxSlot in _activeReceiver.Slots)
            {
                // Save data.
                lines.Add(rxSlot.Name);
                lines.Add(rxSlot.RfChannel.ChannelNumber.ToString());
                if (rxSlot.TxStatus != TxStatus.Off)
                {
                    // Restore the stored values.
                    if (rxSlot.LowCut != rxSlot.OldLowCut)
                    {
                        rxSlot.LowCut = rxSlot.OldLowCut;
                    }

                    if (rxSlot.ButtonMode != rxSlot.OldTXButtonMode)
                    {
                        rxSlot.ButtonMode = rxSlot.OldTXButtonMode;
                    }

                    if (rxSlot.PowerSwitchMode != rxSlot.OldPowerSwitchMode)
                    {
                        rxSlot.PowerSwitchMode = rxSlot.OldPowerSwitchMode;
                    }

                    if (rxSlot.TxLock != rxSlot.OldTxLock)
                    {
                        rxSlot.TxLock = rxSlot.OldTxLock;
                    }

                    if (rxSlot.TxRfPower != rxSlot.OldTxRFPower)
                    {
                        rxSlot.TxRfPower = rxSlot.OldTxRFPower;
                    }

                    if (rxSlot.StandbyMode != rxSlot.OldRFStandbyMode)
                    {
                        rxSlot.StandbyMode = rxSlot.OldRFStandbyMode;
                    }
                }
                lines.Add(rxSlot.TxPreampGain.ToString());
                lines.Add(rxSlot.LowCut.ToString());
                lines.Add(rxSlot.ButtonMode.ToString());
                lines.Add(rxSlot.Headphone.Level.ToString());
                lines.Add(rxSlot.MainOutput.Level.ToString());
                lines.Add(rxSlot.MuteMode.ToString());
                lines.Add(rxSlot.PowerSwitchMode.ToString());
                lines.Add(rxSlot.TxLock.ToString());
                lines.Add(rxSlot.TxRfPower.ToString());
                lines.Add(rxSlot.StandbyMode.ToString());
                lines.Add(rxSlot.Headphone.Mute.ToString());
                lines.Add(rxSlot.MainOutput.Mute.ToString());
                lines.Add(rxSlot.TxType.ToString());
                lines.Add(rxSlot.Redundancy.ToString());
                lines.Add(rxSlot.LEDMode.ToString());

            }
            
            // Here the OLED dim time and mode are written as two separate lines instead of one
            // packed number.
            lines.Add(_activeReceiver.OLEDTimeout.DimAfter.ToString());
            lines.Add(_activeReceiver.OLEDTimeout.OledMode.ToString());
            // If GPIO is null, comparing against a null count is false, so no pin lines are
            // written.
            for (int gpio = 0; gpio < _activeReceiver.GPIO?.Pins.Count; gpio++)
            {
                lines.Add(_activeReceiver.GPIO.Pins[gpio].Enabled.ToString());
            }

            try
            {
                // All lines are built in memory before this single write. A failure is only
                // logged: no message is shown, Saved is not set and the dialog stays open.
                System.IO.File.WriteAllLines(fileName, lines);

                MessageDialog.ShowInfo(
                    "NOTIFICATION",
                    Utilities.Help.GetUIString("FILE_SAVE_PRESET_TO_DISK_MESSSAGE", fileName),
                    _currentWindow);
                Saved = true;
                ClickCancelFunction();
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }
        #endregion
    }
}
