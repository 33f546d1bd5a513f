/*
 * Holds the auto-scan setting for a receiver's slot 0. Enabled starts from the slot's stored int
 * value. SetAutoScan writes the new value into the model when the receiver is offline, or queues a
 * SetTXParams write built from a clone of slot 0 when it is online, then raises Close. ClickCancel
 * only raises Close.
 */
using System;
using System.Windows;
using System.Windows.Input;
using LorneDex.WS800.Common.MVVM;
using LorneDex.WS800.Model;
using LorneDex.WS800.Model.Command;
using LorneDex.WS800.Model.SystemSettings;
using LorneDex.WS800.Model.Slot;
using LorneDex.WS800.Repository.Threading;
using LorneDex.WS800.GUI.Utilities;
using LorneDex.WS800.GUI.View.Help;
using log4net;
using LorneDex.WS800.Repository.Command.Extension;

namespace LorneDex.WS800.GUI.ViewModel.Settings.AutoScan
{
    public class D10AutoScanVM : ViewModelBase
    {

        /// <summary>
        /// Holds the mode chosen in the dialog; the save command compares it with slot 0's stored
        /// int.
        /// </summary>
        private EnumType.AutoScanMode _enabled;
        private readonly Receiver _rx;

        public EnumType.AutoScanMode Enabled
        {
            get { return _enabled; }
            set
            {
                _enabled = value;
                OnPropertyChanged("Enabled");
            }

        }

        public event EventHandler Close;

        public D10AutoScanVM(Receiver rx)
        {
            _rx = rx;
            Enabled = (EnumType.AutoScanMode)_rx.Slots[0].AutoScan;
        }

        public ICommand SetAutoScan
        {
            get
            {
                // A new command object is built on each get; it can run only while the chosen mode
                // differs from slot 0's stored value, so an unchanged mode cannot be saved.
                return new RelayCommand(_ =>
                    {
                        if (!_rx.IsOnline)
                        {
                            _rx.Slots[0].AutoScan = (int)Enabled;
                        }
                        else
                        {
                            // When online, _rx.Slots[0] is not assigned here; a clone carries the
                            // new value into the queued write instead.
                            var writeSlot = (Model.Slot.Slot)_rx.Slots[0].Clone();
                            writeSlot.AutoScan = (int)Enabled;
                            // The channel number in the data being written is forced to 0 before
                            // the command is built.
                            writeSlot.RfChannel.ChannelNumber = 0;
                            BackgroundWriteThread.Instance.Queue(_rx.Address, new Command
                            {
                                Device = _rx.Id,
                                Id = RenlatoCommandType.SetTXParams,
                                Slot = 0
                            }.ToCommand(writeSlot));
                        }
                        // Close is raised on both paths, whether the value was stored locally or
                        // only queued; with no subscriber nothing happens.
                        Close?.Invoke(this, null);
                    },
                    _ => (int)Enabled != _rx.Slots[0].AutoScan);
            }
        }

        public ICommand ClickCancel
        {
            get
            {
                return new RelayCommand(_ =>
                    {
                        Close?.Invoke(this, null);
                    });
            }
        }
    }
}
