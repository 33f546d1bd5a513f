/*
 * Backs a dialog that edits one wireless slot's settings. The constructor copies the passed Slot
 * into an EditChannelModel, turning enum fields into booleans and the 0-based RF channel into a
 * 1-based one, then InitializeData fills the choice lists the view binds to. Edits stay on
 * EditSlot until ApplyCommand writes them back into the same Slot object, marks the dialog as not
 * canceled and closes it through CancelCommand. Closing any other way leaves IsCanceled true and
 * the Slot unchanged. The mute and RF standby commands keep those two toggles from both being on.
 */
using LorneDex.WS800.Common.MVVM;
using LorneDex.WS800.GUI.View.EditChannel;
using LorneDex.WS800.Model;
using LorneDex.WS800.Common.Utilities;
using LorneDex.WS800.GUI.Utilities;
using LorneDex.WS800.Model.ModelVO;
using LorneDex.WS800.Model.Slot;
using LorneDex.WS800.GUI.View.Help;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using LorneDex.WS800.GUI.ViewModel.HelpMenu;

namespace LorneDex.WS800.GUI.ViewModel.EditChannel
{
    public class EditChannelForRenlatoVM : ViewModelBase
    {
        /// <summary>
        /// Channel value held by another slot, compared as a 0-based channel; ApplyCommand rejects
        /// the edit when the chosen 1-based channel equals it plus one.
        /// </summary>
        private readonly int usedSlots;
        #region --Members

        /// <summary>
        /// Working copy bound to the view; Slot is written from it only in ApplyCommand.
        /// </summary>
        private EditChannelModel _editSlot;
        private int _totalSlot;
        /// <summary>
        /// State of the select-all box: AllSlotCheckedCommand pushes it to the enabled slot boxes,
        /// and SlotCheckedCommand clears it whenever it runs.
        /// </summary>
        private bool _allChecked;
        #endregion

        #region --Public Props
        public Slot Slot { get; }
        public int TotalSlots
        {
            get
            {
                return _totalSlot;
            }
            private set
            {
                _totalSlot = value;
                OnPropertyChanged("TotalSlots");
            }
        }
        public bool IsOffline { get; private set; }
        public EditChannelModel EditSlot
        {
            get { return _editSlot; }
            set
            {
                _editSlot = value;
                OnPropertyChanged("EditSlot");
            }
        }
        public bool AllChecked
        {
            get { return _allChecked; }
            set
            {
                _allChecked = value;
                OnPropertyChanged("AllChecked");
            }
        }
        public bool LEDModeVisible { get; set; }
        #endregion

        #region --Constructor
        /// <summary>
        /// otherSlot becomes usedSlots, and ledMode only sets LEDModeVisible; totalSlots defaults
        /// to 8 and sets how many slot checkboxes are built.
        /// </summary>
        public EditChannelForRenlatoVM(Slot slot, bool isOffline, int otherSlot, int totalSlots = 8, bool ledMode = false)
        {
            LEDModeVisible = ledMode;
            TotalSlots = totalSlots;
            IsOffline = isOffline;
            // EditSlot is created before any field copy, since every step below writes into it.
            EditSlot = new EditChannelModel();
            Slot = slot;
            usedSlots = otherSlot;
            EditSlot.SlotNumber = Slot.SlotNumber;
            // Name is only trimmed for editing; ApplyCommand trims it again and upper-cases it on
            // the way back.
            EditSlot.Name = Slot.Name.Trim();
            // Slot stores channels 0-based and the dialog shows them 1-based: a stored 0 appears
            // as 1, and ApplyCommand subtracts 1 again.
            EditSlot.Channel = Slot.RfChannel.ChannelNumber + 1;
            EditSlot.TxGain = Slot.TxPreampGain;
            EditSlot.DisableTxGain = Slot.TxGainLock;
            EditSlot.Pad = Slot.Pad;
            EditSlot.TxRfPower = Slot.TxRfPower;
            EditSlot.PowerButtonMode = Slot.PowerSwitchMode;
            // Each enum becomes a bool that is true for one value only; any other value shows as
            // false and is written back on apply as the opposite value, e.g. a StandbyMode other
            // than Enabled returns as Disabled.
            EditSlot.RfStandby = Slot.StandbyMode == RFStandbyMode.Enabled;
            EditSlot.MuteMode = Slot.MuteMode == MuteModeEnum.Logic;
            EditSlot.TxLock = Slot.TxLock == TxLock.On;
            EditSlot.TxButtonMode = Slot.ButtonMode;
            EditSlot.LowCut = (Slot.LowCut == LowCut.On);
            EditSlot.LEDMode = Slot.LEDMode == LEDMode.GPIO;
            EditSlot.TxType = Slot.TxType;
            // SlotNumber is 1-based, so slot 3 marks index 2; a SlotNumber of 0 or past the array
            // length would throw here.
            EditSlot.AppliedSlots[Slot.SlotNumber - 1] = true;
            // The help command is taken from a fresh HelpLibrariesVM rather than built in this
            // class.
            ClickHelp = new HelpLibrariesVM().SettingChannelParamettersClick;
            // Runs last because it reads Slot.ChannelMode, TotalSlots and EditSlot.SlotNumber, all
            // set above.
            InitializeData();
        }
        #endregion

