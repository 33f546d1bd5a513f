/*
 * Runs a factory diagnostics window for one receiver. It offers front-panel button checks, GPIO
 * and PLink loopback checks, per-slot antenna RF checks, a transmitter RF check and a live BER
 * monitor, plus setters and commands that push test-mode and diversity settings to the device.
 * Each test is an async loop started by a command: it calls StopAll, waits 150 ms, creates its own
 * CancellationTokenSource, then polls either the device (request/reply through
 * ThreadingUtils.ExecuteAsync) or the receiver's slot state until it passes, fails or is
 * cancelled. Settings go straight to the connection through two shared Command templates whose
 * Slot and Body are overwritten before each Build. Closing the window cancels every loop, and the
 * Master/Slave choice sets Slot, which is the target of every test-mode write.
 */
using log4net;
using System.Reflection;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using LorneDex.WS800.Common.MVVM;
using LorneDex.WS800.Model;
using LorneDex.WS800.Model.Command;
using LorneDex.WS800.Model.Connection;
using LorneDex.WS800.Model.Slot;
using LorneDex.WS800.Model.SystemStatus;
using LorneDex.WS800.Repository.Command.Extension;
using LorneDex.WS800.Repository.Connection;
using LorneDex.WS800.Repository.Threading;
using static System.FormattableString;

namespace LorneDex.WS800.GUI.ViewModel.Factory
{
    /// <summary>
    /// Serves one window and one receiver, both fixed in the constructor; every command and setting
    /// below targets that receiver's address and connection.
    /// </summary>
    class RenlatoDiagnosticsVM : ViewModelBase
    {
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #region Private

        /// <summary>
        /// One cancellation source per loop. Each loop creates a fresh one when it starts, and
        /// StopAll cancels whichever ones exist, so starting any test stops every other.
        /// </summary>
        private CancellationTokenSource _rxPanelTestCts;
        private CancellationTokenSource _frontPanelTestCts;
        private CancellationTokenSource _gpioTestCts;
        private CancellationTokenSource _pLinkTestCts;
        private CancellationTokenSource _rxRFTestCts;
        /// <summary>
        /// Serves both antenna phases of slot 2, as _rxRFTestCts does for slot 1.
        /// </summary>
        private CancellationTokenSource _rxRFTest2Cts;
        private CancellationTokenSource _txRFTestCts;
        private CancellationTokenSource _diagnosticsCts;

        private readonly Receiver _currentRX;
        private readonly Window _current;
        private readonly IConnection _conn;
        /// <summary>
        /// Templates built once in the constructor and reused by the send helpers; _divControlCmd
        /// and _testModeCmd get their Slot and Body overwritten on every send.
        /// </summary>
        private readonly Command _oledTest;
        private readonly Command _gpioTest;
        private readonly Command _pLinkTest;
        private readonly Command _divControlCmd;
        private readonly Command _testModeCmd;

        /// <summary>
        /// Backs Slave; Master keeps its own flag in _master, and each setter rewrites Slot on its
        /// own.
        /// </summary>
        private bool _slave;
        /// <summary>
        /// Per-slot BER event statistics for the diagnostics loop: the number of ticks with
        /// non-zero BER and the sum of the tick gaps before them. ResetTime zeroes them.
        /// </summary>
        private int _ber1Count;
        private int _total1Time;
        private int _ber2Count;
        private int _total2Time;
        /// <summary>
        /// True while the diagnostics loop runs; CurrentIndexTab checks it so returning to the
        /// diagnostics tab does not start a second loop.
        /// </summary>
        private bool _isRun;

        /// <summary>
        /// Colours for RFTest.Color: black while testing, green on a full pass, red on any failure.
        /// </summary>
        private readonly Brush _red = new SolidColorBrush(Colors.Red);
        private readonly Brush _green = new SolidColorBrush(Colors.Green);
        private readonly Brush _black = new SolidColorBrush(Colors.Black);

        #endregion Private

        #region Public

        /// <summary>
        /// FrontPanelMaster and FrontPanelSlave hold the two-panel test's flags; FrontPanel holds
        /// the single-panel test's.
        /// </summary>
        public PanelTest FrontPanelMaster { get; set; } = new PanelTest();
        public PanelTest FrontPanelSlave { get; set; } = new PanelTest();
        public PanelTest FrontPanel { get; set; } = new PanelTest();

        public RFTest Slot1RF { get; set; } = new RFTest();
        public RFTest Slot2RF { get; set; } = new RFTest();
        public RFTest TXRF { get; set; } = new RFTest();

        /// <summary>
        /// Slot1Per and Slot2Per get the latest BER on each diagnostics tick; Slot1Time and
        /// Slot2Time count ticks since the last non-zero BER and hold the derived AvgTime.
        /// </summary>
        public DiagnostiscVM.PeakMinValue Slot1Per { get; set; } = new DiagnostiscVM.PeakMinValue(0, 255);
        public DiagnostiscVM.PeakMinValue Slot2Per { get; set; } = new DiagnostiscVM.PeakMinValue(0, 255);
        public DiagnostiscVM.PeakMinValue Slot1Time { get; set; } = new DiagnostiscVM.PeakMinValue(0, 255);
        public DiagnostiscVM.PeakMinValue Slot2Time { get; set; } = new DiagnostiscVM.PeakMinValue(0, 255);

        /// <summary>
        /// Values sent by TestModeCmd for modes 5 to 10. All but RXAudioTime go out as a single
        /// byte, so only their low 8 bits reach the device.
        /// </summary>
        public int TXStatusTime { get; set; } = 83;
        public int TXScanTime { get; set; } = 85;
        public int RXScanTime { get; set; } = 50;
        public int RXAdvTime { get; set; } = 81;
        public int RXTelem { get; set; } = 31;
        /// <summary>
        /// 286 exceeds one byte, so mode 8 splits it into high byte 1 and low byte 30.
        /// </summary>
        public int RXAudioTime { get; set; } = 286;

