/*
 * Flashes the TX hub bootloader over WinUSB and keeps the start button tied to whether the hub is
 * connected. WindowLoaded starts a background loop that alternates between waiting for the device
 * to open and polling that it stays alive, switching Programable on and off. ProgramingCommand
 * runs Bootloader.Instance.subExecute on a worker, and reports flow back through a Progress into
 * UpdateStatus. The shared cancelToken field stops the monitoring loops and is cancelled when the
 * window closes. After one run, the same command closes the window.
 */
using System;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using LorneDex.WS800.Common;
using LorneDex.WS800.Common.MVVM;
using LorneDex.WS800.GUI.Utilities;
using LorneDex.WS800.GUI.View.Help;
using LorneDex.WS800.Repository;
using LorneDex.WS800.Repository.Connection;

namespace LorneDex.WS800.GUI.ViewModel.UpdateWizard.UpgradeFirmware
{
    public class UpgradeTXHubVM : ViewModelBase
    {
        /// <summary>
        /// The button label starts as the start text and becomes the close text after a run,
        /// matching the `_done` branch of ProgramingCommand.
        /// </summary>
        private string _commandName = Help.GetUIString("UPGRADE_FIRMWARE_START");
        private string _waitingStatus;

        public string WaitingStatus
        {
            get { return this._waitingStatus; }
            set
            {
                this._waitingStatus = value;
                this.OnPropertyChanged("WaitingStatus");
            }
        }

        public string CommandName
        {
            get { return this._commandName; }
            set
            {
                this._commandName = value;
                this.OnPropertyChanged("CommandName");
            }
        }

        private string _programingStatus;

        public string ProgramingStatus
        {
            get { return this._programingStatus; }
            set
            {
                this._programingStatus = value;
                this.OnPropertyChanged("ProgramingStatus");
            }
        }

        private bool _inProgress;

        public bool InProgress
        {
            get { return this._inProgress; }
            set
            {
                this._inProgress = value;
                this.OnPropertyChanged("InProgress");
            }
        }

        /// <summary>
        /// Set by status codes 6 (true) and 5 (false) in UpdateStatus.
        /// </summary>
        private bool _erarsing;

        public bool Erasing
        {
            get { return this._erarsing; }
            set
            {
                this._erarsing = value;
                this.OnPropertyChanged("Erasing");
            }
        }

        private int _progressMax = 100;

        public int ProgressMax
        {
            get { return this._progressMax; }
            set
            {
                this._progressMax = value;
                this.OnPropertyChanged("ProgressMax");
            }
        }

        private bool _programable;

        public bool Programable
        {
            get { return this._programable; }
            set
            {
                this._programable = value;
                this.OnPropertyChanged("Programable");
            }
        }

        private int _progressValue;

        public int ProgressValue
        {
            get { return this._progressValue; }
            set
            {
                this._progressValue = value;
                this.OnPropertyChanged("ProgressValue");
            }
        }

        private string _programingState;

        public string ProgramingState
        {
            get { return this._programingState; }
            set
            {
                this._programingState = value;
                this.OnPropertyChanged("ProgramingState");
            }
        }

        private readonly Window _currentWindow;
        /// <summary>
        /// Read by the monitoring loops on every pass, so replacing this field changes which source
        /// those loops watch.
        /// </summary>
        private CancellationTokenSource cancelToken;
        /// <summary>
        /// Set after the first programming run, and from then on ProgramingCommand closes the
        /// window instead of programming again.
        /// </summary>
        private bool _done;

        /// <summary>
        /// During a run, closing asks for confirmation. OK cancels the token and closes, and Cancel
        /// keeps the window open. When no run is active, closing just cancels the token, which ends
        /// the USB monitoring loop.
        /// </summary>
        public UpgradeTXHubVM(Window current)
        {
            this._currentWindow = current;
            this._currentWindow.Closing += (s, e) =>
            {
                if (this.InProgress)
                {
                    var result = MessageDialog.ShowWarning("COMMON_WARNING",
                        "UPGRADE_TX_HUB_WARNING", this._currentWindow,
                        MessageBoxButton.OKCancel);
                    if (result == MessageBoxResult.OK)
                    {
                        cancelToken?.Cancel();
                        e.Cancel = false;
                    }
                    else
                    {
                        e.Cancel = true;
                    }
                }
                else
                {
                    cancelToken?.Cancel();
                }
            };
        }

        /// <summary>
        /// A new source is made before monitoring begins, because the loops read cancelToken
        /// immediately.
        /// </summary>
        public ICommand WindowLoaded
        {
            get
            {
                return new RelayCommand(p =>
                {
                    cancelToken = new CancellationTokenSource();
                    this.MonitorUSBStatus();
                });
            }
        }

