/*
 * Lets the user pick a channel mode for a receiver and apply it, either locally or by queueing a
 * device command. The constructor seeds Mode from slot 1 of the receiver, and the view binds to
 * Mode and to the save and cancel commands. On save, the mode is first handed to
 * RenlatoRFReferences. An offline receiver then has slots 0 and 1 updated in memory, while an
 * online one gets a SetTXParams command, built from a copy of slot 0, queued on the background
 * write thread. Both commands close the window passed to the constructor.
 */
using System.Windows;
using System.Windows.Input;

using LorneDex.WS800.Common.MVVM;
using LorneDex.WS800.Model;
using LorneDex.WS800.Model.Command;
using LorneDex.WS800.Model.Slot;
using LorneDex.WS800.Model.RF;
using LorneDex.WS800.Repository;
using LorneDex.WS800.Repository.Command;
using LorneDex.WS800.Repository.Command.Extension;
using LorneDex.WS800.Repository.Threading;


namespace LorneDex.WS800.GUI.ViewModel.Settings
{
    class ChannelModeVM : ViewModelBase
    {
        private readonly Window _window;
        private readonly Receiver _rx;
        private RenlatoChannelMode _mode;

        public ChannelModeVM(Window window, Receiver rx)
        {
            _window = window;
            _rx = rx;
            // Get backup value if exits
            SetModeChannel(_rx);

        }

        /// <summary>
        /// Virtual so a subclass can seed Mode differently; assigning through the property raises
        /// the change notification for the view.
        /// </summary>
        protected virtual void SetModeChannel(Receiver rx)
        {
            Mode = _rx.Slots[1].ChannelMode;
        }

        

        public RenlatoChannelMode Mode
        {
            set 
            {
                _mode = value;
                OnPropertyChanged("Mode");
            }
            get
            {
                return _mode;
            }
        }

        public ICommand ClickSave
        {
            get
            {
                // A new RelayCommand is created on every get; the second lambda enables saving
                // only while Mode differs from slot 0's current mode.
                return new RelayCommand(_ =>
                {
                    RenlatoRFReferences.SetMode(Mode);
                    if (!_rx.IsOnline)
                    {
                        SaveModeChannelTypeReceiver(_rx);
                    }
                    else
                    {
                        // The edits are made on the object returned by Clone, and that object is
                        // what ToCommand turns into the queued command.
                        var slot = (Slot)_rx.Slots[0].Clone();
                        slot.ChannelMode = Mode;
                        slot.RfChannel.ChannelNumber = 0; // Update Mode must make the channel is 0
                        slot.Redundancy = _rx.Slots[_rx.Slots.Count - 1].Redundancy; // Keep previous redundancy, kept on the last slot
                        BackgroundWriteThread.Instance.Queue(_rx.Address, new Command
                        {
                            Device = _rx.Id,
                            Id = RenlatoCommandType.SetTXParams,
                            Slot = 0
                        }.ToCommand(slot));
                    }
                    // The window closes as soon as the command is queued, without waiting for the
                    // write to be sent.
                    _window.Close();

                }, _ => Mode != _rx.Slots[0].ChannelMode);
            }
        }

        public ICommand ClickCancel
        {
            get
            {
                return new RelayCommand(_ =>
                {
                    _window.Close();
                });
            }
        }

        public virtual void SaveModeChannelTypeReceiver(Receiver receiver)
        {
            _rx.Slots[1].ChannelMode = _rx.Slots[0].ChannelMode = Mode;
        }
    }
}