        private bool _master = true;
        /// <summary>
        /// These initial values are never sent by themselves; the device gets a setting only when
        /// its setter sees a different value.
        /// </summary>
        private int _crcMaxError = 15;
        private int _audioMaxError = 15;
        private int _freqMaxError = 7;
        private int _DiversityThreshold = 3;
        /// <summary>
        /// A negative value is sent as its low byte, so -1 would go out as 255.
        /// </summary>
        private int _RXPower = -1;

        #endregion Public

        /// <summary>
        /// Looks up the connection for the receiver's address once. The fire-and-forget writes use
        /// it with null checks, so a null lookup makes those writes do nothing, while the
        /// request/reply tests still go through ThreadingUtils by address.
        /// </summary>
        public RenlatoDiagnosticsVM(Window current, Receiver currrentRX)
        {
            _current = current;
            _currentRX = currrentRX;
            _conn = ConnectionManager.Instance.Get(_currentRX.Address);

            _oledTest = new Command { Id = RenlatoCommandType.OLEDTest };
            _gpioTest = new Command { Id = RenlatoCommandType.GPIOTest };
            // The PLink request is sent as is with an empty body; the OLED and GPIO templates are
            // turned into requests by ToCommand with a value at each send.
            _pLinkTest = new Command { Id = RenlatoCommandType.PLinkTest, Body = new byte[0] };
            _divControlCmd = new Command { Id = CommandType.DivControl };
            _testModeCmd = new Command { Id = RenlatoCommandType.TestMode };

            // Closing the window cancels every running loop so none keeps polling the device
            // afterwards.
            _current.Closed += (o, e) =>
            {
                StopAll();

                logger.Info("Closed diagnostics");
            };
        }

        #region RX Panel Tests

        private string _rxTest;
        /// <summary>
        /// Status text for the two-panel test: it cycles from "Testing" up to "Testing....." while
        /// waiting and ends as the pass message.
        /// </summary>
        public string RXTest
        {
            get => _rxTest;
            set
            {
                _rxTest = value;
                OnPropertyChanged(nameof(RXTest));
            }
        }

        /// <summary>
        /// Reading this property returns a new RelayCommand each time. The loop polls the device
        /// until all eight buttons on both panels have been seen or the test is cancelled.
        /// </summary>
        public ICommand RXFrontPanelTest => new RelayCommand(async _ =>
        {
            logger.Info("Start RXFrontPanelTest");

            // Cancel any other test, then give loops that poll every 50–100 ms time to see the
            // cancellation before this test creates its own source.
            StopAll();
            await Task.Delay(150);

            // Clear both panels so buttons seen in a previous run do not count.
            FrontPanelMaster.Btn1 = false;
            FrontPanelMaster.Btn2 = false;
            FrontPanelMaster.Btn3 = false;
            FrontPanelMaster.Btn4 = false;

            FrontPanelSlave.Btn1 = false;
            FrontPanelSlave.Btn2 = false;
            FrontPanelSlave.Btn3 = false;
            FrontPanelSlave.Btn4 = false;

            _rxPanelTestCts = new CancellationTokenSource();
            try
            {
                var ledCounter = 0;
                var f = 1;
                while (!_rxPanelTestCts.IsCancellationRequested)
                {
                    // ledCounter runs 1..11 then 0. f is 0 for counters 0–3, 5 for 4–7 and 10 for
                    // 8–11: the first three polls send 0, counter 4 sends 5, counter 8 sends 10,
                    // and counter 0 sends 0 again.
                    ledCounter++;
                    if (ledCounter == 12)
                        ledCounter = 0;

                    f = ledCounter < 4 ? 0 : (ledCounter < 8 ? 5 : 10);
                    // The reply byte is promoted to int and complemented, so a cleared reply bit
                    // reads as set: a reply of 0xFE sets bit 0 and marks master button 1. Bits 0–3
                    // map to the master panel and bits 4–7 to the slave panel. The else-if chain
                    // records only the lowest set bit per poll.
                    var oled = ~await SendOLEDTest(f, _rxPanelTestCts);
                    if (CheckOled(oled, 1))
                        FrontPanelMaster.Btn1 = true;
                    else if (CheckOled(oled, 2))
                        FrontPanelMaster.Btn2 = true;
                    else if (CheckOled(oled, 4))
                        FrontPanelMaster.Btn3 = true;
                    else if (CheckOled(oled, 8))
                        FrontPanelMaster.Btn4 = true;
                    else if (CheckOled(oled, 16))
                        FrontPanelSlave.Btn1 = true;
                    else if (CheckOled(oled, 32))
                        FrontPanelSlave.Btn2 = true;
                    else if (CheckOled(oled, 64))
                        FrontPanelSlave.Btn3 = true;
                    else if (CheckOled(oled, 128))
                        FrontPanelSlave.Btn4 = true;

                    // If all the buttons have been pressed, stop.
                    if (FrontPanelMaster.Btn1 && FrontPanelMaster.Btn2 && FrontPanelMaster.Btn3 && FrontPanelMaster.Btn4 && FrontPanelSlave.Btn1 && FrontPanelSlave.Btn2 && FrontPanelSlave.Btn3 && FrontPanelSlave.Btn4)
                    {
                        RXTest = "Button Test Passed!";
                        _rxPanelTestCts.Cancel();
                        logger.Info("Finished RXFrontPanelTest");
                        return;
                    }

                    // When RXTest is null the lifted comparison is false, so it is set to
                    // "Testing" (7 chars). Dots are then added until it is 12 long, after which it
                    // resets; the 19-char pass text left by an earlier run also resets.
                    if(RXTest?.Length < 12) RXTest += "."; else RXTest = "Testing";

                    await Task.Delay(100);
                }

                // Reached only when the loop ends by cancellation; a pass returns earlier.
                logger.Info("Stopped RXFrontPanelTest");
            }
            catch (Exception e)
            {
                // Any failure in the device exchange ends the test here, and the button flags keep
                // whatever state they had.
                logger.Error(e);
            }
        });
        #endregion

