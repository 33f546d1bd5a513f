/*
 * Loads saved receiver settings from a text file the user picks. The values go into the active
 * receiver's slots, GPIO pins and display-timeout model, and when the receiver is connected the
 * matching write commands are queued on the shared BackgroundWriteThread. The load command shows a
 * file dialog and a confirmation, then branches on receiver mode. Renlato mode checks the header
 * and hands off to LoadPreset, Dialog10 hands off directly, and other modes read the file line by
 * line in a fixed order. LoadPreset instead reads every line at once and picks each value by
 * offset. Every attempt ends in ClickCancelFunction, which reactivates the main window and raises
 * ClosingRequest.
 */
using System;
using System.Reflection;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Input;
using LorneDex.WS800.Common.MVVM;
using LorneDex.WS800.Common.Utilities;
using LorneDex.WS800.GUI.Utilities;
using LorneDex.WS800.GUI.View.Help;
using LorneDex.WS800.GUI.ViewModel;
using LorneDex.WS800.Model;
using LorneDex.WS800.Model.Command;
using LorneDex.WS800.Model.Slot;
using LorneDex.WS800.Model.Threading;
using LorneDex.WS800.Repository.Command.Extension;
using LorneDex.WS800.Repository.Threading;
using SystemStatus = LorneDex.WS800.Model.SystemStatus;

namespace LorneDex.WS800.GUI.ViewModel.FileMenu
{
    /// <summary>
    /// Loads an .ssf file into the active receiver's slots and global settings, queuing matching
    /// commands when the receiver is online. It reads the WS800 sequential layout inline and the
    /// Renlato/Tablet fixed-offset layout in LoadPreset.
    /// </summary>
    public class LoadSettingsFromFileVM : ViewModelBase
    {
        /// <summary>
        /// Owner window passed to every dialog shown here; it stays null until the WindowLoaded
        /// command has run with the window as its parameter.
        /// </summary>
        protected Window _currentWindow;
        /// <summary>
        /// Receiver whose Slots, GPIO and OLEDTimeout a load overwrites; its Mode selects the file
        /// layout, and its connection state decides whether commands are queued.
        /// </summary>
        protected Receiver _activeReceiver;
        public ICommand ClickLoadPreset { get; set; }
        public ICommand ClickCancel { get; set; }
        /// <summary>
        /// Raised by ClickCancelFunction after the main window has been reactivated, so the view
        /// can close itself.
        /// </summary>
        public event EventHandler ClosingRequest;
        /// <summary>
        /// When true, the default set in the constructor, a name in the file that differs from the
        /// slot's is ignored and no name command is queued; when false, the file's name replaces
        /// the slot name.
        /// </summary>
        public bool chkDoNotLoadChannelName { get; set; }
        /// <summary>
        /// The command parameter must be the Window itself; anything else is cast to null by the as
        /// operator and leaves _currentWindow null.
        /// </summary>
        public RelayCommand WindowLoaded { get; private set; }
        /// <summary>
        /// Set to true only after a load reaches its success message; nothing in this class resets
        /// it to false.
        /// </summary>
        public bool Loaded { get; set; }

        private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Binds the three commands to their handlers and keeps the receiver that every later load
        /// reads and writes; channel names are protected by default.
        /// </summary>
        public LoadSettingsFromFileVM(Receiver activeReceiver)
        {
            ClickLoadPreset = new RelayCommand(param => ClickLoadPresetFunction());
            ClickCancel = new RelayCommand(param => ClickCancelFunction());
            _activeReceiver = activeReceiver;
            chkDoNotLoadChannelName = true;
            WindowLoaded = new RelayCommand(param => Window_Loaded(param as Window));
        }

        private void Window_Loaded(Window window)
        {
            _currentWindow = window;
        }

