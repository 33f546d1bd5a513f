using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using LorneDex.WS800.Common.MVVM;
using LorneDex.WS800.Model;
using LorneDex.WS800.Model.Command;
using LorneDex.WS800.Repository.Command.Extension;
using LorneDex.WS800.Repository.Connection;
using log4net;

namespace LorneDex.WS800.GUI.ViewModel.Factory
{
    /// <summary>
    /// Factory diagnostics of a WS800 receiver: per slot, the bit-error readings the background
    /// threads poll into the receiver (current, peak and lowest value) and the time between
    /// errors, plus the diversity antenna selection. The statistics run while the window is open.
    /// </summary>
    public class DiagnostiscVM : ViewModelBase
    {
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly Receiver _currentRX;
        private readonly Command _divControlCmd = new Command { Id = CommandType.DivControl };
        private readonly int[] _berCount;
        private readonly int[] _totalTime;
        private CancellationTokenSource _diagnosticsCts;

        public DiagnostiscVM(Window mainWindow, Receiver currentRX)
        {
            _currentRX = currentRX;

            SlotPer = new List<PeakMinValue>();
            SlotTime = new List<PeakMinValue>();
            foreach (var slot in _currentRX.Slots)
            {
                SlotPer.Add(new PeakMinValue(0, 255));
                SlotTime.Add(new PeakMinValue(0, 255));
            }

            _berCount = new int[SlotPer.Count];
            _totalTime = new int[SlotPer.Count];
        }

        /// <summary>
        /// Bit-error reading of each slot, in slot order.
        /// </summary>
        public List<PeakMinValue> SlotPer { get; }

        /// <summary>
        /// Per slot: Current counts 50 ms ticks since the last error, AvgTime is the average
        /// interval between errors divided by 8, as in the Dialog20 diagnostics.
        /// </summary>
        public List<PeakMinValue> SlotTime { get; }

        /// <summary>
        /// 0-based slot the diversity command goes to.
        /// </summary>
        public int SelectedSlot { get; set; }

        public ICommand WindowLoaded => new RelayCommand(_ =>
        {
            logger.Info("Start diagnostics");
            _diagnosticsCts?.Cancel();
            _diagnosticsCts = new CancellationTokenSource();
            var cts = _diagnosticsCts;

            Task.Run(async () =>
            {
                while (!cts.IsCancellationRequested)
                {
                    for (var i = 0; i < SlotPer.Count; i++)
                    {
                        SlotPer[i].Current = _currentRX.Slots[i].Ber;

                        SlotTime[i].Current += 1;
                        if (SlotPer[i].Current != 0)
                        {
                            _berCount[i] += 1;
                            _totalTime[i] += SlotTime[i].Current;
                            SlotTime[i].AvgTime = _totalTime[i] / (float)_berCount[i] / 8;
                            SlotTime[i].Current = 0;
                        }
                    }

                    await Task.Delay(50);
                }

                logger.Info("Stopped diagnostics");
            });
        });

        public ICommand WindowClosed => new RelayCommand(_ => { _diagnosticsCts?.Cancel(); });

        public ICommand ResetPER => new RelayCommand(_ =>
        {
            foreach (var per in SlotPer)
            {
                per.Current = 0;
                per.Peak = 0;
                per.Min = 255;
            }
        });

        public ICommand ResetTime => new RelayCommand(_ =>
        {
            for (var i = 0; i < SlotTime.Count; i++)
            {
                SlotTime[i].AvgTime = 0;
                SlotTime[i].Current = 0;
                _berCount[i] = 0;
                _totalTime[i] = 0;
            }
        });

        /// <summary>
        /// The parameter is the antenna selection as text ("1" or "2"); it is sent twice to the
        /// selected slot, as the Dialog20 diagnostics do; without a connection nothing is sent.
        /// </summary>
        public ICommand Diversity => new RelayCommand(e =>
        {
            var conn = ConnectionManager.Instance.Get(_currentRX.Address);
            _divControlCmd.Slot = SelectedSlot;
            _divControlCmd.Body = new[] { (byte)int.Parse(e as string) };
            conn?.Write(_divControlCmd.Build(), false);
            conn?.Write(_divControlCmd.Build(), false);
        });

        /// <summary>
        /// A reading with the highest and lowest value seen since the start or the last reset.
        /// </summary>
        public class PeakMinValue : ModelBase
        {
            private int _current;
            private int _peak;
            private int _min;
            private float _avgTime;

            public PeakMinValue(int peak, int min)
            {
                _peak = peak;
                _min = min;
            }

            public int Current
            {
                get => _current;
                set
                {
                    _current = value;
                    OnPropertyChanged();
                    if (value > Peak)
                        Peak = value;
                    if (value < Min)
                        Min = value;
                }
            }

            public int Peak
            {
                get => _peak;
                set
                {
                    _peak = value;
                    OnPropertyChanged();
                }
            }

            public int Min
            {
                get => _min;
                set
                {
                    _min = value;
                    OnPropertyChanged();
                }
            }

            public float AvgTime
            {
                get => _avgTime;
                set
                {
                    _avgTime = value;
                    OnPropertyChanged();
                }
            }
        }
    }
}