        #region Front Panel 
        private string _frontTest;
        public string FrontTest
        {
            get => _frontTest;
            set
            {
                _frontTest = value;
                OnPropertyChanged(nameof(FrontTest));
            }
        }

        /// <summary>
        /// Single-panel variant: it sends the same OLED request with a five-step pattern and
        /// watches only the low four reply bits.
        /// </summary>
        public ICommand FrontPanelTest => new RelayCommand(async _ =>
        {
            logger.Info("Start FrontPanelTest");

            StopAll();
            await Task.Delay(150);

            FrontPanel.Btn1 = false;
            FrontPanel.Btn2 = false;
            FrontPanel.Btn3 = false;
            FrontPanel.Btn4 = false;

            _frontPanelTestCts = new CancellationTokenSource();
            var ledCounter = 0;
            var ledVar = 1;
            try
            {
                while (!_frontPanelTestCts.IsCancellationRequested)
                {
                    ledCounter++;
                    // ledCounter cycles 1,2,3,4,0. ledVar becomes 2 and 3 at counters 1 and 2,
                    // stays 3 at counters 3 and 4, and becomes 1 at 0, so the device sees
                    // 2,3,3,3,1,2,3,...
                    if (ledCounter == 5)
                        ledCounter = 0;

                    if (ledCounter == 0)
                        ledVar = 1;
                    else if (ledCounter == 1)
                        ledVar = 2;
                    else if (ledCounter == 2)
                        ledVar = 3;

                    // Same complemented-reply decoding as the two-panel test, limited to bits 0–3.
                    var oled = ~await SendOLEDTest(ledVar, _frontPanelTestCts);
                    if (CheckOled(oled, 1))
                        FrontPanel.Btn1 = true;
                    else if (CheckOled(oled, 2))
                        FrontPanel.Btn2 = true;
                    else if (CheckOled(oled, 4))
                        FrontPanel.Btn3 = true;
                    else if (CheckOled(oled, 8))
                        FrontPanel.Btn4 = true;

                    // If all the buttons have been pressed, stop.
                    if (FrontPanel.Btn1 && FrontPanel.Btn2 && FrontPanel.Btn3 && FrontPanel.Btn4)
                    {
                        FrontTest = "Button Test Passed!";
                        logger.Info("Finished FrontPanelTest");
                        // This source is not cancelled on a pass; the next StopAll cancels it.
                        return;
                    }
                    if (FrontTest?.Length < 12) FrontTest += "."; else FrontTest = "Testing";

                    await Task.Delay(100);
                }

                logger.Info("Stopped FrontPanelTest");
            }
            catch (Exception e)
            {
                logger.Error(e);
            }
        });
        #endregion

        #region GPIO

        private bool? _gpioResult;
        /// <summary>
        /// Three states: null while a run is pending or after it threw, true on pass, false on
        /// fail.
        /// </summary>
        public bool? GPIOResult
        {
            get => _gpioResult;
            set
            {
                _gpioResult = value;
                OnPropertyChanged(nameof(GPIOResult));
            }
        }

        /// <summary>
        /// Asks the operator to fit the loopback cable and pauses the synchronize thread for an
        /// online receiver. It then makes two GPIO requests and compares the two low reply bits.
        /// </summary>
        public ICommand TestGPIO => new RelayCommand(async _ =>
        {
            try
            {
                logger.Info("Start TestGPIO");

                StopAll();
                await Task.Delay(150);

                _gpioTestCts = new CancellationTokenSource();
                var testHigh1 = 0;
                var testHigh2 = 0;
                var testLow1 = 0;
                var testLow2 = 0;

                GPIOResult = null;

                // The modal box blocks this handler until it is dismissed, so the requests start
                // only after the operator confirms.
                _ = MessageBox.Show(_current, "Please connect the GPIO test cable from the GPIO output to the GPIO input");

                // Stopped only for an online receiver; the finally block restarts it under the
                // same check whether the test passes, fails or throws.
                if (_currentRX.IsOnline)
                    RenlatoSynchronizeThread.Instance.Stop();

                var gpioOutput = await SendGPIOTest(0, _gpioTestCts);
                testHigh1 = gpioOutput & 1;
                testHigh2 = (gpioOutput >> 1) & 1;

                gpioOutput = await SendGPIOTest(3, _gpioTestCts);
                testLow1 = gpioOutput & 1;
                testLow2 = (gpioOutput >> 1) & 1;

                // A pass needs both low bits set in the reply to 0 and both clear in the reply to
                // 3. Replies 0x03 then 0x00 give true; 0x01 then 0x00 give false because bit 1 of
                // the first reply is clear. Higher bits are ignored.
                GPIOResult = testHigh1 == 1 && testHigh2 == 1 && testLow1 == 0 && testLow2 == 0;

                logger.Info("Finished TestGPIO");
            }
            catch (Exception e)
            {
                logger.Error(e);
            }
            finally
            {
                if (_currentRX.IsOnline)
                    RenlatoSynchronizeThread.Instance.Start();
            }
        });
        #endregion

        #region PLink
        private bool? _pLinkResult;
        public bool? PLinkResult
        {
            get => _pLinkResult;
            set
            {
                _pLinkResult = value;
                OnPropertyChanged(nameof(PLinkResult));
            }
        }

