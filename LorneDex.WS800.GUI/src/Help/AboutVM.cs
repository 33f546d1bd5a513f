/*
 * Supplies the data and commands for a receiver information window. The constructor formats the
 * receiver's stored version, date, hour and serial fields. When the window loads, the code queries
 * the device in sequence for receiver cards, transmitters and temperature, and appends each reply
 * to the bound collections. Window_Loaded stores the window and creates the shared _cts. Refresh
 * and help reuse that window, so they depend on the window having loaded first. Closing the window
 * during loading cancels the remaining queries through that token.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using LorneDex.WS800.Common.MVVM;
using LorneDex.WS800.Common.Printer;
using LorneDex.WS800.Model;
using LorneDex.WS800.Model.Command;
using LorneDex.WS800.Model.ModelVO;
using LorneDex.WS800.Repository.Command.Extension;
using LorneDex.WS800.Repository.Threading;
using System.Threading;
using LorneDex.WS800.GUI.View.Help;
using System.Globalization;
using LorneDex.WS800.GUI.Utilities;
using SystemStatus = LorneDex.WS800.Model.SystemStatus;

namespace LorneDex.WS800.GUI.ViewModel.HelpMenu
{
    public class AboutVM : ViewModelBase
    {
        /// <summary>
        /// Raised after a print that reports success and on cancel, so subscribers can close the
        /// view.
        /// </summary>
        public event EventHandler ClosingRequest;

        private string _tempF;
        private string _jobName;
        private string _techicianName;
        private string _installCompany;
        private string _notes;

        /// <summary>
        /// Stays null until Window_Loaded runs. RefershClickFunction and HelpClickFunction pass
        /// this stored value on.
        /// </summary>
        private Window _currentWindow;
        /// <summary>
        /// A new source is created on each load run, and only the latest one is reachable here for
        /// Window_Closed to cancel.
        /// </summary>
        private CancellationTokenSource _cts;


        public ICommand HelpClick { get; set; }

        public ICommand PrintClick { get; set; }

        public ICommand RefershClick { get; set; }

        public ICommand CancelClick { get; set; }

        public string ChannelNumber { get; set; }

        public string FirmwareVersion { get; set; }

        public string MuteVersion { get; set; }

        public string PCBVersion { get; set; }

        public string DateCode { get; set; }

        public string TotalHour { get; set; }

        public string SoftwareVersion { get; set; }

        public string SerialReceiver { get; set; }

        public Receiver CurrentReceiver { get; set; }

        public ICommand WindowLoaded { get; set; }

        public ICommand WindowClosed { get; private set; }

        /// <summary>
        /// Starts true, so the window counts as loading before the first query. Window_Loaded sets
        /// it false when it completes, is cancelled, or finds the link offline.
        /// </summary>
        private bool _initiating = true;

        public ObservableCollection<ReceiverCardVO> ReceiverCards { get; set; }

        public ObservableCollection<TransmitterVO> Transmitters { get; set; }

        public bool IsInitiating
        {
            get { return _initiating; }
            set
            {
                _initiating = value;
                OnPropertyChanged("IsInitiating");
            }
        }

        public string JobName
        {
            get { return _jobName; }
            set
            {
                _jobName = value;
                OnPropertyChanged("JobName");
            }
        }

        public string TechicianName
        {
            get { return _techicianName; }
            set
            {
                _techicianName = value;
                OnPropertyChanged("TechicianName");
            }
        }

        public string InstallCompany
        {
            get { return _installCompany; }
            set
            {
                _installCompany = value;
                OnPropertyChanged("InstallCompany");
            }
        }

        public string Notes
        {
            get { return _notes; }
            set
            {
                _notes = value;
                OnPropertyChanged("Notes");
            }
        }

        public string TempF
        {
            get { return _tempF; }
            set
            {
                _tempF = value;
                OnPropertyChanged("TempF");
            }
        }

        public AboutVM(Receiver receiver)
        {
            Transmitters = new ObservableCollection<TransmitterVO>();
            ReceiverCards = new ObservableCollection<ReceiverCardVO>();

            CurrentReceiver = receiver;

            HelpClick = new RelayCommand(param => HelpClickFunction());
            CancelClick = new RelayCommand(param => ClickCancelFunction());

            WindowClosed = new RelayCommand(param => Window_Closed());

            // Each value is formatted with "N1" in the invariant culture: one decimal and a dot
            // separator, so 2.5 gives "2.5" and 1234.5 gives "1,234.5". DateCode is formatted as
            // month-day-year with zero padding.
            ChannelNumber = CurrentReceiver.Slots.Count.ToString();
            FirmwareVersion = CurrentReceiver.ReceiverVersion.ToString("N1", CultureInfo.InvariantCulture);
            PCBVersion = CurrentReceiver.PCBVersion.ToString("N1", CultureInfo.InvariantCulture);
            DateCode = CurrentReceiver.DateCode.ToString("MM-dd-yyyy");
            MuteVersion = CurrentReceiver.MUX.ToString("N1", CultureInfo.InvariantCulture);

            // For an offline receiver these five values are cleared after formatting, so the view
            // gets nulls. TotalHour and SerialReceiver are still filled when present.
            if (!CurrentReceiver.IsOnline)
            {
                ChannelNumber = null;
                FirmwareVersion = null;
                DateCode = null;
                PCBVersion = null;
                MuteVersion = null;
            }

            // Both stay null when the receiver has no value for them.
            if (CurrentReceiver.TotalHours != null)
            {
                TotalHour = CurrentReceiver.TotalHours.ToString();
            }
            if (CurrentReceiver.Serial != null)
            {
                SerialReceiver = CurrentReceiver.Serial.ToString(false);
            }

            // The command parameter goes straight to PrintClickFunction, which expects the About
            // window itself.
            PrintClick = new RelayCommand(param => PrintClickFunction(param));
            RefershClick = new RelayCommand(param => RefershClickFunction());
            WindowLoaded = new RelayCommand(param => Window_Loaded(param as Window));

            SoftwareVersion = Utilities.Module.AppVersion;
        }

        /// <summary>
        /// Clears the form and both lists before reloading. Window_Loaded only appends, so without
        /// the Clear calls every refresh would duplicate the cards and transmitters. IsInitiating
        /// is set back to true so a close during the reload cancels it.
        /// </summary>
        private void RefershClickFunction()
        {
            JobName = "";
            Notes = "";
            TechicianName = "";
            InstallCompany = "";
            ReceiverCards.Clear();
            Transmitters.Clear();
            IsInitiating = true;
            Window_Loaded(_currentWindow);
        }

        private void PrintClickFunction(object window)
        {
            // Any parameter that is not an About window turns into null here. ClosingRequest fires
            // only when the printer call returns true.
            About w = window as About;

            if (Printer.Instance.PrintReturnBool(w, ""))
            {
                ClosingRequest?.Invoke(this, EventArgs.Empty);
            }
        }

        private void HelpClickFunction()
        {
            Utilities.Help.ShowHelp(_currentWindow, "HELP_ABOUT_WINDOW_TITLE", "HELP_ABOUT_WINDOW_CONTENT");
        }

        private void ClickCancelFunction()
        {
            // Reactivates the main window that matches the receiver's mode before closing. First
            // throws InvalidOperationException if no window of that type is open.
            if (CurrentReceiver.Mode == ReceiverMode.Renlato)
            {
                System.Windows.Application.Current.Windows.OfType<RenlatoWindow>().First().Activate();
                ClosingRequest?.Invoke(this, EventArgs.Empty);
                return;
            }

            System.Windows.Application.Current.Windows.OfType<WS800Window>().First().Activate();
            ClosingRequest?.Invoke(this, EventArgs.Empty);
        }

        private void Window_Closed()
        {
            // Cancelling is only attempted while a load is still running. After IsInitiating turns
            // false there is nothing left to stop.
            if (IsInitiating)
            {
                _cts?.Cancel();
            }
        }

        /// <summary>
        /// This is an async void method started by the WindowLoaded and refresh commands, so
        /// nothing awaits it. Progress is reported only through the collections, TempF and
        /// IsInitiating.
        /// </summary>
        private async void Window_Loaded(Window current)
        {
            _currentWindow = current;

            // With an offline link all queries are skipped, and only IsInitiating is cleared.
            if (CurrentReceiver.SystemStatus.CommLink != SystemStatus.CommLink.Offline)
            {
                _cts = new CancellationTokenSource();

                // The time span is passed to every query below: 1 second for Com connections and 5
                // seconds for any other connection type. Each query also gets retryTimes 10 and
                // the same token.
                var duration = CurrentReceiver.ConType == SystemStatus.ConnectionType.Com
                    ? TimeSpan.FromSeconds(1)
                    : TimeSpan.FromSeconds(5);

                try
                {
                    // The queries are awaited one after another, and each reply is added as it
                    // arrives. A cancellation at any step skips all later steps.
                    var rsp = await ThreadingUtils.ExecuteAsync(new Command
                    {
                        Id = CommandType.SendRxInfo,
                        Slot = 0,
                        Device = CurrentReceiver.Id
                    }, CurrentReceiver.Address, CurrentReceiver.ConType, duration, _cts, retryTimes: 10);

                    if (rsp != null)
                    {
                        var m = rsp.ToModel() as List<ReceiverCardVO>;
                        foreach (var card in m)
                        {
                            ReceiverCards.Add(card);
                        }
                    }

                    // A second card query starting at slot 4 runs only for receivers with exactly
                    // eight slots. Otherwise the slot-0 reply alone fills ReceiverCards.
                    if (CurrentReceiver.Slots.Count == 8)
                    {
                        var nextSlot = await ThreadingUtils.ExecuteAsync(new Command
                        {
                            Id = CommandType.SendRxInfo,
                            Slot = 4,
                            Device = CurrentReceiver.Id
                        }, CurrentReceiver.Address, CurrentReceiver.ConType, duration, _cts, retryTimes: 10);

                        if (nextSlot != null)
                        {
                            var m = nextSlot.ToModel() as List<ReceiverCardVO>;
                            foreach (var card in m)
                            {
                                ReceiverCards.Add(card);
                            }
                        }
                    }

                    var tx = await ThreadingUtils.ExecuteAsync(new Command
                    {
                        Id = CommandType.SendTxInfo,
                        Slot = 0,
                        Device = CurrentReceiver.Id
                    }, CurrentReceiver.Address, CurrentReceiver.ConType, duration, _cts, retryTimes: 10);

                    if (tx != null)
                    {
                        var m = tx.ToModel() as List<TransmitterVO>;
                        foreach (var transmitter in m)
                        {
                            // A transmitter reporting hub firmware "0.0" is replaced by an empty
                            // TransmitterVO. The list still gets one entry per reply item, but
                            // that entry carries no data.
                            if (transmitter.HubFirmwareVersion == "0.0")
                            {
                                var temp = new TransmitterVO();
                                Transmitters.Add(temp);
                            }
                            else
                            {
                                Transmitters.Add(transmitter);
                            }
                        }
                    }

                    // The slot-4 transmitter query runs regardless of the slot count, unlike the
                    // slot-4 card query above.
                    var next = await ThreadingUtils.ExecuteAsync(new Command
                    {
                        Id = CommandType.SendTxInfo,
                        Slot = 4,
                        Device = CurrentReceiver.Id
                    }, CurrentReceiver.Address, CurrentReceiver.ConType, duration, _cts, retryTimes: 10);

                    if (next != null)
                    {
                        var m = next.ToModel() as List<TransmitterVO>;
                        foreach (var transmitter in m)
                        {
                            if (transmitter.HubFirmwareVersion == "0.0")
                            {
                                var temp = new TransmitterVO();
                                Transmitters.Add(temp);
                            }
                            else
                            {
                                Transmitters.Add(transmitter);
                            }
                        
                        }
                    }

                    var temperature = await ThreadingUtils.ExecuteAsync(new Command
                    {
                        Id = CommandType.GetTemp,
                        Slot = 0,
                        Device = CurrentReceiver.Id
                    }, CurrentReceiver.Address, CurrentReceiver.ConType, duration, _cts, retryTimes: 10);

                    if (temperature != null)
                    {
                        // The reply model is unboxed as a double and formatted with the current
                        // culture.
                        var value = (double)temperature.ToModel();
                        TempF = value.ToString();
                    }
                }
                catch (OperationCanceledException)
                {
                    // The window was closed while the queries ran.
                }
            }
            // Reached after the queries complete, after a cancellation, or when the link is
            // offline.
            IsInitiating = false;
        }
    }
}
