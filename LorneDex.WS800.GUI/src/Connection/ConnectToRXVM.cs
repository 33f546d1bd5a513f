/*
 * Searches the serial ports for a receiver that answers while a window shows progress, stores the
 * outcome in RXPort and closes the window. WindowLoaded starts two things at once. A progress task
 * counts up towards the timeout and then cancels _privateToken. CheckingReceiver pings each port
 * in turn until a reply fits the rule chosen by _findMode. Closing the window cancels _cts, which
 * ends the progress task and the scan. CheckingReceiver reads _privateToken from the field, so
 * WindowLoaded must create it before the scan starts, and the scan's catch turns cancellation into
 * string.Empty or null.
 */
using System;
using System.IO.Ports;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using LorneDex.WS800.Common.MVVM;
using LorneDex.WS800.GUI.Utilities;
using LorneDex.WS800.Model;
using LorneDex.WS800.Model.Command;
using LorneDex.WS800.Model.SystemStatus;
using LorneDex.WS800.Repository.Command.Extension;
using LorneDex.WS800.Repository.Connection;
using LorneDex.WS800.Repository.Threading;
using log4net;

namespace LorneDex.WS800.GUI.ViewModel.Connection
{
    public class ConnectToRXVM : ViewModelBase
    {
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private readonly Window _currentWindow;
        private string _title;
        private string _content;
        private string _status;
        private string _commandName;
        private long _progressMax;
        private long _progressValue;
        /// <summary>
        /// Created in WindowLoaded and cancelled by the window's Closing handler. It goes to
        /// CheckingReceiver as its cts and is also used directly for the GetInit calls there.
        /// </summary>
        private CancellationTokenSource _cts;
        /// <summary>
        /// Cancelled by the progress task when it stops. CheckingReceiver reports that as
        /// string.Empty.
        /// </summary>
        private CancellationTokenSource _privateToken;
        /// <summary>
        /// Timeout in milliseconds. It is also used as ProgressMax, so ProgressValue counts in
        /// roughly milliseconds.
        /// </summary>
        private readonly int _timeout;
        /// <summary>
        /// Null, true or false. Each value picks a different rule in CheckingReceiver for which
        /// reply ends the scan.
        /// </summary>
        private readonly bool? _findMode;

        public ConnectToRXVM(Window current, int timeInMilisecond = 30000, bool? findMode = null)
        {
            _findMode = findMode;
            _currentWindow = current;
            _timeout = timeInMilisecond;
            ProgressMax = _timeout;
            // Closing the window by any route cancels the scan. The null-conditional covers a
            // window that closes before WindowLoaded has run.
            _currentWindow.Closing += (s, e) =>
            {
                _cts?.Cancel();
            };
        }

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

        public string RXPort { get; set; }

