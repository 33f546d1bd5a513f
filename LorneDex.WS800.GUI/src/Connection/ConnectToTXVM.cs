/*
 * Searches the serial ports for a transmitter that answers while a window shows elapsed time,
 * stores the result in TXPort and closes the window. WindowLoaded starts a task that writes
 * elapsed ticks to ProgressValue, then awaits CheckingTransmitter. CheckingTransmitter gives each
 * port two attempts and applies the _findMode rule to any port that answers. The progress task
 * does not set the time limit. CheckingTransmitter builds its own source, which cancels itself
 * after the given seconds. Closing the window cancels _cts, which ends the tick loop and the scan
 * at its next check.
 */
using System;
using System.Linq;
using System.IO.Ports;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using LorneDex.WS800.Common.MVVM;
using LorneDex.WS800.GUI.Utilities;
using LorneDex.WS800.GUI.ViewModel.UpdateWizardRenlato.UpgradeFirmware;
using LorneDex.WS800.Model;
using LorneDex.WS800.Model.Command;
using LorneDex.WS800.Model.SystemStatus;
using LorneDex.WS800.Repository.Connection;
using LorneDex.WS800.Repository.Threading;
using log4net;

namespace LorneDex.WS800.GUI.ViewModel.Connection
{
    public class ConnectToTXVM : ViewModelBase
    {
        private string _title;
        private string _content;
        private string _status;
        private string _commandName;
        private bool _searching;
        private long _progressMax;
        private long _progressValue;

        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// The ping and its companion command are passed together to ExecuteAsyncTX for every port
        /// and every attempt.
        /// </summary>
        private readonly Command txPingCmd = new Command { Id = TXCommandType.TxPing };
        private readonly Command txPingBackCmd = new Command { Id = TXCommandType.TxPingBack };
        private CancellationTokenSource _cts;
        private readonly Window _currentWindow;
        /// <summary>
        /// Timeout in seconds, while the receiver view model takes milliseconds.
        /// </summary>
        private readonly int _timeout;
        private readonly bool? _findMode;

        public string Tilte
        {
            get => _title;
            set
            {
                _title = value;
                OnPropertyChanged(nameof(Tilte));
            }
        }

        public string Instruction
        {
            get => _content;
            set
            {
                _content = value;
                OnPropertyChanged(nameof(Instruction));
            }
        }

        public string Status
        {
            get => _status;
            set
            {
                _status = value;
                OnPropertyChanged(nameof(Status));
            }
        }

        public string CommandName
        {
            get => _commandName;
            set
            {
                _commandName = value;
                OnPropertyChanged(nameof(CommandName));
            }
        }

        /// <summary>
        /// Backed by _searching. While it is true, NavigateCommand does nothing.
        /// </summary>
        public bool FoundTX
        {
            get => _searching;
            set
            {
                _searching = value;
                OnPropertyChanged(nameof(FoundTX));
            }
        }

        public long ProgressMax
        {
            get => _progressMax;
            set
            {
                _progressMax = value;
                OnPropertyChanged(nameof(ProgressMax));
            }
        }

        public long ProgressValue
        {
            get => _progressValue;
            set
            {
                _progressValue = value;
                OnPropertyChanged(nameof(ProgressValue));
            }
        }

        public string TXPort { get; private set; }


        public ConnectToTXVM(Window current, int timeInSeconds = 30, bool? findMode = null)
        {
            _findMode = findMode;
            _currentWindow = current;
            _timeout = timeInSeconds;
            // Ticks are 100 ns each, so the default of 30 gives 30 * 10,000,000 = 300,000,000. The
            // product is worked out in int, so it stays in range only up to 214 seconds.
            ProgressMax = _timeout * 1000 * 1000 * 10; // second = 100 nanoseconds * 1000 * 1000 * 10
            _currentWindow.Closing += (s, e) =>
            {
                // _cts is null until WindowLoaded runs. Once set, cancelling it stops both the
                // tick loop and the scan.
                if (_cts != null) _cts.Cancel();
            };
        }

        public ICommand WindowLoaded
        {
            get
            {
                return new RelayCommand(async p =>
                {
                    try
                    {
                        _cts = new CancellationTokenSource();
                        _ = Task.Run(() =>
                        {
                            // Captured once, so ProgressValue holds the ticks elapsed since the
                            // start. For example, 1.5 s gives 15,000,000. The loop recomputes this
                            // on each pass until it passes ProgressMax or _cts is cancelled.
                            var value = DateTime.Now.Ticks;
                            while (ProgressValue <= ProgressMax && !_cts.IsCancellationRequested) ProgressValue = DateTime.Now.Ticks - value;
                        });
                        // TXPort gets a port name or "Renlato", string.Empty on timeout, or null
                        // on any other failure. The finally closes the window for every outcome.
                        TXPort = await CheckingTransmitter(_cts, _timeout);
                    }
                    finally
                    {
                        // Runs for every outcome. Close raises Closing, which cancels _cts and
                        // stops the tick loop.
                        _currentWindow.Close();
                    }
                });
            }
        }

