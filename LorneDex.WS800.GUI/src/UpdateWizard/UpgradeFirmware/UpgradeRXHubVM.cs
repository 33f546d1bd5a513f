/*
 * Drives a window that flashes or recovers RX hub firmware through UpdateRXHubService. When the
 * window loads with admin rights, the WSearch and StorSvc Windows services are disabled and
 * stopped, and the start mode and running flag each had before are kept in two ServiceState
 * fields. The programming command hands the hub.dat file, and for a normal update the port, to the
 * service, whose UpdateFWEvent then drives the bound status, progress and button properties.
 * Closing the window, a DFU disconnect or an admin restart each put both services back from the
 * saved states, storage first and search second.
 */
using LorneDex.WS800.Common.MVVM;
using LorneDex.WS800.GUI.Utilities;
using LorneDex.WS800.GUI.View.Help;
using LorneDex.WS800.Repository.Connection;
using log4net;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace LorneDex.WS800.GUI.ViewModel.UpdateWizard.UpgradeFirmware
{
    public class UpgradeRXHubVM : ViewModelBase
    {
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Button caption; it becomes the recover caption after a failure and the close caption
        /// once a run ends, matching what ProgramingCommand does on the next click.
        /// </summary>
        private string _commandName = Help.GetUIString("UPGRADE_RX_HUB_START");
        private bool _needRestart;
        private string _waitingStatus;
        private string _programingStatus;
        private bool _inProgress;
        private bool _programable;
        private int _progressValue;
        private string _programingState;
        private int _progressMax = 100;
        private bool _running;
        private const string DISABLED = "Disabled";
        private const string MANUAL = "Manual";
        private readonly Window _currentWindow;
        private readonly UpdateRXHubService _service;
        /// <summary>
        /// When true, the next ProgramingCommand click only closes the window; set by the Done and
        /// Error states.
        /// </summary>
        private bool _done;
        /// <summary>
        /// When true, ProgramingCommand calls Recover instead of UpdateFW; set by the constructor
        /// argument or by a failed or device-not-found update.
        /// </summary>
        private bool _recover;
        private readonly string _port;
        private WindowService _searchService;
        private WindowService _storageService;
        /// <summary>
        /// Filled by WindowLoaded only when the process has admin rights; otherwise both states
        /// stay at their default, with a null StartMode, and both service fields stay null.
        /// </summary>
        private ServiceState _searchServiceState;
        private ServiceState _storageServiceState;

        public UpgradeRXHubVM(Window current, string port, bool recover = false)
        {
            _service = new UpdateRXHubService();
            _service.UpdateFWEvent += Service_UpdateFWEvent;
            _currentWindow = current;
            _port = port;
            _recover = recover;
            if (_recover)
            {
                CommandName = Help.GetUIString("UPGRADE_RX_HUB_RECOVER");
            }
            // Runs on every close attempt, including the one raised from the DFUDisconnected
            // state.
            _currentWindow.Closing += (s, e) =>
            {
                // While flashing, the user must confirm: OK drops every open connection and lets
                // the close go on, Cancel keeps the window open and returns before the cleanup
                // below.
                if (InProgress)
                {
                    if (MessageDialog.ShowWarning("COMMON_WARNING", "UPGRADE_RX_HUB_WARNING", _currentWindow, MessageBoxButton.OKCancel)
                    == MessageBoxResult.OK)
                    {
                        e.Cancel = false;
                        ConnectionManager.Instance.RemoveAll();
                    }
                    else
                    {
                        e.Cancel = true;
                        return;
                    }
                }

                // The service is disposed before the services are restored; each restore has its
                // own try so a storage failure still lets search be restored.
                _service.Dispose();
                try
                {
                    RestoreService(_storageService, _storageServiceState);
                }
                catch (Exception ex)
                {
                    logger.Error("Cannot restore Storage Service", ex);
                }
                try
                {
                    RestoreService(_searchService, _searchServiceState);
                }
                catch (Exception ex)
                {
                    logger.Error("Cannot restore Search Service", ex);
                }
            };

        }

        /// <summary>
        /// Maps each programming state reported by the service onto the bound properties. Because
        /// the ProgramingState setter appends, every assignment here adds one line to the on-screen
        /// log rather than replacing it, so Erase adds three lines.
        /// </summary>
        private void Service_UpdateFWEvent(object sender, UpdateRXHubService.UpdateFWEventArgs e)
        {
            switch (e.State)
            {
                case UpdateRXHubService.ProgramingState.Erase:
                    // Locking the button and setting InProgress makes the Closing handler ask for
                    // confirmation from here on.
                    Programable = false;
                    InProgress = true;
                    ProgramingState = Help.GetUIString("UPGRADE_RX_HUB_ERASING_TIME");
                    ProgramingState = Help.GetUIString("UPGRADE_RX_HUB_IGNORE");
                    ProgramingState = Help.GetUIString("UPGRADE_RX_HUB_FIND_DEVICE");
                    // Dispatcher.Invoke is synchronous, so the code that raised the event waits
                    // until the user dismisses the reboot dialog before the status below is set.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        MessageDialog.ShowInfo("COMMON_INFO", "UPGRADE_RX_HUB_REBOOT", _currentWindow);
                    });
                    ProgramingStatus = Help.GetUIString("UPGRADE_RX_HUB_IGNORE");
                    Running = true;
                    break;
                case UpdateRXHubService.ProgramingState.Reset:
                    ProgramingState = Help.GetUIString("UPGRADE_RX_HUB_WAITING_RESET");
                    break;
                case UpdateRXHubService.ProgramingState.FlashProg:
                    Programable = false;
                    InProgress = true;
                    ProgramingState = Help.GetUIString("UPGRADE_RX_HUB_PROGRAMING_FLASH");
                    ProgramingState = Help.GetUIString("UPGRADE_RX_HUB_IGNORE");
                    break;
                case UpdateRXHubService.ProgramingState.Verify:
                    ProgramingState = Help.GetUIString("UPGRADE_RX_HUB_PROGRAMING_VERIFY");
                    break;
                case UpdateRXHubService.ProgramingState.Done:
                    ProgramingState = Help.GetUIString("UPGRADE_RX_SUCCESS");
                    ProgramingStatus = "";
                    Running = false;
                    IsSuccess = true;
                    _done = true;
                    InProgress = false;
                    Programable = true;
                    CommandName = Help.GetUIString("COMMON_CLOSE");
                    break;
                // Failure and device-not-found both switch to recover mode and re-enable the
                // button, so the next click calls Recover with the same file.
                case UpdateRXHubService.ProgramingState.UpdateFailed:
                    ProgramingState = Help.GetUIString("UPGRADE_RX_HUB_FAILED");
                    Running = false;
                    _recover = true;
                    CommandName = Help.GetUIString("UPGRADE_RX_HUB_RECOVER");
                    IsSuccess = false;
                    InProgress = false;
                    Programable = true;
                    break;
                case UpdateRXHubService.ProgramingState.DeviceNotFound:
                    ProgramingState = Help.GetUIString("UPGRADE_RX_HUB_DeviceNotFound");
                    Running = false;
                    _recover = true;
                    CommandName = Help.GetUIString("UPGRADE_RX_HUB_RECOVER");
                    IsSuccess = false;
                    InProgress = false;
                    Programable = true;
                    break;
                case UpdateRXHubService.ProgramingState.DeviceFound:
                    ProgramingState = Help.GetUIString("UPGRADE_RX_HUB_DeviceFound");
                    break;
                case UpdateRXHubService.ProgramingState.DeviceFinding:
                    break;
                // Clearing InProgress before closing keeps the Closing handler from showing its
                // warning; that handler then runs its own restore of both services as well.
                case UpdateRXHubService.ProgramingState.DFUDisconnected:
                    try
                    {
                        RestoreService(_storageService, _storageServiceState);
                    }
                    catch (Exception ex)
                    {
                        logger.Error("Cannot restore Storage Service", ex);
                    }
                    try
                    {
                        RestoreService(_searchService, _searchServiceState);
                    }
                    catch (Exception ex)
                    {
                        logger.Error("Cannot restore Search Service", ex);
                    }
                    InProgress = false;
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        _currentWindow?.Close();
                    });
                    break;

                // Error ends the run like Done, so the next click closes the window; the message
                // carried by the event is appended after the failure line.
                case UpdateRXHubService.ProgramingState.Error:
                    InProgress = false;
                    Running = false;
                    Programable = true;
                    CommandName = Help.GetUIString("COMMON_CLOSE");
                    ProgramingState = Help.GetUIString("UPGRADE_RX_HUB_FAILED");
                    ProgramingState = e.Message;
                    _done = true;
                    break;
            }
        }

        public string CommandName
        {
            get { return _commandName; }
            set
            {
                _commandName = value;
                OnPropertyChanged(nameof(CommandName));
            }
        }

        public string WaitingStatus
        {
            get { return _waitingStatus; }
            set
            {
                _waitingStatus = value;
                OnPropertyChanged(nameof(WaitingStatus));
            }
        }
        public bool NeedToRestart
        {
            get { return _needRestart; }
            set
            {
                _needRestart = value;
                OnPropertyChanged(nameof(NeedToRestart));
            }
        }
        public string ProgramingStatus
        {
            get { return _programingStatus; }
            set
            {
                _programingStatus = value;
                OnPropertyChanged(nameof(ProgramingStatus));
            }
        }
        public bool InProgress
        {
            get { return _inProgress; }
            // Read by the Closing handler to decide whether closing needs confirmation.
            set { _inProgress = value; OnPropertyChanged(nameof(InProgress)); }
        }
        public bool Programable
        {
            get { return _programable; }
            set { _programable = value; OnPropertyChanged(nameof(Programable)); }
        }
        public int ProgressValue
        {
            get { return _progressValue; }
            set { _progressValue = value; OnPropertyChanged(nameof(ProgressValue)); }
        }
        public int ProgressMax
        {
            get { return _progressMax; }
            set { _progressMax = value; OnPropertyChanged(nameof(ProgressMax)); }
        }
        /// <summary>
        /// Works as an append-only log: each set adds the value plus a newline and nothing clears
        /// it. Setting "A" then "B" yields "A\nB\n".
        /// </summary>
        public string ProgramingState
        {
            get { return _programingState; }
            set { _programingState += value; _programingState += "\n"; OnPropertyChanged(nameof(ProgramingState)); }
        }

        public bool Running
        {
            get { return _running; }
            set
            {
                _running = value;
                OnPropertyChanged(nameof(Running));
            }
        }
        /// <summary>
        /// Set true only on Done and false on the failure states; it raises no change notification.
        /// </summary>
        public bool IsSuccess { get; internal set; }
        #region Commands

        /// <summary>
        /// Each read of this property builds a new command. Without admin rights the services are
        /// left alone and only NeedToRestart is set; in both cases the programming button is
        /// enabled at the end. Search is stopped and awaited before storage.
        /// </summary>
        public ICommand WindowLoaded => new RelayCommand(async p =>
        {
            logger.Info("Window loading");
            if (WindowService.HasAdminPrivilege())
            {
                ProgramingStatus = Help.GetUIString("UPGRADE_HUB_INDEXING");
                _searchService = new WindowService("WSearch");
                _searchServiceState = await StopService(_searchService, DISABLED);

                _storageService = new WindowService("StorSvc");
                _storageServiceState = await StopService(_storageService, DISABLED);

                NeedToRestart = false;
                ProgramingStatus = "";
            }
            else
            {
                NeedToRestart = true;
            }
            Programable = true;
        });

        public ICommand ProgramingCommand => new RelayCommand(p =>
        {
            // Disabling the button first keeps a second click from starting another run while the
            // service works.
            Programable = false;
            if (_done)
            {
                _currentWindow?.Close();
                return;
            }
            // The path is joined by plain concatenation, so CommonApplicationData must end with a
            // directory separator for the file to be found.
            var file = Help.CommonApplicationData + "hub.dat";
            if (!File.Exists(file))
            {
                MessageDialog.ShowError("COMMON_ERROR",
                    "UPGRADE_RX_HUB_FILE_ERROR", _currentWindow, MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            if (_recover)
            {
                _service.Recover(file);
                return;
            }
            // A normal update uses the port given to the constructor; Recover is called with the
            // file alone.
            _service.UpdateFW(_port, file);
        });
        #endregion Commands

        /// <summary>
        /// Restores both services before relaunching the same executable with the runas verb, which
        /// asks Windows for elevation; this instance shuts down only after the new process has
        /// started. If starting fails, for example when elevation is declined, the error is logged
        /// and this instance keeps running.
        /// </summary>
        public ICommand RestartAdmin => new RelayCommand(p =>
        {
            try
            {
                RestoreService(_storageService, _storageServiceState);
            }
            catch (Exception ex)
            {
                logger.Error("Cannot restore Storage Service", ex);
            }
            try
            {
                RestoreService(_searchService, _searchServiceState);
            }
            catch (Exception ex)
            {
                logger.Error("Cannot restore Search Service", ex);
            }

            ProcessStartInfo proc = new ProcessStartInfo(Process.GetCurrentProcess().MainModule.FileName)
            {
                Verb = "runas"
            };
            try
            {
                Process elevatedProcess = Process.GetProcessById(Process.Start(proc).Id);
                Application.Current.Shutdown();
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        });

        /// <summary>
        /// Puts a service into targetStartupMode unless it is already Disabled, stops it if
        /// running, and returns what it was before so RestoreService can undo both steps. It waits
        /// 1 s after a mode change and 2 s after a stop before the next query or reload. Example: a
        /// Manual, running service is set to Disabled, stopped and reported as {Manual, true}.
        /// </summary>
        private async Task<ServiceState> StopService(WindowService service, string targetStartupMode)
        {
            string startMode = service.GetStartMode();
            logger.Info($"{service.ServiceName}, current StartupMode: {startMode}");
            if(!DISABLED.Equals(startMode))
            {
                logger.Info($"Change to: {targetStartupMode}");
                service.SetStartMode(targetStartupMode);
                await Task.Delay(1000);
                logger.Info($"Done.....");
            }
            // The running flag is read before stopping, so the returned state records whether the
            // service was running originally.
            bool start = service.IsStarted();
            if (start)
            {
                logger.Info($"{service.ServiceName} is started, Stop it");
                service.Stop();
                await Task.Delay(2000);
                service.Reload();
            }
            logger.Info($"{service.ServiceName}.IsStopped: {service.IsStopped()}");
            var state = new ServiceState
            {
                StartMode =startMode,
                IsStarted = start,
            };
            return state;
        }

        /// <summary>
        /// Sets the saved start mode back, then starts the service only if it was running before,
        /// is stopped now and the process is still elevated. Every exception is swallowed here,
        /// including the one raised when service is null because WindowLoaded never stopped it.
        /// </summary>
        private void RestoreService(WindowService service, ServiceState oldState)
        {
            try
            {
                logger.Info("Current startMode: " + service?.GetStartMode());
                logger.Info("Change to: " + oldState.StartMode);
                service.SetStartMode(oldState.StartMode);
                logger.Info("Done.....:: " + service.GetStartMode());
                logger.Info("Restore window search status");
                service.Reload();
                if (oldState.IsStarted && service.IsStopped() && WindowService.HasAdminPrivilege())
                {
                    logger.Info("Start service");
                    service.Start();
                    logger.Info("Service is started");
                }
            }
            catch (Exception)
            {
            }

        }

        /// <summary>
        /// Value type holding what StopService found; its default has a null StartMode and
        /// IsStarted false.
        /// </summary>
        private struct ServiceState
        {
            public string StartMode { set; get; }
            public bool IsStarted { set; get; }
        }
    }
}
