/*
 * Reflashes a USB device that sits in DFU bootloader mode from a HEX file, and serves as the view
 * model behind a WPF progress dialog. WindowLoaded prepares the dialog. ProgramingCommand pauses
 * the shared background read and write threads, then drives CubeProgrammerAPIWrapper on a worker
 * task in a fixed order: set the loaders path, register display callbacks, list DFU devices,
 * connect to the first one, download the file, disconnect and clear the interface list. The result
 * goes to ProgramingState and IsSuccess, and the background threads restart afterwards. While
 * InProgress is set, the window's Closing handler asks before letting the dialog close.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.IO.Ports;
using System.Windows.Input;
using LorneDex.WS800.Common.MVVM;
using LorneDex.WS800.GUI.Utilities;
using LorneDex.WS800.GUI.View.Help;
using LorneDex.WS800.Common;
using LorneDex.WS800.Model.Command;
using LorneDex.WS800.Model.SystemStatus;
using LorneDex.WS800.Repository.Command;
using LorneDex.WS800.Repository.Connection;
using LorneDex.WS800.Repository.Threading;
using System.Threading;
using System.Windows;
using System.Threading.Tasks;
using LorneDex.WS800.GUI.ViewModel.UpdateWizard.Dialog10.UpdateFirmware;

namespace LorneDex.WS800.GUI.ViewModel.UpdateWizard.Dialog10
{
    public class RecoverDialog10STUSB : ViewModelBase
    {
        #region Logging

        /// <summary>
        /// The static ReceiveMessage callback logs through this field as well as the instance code.
        /// </summary>
        protected static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion

        #region Constants

        /// <summary>
        /// Base name of the firmware file. ProgramingCommand prefixes Help.CommonApplicationData
        /// and appends ".hex" with plain concatenation, so CommonApplicationData must already end
        /// with a path separator.
        /// </summary>
        private const string STUSB_FW = "STUSB";
        private const string PORT_NAME = "PortName";
        #endregion

        #region Attributes

        /// <summary>
        /// Holds the delegates handed to the native library by SetDisplayCallbacks. Keeping them in
        /// a field keeps them reachable by the garbage collector while native code may still call
        /// through them during the download.
        /// </summary>
        private CubeProgrammerAPIWrapper.NativeMethods.DisplayCallbacks callbacksHandle;
        /// <summary>
        /// Registry paths under the USB enumeration key. The same two strings appear as literals in
        /// UpdateD10ReceiverVM.CheckCurrentRXVersion, which tries MASTER_D10_REG_1 first.
        /// </summary>
        public const string MASTER_D10_REG = "SYSTEM\\CurrentControlSet\\Enum\\USB\\VID_0599&PID_0041&MI_02";
        public const string MASTER_D10_REG_1 = "SYSTEM\\CurrentControlSet\\Enum\\USB\\VID_146E&PID_0050&MI_02";

        /// <summary>
        /// Caption of the main button. After a run it switches to the close caption, because a
        /// second press of ProgramingCommand closes the window.
        /// </summary>
        private string _commandName = Help.GetUIString("RECOVER_D10_RECEIVER");
        private string _programingStatus;
        private bool _inProgress;
        private bool _programable;
        private long _progressValue;
        private string _programingState;
        private string _upgradeTitle;
        private bool _working;

        #endregion

        #region Protected's Variables

        /// <summary>
        /// Window supplied by the constructor. ProgramingCommand closes it once _done is set, and
        /// it is the owner of every message dialog shown here.
        /// </summary>
        protected Window _currentWindow;
        /// <summary>
        /// Created anew for each programming run. In this class only the Closing handler uses it,
        /// and it cancels the source when the user confirms closing mid-run.
        /// </summary>
        protected CancellationTokenSource _cancelToken;
        /// <summary>
        /// Set in ProgramingCommand's finally block, so after any run (succeeded, failed or thrown)
        /// the next press closes the window instead of programming again.
        /// </summary>
        protected bool _done;
        protected string _fwFile;
        protected byte[] _flashHubData;
        #endregion

        #region Public Properties

        public string CommandName
        {
            get { return _commandName; }
            set
            {
                _commandName = value;
                OnPropertyChanged(nameof(CommandName));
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
            set
            {
                _inProgress = value;
                OnPropertyChanged(nameof(InProgress));
            }
        }

        public bool Programable
        {
            get { return _programable; }
            set
            {
                _programable = value;
                OnPropertyChanged(nameof(Programable));
            }
        }

        public long ProgressValue
        {
            get { return _progressValue; }
            set
            {
                _progressValue = value;
                OnPropertyChanged(nameof(ProgressValue));
            }
        }

        public long ProgressMax
        {
            get { return _progressMax; }
            set
            {
                _progressMax = value;
                OnPropertyChanged(nameof(ProgressMax));
            }
        }

        public string ProgramingState
        {
            get { return _programingState; }
            set
            {
                _programingState = value;
                OnPropertyChanged(nameof(ProgramingState));
            }
        }

        public string UpgradeTitle
        {
            get { return _upgradeTitle; }
            set
            {
                _upgradeTitle = value;
                OnPropertyChanged(nameof(UpgradeTitle));
            }
        }

        public bool Working
        {
            get { return _working; }
            set
            {
                _working = value;
                OnPropertyChanged(nameof(Working));
            }
        }
        /// <summary>
        /// Assigned near the end of the worker task. If an exception escapes before that point, it
        /// keeps its default false, so callers reading it afterwards see a thrown run as a failure.
        /// </summary>
        public bool IsSuccess { get; internal set; }

        /// <summary>
        /// ProgramingCommand resets this back to 100 at the start of each run.
        /// </summary>
        private long _progressMax = 100;

        #endregion

        #region Commands
        /// <summary>
        /// Returns a new RelayCommand on each get. Running it only fills fields and enables the
        /// programming button; it does not touch the device.
        /// </summary>
        public virtual ICommand WindowLoaded
        {
            get
            {
                return new RelayCommand(p =>
                {
                    _fwFile = STUSB_FW;
                    _flashHubData = new byte[] { 0xFA, 0xBF, 0x69, 0x42 };
                    UpgradeTitle = Help.GetUIString("UPGRADE_ST_USB");
                    Programable = true;

                }, null);
            }
        }
        /// <summary>
        /// The first execution runs the whole DFU sequence. Once _done is true, executing it again
        /// only closes the window. Exceptions from the worker task surface at the await and reach
        /// the catch blocks below.
        /// </summary>
        public ICommand ProgramingCommand
        {
            get
            {
                return new RelayCommand(async p =>
                {
                    if (_done)
                    {
                        _currentWindow.Close();
                        return;
                    }

                    try
                    {
                        InProgress = true;
                        Programable = false;
                        // Reader and writer stay stopped only for the duration of the run; the
                        // finally block restarts them.
                        BackgroundWriteThread.Instance.Stop();
                        BackgroundReadThread.Instance.Stop();
                        _cancelToken = new CancellationTokenSource();
                        ProgressMax = 100;

                        await Task.Run(async () =>
                        {
                            bool goodProcess = true;
                            Working = true;
                            ProgramingState = Help.GetUIString("PROGRAMMING_ST_USB");
                            // Points the native library at the CubeProgrammerApiFlashLoader folder
                            // beside the executable before any other native call.
                            CubeProgrammerAPIWrapper.SetLoadersPath();
                            await Task.Delay(1000);

                            // Callbacks are registered before enumeration so that log output from
                            // every later native call reaches ReceiveMessage.
                            this.callbacksHandle = new CubeProgrammerAPIWrapper.NativeMethods.DisplayCallbacks
                            {
                                initProgressBar = new CubeProgrammerAPIWrapper.InitProgressBar(InitProgressBar),
                                logMessage = new CubeProgrammerAPIWrapper.LogMessageReceived(ReceiveMessage),
                                loadBar = new CubeProgrammerAPIWrapper.ProgressBarUpdateReceived(ProgressBarUpdate)
                            };

                            CubeProgrammerAPIWrapper.SetDisplayCallbacks(callbacksHandle);
                            await Task.Delay(1000);

                            logger.Info("Programming ST DFU USB :: Getting DFU Device list...");

                            // The wrapper filters by a fixed vendor and product id. Every device
                            // found is logged, but only list[0] is connected and programmed.
                            IList<CubeProgrammerAPIWrapper.dfuDeviceInfo> list = CubeProgrammerAPIWrapper.GetDFUDeviceList();
                            foreach (CubeProgrammerAPIWrapper.dfuDeviceInfo device in list)
                            {
                                logger.Info("USB " + device.usbIndex + " - SerialNumber: " + device.serialNumber);
                            }

                            // With no device, goodProcess turns false, both native steps below are
                            // skipped, and the shared cleanup still runs.
                            if (!list.Any())
                            {
                                Console.WriteLine("No USB DFU available");
                                logger.Info("Programming ST DFU USB :: No USB DFU available!");
                                CubeProgrammerAPIWrapper.Disconnect();
                                goodProcess = false;
                            }

                            int usbConnectFlag;

                            if (goodProcess)
                            {
                                // A return of 0 counts as success and anything else as failure;
                                // StartProgramDFUDevice below follows the same rule.
                                usbConnectFlag = CubeProgrammerAPIWrapper.ConnectDfuBootloader(list[0].usbIndex);
                                logger.Info("Programming ST DFU USB :: Connecting to DFU Bootloader...");
                                await Task.Delay(500);
                                if (usbConnectFlag != 0)
                                {
                                    Console.WriteLine("Can't connect to DFU bootloader!");
                                    logger.Info("Programming ST DFU USB :: Failed on Connecting to DFU Bootloader!");
                                    CubeProgrammerAPIWrapper.Disconnect();
                                    goodProcess = false;
                                }
                            }
                            if (goodProcess)
                            {
                                // Downloads with erase enabled and verification on, at the start
                                // address fixed inside StartProgramDFUDevice.
                                usbConnectFlag = CubeProgrammerAPIWrapper.StartProgramDFUDevice(Help.CommonApplicationData + STUSB_FW + ".hex");
                                logger.Info("Programming ST DFU USB :: Programming DFU Device...");
                                await Task.Delay(500);
                                if (usbConnectFlag != 0)
                                {
                                    logger.Info("Programming ST DFU USB :: Failed on Programming DFU Device!");
                                    CubeProgrammerAPIWrapper.Disconnect();
                                    goodProcess = false;
                                }
                            }

                            // Every path that gets through the worker without throwing reaches
                            // this cleanup. On failure, Disconnect was already called once in the
                            // failing branch.
                            CubeProgrammerAPIWrapper.Disconnect();
                            CubeProgrammerAPIWrapper.DeleteInterfaceList();

                            // goodProcess starts true and only a failing step clears it, so here
                            // it is true exactly when listing, connecting and downloading all
                            // succeeded.
                            ProgramingState = goodProcess ? Help.GetUIString("UPGRADE_HUB_D10_DONE") : Help.GetUIString("UPGRADE_HUB_FAILED");
                            IsSuccess = goodProcess;
                            Working = false;
                            ProgressValue = 0;
                            

                            ConnectionManager.Instance.RemoveAll();
                        });

                        _done = true;

                        CommandName = Help.GetUIString("UPGRADE_HUB_CLOSE");
                    }
                    catch (TimeoutException ex)
                    {
                        // The timeout message names the step held in ProgramingState when the
                        // timeout hit. The popup appears only while this window is the active one.
                        logger.Error(ex);
                        if (_currentWindow.IsActive)
                            MessageDialog.ShowError("COMMON_ERROR", Help.GetUIString("UPGRADE_HUB_TIMED_OUT", ProgramingState), _currentWindow);
                        CommandName = Help.GetUIString("UPGRADE_HUB_CLOSE");
                        ProgramingState = Help.GetUIString("UPGRADE_HUB_FAILED");
                    }
                    catch (Exception ex)
                    {
                        // Any other exception shows its raw message. Unlike the timeout branch,
                        // CommandName is left unchanged, although _done is still set in finally.
                        logger.Error(ex);
                        MessageDialog.ShowError("COMMON_ERROR", ex.Message, _currentWindow);
                        ProgramingState = Help.GetUIString("UPGRADE_HUB_FAILED");
                    }
                    finally
                    {
                        // Runs on every exit. Programable re-enables the button, and the
                        // background threads restart in the reverse order of stopping.
                        _done = true;
                        Programable = true;
                        InProgress = false;
                        Working = false;
                        ProgressValue = 0;
                        BackgroundReadThread.Instance.Start();
                        BackgroundWriteThread.Instance.Start();
                    }
                });
            }
        }
        #endregion

        #region Constructor
        /// <summary>
        /// Closing is vetoed while InProgress is set unless the user confirms the warning. On
        /// confirmation, the run's token is cancelled and all connections are removed. With no run
        /// in progress, the window closes without a prompt.
        /// </summary>
        public RecoverDialog10STUSB(Window window)
        {
            _currentWindow = window;
            _currentWindow.Closing += (s, e) =>
            {
                if (InProgress)
                {
                    if (MessageDialog.ShowWarning("COMMON_WARNING", "UPGRADE_HUB_WARNING", _currentWindow, MessageBoxButton.OKCancel) ==
                        MessageBoxResult.OK)
                    {
                        e.Cancel = false;
                        // InProgress is set before the token is created, so the token can still be
                        // null at this point.
                        _cancelToken?.Cancel();
                        ConnectionManager.Instance.RemoveAll();
                    }
                    else
                        e.Cancel = true;
                }
            };
        }
        #endregion
        /// <summary>
        /// Registered as the native log callback. The message type is ignored, and every message
        /// goes to the console and the log.
        /// </summary>
        private static void ReceiveMessage(int messgaeType, string message)
        {
            Console.WriteLine(message);
            logger.Info("Programming Dialog10 STM :: " + message);
        }

        /// <summary>
        /// Registered as the native progress callbacks. Both have empty bodies, so ProgressValue
        /// does not move during the download.
        /// </summary>
        private static void InitProgressBar()
        {

        }

        private static void ProgressBarUpdate(int currentProgress, int total)
        {

        }
    }
}
