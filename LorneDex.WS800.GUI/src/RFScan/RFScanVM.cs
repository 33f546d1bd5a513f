/*
 * Runs an RF spectrum scan page. It builds one RFDataModel per channel from ChannelFrequencyTable
 * and scans them in one of two ways: channel by channel for WS800 receivers, or all channels in
 * one poll for Renlato and Dialog10. Raw receiver readings are converted to 0–100 graph values.
 * While a scan runs, StartScan stops the shared synchronize and background-write threads and
 * disables the receiver's slots, then restores both when its loop ends; StopScan, WindowClosed and
 * the scan's cleanup coordinate through _cts and _stopSent. Per-group totals kept in _totalRssi
 * drive UpdateTableOrder, which keeps MarkerStates sorted from lowest to highest summed level.
 * Results are saved to and recalled from XML .scnx files through RFSaveModel, and WindowLoaded
 * must run first because it supplies the window used as owner for dialogs, printing and closing.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml.Serialization;
using LorneDex.WS800.Common;
using LorneDex.WS800.Common.MVVM;
using LorneDex.WS800.Common.Printer;
using LorneDex.WS800.GUI.Utilities;
using LorneDex.WS800.GUI.View.Help;
using LorneDex.WS800.Model;
using LorneDex.WS800.Model.Command;
using LorneDex.WS800.Model.RF;
using LorneDex.WS800.Model.Slot;
using LorneDex.WS800.Model.SystemStatus;
using LorneDex.WS800.Repository;
using LorneDex.WS800.Repository.Command.Extension;
using LorneDex.WS800.Repository.Connection;
using LorneDex.WS800.Repository.Threading;
using Microsoft.Win32;

namespace LorneDex.WS800.GUI.ViewModel.RFScan
{
    /// <summary>
    /// ViewModel class for RF Scan page.
    /// </summary>
    public class RFScanVM : ViewModelBase
    {
        /// <summary>
        /// WHen a xml file is loaded for recalling, this class will be used to serialize.
        /// Besides saving the status of the spectrum diagram, also saves the RXVersion in case of
        /// loading the wrong version of file.
        /// </summary>
        [Serializable]
        public class RFSaveModel
        {
            /// <summary>
            /// The version of the Receiver, for checking before recalling.
            /// </summary>
            public string Version { get; set; }
            /// <summary>
            /// The save state of all channel data.
            /// </summary>
            public ObservableCollection<RFDataModel> RFData { get; set; }

            /// <summary>
            /// The time when this file was saved.
            /// </summary>
            public string Date { get; set; }

            /// <summary>
            /// The version of PCB
            /// </summary>
            public double PCBVer { get; set; }

            /// <summary>
            /// The version of Rf flash
            /// </summary>
            public double RFCardVer { get; set; }

            /// <summary>
            /// The version of the scan band
            /// </summary>
            public int ScanBand { get; set; }

            /// <summary>
            /// The version of RF card
            /// </summary>
            public double CardVer { get; set; }

            /// <summary>
            /// Marker numbers in the order MarkerStates had when saved. Its count, 8 or 16
            /// depending on the first slot's channel mode, is what RecallScan compares against the
            /// live MarkerStates before anything is loaded.
            /// </summary>
            public List<int> ChannelOrder { get; set; }
        }
        /// <summary>
        /// One row of the marker table: a channel group identified by Number, its on/off State, the
        /// fill Color shown when it is on, and a running TotalRssi used for ranking. Number must be
        /// assigned before the instance is used, because its setter derives BColor and Freqs.
        /// </summary>
        public class ColorState : ModelBase
        {
            private Brush _color;

            /// <summary>
            /// Fill brush that MarkerCmd switches between the group colour and a transparent brush
            /// as State toggles; BColor holds the group colour whatever State is.
            /// </summary>
            public Brush Color
            {
                get { return _color; }
                set { _color = value; OnPropertyChanged(); }
            }
            private bool _state;

            /// <summary>
            /// Whether the group's channels are marked on the spectrum; UpdateSpectrum copies this
            /// value into each matching RFDataModel.Marker.
            /// </summary>
            public bool State
            {
                get { return _state; }
                set { _state = value; OnPropertyChanged(); }
            }

            private int _num;

            public int Number
            {
                get { return _num; }
                // Setting Number recomputes BColor and Freqs from RenlatoRFReferences, so the
                // number must be a valid index into ChannelColors and a value present in
                // GetTable().
                set
                {
                    _num = value;
                    OnPropertyChanged();

                    // The colour string is parsed by BrushConverter on every set, and an
                    // unparsable entry throws from this setter.
                    BColor = (Brush)new BrushConverter().ConvertFromString(RenlatoRFReferences.ChannelColors[_num]);
                    // Freqs lists every table key mapped to this Number, shifted by 2400; key 12
                    // becomes 2412, which maps back to RFChannelData[12]. UpdateTableOrder reads
                    // Freqs[0] through Freqs[3], so each group needs at least four keys.
                    Freqs = RenlatoRFReferences.GetTable().Where(v => v.Value == Number).Select(v => v.Key + 2400)
                        .ToList();
                }
            }

            private Brush _bColor;

            public Brush BColor
            {
                get { return _bColor; }
                set { _bColor = value; OnPropertyChanged(); }
            }

            private double _totalRssi;

            /// <summary>
            /// Sum of this group's last MaxEntry (or fewer) per-poll samples. It is set by
            /// UpdateTableOrder and used as the sort key for MarkerStates.
            /// </summary>
            public double TotalRssi
            {
                get => _totalRssi;
                set { _totalRssi = value; OnPropertyChanged(); }
            }

            public List<int> Freqs { get; set; }

            public override string ToString()
            {
                // Number and TotalRssi joined by a colon: group 3 with a total of 412.5 gives
                // "3:412.5", with the decimal separator taken from the current culture.
                return Number + ":" + TotalRssi;
            }

        }

        #region Private Variables

        /// <summary>
        /// 1-based slot number chosen for per-channel scans; StartScan subtracts one to form the
        /// command slot.
        /// </summary>
        private int _scanSlot;
        /// <summary>
        /// Backing values for RfMin and RfMax. StartScan and ClearScan reset them to 255 and 0 so
        /// the first reading replaces both.
        /// </summary>
        private int _rfMin;
        private int _rfMax;
        private string _recallText;
        private string _shiftStatus;

        /// <summary>
        /// _from and _to are positions in _toChannelRange marking the first and last channel of the
        /// per-channel scan range; FromChannel and ToChannel read and write them.
        /// </summary>
        public int _from;
        public int _to;
        private RFDataModel _selectedChannel;
        private bool _isScanning;
        private bool _overload;
        private string chanList;
        /// <summary>
        /// Active channel names taken from ChannelFrequencyTable.ActiveChannel. Its positions are
        /// the channel indices used by _from, _to and OverloadChannels.
        /// </summary>
        public List<string> _toChannelRange;
        private string _rxName;
        /// <summary>
        /// Replaced at each StartScan and cancelled by StopScan and WindowClosed; it is also passed
        /// to every online command call made during the scan.
        /// </summary>
        private CancellationTokenSource _cts;
        /// <summary>
        /// Set from the WindowLoaded parameter and used as owner for dialogs, printing and closing;
        /// it is null until WindowLoaded has run.
        /// </summary>
        private Window _currentWindow;
        private readonly Receiver _receiver;
        /// <summary>
        /// Random source used only by the offline simulations.
        /// </summary>
        private readonly Random rd;
        private bool _isOfflineMode;
        /// <summary>
        /// The PCB, flash, card and band values are captured once in the constructor, passed to the
        /// WS800 conversion, and written into saved files.
        /// </summary>
        private readonly double _pcbVer;
        private readonly double _rfFlashVer;
        private readonly int _scanBand;
        private readonly double _cardVer;
        /// <summary>
        /// While true, the FromChannel and ToChannel setters ignore writes, so _from and _to stay
        /// put while WindowLoaded rebuilds the channel list.
        /// </summary>
        private bool _inloading;
        /// <summary>
        /// Cleared before each Renlato or Dialog10 poll and set once StopScan has been written, or
        /// once that write has failed. WindowClosed and the restart code after the scan poll it
        /// before restarting the Renlato synchronize thread.
        /// </summary>
        private bool _stopSent = false;
        private int _duration;

        /// <summary>
        /// One history list per marker group, indexed by Number - 1. Each holds up to MaxEntry
        /// recent four-channel sums and is emptied when a scan ends.
        /// </summary>
        private readonly List<List<double>> _totalRssi;
        /// <summary>
        /// Caps each history at 60 entries. It is also the exclusive upper bound of the random
        /// amount subtracted in the Renlato and Dialog10 simulations.
        /// </summary>
        private const int MaxEntry = 60;

        private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Shared transparent brush for markers that are switched off.
        /// </summary>
        private static readonly Brush _transparent = new SolidColorBrush(Colors.Transparent);

        #endregion

        #region Public Properties

        public string RecallText
        {
            get => _recallText;
            set
            {
                _recallText = value;
                OnPropertyChanged();
            }
        }

        public string ShiftStatus
        {
            get => _shiftStatus;
            set
            {
                _shiftStatus = value;
                OnPropertyChanged();
            }
        }
        public int ScanSlot
        {
            get => _scanSlot;
            set
            {
                _scanSlot = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Reading returns the name at _from and throws if the list is empty. Writing a name sets
        /// _from to that name's position, or to 0 when the name is not in the list, then refreshes
        /// ToChannelRange so the To choices start at the new position.
        /// </summary>
        public string FromChannel
        {
            get => _toChannelRange[_from];
            set
            {
                if (_inloading)
                {
                    return;
                }
                var pos = _toChannelRange.IndexOf(value);
                _from = pos == -1 ? 0 : pos;
                OnPropertyChanged();
                OnPropertyChanged(nameof(ToChannelRange));
            }
        }

        /// <summary>
        /// Mirrors FromChannel for _to, falling back to index 31 when the name is not found, and
        /// refreshes FromChannelRange.
        /// </summary>
        public string ToChannel
        {
            get => _toChannelRange[_to];
            set
            {
                if (_inloading)
                {
                    return;
                }
                var pos = _toChannelRange.IndexOf(value);
                _to = pos == -1 ? 31 : pos;
                OnPropertyChanged();
                OnPropertyChanged(nameof(FromChannelRange));
            }
        }

        /// <summary>
        /// Setting a channel marks it IsSelected but does not clear the previous selection;
        /// PopularChannelInfo clears all flags before assigning. A null value throws at the
        /// IsSelected line.
        /// </summary>
        public RFDataModel SelectedChannel
        {
            get => _selectedChannel;
            set
            {
                _selectedChannel = value;
                _selectedChannel.IsSelected = true;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Write-only replacement of the option list. It raises no change notification and leaves
        /// _from and _to unchanged, so both must still fall within the new list.
        /// </summary>
        public List<string> ChannelRange
        {
            set => _toChannelRange = value;
        }

        /// <summary>
        /// From choices are positions up to _to and To choices are positions from _from, so From
        /// cannot be picked after To. With 32 names, _from = 5 and _to = 20, From offers indices
        /// 0–20 and To offers 5–31.
        /// </summary>
        public IEnumerable<string> FromChannelRange => _toChannelRange.Where(range => _toChannelRange.IndexOf(range) <= _to);
        public IEnumerable<string> ToChannelRange => _toChannelRange.Where(range => _toChannelRange.IndexOf(range) >= _from);

        /// <summary>
        /// Set once in the constructor to the last index of the channel list.
        /// </summary>
        public int RangeLastIndex { get; set; }

        public string ReceiverName
        {
            get => _rxName;
            set
            {
                _rxName = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// One model per channel, indexed by channel number; the scan, recall and highlight code
        /// all address it by that index.
        /// </summary>
        public ObservableCollection<RFDataModel> RFChannelData { get; set; } = new ObservableCollection<RFDataModel>();
        /// <summary>
        /// 1-based slot numbers for the slot picker, one per receiver slot.
        /// </summary>
        public List<int> Slots { get; set; } = new List<int>();
        /// <summary>
        /// Value in milliseconds. Each Renlato or Dialog10 online pass waits half of it before the
        /// poll and half after, and each offline simulation waits all of it.
        /// </summary>
        public int RenlatoInterval { get; private set; } = 3000;

        public bool IsScanning
        {
            get => _isScanning;
            set
            {
                _isScanning = value;
                OnPropertyChanged();
            }
        }

        public bool Overload
        {
            get => _overload;
            set
            {
                _overload = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Channel indices (positions in _toChannelRange) flagged as overloaded. The SortedSet
        /// keeps ChanList in ascending order and ignores an index added twice.
        /// </summary>
        public SortedSet<int> OverloadChannels { get; set; } = new SortedSet<int>();

        /// <summary>
        /// Names of the OverloadChannels entries separated by commas, rebuilt wherever the set
        /// changes.
        /// </summary>
        public string ChanList
        {
            get => chanList;
            set
            {
                chanList = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Internal record of all channel names.
        /// </summary>
        private readonly Dictionary<int, string> _channelNames = new Dictionary<int, string>();
        /// <summary>
        /// Scratch model reused by OfflineScan to hold random raw values before they are converted.
        /// </summary>
        private readonly RFDataModel rfDataExample = new RFDataModel();

        /// <summary>
        /// This simulation data for RF signal is a  a MATLAB generated data, simulating the RF of a 
        /// normal wireless frequency.
        /// </summary>
        private readonly List<double> _simulateData = new List<double> {
            20, 20, 25, 10, 15, 30, 35, 40, 44, 45, 50, 55, 65, 77, 86,
            89, 89, 60, 71, 59, 50, 49, 55, 45, 40, 30, 20, 0, 3, 6, 4, 10, 12, 14, 15, 0, 20,
            5, 15, 0, 0, 6, 8, 7, 15, 0, 0, 10, 15, 0,
            30, 25, 26, 38, 40, 40, 45, 46, 48, 50, 56, 57, 59, 60, 65, 68, 65, 62, 60, 55, 50,
            49, 55, 45, 40, 30, 20, 0, 3, 6, 4, 7, 10};

        public List<int> TimerList { get; set; } = new List<int> { 1, 5, 15, 30, 60, 120, 300, 600, 1800 };

        #endregion


        /// <summary>
        /// Builds the channel table and per-channel models, groups slot names by channel, selects
        /// the full range and the first slot, and sizes the marker table from the first slot's
        /// channel mode. The receiver must have at least one slot, because Slots[0] is read
        /// unconditionally.
        /// </summary>
        public RFScanVM(Receiver receiver, bool isOnlineMode)
        {
            // The third argument is true only for Renlato and Dialog10. The table built here
            // supplies the ActiveChannel and ChannelList values used below.
            ChannelFrequencyTable.Init((int)receiver.ChannelCount, receiver.PLLMode,
                receiver.Mode == ReceiverMode.Renlato || receiver.Mode == ReceiverMode.Dialog10);
            IsOfflineMode = !isOnlineMode;

            _toChannelRange = ChannelFrequencyTable.ActiveChannel;

            _receiver = receiver;
            // _rfFlashVer stays 0 when there are no RX cards or the firmware string does not parse
            // as a double. On a PCB of version 0.4 or later, 0 selects the first table of the
            // newer-PCB branch of the WS800 conversion.
            if (_receiver.RXCards?.Count > 0)
                double.TryParse(_receiver.RXCards[0].FrFirmwareVersion, out _rfFlashVer);
            _pcbVer = _receiver.PCBVersion;
            // _cardVer takes the same parsed value as _rfFlashVer.
            _cardVer = _rfFlashVer;
            _scanBand = GetScanBand(_receiver.Model);

            rd = new Random();

            ReceiverName = _receiver.Name.Trim();

            // Renlato and Dialog10 always use 83 channels, index i standing for 2400 + i MHz.
            // Other modes use the receiver's channel count.
            int iMax = receiver.Mode == ReceiverMode.Renlato || receiver.Mode == ReceiverMode.Dialog10
                ? 83
                : (int)_receiver.ChannelCount;
            for (int i = 0; i < iMax; i++)
            {
                // Every channel starts as Interference with zero levels until a scan or a recall
                // fills it.
                RFChannelData.Add(new RFDataModel
                {
                    ChannelNumber = i,
                    Frequency = ChannelFrequencyTable.ChannelList[i].Frequency,
                    StateA = SignalState.Interference,
                    StateB = SignalState.Interference,
                    AGCA = 0,
                    AGCB = 0
                });
            }

            // Slot numbers are 1-based while receiver.Slots is 0-based. Slots sharing an RF
            // channel have their names joined, so slots named "A" and "B" on channel 5 give
            // _channelNames[5] = "A, B".
            for (int i = 1; i <= receiver.Slots.Count; i++)
            {
                Slots.Add(i);
                var chanNum = receiver.Slots[i - 1].RfChannel.ChannelNumber;
                var name = receiver.Slots[i - 1].Name;
                if (_channelNames.ContainsKey(chanNum))
                {
                    _channelNames[chanNum] = _channelNames[chanNum] + ", " + name;
                }
                else
                {
                    _channelNames.Add(chanNum, name);
                }
            }

            // From and To start at the ends of the list; _inloading is false here, so both setters
            // take effect.
            if (_toChannelRange.Count > 0)
            {
                FromChannel = _toChannelRange[0];
                ToChannel = _toChannelRange[_toChannelRange.Count - 1];

                SelectedChannel = RFChannelData[0];
            }

            if (Slots.Count > 0) ScanSlot = Slots[0];

            RangeLastIndex = _toChannelRange.Count - 1;

            // The first slot's channel mode sets the marker layout: Narrow uses 16 groups and any
            // other mode 8. _totalRssi gets one history list per group, so Number - 1 always
            // indexes it.
            if (_receiver.Slots[0].ChannelMode == RenlatoChannelMode.Narrow)
            {
                _totalRssi = new List<List<double>>()
                {
                    new List<double>(), new List<double>(), new List<double>(), new List<double>(),
                    new List<double>(), new List<double>(), new List<double>(), new List<double>(),
                    new List<double>(), new List<double>(), new List<double>(), new List<double>(),
                    new List<double>(), new List<double>(), new List<double>(), new List<double>()
                };
                MarkerStates = new ObservableCollection<ColorState>
                {
                    new ColorState
                    {
                        Number = 1,
                        Color = _transparent
                    },
                    new ColorState
                    {
                        Number = 2,
                        Color = _transparent
                    },
                    new ColorState
                    {
                        Number = 3,
                        Color = _transparent
                    },
                    new ColorState
                    {
                        Number = 4,
                        Color = _transparent
                    },
                    new ColorState
                    {
                        Number = 5,
                        Color = _transparent
                    },
                    new ColorState
                    {
                        Number = 6,
                        Color = _transparent
                    },
                    new ColorState
                    {
                        Number = 7,
                        Color = _transparent
                    },
                    new ColorState
                    {
                        Number = 8,
                        Color = _transparent
                    },
                    new ColorState
                    {
                        Number = 9,
                        Color = _transparent
                    },
                    new ColorState
                    {
                        Number = 10,
                        Color = _transparent
                    },
                    new ColorState
                    {
                        Number = 11,
                        Color = _transparent
                    },
                    new ColorState
                    {
                        Number = 12,
                        Color = _transparent
                    },
                    new ColorState
                    {
                        Number = 13,
                        Color = _transparent
                    },
                    new ColorState
                    {
                        Number = 14,
                        Color = _transparent
                    },
                    new ColorState
                    {
                        Number = 15,
                        Color = _transparent
                    },
                    new ColorState
                    {
                        Number = 16,
                        Color = _transparent
                    },
                };
            }
            else
            {
                MarkerStates = new ObservableCollection<ColorState>
                {
                    new ColorState
                    {
                        Number = 1,
                        Color = _transparent
                    },
                    new ColorState
                    {
                        Number = 2,
                        Color = _transparent
                    },
                    new ColorState
                    {
                        Number = 3,
                        Color = _transparent
                    },
                    new ColorState
                    {
                        Number = 4,
                        Color = _transparent
                    },
                    new ColorState
                    {
                        Number = 5,
                        Color = _transparent
                    },
                    new ColorState
                    {
                        Number = 6,
                        Color = _transparent
                    },
                    new ColorState
                    {
                        Number = 7,
                        Color = _transparent
                    },
                    new ColorState
                    {
                        Number = 8,
                        Color = _transparent
                    }
                };
                _totalRssi = new List<List<double>>()
                {
                    new List<double>(), new List<double>(), new List<double>(), new List<double>(),
                    new List<double>(), new List<double>(), new List<double>(), new List<double>()
                };
            }

            // Setting the property rather than the field pushes the value 1 to every channel
            // model.
            FadeTimeout = 1;
        }

        /// <summary>
        /// Builds a two-digit band number from a 17-character model string: the character at index
        /// 14 gives the tens digit and the one at index 2 the units. If those are '6' and '8' the
        /// result is 68. A non-digit counts as 0, and a null model or one of any other length gives
        /// 0.
        /// </summary>
        private int GetScanBand(string model)
        {
            if (model?.Length == 17)
            {
                int.TryParse(model[14].ToString(), out var upper);
                int.TryParse(model[2].ToString(), out var lower);
                return lower + upper * 10;
            }

            return 0;
        }

        #region Commands

        /// <summary>
        /// Re-initialises everything that depends on receiver settings each time the window loads:
        /// the channel table, channel strings and frequencies, the shift label, slot names per
        /// channel, the range selectors and the overload summary.
        /// </summary>
        public ICommand WindowLoaded
        {
            get
            {
                return new RelayCommand((param) =>
                {
                    // Blocks the From and To setters until the channel list has been replaced
                    // below.
                    _inloading = true;
                    _currentWindow = param as Window;
                    // Names are rebuilt from scratch, so repeated loads do not append the same
                    // slot names twice.
                    _channelNames.Clear();
                    ReceiverName = _receiver.Name.Trim();
                    ChannelFrequencyTable.Init((int)_receiver.ChannelCount, _receiver.PLLMode,
                        _receiver.Mode == ReceiverMode.Renlato || _receiver.Mode == ReceiverMode.Dialog10);
                    // Walks RFChannelData and ActiveChannel in step, so ActiveChannel must have at
                    // least as many entries as there are channel models.
                    for (int i = 0; i < RFChannelData.Count; i++)
                    {
                        RFChannelData[i].ChannelNumberString = ChannelFrequencyTable.ActiveChannel[i];
                        RFChannelData[i].Frequency = ChannelFrequencyTable.ChannelList[i].Frequency;
                    }
                    // PLLMode modulo 3 picks the label: 0 means no shift, 1 down shift, 2 up
                    // shift. For example, PLLMode 4 gives 1 and shows the down-shift text.
                    int mode = _receiver.PLLMode % 3;
                    switch (mode)
                    {
                        case 1:
                            ShiftStatus = Help.GetUIString("RF_SCAN_DOWN_SHIFT");
                            break;
                        case 0:
                            ShiftStatus = Help.GetUIString("RF_SCAN_NO_SHIFT");
                            break;
                        default:
                            ShiftStatus = Help.GetUIString("RF_SCAN_UP_SHIFT");
                            break;
                    }
                    for (int i = 1; i <= _receiver.Slots.Count; i++)
                    {
                        var chanNum = _receiver.Slots[i - 1].RfChannel.ChannelNumber;
                        var name = _receiver.Slots[i - 1].Name;
                        if (_channelNames.ContainsKey(chanNum))
                        {
                            _channelNames[chanNum] = _channelNames[chanNum] + ", " + name;
                        }
                        else
                        {
                            _channelNames.Add(chanNum, name);
                        }
                    }
                    // The list reference is refreshed only after the table re-init, and _inloading
                    // is lifted before From and To are re-set so the setters apply.
                    _toChannelRange = ChannelFrequencyTable.ActiveChannel;
                    _inloading = false;
                    if (_toChannelRange.Count > 0)
                    {
                        // Re-applies the saved _from and _to by name against the rebuilt list,
                        // which raises change notifications. If a name is no longer found, the
                        // setter fallbacks of 0 and 31 apply.
                        var to = _to;
                        FromChannel = _toChannelRange[_from];
                        ToChannel = _toChannelRange[to];
                    }
                    // Each index in OverloadChannels is turned into its channel name and joined
                    // with ", ", then the trailing separator is removed. Indices 3 and 7 give the
                    // two names as "X, Y".
                    if (OverloadChannels.Count > 0)
                    {
                        Overload = true;
                        var chanBuilder = new StringBuilder();
                        foreach (var i in OverloadChannels)
                        {
                            chanBuilder.Append(_toChannelRange[i] + ", ");
                        }
                        ChanList = chanBuilder.Remove(chanBuilder.Length - 2, 2).ToString();
                    }
                    else
                    {
                        Overload = false;
                    }
                });


            }
        }

        /// <summary>
        /// Cancels any running scan and, for an online receiver, restarts the background write
        /// thread and the matching synchronize thread. For Renlato and Dialog10 it first polls
        /// every 50 ms until StopScan has been written or no scan is running, then waits 2 s more
        /// before the Renlato synchronize thread starts.
        /// </summary>
        public ICommand WindowClosed
        {
            get
            {
                return new RelayCommand(async (param) =>
                {
                    _cts?.Cancel();
                    if (_receiver.IsOnline)
                    {
                        BackgroundWriteThread.Instance.Start();
                        if (_receiver.Mode == ReceiverMode.Renlato || _receiver.Mode == ReceiverMode.Dialog10)
                        {
                            await Task.Run(async () =>
                            {
                                while (!_stopSent && IsScanning)
                                {
                                    await Task.Delay(50);
                                }
                            });
                            await Task.Delay(2000);
                            RenlatoSynchronizeThread.Instance.Start();
                        }
                        else
                            SynchronizeThread.Instance.Start();
                    }
                });
            }

        }

        /// <summary>
        /// Clears the scan data.
        /// </summary>
        public ICommand ClearScan
        {
            get
            {
                return new RelayCommand((param) =>
                {
                    // Resets the existing channel models in place, whereas RecallScan swaps in new
                    // ones; it also clears the overload summary and the recall banner.
                    for (var i = 0; i < RFChannelData.Count; i++)
                    {
                        RFChannelData[i].AGCA = -1000;
                        RFChannelData[i].AGCB = -1000;
                        RFChannelData[i].StateA = RFChannelData[i].StateB = SignalState.Interference;
                        RFChannelData[i].ChannelName = "";
                    }

                    OverloadChannels.Clear();
                    Overload = false;
                    RecallText = "";
                    // These are the same starting extremes StartScan uses, so the next reading
                    // replaces both.
                    RfMin = 255;
                    RfMax = 0;
                });
            }
        }

        /// <summary>
        /// Starts to scan the rf spectrum.
        /// </summary>
        public ICommand StartScan
        {
            get
            {
                return new RelayCommand(async (param) =>
                {
                    // Setup order: reset the extremes, stop the three shared threads (restarted
                    // after the loop), disable all slots, refresh frequencies from the table, then
                    // create a new _cts for this run.
                    RfMin = 255;
                    RfMax = 0;
                    SynchronizeThread.Instance.Stop();
                    RenlatoSynchronizeThread.Instance.Stop();
                    BackgroundWriteThread.Instance.Stop();
                    ModifyChannels(true);
                    for (int i = 0; i < RFChannelData.Count; i++)
                    {
                        RFChannelData[i].Frequency = ChannelFrequencyTable.ChannelList[i].Frequency;
                    }
                    RecallText = "";

                    _cts = new CancellationTokenSource();

                    // The chosen slot's current channel is kept so the WS800 cleanup can retune
                    // the slot to it after the scan. ScanSlot is 1-based, hence the - 1.
                    var oldChannel = _receiver.Slots[ScanSlot - 1].RfChannel.ChannelNumber;
                    // The WS800 commands target the chosen slot; the Renlato commands get their
                    // slot set on each pass inside the loop.
                    var scanChanCommand = new Command
                    {
                        Id = CommandType.ScanChannel,
                        Slot = ScanSlot - 1
                    };

                    var getRSSICommand = new Command
                    {
                        Id = CommandType.GetScanChannel,
                        Slot = ScanSlot - 1
                    };

                    var renlatoScanChan = new Command
                    {
                        Id = RenlatoCommandType.ScanChannel
                    };

                    var renlatoGetRSSI = new Command
                    {
                        Id = RenlatoCommandType.GetRSSI
                    };

                    // Serial (Com) connections allow 2 s per command and other connection types 10
                    // s; the Renlato polls use their own 5 s timeout.
                    var timeout = _receiver.ConType == ConnectionType.Com
                        ? TimeSpan.FromSeconds(2) :
                        TimeSpan.FromSeconds(10);

                    OverloadChannels.Clear();
                    Overload = false;

                    try
                    {
                        var isRenlato = _receiver.Mode == ReceiverMode.Renlato;
                        var isDialog10 = _receiver.Mode == ReceiverMode.Dialog10;
                        IsScanning = true;

                        // The first Renlato scan command is sent once before the loop. After that,
                        // each pass waits half of RenlatoInterval, scans, and waits the other
                        // half, which gives about 3000 ms plus command time per cycle.
                        if (isRenlato && _receiver.IsOnline)
                        {
                            await ThreadingUtils.ExecuteAsync(renlatoScanChan.ToCommand(ScanSlot), _receiver.Address,
                                _receiver.ConType, timeout, _cts, renlatoGetRSSI, 10);
                        }
                        
                        // Runs until cancellation. The ThrowIfCancellationRequested checks raise
                        // OperationCanceledException, which lands in the first catch below and
                        // then in the cleanup.
                        while (!_cts.IsCancellationRequested)
                        {
                            if (isRenlato)
                            {
                                if (!_receiver.IsOnline)
                                {
                                    await RenlatoOfflineScan();
                                }
                                else
                                {
                                    await Task.Delay(RenlatoInterval / 2);
                                    _cts.Token.ThrowIfCancellationRequested();


                                    renlatoScanChan.Slot = ScanSlot - 1;

                                    await RenlatoOnlineScan(renlatoScanChan, renlatoGetRSSI, TimeSpan.FromSeconds(5));
                                    _cts.Token.ThrowIfCancellationRequested();

                                    await Task.Delay(RenlatoInterval / 2);
                                    _cts.Token.ThrowIfCancellationRequested();
                                }
                            }
                            else if (isDialog10)
                            {
                                // Dialog10 uses the same Renlato commands and timing online;
                                // unlike Renlato, it sends no scan command before the loop.
                                if (!_receiver.IsOnline)
                                {
                                    await Dialog10OfflineScan();
                                }
                                else
                                {
                                    await Task.Delay(RenlatoInterval / 2);
                                    _cts.Token.ThrowIfCancellationRequested();


                                    renlatoScanChan.Slot = ScanSlot - 1;

                                    await RenlatoOnlineScan(renlatoScanChan, renlatoGetRSSI, TimeSpan.FromSeconds(5));
                                    _cts.Token.ThrowIfCancellationRequested();
                                    
                                    await Task.Delay(RenlatoInterval / 2);
                                    _cts.Token.ThrowIfCancellationRequested();
                                }
                            }
                            else
                            {
                                // WS800 path: channels are scanned one at a time from FromChannel
                                // to ToChannel, and both bounds are re-read on every step, so
                                // range changes take effect mid-scan. If From moves, the next step
                                // jumps to it: at index 5, setting From to 10 makes the next index
                                // 10. If To shrinks below the current index, the pass ends and the
                                // outer loop restarts at From.
                                var oldFrom = _toChannelRange.IndexOf(FromChannel);
                                for (var i = _toChannelRange.IndexOf(FromChannel);
                                     i <= _toChannelRange.IndexOf(ToChannel);)
                                {
                                    _cts.Token.ThrowIfCancellationRequested();
                                    // Both scan methods take a 1-based channel number, so index i
                                    // is passed as i + 1.
                                    if (!_receiver.IsOnline)
                                        await OfflineScan(i + 1);
                                    else
                                        await OnlineScan(scanChanCommand, getRSSICommand, timeout,
                                            i + 1);

                                    if (oldFrom != _toChannelRange.IndexOf(FromChannel))
                                    {
                                        i = _toChannelRange.IndexOf(FromChannel);
                                        oldFrom = _toChannelRange.IndexOf(FromChannel);
                                    }
                                    else
                                    {
                                        i++;
                                    }
                                }
                            }
                        }
                    }
                    catch (OperationCanceledException e)
                    {
                        // Cancellation is how StopScan and WindowClosed end a scan, so it is
                        // logged at debug level. Any other exception also ends the scan and is
                        // logged as an error.
                        logger.Debug("Scan rf cancelled", e);
                    }
                    catch (Exception e)
                    {
                        logger.Error(e);
                    }
                    finally
                    {
                        try
                        {
                            // Histories are emptied so marker ranking starts fresh on the next
                            // scan.
                            foreach (var list in _totalRssi)
                            {
                                list.Clear();
                            }
                            // Receiver cleanup after the scan. Renlato and Dialog10 get StopScan
                            // written straight to the connection. Other modes retune the scanned
                            // slot back to oldChannel using a new token source, because _cts is
                            // already cancelled at this point.
                            if (_receiver.IsOnline)
                            {
                                if (_receiver.Mode == ReceiverMode.Renlato ||
                                    _receiver.Mode == ReceiverMode.Dialog10)
                                {
                                    try
                                    {
                                        logger.Info($"Write {RenlatoCommandType.StopScan} to {_receiver.Address}");
                                        // Renlato and Dialog10 receivers are sent StopScan.
                                        // _stopSent is set once the write has been attempted, and the
                                        // restart code below and WindowClosed wait for it.
                                        ConnectionManager.Instance.Get(_receiver.Address)?.Write(
                                            new Command { Id = RenlatoCommandType.StopScan }.ToCommand(ScanSlot)
                                                .Build(),
                                            false);
                                        _stopSent = true;
                                    }
                                    catch (Exception e)
                                    {
                                        logger.Error(e);
                                        _stopSent = true;
                                    }
                                }
                                else
                                {

                                    await ThreadingUtils.ExecuteAsync(scanChanCommand.ToCommand(oldChannel),
                                        _receiver.Address,
                                        _receiver.ConType, timeout, new CancellationTokenSource(), getRSSICommand, 10);
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            logger.Error(e);
                        }

                        // Slots are re-enabled and IsScanning cleared even when the cleanup above
                        // failed.
                        ModifyChannels(false);
                        IsScanning = false;
                    }

                    // Restart threads
                    if (_receiver.IsOnline)
                    {
                        if (_receiver.Mode == ReceiverMode.Renlato || _receiver.Mode == ReceiverMode.Dialog10)
                        {
                            // Polls every 50 ms until StopScan has been written, then waits 2 s
                            // more before Renlato polling resumes.
                            await Task.Run(async () =>
                            {
                                while (!_stopSent)
                                {
                                    await Task.Delay(50);
                                }
                                logger.Info("Reset (15) command has sent out");
                            });
                            await Task.Delay(2000);
                            RenlatoSynchronizeThread.Instance.Start();
                        }
                        else
                            SynchronizeThread.Instance.Start();

                        // The background write thread is restarted last, for every online mode.
                        BackgroundWriteThread.Instance.Start();
                    }
                    
                });
            }
        }

        /// <summary>
        /// Randomly creates some renlato RssiData for Renlato multi scanning
        /// </summary>
        private async Task RenlatoOfflineScan()
        {
            // Each of the 83 channels is cleared, then with even odds given _simulateData[i] minus
            // a random 20–59, clamped to 0–100. Index 15 holds 89, so a draw of 30 gives 59. RfMax
            // only grows here; StartScan performs the reset.
            var iMax = 83;
            for (var i = 0; i < iMax; i++)
            {
                var data = RFChannelData[i];
                data.AGCA = 0;
                if (rd.Next(0, 2) == 0)
                {
                    double highest = -rd.Next(20, MaxEntry) + _simulateData[i];
                    if (highest > 100)
                        highest = 100;
                    else if (highest < 0)
                        highest = 0;
                    data.AGCA = highest;
                    if (data.AGCA > RfMax)
                    {
                        RfMax = (int)data.AGCA;
                    }
                }
            }
            // The marker ranking is updated after every simulated sweep, then the loop sleeps for
            // RenlatoInterval.
            UpdateTableOrder();
            await Task.Delay(RenlatoInterval);
        }

        /// <summary>
        /// Randomly creates some dialog10 RssiData for Renlato multi scanning
        /// </summary>
        private async Task Dialog10OfflineScan()
        {
            // Same simulation as RenlatoOfflineScan, using the same _simulateData profile.
            var iMax = 83;
            for (var i = 0; i < iMax; i++)
            {
                var data = RFChannelData[i];
                data.AGCA = 0;
                if (rd.Next(0, 2) == 0)
                {
                    double highest = -rd.Next(20, MaxEntry) + _simulateData[i];
                    if (highest > 100)
                        highest = 100;
                    else if (highest < 0)
                        highest = 0;
                    data.AGCA = highest;
                    if (data.AGCA > RfMax)
                    {
                        RfMax = (int)data.AGCA;
                    }
                }
            }
            UpdateTableOrder();
            await Task.Delay(RenlatoInterval);
        }

        /// <summary>
        /// Connect with the Renlato to get RssiData for real renlato scanning process.
        /// </summary>
        /// <param name="renlatoScanChan">ScanChan command of renlato</param>
        /// <param name="renlatoGetRSSI">GetRSSI commmand of renlato</param>
        /// <param name="timeout">Timeout time for scanning</param>
        /// <returns>This is an async task.</returns>
        private async Task RenlatoOnlineScan(Command renlatoScanChan, Command renlatoGetRSSI, TimeSpan timeout)
        {
            // Cleared before each poll, so WindowClosed and the post-scan restart wait for the
            // StopScan write that follows cancellation.
            _stopSent = false;
            // The reply is cast to a list and must hold at least 83 models, each with a
            // ChannelNumber from 0 to 82. A shorter list throws ArgumentOutOfRangeException, which
            // ends the scan through StartScan's general catch.
            var scanData = (List<RFDataModel>)(await ThreadingUtils.ExecuteAsync(renlatoScanChan.ToCommand(ScanSlot),
                _receiver.Address, _receiver.ConType, timeout,
                _cts, renlatoGetRSSI, 10)).ToModel();

            // A Renlato reply carries all 83 channels. Each value is placed by the channel number
            // it reports, not by its position in the list.
            for (int i = 0; i < 83; i++)
            {
                var rfDataModel = scanData[i];
                var channel = RFChannelData[rfDataModel.ChannelNumber];

                // Only the A level is filled on this path; the B level and both states keep their
                // previous values.
                channel.AGCA = ConvertRFToGraphData(rfDataModel.AGCA);

                if (channel.AGCA > RfMax)
                {
                    RfMax = (int)channel.AGCA;
                }
            }
            UpdateTableOrder();
        }

        /// <summary>
        /// Converts a raw Renlato reading to 0–100, where lower readings mean stronger signal.
        /// Below 187 gives 100 and above 220 gives 0. For example 195 gives (220 - 195) * 3.1 =
        /// 77.5, and 210 gives 10 * 3.8 = 38.
        /// </summary>
        private double ConvertRFToGraphData(double tempRF1)
        {
            // Two slopes apply between the ends: 187–201 use 3.1 and 202–220 use 3.8. So 187 gives
            // 33 × 3.1 = 102.3, clamped to 100; 201 gives 58.9, 202 gives 68.4, and 220 gives 0.
            if (tempRF1 < 187)
            {
                tempRF1 = 100;
            }
            else if (tempRF1 > 220)
            {
                tempRF1 = 0;
            }
            else if (tempRF1 < 202)
            {
                tempRF1 = 220 - tempRF1;
                tempRF1 *= 3.1;
            }
            else
            {
                tempRF1 = 220 - tempRF1;
                tempRF1 *= 3.8;
            }

            return (tempRF1 > 100 ? 100 : tempRF1 < 0 ? 0 : tempRF1);
        }

        /// <summary>
        /// Sets IsDisabled on every receiver slot: true while a scan runs, false when it ends.
        /// </summary>
        private void ModifyChannels(bool disable)
        {
            foreach (var slot in _receiver.Slots)
            {
                slot.IsDisabled = disable;
            }
        }

        /// <summary>
        /// Randomly creates some RssiData to simulate the offline scan process for WS800.
        /// </summary>
        /// <param name="i">The number of channel.</param>
        /// <returns>This is an async task.</returns>
        private async Task OfflineScan(int i)
        {
            // Simulates one WS800 channel. The channel is shown as scanning for 500 ms, and nine
            // times in ten it is left unchanged. Otherwise raw levels 118–254 and a status 0–4 are
            // drawn and go through the same overload, naming and conversion steps as OnlineScan,
            // with the attenuator flag false.
            try
            {
                var data = RFChannelData[i - 1];
                data.IsScanning = true;
                await Task.Delay(500);

                if (rd.Next(0, 10) != 0)
                {
                    return;
                }

                try
                {
                    rfDataExample.AGCA = rd.Next(118, 255);
                    rfDataExample.AGCB = rd.Next(118, 255);
                    rfDataExample.ChannelStatus = rd.Next(0, 5);

                    // A raw level of 121 or below counts as overload, so of the 118–254 draw only
                    // 118–121 qualify. Overload on either antenna adds the index; the index is
                    // removed only when both antennas are above 121.
                    if (rfDataExample.AGCA <= 121)
                    {
                        data.StateA = SignalState.Overload;
                        OverloadChannels.Add(i - 1);
                    }
                    else
                        data.StateA = SignalState.Normal;

                    if (rfDataExample.AGCB <= 121)
                    {
                        data.StateB = SignalState.Overload;
                        OverloadChannels.Add(i - 1);
                    }
                    else
                        data.StateB = SignalState.Normal;

                    if (rfDataExample.AGCA > 121 && rfDataExample.AGCB > 121)
                    {
                        OverloadChannels.Remove(i - 1);
                    }


                    // Get channel name based on ChannelNumber, which is key in dictionary (index is not accurate).
                    var str = "";
                    // Status 0 marks both antennas as Interference and leaves the name empty.
                    // Otherwise the name comes from _channelNames by channel number, and it
                    // becomes null when no slot uses that channel.
                    if (rfDataExample.ChannelStatus == 0)
                    {
                        data.StateA = data.StateB = SignalState.Interference;
                    }
                    else _channelNames.TryGetValue(data.ChannelNumber, out str);

                    data.ChannelName = str;

                    if (OverloadChannels.Count > 0)
                    {
                        Overload = true;
                        var chanBuilder = new StringBuilder();
                        foreach (var j in OverloadChannels)
                        {
                            chanBuilder.Append(_toChannelRange[j] + ", ");
                        }
                        ChanList = chanBuilder.Remove(chanBuilder.Length - 2, 2).ToString();
                    }
                    else
                    {
                        Overload = false;
                    }

                    // The overload test above uses the raw level; the value stored here is the
                    // converted 0–100 figure.
                    data.AGCA = ConvertRFToGraphData(rfDataExample.AGCA, _pcbVer, _rfFlashVer, _cardVer, _scanBand,
                        false);
                    data.AGCB = ConvertRFToGraphData(rfDataExample.AGCB, _pcbVer, _rfFlashVer, _cardVer, _scanBand,
                        false);


                }
                catch (IndexOutOfRangeException e)
                {
                    logger.Debug(e);
                }
                finally
                {
                    // Runs after every drawn reading, including one cut short by an
                    // IndexOutOfRangeException; the nine-in-ten early return skips it.
                    RfMin = RfMin < RFChannelData[i - 1].Min
                        ? RfMin
                        : (int)RFChannelData[i - 1].Min;
                    RfMax = RfMax > RFChannelData[i - 1].Max
                        ? RfMax
                        : (int)RFChannelData[i - 1].Max;
                }
            }
            finally
            {
                // IsScanning is cleared on every exit, including the early return.
                RFChannelData[i - 1].IsScanning = false;
            }
        }


        /// <summary>
        /// Connect with the WS800 Receiver to get RssiData for real RF scanning process.
        /// </summary>
        /// <param name="scanChanCommand">Command for scanning the channel</param>
        /// <param name="getRSSICommand">Command for asking the rssi value</param>
        /// <param name="timeout">Timeout time for scanning</param>
        /// <param name="i">The number of channel.</param>
        /// <returns>This is an async task.</returns>
        private async Task OnlineScan(Command scanChanCommand, Command getRSSICommand, TimeSpan timeout, int i)
        {
            // Scans one WS800 channel. The same command is sent twice, 3 s apart; the first reply
            // is discarded and the second is parsed as the reading. The reply's ChannelNumber
            // picks the model to update, while OverloadChannels uses the requested index i - 1.
            try
            {
                RFChannelData[i - 1].IsScanning = true;

                // Scan and get RF value
                var cmd = scanChanCommand.ToCommand(i - 1);

                // Scan the channel
                (await ThreadingUtils.ExecuteAsync(cmd, _receiver.Address, _receiver.ConType,
                    timeout, _cts, getRSSICommand, 10)).ToModel();
                await Task.Delay(3000);

                // Get the value - currently this is the same as original scan command.
                var rfDataModel = (RFDataModel)(await ThreadingUtils.ExecuteAsync(cmd, _receiver.Address, _receiver.ConType,
                    timeout, _cts, getRSSICommand, 10)).ToModel();

                var channel = RFChannelData[rfDataModel.ChannelNumber];
                // Overload uses the raw level: 121 or below on either antenna flags it, so AGCA
                // 120 is Overload and 122 is Normal. The index leaves the set only when both
                // antennas exceed 121.
                if (rfDataModel.AGCA <= 121)
                {
                    channel.StateA = SignalState.Overload;
                    OverloadChannels.Add(i - 1);
                }
                else
                    channel.StateA = SignalState.Normal;

                if (rfDataModel.AGCB <= 121)
                {
                    channel.StateB = SignalState.Overload;
                    OverloadChannels.Add(i - 1);
                }
                else
                    channel.StateB = SignalState.Normal;

                if (rfDataModel.AGCA > 121 && rfDataModel.AGCB > 121)
                {
                    OverloadChannels.Remove(i - 1);
                }

                // Get channel name based on ChannelNumber, which is key in dictionary (index is not accurate).
                var str = "";
                if (rfDataModel.ChannelStatus == 0)
                {
                    channel.StateA = channel.StateB = SignalState.Interference;
                }
                else _channelNames.TryGetValue(channel.ChannelNumber, out str);

                channel.ChannelName = str;

                if (OverloadChannels.Count > 0)
                {
                    Overload = true;
                    var chanBuilder = new StringBuilder();
                    foreach (var j in OverloadChannels)
                    {
                        chanBuilder.Append(_toChannelRange[j] + ", ");
                    }
                    ChanList = chanBuilder.Remove(chanBuilder.Length - 2, 2).ToString();
                }
                else
                {
                    Overload = false;
                }

                // An active attenuator on an antenna forces that antenna's graph value to 100
                // whatever its level.
                channel.AGCA = ConvertRFToGraphData(rfDataModel.AGCA, _pcbVer, _rfFlashVer, _cardVer, _scanBand,
                    rfDataModel.Attenuator2A);
                channel.AGCB = ConvertRFToGraphData(rfDataModel.AGCB, _pcbVer, _rfFlashVer, _cardVer, _scanBand,
                    rfDataModel.Attenuator2B);
            }
            catch (IndexOutOfRangeException e)
            {
                // Only IndexOutOfRangeException is absorbed here. Other failures, including
                // cancellation, propagate and end the StartScan loop.
                logger.Debug(e);
            }
            finally
            {
                // The requested channel's Min and Max are always folded in, so during a scan RfMin
                // only falls and RfMax only rises.
                RFChannelData[i - 1].IsScanning = false;
                RfMin = RfMin < RFChannelData[i - 1].Min
                    ? RfMin
                    : (int)RFChannelData[i - 1].Min;
                RfMax = RfMax > RFChannelData[i - 1].Max
                    ? RfMax
                    : (int)RFChannelData[i - 1].Max;
            }
        }

        /// <summary>
        /// Cancel all the scan commands, regardless of acutal Receiver
        /// </summary>
        public ICommand StopScan
        {
            get
            {
                return new RelayCommand((param) =>
                {
                    // Cancelling makes StartScan stop at its next cancellation check and run its
                    // cleanup. IsScanning is cleared here at once, and again by that cleanup.
                    _cts?.Cancel();
                    IsScanning = false;
                });
            }
        }

        /// <summary>
        /// Print the scan result
        /// </summary>
        public ICommand PrintScan
        {
            get
            {
                return new RelayCommand((param) =>
                {
                    // The print job name is "RF_Scan_" followed by the current date and time
                    // formatted as yyyyMMdd_hhmm.
                    Printer.Instance.Print(_currentWindow, "RF_Scan_" + DateTime.Now.ToString("yyyyMMdd_hhmm"));
                });
            }
        }

        /// <summary>
        /// Recall the scan result from a file
        /// </summary>
        public ICommand RecallScan
        {
            get
            {
                // Loads a saved .scnx file. The current scan is cleared, the marker count is
                // checked against the file, and the channel models are replaced by the file's. The
                // overload summary, recall banner, spectrum markers, fade timeout and marker order
                // are then rebuilt.
                return new RelayCommand((param) =>
                {
                    var dialog = new OpenFileDialog
                    {
                        Filter = "RF Scan Files (*.scnx)|*.scnx|All Files (*.*)|*.*",
                        FilterIndex = 1,
                        RestoreDirectory = true
                    };

                    try
                    {
                        var result = dialog.ShowDialog(_currentWindow);
                        if (result == true)
                        {
                            // Clearing happens before the file is parsed, so a file rejected below
                            // still leaves the page cleared.
                            ClearScan.Execute(null);
                            var xmlSerializer = new XmlSerializer(typeof(RFSaveModel));
                            using (TextReader tr = new StreamReader(dialog.FileName))
                            {
                                var fileData = (RFSaveModel)xmlSerializer.Deserialize(tr);

                                // The file's marker count must equal the current one. Fewer saved
                                // groups shows the wide-mode error, more shows the narrow-mode
                                // error, and in both cases nothing is loaded.
                                if (fileData.ChannelOrder.Count < MarkerStates.Count)
                                {
                                    MessageDialog.ShowError("ERROR", "RF_SCAN_RECALL_WIDE_ERROR", _currentWindow,
                                        MessageBoxButton.OK,
                                        MessageBoxImage.Hand);
                                    return;
                                }

                                if (fileData.ChannelOrder.Count > MarkerStates.Count)
                                {
                                    MessageDialog.ShowError("ERROR", "RF_SCAN_RECALL_NARROW_ERROR", _currentWindow,
                                        MessageBoxButton.OK,
                                        MessageBoxImage.Hand);
                                    return;
                                }


                                var rfData = fileData?.RFData;

                                // Models are replaced by index up to the shorter of the two lists,
                                // so extra entries on either side are ignored. Each new model is
                                // deselected, and its overload state rebuilds OverloadChannels. A
                                // file without RFData throws here and is reported by the catch
                                // below.
                                for (var i = 0; i < Math.Min(RFChannelData.Count, rfData.Count); i++)
                                {
                                    RFChannelData[i] = rfData[i];
                                    RFChannelData[i].IsSelected = false;
                                    if (RFChannelData[i].StateA == SignalState.Overload ||
                                        RFChannelData[i].StateB == SignalState.Overload)
                                    {
                                        OverloadChannels.Add(i);
                                    }
                                }

                                if (OverloadChannels.Count > 0)
                                {
                                    var chanBuilder = new StringBuilder();
                                    foreach (var index in OverloadChannels)
                                    {
                                        chanBuilder.Append(_toChannelRange[index] + ", ");
                                    }

                                    ChanList = chanBuilder.Remove(chanBuilder.Length - 2, 2).ToString();

                                    Overload = true;
                                }

                               
                                // The banner text is formatted with the Date string stored in the
                                // file.
                                RecallText = Help.GetUIString("RFSCAN_RECALL", fileData.Date);
                                // The replaced models are new objects, so marker state, fade
                                // timeout and marker order are pushed to them again.
                                // UpdateSpectrum() applies the first group's state to every mapped
                                // channel.
                                UpdateSpectrum();
                                UpdateSpectrumTime(_duration);
                                UpdateTableOrder(fileData.ChannelOrder);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        logger.Error("Error when loading scan result", e);
                        // Any read or parse failure is logged and shown with the exception
                        // message.
                        MessageDialog.ShowError("COMMON_ERROR", e.Message, _currentWindow, MessageBoxButton.OK,
                            MessageBoxImage.Hand);
                    }
                });
            }
        }

        /// <summary>
        /// Save the scan result to a file
        /// </summary>
        public ICommand SaveScan
        {
            get
            {
                return new RelayCommand((param) =>
                {
                    var dialog = new SaveFileDialog
                    {
                        Filter = "RF Scan Files (*.scnx)|*.scnx|All Files (*.*)|*.*",
                        FilterIndex = 1,
                        RestoreDirectory = true
                    };
                    
                    try
                    {
                        var result = dialog.ShowDialog(_currentWindow);
                        if (result == true)
                        {
                            // The live RFChannelData collection, the marker order and the version
                            // values are serialised as XML. Date uses the current culture's AM/PM
                            // designator.
                            var fileData = new RFSaveModel()
                            {
                                Version = "Scanfile ver." + _receiver.ReceiverVersion,
                                CardVer = _cardVer,
                                PCBVer = _pcbVer,
                                RFCardVer = _rfFlashVer,
                                ScanBand = _scanBand,
                                ChannelOrder = MarkerStates.Select(x => x.Number).ToList(),
                                Date = DateTime.Now.ToString("M/d/yyyy h:mm:ss tt"),
                                RFData = RFChannelData
                            };
                            XmlSerializer xmlSerializer = new XmlSerializer(typeof(RFSaveModel));
                            // StreamWriter creates the chosen file or overwrites it if it exists.
                            using (TextWriter writer = new StreamWriter(dialog.FileName))
                            {
                                xmlSerializer.Serialize(writer, fileData);
                            }

                        }
                    }
                    catch (Exception e)
                    {
                        logger.Error("Error when saving scan result", e);
                        MessageDialog.ShowError("COMMON_ERROR", e.Message, _currentWindow, MessageBoxButton.OK,
                            MessageBoxImage.Hand);
                    }

                });
            }
        }

        /// <summary>
        /// Closes the RFScan WIndow.
        /// </summary>
        public ICommand Cancel
        {
            get
            {
                return new RelayCommand((param) =>
                {
                    // The owning window is activated before this one closes. Only Renlato returns
                    // to RenlatoWindow; every other mode, Dialog10 included, activates
                    // WS800Window.
                    ActivateCorrespondingWindow(_receiver);

                    _currentWindow.Close();
                });
            }
        }

        public int RfMax
        {
            get => _rfMax;
            set
            {
                _rfMax = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Negative values are clamped to 0; there is no upper clamp.
        /// </summary>
        public int RfMin
        {
            get => _rfMin;
            set
            {
                _rfMin = value < 0 ? 0 : value;
                OnPropertyChanged();
            }
        }


        /// <summary>
        /// Copies one group's on/off state to the Marker of each channel that RenlatoRFReferences
        /// maps to that group; channels absent from the table are left alone. Single throws if no
        /// marker has that number.
        /// </summary>
        private void UpdateSpectrum(int num)
        {
            var state = MarkerStates.Single(x => x.Number == num).State;
            foreach (var model in RFChannelData)
            {
                if (RenlatoRFReferences.GetTable().ContainsKey(model.ChannelNumber))
                {
                    if (RenlatoRFReferences.GetTable()[model.ChannelNumber] == num)
                        model.Marker = state;
                }
            }
        }

        /// <summary>
        /// Applies group 1's state to every channel present in the table, whichever group it maps
        /// to. RecallScan calls it after a recall.
        /// </summary>
        private void UpdateSpectrum()
        {
            var state = MarkerStates.Single(x => x.Number == 1).State;
            foreach (var model in RFChannelData)
            {
                if (RenlatoRFReferences.GetTable().ContainsKey(model.ChannelNumber))
                {
                    model.Marker = state;
                }
            }
        }

        /// <summary>
        /// Pushes the current FadeTimeout to every channel model.
        /// </summary>
        private void UpdateSpectrumTime(int num)
        {
            foreach (var model in RFChannelData)
            {
                model.FadeTimeout = FadeTimeout;
            }
        }

        /// <summary>
        /// Maps a WS800 raw level to 0–100 through piecewise-linear segments, with lower raw values
        /// giving higher results. An attenuator flag gives 100. PCB versions below 0.4 use one
        /// table: 150 gives (167 - 150) × 1.25 + 75 = 96.25, and 180 gives 18 × 0.8 + 50 = 64.4.
        /// Newer PCBs choose between two tables by firmware and card version, and every result is
        /// clamped to 0–100.
        /// </summary>
        private double ConvertRFToGraphData(double newVar, double pcbVersion, double rfFlashVersion, double cardVer, int scanBand, bool attenuator)
        {
            if (attenuator)
            {
                newVar = 100;
            }
            else if (pcbVersion < .4) // Red PCB Days
            {
                if (newVar < 147)
                {
                    newVar = 100;
                }
                else if (newVar < 167)
                {
                    newVar = 167 - newVar;
                    newVar *= 1.25;
                    newVar += 75;
                }
                else if (newVar < 198)
                {
                    newVar = 198 - newVar;
                    newVar *= .8;
                    newVar += 50;
                }
                else
                {
                    // Raw 198 and above map to 255 - raw, so 220 gives 35; anything above 255 goes
                    // negative and is clamped to 0.
                    newVar = 255 - newVar;
                }
            }
            else
            {
                // Adjust the indexes in here for new PCB versions
                if (rfFlashVersion < 3.1 && cardVer < 50)
                {
                    // Set highest RF input value to 100%
                    if (newVar < 144)
                    {
                        newVar = 100;
                    }
                    // Adjust from 0 to 25%
                    else if (newVar < 163)
                    {
                        // For example, raw 150 gives 13 × 1.3 + 75 = 91.9.
                        newVar = 163 - newVar;
                        newVar *= 1.3;
                        newVar += 75;
                    }
                    // Adjust from 25% to 50%
                    else if (newVar < 189)
                    {
                        // For example, raw 170 gives 19 × 0.96 + 50 = 68.24.
                        newVar = 189 - newVar;
                        newVar *= .96;
                        newVar += 50;
                    }
                    // Adjust from 50% to 75%
                    else if (newVar < 221)
                    {
                        // For example, raw 200 gives 21 × 0.8 + 25 = 41.8.
                        newVar = 221 - newVar;
                        newVar *= .8;
                        newVar += 25;
                    }
                    // Adjust from 75% to 100%
                    else
                    {
                        // For example, raw 240 gives 15 × 0.73 = 10.95, and 255 gives 0.
                        newVar = 255 - newVar;
                        newVar *= .73;
                    }
                }
                else
                {
                    // Table used when firmware is 3.1 or later or the card version is 50 or more:
                    // 138 gives 3 × 5 + 75 = 90, 150 gives 15 + 50 = 65, 170 gives 17 × 1.13 + 25
                    // = 44.21, 195 gives 5 × 1.9 = 9.5, and 200 or above gives 0.
                    if (newVar < 136)
                    {
                        newVar = 100;
                    }
                    else if (newVar < 141)
                    {
                        newVar = 141 - newVar;
                        newVar *= 5;
                        newVar += 75;
                    }
                    else if (newVar < 165)
                    {
                        newVar = 165 - newVar;
                        newVar *= 1;
                        newVar += 50;
                    }
                    else if (newVar < 187)
                    {
                        newVar = 187 - newVar;
                        newVar *= 1.13;
                        newVar += 25;
                    }
                    else if (newVar < 200)
                    {
                        newVar = 200 - newVar;
                        newVar *= 1.9;
                    }
                    else
                    {
                        newVar = 0;
                    }

                    // The band offset applies only to non-zero results. Band 68 adds 12, so raw
                    // 195 becomes 21.5; bands 44, 64, 78 and any other band add nothing. The final
                    // clamp catches a sum above 100.
                    if (newVar > 0)
                    {
                        switch (scanBand)
                        {
                            case 44:
                                {
                                    // Add nothing to reflect the values closer to Renlato
                                    break;
                                }
                            case 68:
                                {
                                    // Add 12
                                    newVar += 12;
                                    break;
                                }
                            case 78:
                            case 64:
                                {
                                    // Add nothing to reflect the values closer to Renlato
                                    break;
                                }
                        }
                    }
                }
            }

            if (newVar > 100)
            {
                newVar = 100;
            }
            else if (newVar < 0)
            {
                newVar = 0;
            }

            return newVar;
        }

        /// <summary>
        /// Marker groups in display order. UpdateTableOrder and recall reorder the collection with
        /// Move, so each ColorState object keeps its identity.
        /// </summary>
        public ObservableCollection<ColorState> MarkerStates { get; set; }

        public ICommand MarkerCmd
        {
            get
            {
                return new RelayCommand(param =>
                {
                    // The parameter must be a Button whose Content is the group number as text.
                    // Toggling sets the colour to the group colour when on and to transparent when
                    // off, then updates that group's channels on the spectrum.
                    var content = param as System.Windows.Controls.Button;
                    var num = int.Parse(content.Content.ToString());
                    var o = MarkerStates.Single(x => x.Number == num);
                    o.State = !o.State;
                    o.Color = o.State ? (Brush)new BrushConverter().ConvertFromString(RenlatoRFReferences.ChannelColors[o.Number]) : _transparent;

                    UpdateSpectrum(num);
                });
            }
        }

        /// <summary>
        /// Each new value is pushed to every channel model immediately.
        /// </summary>
        public int FadeTimeout
        {
            get => _duration;
            set
            {
                _duration = value;
                UpdateSpectrumTime(_duration);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Adds one sample per group: the summed AGCA of its first four frequencies, e.g. 10 + 0 +
        /// 25.5 + 4 = 39.5. Each history keeps the last MaxEntry samples, so the 61st sample drops
        /// the oldest, and TotalRssi is their sum. Groups are then moved so MarkerStates runs from
        /// the lowest total to the highest.
        /// </summary>
        void UpdateTableOrder()
        {
            foreach (var o in MarkerStates)
            {
                var d1 = RFChannelData[o.Freqs[0] - 2400];
                var d2 = RFChannelData[o.Freqs[1] - 2400];
                var d3 = RFChannelData[o.Freqs[2] - 2400];
                var d4 = RFChannelData[o.Freqs[3] - 2400];

                var currentList = _totalRssi[o.Number - 1];
                currentList.Add(d1.AGCA + d2.AGCA + d3.AGCA + d4.AGCA);
                if (currentList.Count > MaxEntry)
                {
                    currentList.RemoveAt(0);
                }
                o.TotalRssi = currentList.Sum();
            }

            // OrderBy is stable, so equal totals keep their current relative order; moving each
            // ordered item to position i in turn leaves the collection fully sorted.
            var ordered = MarkerStates.OrderBy(x => x.TotalRssi).ToList();
            for (var i = 0; i < ordered.Count(); i++)
            {
                var index = MarkerStates.IndexOf(ordered[i]);
                MarkerStates.Move(index, i);
            }
        }

        /// <summary>
        /// Restores a saved order by moving the group numbered channelOrder[i] to position i. A
        /// number with no matching group makes Single throw; the error is logged, and groups
        /// already moved keep their new places.
        /// </summary>
        void UpdateTableOrder(List<int> channelOrder)
        {
            try
            {
                for (var i = 0; i < MarkerStates.Count; i++)
                {
                    var index = MarkerStates.IndexOf(MarkerStates.Single(x => x.Number == channelOrder[i]));
                    MarkerStates.Move(index, i);
                }
            }
            catch (Exception e)
            {
                logger.Error(e);
            }
            
        }
        #endregion
        
        public ICommand PopularChannelInfo
        {
            get
            {
                return new RelayCommand((param) =>
                {
                    // Not clear if this is a bug, but seems by default IsSelected is set to true
                    foreach(RFDataModel om in RFChannelData)
                    {
                        om.IsSelected = false;
                    }
                    // The new item is marked selected after all others were cleared. A null
                    // parameter, or one that is not an RFDataModel, makes the setter throw.
                    SelectedChannel = param as RFDataModel;
                });
            }
        }

        public ICommand HighlightChannel
        {
            get
            {
                return new RelayCommand(param =>
                {
                    // The parameter must be a boxed int frequency; anything else is ignored. The
                    // frequency minus 2400 is the channel index, so 2412 highlights
                    // RFChannelData[12] after every other channel is deselected.
                    if (!(param is int freq))
                    {
                        return;
                    }

                    foreach (var om in RFChannelData)
                    {
                        om.IsSelected = false;
                    }

                    RFChannelData[freq - 2400].IsSelected = true;
                });
            }
        }

        /// <summary>
        /// Set in the constructor as the negation of isOnlineMode and exposed for binding; the scan
        /// paths check _receiver.IsOnline instead.
        /// </summary>
        public bool IsOfflineMode
        {
            get => _isOfflineMode;
            set
            {
                _isOfflineMode = value;
                OnPropertyChanged();
            }
        }

        public ICommand ShowHelp
        {
            get
            {
                return new RelayCommand((param) =>
                {
                    // Shows the help text through the release-note viewer, with the page window as
                    // owner.
                    Help.ShowReleaseNote(_currentWindow, "RF_SCAN_HELP",
                        Help.GetUIString("RF_SCAN_HELP_TEXT"));
                });
            }
        }

        /// <summary>
        /// Insert new valuables to group of RFDataModel.
        /// That will be displayed in RFScanControl page with a limit of 4.
        /// </summary>
        /// <param name="group">the Observable collection of RFChannels</param>
        /// <param name="list">A normal list of RFchannels needed to add to group</param>
        private void AddItemToGroup(ref ObservableCollection<RFDataModel> group, List<RFDataModel> list)
        {
            // Sorts list in place, which requires RFDataModel to be comparable. Its first four
            // items are inserted at the front of group, then the four items pushed to positions
            // 4–7 are removed, so a four-item group becomes the first four of the sorted list.
            // Both collections need at least four items.
            list.Sort();

            group.Insert(0, list[0]);
            group.Insert(1, list[1]);
            group.Insert(2, list[2]);
            group.Insert(3, list[3]);
            group.RemoveAt(4);
            group.RemoveAt(4);
            group.RemoveAt(4);
            group.RemoveAt(4);
        }

        /// <summary>
        /// Activate corresponding window based on the mode.
        /// </summary>
        /// <param name="receiver">the receiver.</param>
        protected virtual void ActivateCorrespondingWindow(Receiver receiver)
        {
            // Activates the first open window of the matching type; First throws if none is open.
            // The method is virtual, so a derived class can choose another window.
            if (receiver.Mode == ReceiverMode.Renlato)
                Application.Current.Windows.OfType<RenlatoWindow>().First().Activate();
            else
                // Activate MainWindow
                Application.Current.Windows.OfType<WS800Window>().First().Activate();
        }
    }
}