        public ICommand NavigateCommand
        {
            get
            {
                return new RelayCommand(p =>
                {
                    // Otherwise cancels the search, clears TXPort and closes the window. The
                    // Closing handler then cancels _cts again, which has no further effect.
                    if (!FoundTX)
                    {
                        _cts?.Cancel();
                        TXPort = null;
                        _currentWindow.Close();
                    }
                });
            }
        }

        /// <summary>
        /// Depends on _findMode. With null, any answering port is returned, as "Renlato" if it is
        /// the port found under the registry key, otherwise as its name. With true, only other
        /// ports count. With false, only that port counts, returned as "Renlato". A port that
        /// answers but does not fit the mode is retried and then dropped like a silent one.
        /// </summary>
        public async Task<string> CheckingTransmitter(CancellationTokenSource cts, int timeInSeconds = 30)
        {
            // Cancels itself timeInSeconds after creation, 30 s by default. This is the only time
            // limit on the scan, and it is what makes the catch return string.Empty.
            var privateCancel = new CancellationTokenSource(TimeSpan.FromSeconds(timeInSeconds));

            try
            {
                return await Task.Run(async () =>
                {
                    Status = Help.GetUIString("CONNECT_TX_NOTFOUND_PORT");
                    // Read once before the loop and refreshed at the start of each round, so ports
                    // added or removed during the search are used from the next round.
                    var ports = SerialPort.GetPortNames();
                    while (true)
                    {
                        // cts is checked only at the start of each round. Inside a round, only
                        // privateCancel is checked between ports and attempts.
                        cts.Token.ThrowIfCancellationRequested();
                        privateCancel.Token.ThrowIfCancellationRequested();

                        var givenPorts = SerialPort.GetPortNames();
                        if (!ports.SequenceEqual(givenPorts)) ports = givenPorts;

                        foreach (var port in ports)
                        {
                            privateCancel.Token.ThrowIfCancellationRequested();
                            Status = Help.GetUIString("CONNECT_TX_FOUND_PORT", port);
                            // Two attempts per port, with retry set to 2 and then 1.
                            for (var retry = 2; retry > 0; retry--)
                            {
                                privateCancel.Token.ThrowIfCancellationRequested();
                                try
                                {
                                    // A normal return counts as an answer from this port, and any
                                    // exception counts as no answer for this attempt.
                                    await ThreadingUtils.ExecuteAsyncTX(txPingCmd, port, ConnectionType.Com, TimeSpan.FromSeconds(0.5), cts, txPingBackCmd);

                                    if (_findMode is null)
                                    {
                                        // FindCOMPort is looked up again, with the same registry
                                        // key, for each comparison.
                                        if (port == UpgradeHubVM.FindCOMPort("SYSTEM\\CurrentControlSet\\Enum\\USB\\VID_10C4&PID_EA60"))
                                        {
                                            return "Renlato";
                                        }
                                        return port;
                                    }
                                    else
                                    {
                                        if (_findMode.Value)
                                        {
                                            // An answer from the matched port does not fit this
                                            // mode, so it falls through to the delay and the next
                                            // attempt.
                                            if (port != UpgradeHubVM.FindCOMPort("SYSTEM\\CurrentControlSet\\Enum\\USB\\VID_10C4&PID_EA60"))
                                            {
                                                return port;
                                            }
                                        }
                                        else
                                        {
                                            if (port == UpgradeHubVM.FindCOMPort("SYSTEM\\CurrentControlSet\\Enum\\USB\\VID_10C4&PID_EA60"))
                                            {
                                                return "Renlato";
                                            }
                                        }
                                    }
                                }
                                catch (TaskCanceledException ex)
                                {
                                    // A cancelled attempt waits 500 ms here and 500 ms again
                                    // below, one second in all before the next attempt.
                                    Console.WriteLine(ex.Message);
                                    await Task.Delay(500);
                                }
                                catch
                                {
                                    // ignored
                                }
                                // Each attempt that does not return, whether it answered or not,
                                // waits here before the next one.
                                await Task.Delay(500);
                            }

                            // Reached after both attempts fail to return. Remove is not called for
                            // a port that returns.
                            ConnectionManager.Instance.Remove(port);
                            logger.Debug($"{port} does not a valid connection to transmitter");
                        }
                    }
                }, cts.Token);
            }
            catch
            {
                // Checked first, so a timeout gives string.Empty even if cts was also cancelled.
                // Closing the window on its own, or any other escaping exception, gives null.
                if (privateCancel.IsCancellationRequested)
                {
                    return string.Empty;
                }

                return null;
            }
        }
    }
}