        /// <summary>
        /// Runs from the cancel button, from the finally block of the load and from the end of
        /// LoadPreset, so it follows every load attempt.
        /// </summary>
        public void ClickCancelFunction()
        {
            SetCancelWithReceiverMode(_activeReceiver);
            // Request sender to close window
            ClosingRequest?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Activates the first open RenlatoWindow in Renlato mode, otherwise the first open
        /// WS800Window; Enumerable.First throws InvalidOperationException if no window of that type
        /// is open.
        /// </summary>
        protected virtual void SetCancelWithReceiverMode(Receiver activeReceiver)
        {
            if (_activeReceiver.Mode == ReceiverMode.Renlato)
            {
                System.Linq.Enumerable.First(System.Linq.Enumerable.OfType<RenlatoWindow>(Application.Current.Windows)).Activate();
            }
            else
            {
                System.Linq.Enumerable.First(System.Linq.Enumerable.OfType<WS800Window>(Application.Current.Windows)).Activate();
            }
        }

        /// <summary>
        /// Steps run in a fixed order: file dialog, confirmation, mode check, then parsing.
        /// Cancelling either dialog skips the body, but the finally block still calls
        /// ClickCancelFunction. A failure during parsing leaves the slots already replaced with
        /// their new values, and any commands already queued stay queued.
        /// </summary>
        private void ClickLoadPresetFunction()
        {
            try
            {
                string line;
                var dialog = new Microsoft.Win32.OpenFileDialog
                {
                    Multiselect = false,
                    Filter = "System Settings files (*.ssf)|*.ssf|All files (*.*)|*.*",
                    FilterIndex = 0,
                    RestoreDirectory = true
                };
                // ShowDialog returns bool?, so comparing with true treats both false and null as a
                // cancel.
                if (dialog.ShowDialog() == true)
                {
                    // Only an OK answer to the confirmation, which names the chosen file, opens
                    // the file; Cancel falls through to the finally block.
                    if (MessageDialog.Show(Help.GetUIString("CONFIRM_LOAD_PRESET_FROM_FILE"), Help.GetUIString("CONFIRM_LOAD_PRESET_FROM_FILE_CONTENT", dialog.FileName), MessageBoxButton.OKCancel, MessageBoxImage.None, _currentWindow) == MessageBoxResult.OK)
                    {
                        using (var sr = new StreamReader(dialog.FileName))
                        {
                            var versionString = "";
                            if (sr != null)
                            {
                                // The first line is read and discarded; the second is kept as the
                                // version header for the Renlato check and, later, the 1.1 section
                                // test.
                                line = sr.ReadLine();

                                versionString = sr.ReadLine();

                                // The mode decides the layout before any slot is read, when only
                                // the first two lines have been consumed.
                                if (_activeReceiver.Mode == ReceiverMode.Renlato)
                                {
                                    // A Renlato-mode file whose second line lacks this header text
                                    // is rejected before any slot changes; the return still passes
                                    // through finally.
                                    if (!versionString.Contains("LorneDex Renlato System File "))
                                    {
                                        MessageDialog.ShowError("NOTIFICATION", "LOAD_NOT_RENLATO_FILE", _currentWindow,
                                            MessageBoxButton.OK, MessageBoxImage.Error);
                                        return;
                                    }

                                    // LoadPreset reads the whole file again by name from the
                                    // start, so this reader's position is not used and it is
                                    // closed first.
                                    sr.Close();
                                    LoadPreset(dialog.FileName);
                                    return;
                                }

                                // Dialog10 files are loaded with the Renlato layout and without a
                                // header check.
                                if (_activeReceiver.Mode == ReceiverMode.Dialog10)
                                {
                                    sr.Close();
                                    LoadPreset(dialog.FileName);
                                    return;
                                }

                                // Each slot takes twelve lines in this order: name, RF channel,
                                // preamp gain, low cut, button mode, headphone level, main level,
                                // mute mode, power switch mode, TX lock, RF power and standby
                                // mode. Each slot is edited as a deep copy and stored back into
                                // Slots at the end of its iteration.
                                for (var i = 0; i < _activeReceiver.Slots.Count; i++)
                                {
                                    // to avoid interruption
                                    var slot = _activeReceiver.Slots[i].DeepCopy();
                                    // Every slot read from the file is flagged as edited, whether
                                    // or not any of its values differ.
                                    slot.IsEdited = true;

                                    line = sr.ReadLine();
                                    // The name line is always consumed, even when
                                    // chkDoNotLoadChannelName keeps the old name, so the following
                                    // fields stay aligned.
                                    if (line != slot.Name)
                                    {
                                        if (!chkDoNotLoadChannelName)
                                        {
                                            slot.Name = line;
                                            if (_activeReceiver.SystemStatus.CommLink !=
                                                SystemStatus.CommLink.Offline)
                                            {
                                                // Each online command in this block is queued twice,
                                                // and each queue call is preceded by a 100 ms
                                                // Thread.Sleep on the calling thread; channel, gain
                                                // and telemetry below follow the same pattern.
                                                System.Threading.Thread.Sleep(100);
                                                // SlotNumber is one-based and the command slot is
                                                // zero-based, so SlotNumber 1 is sent as slot 0. The
                                                // name is trimmed for the command but stored
                                                // untrimmed in the slot.
                                                var requestCommandVirtualSet =
                                                    (new Command
                                                    {
                                                        Device = _activeReceiver.Id,
                                                        Id = CommandType.SetName,
                                                        Slot = (slot.SlotNumber - 1)
                                                    }).ToCommand(line.Trim());

                                                BackgroundWriteThread.Instance.Queue(new ThreadingData
                                                {
                                                    ConAddress = _activeReceiver.Address,
                                                    Command = requestCommandVirtualSet
                                                });

                                                System.Threading.Thread.Sleep(100);

                                                BackgroundWriteThread.Instance.Queue(new ThreadingData
                                                {
                                                    ConAddress = _activeReceiver.Address,
                                                    Command = requestCommandVirtualSet
                                                });
                                            }
                                        }
                                    }

                                    line = sr.ReadLine();
                                    // The channel is stored, and when connected sent, without
                                    // comparing it to the current value; a missing or non-numeric
                                    // line throws and ends the load in the catch block.
                                    slot.RfChannel.ChannelNumber = int.Parse(line);

                                    if (_activeReceiver.SystemStatus.CommLink != SystemStatus.CommLink.Offline)
                                    {
                                        System.Threading.Thread.Sleep(100);
                                        var requestCommandChanSet =
                                            (new Command
                                            {
                                                Device = _activeReceiver.Id,
                                                Id = CommandType.SetChannel,
                                                Slot = (slot.SlotNumber - 1)
                                            }).ToCommand(int.Parse(line));

                                        BackgroundWriteThread.Instance.Queue(new ThreadingData
                                        {
                                            ConAddress = _activeReceiver.Address,
                                            Command = requestCommandChanSet
                                        });

                                        System.Threading.Thread.Sleep(100);

                                        BackgroundWriteThread.Instance.Queue(new ThreadingData
                                        {
                                            ConAddress = _activeReceiver.Address,
                                            Command = requestCommandChanSet
                                        });
                                    }

                                    line = sr.ReadLine();
                                    slot.TxPreampGain = int.Parse(line);
                                    // Negative gains are remapped: -20 becomes 0 and any other
                                    // negative value becomes 10, while zero and positive values
                                    // are stored as read.
                                    if (slot.TxPreampGain < 0)
                                    {
                                        slot.TxPreampGain = (slot.TxPreampGain == -20) ? 0 : 10;
                                    }

                                    // Pad comes from the raw line, not the remapped gain: a file
                                    // value of -20 gives gain 0 with Pad On, while 0 gives gain 0
                                    // with Pad Off.
                                    slot.Pad = (int.Parse(line) < 0) ? AudioPad.On : AudioPad.Off;

                                    if (_activeReceiver.SystemStatus.CommLink != SystemStatus.CommLink.Offline)
                                    {
                                        System.Threading.Thread.Sleep(100);

                                        // This Queue overload takes the address and the command
                                        // directly instead of a ThreadingData object.
                                        BackgroundWriteThread.Instance.Queue(_activeReceiver.Address, (new Command
                                        {
                                            Device = _activeReceiver.Id,
                                            Id = CommandType.SetTxGain,
                                            Slot = (slot.SlotNumber - 1)
                                        }).ToCommand(slot.TxPreampGain));

                                        System.Threading.Thread.Sleep(100);

                                        BackgroundWriteThread.Instance.Queue(_activeReceiver.Address, (new Command
                                        {
                                            Device = _activeReceiver.Id,
                                            Id = CommandType.SetTxGain,
                                            Slot = (slot.SlotNumber - 1)
                                        }).ToCommand(slot.TxPreampGain));
                                    }

                                    line = sr.ReadLine();
                                    // A cast from int to an enum does not check the value, so an
                                    // out-of-range number is stored as it is; the same holds for
                                    // the other casts below.
                                    slot.LowCut = (LowCut)int.Parse(line);

                                    line = sr.ReadLine();
                                    slot.ButtonMode = (TxButtonMode)int.Parse(line);

                                    line = sr.ReadLine();
                                    // Saved volume levels are offset by 100, so a file value of 85
                                    // becomes level -15. The command below sends the level (-15);
                                    // SetVolumeAdapter adds the 100 back.
                                    if (slot.Headphone.Level != (int.Parse(line) - 100))
                                    {
                                        slot.Headphone.Level = (int.Parse(line) - 100);
                                        if (_activeReceiver.SystemStatus.CommLink != SystemStatus.CommLink.Offline)
                                        {
                                            System.Threading.Thread.Sleep(100);
                                            var requestHpSet =
                                                (new Command
                                                {
                                                    Device = _activeReceiver.Id,
                                                    Id = CommandType.SetHpVolume,
                                                    Slot = (slot.SlotNumber - 1)
                                                }).ToCommand(slot.Headphone.Level);

                                            BackgroundWriteThread.Instance.Queue(new ThreadingData
                                            {
                                                ConAddress = _activeReceiver.Address,
                                                Command = requestHpSet
                                            });
                                        }
                                    }

                                    line = sr.ReadLine();
                                    // Uses the same offset of 100 as the headphone level, so a
                                    // file value of 100 gives main level 0. Only a changed level
                                    // updates the slot and queues a single SetMainVolume command.
                                    if (slot.MainOutput.Level != (int.Parse(line) - 100))
                                    {
                                        slot.MainOutput.Level = (int.Parse(line) - 100);
                                        if (_activeReceiver.SystemStatus.CommLink != SystemStatus.CommLink.Offline)
                                        {
                                            System.Threading.Thread.Sleep(100);
                                            var requestMainSet =
                                                (new Command
                                                {
                                                    Device = _activeReceiver.Id,
                                                    Id = CommandType.SetMainVolume,
                                                    Slot = (slot.SlotNumber - 1)
                                                }).ToCommand(slot.MainOutput.Level);

                                            BackgroundWriteThread.Instance.Queue(new ThreadingData
                                            {
                                                ConAddress = _activeReceiver.Address,
                                                Command = requestMainSet
                                            });
                                        }
                                    }

                                    line = sr.ReadLine();
                                    slot.MuteMode = (MuteModeEnum)int.Parse(line);

                                    line = sr.ReadLine();
                                    slot.PowerSwitchMode = (PowerSwitchMode)int.Parse(line);

                                    line = sr.ReadLine();
                                    slot.TxLock = (TxLock)int.Parse(line);

                                    line = sr.ReadLine();
                                    slot.TxRfPower = (TxRfPower)int.Parse(line);

                                    line = sr.ReadLine();
                                    if (slot.StandbyMode != (RFStandbyMode)int.Parse(line))
                                    {
                                        slot.StandbyMode = (RFStandbyMode)int.Parse(line);
                                    }

                                    // SetTelem is built from the whole slot copy after all twelve
                                    // fields are set, and it is queued whenever the receiver is
                                    // connected, whether or not anything changed.
                                    if (_activeReceiver.SystemStatus.CommLink != SystemStatus.CommLink.Offline)
                                    {
                                        System.Threading.Thread.Sleep(100);
                                        var requestTelemSet =
                                            (new Command
                                            {
                                                Device = _activeReceiver.Id,
                                                Id = CommandType.SetTelem,
                                                Slot = (slot.SlotNumber - 1)
                                            }).ToCommand(slot);

                                        BackgroundWriteThread.Instance.Queue(new ThreadingData
                                        {
                                            ConAddress = _activeReceiver.Address,
                                            Command = requestTelemSet
                                        });

                                        System.Threading.Thread.Sleep(100);

                                        BackgroundWriteThread.Instance.Queue(new ThreadingData
                                        {
                                            ConAddress = _activeReceiver.Address,
                                            Command = requestTelemSet
                                        });
                                    }

                                    // This replaces the slot object in Slots with the copy, so the
                                    // 1.1 section below works on the new objects.
                                    _activeReceiver.Slots[i] = slot;
                                }

                                // A header containing the text 1.1 means an extra section follows
                                // the slot blocks. It holds three lines per slot (main mute,
                                // headphone mute, transmitter type), then 25 GPIO pin lines, an
                                // RS232 flag line and one display-timeout line. With any other
                                // header, reading stops after the slot blocks.
                                if (versionString.Contains("1.1"))
                                {
                                    foreach (var slot in _activeReceiver.Slots)
                                    {
                                        line = sr.ReadLine();
                                        // Only the exact text True counts as muted (1); any other
                                        // line, including true in lower case or null at end of
                                        // file, gives 0.
                                        int newMainMute = line == "True" ? 1 : 0;
                                        // Only a changed mute state is stored and queued, once,
                                        // after the 100 ms pause.
                                        if (newMainMute != slot.MainOutput.Mute)
                                        {
                                            System.Threading.Thread.Sleep(100);
                                            slot.MainOutput.Mute = newMainMute;
                                            var requestMuteSet =
                                                (new Command
                                                {
                                                    Device = _activeReceiver.Id,
                                                    Id = CommandType.SetMainMute,
                                                    Slot = (slot.SlotNumber - 1)
                                                }).ToCommand(slot.MainOutput.Mute);

                                            BackgroundWriteThread.Instance.Queue(new ThreadingData
                                            {
                                                ConAddress = _activeReceiver.Address,
                                                Command = requestMuteSet
                                            });
                                        }

                                        line = sr.ReadLine();
                                        int newHpMute = line == "True" ? 1 : 0;
                                        if (newHpMute != slot.Headphone.Mute)
                                        {
                                            System.Threading.Thread.Sleep(100);
                                            slot.Headphone.Mute = newHpMute;
                                            var requestHpMuteSet =
                                                (new Command
                                                {
                                                    Device = _activeReceiver.Id,
                                                    Id = CommandType.HpMute,
                                                    Slot = (slot.SlotNumber - 1)
                                                }).ToCommand(slot.Headphone.Mute);

                                            BackgroundWriteThread.Instance.Queue(new ThreadingData
                                            {
                                                ConAddress = _activeReceiver.Address,
                                                Command = requestHpMuteSet
                                            });
                                        }

                                        line = sr.ReadLine();
                                        slot.TxType = (TransmiterType)int.Parse(line);
                                    }

                                    // GPIO.Pins must hold at least 25 entries; each line's number
                                    // is cast to PinConfigEnum without a range check.
                                    for (var i = 0; i < 25; i++)
                                    {
                                        line = sr.ReadLine();
                                        _activeReceiver.GPIO.Pins[i].PinConfig = (LorneDex.WS800.Model.GPIO.PinConfigEnum)int.Parse(line);
                                    }

                                    line = sr.ReadLine();
                                    // Only the exact text 1 turns RS232 on; any other value turns
                                    // it off.
                                    _activeReceiver.GPIO.IsRS232 = line == "1";

                                    // The GPIO setup goes out as one receiver-wide command on slot
                                    // 0, after every pin and the RS232 flag are set.
                                    if (_activeReceiver.SystemStatus.CommLink != SystemStatus.CommLink.Offline)
                                    {
                                        System.Threading.Thread.Sleep(100);
                                        var requestGpioConfigSet =
                                            (new Command
                                            {
                                                Id = CommandType.SetGpioConfig,
                                                Device = _activeReceiver.Id,
                                                Slot = 0
                                            }).ToCommand((_activeReceiver.GPIO));

                                        BackgroundWriteThread.Instance.Queue(new ThreadingData
                                        {
                                            ConAddress = _activeReceiver.Address,
                                            Command = requestGpioConfigSet
                                        });
                                    }

                                    // One number encodes both the dim delay and the mode by range.
                                    // Values up to 60 mean BrightIfAnyTxOnline with the value
                                    // unchanged, values from 61 to 124 mean BrightAtSyncing with
                                    // 64 subtracted, and higher values mean AlwayBright with 128
                                    // subtracted. For example, 70 gives DimAfter 6 with
                                    // BrightAtSyncing, and 130 gives DimAfter 2 with AlwayBright.
                                    line = sr.ReadLine();
                                    var oledTimeout = new OLEDModel();
                                    if (int.Parse(line) <= 60)
                                    {
                                        oledTimeout.DimAfter = int.Parse(line);
                                        oledTimeout.OledMode = OLEDModeEnum.BrightIfAnyTxOnline;
                                    }
                                    else if (int.Parse(line) <= 124)
                                    {
                                        oledTimeout.DimAfter = int.Parse(line) - 64;
                                        oledTimeout.OledMode = OLEDModeEnum.BrightAtSyncing;
                                    }
                                    else
                                    {
                                        oledTimeout.DimAfter = int.Parse(line) - 128;
                                        oledTimeout.OledMode = OLEDModeEnum.AlwayBright;
                                    }

                                    // The receiver's model object is replaced, and a command
                                    // queued, only when the delay or the mode differs from the
                                    // current one.
                                    if (_activeReceiver.OLEDTimeout.DimAfter != oledTimeout.DimAfter ||
                                        _activeReceiver.OLEDTimeout.OledMode != oledTimeout.OledMode)
                                    {
                                        _activeReceiver.OLEDTimeout = oledTimeout;
                                        if (_activeReceiver.SystemStatus.CommLink != SystemStatus.CommLink.Offline)
                                        {
                                            System.Threading.Thread.Sleep(100);
                                            var requestOledTimerSet =
                                                (new Command
                                                {
                                                    Id = CommandType.SetOledTimer,
                                                    Device = _activeReceiver.Id,
                                                    Slot = 0
                                                }).ToCommand(_activeReceiver.OLEDTimeout);

                                            BackgroundWriteThread.Instance.Queue(new ThreadingData
                                            {
                                                ConAddress = _activeReceiver.Address,
                                                Command = requestOledTimerSet
                                            });
                                        }
                                    }
                                }

                                // Shown whether or not the 1.1 section was present; Loaded is set
                                // only after this dialog returns.
                                MessageDialog.Show("NOTIFICATION",
                                    Help.GetUIString("FILE_LOAD_PRESET_FROM_DISK_MESSSAGE", dialog.FileName),
                                    MessageBoxButton.OK, MessageBoxImage.Information, _currentWindow);
                                Loaded = true;
                            }
                        }
                    }
                }

                return;
            }
            catch (Exception ex)
            {
                // Failures from both layouts land here, such as an IOException on opening the
                // file, a FormatException from a non-numeric line, or an ArgumentNullException
                // when ReadLine returns null past the end of the file. The user sees one generic
                // error message.
                logger.Error(ex);
                MessageDialog.Show(Help.GetUIString("COMMONP_EXCEPTION"),
                    Help.GetUIString("LOAD_PRESET_FROM_DISK_EXCEPTION"), MessageBoxButton.OK, MessageBoxImage.Error,
                    _currentWindow);
                return;
            }
            finally
            {
                // This runs on every exit: file dialog cancelled, confirmation declined, success
                // or exception. On the Renlato and Tablet paths LoadPreset has already called
                // ClickCancelFunction, so ClosingRequest is raised twice there.
                ClickCancelFunction();
            }
        }

        protected virtual void LoadPreset(string fileName)
        {
            var elementsInSlot = 17;
            var index = 0;
            string[] lines = System.IO.File.ReadAllLines(fileName);
            for (var i = 0; i < _activeReceiver.Slots.Count; i++)
            {
                var slot = _activeReceiver.Slots[i].DeepCopy();
                // The name is trimmed before the comparison, so surrounding spaces alone do not
                // count as a rename.
                var modifiedLine = lines[2 + elementsInSlot * i].Trim();
                if (!modifiedLine.Equals(slot.Name))
                {
                    if (!chkDoNotLoadChannelName)
                    {
                        slot.Name = modifiedLine;
                        if (_activeReceiver.IsOnline)
                        {
                            System.Threading.Thread.Sleep(100);
                            var requestCommandVirtualSet =
                                (new Command
                                {
                                    Device = _activeReceiver.Id,
                                    Id = RenlatoCommandType.SetTXName,
                                    Slot = i
                                }).ToCommand(slot.Name);

                            BackgroundWriteThread.Instance.Queue(new ThreadingData
                            {
                                ConAddress = _activeReceiver.Address,
                                Command = requestCommandVirtualSet
                            });
                        }
                    }
                }

                // Unlike the sequential layout, gain and volume levels are stored exactly as read,
                // with no remapping of negative gains and no offset of 100.
                var channelTemp = int.Parse(lines[3 + elementsInSlot * i]);
                slot.RfChannel.ChannelNumber = channelTemp;

                var preampGainTemp = int.Parse(lines[4 + elementsInSlot * i]);
                slot.TxPreampGain = preampGainTemp;

                // Enum.Parse accepts either a member name or its numeric text, and throws
                // ArgumentException for anything else.
                var lowCutTemp = (LowCut)Enum.Parse(typeof(LowCut), lines[5 + elementsInSlot * i]);
                slot.LowCut = lowCutTemp;

                var buttonModeTemp = (TxButtonMode)Enum.Parse(typeof(TxButtonMode), lines[6 + elementsInSlot * i]);
                slot.ButtonMode = buttonModeTemp;

                var tempHpVolume = int.Parse(lines[7 + elementsInSlot * i]);
                slot.Headphone.Level = tempHpVolume;

                var tempMainVolume = int.Parse(lines[8 + elementsInSlot * i]);
                slot.MainOutput.Level = tempMainVolume;
                if (_activeReceiver.IsOnline)
                {
                    // SetVolume is queued whenever the receiver is online and carries only the
                    // main level; the headphone level of slot 0 is sent once after the loop.
                    BackgroundWriteThread.Instance.Queue(_activeReceiver.Address, (new Command
                    {
                        Slot = i,
                        Id = RenlatoCommandType.SetVolume
                    }).ToCommand(tempMainVolume));
                }

                var muteModeTemp = (MuteModeEnum)Enum.Parse(typeof(MuteModeEnum), lines[9 + elementsInSlot * i]);
                slot.MuteMode = muteModeTemp;

                var powerSwitchModeTemp = (PowerSwitchMode)Enum.Parse(typeof(PowerSwitchMode), lines[10 + elementsInSlot * i]);
                slot.PowerSwitchMode = powerSwitchModeTemp;

                var txLockTemp = (TxLock)Enum.Parse(typeof(TxLock), lines[11 + elementsInSlot * i]);
                slot.TxLock = txLockTemp;

                var txRfPowerTemp = (TxRfPower)Enum.Parse(typeof(TxRfPower), lines[12 + elementsInSlot * i]);
                slot.TxRfPower = txRfPowerTemp;

                var standbyModeTemp = (RFStandbyMode)Enum.Parse(typeof(RFStandbyMode), lines[13 + elementsInSlot * i]);
                slot.StandbyMode = standbyModeTemp;
                // Offsets 17 and 18 are read before offsets 14 to 16, so Redundancy and LEDMode
                // are already on the slot when SetTXParams is built from it.
                slot.Redundancy = bool.Parse(lines[17 + elementsInSlot * i]);
                slot.LEDMode = (Model.ModelVO.LEDMode)Enum.Parse(typeof(Model.ModelVO.LEDMode), lines[18 + elementsInSlot * i]);
                if (_activeReceiver.IsOnline)
                {
                    BackgroundWriteThread.Instance.Queue(_activeReceiver.Address, (new Command
                    {
                        Slot = i,
                        Id = RenlatoCommandType.SetTXParams
                    }).ToCommand(slot));
                }

                // Offset 14 is stored in Headphone.Mute and offset 15 in MainOutput.Mute; the Mute
                // command carries the offset 15 value.
                var mainMuteTemp = int.Parse(lines[14 + elementsInSlot * i]);
                slot.Headphone.Mute = mainMuteTemp;
                var hpMuteTemp = int.Parse(lines[15 + elementsInSlot * i]);
                slot.MainOutput.Mute = hpMuteTemp;
                if (_activeReceiver.IsOnline)
                {
                    BackgroundWriteThread.Instance.Queue(_activeReceiver.Address, (new Command
                    {
                        Slot = i,
                        Id = RenlatoCommandType.Mute
                    }).ToCommand(hpMuteTemp));
                }

                var txTypeTemp = (TransmiterType)Enum.Parse(typeof(TransmiterType), lines[16 + elementsInSlot * i]);
                slot.TxType = txTypeTemp;

                _activeReceiver.Slots[i] = slot;
                index = 18 + elementsInSlot * i;
            }

            if (_activeReceiver.IsOnline)
            {
                // These receiver-wide commands use slot index 2 and take their values from
                // Slots[0] and Slots[1], so this block needs at least two slots.
                BackgroundWriteThread.Instance.Queue(_activeReceiver.Address, (new Command {
                    Slot = 2,
                    Id = RenlatoCommandType.Mute
                }).ToCommand(_activeReceiver.Slots[0].Headphone.Mute));

                BackgroundWriteThread.Instance.Queue(_activeReceiver.Address, (new Command
                {
                    Slot = 2,
                    Id = RenlatoCommandType.SetVolume
                }).ToCommand(_activeReceiver.Slots[0].Headphone.Level));

                // SetRedundancy is queued only when RenlatoWindowVM.CheckLedMode returns true for
                // this receiver.
                if (RenlatoWindowVM.CheckLedMode(_activeReceiver))
                {
                    BackgroundWriteThread.Instance.Queue(_activeReceiver.Address, (new Command
                    {
                        Slot = 2,
                        Id = RenlatoCommandType.SetRedundancy
                    }).ToCommand(_activeReceiver.Slots[1].Redundancy));
                }
            }

            // In this layout the dim delay and the mode are two separate lines, not the single
            // range-encoded number of the 1.1 section.
            var oled = new OLEDModel
            {
                DimAfter = int.Parse(lines[++index]),
                OledMode = (OLEDModeEnum)System.Enum.Parse(typeof(OLEDModeEnum), lines[++index])
            };
            if (oled.DimAfter != _activeReceiver.OLEDTimeout.DimAfter ||
                oled.OledMode != _activeReceiver.OLEDTimeout.OledMode)
            {
                _activeReceiver.OLEDTimeout = oled;
                if (_activeReceiver.IsOnline)
                {
                    var requestOledTimerSet =
                        (new Command
                        {
                            Id = RenlatoCommandType.SetOLEDTimer,
                            Device = _activeReceiver.Id,
                            Slot = 0
                        }).ToCommand(_activeReceiver.OLEDTimeout);

                    BackgroundWriteThread.Instance.Queue(new ThreadingData
                    {
                        ConAddress = _activeReceiver.Address,
                        Command = requestOledTimerSet
                    });
                }
            }

            // Each pin in Pins takes one bool line, so the file must hold at least Pins.Count
            // lines after the timeout; bool.Parse accepts only true or false in any letter case.
            for (var i = 0; i < _activeReceiver.GPIO.Pins.Count; i++)
            {
                _activeReceiver.GPIO.Pins[i].Enabled = bool.Parse(lines[++index]);
            }

            if (_activeReceiver.IsOnline)
            {
                var gpio = _activeReceiver.GPIO.Pins;
                // The command carries only the first four pins' Enabled flags, so Pins needs at
                // least four entries whenever the receiver is online.
                BackgroundWriteThread.Instance.Queue(_activeReceiver.Address, (new Command
                {
                    Id = RenlatoCommandType.SetGPIOConfig
                }).ToCommand(new[] { gpio[0].Enabled, gpio[1].Enabled, gpio[2].Enabled, gpio[3].Enabled }));
            }

            MessageDialog.Show("NOTIFICATION",
                Help.GetUIString("FILE_LOAD_PRESET_FROM_DISK_MESSSAGE", fileName),
                MessageBoxButton.OK, MessageBoxImage.Information, _currentWindow);
            Loaded = true;
            ClickCancelFunction();
        }

        /// <summary>
        /// Takes the text after the header marker and parses it with Version.Parse, so a header
        /// with the marker followed by 1.2 returns version 1.2. It returns null when the marker is
        /// missing, and also, after logging the error, when the rest of the text does not parse.
        /// </summary>
        private Version GetVersion(string version)
        {
            try
            {
                int startIndex = version.IndexOf("LorneDex System File ");
                if (startIndex > -1)
                {
                    return Version.Parse(version.Substring(startIndex + "LorneDex System File ".Length));
                }
            }
            catch(Exception ex)
            {
                logger.Error(ex);
            }

            return null;
        }
    }
}