        public ICommand WindowLoaded
        {
            get
            {
                return new RelayCommand(async p =>
                {
                    try
                    {
                        // New sources are made on each run of the command. The Closing handler,
                        // the progress task and CheckingReceiver all read these fields.
                        _cts = new CancellationTokenSource();
                        _privateToken = new CancellationTokenSource();

                        _ = Task.Run(async () =>
                          {
                              // Adds 20 after each 20 ms delay. With the default 30000, the loop
                              // runs 1501 times until ProgressValue reaches 30020, and since each
                              // delay lasts at least 20 ms this takes at least about 30 seconds.
                              while (ProgressValue <= ProgressMax && !_cts.IsCancellationRequested)
                              {
                                  ProgressValue += 20;
                                  await Task.Delay(20);
                              }

                              // Reached on timeout, and also as soon as _cts is cancelled, for
                              // example by closing the window. A cancelled _privateToken therefore
                              // does not by itself mean that the time ran out.
                              _privateToken.Cancel();
                          });

                        // RXPort gets a port name, "Renlato" or "Dialog10", string.Empty when
                        // _privateToken was cancelled, or null otherwise.
                        RXPort = await CheckingReceiver(_cts);
                    }
                    finally
                    {
                        // Runs for every outcome. Close raises Closing, whose handler cancels _cts
                        // and so also ends the progress task.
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
                    // Close raises Closing at once, which cancels _cts, and only then is RXPort
                    // cleared.
                    _currentWindow.Close();
                    RXPort = null;
                });
            }
        }

        /// <summary>
        /// Requires _privateToken to have been created first, as WindowLoaded does. A 63-byte reply
        /// yields the port name. A 25-byte reply yields "Renlato" or "Dialog10" from a GetInit
        /// query. Any other length moves on to the next port. With _findMode true, any reply that
        /// is not 25 bytes returns the port. With false, only 25-byte replies count.
        /// </summary>
        public async Task<string> CheckingReceiver(CancellationTokenSource cts)
        {

            // The same ReadStatus ping goes to every port, and the length of the reply picks the
            // branch below.
            var rxPingCmd = new Command
            {
                Id = CommandType.ReadStatus
            };

            try
            {
                // Passing cts.Token means a source that is already cancelled makes the task cancel
                // at once, and the outer catch handles that like any other cancellation.
                return await Task.Run(async () =>
                {
                    Status = Help.GetUIString("CONNECT_RX_NOTFOUND_PORT");

                    // Rescans the port list each round until a return or a token check throws. cts
                    // is checked only here, while _privateToken is also checked before each port.
                    while (true)
                    {
                        cts.Token.ThrowIfCancellationRequested();
                        _privateToken.Token.ThrowIfCancellationRequested();

                        // Fetched afresh each round, so ports plugged in during the search are
                        // tried on the next pass.
                        var ports = SerialPort.GetPortNames();
                        if (ports.Length == 0)
                        {
                            Status = Help.GetUIString("CONNECT_RX_NOTFOUND_PORT");
                        }
                        else
                        {
                            foreach (var port in ports)
                            {
                                _privateToken.Token.ThrowIfCancellationRequested();
                                Status = Help.GetUIString("CONNECT_RX_FOUND_PORT", port);
                                logger.Info(Status);

                                try
                                {

                                    // Half-second timeout with two retries per port. A null result
                                    // is treated as no reply, and the scan moves on to the next
                                    // port.
                                    var result = await ThreadingUtils.ExecuteSync(rxPingCmd, port, ConnectionType.Com, cts, TimeSpan.FromSeconds(0.5), retryTimes: 2);
                                    if (result != null)
                                    {
                                        if (_findMode is null)
                                        {
                                            if (result.Length == 25)
                                            {
                                                // get mode of renlato

                                                var renlatoCommand = new Command { Id = RenlatoCommandType.GetInit };

                                                var resultRenlatoInit = await ThreadingUtils.ExecuteAsync(renlatoCommand, port, ConnectionType.Com, TimeSpan.FromSeconds(0.5), _cts);
                                                resultRenlatoInit.ToModel();

                                                logger.Info($"*** {MethodBase.GetCurrentMethod().Name} *** The byte that says what the device is = {resultRenlatoInit.Body[8]} ***");
                                                // A value of 1, top bit aside, maps to "Renlato". Every other value
                                                // maps to "Dialog10".
                                                if ((resultRenlatoInit.Body[8] & 127) == 1)
                                                {
                                                    // For example, a byte of 129 masks to 129 & 127 = 1
                                                    // and lands here, while 2 or 0 go to Dialog10.
                                                    return "Renlato";
                                                }
                                                else
                                                {
                                                    return "Dialog10";
                                                }
                                            }
                                            else if (result.Length == 63)
                                            {
                                                return port;
                                            }
                                        }
                                        else
                                        {
                                            if (_findMode.Value)
                                            {
                                                if (result.Length != 25)
                                                {
                                                    return port;
                                                }
                                                else
                                                {
                                                    // In this mode a 25-byte reply does not end the
                                                    // scan. The one-second pause comes before the port
                                                    // is released and the next port is tried.
                                                    await Task.Delay(1000);
                                                }
                                            }
                                            else
                                            {
                                                if (result.Length == 25)
                                                {
                                                    var renlatoCommand = new Command { Id = RenlatoCommandType.GetInit };

                                                    var getInit = await ThreadingUtils.ExecuteAsync(renlatoCommand, port, ConnectionType.Com, TimeSpan.FromSeconds(0.5), _cts);
                                                    // Here the device kind comes from the Mode of the
                                                    // Receiver built by ToModel, not from the masked
                                                    // byte. If ToModel returns something other than a
                                                    // Receiver, the as-cast yields null and .Mode
                                                    // throws, and the catch below swallows that.
                                                    var init = (getInit.ToModel() as Receiver).Mode;
                                                    if (init == LorneDex.WS800.Model.ReceiverMode.Renlato)
                                                    {
                                                        return "Renlato";
                                                    }
                                                    return "Dialog10";
                                                }
                                                else
                                                {
                                                    await Task.Delay(1000);
                                                }
                                            }
                                        }
                                    }
                                }
                                catch
                                {

                                }
                                finally
                                {
                                    // The finally runs on return as well, so even the matching
                                    // port's connection is removed before its name reaches the
                                    // caller. The empty catch above swallows any exception for one
                                    // port, so the scan carries on.
                                    ConnectionManager.Instance.Remove(port);
                                }

                                // Reached when the port gave no reply, threw, or replied in a way
                                // that does not end the scan in the current mode.
                                logger.Debug($"{port} does not a valid connection to receiver");
                            }
                        }
                    }
                }, cts.Token);
            }
            catch
            {

                // Reached when either source is cancelled or anything else escapes the task. All
                // connections are dropped before the result is chosen.
                ConnectionManager.Instance.RemoveAll();
                // Checked first, so when both sources are cancelled the result is string.Empty.
                if (_privateToken.IsCancellationRequested)
                {
                    return string.Empty;
                }
                return null;
            }

        }
    }
}