        #region --Props for main window
        public List<int> Channels { get; private set; }
        public List<string> TxRfPowers { get; private set; }
        public List<string> PowerButonModes { get; private set; }
        public List<string> TxTypes { get; private set; }
        public List<string> ButtonModes { get; private set; }
        public List<string> TxGains { get; private set; }
        /// <summary>
        /// Starts true and becomes false only in ApplyCommand, so a caller can tell an applied edit
        /// from any other close.
        /// </summary>
        public bool IsCanceled { get; private set; } = true;
        public List<CheckBoxModel> ApplyingSlots { get; set; }
        #endregion

        /// <summary>
        /// Builds the lists the view picks from; called once, from the constructor.
        /// </summary>
        private void InitializeData()
        {
            Channels = new List<int>();

            // Wide channel mode offers channels 1 to 8 and any other mode 1 to 16, matching the
            // 1-based EditSlot.Channel.
            for (int c = 1; c <= (Slot.ChannelMode == RenlatoChannelMode.Wide ? 8 : 16); ++c)
                Channels.Add(c);

            TxRfPowers = EnumUtils.GetEnumDescriptions(typeof(TxRfPower));
            TxRfPowers.RemoveRange(2, 2); // 2 & 5mw options are disabled
            // Sorted as text after dropping the entries at indexes 2 and 3 of the description
            // list, so the shown order follows string order rather than enum order.
            TxRfPowers.Sort();

            PowerButonModes = EnumUtils.GetEnumDescriptions(typeof(PowerSwitchMode));
            // Gains run -20, -10, 0, then +1 to +30 dB, 33 entries in all; the reverse below puts
            // +30 dB first and -20 dB last.
            TxGains = new List<string>(new[] { "-20 dB", "-10 dB", "0 dB" });
            for (var g = 1; g < 31; g++)
            {
                TxGains.Add("+" + g + " dB");
            }
            TxGains.Reverse();

            TxTypes = EnumUtils.GetEnumDescriptions(typeof(TransmiterType));
            ButtonModes = EnumUtils.GetEnumDescriptions(typeof(TxButtonMode));
            // One box per slot 1..TotalSlots; the edited slot's box is checked and disabled, so it
            // cannot be unchecked and select-all leaves it alone.
            ApplyingSlots = new List<CheckBoxModel>();
            for (int i = 1; i <= TotalSlots; i++)
            {
                ApplyingSlots.Add(new CheckBoxModel
                {
                    Content = i.ToString(),
                    IsEnabled = i == EditSlot.SlotNumber ? false : true,
                    IsChecked = i == EditSlot.SlotNumber ? true : false,
                });
            }
        }

