/*
 * Edits a receiver's redundancy on/off setting and applies it through the background write thread.
 * Enabled starts from slot 1's Redundancy flag, and the save command is enabled only while the two
 * differ. Saving queues a SetRedundancy command carrying the flag, then a GetRedundancy request
 * for the device so the value is read back. For a receiver that was offline at construction, the
 * flag is also written straight into slot 1. Save and cancel both raise Close, and the owning view
 * must handle it to dismiss itself.
 */
using System;
using System.Windows;
using System.Windows.Input;
 
using LorneDex.WS800.GUI.Utilities;
using LorneDex.WS800.Common.MVVM;
using LorneDex.WS800.Model;
using LorneDex.WS800.Model.Command;
using LorneDex.WS800.Repository;
using LorneDex.WS800.Repository.Command;
using LorneDex.WS800.Repository.Command.Extension;
using LorneDex.WS800.Repository.Threading;

namespace LorneDex.WS800.GUI.ViewModel.Settings
{
    public class RedundancyRenlatoVM : ViewModelBase
    {
        private bool _enabled;
        private readonly bool _online;
        private readonly Receiver _rx;

        public bool Enabled
        {
            set 
            {
                _enabled = value;
                OnPropertyChanged("Enabled");
            }
            get
            {
                return _enabled;
            }   
        }

        public event EventHandler Close;

        public RedundancyRenlatoVM(Receiver rx)
        {
            _rx = rx;
            // Online state is captured once here, so a change of connection while the dialog is
            // open does not change whether slot 1 is updated locally.
            _online = rx.IsOnline;
            _enabled = _rx.Slots[1].Redundancy;
        }

        public ICommand SetRedundancy
        {
            get
            {
                return new RelayCommand(_ =>
                {
                    var redundancyCmd = new Command
                    {
                        Id = RenlatoCommandType.SetRedundancy
                    };
                    BackgroundWriteThread.Instance.Queue(_rx.Address, redundancyCmd.ToCommand(Enabled));
                    BackgroundWriteThread.Instance.Queue(_rx.Address, new Command { Id = RenlatoCommandType.GetRedundancy, Device = _rx.Id });
                    if (!_online)
                        _rx.Slots[1].Redundancy = _enabled;
                    Close?.Invoke(this, null);
                }, _ => Enabled != _rx.Slots[1].Redundancy);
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

        public ICommand ShowHelp
        {
            get
            {
                return new RelayCommand(param =>
                {
                    // The command parameter must be a Window, because it is cast directly.
                    Help.ShowHelp((Window)param, "HELP_TITLE_REDUNDANCY", "HELP_CONTENT_REDUNDANCY");
                });
            }
        }
    }
}