        /// <summary>
        /// Same flow as the GPIO test with a single request; any non-zero first body byte counts as
        /// a pass.
        /// </summary>
        public ICommand TestPLink => new RelayCommand(async _ =>
        {
            try
            {
                logger.Info("Start TestPLink");

                StopAll();
                await Task.Delay(150);

                _pLinkTestCts = new CancellationTokenSource();

                PLinkResult = null;

                _ = MessageBox.Show(_current, "Please connect the CAT5 test cable from the Plink output to the Plink input");

                if (_currentRX.IsOnline)
                    RenlatoSynchronizeThread.Instance.Stop();

                // An empty reply body makes the Body[0] read throw; the catch logs it and
                // PLinkResult stays null.
                var pLinkResult = await SendPlinkTest(_pLinkTestCts);

                PLinkResult = pLinkResult != 0;
                logger.Info("Finished TestPLink");
            }
            catch (Exception e)
            {
                logger.Error(e);
            }
            finally
            {
                if (_currentRX.IsOnline)
                    RenlatoSynchronizeThread.Instance.Start();
            }
        });

        #endregion

        #region RF

        /// <summary>
        /// Runs the left-antenna phase, then the right one only on a left pass; a failure (false)
        /// or cancellation (null) skips it. The prompt comes before StopAll, so other tests are
        /// stopped only after the operator dismisses it.
        /// </summary>
        public ICommand Slot1RFTest => new RelayCommand(async _ =>
        {
            logger.Info("Start Slot1RFTest");

            _ = MessageBox.Show(_current, "Please sync the test transmitter to receiver SLOT 1 and connect through 40 db attenuator");

            StopAll();
            await Task.Delay(150);

            var result = await TestSlot1LeftRF();
            
            if(result == true)
            {
                _ = await TestSlot1RightRF();
            }

            logger.Info("Stopped Slot1RFTest");

        });

        /// <summary>
        /// Slot-index-1 counterpart of Slot1RFTest; it logs only on start.
        /// </summary>
        public ICommand Slot2RFTest => new RelayCommand(async _ =>
        {
            logger.Info("Start Slot2RFTest");

            _ = MessageBox.Show(_current, "Please sync the test transmitter to receiver SLOT 2 and connect through 40 db attenuator");

            StopAll();
            await Task.Delay(150);

            var result = await TestSlot2LeftRF();
            
            if(result == true)
            {
                _ = await TestSlot2RightRF();
            }
        });

        /// <summary>
        /// Samples slot 0 every 100 ms. Each sample with non-zero Ber adds an error, and Progress
        /// rises by one per sample while the transmitter is not Off. The verdict comes on the
        /// sample after Progress reaches 100 (101 samples, about 10 s plus delays), or at once when
        /// TxStatus reads Off. It passes only with zero errors and a transmitter still present.
        /// </summary>
        private async Task<bool?> TestSlot1LeftRF()
        {
            logger.Info("Start Slot1RFTest Left");
            // Created only here; the right-antenna phase reuses it, so one StopAll cancels either
            // phase.
            _rxRFTestCts = new CancellationTokenSource();
            Slot1RF.Status = "TESTING LEFT ANTENNA";
            Slot1RF.ErrorCount = 0;
            Slot1RF.Progress = 0;
            Slot1RF.Color = _black;
            // Diversity value 2 is sent for the left phase and 1 for the right phase, each twice.
            SendDivControl(0, 2);
            SendDivControl(0, 2);

            while (!_rxRFTestCts.IsCancellationRequested)
            {
                if (_currentRX.Slots[0].Ber > 0)
                    Slot1RF.ErrorCount++;

                if (Slot1RF.Progress < 100 && _currentRX.Slots[0].TxStatus != TxStatus.Off)
                    Slot1RF.Progress++;
                else
                {
                    // The deciding sample's Ber is counted before this check, so an error on the
                    // last sample still fails.
                    if (Slot1RF.ErrorCount == 0 && _currentRX.Slots[0].TxStatus != TxStatus.Off)
                    {
                        Slot1RF.Status = "Left Antenna PASSED";
                        // A left pass leaves Color black; green is set only after the right phase
                        // passes.
                        logger.Info("Finished Slot1RFTest Left");
                        return true;
                    }
                    Slot1RF.Status = _currentRX.Slots[0].TxStatus != TxStatus.Off ? "FAIL: Error Count Left Antenna" : "FAIL: No Transmitter Detected";
                    Slot1RF.Color = _red;
                    logger.Info(Invariant($"Stopped Slot1RFTest Left:: {Slot1RF.Status}"));

                    return false;
                }

                await Task.Delay(100);
            }

            logger.Info("Cancelled Slot1RFTest Left");

            // null means cancelled, which the caller treats as not passed.
            return null;
        }

        /// <summary>
        /// Same sampling and verdict as the left phase, but with diversity value 1, no new
        /// cancellation source, and green on pass.
        /// </summary>
        private async Task<bool?> TestSlot1RightRF()
        {
            logger.Info("Start Slot1RFTest Right");

            Slot1RF.Status = "TESTING RIGHT ANTENNA";
            Slot1RF.ErrorCount = 0;
            Slot1RF.Progress = 0;
            Slot1RF.Color = _black;
            SendDivControl(0, 1);
            SendDivControl(0, 1);

            // If StopAll ran after the left phase returned, this loop exits at once and returns
            // null.
            while (!_rxRFTestCts.IsCancellationRequested)
            {
                if (_currentRX.Slots[0].Ber > 0)
                    Slot1RF.ErrorCount++;

                if (Slot1RF.Progress < 100 && _currentRX.Slots[0].TxStatus != TxStatus.Off)
                    Slot1RF.Progress++;
                else
                {
                    if (Slot1RF.ErrorCount == 0 && _currentRX.Slots[0].TxStatus != TxStatus.Off)
                    {
                        Slot1RF.Status = "PASSED";
                        Slot1RF.Color = _green;
                        logger.Info("Finished Slot1RFTest Right");
                        logger.Info("Finished Slot1RFTest");
                        return true;
                    }
                    Slot1RF.Status = _currentRX.Slots[0].TxStatus != TxStatus.Off ? "FAIL: Error Count Right Antenna" : "FAIL: No Transmitter Detected";
                    Slot1RF.Color = _red;
                    logger.Info(Invariant($"Stopped Slot1RFTest Right:: {Slot1RF.Status}"));

                    return false;
                }

                await Task.Delay(100);
            }

            logger.Info("Cancelled Slot1RFTest Right");

            return null;
        }

