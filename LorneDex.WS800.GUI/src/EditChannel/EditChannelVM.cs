/*
 * Backs a dialog that edits one slot's channel and transmitter settings. The constructor first
 * rolls each live setting on the passed Slot back to its stored Old value. It then copies the
 * values into an EditChannelModel that the view binds to, and builds the option lists and per-slot
 * checkboxes. The view edits only EditSlot. ApplyCommand copies EditSlot back onto Slot when the
 * chosen channel is free, sets IsCanceled to false and closes the window, while CancelCommand
 * closes it leaving IsCanceled true. Small commands make turning mute or RF standby on clear the
 * other, and keep the select-all checkbox in step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using LorneDex.WS800.Common.MVVM;
using LorneDex.WS800.Common.Utilities;
using LorneDex.WS800.GUI.Utilities;
using LorneDex.WS800.GUI.View.EditChannel;
using LorneDex.WS800.GUI.View.Help;
using LorneDex.WS800.GUI.ViewModel.HelpMenu;
using LorneDex.WS800.Model;
using LorneDex.WS800.Model.RF;
using LorneDex.WS800.Model.Slot;

namespace LorneDex.WS800.GUI.ViewModel.EditChannel
{
    public class EditChannelVM : ViewModelBase
    {
        /// <summary>
        /// Channel strings already taken, checked against the chosen ChannelString in ApplyCommand;
        /// the error path removes this slot's own entry from this list.
        /// </summary>
        private readonly List<string> usedSlots;

        public Slot Slot { get; set; }

        private int _totalSlot;

        public int TotalSlots
        {
            get { return _totalSlot; }
            private set
            {
                _totalSlot = value;
                OnPropertyChanged("TotalSlots");
            }
        }

        /// <summary>
        /// Starts true and becomes false only in ApplyCommand's success path, so closing the window
        /// any other way reports a cancel.
        /// </summary>
        public bool IsCanceled { get; private set; } = true;
        public bool IsOffline { get; private set; }

        private EditChannelModel _editSlot;

        public EditChannelModel EditSlot
        {
            get { return _editSlot; }
            set
            {
                _editSlot = value;
                OnPropertyChanged("EditSlot");
            }
        }

        private bool _allChecked;

        public bool AllChecked
        {
            get { return _allChecked; }
            set
            {
                _allChecked = value;
                OnPropertyChanged("AllChecked");
            }
        }

        public bool HidenWhenReceiverModeIsRenlato { get; set; }

        /// <summary>
        /// Expects Slot.Name to be non-null, Slot.RfChannel.ChannelNumber to be a valid index into
        /// ActiveChannel, and SlotNumber to be 1-based.
        /// </summary>
        public EditChannelVM(Slot slot, bool isOffline, List<string> slots, int totalSlots = 8)
        {
            HidenWhenReceiverModeIsRenlato = true;
            TotalSlots = totalSlots;
            IsOffline = isOffline;
            EditSlot = new EditChannelModel();
            Slot = new Slot();
            Slot = slot;
            usedSlots = slots;
            EditSlot.SlotNumber = Slot.SlotNumber;
            EditSlot.Name = Slot.Name.Trim();
            // The channel number is used directly as an index into ActiveChannel to get its
            // display string.
            EditSlot.ChannelString = ChannelFrequencyTable.ActiveChannel[Slot.RfChannel.ChannelNumber];
            EditSlot.Channel = Slot.RfChannel.ChannelNumber;
            // Each Old value check reverts a setting on the passed Slot that differs from its Old
            // copy before the dialog reads it, so the dialog opens showing the stored values
            // rather than unapplied ones.
            if (Slot.TxPreampGain != Slot.OldTxPreampGain)
            {
                Slot.TxPreampGain = Slot.OldTxPreampGain;
            }

            if (Slot.Pad != Slot.OldPad)
            {
                Slot.Pad = Slot.OldPad;
            }

            EditSlot.TxGain = Slot.TxPreampGain;
            EditSlot.Pad = Slot.Pad;
            EditSlot.DisableTxGain = Slot.TxGainLock;
            if (Slot.TxRfPower != Slot.OldTxRFPower)
            {
                Slot.TxRfPower = Slot.OldTxRFPower;
            }

            EditSlot.TxRfPower = Slot.TxRfPower;
            if (Slot.PowerSwitchMode != Slot.OldPowerSwitchMode)
            {
                Slot.PowerSwitchMode = Slot.OldPowerSwitchMode;
            }

            EditSlot.PowerButtonMode = Slot.PowerSwitchMode;
            if (Slot.StandbyMode != Slot.OldRFStandbyMode)
            {
                Slot.StandbyMode = Slot.OldRFStandbyMode;
            }

            // Enum settings become checkbox booleans: only Enabled, Logic and On map to true.
            EditSlot.RfStandby = Slot.StandbyMode == RFStandbyMode.Enabled;
            EditSlot.MuteMode = Slot.MuteMode == MuteModeEnum.Logic;
            if (Slot.TxLock != Slot.OldTxLock)
            {
                Slot.TxLock = Slot.OldTxLock;
            }

            EditSlot.TxLock = Slot.TxLock == TxLock.On;
            if (Slot.ButtonMode != Slot.OldTXButtonMode)
            {
                Slot.ButtonMode = Slot.OldTXButtonMode;
            }

            EditSlot.TxButtonMode = Slot.ButtonMode;
            if (Slot.LowCut != Slot.OldLowCut)
            {
                Slot.LowCut = Slot.OldLowCut;
            }
            EditSlot.LowCut = Slot.LowCut == LowCut.On;
            EditSlot.TxType = Slot.TxType;
            // SlotNumber is 1-based, so slot 3 marks index 2.
            EditSlot.AppliedSlots[Slot.SlotNumber - 1] = true;

            // InitializeData runs last because it reads TotalSlots and EditSlot.SlotNumber, which
            // are set above.
            ClickHelp = new HelpLibrariesVM().SettingChannelParamettersClick;
            InitializeData();
        }

        public List<string> Channels { get; private set; }
        public List<string> TxRfPowers { get; private set; }
        public List<string> PowerButonModes { get; private set; }
        public List<string> TxTypes { get; private set; }
        public List<string> ButtonModes { get; private set; }
        public List<string> TxGains { get; private set; }

        public List<CheckBoxModel> ApplyingSlots { get; set; }

        private void InitializeData()
        {
            Channels = ChannelFrequencyTable.ActiveChannel;
            // With fewer than four slots, HidenWhenReceiverModeIsRenlato becomes false and two
            // extra entries, "1" and "2", are offered.
            if (TotalSlots < 4)
            {
                HidenWhenReceiverModeIsRenlato = false;

                for (var i = 1; i < 3; i++)
                {
                    Channels.Add(i.ToString());
                }
            }

            // Full list of TxRfPower descriptions, replaced below by just two entries when
            // TotalSlots is under 4.
            TxRfPowers = LorneDex.WS800.Common.Utilities.EnumUtils.GetEnumDescriptions(typeof(TxRfPower));
            if (TotalSlots < 4)
            {
                TxRfPowers = new List<string>() {"1 mW", "10 mW" };
            }
            // Sort compares the entries as text, not as numbers.
            TxRfPowers.Sort();
            PowerButonModes = LorneDex.WS800.Common.Utilities.EnumUtils.GetEnumDescriptions(typeof(PowerSwitchMode));
            // Builds 33 entries: -20, -10 and 0 dB, then +1 to +30 dB; Reverse then puts "+30 dB"
            // first and "-20 dB" last.
            TxGains = new List<string>();
            TxGains.Add("-20 dB");
            TxGains.Add("-10 dB");
            TxGains.Add("0 dB");
            for (var i = 1; i < 31; i++)
            {
                TxGains.Add("+" + i.ToString() + " dB");
            }

            TxGains.Reverse();
            TxTypes = LorneDex.WS800.Common.Utilities.EnumUtils.GetEnumDescriptions(typeof(TransmiterType));
            ButtonModes = LorneDex.WS800.Common.Utilities.EnumUtils.GetEnumDescriptions(typeof(TxButtonMode));
            // One checkbox per slot from 1 to TotalSlots. With 8 slots and SlotNumber 3, box "3"
            // starts checked and disabled so the edited slot can't be unticked, while the rest
            // start unchecked and enabled.
            ApplyingSlots = new List<CheckBoxModel>();
            for (var i = 1; i <= TotalSlots; i++)
            {
                ApplyingSlots.Add(new CheckBoxModel()
                {
                    Content = i.ToString(),
                    IsEnabled = i != EditSlot.SlotNumber,
                    IsChecked = i == EditSlot.SlotNumber

                });
            }
        }

        /// <summary>
        /// Bindable checkbox row used for ApplyingSlots; IsEnabled defaults to true.
        /// </summary>
        public class CheckBoxModel : ModelBase
        {
            private bool _checked;
            private bool _enabled = true;
            private string _content;

            public bool IsChecked
            {
                get { return _checked; }
                set
                {
                    _checked = value;
                    OnPropertyChanged("IsChecked");
                }
            }

            public bool IsEnabled
            {
                get { return _enabled; }
                set
                {
                    _enabled = value;
                    OnPropertyChanged("IsEnabled");
                }
            }

            public string Content
            {
                get { return _content; }
                set
                {
                    _content = value;
                    OnPropertyChanged("Content");
                }
            }
        }
        /// <summary>
        /// Each get returns a new RelayCommand. This slot's current channel string is dropped from
        /// usedSlots before the search, so keeping the same channel passes. With usedSlots
        /// {"5","7"} and current "5", picking "5" applies and picking "7" shows the error. Offline
        /// mode skips the check.
        /// </summary>
        public System.Windows.Input.ICommand ApplyCommand
        {
            get
            {
                return new RelayCommand(param =>
                {
                    if (IsOffline || !usedSlots.Where(used => used != Slot.RfChannel.ChannelNumberString).ToList().Contains(EditSlot.ChannelString))
                    {
                        // Name is stored trimmed and upper-cased, and the enum fields are rebuilt
                        // from the checkbox booleans.
                        Slot.Name = EditSlot.Name.Trim().ToUpper();
                        Slot.RfChannel.ChannelNumber = EditSlot.Channel;
                        Slot.TxRfPower = EditSlot.TxRfPower;
                        Slot.PowerSwitchMode = EditSlot.PowerButtonMode;
                        Slot.TxPreampGain = EditSlot.TxGain;
                        Slot.Pad = EditSlot.Pad;
                        Slot.TxGainLock = EditSlot.DisableTxGain;
                        Slot.LowCut = EditSlot.LowCut ? LowCut.On : LowCut.Off;
                        Slot.StandbyMode = EditSlot.RfStandby ? RFStandbyMode.Enabled : RFStandbyMode.Disabled;
                        Slot.MuteMode = EditSlot.MuteMode ? MuteModeEnum.Logic : MuteModeEnum.Hard;
                        Slot.TxLock = EditSlot.TxLock ? TxLock.On : TxLock.Off;
                        Slot.ButtonMode = EditSlot.TxButtonMode;
                        Slot.TxType = EditSlot.TxType;
                        // IsCanceled is cleared before closing so the caller sees the apply; param
                        // must be the EditChannel window for CancelCommand to close it.
                        IsCanceled = false;
                        CancelCommand.Execute(param);
                    }
                    else
                    {
                        var title = Utilities.Help.GetUIString("ERROR_DIALOG_TITLE_NOT_UNIQUE");
                        var message = Utilities.Help.GetUIString("ERROR_DIALOG_MESSAGE_NOT_UNIQUE");
                        // Removes this slot's channel from the usedSlots list itself, then appends
                        // the remaining taken channels, comma-separated, to the message; param
                        // serves as the dialog's owner window.
                        usedSlots.Remove(Slot.RfChannel.ChannelNumberString);
                        string s = string.Join(", ", usedSlots);
                        MessageDialog.Show(title, message + s, MessageBoxButton.OK, MessageBoxImage.Error, param as Window);
                    }
                });
            }
        }
        /// <summary>
        /// Casts param to the EditChannel view and closes it, leaving IsCanceled unchanged, so a
        /// cancel is reported unless ApplyCommand ran first.
        /// </summary>
        public System.Windows.Input.ICommand CancelCommand
        {
            get
            {
                return new RelayCommand(param =>
                {
                    ((LorneDex.WS800.GUI.View.EditChannel.EditChannel)param).Close();
                });
            }
        }

        public System.Windows.Input.ICommand SlotCheckedCommand
        {
            get
            {
                // Any single slot tick clears the select-all flag, whether that box was ticked or
                // unticked.
                return new RelayCommand(param =>
                {
                    AllChecked = false;
                });
            }
        }

        public System.Windows.Input.ICommand AllSlotCheckedCommand
        {
            get
            {
                // Disabled boxes keep their state, so the edited slot stays ticked even when
                // AllChecked is false.
                return new RelayCommand(param =>
                {
                    ApplyingSlots.ForEach(cbx => cbx.IsChecked = cbx.IsEnabled ? AllChecked : cbx.IsChecked); //only check enabled checbox

                });
            }
        }

        public System.Windows.Input.ICommand ClickHelp { get; private set; }

        /// <summary>
        /// Turning mute Logic on clears RF standby, and the next command does the reverse; turning
        /// either off changes nothing else, and the loaded values are not checked against each
        /// other.
        /// </summary>
        public System.Windows.Input.ICommand CheckMuteCommand
        {
            get
            {
                return new RelayCommand(p =>
                {
                    if (EditSlot.MuteMode)
                    {
                        EditSlot.RfStandby = false;
                    }
                });
            }
        }

        public System.Windows.Input.ICommand CheckRFStanbyModeCommand
        {
            get
            {
                return new RelayCommand(p =>
                {
                    if (EditSlot.RfStandby)
                    {
                        EditSlot.MuteMode = false;
                    }

                });
            }
        }
    }
}
