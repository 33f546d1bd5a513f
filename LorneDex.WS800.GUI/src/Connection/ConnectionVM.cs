/*
 * Drives a window that finds receivers over a serial (COM) port or Ethernet and then opens the
 * right receiver window. One button runs FindReceiverButton: the first click builds a list of
 * addresses (or none, for a LAN broadcast), probes each one and collects Receiver objects. A
 * second click while the search runs cancels it through the shared _cts. Probe results are kept in
 * ConnectionManager's singleton, which is trimmed to the addresses that answered before one of the
 * Renlato, Dialog10 or WS800 windows is shown. WindowLoaded must run first, since it supplies
 * _currentWindow and starts a COM-port poll. WindowClosing saves the settings file that the
 * constructor loads.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using log4net;
using LorneDex.WS800.GUI.Utilities;
using LorneDex.WS800.GUI.View;
using LorneDex.WS800.GUI.View.Help;
using LorneDex.WS800.GUI.View.UpdateWizard;
using LorneDex.WS800.GUI.ViewModel.UpdateWizard;
using LorneDex.WS800.Model;
using LorneDex.WS800.Common.MVVM;
using LorneDex.WS800.Model.DataContext;
using LorneDex.WS800.Model.SystemStatus;
using LorneDex.WS800.CommandVersioning;
using LorneDex.WS800.Repository.Command.Extension;
using LorneDex.WS800.Repository.Connection;
using LorneDex.WS800.Repository.Threading;
using LorneDex.WS800.Model.Command;
using System.Threading;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.IO;
using System.Text;

namespace LorneDex.WS800.GUI.ViewModel.Connection
{
    /// <summary>
    /// View model of the connection window; the window passes itself to WindowLoaded, and the owner
    /// window given to the constructor is closed once a receiver window opens.
    /// </summary>
    public class ConnectionVM : ViewModelBase
    {
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Labels for the action button, read by CommandName.
        /// </summary>
        private readonly string FindReceiverName = Help.GetUIString("CONNECTION_FIND_RECEIVER");
        private readonly string ConnectName = Help.GetUIString("COMMON_BTN_CONNECT");
        private readonly string CancelName = Help.GetUIString("COMMON_BTN_CANCEL");
        /// <summary>
        /// Appended to Help.CommonApplicationData to form one settings path shared by
        /// LoadSetupFromCache and SaveSetupToCache.
        /// </summary>
        private const string SetUpFile = @"\SACSETUP.set";
        /// <summary>
        /// Timeouts in seconds: each COM probe gets USB_TIMEOUT and each Ethernet probe gets
        /// ETHERNET_TIMEOUT, which is also the last argument of the Renlato GetInit call.
        /// </summary>
        private const int USB_TIMEOUT = 2;
        private const int UDP_TIMEOUT = 3;
        private const int ETHERNET_TIMEOUT = 10;

        /// <summary>
        /// Closed together with _currentWindow when a receiver window is opened.
        /// </summary>
        private readonly Window _parentWindow;
        /// <summary>
        /// Null until WindowLoaded runs, so the commands that close it or own dialogs with it need
        /// that event first.
        /// </summary>
        private Window _currentWindow;

        private bool _advancedOption;
        /// <summary>
        /// The setter raises CommandName so that the button label switches between connect and find
        /// receiver.
        /// </summary>
        public bool AdvandedOption
        {
            get { return _advancedOption; }
            set
            {
                _advancedOption = value;
                OnPropertyChanged("CommandName");
            }
        }
        /// <summary>
        /// Picks ConnectionType.Com when true and Ethernet otherwise; LoadSetupFromCache keeps
        /// EthenetChecked as its opposite.
        /// </summary>
        public bool UsbChecked { get; set; } = true;
        public bool EthenetChecked { get; set; }
        private string _comPortName;
        public string ComPortName
        {
            get { return _comPortName; }
            set
            {
                _comPortName = value;
                OnPropertyChanged("ComPortName");
            }
        }
        public ObservableCollection<IpAddressModel> IpAddresses { get; set; }
        /// <summary>
        /// Set false while a cancel is pending and for a short time at the start of a search.
        /// </summary>
        private bool _clickable = true;
        public bool Clickable
        {
            get { return _clickable; }
            set
            {
                _clickable = value;
                OnPropertyChanged("Clickable");
            }
        }

        /// <summary>
        /// A new source is made for each search; it is read by the probes, by
        /// TrackBroadcastProgress and by WindowClosing, which cancels it.
        /// </summary>
        private CancellationTokenSource _cts;
        private bool _isInProgress;
        /// <summary>
        /// Also raises CommandName, since the label turns into Cancel while a search runs.
        /// </summary>
        public bool InProgress
        {
            get { return _isInProgress; }
            set
            {
                _isInProgress = value;
                OnPropertyChanged("InProgress");
                OnPropertyChanged("CommandName");
            }
        }

        private string _status;
        public string Status
        {
            get { return _status; }
            set
            {
                _status = value;
                OnPropertyChanged("Status");
            }
        }

        private string _commandName;

        /// <summary>
        /// The label is computed, not stored: Cancel while InProgress, else Connect in advanced
        /// mode, else Find Receiver.
        /// </summary>
        public string CommandName
        {
            get
            {
                if (InProgress)
                {
                    return CancelName;
                }
                else
                {
                    if (AdvandedOption) return ConnectName;
                    return FindReceiverName;
                }
            }
            set
            {
                _commandName = value;
                OnPropertyChanged("CommandName");
            }
        }

        /// <summary>
        /// Stays 100 at rest; during a broadcast it holds the broadcast length in ticks so that
        /// ProgressValue can count elapsed ticks against it.
        /// </summary>
        private long _progressMax = 100L;
        public long ProgressMax
        {
            get { return _progressMax; }
            set
            {
                _progressMax = value;
                OnPropertyChanged("ProgressMax");
            }
        }

        private long _progressValue;
        public long ProgressValue
        {
            get { return _progressValue; }
            set
            {
                _progressValue = value;
                OnPropertyChanged("ProgressValue");
            }
        }

        /// <summary>
        /// Stops the COM-port poll started in WindowLoaded.
        /// </summary>
        CancellationTokenSource _comPortCts;

        /// <summary>
        /// Filled once when the object is built and later swapped by the poll whenever the port
        /// list changes.
        /// </summary>
        private string[] _comPorts = Help.GetPortNames();
        public string[] ComPorts
        {
            get { return _comPorts; }
            set
            {
                _comPorts = value;
                OnPropertyChanged("ComPorts");
            }
        }

        /// <summary>
        /// Loads the saved settings at once, so IpAddresses is never null once the object is built.
        /// </summary>
        public ConnectionVM(Window parent)
        {
            _parentWindow = parent;
            LoadSetupFromCache();
        }

        private DataContext _context;

        /// <summary>
        /// Start and cancel share this async void handler: a click while InProgress cancels, any
        /// other click runs a full search, and the finally block always clears InProgress so that a
        /// waiting cancel click can finish.
        /// </summary>
        private async void FindReceiverButton()
        {
            StringBuilder sb = new StringBuilder();
            StringBuilder sbDebug = new StringBuilder();

            // Clean up BackgroundThread
            BackgroundWriteThread.Instance.Stop();
            BackgroundReadThread.Instance.Stop();

            ConnectionManager.Instance.RemoveAll();

            // Cancel branch: this call only signals _cts and waits, while the running call notices
            // the cancel, returns and resets InProgress in its finally.
            if (InProgress)
            {
                _cts.Cancel();
                Status = Help.GetUIString("CONNECTION_CANCELING");
                Clickable = false;
                // Polls every 50 ms with the button disabled, so that no new search can start
                // until the old one has fully unwound.
                while (InProgress)
                {
                    await Task.Delay(50);
                }

                Clickable = true;
                return;
            }

            try
            {
                InProgress = true;
                // Set once here and used for both the probes and the DataContext, even if the
                // radio buttons change during the search.
                ConnectionType connectionType = UsbChecked ? ConnectionType.Com : ConnectionType.Ethernet;
                List<string> cons = null;

                // Address list: basic COM takes every port, basic Ethernet leaves cons null to
                // mean a broadcast, advanced COM takes the chosen port, and advanced Ethernet
                // takes the entries marked Connect.
                if (AdvandedOption == false)
                {
                    if (UsbChecked)
                    {
                        cons = Help.GetPortNames().AsEnumerable().ToList();
                    }
                    else
                    {
                        cons = null;
                    }
                }
                else
                {
                    if (UsbChecked)
                    {
                        Status = "";
                        cons = new List<string> { ComPortName };
                    }
                    else
                    {
                        cons = IpAddresses.Where((ipModel) => ipModel.Connect).Select((ipModel) => ipModel.Address).ToList();
                    }
                }


                // Made before any await, so a cancel click during the 400 ms pause finds a live
                // source.
                _cts = new CancellationTokenSource();

                Status = Help.GetUIString("CONNECTION_START_FIND_CONNECT");
                // The button is held disabled for 400 ms right after the search starts, then
                // enabled again so it can serve as Cancel.
                Clickable = false;
                await Task.Delay(400);
                Clickable = true;

                var receivers = new List<Receiver>();

                // broadcast
                if (cons == null)
                {
                    // Broadcast path: one LAN search of 3 seconds, with a separate task driving
                    // the progress bar over the same period.
                    Status = Help.GetUIString("CONNECTION_BROADCASTING");
                    // 3 seconds is 30,000,000 ticks, because one tick is 100 ns.
                    ProgressMax = TimeSpan.FromSeconds(3).Ticks;
                    Task.Run(() => TrackBroadcastProgress(), _cts.Token);

                    // A cancel returns without any dialog; InProgress is still cleared in finally.
                    receivers = await EthernetConnection.SearchReceiverLAN(TimeSpan.FromSeconds(3), _cts);
                    if (_cts.IsCancellationRequested)
                    {
                        return;
                    }
                }
                // specific ip
                else
                {
                    // Addresses are probed one after another, so the worst case is the count times
                    // the timeout; for example three IPs at 10 s each take 30 s.
                    for (int i = 0; i < cons.Count; i++)
                    {
                        // A cancel seen between probes leaves the loop with whatever was found so
                        // far, and the result handling below still runs.
                        if (_cts.IsCancellationRequested)
                        {
                            break;
                        }
                        var address = cons[i];

                        Status = Help.GetUIString("CONNECTION_CONNECTING") + address;

                        try
                        {

                            TimeSpan timeout;
                            if (UsbChecked)
                            {
                                timeout = TimeSpan.FromSeconds(USB_TIMEOUT);
                            }
                            else
                            {
                                timeout = TimeSpan.FromSeconds(ETHERNET_TIMEOUT);
                            }

                            var receiver = new Receiver();

                            var port = 2;
                            if (connectionType == ConnectionType.Ethernet)
                            {
                                port = 5;
                            }
                            // A probe that times out or fails throws into the catch below, so the
                            // next address is still tried.
                            var command = await ThreadingUtils.FindLorneDexReceiver(address, connectionType, timeout, _cts, null, port);
                            if (_cts.IsCancellationRequested)
                            {
                                return;
                            }
                            // Only a ReadStatus reply counts as a receiver; any other reply id
                            // skips the address silently.
                            if (command.Id.GetValue() == CommandType.ReadStatus.GetValue())
                            {
                                receiver.Address = address;
                                // The reply length picks the receiver kind. 25 means Renlato: it
                                // is registered with ConnectionManager and queried with GetInit to
                                // build the model. 63 adds a plain Receiver with only Address set.
                                // Any other length drops the address with no error entry.
                                if (command.Length == 25)
                                {
                                    var newConnection = ConnectionManager.Instance.CreateNew(address, connectionType, ReceiverMode.Renlato, false);

                                    // Replaces command with the GetInit reply, and ToModel turns
                                    // that reply into the Receiver that is kept.
                                    command = await ThreadingUtils.ExecuteAsync(new Command { Id = RenlatoCommandType.GetInit }, address, connectionType, timeout, _cts, null, ETHERNET_TIMEOUT);

                                    var renlatoReceiver = command.ToModel() as Receiver;
                                    renlatoReceiver.ConType = connectionType;
                                    renlatoReceiver.Address = address;
                                    receivers.Add(renlatoReceiver);
                                }
                                else if (command.Length == 63)
                                {
                                    receivers.Add(receiver);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failure on one address is recorded and the loop goes on to the
                            // next address.
                            logger.Debug($"Connection to {address} failed", ex);
                            // Drops any ConnectionManager entry for this address, such as one made
                            // by CreateNew before GetInit failed.
                            ConnectionManager.Instance.Remove((x) => x.Equals(address));

                            // A failure caused by cancelling shows the canceled status and ends
                            // the search with no error dialog.
                            if (_cts.IsCancellationRequested)
                            {
                                Status = Help.GetUIString("CONNECTION_CANCELED");
                                return;
                            }

                            logger.Error(ex);
                            // sb gathers one localized line per failed address for the dialog
                            // text, and sbDebug gathers the exception messages for the details
                            // part.
                            sb.Append(Help.GetUIString("CONNECTION_ERROR_LIST", address)).AppendLine();
                            // Socket errors also carry their numeric ErrorCode in the debug text.
                            if (ex is SocketException)
                            {
                                var socketEx = ex as SocketException;
                                sbDebug.Append(ex.Message).Append(" Error Code: " + socketEx.ErrorCode).AppendLine();
                            }
                            else
                            {
                                sbDebug.Append(ex.Message);
                            }
                        }
                    }
                }

                // _context carries the results into whichever receiver window is opened.
                _context = new DataContext
                {
                    Receivers = receivers,
                    ConnectionType = connectionType
                };

                // No receiver found: COM offers recovery, while Ethernet shows either a generic
                // message or the per-address error list.
                if (_context.Receivers == null || !_context.Receivers.Any())
                {
                    // RecoverRX is modal and owned by this window; choosing Retry keeps this
                    // window open so that the user can search again.
                    if (_context.ConnectionType == ConnectionType.Com)
                    {
                        var recoverWindow = new RecoverRX
                        {
                            Owner = _currentWindow
                        };
                        var recoverVM = new RecoverVM(recoverWindow);
                        recoverWindow.DataContext = recoverVM;
                        recoverWindow.ShowDialog();

                        // Without Retry, every connection is dropped and the connection window
                        // closes.
                        if (!recoverVM.Retry)
                        {
                            ConnectionManager.Instance.RemoveAll();
                            _currentWindow?.Close();
                        }

                    }
                    else
                    {
                        // A broadcast that found nothing has no per-address errors, so a fixed
                        // message is shown.
                        if (cons == null)
                        {
                            if (_cts.IsCancellationRequested)
                            {
                                return;
                            }

                            MessageDialog.ShowInfo("RECOVER_TITLE",
                                "CONNECTION_NO_RECEIVER_FOUND", _currentWindow,
                                MessageBoxButton.OK);

                        }
                        else
                        {
                            if (_cts.IsCancellationRequested)
                            {
                                return;
                            }

                            // The list from sb becomes the message and sbDebug the detail text.
                            MessageDialog.ShowInfo("RECOVER_TITLE", sb.ToString(), _currentWindow,
                                MessageBoxButton.OK, sbDebug.ToString());
                        }
                    }
                }
                else
                {
                    // ConnectionManager may still hold entries for addresses that did not yield a
                    // receiver; only those that did are kept.
                    var allCons = _context.Receivers.Select(r => r.Address).ToList();
                    ConnectionManager.Instance.Remove((s) => !allCons.Contains(s));

                    // Basic Ethernet, which uses broadcast, asks for confirmation before the window
                    // is picked below. Choosing Cancel keeps this window open for another search.
                    if (EthenetChecked && !AdvandedOption)
                    {
                        string msg = "";
                        msg += Help.GetUIString("CONNECTION_FOUND");
                        foreach (var receiver in receivers)
                        {
                            msg += "\n";
                            // Substring drops the last two characters of Name, which the LAN search
                            // hands on with its padding.
                            msg += Help.GetUIString("CONNECT_ETHERNET_MESSAGE", receiver.Name.Substring(0, receiver.Name.Length - 2).Trim(), receiver.Serial.ToString(false), receiver.Address);
                            msg += "\n";
                        }
                        if (allCons.Count > 1)
                        {
                            msg += Help.GetUIString("CONNECTION_LOAD_ONE");
                        }
                        else
                        {
                            msg += Help.GetUIString("CONNECTION_LOAD_MANY");
                        }
                        var messageResult = MessageDialog.Show("LorneDex GUI", msg, MessageBoxButton.OKCancel, MessageBoxImage.None, _currentWindow);

                        if (messageResult != MessageBoxResult.OK)
                        {
                            return;
                        }
                    }
                    {
                        // The window is picked by mode, with priority Renlato, then Dialog10, then
                        // WS800. Receivers is narrowed to the chosen mode, so receivers of other
                        // modes from the same search are not passed on.
                        var renlatos = _context.Receivers.Where(r => r.Mode == ReceiverMode.Renlato).ToList();
                        var dialog10s = _context.Receivers.Where(r => r.Mode == ReceiverMode.Dialog10).ToList();
                        // Each branch closes both this window and the parent before showing the
                        // new window, which takes ownership of _context.
                        if (renlatos.Any())
                        {
                            _context.Receivers = renlatos;
                            var renlato = new RenlatoWindow();
                            var renlatoVM = new RenlatoWindowVM(_context);
                            renlato.DataContext = renlatoVM;

                            _currentWindow?.Close();
                            _parentWindow?.Close();

                            renlato.Show();
                        }
                        else if (dialog10s.Any())
                        {
                            _context.Receivers = dialog10s;
                            var Dialog10 = new Dialog10Window();
                            var Dialog10VM = new Dialog10WindowVM(_context);
                            Dialog10.DataContext = Dialog10VM;

                            _currentWindow?.Close();
                            _parentWindow?.Close();

                            Dialog10.Show();
                        }
                        else
                        {
                            // Only reached when no Renlato or Dialog10 receiver was found, so the
                            // full receiver list is passed on.
                            var wsHome = new WS800Window();
                            var ws800VM = new WS800WindowVM(_context);
                            wsHome.DataContext = ws800VM;
                            _currentWindow.Close();
                            _parentWindow?.Close();
                            wsHome.Show();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception in the search ends up here and is logged at debug level; the
                // finally still resets InProgress.
                logger.Debug("Cancelled", ex);
            }
            finally
            {
                InProgress = false;
            }
        }

        /// <summary>
        /// Runs on a pool thread and spins without delay, writing the elapsed ticks into
        /// ProgressValue until they pass ProgressMax or the search is cancelled.
        /// </summary>
        private void TrackBroadcastProgress()
        {
            var begin = DateTime.Now.Ticks;
            // With ProgressMax at 30,000,000 the loop ends about 3 s after begin, once the elapsed
            // value first passes that number.
            while (ProgressValue <= ProgressMax && !_cts.IsCancellationRequested)
            {
                ProgressValue = DateTime.Now.Ticks - begin;
            }
            // Puts the bar back to its resting range for the next search.
            ProgressValue = 0;
            ProgressMax = 100;
        }

        /// <summary>
        /// A new RelayCommand is built on each read; it starts FindReceiverButton without awaiting
        /// it, and that method handles its own errors.
        /// </summary>
        public ICommand FindReceiver
        {
            get
            {
                return new RelayCommand((param) =>
                {
                    FindReceiverButton();
                }, (param) =>
                {
                    return CanFindReciever();
                });

            }
        }

        /// <summary>
        /// Enablement rule: COM is always allowed, basic Ethernet (broadcast) is always allowed,
        /// and advanced Ethernet needs at least one address marked Connect.
        /// </summary>
        private bool CanFindReciever()
        {
            var result = false;
            // This check ignores InProgress, so the button stays usable as Cancel while a search
            // runs.
            if (UsbChecked) return UsbChecked;
            if (AdvandedOption)
            {
                if (IpAddresses.Where((ipModel) => ipModel.Connect).Select((ipModel) => ipModel.Address).ToList().Count != 0)
                {
                    result = true;
                }
            }
            else
            {
                result = true;
            }
            return result;
        }

        /// <summary>
        /// The command parameter is expected to be the window itself; it becomes _currentWindow,
        /// the owner for dialogs and the target of Close.
        /// </summary>
        public ICommand WindowLoaded
        {
            get
            {
                return new RelayCommand((param) =>
                {
                    _currentWindow = param as Window;

                    _comPortCts = new CancellationTokenSource();
                    // Checks the port list every 3 seconds until WindowClosing cancels
                    // _comPortCts, and swaps ComPorts only when the list has changed.
                    Task.Factory.StartNew(() =>
                    {
                        while (!_comPortCts.IsCancellationRequested)
                        {
                            Task.Delay(TimeSpan.FromSeconds(3)).Wait();
                            try
                            {
                                var temp = Help.GetPortNames();
                                // SequenceEqual is sensitive to order, so the same ports in a new
                                // order also count as a change.
                                if (!ComPorts.SequenceEqual(temp))
                                {
                                    ComPorts = temp;
                                }
                            }
                            catch (Exception ex)
                            {
                                logger.Error(ex);
                            }
                        }
                    });

                    // The first port is chosen at load only, from the list read when the object
                    // was built; later changes from the poll do not move the selection.
                    if (ComPorts.Length > 0)
                    {
                        ComPortName = ComPorts[0];
                    }
                });

            }
        }

        /// <summary>
        /// Saves the settings, then stops the port poll and any running search.
        /// </summary>
        public ICommand WindowClosing
        {
            get
            {
                return new RelayCommand((param) =>
                {
                    SaveSetupToCache();
                    _comPortCts?.Cancel();
                    _cts?.Cancel();
                });
            }
        }

        /// <summary>
        /// Reads the file written by SaveSetupToCache; a missing file, too few lines or any
        /// unparsable value falls back to the defaults below.
        /// </summary>
        private void LoadSetupFromCache()
        {
            var filePath = Help.CommonApplicationData + SetUpFile;
            if (File.Exists(filePath))
            {
                try
                {
                    // Expected layout is 18 lines: index 0 is UsbChecked, indexes 1 to 16 are
                    // eight address and Connect pairs, and index 17 is AdvandedOption.
                    var content = File.ReadAllLines(filePath);
                    UsbChecked = bool.Parse(content[0]);
                    EthenetChecked = !UsbChecked;
                    IpAddresses = new ObservableCollection<IpAddressModel>
                    {
                        new IpAddressModel{ Address = content[1], Connect = bool.Parse(content[2])},
                        new IpAddressModel{ Address = content[3], Connect = bool.Parse(content[4])},
                        new IpAddressModel{ Address = content[5], Connect = bool.Parse(content[6])},
                        new IpAddressModel{ Address = content[7], Connect = bool.Parse(content[8])},
                        new IpAddressModel{ Address = content[9], Connect = bool.Parse(content[10])},
                        new IpAddressModel{ Address = content[11], Connect = bool.Parse(content[12])},
                        new IpAddressModel{ Address = content[13], Connect = bool.Parse(content[14])},
                        new IpAddressModel{ Address = content[15], Connect = bool.Parse(content[16])},
                    };
                    AdvandedOption = bool.Parse(content[17]);
                    return;
                }
                catch
                {
                    // Values set before the failing line are kept unless the defaults below
                    // overwrite them.
                    logger.Error("Load setup config failed, fallback to default value");
                }
            }

            // Defaults: COM mode and eight Ethernet entries, of which only the first is marked
            // Connect, so advanced Ethernet can search right away.
            UsbChecked = true;
            IpAddresses = new ObservableCollection<IpAddressModel>
            {
                new IpAddressModel{ Address = "192.168.2.250" ,Connect = true },
                new IpAddressModel{ Address = "192.168.2.251" },
                new IpAddressModel{ Address = "192.168.2.252" },
                new IpAddressModel{ Address = "192.168.2.253" },
                new IpAddressModel{ Address = "192.168.2.254" },
                new IpAddressModel{ Address = "192.168.2.255" },
                new IpAddressModel{ Address = "192.168.2.248" },
                new IpAddressModel{ Address = "192.168.2.249" },
            };
        }

        /// <summary>
        /// Writes the layout that LoadSetupFromCache reads: with eight entries that is 1 + 16 + 1 =
        /// 18 lines; any other entry count will not load back and yields the defaults.
        /// </summary>
        private void SaveSetupToCache()
        {
            var filePath = Help.CommonApplicationData + SetUpFile;
            // bool.ToString writes True or False, which bool.Parse reads back.
            var content = new List<string> { UsbChecked.ToString() };
            foreach (var ipModel in IpAddresses)
            {
                content.Add(ipModel.Address);
                content.Add(ipModel.Connect.ToString());
            }
            content.Add(AdvandedOption.ToString());
            try
            {
                // A write failure is only logged, so the next start uses the previous file or the
                // defaults.
                File.WriteAllLines(filePath, content);
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        /// <summary>
        /// Uses _currentWindow, so it works only after WindowLoaded has run.
        /// </summary>
        public ICommand CloseThisWindowCommand
        {
            get
            {
                return new RelayCommand((param) => _currentWindow.Close());
            }
        }

        public ICommand HelpCommand
        {
            get { return new RelayCommand(p => Help.ShowHelp(_currentWindow, "CONNECTION_HELP", "CONNECTION_HELP_TEXT")); }
        }
    }
}
