/*
 * Drives a three-stage firmware update dialog: sending the image to the master, forwarding it to
 * the slave, then applying it on the device, with one progress bar and two status lines per stage.
 * The constructor wires an UpdateMondo service, and every service event passes through one handler
 * that moves `_phase` forward and writes the matching progress and state properties. Window_Loaded
 * pauses the background sync threads and, in factory mode, offers the .mdo files found on disk.
 * ProgramingAction starts the service with a fresh cancellation source. Only the closing handler
 * can cancel that source, and WindowClosed restarts or stops the sync threads.
 */
using LorneDex.WS800.Common.MVVM;
using LorneDex.WS800.GUI.Utilities;
using LorneDex.WS800.GUI.View.Help;
using LorneDex.WS800.Repository.Threading;
using LorneDex.WS800.UpdateFirmware;
using LorneDex.WS800.UpdateFirmware.Dialog20.RX;
using log4net;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace LorneDex.WS800.GUI.ViewModel.UpdateWizard.Dialog20.UpdateFirmware
{
    public class UpdateMondoVM : UpgradeFirmware.UpdateFirmwareProgressVM
    {
        /// <summary>
        /// ProgressMax1 starts at 100 and is replaced by the value carried by LoadFirmwareDone.
        /// ProgressMax2 and ProgressMax3 keep these start values because nothing here assigns them,
        /// and ProgressMax3 is also copied into Progress3 when the on-device update completes.
        /// </summary>
        private int _progressMax1 = 100;
        private int _progressMax2 = 6000;
        private int _progressMax3 = 13000;            
        /// <summary>
        /// A new source is made on every ProgramingAction and given to the service. It is null
        /// until the first run, which is why the closing handler cancels it with a null-conditional
        /// call.
        /// </summary>
        private CancellationTokenSource _cts;
        /// <summary>
        /// Records which stage last reported progress: 0 none or finished, 1 master send, 2 slave
        /// send, 3 on-device update. Error and Timedout events use it to decide which status line
        /// receives the failure text.
        /// </summary>
        private int _phase;
        private int _progress1;
        private int _progress2;
        private int _progress3;
        /// <summary>
        /// In each pair, the xx1 string holds the running step text and the xx2 string holds the
        /// outcome text for stage x, so a failure never overwrites the step text.
        /// </summary>
        private string _state11;
        private string _state12;
        private string _state21;
        private string _state22;
        private string _state31;
        private string _state32;

        /// <summary>
        /// Holds the receiver device ID taken from the sync thread in StopSyncThread, so that
        /// StartSyncThread can put it back.
        /// </summary>
        private int _cacheId;
        private bool _isFactoryMode;
        private List<string> _mondoFiles;
        private string _mondoFile;

        /// <summary>
        /// The title is set from help strings. The file name given here is the initial MondoFile
        /// and remains selected unless factory mode finds .mdo files on load.
        /// </summary>
        public UpdateMondoVM(string masterPort, bool isSlaveConnected, bool factory, 
            string fileName,Window currentWindow) : base("")
        {
            this.Title = Help.GetUIString("MondoUpdateTitle");
            this.IsFactoryMode = factory;
            this._currentWindow = currentWindow;
            this.MondoFile = fileName;
            _service = new LorneDex.WS800.UpdateFirmware.Dialog20.RX.UpdateMondo(masterPort, isSlaveConnected);
            _service.UpdateEventHandler += _service_UpdateEventHandler;
        }

        /// <summary>
        /// Each event type maps to a fixed set of property writes. The progress events carry the
        /// current count in parameters[0], and Done resets the phase to 0 so that a later Error is
        /// shown as a plain message.
        /// </summary>
        private void _service_UpdateEventHandler(UpdateEventType type, params object[] parameters)
        {
            switch (type)
            {
                case UpdateEventType.SendImagePacket:
                    this._phase = 1;
                    this.State11 = Help.GetUIString("MondoSendToMasterPacket");
                    this.Progress1 = Convert.ToInt32(parameters[0]);
                    break;
                case UpdateEventType.Done:
                    this._phase = 0;
                    this.Done = true;
                    break;
                // The failure text goes to the outcome line of the current stage. For example, an
                // Error while `_phase` is 2 sets State22 and leaves State21 showing the slave-send
                // step.
                case UpdateEventType.Error:
                    switch (this._phase)
                    {
                        case 0:
                            // With no stage active, the exception's own message is shown in the
                            // first line, so parameters[0] is read as an Exception here.
                            this.State11 = (parameters[0] as Exception).Message;
                            break;
                        case 1:
                            this.State12 = Help.GetUIString("MondoSendFileFailed");
                            break;
                        case 2:
                            this.State22 = Help.GetUIString("MondoSendFileFailed");
                            break;
                        case 3:
                            this.State32 = Help.GetUIString("MondoSendFileFailed");
                            break;
                    }
                    break;
                // The image size reported by the service becomes the maximum of the first bar, and
                // SendImagePacketDone later fills the bar to exactly this value.
                case UpdateEventType.LoadFirmwareDone:
                    this.ProgressMax1 = Convert.ToInt32(parameters[0]);
                    break;
                case UpdateEventType.SendImagePacketDone:
                    this.Progress1 = this.ProgressMax1;
                    break;
                // Disabling Programable here also arms the closing warning, because the closing
                // handler only lets the window close silently while Programable or Done is true.
                case UpdateEventType.Start:
                    this.Programable = false;
                    break;
                case UpdateEventType.MondoUpdateMasterDone:
                    this.State12 = Help.GetUIString("MondoSendToMasterDone");
                    break;
                case UpdateEventType.MondoUpdateMasterFailed:
                    this.State12 = Help.GetUIString("MondoSendFileFailed");
                    break;
                case UpdateEventType.MondoSendImageToSlave:
                    _phase = 2;
                    this.State21 = Help.GetUIString("MondoSendToSlavePacket");
                    this.Progress2 = Convert.ToInt32(parameters[0]);
                    break;
                case UpdateEventType.MondoSendImageToSlaveFailed:
                    this.State22 = Help.GetUIString("MondoSendFileFailed");
                    break;
                case UpdateEventType.MondoSendImageToSlaveDone:
                    this.State22 = Help.GetUIString("MondoSendToSlaveDone");
                    break;
                case UpdateEventType.MondoUpdateFirmwareStartOnDevice:
                    _phase = 3;
                    this.State31 = Help.GetUIString("MondoUpdating");
                    this.Progress3 = Convert.ToInt32(parameters[0]);
                    break;
                // This is the only place IsSuccess is set. It clears the running text and fills
                // the third bar completely.
                case UpdateEventType.MondoUpdateFirmwareStartOnDeviceDone:
                    this.State31 = "";
                    this.State32 = Help.GetUIString("MondoUpdateDone");
                    this.IsSuccess = true;
                    this.Progress3 = ProgressMax3;
                    break;
                // Unlike Error, a timeout in phase 0 writes nothing.
                case UpdateEventType.Timedout:
                    switch (this._phase)
                    {
                        case 1:
                            this.State12 = Help.GetUIString("MondoSendFileFailed");
                            break;
                        case 2:
                            this.State22 = Help.GetUIString("MondoSendFileFailed");
                            break;
                        case 3:
                            this.State32 = Help.GetUIString("MondoSendFileFailed");
                            break;
                    }
                    break;
                // When no slave exists, the slave step line reports that it was skipped, and the
                // phase stays where it was.
                case UpdateEventType.SlaveDoesNotExisted:
                    this.State21 = Help.GetUIString("MondoSlaveSkipped");
                    break;
                case UpdateEventType.SendStartPacket:
                    break;
            }
        }
       
        public override bool CanExecuteProgramingAction(object obj)
        {
            return true;
        }

        /// <summary>
        /// A fresh cancellation source is created per run. The selected MondoFile is copied into
        /// the service before Update, so a file changed in the list after starting is not used.
        /// </summary>
        public override void ProgramingAction(object obj)
        {
            this._cts = new CancellationTokenSource();
            ((UpdateMondo)this._service).MondoFile = this.MondoFile;
            this._service.Token = this._cts;
            this._service.Update();
        }

        /// <summary>
        /// The sync threads stop first so that they do not use the port during the update. Factory
        /// mode replaces `programable` with whether any .mdo file exists.
        /// </summary>
        public override async void  Window_Loaded(object obj)
        {
            StopSyncThread();
            bool programable = true;
            if (IsFactoryMode)
            {
                LoadMondoFilesFromDisk(out programable);
            }
            // Programable is raised only after this 500 ms pause, and the closing handler is
            // attached after it as well, so a close during the pause is not intercepted.
            await Task.Delay(500);
            Programable = programable;
            this._currentWindow.Closing += _currentWindow_Closing;
        }

        /// <summary>
        /// Write, synchronize and read threads are stopped in this order. The receiver ID is saved
        /// into `_cacheId` and cleared to 0 between the synchronize and read stops.
        /// </summary>
        private void StopSyncThread()
        {
            BackgroundWriteThread.Instance.Stop();
            RenlatoSynchronizeThread.Instance.Stop();
            this._cacheId = RenlatoSynchronizeThread.Instance.CurrentReceiverDeviceID;
            RenlatoSynchronizeThread.Instance.CurrentReceiverDeviceID = 0;
            BackgroundReadThread.Instance.Stop();
        }

        /// <summary>
        /// The cached receiver ID is restored before any thread starts, so the synchronize thread
        /// resumes with the device it had before the update.
        /// </summary>
        private void StartSyncThread()
        {
            RenlatoSynchronizeThread.Instance.CurrentReceiverDeviceID = this._cacheId;
            BackgroundWriteThread.Instance.Start();
            BackgroundReadThread.Instance.Start();
            RenlatoSynchronizeThread.Instance.Start();                                
        }

        /// <summary>
        /// Lists the *.mdo files in the common application data folder, keeping only file names,
        /// and selects the first one returned. For example, two files give a two-item MondoFiles
        /// list and `programable` set to true. With none found, the list and MondoFile are left
        /// unchanged and `programable` is false.
        /// </summary>
        private void LoadMondoFilesFromDisk(out bool programable)
        {
            var fileSliceNames = Directory.GetFiles(Help.CommonApplicationData, "*.mdo");
            if(fileSliceNames.Length > 0)
            {
                this.MondoFiles =
                        new List<string>(from f in fileSliceNames select Path.GetFileName(f));
                this.MondoFile = this.MondoFiles[0];
                programable = true;
            }
            else
            {
                programable = false;
            }
        }

        /// <summary>
        /// Closing is allowed without asking before a run starts (Programable true) or after Done.
        /// Otherwise the user must confirm: OK cancels the running update and lets the window
        /// close, and Cancel keeps it open.
        /// </summary>
        private void _currentWindow_Closing(object sender, CancelEventArgs e)
        {
            if (this.Programable || this.Done)
            {
                return;
            }
            var result = MessageDialog.ShowWarning("COMMON_WARNING",
               "MondoCancelUpdateWarning", this._currentWindow, MessageBoxButton.OKCancel);
            if (result == MessageBoxResult.OK)
            {
                this._cts?.Cancel();
                e.Cancel = false;
            }
            else
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Each read returns a new command. Factory mode restarts the sync threads with the cached
        /// receiver ID, and other modes call StopSyncThread again.
        /// </summary>
        public ICommand WindowClosed
        {
            get
            {
                return new RelayCommand(p =>
                {
                    if (IsFactoryMode)
                    {
                        StartSyncThread();
                    }
                    else
                    {
                        StopSyncThread();
                    }
                });
            }
        }

        public int Progress1
        {
            get { return this._progress1; }
            set
            {
                this._progress1 = value;
                this.OnPropertyChanged(nameof(Progress1));
            }
        }

        public int Progress2
        {
            get { return this._progress2; }
            set
            {
                this._progress2 = value;
                this.OnPropertyChanged(nameof(Progress2));
            }
        }

        public int Progress3
        {
            get { return this._progress3; }
            set
            {
                this._progress3 = value;
                this.OnPropertyChanged(nameof(Progress3));
            }
        }

        public int ProgressMax1
        {
            get { return this._progressMax1; }
            set
            {
                this._progressMax1 = value;
                this.OnPropertyChanged(nameof(ProgressMax1));
            }
        }

        public int ProgressMax2
        {
            get { return this._progressMax2; }
            set
            {
                this._progressMax2 = value;
                this.OnPropertyChanged(nameof(ProgressMax2));
            }
        }

        public int ProgressMax3
        {
            get { return this._progressMax3; }
            set
            {
                this._progressMax3 = value;
                this.OnPropertyChanged(nameof(ProgressMax3));
            }
        }

        public string State11
        {
            get { return this._state11; }
            set
            {
                this._state11 = value;
                this.OnPropertyChanged(nameof(State11));
            }
        }

        public string State12
        {
            get { return this._state12; }
            set
            {
                this._state12 = value;
                this.OnPropertyChanged(nameof(State12));
            }
        }

        public string State21
        {
            get { return this._state21; }
            set
            {
                this._state21 = value;
                this.OnPropertyChanged(nameof(State21));
            }
        }

        public string State22
        {
            get { return this._state22; }
            set
            {
                this._state22 = value;
                this.OnPropertyChanged(nameof(State22));
            }
        }

        public string State31
        {
            get { return this._state31; }
            set
            {
                this._state31 = value;
                this.OnPropertyChanged(nameof(State31));
            }
        }

        public string State32
        {
            get { return this._state32; }
            set
            {
                this._state32 = value;
                this.OnPropertyChanged(nameof(State32));
            }
        }

        public bool IsFactoryMode
        {
            get { return this._isFactoryMode; }
            set
            {
                this._isFactoryMode = value;
                this.OnPropertyChanged(nameof(IsFactoryMode));
            }
        }

        public List<string> MondoFiles
        {
            get => this._mondoFiles;
            set
            {
                this._mondoFiles = value;
                this.OnPropertyChanged(nameof(MondoFiles));
            }
        }

        public string MondoFile
        {
            get => this._mondoFile;
            set
            {
                this._mondoFile = value;
                this.OnPropertyChanged(nameof(MondoFile));
            }
        }

        /// <summary>
        /// This is a plain auto-property, so no change notification is raised when it is set.
        /// </summary>
        public bool IsSuccess { get; set; }
    }
}
