/*
 * Gives a receiver's slots paired redundancy settings and sends them to the device. Setting
 * CurrentReceiver rebuilds Redundancys with one RedundancyModel per pair of consecutive slots, and
 * the dialog binds to that collection. Saving walks the pairs and queues two SetI2Mode commands
 * per pair on BackgroundWriteThread. It then queues a GetInit request and closes the dialog the
 * same way Cancel does: it activates the main window and raises ClosingRequest. ShowHelp expects
 * the dialog's Window as its command parameter.
 */
using LorneDex.WS800.Common.MVVM;
using LorneDex.WS800.GUI.Utilities;
using LorneDex.WS800.Model;
using LorneDex.WS800.Model.Command;
using LorneDex.WS800.Model.Connection;
using LorneDex.WS800.Model.Threading;
using LorneDex.WS800.Repository.Command.Extension;
using LorneDex.WS800.Repository.Connection;
using LorneDex.WS800.Repository.Threading;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace LorneDex.WS800.GUI.ViewModel.Settings
{
    public class RedundancyVM : ViewModelBase
    {
        #region Fied, Property ...
        /// <summary>
        /// Raised last by ClickCancelFunction, after the main window has been activated, on both
        /// save and cancel.
        /// </summary>
        public event EventHandler ClosingRequest;

        private Receiver _currentReceiver;

        public ICommand ClickCancel { get; set; }

        public ICommand ShowHelp { get; set; }

        /// <summary>
        /// One entry per slot pair; the CurrentReceiver setter replaces the whole collection.
        /// </summary>
        public ObservableCollection<RedundancyModel> Redundancys { get; set; }

        public Receiver CurrentReceiver
        {
            get
            {
                return _currentReceiver;
            }
            set
            {
                // The value must be non-null and carry Slots, because the loop below reads them at
                // once.
                _currentReceiver = value;
                OnPropertyChanged("CurrentReceiver");
                Redundancys = new ObservableCollection<RedundancyModel>();
                // Steps by two, so slots 0 and 1 form the first pair and slots 2 and 3 the second;
                // four slots give two entries. Value is taken from the first slot of each pair,
                // and Slot2 is computed as Slot1 plus one rather than read from the next slot.
                // With an odd count the last slot still yields an entry.
                for (int index = 0; index < _currentReceiver.Slots.Count; index += 2)
                {
                    var redun = new RedundancyModel
                    {
                        Value = _currentReceiver.Slots[index].I2SMode,
                        Slot1 = _currentReceiver.Slots[index].SlotNumber,
                        Slot2 = _currentReceiver.Slots[index].SlotNumber + 1
                    };
                    using (redun)
                    {
                        Redundancys.Add(redun);
                    }
                }
            }
        }

        private ICommand _clickSaveRedundancy;

        public ICommand ClickSaveRedundancy
        {
            get
            {
                if (_clickSaveRedundancy == null)
                {
                    // Built lazily on first read; the can-execute delegate returns true, so the
                    // command is always enabled.
                    _clickSaveRedundancy = new RelayCommand(param => doSaveRedundancy(param), param => canSaveRedundancy(param));
                }

                return _clickSaveRedundancy;
            }
            set
            {
                _clickSaveRedundancy = value;
            }
        }
        #endregion

        #region Contructor
        public RedundancyVM(Receiver receiver)
        {
            // Goes through the property so that Redundancys is built before the dialog binds to
            // it.
            CurrentReceiver = receiver;
            ClickCancel = new RelayCommand(param => ClickCancelFunction());
            ShowHelp = new RelayCommand(param => Help.ShowHelp((Window)param, "HELP_TITLE_REDUNDANCY", "HELP_CONTENT_REDUNDANCY"));
        }
        #endregion

        #region Command Function
        private void doSaveRedundancy(object obj)
        {
            foreach (RedundancyModel redun in Redundancys)
            {                    
                // A true Value sends 3 to the first slot and 4 to the second; a false Value sends
                // 1 and 2.
                int cmdValue = redun.Value ? 3 : 1;
                // Each pair is broadcast through the default MVVM Light messenger to any recipient
                // registered for RedundancyModel, before its commands are queued.
                Messenger.Default.Send(redun);

                // The device slot is the model's slot number minus one, so Slot1 = 1 is sent as
                // slot 0.
                Command setRedunCmd = new Command
                {
                    Id = CommandType.SetI2Mode,
                    Device = CurrentReceiver.Id,
                    Slot = redun.Slot1 - 1
                }.ToCommand(cmdValue);

                BackgroundWriteThread.Instance.Queue(new ThreadingData
                {
                    ConAddress = CurrentReceiver.Address,
                    Command = setRedunCmd
                }
                );

                Command setRedunCmd2 = new Command
                {
                    Id = CommandType.SetI2Mode,
                    Device = CurrentReceiver.Id,
                    Slot = redun.Slot2 - 1
                }.ToCommand(cmdValue + 1);

                BackgroundWriteThread.Instance.Queue(new ThreadingData
                {
                    ConAddress = CurrentReceiver.Address,
                    Command = setRedunCmd2
                }
                );
            }
            // Queued after every SetI2Mode command in this call, and addressed to the same
            // connection address.
            Command getInitCmd = new Command { Id = CommandType.GetInit, Device = CurrentReceiver.Id };
            BackgroundWriteThread.Instance.Queue(new ThreadingData { ConAddress = CurrentReceiver.Address, Command = getInitCmd });
            ClickCancelFunction();
        }

        private bool canSaveRedundancy(object obj)
        {
            return true;
        }

        private void ClickCancelFunction()
        {
            // Only Renlato uses RenlatoWindow; every other mode, including Renlato4Slot, activates
            // WS800Window. First() throws if no such window is open.
            if (CurrentReceiver.Mode == ReceiverMode.Renlato)
            {
                Application.Current.Windows.OfType<RenlatoWindow>().First().Activate();
            }
            else
            {
                Application.Current.Windows.OfType<WS800Window>().First().Activate();
            }

            ClosingRequest?.Invoke(this, EventArgs.Empty);
        }

        #endregion
    }
}