        /// <summary>
        /// Slot-index-1 version of the left phase, with its own source _rxRFTest2Cts.
        /// </summary>
        private async Task<bool?> TestSlot2LeftRF()
        {
            logger.Info("Start Slot2RFTest LEFT");

            _rxRFTest2Cts = new CancellationTokenSource();
            Slot2RF.Status = "TESTING LEFT ANTENNA";
            Slot2RF.ErrorCount = 0;
            Slot2RF.Progress = 0;
            Slot2RF.Color = _black;
            SendDivControl(1, 2);
            SendDivControl(1, 2);

            while (!_rxRFTest2Cts.IsCancellationRequested)
            {
                if (_currentRX.Slots[1].Ber > 0)
                    Slot2RF.ErrorCount++;

                if (Slot2RF.Progress < 100 && _currentRX.Slots[1].TxStatus != TxStatus.Off)
                    Slot2RF.Progress++;
                else
                {
                    if (Slot2RF.ErrorCount == 0 && _currentRX.Slots[1].TxStatus != TxStatus.Off)
                    {
                        Slot2RF.Status = "Left Antenna PASSED";
                        logger.Info("Finished Slot2RFTest LEFT");
                        return true;
                    }
                    Slot2RF.Status = _currentRX.Slots[1].TxStatus != TxStatus.Off ? "FAIL: Error Count Left Antenna" : "FAIL: No Transmitter Detected";
                    Slot2RF.Color = _red;
                    logger.Info(Invariant($"Stopped Slot2RFTest LEFT:: {Slot2RF.Status}"));
                    return false;
                }

                await Task.Delay(100);
            }

            logger.Info("Cancelled Slot2RFTest LEFT ");

            return null;
        }

        /// <summary>
        /// Slot-index-1 version of the right phase; it reuses _rxRFTest2Cts from the left phase.
        /// </summary>
        private async Task<bool?> TestSlot2RightRF()
        {
            logger.Info("Start Slot2RFTest RIGHT");

            Slot2RF.Status = "TESTING RIGHT ANTENNA";
            Slot2RF.ErrorCount = 0;
            Slot2RF.Progress = 0;
            Slot2RF.Color = _black;
            SendDivControl(1, 1);
            SendDivControl(1, 1);

            while (!_rxRFTest2Cts.IsCancellationRequested)
            {
                if (_currentRX.Slots[1].Ber > 0)
                    Slot2RF.ErrorCount++;

                if (Slot2RF.Progress < 100 && _currentRX.Slots[1].TxStatus != TxStatus.Off)
                    Slot2RF.Progress++;
                else
                {
                    if (Slot2RF.ErrorCount == 0 && _currentRX.Slots[1].TxStatus != TxStatus.Off)
                    {
                        Slot2RF.Status = "PASSED";
                        Slot2RF.Color = _green;
                        logger.Info("Finished Slot2RFTest RIGHT");
                        logger.Info("Finished Slot2RFTest");
                        return true;
                    }
                    Slot2RF.Status = _currentRX.Slots[1].TxStatus != TxStatus.Off ? "FAIL: Error Count Right Antenna" : "FAIL: No Transmitter Detected";
                    Slot2RF.Color = _red;
                    logger.Info(Invariant($"Stopped Slot2RFTest RIGHT::{Slot2RF.Status}"));

                    return false;
                }

                await Task.Delay(100);
            }

            logger.Info("Cancelled Slot2RFTest RIGHT ");

            return null;
        }

        #endregion

        #region TXRF

        /// <summary>
        /// Judges the transmitter through slot 0 of this receiver with the same 100-sample rule,
        /// without forcing diversity. The status reads TESTING while the prompt is open.
        /// </summary>
        public ICommand TXRFTest => new RelayCommand(async _ =>
        {
            logger.Info("Start TXRFTest");

            StopAll();
            await Task.Delay(150);

            _txRFTestCts = new CancellationTokenSource();
            TXRF.Status = "TESTING";

            _ = MessageBox.Show(_current, "Please sync the test transmitter to receiver SLOT 1 and connect through 40 db attenuator");

            TXRF.ErrorCount = 0;
            TXRF.Progress = 0;
            TXRF.Color = _black;

            while (!_txRFTestCts.IsCancellationRequested)
            {
                // The loop only reads the receiver model's current slot values; it sends nothing
                // to the device.
                if (_currentRX.Slots[0].Ber > 0)
                    TXRF.ErrorCount++;

                if (TXRF.Progress < 100 && _currentRX.Slots[0].TxStatus != TxStatus.Off)
                    TXRF.Progress++;
                else
                {
                    if (TXRF.ErrorCount == 0 && _currentRX.Slots[0].TxStatus != TxStatus.Off)
                    {
                        TXRF.Status = "PASSED";
                        TXRF.Color = _green;
                        logger.Info("Finished TXRFTest");
                        return;
                    }
                    TXRF.Status = _currentRX.Slots[0].TxStatus != TxStatus.Off ? "FAIL: Error Count" : "FAIL: No Transmitter Detected";
                    TXRF.Color = _red;
                    logger.Info(Invariant($"Stopped TXRFTest:: {TXRF.Status}"));
                    return;
                }

                await Task.Delay(100);
            }

            logger.Info("Cancelled TXRFTest");
        });
        #endregion TXRF

