/*
 * A view model for the tour mode settings window. It keeps one TourModeModelVO per receiver slot:
 * four, or eight when the receiver has exactly eight slots. Loading the window reads the enable
 * flags and AES keys from the device. Saving queues the full enable list and fetches one slot's
 * key. Sending a key starts a loop that polls sync status until every pushed key is confirmed. cts
 * covers every device request of the window, syncToken only the polling loop, and closing the
 * window cancels both.
 */
using LorneDex.WS800.Common.MVVM;
using LorneDex.WS800.Model;
using LorneDex.WS800.Model.Command;
using LorneDex.WS800.Model.DataContext;
using LorneDex.WS800.Model.Slot;
using LorneDex.WS800.Model.Threading;
using LorneDex.WS800.Repository;
using LorneDex.WS800.Repository.Command.Extension;
using LorneDex.WS800.Repository.Threading;
using LorneDex.WS800.GUI.Utilities;
using LorneDex.WS800.GUI.View.Help;
using log4net;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace LorneDex.WS800.GUI.ViewModel.Settings
{
    public class TourModeVM : ViewModelBase
    {
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Created once and never replaced; passed to every device request made by this view model.
        /// </summary>
        private readonly CancellationTokenSource cts = new CancellationTokenSource(); // cancel whole task
        /// <summary>
        /// Stays true until Window_Loaded reaches its outer finally, whatever the outcome of
        /// loading.
        /// </summary>
        private bool _initiating = true;
        /// <summary>
        /// Help text looked up once by resource key; it can be replaced through HelpDecription.
        /// </summary>
        private string _help = Help.GetUIString("TOURMODE_SETTINGS_DESCRIPTTION2");

        private LorneDex.WS800.Model.Receiver _currentReceiver;
        private ICommand _clickSaveTourMode;
        private ICommand _clickUpdateKey;
        private DataContext _context;
        private Window _currentWindow;
        /// <summary>
        /// Exposed through Max; the constructor sets 32 again, which also raises the change
        /// notification.
        /// </summary>
        private int _maxLength = 32;
        /// <summary>
        /// Blocks doSaveRedundancy and is cleared only in the online branch of Window_Loaded, so no
        /// save runs until an online load has finished.
        /// </summary>
        private bool _firstLoad = true;

        public event EventHandler ClosingRequest;

        public ICommand ClickCancel { get; set; }

        /// <summary>
        /// Index i holds the entry for one-based slot i + 1, because entries are created in slot
        /// order.
        /// </summary>
        public ObservableCollection<TourModeModelVO> TourModes { get; set; }

        public ICommand WindowLoaded { get; set; }

        public string HelpDecription
        {
            get
            {
                return this._help;
            }

            set
            {
                this._help = value;
                base.OnPropertyChanged("HelpDecription");
            }
        }

        public bool IsInitiating
        {
            get
            {
                return this._initiating;
            }

            set
            {
                this._initiating = value;
                base.OnPropertyChanged("IsInitiating");
            }
        }

        public DataContext Context
        {
            get
            {
                return this._context;
            }

            set
            {
                this._context = value;
                base.OnPropertyChanged("Context");
            }
        }

        public Receiver CurrentReceiver
        {
            get
            {
                return this._currentReceiver;
            }

            set
            {
                this._currentReceiver = value;
                base.OnPropertyChanged("CurrentReceiver");
            }
        }

        public int Max
        {
            get { return _maxLength; }
            set
            {
                _maxLength = value;
                OnPropertyChanged("Max");
            }
        }

        public TourModeVM(Receiver receiver, DataContext context)
        {
            _context = context;
            CurrentReceiver = receiver;
            TourModes = new ObservableCollection<TourModeModelVO>
            {
                new TourModeModelVO(1),
                new TourModeModelVO(2),
                new TourModeModelVO(3),
                new TourModeModelVO(4),
            };

            // Only a count of exactly eight adds slots 5 to 8; any other count keeps four entries.
            if (_currentReceiver.Slots.Count == 8)
            {
                TourModes.Add(new TourModeModelVO(5));
                TourModes.Add(new TourModeModelVO(6));
                TourModes.Add(new TourModeModelVO(7));
                TourModes.Add(new TourModeModelVO(8));
            }

            // Keys are zero-based slot indexes 0 to 7; true means a key has been sent and its sync
            // has not yet been confirmed. All eight keys exist even on a four-slot receiver.
            this.syncMap = new Dictionary<int, bool>
            {
                {0, false },
                {1, false },
                {2, false },
                {3, false },
                {4, false },
                {5, false },
                {6, false },
                {7, false },
            };

            ClickCancel = new RelayCommand((param) => this.ClickCancelFunction());
            // The command parameter is cast with as, so anything other than a Window reaches
            // Window_Loaded as null.
            WindowLoaded = new RelayCommand((param) => this.Window_Loaded(param as Window));

            Max = 32;
        }

        private readonly Dictionary<int, bool> syncMap;
        private CancellationTokenSource syncToken;

        /// <summary>
        /// Polls GetSync once per pass, with a 1 second timeout on COM connections and 3 seconds
        /// otherwise. Each pass updates IsSync for the pending slots, then stops when none remain
        /// or waits one second before the next pass. Exceptions are logged and the loop goes on.
        /// </summary>
        private async void SyncKeyTask()
        {
            // A fresh token for each loop start; doUpdateKey starts a new loop only when this
            // token is null or already cancelled.
            syncToken = new CancellationTokenSource(); // cancel sync loop only

            while (!syncToken.IsCancellationRequested)
            {
                try
                {
                    TimeSpan timeout;
                    switch (_currentReceiver.ConType)
                    {
                        case Model.SystemStatus.ConnectionType.Com:
                            timeout = TimeSpan.FromSeconds(1);
                            break;
                        default:
                            timeout = TimeSpan.FromSeconds(3);
                            break;
                    }

                    var cmd = new Command
                    {
                        Id = CommandType.GetSync,
                        Device = _currentReceiver.Id
                    };
                    // The request shares cts, so closing the window also cancels a poll in flight;
                    // the resulting exception is logged by the catch below.
                    var result = await ThreadingUtils.ExecuteAsync(cmd, _currentReceiver.Address, Context.ConnectionType, timeout, cts);
                    var txSync = (TxSyncModel)result.ToModel();

                    // The pending keys are copied to a list first because syncMap is written
                    // inside the loop, and changing a Dictionary while enumerating it throws.
                    var sync = syncMap.Where(e => e.Value == true).Select(e => e.Key).ToList();
                    foreach (var i in sync)
                    {
                        // Example: after slot 3's key is sent, index 2 is pending; if
                        // TxTourModeSync[2] is SyncOK, TourModes[2].IsSync becomes true and
                        // syncMap[2] false, otherwise index 2 stays pending for the next pass.
                        var mark = txSync.TxTourModeSync[i] == SyncStatus.SyncOK;
                        TourModes[i].IsSync = mark;
                        syncMap[i] = !mark;
                    }

                    // When nothing is pending, cancelling ends the while loop; the next key update
                    // then sees a cancelled token and starts a new loop.
                    if (syncMap.Where(e => e.Value == true).Select(e => e.Key).Count() == 0)
                    { // clean up
                        this.syncToken?.Cancel(); // don't dispose the token, other view models may still cancel it
                    }
                    else
                    {
                        await Task.Delay(1000);
                    }
                }
                catch (Exception ex)
                {
                    logger.Error(ex);
                }
            }
        }

        /// <summary>
        /// Runs once when the view reports the window loaded. Offline receivers skip all device
        /// reads. Cancellation is swallowed, any other error shows a message and closes the window,
        /// and IsInitiating is cleared on every path.
        /// </summary>
        private async void Window_Loaded(Window current)
        {
            _currentWindow = current;
            // Closing the window cancels both the requests of this view model and the sync polling
            // loop.
            current.Closing += (s, e) =>
            {
                cts?.Cancel();
                syncToken?.Cancel();
            };

            try
            {
                if (_currentReceiver.IsOnline)
                {
                    try
                    {
                        _firstLoad = true;
                        SynchronizeThread.Instance.Stop(); // stop sync thread so doesnt overwrite currentreceiver while waiting for response

                        // Load requests get 2 seconds on COM connections and 5 seconds on any
                        // other connection type.
                        TimeSpan timeout;
                        switch (_currentReceiver.ConType)
                        {
                            case Model.SystemStatus.ConnectionType.Com:
                                timeout = TimeSpan.FromSeconds(2);
                                break;
                            default:
                                timeout = TimeSpan.FromSeconds(5);
                                break;
                        }

                        var command = new Command()
                        {
                            Id = CommandType.GetTourMode,
                            Device = _currentReceiver.Id,
                            Slot = 0
                        };

                        var cmdResult = await ThreadingUtils.ExecuteAsync(command, _currentReceiver.Address, Context.ConnectionType, timeout, cts);
                        // One flag per zero-based slot index; the loop below reads as many flags
                        // as the receiver has slots.
                        var tourmodes = cmdResult.ToModel<List<bool>>();

                        for (int i = 0; i < _currentReceiver.Slots.Count; ++i)
                        {
                            // A false flag leaves IsEnable as it is, so this step can only switch
                            // an entry on.
                            if(tourmodes[i]) // ignore default
                            {
                                TourModes[i].IsEnable = true;
                            }

                            if (TourModes[i].IsEnable)
                            {
                                // The key is read only for enabled slots; SlotNumber is one-based,
                                // so SlotNumber 3 is requested as device slot 2.
                                var cmdResult2 = await ThreadingUtils.ExecuteAsync(
                                    new Command
                                    {
                                        Id = CommandType.GetAesKey,
                                        Device = _currentReceiver.Id,
                                        Slot = _currentReceiver.Slots[i].SlotNumber - 1
                                    },
                                    _currentReceiver.Address,
                                    Context.ConnectionType,
                                    timeout,
                                    cts);

                                var key3 = cmdResult2.ToModel<string>().Trim();
                                TourModes[i].Key = key3;
                            }
                        }

                    }
                    finally
                    {
                        // Runs even after an error or cancellation, so the synchronize thread is
                        // always restarted and saves are unblocked.
                        _firstLoad = false;
                        SynchronizeThread.Instance.Start();
                    }
                }
            }
            catch (OperationCanceledException)
            {
                //ignore
            }
            catch (Exception ex)
            {
                // Any failure other than cancellation is reported with the exception message, and
                // the settings window is closed.
                MessageDialog.Show("COMMONP_EXCEPTION", "DEVICE_CONNECT_ERROR", MessageBoxButton.OK, MessageBoxImage.Hand, current, ex.Message);
                current.Close();
            }
            finally
            {
                // Cleared whether loading succeeded, failed, was cancelled or was skipped because
                // the receiver is offline.
                IsInitiating = false;
            }
        }

        /// <summary>
        /// Queues the full enable list, one 1 or 0 per entry in slot order, under slot 0; for
        /// example, entries on, off, on, off become 1, 0, 1, 0. It then treats obj as a one-based
        /// slot number and reads that slot's key: obj 3 requests device slot 2 and stores the
        /// result in TourModes[2].Key.
        /// </summary>
        private async void doSaveRedundancy(object obj)
        {
            if (_firstLoad)
                return;
            var tourModes = new List<int>();
            foreach (var item in TourModes)
                tourModes.Add(item.IsEnable ? 1 : 0);

            var command = new Command
            {
                Id = CommandType.SetTourMode,
                Device = _currentReceiver.Id,
                Slot = 0
            }.ToCommand(tourModes);
            // The write is only queued, and the key read below does not wait for it to be sent.
            BackgroundWriteThread.Instance.Queue(new ThreadingData { ConAddress = _currentReceiver.Address, Command = command });

            try
            {
                // The cast sits inside the try, so a parameter that is not an int is logged rather
                // than thrown.
                int slotNum = (int)obj;

                var cmdResult2 = await ThreadingUtils.ExecuteAsync(
                    new Command
                    {
                        Id = CommandType.GetAesKey,
                        Device = _currentReceiver.Id,
                        Slot = slotNum - 1
                    },
                    _currentReceiver.Address,
                    Context.ConnectionType,
                    TimeSpan.FromSeconds(5),
                    cts);

                var key3 = cmdResult2.ToModel<string>().Trim();
                TourModes[slotNum - 1].Key = key3;
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        private bool canSaveRedundancy(object obj)
        {
            // Saving is allowed whenever the link is in any state other than Offline.
            return _currentReceiver.SystemStatus.CommLink != Model.SystemStatus.CommLink.Offline;
        }

        /// <summary>
        /// It will return back to settingsmenuvm to display other menu item
        /// </summary>
        private void ClickCancelFunction()
        {
            //setting focus on the parent window
            if (CurrentReceiver.Mode == ReceiverMode.Renlato)
            {
                // Focus goes to the first open RenlatoWindow or WS800Window, depending on the
                // receiver's mode; one of the matching kind must be open.
                System.Windows.Application.Current.Windows.OfType<RenlatoWindow>().First().Activate();
            }
            else
            {
                System.Windows.Application.Current.Windows.OfType<WS800Window>().First().Activate();
            }

            // cts is cancelled only when a closing listener is attached; without one the window
            // stays open and requests continue.
            if (ClosingRequest != null)
            {
                cts?.Cancel();
                ClosingRequest(this, EventArgs.Empty);
            }
        }

        public ICommand ClickSaveTourMode
        {
            get
            {
                // The command is created on first access and reused afterwards, unless a setter
                // replaces it.
                if (_clickSaveTourMode == null)
                {
                    _clickSaveTourMode = new RelayCommand(doSaveRedundancy, canSaveRedundancy);
                }

                return _clickSaveTourMode;
            }

            set { _clickSaveTourMode = value; }
        }

        public ICommand ClickUpdateKey
        {
            get
            {
                if (_clickUpdateKey == null)
                {
                    _clickUpdateKey = new RelayCommand(doUpdateKey, canDoUpdateKey);
                }

                return _clickUpdateKey;
            }

            set { _clickUpdateKey = value; }
        }

        /// <summary>
        /// Expects a TourModeModelVO as its parameter. An empty key shows an error and sends
        /// nothing. Otherwise the slot is marked as syncing and as pending in syncMap, a poll loop
        /// is started when none is running, and SetAesKey is queued for the zero-based slot. For
        /// example, Slot 2 marks syncMap[1] and writes device slot 1.
        /// </summary>
        private void doUpdateKey(object obj)
        {
            var tourmode = obj as TourModeModelVO;
            if (string.IsNullOrEmpty(tourmode.Key))
            {
                MessageDialog.ShowError("NOTIFICATION",
                        "TOURMODE_INVALIDKEY_NOTIFICATION",
                        _currentWindow,
                        MessageBoxButton.OK,
                        MessageBoxImage.Hand);
            }
            else
            {
                MessageDialog.ShowInfo("NOTIFICATION", "TOURMODE_NOTIFICATION", _currentWindow, MessageBoxButton.OK, null);

                tourmode.OnSync = true;
                tourmode.IsSync = false;
                syncMap[tourmode.Slot - 1] = true;

                // The loop is started only when no loop is running, so repeated updates share one
                // poller.
                if (syncToken == null || syncToken.IsCancellationRequested)
                {
                    Task.Run(SyncKeyTask);
                }

                var command = new Command
                {
                    Id = CommandType.SetAesKey,
                    Device = _currentReceiver.Id,
                    Slot = tourmode.Slot - 1
                }.ToCommand(tourmode.Key);
                BackgroundWriteThread.Instance.Queue(new ThreadingData { ConAddress = _currentReceiver.Address, Command = command });
                // Further sends stay blocked until KeyChangedCommand marks the entry updatable
                // again.
                tourmode.Updatable = false;
            }
        }

        private bool canDoUpdateKey(object obj)
        {
            // Key updates are never disabled; doUpdateKey checks the key itself.
            return true;
        }

        public ICommand KeyChangedCommand
        {
            get
            {
                // Built anew on each get; any edit to a key re-enables sending it by setting
                // Updatable back to true.
                return new RelayCommand((param) =>
                {
                    var vo = (param as TourModeModelVO);
                    vo.Updatable = true;
                });
            }
        }
    }
}
