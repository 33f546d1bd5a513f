/*
 * Shows an about dialog for one receiver. The constructor copies identity and version values from
 * the Receiver, and also the two bootloader strings when the card firmware passes a version check.
 * When the window loads and the receiver is online, WindowLoaded reads the temperature and then
 * the two transmitter slots, one after another, over the receiver's connection. It then passes
 * both slots to the overridable LoadAboutData, which fills TXs. Refresh clears the form fields and
 * runs that load again; Print and WindowClosed both end by closing the window held in _window, and
 * closing first cancels pending reads through _cts.
 */
using LorneDex.WS800.CommandVersioning;
using LorneDex.WS800.Model;
using LorneDex.WS800.Model.ModelVO;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using LorneDex.WS800.Common;
using LorneDex.WS800.Common.Printer;
using LorneDex.WS800.Common.MVVM;
using LorneDex.WS800.GUI.Utilities;
using LorneDex.WS800.Model.Command;
using LorneDex.WS800.Repository.Threading;
using LorneDex.WS800.Repository.Command.Extension;
using System.Threading;
using System;

namespace LorneDex.WS800.GUI.ViewModel.HelpMenu
{
    /// <summary>
    /// Every property setter raises OnPropertyChanged with a literal name so bindings refresh, so
    /// each literal must match its property name exactly, including the spelling TechicianName.
    /// </summary>
    public class AboutRenlatoVM : ViewModelBase
    {
        private string _version;
        private string _temp;
        /// <summary>
        /// Set once in the constructor through CurrentReceiver; every command later reads the
        /// address, connection type and online state from it.
        /// </summary>
        private Receiver _rx = null;
        private int _id;
        private string _totalHour;
        private ObservableCollection<TransmitterVO> _txs;
        private string _jobName;
        private string _notes;
        private string _name;
        private string _company;
        private bool _init = false;
        private string _sn;
        private string _datecode;

        /// <summary>
        /// Replaced at the start of each online load, so WindowClosed can cancel only the reads of
        /// the latest load; it stays null until such a load runs.
        /// </summary>
        private CancellationTokenSource _cts;
        private readonly Window _window;
        private string _masterBL;
        private string _slaveBL;
        private string _mondoVersion;

        public string SoftwareVersion
        {
            get
            {
                return this._version;
            }
            set
            {
                this._version = value;
                this.OnPropertyChanged("SoftwareVersion");
            }
        }

        public string Temp
        {
            get
            {
                return this._temp;
            }
            set
            {
                this._temp = value;
                this.OnPropertyChanged("Temp");
            }
        }

        public Receiver CurrentReceiver
        {
            get
            {
                return _rx;
            }
            set
            {
                _rx = value;
                OnPropertyChanged("CurrentReceiver");
            }
        }

        public int ID
        {
            get
            {
                return this._id;
            }
            set
            {
                this._id = value;
                this.OnPropertyChanged("ID");
            }
        }

        public string TotalHour
        {
            get
            {
                return this._totalHour;
            }
            set
            {
                this._totalHour = value;
                this.OnPropertyChanged("TotalHour");
            }
        }

        public ObservableCollection<TransmitterVO> TXs
        {
            get
            {
                return this._txs;
            }
            set
            {
                this._txs = value;
                this.OnPropertyChanged("TXs");
            }
        }

        public string JobName
        {
            get
            {
                return this._jobName;
            }
            set
            {
                this._jobName = value;
                this.OnPropertyChanged("JobName");
            }
        }

        public string Notes
        {
            get
            {
                return this._notes;
            }
            set
            {
                this._notes = value;
                this.OnPropertyChanged("Notes");
            }
        }

        public string TechicianName
        {
            get
            {
                return this._name;
            }
            set
            {
                this._name = value;
                this.OnPropertyChanged("TechicianName");
            }
        }

        public string InstallCompany
        {
            get
            {
                return this._company;
            }
            set
            {
                this._company = value;
                this.OnPropertyChanged("InstallCompany");
            }
        }

        public bool IsInitiating
        {
            get
            {
                return this._init;
            }
            set
            {
                this._init = value;
                this.OnPropertyChanged("IsInitiating");
            }
        }