        #region Diagnostics

        /// <summary>
        /// Target slot index for every SendTestMode call: 0 for master, 1 for slave. It raises no
        /// change notification.
        /// </summary>
        public int Slot { get; set; }

        public bool Master
        {
            get => _master;
            set
            {
                _master = value;
                // Clearing Master selects slot 1, so the Master and Slave setters each set Slot
                // regardless of the other flag.
                Slot = _master ? 0 : 1;
                OnPropertyChanged(nameof(Master));
            }
        }

        public bool Slave
        {
            get => _slave;
            set
            {
                _slave = value;
                Slot = _slave ? 1 : 0;
                OnPropertyChanged(nameof(Slave));
            }
        }

        /// <summary>
        /// CRCMaxError, AudioMaxError and FreqMaxError send value+1: setting 15 sends 16. Setting
        /// 255 sends 256, whose byte cast keeps 0 in the default unchecked context.
        /// </summary>
        public int CRCMaxError
        {
            get => _crcMaxError;
            set
            {
                // An unchanged value sends nothing and raises no notification.
                if (_crcMaxError != value)
                {
                    _crcMaxError = value;
                    OnPropertyChanged(nameof(CRCMaxError));
                    // The pair of calls puts four frames on the connection, since SendTestMode
                    // itself writes twice.
                    SendTestMode(Slot, 11, _crcMaxError + 1, 0);
                    SendTestMode(Slot, 11, _crcMaxError + 1, 0);
                }
            }
        }

        public int AudioMaxError
        {
            get => _audioMaxError;
            set
            {
                if (_audioMaxError != value)
                {
                    _audioMaxError = value;
                    OnPropertyChanged(nameof(AudioMaxError));
                    SendTestMode(Slot, 3, _audioMaxError + 1, 0);
                    SendTestMode(Slot, 3, _audioMaxError + 1, 0);
                }
            }
        }

        public int FreqMaxError
        {
            get => _freqMaxError;
            set
            {
                if (_freqMaxError != value)
                {
                    _freqMaxError = value;
                    OnPropertyChanged(nameof(FreqMaxError));
                    SendTestMode(Slot, 4, _freqMaxError + 1, 0);
                    SendTestMode(Slot, 4, _freqMaxError + 1, 0);
                }
            }
        }

        /// <summary>
        /// DiversityThreshold and RXPower send the value unchanged, with modes 17 and 19.
        /// </summary>
        public int DiversityThreshold
        {
            get => _DiversityThreshold;
            set
            {
                if (_DiversityThreshold != value)
                {
                    _DiversityThreshold = value;
                    OnPropertyChanged(nameof(DiversityThreshold));
                    SendTestMode(Slot, 17, _DiversityThreshold, 0);
                    SendTestMode(Slot, 17, _DiversityThreshold, 0);
                }
            }
        }

        public int RXPower
        {
            get => _RXPower;
            set
            {
                if (_RXPower != value)
                {
                    _RXPower = value;
                    OnPropertyChanged(nameof(RXPower));
                    SendTestMode(Slot, 19, _RXPower, 0);
                    SendTestMode(Slot, 19, _RXPower, 0);
                }
            }
        }

        /// <summary>
        /// Runs the BER monitor on a pool thread every 50 ms until cancelled. On a tick with
        /// non-zero BER, the tick gap is added to the total and AvgTime = total / count / 8.
        /// Example: BER on tick 16 and again 24 ticks later gives total 40, count 2, AvgTime 2.5;
        /// BER on every tick gives gaps of 1 and AvgTime 0.125.
        /// </summary>
        public virtual void StartDiagnostics()
        {
            logger.Info("Start StartDiagnostics");

            Task.Run(async () =>
            {
                // StopAll here also cancels an earlier diagnostics loop, so only the newest one
                // keeps sampling.
                StopAll();
                await Task.Delay(150);

                _diagnosticsCts = new CancellationTokenSource();

                _isRun = true;

                while (!_diagnosticsCts.IsCancellationRequested)
                {
                    // Overridable step that loads both slots' BER into Slot1Per and
                    // Slot2Per.Current before the statistics read them.
                    SetSlotPerTypeReceiver(_currentRX);

                    // Slot 1 BER Stats
                    Slot1Time.Current += 1;
                    if (Slot1Per.Current != 0)
                    {
                        _ber1Count += 1;
                        _total1Time += Slot1Time.Current;
                        // Float division keeps the fraction; the int total keeps growing by each
                        // gap until ResetTime.
                        Slot1Time.AvgTime = _total1Time / (float)_ber1Count / 8;
                        Slot1Time.Current = 0;
                    }

                    // Slot 2 BER Stats
                    Slot2Time.Current += 1;
                    if (Slot2Per.Current != 0)
                    {
                        _ber2Count += 1;
                        _total2Time += Slot2Time.Current;
                        Slot2Time.AvgTime = _total2Time / (float)_ber2Count / 8;
                        Slot2Time.Current = 0;
                    }

                    await Task.Delay(50);
                }

                logger.Info("Cancelled StartDiagnostics");

                _isRun = false;
            });
        }

        /// <summary>
        /// Zeroes the displayed current and peak BER; a running diagnostics loop refills Current on
        /// its next tick.
        /// </summary>
        public ICommand ResetPER => new RelayCommand(_ =>
        {
            Slot1Per.Current = 0;
            Slot1Per.Peak = 0;
            Slot2Per.Current = 0;
            Slot2Per.Peak = 0;
        });