        #region --Commands
        /// <summary>
        /// A new RelayCommand is built on each read of this property, as with the other command
        /// getters here.
        /// </summary>
        public ICommand ApplyCommand
        {
            get
            {
                return new RelayCommand((param) =>
                {
                    // The uniqueness check runs only online; offline edits skip it. Example:
                    // usedSlots 4 rejects channel 5 and shows the message with 5 appended, while
                    // any other channel goes through.
                    if (IsOffline == false)
                    {
                        if (usedSlots + 1 == EditSlot.Channel)
                        {
                            string title, message;
                            title = ("ERROR_DIALOG_TITLE_NOT_UNIQUE").GetUIString();
                            message = ("ERROR_DIALOG_MESSAGE_NOT_UNIQUE").GetUIString();
                            // Returns before any field is written, so a rejected apply leaves Slot
                            // and IsCanceled unchanged and the dialog open.
                            MessageDialog.Show(title, message + (usedSlots + 1).ToString(), MessageBoxButton.OK, MessageBoxImage.Hand, param as Window);
                            return;
                        }
                    }
                    // Writes go straight into the Slot passed to the constructor, so the caller
                    // sees them without any copy back.
                    Slot.Name = EditSlot.Name.Trim().ToUpper();
                    Slot.RfChannel.ChannelNumber = EditSlot.Channel - 1;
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
                    Slot.LEDMode = EditSlot.LEDMode ? LEDMode.GPIO : LEDMode.Normal;
                    // Set before closing so that whoever reads IsCanceled after the dialog closes
                    // sees the apply; the window to close is the same param.
                    IsCanceled = false;
                    CancelCommand.Execute(param);
                });
            }
        }
        public ICommand CancelCommand
        {
            get
            {
                return new RelayCommand((param) =>
                {
                    // Two slots means the Renlato view, and anything else is taken as the Dialog10
                    // view. The parameter must be the matching window, or the cast gives null and
                    // Close throws.
                    if (TotalSlots != (int)ReceiverMode.Renlato)
                        (param as EditChannelForDialog10).Close();
                    else
                        (param as EditChannelForRenlato).Close();
                });
            }
        }
        /// <summary>
        /// Clears the select-all state whenever it runs, without checking whether all boxes are now
        /// set.
        /// </summary>
        public ICommand SlotCheckedCommand
        {
            get
            {
                return new RelayCommand((param) =>
                {
                    AllChecked = false;
                });
            }
        }
        public ICommand AllSlotCheckedCommand
        {
            get
            {
                return new RelayCommand((param) =>
                {
                    // Disabled boxes keep their state, so the edited slot stays checked even when
                    // select-all is cleared.
                    ApplyingSlots.ForEach(cbx => cbx.IsChecked = cbx.IsEnabled ? AllChecked : cbx.IsChecked);
                });
            }
        }
        public ICommand ClickHelp { get; private set; }
        /// <summary>
        /// Mute logic and RF standby exclude each other: turning mute logic on clears RF standby,
        /// while turning it off changes nothing. CheckRFStanbyModeCommand mirrors this from the
        /// other side.
        /// </summary>
        public ICommand CheckMuteCommand
        {
            get
            {
                return new RelayCommand((p) =>
                {
                    if (EditSlot.MuteMode) EditSlot.RfStandby = false;
                });
            }
        }
        public ICommand CheckRFStanbyModeCommand
        {
            get
            {
                return new RelayCommand((p) =>
                {
                    if (EditSlot.RfStandby) EditSlot.MuteMode = false;
                });
            }
        }
        #endregion
        /// <summary>
        /// Row model for one slot checkbox; Content holds the slot number as text, and each setter
        /// raises its own change notice.
        /// </summary>
        public class CheckBoxModel : ModelBase
        {
            #region --Members
            private bool _checked;
            /// <summary>
            /// Enabled by default; only the edited slot's box is created disabled.
            /// </summary>
            private bool _enabled = true;
            private string _content;
            #endregion

            #region --Public Props
            public bool IsChecked
            {
                get
                {
                    return _checked;
                }
                set
                {
                    _checked = value;
                    OnPropertyChanged("IsChecked");
                }
            }
            public bool IsEnabled
            {
                get
                {
                    return _enabled;
                }
                set
                {
                    _enabled = value;
                    OnPropertyChanged("IsEnabled");
                }
            }
            public string Content
            {
                get
                {
                    return _content;
                }
                set
                {
                    _content = value;
                    OnPropertyChanged("Content");
                }
            }
            #endregion


        }
    }
}
