/*
 * Renames a receiver from a dialog. Setting CurrentReceiver loads its trimmed name into
 * StrNewReceiverName, which the dialog edits. The constructor does not set CurrentReceiver, so it
 * must be assigned before Save or Cancel runs. Saving branches on online state and mode. Offline
 * it updates the model only; for Renlato and Dialog10 it writes over the connection directly; for
 * all other modes it queues SetRcvrName followed by five GetRcvrName reads. Every path ends in
 * ClickCancelFunction, which lets the virtual SetCurrentReceiver pick the window to activate and
 * then raises ClosingRequest. Receivers is only stored by this class.
 */
using LorneDex.WS800.Common.MVVM;
using LorneDex.WS800.Model;
using LorneDex.WS800.Model.Command;
using LorneDex.WS800.Model.Connection;
using LorneDex.WS800.Model.Threading;
using LorneDex.WS800.Repository.Command.Extension;
using LorneDex.WS800.Repository.Connection;
using LorneDex.WS800.Repository.Threading;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace LorneDex.WS800.GUI.ViewModel.Settings
{
    public class SetReceiverNameVM : ViewModelBase
    {
        #region Fied, Property ...
        private Receiver _currentReceiver;
        private string strNewReceiverName;
        /// <summary>
        /// Raised after SetCurrentReceiver has activated a window, on both save and cancel.
        /// </summary>
        public event EventHandler ClosingRequest;

        public ObservableCollection<Receiver> Receivers { get; set; }
        public ICommand ClickCancel { get; set; }

        private ICommand _clickSaveReceiverName;
        public ICommand ClickSaveReceiverName
        {
            get
            {
                if (_clickSaveReceiverName == null)
                {
                    // Created on first read; canSaveReceiverNameCommand returns true, so saving is
                    // never disabled.
                    _clickSaveReceiverName = new RelayCommand(param => doSaveReceiverNameCommand(param), param => canSaveReceiverNameCommand(param));
                }

                return _clickSaveReceiverName;
            }
            set
            {
                _clickSaveReceiverName = value;
            }
        }

        public Receiver CurrentReceiver
        {
            get
            {
                return _currentReceiver;
            }
            set
            {
                _currentReceiver = value;
                OnPropertyChanged("CurrentReceiver");
                // Requires a non-null receiver with a non-null Name; "  Rx1 " becomes "Rx1".
                StrNewReceiverName = _currentReceiver.Name.Trim();
            }
        }
        public string StrNewReceiverName
        {
            get
            {
                return strNewReceiverName;
            }
            set
            {
                strNewReceiverName = value;
                OnPropertyChanged("StrNewReceiverName");
            }
        }
        #endregion

        #region Contructor
        public SetReceiverNameVM(ObservableCollection<Receiver> receivers)
        {
            Receivers = receivers;
            ClickCancel = new RelayCommand(param => ClickCancelFunction());
        }
        #endregion

        #region Command Function
        private void doSaveReceiverNameCommand(object obj)
        {
            // Both Renlato modes take the direct-write path. The window choice in
            // SetCurrentReceiver still treats Dialog10 like the other modes.
            // Offline there is no device to answer GetRcvrName, so the name is set on the model,
            // as the reply would set it online.
            if (!CurrentReceiver.IsOnline)
            {
                // Only this offline path trims; the online paths send StrNewReceiverName exactly
                // as entered.
                CurrentReceiver.Name = StrNewReceiverName.Trim();
            }
            else if (CurrentReceiver.Mode == ReceiverMode.Renlato || CurrentReceiver.Mode == ReceiverMode.Dialog10)
            {
                // The name is the command payload, and Slot is fixed at 0 because the name belongs
                // to the whole receiver.
                Command setNameCmd = new Command
                {
                    Id = RenlatoCommandType.SetRcvrName,
                    Device = CurrentReceiver.Id,
                    Slot = 0
                }.ToCommand(StrNewReceiverName);

                // These writes go straight to the connection for the receiver's address on the
                // calling thread, bypassing BackgroundWriteThread, so they are not ordered with
                // anything already in that queue.
                IConnection con = ConnectionManager.Instance.Get(CurrentReceiver.Address);
                con.Write(setNameCmd.Build(CurrentReceiver.Id), false); // kinda gross, but renlato needs this...
                // This read sets no Device in its initializer; the receiver Id reaches it only
                // through Build.
                con.Write(new Command { Id = RenlatoCommandType.GetRcvrName }.Build(CurrentReceiver.Id), false); // ...and needs this
            }
            else
            {
                // Uses CommandType rather than RenlatoCommandType, and the command is queued
                // instead of written directly.
                Command setNameCmd = new Command
                {
                    Id = CommandType.SetRcvrName,
                    Device = CurrentReceiver.Id,
                    Slot = 0
                }.ToCommand(StrNewReceiverName);

                // The set is queued first, and five identical GetRcvrName requests follow it, each
                // as its own queue entry with its own Command instance.
                BackgroundWriteThread.Instance.Queue(new ThreadingData
                {
                    ConAddress = CurrentReceiver.Address,
                    Command = setNameCmd
                });

                BackgroundWriteThread.Instance.Queue(new ThreadingData
                {
                    ConAddress = CurrentReceiver.Address,
                    Command = new Command
                    {
                        Id = CommandType.GetRcvrName,
                        Device = CurrentReceiver.Id,
                        Slot = 0
                    }
                }
                );

                BackgroundWriteThread.Instance.Queue(new ThreadingData
                {
                    ConAddress = CurrentReceiver.Address,
                    Command = new Command
                    {
                        Id = CommandType.GetRcvrName,
                        Device = CurrentReceiver.Id,
                        Slot = 0
                    }
                }
                );

                BackgroundWriteThread.Instance.Queue(new ThreadingData
                {
                    ConAddress = CurrentReceiver.Address,
                    Command = new Command
                    {
                        Id = CommandType.GetRcvrName,
                        Device = CurrentReceiver.Id,
                        Slot = 0
                    }
                }
                );

                BackgroundWriteThread.Instance.Queue(new ThreadingData
                {
                    ConAddress = CurrentReceiver.Address,
                    Command = new Command
                    {
                        Id = CommandType.GetRcvrName,
                        Device = CurrentReceiver.Id,
                        Slot = 0
                    }
                }
                );

                BackgroundWriteThread.Instance.Queue(new ThreadingData
                {
                    ConAddress = CurrentReceiver.Address,
                    Command = new Command
                    {
                        Id = CommandType.GetRcvrName,
                        Device = CurrentReceiver.Id,
                        Slot = 0
                    }
                }
                );
            }

            // Runs on all three paths, so the dialog closes however the name was applied.
            ClickCancelFunction();
        }

        private bool canSaveReceiverNameCommand(object obj)
        {
            return true;
        }

        private void ClickCancelFunction()
        {
            // Passes the field, so a dialog whose CurrentReceiver was never set fails here when
            // receiver.Mode is read.
            SetCurrentReceiver(_currentReceiver);
            ClosingRequest?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Virtual, so a subclass can choose which window regains focus. Dialog10 falls to
        /// WS800Window here.
        /// </summary>
        public virtual void SetCurrentReceiver(Receiver receiver)
        {
            // Only ReceiverMode.Renlato returns focus to RenlatoWindow; First() throws if no
            // window of the chosen type is open.
            if (receiver.Mode == ReceiverMode.Renlato)
            {
                Application.Current.Windows.OfType<RenlatoWindow>().First().Activate();
            }
            else
            {
                Application.Current.Windows.OfType<WS800Window>().First().Activate();
            }
        }

        #endregion
    }
}
