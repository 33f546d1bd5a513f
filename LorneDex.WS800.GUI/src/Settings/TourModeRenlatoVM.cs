/*
 * Lets the user view and change the tour-mode state and AES key of a receiver's two slots.
 * WindowLoaded reads both slot states with GetTourMode and then reads the key of each enabled slot
 * into the two rows of TourModes. Saving queues a SetTourMode write that carries both states, then
 * reads back the clicked slot's key. Key updates queue a SetAESKey write, and editing a key
 * re-enables its update button. A cancellation source created by WindowLoaded is shared with later
 * reads and is cancelled when the window closes.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

using LorneDex.WS800.Common.MVVM;
using LorneDex.WS800.Model;
using LorneDex.WS800.Model.Command;
using LorneDex.WS800.Model.Threading;
using LorneDex.WS800.Repository.Command;
using LorneDex.WS800.Repository.Command.Extension;
using LorneDex.WS800.Repository.Threading;
using LorneDex.WS800.GUI.Utilities;
using LorneDex.WS800.GUI.View.Help;

namespace LorneDex.WS800.GUI.ViewModel.Settings
{
    /// <summary>
    /// Tour mode and AES keys for two slots, numbered 1 and 2 in the UI and 0 and 1 in commands.
    /// </summary>
    public class TourModeRenlatoVM : ViewModelBase
    {
        /// <summary>
        /// Supplies the address, connection type and device id used by every command this view
        /// model sends.
        /// </summary>
        protected Receiver _currentReceiver;
        private readonly Window _currentWindow;
        /// <summary>
        /// Load and save failures are written here instead of being shown to the user.
        /// </summary>
        private static readonly ILog logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Read once through Help.GetUIString when the instance is created; the setter replaces it
        /// and notifies the view.
        /// </summary>
        private string _help = Help.GetUIString("TOURMODE_SETTINGS_DESCRIPTTION3");
        /// <summary>
        /// True only while WindowLoaded is reading; its finally block resets it.
        /// </summary>
        private bool _isInitiating;
        /// <summary>
        /// 16 matches the 16-byte key body that SetAESKey builds.
        /// </summary>
        private int _maxLength = 16;
        /// <summary>
        /// Null until WindowLoaded first runs, so a close before loading cancels nothing because of
        /// the null-conditional call.
        /// </summary>
        private CancellationTokenSource _cts;
        /// <summary>
        /// Private twin of IsInitiating that ClickSaveTourMode checks to ignore clicks during
        /// loading.
        /// </summary>
        private bool _firstLoad;

        public string HelpDecription
        {
            get { return _help; }
            set
            {
                _help = value;
                OnPropertyChanged("HelpDecription");
            }
        }

        public bool IsInitiating
        {
            set
            {
                _isInitiating = value;
                OnPropertyChanged("IsInitiating");
            }
            get
            {
                return _isInitiating;
            }
        }

        public int Max
        {
            set
            {
                _maxLength = value;
                OnPropertyChanged("Max");
            }
            get
            {
                return _maxLength;
            }
        }

        /// <summary>
        /// LoadTourMode is virtual and runs inside this constructor, so an override executes before
        /// any derived constructor body.
        /// </summary>
        public TourModeRenlatoVM(Receiver current, Window window)
        {
            _currentReceiver = current;
            _currentWindow = window;
            // Closing the window cancels any read still pending from loading or saving.
            _currentWindow.Closed += (o, e) =>
            {
                _cts?.Cancel();
            };
            LoadTourMode();
            // Raises the change notification for Max after the rows are built; the field already
            // defaults to 16.
            Max = 16;
        }

        /// <summary>
        /// The setter raises no change notification, so the rows must exist before the view binds,
        /// as the constructor ensures.
        /// </summary>
        public ObservableCollection<TourModeModelRenlatoVO> TourModes { get; set; }

        protected virtual void LoadTourMode()
        {
            // Index 0 holds Slot 1 and index 1 holds Slot 2; later code relies on index equal to
            // Slot minus 1.
            TourModes = new ObservableCollection<TourModeModelRenlatoVO>
            {
                new TourModeModelRenlatoVO() { Slot = 1 },
                new TourModeModelRenlatoVO() { Slot = 2 }
            };
        }

        public ICommand WindowLoaded
        {
            get
            {
                return new RelayCommand(async _ =>
                {
                    try
                    {
                        IsInitiating = true;
                        _firstLoad = true;
                        // Each load gets a fresh source; the Closed handler cancels whichever one
                        // the field holds at that moment.
                        _cts = new CancellationTokenSource();
                        // Serial connections wait 2 s per request, other connection types 5 s.
                        var timeout = _currentReceiver.ConType == Model.SystemStatus.ConnectionType.Com ? TimeSpan.FromSeconds(2) : TimeSpan.FromSeconds(5);
                        // The reply is cast to List<bool>, so a reply of any other type throws and
                        // ends in the catch below.
                        var tourModeData = (List<bool>)(await ThreadingUtils.ExecuteAsync(new Command { Id = RenlatoCommandType.GetTourMode }, _currentReceiver.Address,
                        _currentReceiver.ConType, timeout, _cts, null, 10)).ToModel();
                        // States are applied and keys read only after the state reply has arrived.
                        await TourModeTypeReceiver(tourModeData, _cts, timeout);
                    }
                    catch (Exception e)
                    {
                        // Any failure is only logged; rows keep whatever values were set before
                        // it.
                        logger.Error(e);
                    }
                    finally
                    {
                        // Cleared even after a failure, so saving is possible after a load that
                        // failed.
                        _firstLoad = false;
                        IsInitiating = false;
                    }
                });
            }
        }

        /// <summary>
        /// The _cts parameter hides the field; WindowLoaded passes the same object, so closing the
        /// window still cancels these reads.
        /// </summary>
        protected virtual async Task TourModeTypeReceiver(List<bool> tourModeData, CancellationTokenSource _cts, TimeSpan timeout)
        {
            // The reply must hold at least two entries; index 0 is slot 1 and index 1 is slot 2.
            TourModes[0].IsEnable = tourModeData[0];
            TourModes[1].IsEnable = tourModeData[1];
            if (TourModes[0].IsEnable)
            {
                // Keys are read only for enabled slots. A failure here is caught in WindowLoaded,
                // which leaves later slots unread.
                string key = (string)(await ThreadingUtils.ExecuteAsync(new Command { Id = RenlatoCommandType.GetAESKey, Slot = 0 }, _currentReceiver.Address,
                    _currentReceiver.ConType, timeout, _cts, null, 10)).ToModel();
                // Trim strips leading and trailing whitespace from the reply; a null reply would
                // throw here and end in WindowLoaded's catch.
                TourModes[0].Key = key.Trim();
            }

            // Checked separately from slot 1, so slot 2's key is read even when slot 1 is
            // disabled.
            if (TourModes[1].IsEnable)
            {
                string key = (string)(await ThreadingUtils.ExecuteAsync(new Command { Id = RenlatoCommandType.GetAESKey, Slot = 1 }, _currentReceiver.Address,
                    _currentReceiver.ConType, timeout, _cts, null, 10)).ToModel();
                TourModes[1].Key = key.Trim();
            }
        }

        public ICommand ClickCancel
        {
            get
            {
                return new RelayCommand(_ =>
                {
                    // Closing raises Closed, which cancels any pending read through _cts.
                    _currentWindow?.Close();
                });
            }
        }

        public ICommand ClickSaveTourMode
        {
            get
            {
                return new RelayCommand(async slot =>
                {
                    // Clicks are ignored while the window is loading values, so a save cannot fire
                    // before the receiver's state is known.
                    if (_firstLoad) return;
                    var tourModes = new List<int>();
                    // The list is filled by the virtual SaveTourModeData, so a subclass can change
                    // the payload.
                    SaveTourModeData(tourModes);

                    var tourModeCmd = new Command
                    {
                        Id = RenlatoCommandType.SetTourMode,
                        Device = _currentReceiver.Id,
                        Slot = 0
                    }.ToCommand(tourModes);

                    // Queue returns without waiting for the write; the key read below is started
                    // separately from it.
                    BackgroundWriteThread.Instance.Queue(_currentReceiver.Address, tourModeCmd);

                    try
                    {
                        // The parameter is the 1-based slot number and must be 1 or 2. The
                        // SetTourMode command above always carries both slots' states; only the
                        // clicked slot's key is read back.
                        var slotNum = (int)slot;
                        // For example, slot 2 selects index 1 and sends GetAESKey with Slot 1. A
                        // parameter that is not an int throws on the cast and is logged below.
                        if (TourModes[slotNum - 1].IsEnable)
                        {
                            // A fixed 5 s timeout is used here, whatever the connection type,
                            // unlike the 2 s that WindowLoaded uses for serial.
                            string key = (string)(await ThreadingUtils.ExecuteAsync(new Command
                            {
                                Id = RenlatoCommandType.GetAESKey,
                                Device = _currentReceiver.Id,
                                Slot = slotNum - 1
                            }, _currentReceiver.Address,
                            _currentReceiver.ConType, TimeSpan.FromSeconds(5), _cts, null, 10)).ToModel();
                            TourModes[slotNum - 1].Key = key.Trim();
                        }
                    }
                    catch (Exception e)
                    {
                        // Only the read-back is covered; the SetTourMode write is already queued,
                        // so the receiver may change even when this read fails.
                        logger.Error(e);
                    }
                });
            }
        }

        /// <summary>
        /// Order matters: slot 1's state first, then slot 2's; 1 means enabled, 0 disabled.
        /// </summary>
        protected virtual void SaveTourModeData(List<int> tourModes)
        {
            // For example, slot 1 enabled and slot 2 disabled give the list [1, 0].
            tourModes.Add(TourModes[0].IsEnable ? 1 : 0);
            tourModes.Add(TourModes[1].IsEnable ? 1 : 0);
        }

        public ICommand ClickUpdateKey
        {
            get
            {
                return new RelayCommand(model =>
                {
                    var channelKey = model as TourModeModelRenlatoVO;
                    // Empty keys are rejected before anything is queued; length is not checked
                    // here.
                    if (string.IsNullOrEmpty(channelKey.Key))
                    {
                        MessageDialog.ShowError("NOTIFICATION",
                        "TOURMODE_INVALIDKEY_NOTIFICATION", _currentWindow,
                        MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }


                    // The row's 1-based Slot is turned into the command slot, so row 2 writes slot
                    // 1; ToCommand builds the body from the key string.
                    var setKeyCmd = new Command
                    {
                        Id = RenlatoCommandType.SetAESKey,
                        Slot = channelKey.Slot - 1
                    }.ToCommand(channelKey.Key);

                    // Unlike SetTourMode, this command sets no Device id and is queued through the
                    // ThreadingData overload.
                    BackgroundWriteThread.Instance.Queue(new ThreadingData
                    {
                        ConAddress = _currentReceiver.Address,
                        Command = setKeyCmd
                    });
                    // The update button stays disabled until KeyChangedCommand sets this again on
                    // the next edit.
                    channelKey.Updatable = false;
                });
            }
        }

        public ICommand KeyChangedCommand
        {
            get
            {
                return new RelayCommand(param =>
                {
                    var key = param as TourModeModelRenlatoVO;
                    // Runs on each key edit and turns the row's update button back on.
                    key.Updatable = true;
                });
            }
        }

        /// <summary>
        /// Builds a 16-byte body: the ASCII bytes of the key, then 0x10 in every remaining byte.
        /// For example, "abc" gives 3 key bytes followed by 13 bytes of 0x10. Bytes past 16 are
        /// dropped, and ASCII encoding turns non-ASCII characters into '?'.
        /// </summary>
        void SetAESKey(string key)
        {
            var cmd = new Command
            {
                Id = RenlatoCommandType.SetAESKey,
                Slot = 0
            };
            var encryption = System.Text.Encoding.ASCII.GetBytes(key);
            byte[] body = new byte[16];
            // A 16-character key fills all 16 bytes, leaving no 0x10 bytes.
            for (int i = 0; i < 16; i++)
            {
                if (i < encryption.Length)
                {
                    body[i] = encryption[i];
                }
                else
                {
                    body[i] = 0x10;
                }

            }
            cmd.Body = body;
        }

        /// <summary>
        /// One row per slot; Slot holds the 1-based number.
        /// </summary>
        public class TourModeModelRenlatoVO : ViewModelBase
        {
            /// <summary>
            /// Set from the GetTourMode reply and read by SaveTourModeData when the states are
            /// saved.
            /// </summary>
            private bool _isEnable;
            private int _slot;
            private string _key;
            private bool _isSync;
            /// <summary>
            /// Starts true, so each row's update button is enabled before the first edit.
            /// </summary>
            private bool _updatable = true;
            private bool _onSync;

            public TourModeModelRenlatoVO()
            {
            }
            /// <summary>
            /// Sets the field directly, so no Slot change notification is raised.
            /// </summary>
            public TourModeModelRenlatoVO(int i)
            {
                _slot = i;
            }

            public bool IsEnable
            {
                set
                {
                    _isEnable = value;
                    OnPropertyChanged("IsEnable");
                }
                get
                {
                    return _isEnable;
                }
            }

            public int Slot
            {
                set
                {
                    _slot = value;
                    OnPropertyChanged("Slot");
                }
                get
                {
                    return _slot;
                }
            }

            /// <summary>
            /// The setter does not check the value; ClickUpdateKey rejects null or empty keys
            /// before sending.
            /// </summary>
            public string Key
            {
                set
                {
                    _key = value;
                    OnPropertyChanged("Key");
                }
                get
                {
                    return _key;
                }
            }

            public bool IsSync
            {
                set
                {
                    _isSync = value;
                    OnPropertyChanged("IsSync");
                }
                get
                {
                    return _isSync;
                }
            }

            public bool OnSync
            {
                set
                {
                    _onSync = value;
                    OnPropertyChanged("OnSync");
                }
                get
                {
                    return _onSync;
                }
            }

            /// <summary>
            /// Cleared by ClickUpdateKey after a key is queued and set again by KeyChangedCommand.
            /// </summary>
            public bool Updatable
            {
                set
                {
                    _updatable = value;
                    OnPropertyChanged("Updatable");
                }
                get
                {
                    return _updatable;
                }
            }
        }
    }
}