        public string SerialString 
        {
            get
            {
                return _sn;
            }
            set
            {
                _sn = value;
                OnPropertyChanged("SerialString");
            }
        }

        public string DateCode
        {
            get
            {
                return _datecode;
            }
            set
            {
                _datecode = value;
                OnPropertyChanged("DateCode");
            }
        }

        /// <summary>
        /// Placeholder row for any slot whose hub firmware reads "0.0". The same instance is added
        /// for each such slot, so both rows of TXs can refer to one object.
        /// </summary>
        public TransmitterVO _emtySlot = new TransmitterVO();
        /// <summary>
        /// Starts Hidden; only the constructor's version check sets it to Visible.
        /// </summary>
        private Visibility _showBL = Visibility.Hidden;



        public AboutRenlatoVM(Receiver rx, Window wd)
        {
            this.CurrentReceiver = rx;
            // The displayed ID is one more than the receiver's Id, so Id 0 shows as 1.
            this.ID = this.CurrentReceiver.Id + 1;
            this.SoftwareVersion = Module.AppVersion;
            this.MondoVersion = rx.MondoVersion;

            // Numeric version comparison, the gate of the bootloader read. A missing card
            // firmware fails the check, so the block is skipped and ShowBL stays Hidden. Bootloaders
            // are shown only when card 0 is at least "1.7.1" and card 1 at least "1.4.3".
            if (VersioningHelper.IsSupport(RenlatoCommandType.BootloaderVersion,
                CurrentReceiver.RXCards[0]?.FrFirmwareVersion, CurrentReceiver.RXCards[1]?.FrFirmwareVersion))  { // Renlato versions with bootloaders
                ShowBL = Visibility.Visible;
                MasterBL = CurrentReceiver.RXCards[0].Bootloader;
                SlaveBL = CurrentReceiver.RXCards[1].Bootloader;
            }

            // TXs is created only for an online receiver and stays null offline. This is why
            // WindowLoaded returns before touching it and why Refresh clears it with a
            // null-conditional call.
            if (this.CurrentReceiver.IsOnline)
            {
                this.SerialString = rx.DaySN;
                this.TXs = new ObservableCollection<TransmitterVO>();
            }

            _window = wd;
        }

        public ICommand WindowLoaded
        {
            get
            {
                // Each get returns a new command object; Refresh executes one of these directly
                // instead of going through the view.
                return new RelayCommand(async _ =>
                {                    
                    // An offline receiver keeps only the values set in the constructor, and no
                    // command is sent.
                    if (!CurrentReceiver.IsOnline)
                        return;
                   

                    try
                    {
                        IsInitiating = true;

                        // This reference replaces the one from any earlier run, so a later
                        // WindowClosed cancels only this run's reads.
                        _cts = new CancellationTokenSource();

                        // Each read is given a 4-second timeout, 10 retries and the same token
                        // source. The reads are awaited in turn: temperature first, then slot 0,
                        // then slot 1.
                        Command TempCmd = await ThreadingUtils.ExecuteAsync(
                           new Command { Id = RenlatoCommandType.GetTemp },
                           cts: _cts, 
                           timeout: TimeSpan.FromSeconds(4), 
                           connectionAddress: CurrentReceiver.Address, 
                           connectionType: CurrentReceiver.ConType,
                           retryTimes: 10
                           );

                        // The decoded model's ToString result is shown unchanged; no unit or
                        // formatting is added here.
                        this.Temp = TempCmd.ToModel().ToString();

                        //read TX 1 & 2 info
                        TXs.Clear();

                        // Both slot reads must succeed before LoadAboutData runs. A failure in
                        // either leaves TXs empty, because it was cleared just above.
                        Command tx1cmd = await ThreadingUtils.ExecuteAsync(new Command
                        {
                            Id = RenlatoCommandType.GetTXInfo,
                            Slot = 0
                        },
                            cts: _cts,
                            timeout: TimeSpan.FromSeconds(4),
                            connectionAddress: CurrentReceiver.Address,
                            connectionType: CurrentReceiver.ConType,
                            retryTimes: 10
                            );


                        TransmitterVO slot1 = (TransmitterVO)tx1cmd.ToModel();

                        TransmitterVO slot2 = (TransmitterVO)((await ThreadingUtils.ExecuteAsync(
                            new Command
                            {
                                Id = RenlatoCommandType.GetTXInfo,
                                Slot =1
                            },
                            cts: _cts,
                            timeout:TimeSpan.FromSeconds(4),
                            connectionAddress: CurrentReceiver.Address,
                            connectionType: CurrentReceiver.ConType,
                            retryTimes: 10
                            )).ToModel());

                                LoadAboutData(CurrentReceiver, slot1, slot2);
                    }
                    catch
                    {
                        // Any exception from a read, a cast to TransmitterVO or LoadAboutData ends
                        // the load with no message shown; the finally block still resets
                        // IsInitiating.
                        return;
                    }
                    finally
                    {
                        IsInitiating = false;
                    }
                });
            }
        }

