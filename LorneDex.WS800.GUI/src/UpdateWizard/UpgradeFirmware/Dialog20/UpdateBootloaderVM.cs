/*
 * Runs a bootloader update through the UpdateBootloader service and mirrors each reported step
 * into the shared progress view model's State, Status, progress and Waiting properties. The
 * constructor builds the service from the two port names. ProgramingAction starts it, and the
 * event handler translates every event into text. Error, Timedout and Done end the run by setting
 * Done. Window_Loaded closes the dialog at once when either port is missing.
 */
using LorneDex.WS800.GUI.Utilities;
using System;
using LorneDex.WS800.GUI.View.Help;
using System.Threading.Tasks;
using System.Windows;
using LorneDex.WS800.UpdateFirmware;
using log4net;
using System.Reflection;
using LorneDex.WS800.UpdateFirmware.Dialog20.RX;

namespace LorneDex.WS800.GUI.ViewModel.UpdateWizard.UpgradeFirmware.Dialog20
{
    class UpdateBootloaderVM : UpdateFirmwareProgressVM
    {
        private readonly string _masterPort;
        private readonly string _updatePort;

        /// <summary>
        /// The title depends on whether the update port is the master port itself or a different
        /// one, choosing between two help strings.
        /// </summary>
        public UpdateBootloaderVM(Window current, string masterPort, string updatePort) : base("")
        {
            _currentWindow = current;
            _masterPort = masterPort;
            _updatePort = updatePort;
            _service = new UpdateBootloader(masterPort, updatePort);
            _service.UpdateEventHandler += UpdateBootloader_UpdateEventHandler;
            Programable = true;
            Title = masterPort == updatePort ? Help.GetUIString("UpdateDialog20MBootloader") : Help.GetUIString("UpdateDialog20SBootloader");
        }

        public bool IsSuccess { get; internal set; }

        /// <summary>
        /// Update is called before Programable is cleared, so the button is disabled only after the
        /// service has been asked to start.
        /// </summary>
        public override void ProgramingAction(object obj)
        {
            _service.Update();
            Programable = false;
        }       

        public override bool CanExecuteProgramingAction(object obj)
        {
            return true;
        }

        /// <summary>
        /// Being async void, the handler returns control to the service at its first await. Only
        /// the rest of this handler, including the final Done check, runs after the delay.
        /// </summary>
        private async void UpdateBootloader_UpdateEventHandler(UpdateEventType type, params object[] parameters)
        {
            switch (type)
            {
                case UpdateEventType.LoadFirmware:
                    this.Waiting = true;
                    this.State = Help.GetUIString("UpdateLoadFirmware");
                    break;
                case UpdateEventType.LoadFirmwareDone:
                    this.State = "LoadFirmwareDone";
                    this.ProgressMax = Convert.ToInt32(parameters[0]);
                    break;
                case UpdateEventType.SendInitCommand:
                    this.State = Help.GetUIString("UPGRADE_HUB_DFU");
                    // The delay holds back only the end of this handler, not the service. That
                    // leaves the step text on screen for about a second before any later event
                    // replaces it.
                    await Task.Delay(1000);
                   break;
                case UpdateEventType.SendStartPacket:
                    this.State = Help.GetUIString("UpdateDialog20StartPkg");
                    await Task.Delay(1000);
                    break;
                case UpdateEventType.SendInitPacket:
                    this.State = Help.GetUIString("UpdateDialog20InitPkg");
                    await Task.Delay(1000);
                    break;
                case UpdateEventType.SendImagePacket:
                    this.Waiting = false;
                    this.State = Help.GetUIString("UpdateDialog20ImagePkg");
                    this.ProgressValue = Convert.ToInt32(parameters[0]);
                    // Shows count over total. For example, packet 120 of a 480-packet image gives
                    // "120/480".
                    this.Status = $"{ProgressValue}/{ProgressMax}";
                    break;
                case UpdateEventType.SendImagePacketDone:
                    this.Waiting = true;
                    this.Status = "";
                    break;
                case UpdateEventType.SendStopPacket:
                    this.State = Help.GetUIString("UpdateDialog20StopPkg");
                    await Task.Delay(500);
                    break;
                case UpdateEventType.Done:
                    this.Waiting = false;
                    this.State = Help.GetUIString("UPGRADE_HUB_DONE");
                    this.Done = true;
                    this.IsSuccess = true;
                    this.ProgressValue = 0;
                    break;
                // The exception is written to debug output and the log, then shown in a dialog.
                // Dispatcher.Invoke runs the dialog on the UI thread and waits for it before the
                // state changes to the failed text.
                case UpdateEventType.Error:
                    System.Diagnostics.Debug.WriteLine(parameters[0]);
                    Exception failedException = (Exception)parameters[0];
                    logger.Error(failedException);
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        MessageDialog.ShowError("COMMON_ERROR",
                            failedException.Message, this._currentWindow);
                    });
                    this.State = Help.GetUIString("UPGRADE_HUB_FAILED");
                    break;
                case UpdateEventType.Timedout:
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        // The dialog appears only while this window is active. Its text includes
                        // the current State, so it names the step that was running when the
                        // timeout happened.
                        if(this._currentWindow.IsActive) {
                           MessageDialog.ShowError("COMMON_ERROR",
                            Help.GetUIString("UPGRADE_HUB_TIMED_OUT", this.State), this._currentWindow);
                        }
                    });
                    this.State = Help.GetUIString("UPGRADE_HUB_FAILED");
                    break;
                default:
                    this.State = "????????";
                    break;
            }

            // Done is set whenever the event type shares a bit with Error, Timedout or Done, which
            // ends the run for all three outcomes.
            if ((type & (UpdateEventType.Error | UpdateEventType.Timedout |
                         UpdateEventType.Done)) != 0)
            {
                this.Done = true;
                Console.WriteLine(type);
            }
        }

        public override void Window_Loaded(object obj)
        {
            if (this._masterPort == null || this._updatePort == null)
            {
                // The error is owned by the dialog's owner window because this window is closed
                // right after it.
                MessageDialog.ShowError("COMMON_ERROR", "DEVICE_NOT_FOUND",
                    this._currentWindow.Owner);
                this._currentWindow.Close();
            }
        }

        private static readonly ILog logger =
            LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