        /// <summary>
        /// Clears the displayed average and tick gaps through the overridable hook, then the
        /// running totals, so the next average starts from new gaps.
        /// </summary>
        public ICommand ResetTime => new RelayCommand(_ =>
        {
            ResetTimeRenlato(_currentRX);

            _ber1Count = 0;
            _total1Time = 0;
            _ber2Count = 0;
            _total2Time = 0;
        });

        /// <summary>
        /// The command parameter must be a numeric string: a non-string parameter becomes null
        /// through as, and int.Parse throws on null or non-numeric text. The value goes to slot 0's
        /// diversity control as one byte.
        /// </summary>
        public ICommand DiversitySlot1 => new RelayCommand(e =>
        {
            var value = int.Parse(e as string);
            SendDivControl(0, value);
            SendDivControl(0, value);
        });

        public ICommand DiversitySlot2 => new RelayCommand(e =>
        {
            var value = int.Parse(e as string);
            SendDivControl(1, value);
            SendDivControl(1, value);
        });

        /// <summary>
        /// Sends one of the stored timing values for modes 5 to 10; any other parameter does
        /// nothing. Mode 8 splits RXAudioTime: 286 = 0x011E gives data1 1 and data2 30.
        /// </summary>
        public ICommand TestModeCmd => new RelayCommand(e =>
        {
            var value = int.Parse(e as string);

            switch (value)
            {
                case 5:
                    SendTestMode(Slot, 5, RXScanTime, 0);
                    SendTestMode(Slot, 5, RXScanTime, 0);
                    break;
                case 6:
                    SendTestMode(Slot, 6, RXAdvTime, 0);
                    SendTestMode(Slot, 6, RXAdvTime, 0);
                    break;
                case 7:
                    SendTestMode(Slot, 7, RXTelem, 0);
                    SendTestMode(Slot, 7, RXTelem, 0);
                    break;
                case 8:
                    SendTestMode(Slot, 8, RXAudioTime >> 8, RXAudioTime & 0xFF);
                    SendTestMode(Slot, 8, RXAudioTime >> 8, RXAudioTime & 0xFF);
                    break;
                case 9:
                    SendTestMode(Slot, 9, TXStatusTime, 0);
                    SendTestMode(Slot, 9, TXStatusTime, 0);
                    break;
                case 10:
                    SendTestMode(Slot, 10, TXScanTime, 0);
                    SendTestMode(Slot, 10, TXScanTime, 0);
                    break;
            }
        });

        /// <summary>
        /// SendAES through SendSquelch forward the parsed parameter unchanged as data1 of a fixed
        /// mode number to the selected slot; only the mode differs between them.
        /// </summary>
        public ICommand SendAES => new RelayCommand(e =>
        {
            var value = int.Parse(e as string);
            SendTestMode(Slot, 2, value, 0);
            SendTestMode(Slot, 2, value, 0);
        });

        public ICommand SendAHFSS => new RelayCommand(e =>
        {
            var value = int.Parse(e as string);
            SendTestMode(Slot, 1, value, 0);
            SendTestMode(Slot, 1, value, 0);
        });

        public ICommand SendRXLNA => new RelayCommand(e =>
        {
            var value = int.Parse(e as string);
            SendTestMode(Slot, 14, value, 0);
            SendTestMode(Slot, 14, value, 0);
        });

        public ICommand SendRXPA => new RelayCommand(e =>
        {
            var value = int.Parse(e as string);
            SendTestMode(Slot, 15, value, 0);
            SendTestMode(Slot, 15, value, 0);
        });

        public ICommand SendTXPA => new RelayCommand(e =>
        {
            var value = int.Parse(e as string);
            SendTestMode(Slot, 20, value, 0);
            SendTestMode(Slot, 20, value, 0);
        });

        public ICommand SendTXLNA => new RelayCommand(e =>
        {
            var value = int.Parse(e as string);
            SendTestMode(Slot, 16, value, 0);
            SendTestMode(Slot, 16, value, 0);
        });

        public ICommand SendRedundancy => new RelayCommand(e =>
        {
            var value = int.Parse(e as string);
            SendTestMode(Slot, 13, value, 0);
            SendTestMode(Slot, 13, value, 0);
        });

        public ICommand SendDiversityClear => new RelayCommand(e =>
        {
            var value = int.Parse(e as string);
            SendTestMode(Slot, 18, value, 0);
            SendTestMode(Slot, 18, value, 0);
        });

        public ICommand SendOLED => new RelayCommand(e =>
        {
            var value = int.Parse(e as string);
            SendTestMode(Slot, 21, value, 0);
            SendTestMode(Slot, 21, value, 0);
        });

        public ICommand SendSquelch => new RelayCommand(e =>
        {
            var value = int.Parse(e as string);
            SendTestMode(Slot, 12, value, 0);
            SendTestMode(Slot, 12, value, 0);
        });

        /// <summary>
        /// Starts the same loop as selecting the diagnostics tab, but does not check _isRun.
        /// </summary>
        public ICommand StartDiagnosticsCmd =>
            new RelayCommand(_ => { StartDiagnostics(); });

        private int _CurrentIndexTab;
        /// <summary>
        /// Selecting tab index 6 starts the diagnostics loop unless _isRun says one is already
        /// running; leaving the tab does not stop it.
        /// </summary>
        public int CurrentIndexTab
        {
            get => _CurrentIndexTab;
            set
            {
                _CurrentIndexTab = value;
                OnPropertyChanged(nameof(CurrentIndexTab));

                if (_CurrentIndexTab == 6)
                {
                    if(!_isRun)
                    StartDiagnostics();
                }
            }
        }

        #endregion Diagnostics

        #region Private