        /// <summary>
        /// Adds rows in slot order, and TXs grows by exactly two entries per call. Each slot whose
        /// HubFirmwareVersion is not exactly "0.0" is added itself; otherwise _emtySlot takes its
        /// place.
        /// </summary>
        protected virtual void LoadAboutData (Receiver currentReceiver, TransmitterVO slot1, TransmitterVO slot2)
        {
            if (slot1.HubFirmwareVersion != "0.0")
                TXs.Add(slot1);
            else
                TXs.Add(_emtySlot);

            if (slot2.HubFirmwareVersion != "0.0")
                TXs.Add(slot2);
            else
                TXs.Add(_emtySlot);
        }
        public ICommand Help
        {
            get
            {
                return new RelayCommand(_ =>
                {
                    Utilities.Help.ShowHelp(_window, "HELP_ABOUT_WINDOW_TITLE", "HELP_ABOUT_WINDOW_CONTENT");
                });
            }
        }

        public ICommand Refresh
        {
            get
            {
                // Blanks the four text fields and empties the list, then runs WindowLoaded again,
                // which does nothing more for an offline receiver.
                return new RelayCommand(_ =>
                {
                    this.JobName = "";
                    this.Notes = "";
                    this.TechicianName = "";
                    this.InstallCompany = "";

                    this.TXs?.Clear();


                    this.WindowLoaded.Execute(null);
                });
            }
        }

        public ICommand Print
        {
            get
            {
                return new RelayCommand(_ =>
                {
                    // The window closes only when PrintReturnBool returns true; otherwise it stays
                    // open.
                    if (Printer.Instance.PrintReturnBool(_window, ""))
                        this.WindowClosed.Execute(null);
                });
            }
        }

        public ICommand WindowClosed
        {
            get
            {
                return new RelayCommand(_ =>
                {
                    // Cancelling before closing lets a running load stop its pending reads. _cts
                    // is still null if no online load has run, hence the null check.
                    _cts?.Cancel();

                    _window.Close();
                });
            }
        }

        public string MasterBL
        {
            get
            {
                return _masterBL;
            }
            set
            {
                _masterBL = value;
                OnPropertyChanged("MasterBL");
            }
        }

        public string SlaveBL
        {
            get
            {
                return _slaveBL;
            }
            set
            {
                _slaveBL = value;
                OnPropertyChanged("SlaveBL");
            }
        }

        public Visibility ShowBL
        {
            get
            {
                return _showBL;
            }

            set
            {
                _showBL = value;
                OnPropertyChanged("ShowBL");
            }
        }

        public string MondoVersion
        {
            get
            {
                return _mondoVersion;
            }
            set
            {
                _mondoVersion = value;
                OnPropertyChanged("MondoVersion");
            }
        }
    }

    /// <summary>
    /// The same dialog with a single transmitter row; only LoadAboutData differs from the base
    /// class.
    /// </summary>
    public class AboutDialog10VM : AboutRenlatoVM
    {
        public AboutDialog10VM(Receiver rx, Window wd) : base(rx, wd)
        {

        }

        /// <summary>
        /// WindowLoaded still reads slot 1, but it is dropped here. Slot 0 is added itself, or
        /// _emtySlot when its hub firmware reads "0.0".
        /// </summary>
        protected override void LoadAboutData(Receiver currentReceiver, TransmitterVO slot1, TransmitterVO slot2)
        {
            if (slot1.HubFirmwareVersion != "0.0")
                TXs.Add(slot1);
            else
                TXs.Add(_emtySlot);
        }
    }
}