        /// <summary>
        /// Each read returns a new command. InProgress stays true while the worker runs, which
        /// makes the closing handler ask for confirmation.
        /// </summary>
        public ICommand ProgramingCommand
        {
            get
            {
                return new RelayCommand(async (p) =>
                {
                    if (this._done)
                    {
                        this._currentWindow.Close();
                        return;
                    }

                    // Replaces the source created at load. From this point, the monitoring loops
                    // and the closing handler both work with this new one.
                    cancelToken = new CancellationTokenSource();

                    // Progress posts each report to the context it was created on, so UpdateStatus
                    // runs there rather than on the worker thread.
                    var reporter = new Progress<object[]>(UpdateStatus);
                    this.InProgress = true;
                    await Task.Run(() =>
                    {
                        Programable = false;
                        // The bootloader image path is fixed to a file in the common application
                        // data folder and set before subExecute runs.
                        Bootloader.TXHubFile = Help.CommonApplicationData + "\\txhubNEWBL.dat";
                        this.ProgramingState =
                            Bootloader.Instance.subExecute(reporter)
                                ? Help.GetUIString("BOOTLOADER_PROGRAMMING_DONE")
                                : Help.GetUIString("BOOTLOADER_PROGRAMMING_FAILED");
                        this.Programable = true;
                        this._done = true;
                        this.CommandName = Help.GetUIString("CLOSE");
                    }, cancelToken.Token);
                    this.InProgress = false;
                });
            }
        }

        /// <summary>
        /// Repeats a cycle until cancelled: wait for the device to open, enable programming, poll
        /// until the device stops answering, then disable programming.
        /// </summary>
        private void MonitorUSBStatus()
        {
            Task.Run(async () =>
            {
                while (!cancelToken.IsCancellationRequested)
                {
                    await OpenUSB();
                    this.Programable = true;
                    await USBAlive();
                    this.Programable = false;
                }
            }, cancelToken.Token);
        }

        /// <summary>
        /// Returns once the bootloader device is open or the token is cancelled. While the device
        /// is not found, it updates the waiting text about every 100 ms and skips each pass while
        /// WinUSB reports it is busy.
        /// </summary>
        private async Task OpenUSB()
        {
            var dot = new StringBuilder(".");
            var findingStatus = Help.GetUIString("UPGRADE_TX_HUB_WAITING_STATUS");
            while (true)
            {
                if (cancelToken.IsCancellationRequested)
                    break;
                if (!WinUSB.bWindowsBussy)
                {
                    if (!WinUSB.bJM60_Working)
                    {
                        // An open is attempted only while no device is marked working. Otherwise
                        // the existing bootloader_working flag decides the outcome.
                        WinUSB.bootloader_working = WinUSB.fnWinusb_OpenConfig_DeviceB();
                    }

                    if (!WinUSB.bootloader_working)
                    {
                        // The dots grow from one to eight and then reset to none. Starting from
                        // ".", seven appends give eight dots, the next pass clears them, and the
                        // next adds one again.
                        if (dot.Length >= 8)
                        {
                            dot.Clear();
                        }
                        else
                        {
                            dot.Append(".");
                        }

                        this.WaitingStatus = findingStatus + dot;
                    }
                    else
                    {
                        // On success, the data logger flag is cleared and the device is marked
                        // working, so later passes and USBAlive treat the hub as connected.
                        WinUSB.datalogger_working = false;
                        WinUSB.bJM60_Working = true;
                        break;
                    }

                    if (!WinUSB.bJM60_Working)
                    {
                        this.Programable = false;
                    }

                    await Task.Delay(100);
                }
            }
        }

        /// <summary>
        /// Polls fnWinusbAlive about every 100 ms and stores the result in bJM60_Working. The first
        /// failed poll disables programming and returns, which sends MonitorUSBStatus back to
        /// OpenUSB.
        /// </summary>
        private async Task USBAlive()
        {
            while (true)
            {
                if (cancelToken.IsCancellationRequested)
                    break;
                if (!WinUSB.bWindowsBussy)
                {
                    WinUSB.bJM60_Working = WinUSB.fnWinusbAlive();
                    if (WinUSB.bJM60_Working)
                    {
                        this.WaitingStatus = Help.GetUIString("UPGRADE_TX_HUB_WAITING_COMPLETE");
                    }
                    else
                    {
                        this.Programable = false;
                        break;
                    }

                    await Task.Delay(100);
                }
            }
        }

        /// <summary>
        /// status[0] is a code and status[1] is its value: 1 sets the state from a help key, 2
        /// shows a value after the saved text, 3 sets progress, 4 appends help text and saves it, 5
        /// ends erasing and sets the maximum, and 6 starts erasing.
        /// </summary>
        private void UpdateStatus(object[] status)
        {
            try
            {
                switch ((int)status[0])
                {
                    case 1:
                        this.ProgramingState = Help.GetUIString((string)status[1]);
                        break;
                    case 2:
                        // Code 2 values replace one another after the last code 4 text. For
                        // example, after code 4 "Erase", the reports "10%" and then "20%" show
                        // "Erase10%" and then "Erase20%".
                        this.ProgramingStatus = oldStatus + status[1];
                        break;
                    case 3:
                        this.ProgressValue = (int)status[1];
                        break;
                    case 4:
                        this.ProgramingStatus += Help.GetUIString((string)status[1]);
                        oldStatus = ProgramingStatus;

                        break;
                    case 5:
                        this.Erasing = false;
                        ProgressMax = (int)status[1];
                        break;
                    case 6:
                        this.Erasing = true;
                        break;
                }
            }
            catch (Exception e)
            {
                // A report with the wrong shape, such as a missing element or a value of the wrong
                // type, is written to debug output and dropped.
                System.Diagnostics.Debug.WriteLine(e);
            }
        }

        /// <summary>
        /// Holds the status text as it stood after the last code 4 report, and serves as the base
        /// for code 2 reports.
        /// </summary>
        string oldStatus = "";
    }
}
