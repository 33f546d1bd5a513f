/*
 * Updates the decoders of the chosen receiver slots in two phases. The constructor routes the
 * update service's events into the bindable progress properties and seeds a phase map, keyed by
 * slot number plus one, with every slot at Initiate. Each run of the programming action goes
 * through all slots for phase 1 and then, after one info dialog, through them again for phase 2,
 * skipping slots whose phase marks them as finished and stopping at the first failure. The loop
 * indices and the phase map are kept between runs, so running again resumes at the failed slot.
 * Closing the window cancels the running token and removes the port's connection.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using LorneDex.WS800.GUI.Utilities;
using LorneDex.WS800.GUI.View.Help;
using LorneDex.WS800.GUI.ViewModel.UpdateWizard.UpgradeFirmware;
using LorneDex.WS800.Repository.Connection;
using LorneDex.WS800.Repository.Threading;
using LorneDex.WS800.Translation.Properties;
using LorneDex.WS800.UpdateFirmware;
using LorneDex.WS800.UpdateFirmware.WS800.RX;
using log4net;

namespace LorneDex.WS800.GUI.ViewModel.UpdateWizard.WS800.UpdateFirmware.WS800.RX
{
    public class UpdateDecoderVM : UpdateFirmwareProgressVM
    {
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private CancellationTokenSource _cts;
        private readonly List<int> _slots;
        /// <summary>
        /// Keys are slot index plus one: slots {0, 2} give keys 1 and 3. A duplicate slot in the
        /// list makes Add throw.
        /// </summary>
        private readonly Dictionary<int, UpdatePhase> _phase;
        private readonly string _port;
        /// <summary>
        /// Not reset between runs, so a failed slot stays at the current position and the next run
        /// starts there.
        /// </summary>
        private int index;
        private int indexPhase2;

        /// <summary>
        /// Set once every slot has passed phase 1, so later runs go straight to phase 2.
        /// </summary>
        private bool _skipPhase1;
        private bool _onPhase2;
        public bool IsSuccess { get; private set; }
        public bool Reopen { get; set; }

        public UpdateDecoderVM(Window window, string port, List<int> slot) : base(Resources.UpdateDecoder)
        {
            _currentWindow = window;
            _slots = slot;
            _port = port;
            _service = new UpdateDecoder(port);
            _service.UpdateEventHandler += _service_UpdateEventHandler;
            Programable = true;
            _phase = new Dictionary<int, UpdatePhase>();
            foreach (var i in slot)
            {
                _phase.Add(i + 1, UpdatePhase.Initiate);
            }

            _currentWindow.Closing += _currentWindow_Closing;
        }

        /// <summary>
        /// Cancelling stops pending update tasks, and the connection is removed from the manager on
        /// every close.
        /// </summary>
        private void _currentWindow_Closing(object sender, CancelEventArgs e)
        {
            _cts?.Cancel();
            ConnectionManager.Instance.Remove(_port);
        }

        /// <summary>
        /// Translates service callbacks into property changes; parameters carry event-specific
        /// values, such as total size for LoadFirmwareDone or the packet position and a resend flag
        /// for SendImagePacket.
        /// </summary>
        private void _service_UpdateEventHandler(UpdateEventType type, params object[] parameters)
        {
            switch (type)
            {
                case UpdateEventType.Start:
                    logger.Info($"Start updating phase: {GetPhase(_service.UpdatingSlot)} on slot {_service.UpdatingSlot}");
                    // Disables programming while a slot is updating; only Timedout and the end of
                    // ProgramingAction enable it again.
                    Programable = false;
                    break;
                case UpdateEventType.LoadFirmwareDone:
                    ProgressMax = Convert.ToInt32(parameters[0]);
                    break;
                case UpdateEventType.SendInitCommand:
                    State = string.Format(Resources.UpdateDecoderStart, _service.UpdatingSlot);
                    break;
                case UpdateEventType.SendImagePacket:
                    Status = $"{ProgressValue}/{ProgressMax} bytes";
                    ProgressValue = Convert.ToInt32(parameters[0]);
                    State = Convert.ToBoolean(parameters[1]) == false
                        ? string.Format(Resources.UpdateDecoderStart, _service.UpdatingSlot)
                        : Resources.UpdateDecoderResend;
                    break;
                case UpdateEventType.Done:
                    // The only place that sets IsSuccess to true during an update, so after each
                    // slot it shows whether Done was raised.
                    IsSuccess = true;
                    break;
                case UpdateEventType.Error:
                    Console.WriteLine("error");
                    State = (parameters[0] as Exception).Message;
                    break;
                case UpdateEventType.Timedout:
                    State = string.Format(Resources.UpdateTimeout, _service.UpdatingSlot);
                    // The dialog needs the UI thread, and programming is enabled again only after
                    // it is dismissed.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        MessageDialog.ShowInfo(State, "UPGRADE_RX_FAIL_REBOOT", _currentWindow, MessageBoxButton.OK);
                        Programable = true;
                    });
                    break;
                case UpdateEventType.Canceled:
                    State = string.Format(Resources.UpdateCanceled, _service.UpdatingSlot);
                    break;
                case UpdateEventType.UpdateTime:
                    Utilities.Help.UpdateSetting("deTime", Convert.ToInt32(parameters[0]));
                    break;
                // Matches the enum's zero value and ignores it.
                case default(UpdateEventType):
                    break;
                default:
                    Console.WriteLine(type);
                    break;
            }
        }

        public override bool CanExecuteProgramingAction(object obj)
        {
            return true;
        }

        /// <summary>
        /// async void, so it returns to the caller at the first await while the slots are updated
        /// one after another in background tasks.
        /// </summary>
        public override async void ProgramingAction(object obj)
        {
            // Falls back to 3 when the stored setting is missing or not an int, and writes the
            // value back so it is present afterwards.
            var time = Utilities.Help.LoadSetting("deTime") as int? ?? 3;
            Utilities.Help.UpdateSetting("deTime", time);
            BackgroundReadThread.Instance.Stop();

            _cts = new CancellationTokenSource();
            _service.Token = _cts;

            // Starts true so an empty slot list counts as success: no loop body runs, phase 1 is
            // marked done, the dialog is shown, and Done is set.
            IsSuccess = true;


            (_service as UpdateDecoder).Time = time;

            if (_skipPhase1 == false)
            {
                _onPhase2 = false;

                for (; index < _slots.Count; index++)
                {
                    await Task.Run(() =>
                    {
                        IsSuccess = false;
                        _service.UpdatingSlot = _slots[index] + 1;
                        // Slots at Initiate are sent with FirstPhase true and slots at FirstPhase
                        // with it false; slots already at SecondPhase are treated as successful
                        // and skipped.
                        switch (GetPhase(_service.UpdatingSlot))
                        {
                            case UpdatePhase.Initiate:
                                (_service as UpdateDecoder).FirstPhase = true;
                                break;

                            case UpdatePhase.FirstPhase:
                                (_service as UpdateDecoder).FirstPhase = false;
                                break;

                            default:
                                IsSuccess = true;
                                return;
                        }

                        logger.Info($"Start updating phase 1 on slot {_service.UpdatingSlot}");
                        _service.Update();

                    }, _cts.Token);

                    if (IsSuccess)
                    {
                        logger.Info($"Success phase 1 on slot {_service.UpdatingSlot}");
                        ChangeToPhase1(_service.UpdatingSlot);
                    }
                    else
                    {
                        logger.Info($"Failed phase 1 on slot {_service.UpdatingSlot}, skiping...");
                        // A phase 1 failure puts the slot back at Initiate and ends the loop
                        // without advancing index.
                        ChangeToPhaseInit(_service.UpdatingSlot);
                        break;
                    }
                }

                // True here only if the loop ended without breaking, which means every slot
                // passed.
                if (IsSuccess)
                {
                    _skipPhase1 = true;
                }
            }

            if (_skipPhase1)
            {
                // _onPhase2 keeps the phase 2 dialog from showing again when a later run resumes
                // phase 2 after a failure.
                if (!_onPhase2)
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        _onPhase2 = true;
                        MessageDialog.ShowInfo("UPGRADE_RX_DECODER_PHASE2",
                            "UPGRADE_RX_SUCCESS_REBOOT", _currentWindow, MessageBoxButton.OK);
                    });
                }

                for (; indexPhase2 < _slots.Count; indexPhase2++)
                {
                    await Task.Run(() =>
                        {
                            IsSuccess = false;
                            _service.UpdatingSlot = _slots[indexPhase2] + 1;
                            switch (GetPhase(_service.UpdatingSlot))
                            {
                                case UpdatePhase.Initiate:
                                    (_service as UpdateDecoder).FirstPhase = true;
                                    break;

                                case UpdatePhase.FirstPhase:
                                    (_service as UpdateDecoder).FirstPhase = false;
                                    break;

                                default:
                                    IsSuccess = true;
                                    return;
                            }

                            _service.Update();

                        }, _cts.Token);

                    if (IsSuccess)
                    {
                        logger.Info($"Success phase 2 on slot {_service.UpdatingSlot}");
                        ChangeToPhase2(_service.UpdatingSlot);
                    }
                    else
                    {
                        // A phase 2 failure leaves the slot at FirstPhase, so the retry sends it
                        // with FirstPhase false.
                        ChangeToPhase1(_service.UpdatingSlot);
                        logger.Info($"Failed phase 2 on slot {_service.UpdatingSlot}, skiping...");
                        break;
                    }
                }

                if (IsSuccess)
                {
                    Done = true;
                    State = Resources.UPGRADE_RX_SUCCESS;
                }
            }

            // Enabled again at the end whatever the result, so the user can retry from the kept
            // indices.
            Programable = true;
        }

        private void ChangeToPhase2(int updatingSlot)
        {
            _phase[updatingSlot] = UpdatePhase.SecondPhase;
        }

        private void ChangeToPhase1(int updatingSlot)
        {
            _phase[updatingSlot] = UpdatePhase.FirstPhase;
        }

        private void ChangeToPhaseInit(int updatingSlot)
        {
            _phase[updatingSlot] = UpdatePhase.Initiate;
        }

        private UpdatePhase GetPhase(int updatingSlot)
        {
            return _phase[updatingSlot];
        }

        /// <summary>
        /// Requires compressed to be true and hub at least 6.1, mux at least 3.1 and fpga at least
        /// 3.5, because CompareTo greater than -1 means equal or newer. For example, hub 6.0.9
        /// compares below 6.1 and gives false. Any string that Version.Parse rejects also gives
        /// false.
        /// </summary>
        public static bool CanUpdateDecoder(string hub, string mux, string fpga, bool compressed)
        {
            try
            {
                var ch = System.Version.Parse(hub);
                var cm = System.Version.Parse(mux);
                var cf = System.Version.Parse(fpga);

                return compressed && ch.CompareTo(System.Version.Parse("6.1")) > -1 && cm.CompareTo(System.Version.Parse("3.1")) > -1 &&
                       cf.CompareTo(System.Version.Parse("3.5")) > -1;
            }
            catch
            {
            }

            return false;
        }

        public override void Window_Loaded(object obj)
        {
            // Without a port there is nothing to update, so an error is shown over the owner
            // window and this window closes.
            if (string.IsNullOrEmpty(_port))
            {
                MessageDialog.ShowError("COMMON_ERROR", "DEVICE_NOT_FOUND",
                    _currentWindow.Owner, MessageBoxButton.OK, MessageBoxImage.Hand);
                _currentWindow.Close();
            }
        }
    }
}