        /// <summary>
        /// Request/reply helpers share one pattern: ThreadingUtils.ExecuteAsync by address and
        /// connection type, with a 2 s timeout, 10 retries and the caller's cancellation source.
        /// The OLED and GPIO replies are converted with ToModel and cast to a byte.
        /// </summary>
        private async Task<byte> SendOLEDTest(int led, CancellationTokenSource cts) =>
            (byte)(await ThreadingUtils.ExecuteAsync(_oledTest.ToCommand(led), _currentRX.Address, _currentRX.ConType, timeout: TimeSpan.FromSeconds(2), cts: cts, retryTimes: 10))
                .ToModel();

        private async Task<byte> SendGPIOTest(int led, CancellationTokenSource cts) =>
            (byte)(await ThreadingUtils.ExecuteAsync(_gpioTest.ToCommand(led), _currentRX.Address, _currentRX.ConType, timeout: TimeSpan.FromSeconds(2), cts: cts, retryTimes: 10))
                .ToModel();

        /// <summary>
        /// Returns the first byte of the reply body as is; an empty body throws.
        /// </summary>
        private async Task<byte> SendPlinkTest(CancellationTokenSource cts) =>
            (await ThreadingUtils.ExecuteAsync(_pLinkTest, _currentRX.Address, _currentRX.ConType, timeout: TimeSpan.FromSeconds(2), cts: cts, retryTimes: 10)).Body[0];

        /// <summary>
        /// Builds the shared template for the given slot with a one-byte body (the value keeps its
        /// low 8 bits) and writes it; no reply is read here. A null connection skips the write.
        /// </summary>
        private void SendDivControl(int slot, int value)
        {
            _divControlCmd.Slot = slot;
            _divControlCmd.Body = new[] { (byte)value };
            _conn?.Write(_divControlCmd.Build(), false);
        }

        /// <summary>
        /// The body is mode, data1 and data2, each cut to its low byte. The frame is written twice
        /// per call, and every caller also calls this twice.
        /// </summary>
        private void SendTestMode(int slot, int mode, int data1, int data2)
        {
            _testModeCmd.Slot = slot;
            _testModeCmd.Body = new[] { (byte)mode, (byte)data1, (byte)data2 };
            _conn?.Write(_testModeCmd.Build(), false);
            _conn?.Write(_testModeCmd.Build(), false);
        }

        /// <summary>
        /// True when every bit of postion is set in oled; callers pass single-bit masks, so it
        /// tests one bit.
        /// </summary>
        private bool CheckOled(int oled, int postion) => (oled & postion) == postion;

        /// <summary>
        /// Sources never created are skipped, and cancelling an already-cancelled source has no
        /// further effect, so StopAll can run repeatedly.
        /// </summary>
        private void StopAll()
        {
            _rxPanelTestCts?.Cancel();
            _frontPanelTestCts?.Cancel();
            _gpioTestCts?.Cancel();
            _pLinkTestCts?.Cancel();
            _rxRFTestCts?.Cancel();
            _rxRFTest2Cts?.Cancel();
            _txRFTestCts?.Cancel();
            _diagnosticsCts?.Cancel();
        }

        /// <summary>
        /// Copies the BER of slots 0 and 1 of the receiver held by this view model into the two Per
        /// displays; derived view models can override it.
        /// </summary>
        protected virtual void SetSlotPerTypeReceiver(Receiver currentRX)
        {
            Slot1Per.Current = _currentRX.Slots[0].Ber;
            Slot2Per.Current = _currentRX.Slots[1].Ber;
        }

        /// <summary>
        /// Zeroes AvgTime and the tick gap for both slots; ResetTime clears the running totals
        /// after this returns.
        /// </summary>
        protected virtual void ResetTimeRenlato(Receiver currentRX)
        {
            Slot1Time.AvgTime = 0;
            Slot1Time.Current = 0;
            Slot2Time.AvgTime = 0;
            Slot2Time.Current = 0;
        }

        #endregion Private

        /// <summary>
        /// Four seen-pressed flags for one panel; every set raises a change notification, even when
        /// the value is unchanged.
        /// </summary>
        internal class PanelTest : ModelBase
        {
            private bool _btn1;
            private bool _btn2;
            private bool _btn3;
            private bool _btn4;

            public bool Btn1
            {
                get => _btn1;
                set
                {
                    _btn1 = value;
                    OnPropertyChanged(nameof(Btn1));
                }
            }

            public bool Btn2
            {
                get => _btn2;
                set
                {
                    _btn2 = value;
                    OnPropertyChanged(nameof(Btn2));
                }
            }

            public bool Btn3
            {
                get => _btn3;
                set
                {
                    _btn3 = value;
                    OnPropertyChanged(nameof(Btn3));
                }
            }

            public bool Btn4
            {
                get => _btn4;
                set
                {
                    _btn4 = value;
                    OnPropertyChanged(nameof(Btn4));
                }
            }
        }

        /// <summary>
        /// Display state for one RF test: the error sample count, progress from 0 to 100, status
        /// text and colour. Every set notifies.
        /// </summary>
        internal class RFTest : ModelBase
        {
            private int _errorCount;
            private int _progress;
            private bool _rfResult;
            private string _status;
            private Brush _color;

            public int ErrorCount
            {
                get => _errorCount;
                set
                {
                    _errorCount = value;
                    OnPropertyChanged(nameof(ErrorCount));
                }
            }

            public int Progress
            {
                get => _progress;
                set
                {
                    _progress = value;
                    OnPropertyChanged(nameof(Progress));
                }
            }

            public bool RFResult
            {
                get => _rfResult;
                set
                {
                    _rfResult = value;
                    OnPropertyChanged(nameof(RFResult));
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

            public Brush Color
            {
                get => _color;
                set
                {
                    _color = value;
                    OnPropertyChanged(nameof(Color));
                }
            }
        }
    }
}
