/*
 * Drives the welcome window: it opens the online connection, offline model selection, help and
 * system update dialogs, and on first run installs the USB driver packages. WindowLoaded stores
 * the window, moves focus and, when the first-run setting is true or unreadable, starts
 * InstallDriver on a background task. InstallDriver preinstalls five driver packages in turn,
 * publishing a status per package and a message for the view, then either clears the first-run
 * setting or offers a restart. Closable, Installing and Restartable track that run, and
 * CloseInstallDialog and RestartAdmin act on its outcome.
 */
using LorneDex.WS800.Common.MVVM;
using LorneDex.WS800.Common.Utilities;
using LorneDex.WS800.GUI.ViewModel.UpdateWizard;
using LorneDex.WS800.GUI.View.UpdateWizard;
using LorneDex.WS800.GUI.View.Help;
using LorneDex.WS800.GUI.ViewModel.Connection;
using LorneDex.WS800.GUI.ViewModel.HelpMenu;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using log4net;
using LorneDex.WS800.GUI.Utilities;
using System.Security.Principal;
using System.Windows.Media.Effects;
using LorneDex.WS800.Model.Update;
using System.Threading.Tasks;

namespace LorneDex.WS800.GUI.ViewModel
{
    public class WelcomeWindowVM : ViewModelBase
    {
        /// <summary>
        /// Base directory of the app; driver paths append file names to it directly, so the .inf
        /// files sit beside the executable.
        /// </summary>
        static readonly string StartupApplication = AppDomain.CurrentDomain.BaseDirectory;
        private const string USB_DRIVER = "newcombousb.inf";
        private const string FREESCALE_CDC_DRIVER = "USB_CDC_Driver_freescale.inf";
        private const string BOOTLOADER_DRIVER = "Bootloader.inf";
        private const string RENLATO_DRIVER = "slabvcp.inf";
        /// <summary>
        /// Dialog10 uses one of two packages: the Windows 7 one when Utilities.Help.IsWindows7 is
        /// true, this one otherwise.
        /// </summary>
        private const string DIALOG10_DRIVER = "STM32Bootloader.inf";
        private const string DIALOG10_DRIVER_win7 = "DFU_in_HS_Mode.inf";
        #region --Members
        private Window _currentWindow;
        /// <summary>
        /// True only after every package reported OK; CloseInstallDialog then hides the install
        /// panel instead of closing the window.
        /// </summary>
        private bool _done;
        
        private bool _inProgress = false;
        public bool InProgress
        {
            get { return _inProgress; }
            set
            {
                _inProgress = value;
                OnPropertyChanged("InProgress");
            }
        }
        private UsbDriverStatus _usbRX = UsbDriverStatus.Unknown;
        public UsbDriverStatus UsbRX
        {
            get => _usbRX;
            set
            {
                _usbRX = value;
                OnPropertyChanged("UsbRX");
            }
        }

        private UsbDriverStatus _usbTx = UsbDriverStatus.Unknown;
        public UsbDriverStatus UsbTX
        {
            get => _usbTx;
            set
            {
                _usbTx = value;
                OnPropertyChanged("UsbTX");
            }
        }
        private UsbDriverStatus _usbBootloader = UsbDriverStatus.Unknown;
        public UsbDriverStatus UsbBootloader
        {
            get => _usbBootloader;
            set
            {
                _usbBootloader = value;
                OnPropertyChanged("UsbBootloader");
            }
        }
        private UsbDriverStatus _usbRenlato = UsbDriverStatus.Unknown;
        public UsbDriverStatus UsbRenlato
        {
            get => _usbRenlato;
            set
            {
                _usbRenlato = value;
                OnPropertyChanged("UsbRenlato");
            }
        }
        private UsbDriverStatus _usbDialog10 = UsbDriverStatus.Unknown;
        public UsbDriverStatus UsbDialog10
        {
            get => _usbDialog10;
            set
            {
                _usbDialog10 = value;
                OnPropertyChanged("UsbDialog10");
            }
        }
        private string _welcomeMessage;
        public string WelcomeMessage
        {
            get => _welcomeMessage;
            set
            {
                _welcomeMessage = value;
                OnPropertyChanged("WelcomeMessage");
            }
        }
        private bool _closable;
        public bool Closable
        {
            get { return _closable; }
            set
            {
                _closable = value;
                OnPropertyChanged("Closable");
                // Installing is computed as the inverse of Closable, so its change is announced
                // here as well.
                OnPropertyChanged("Installing");
            }
        }
        private bool _restartable;
        public bool Restartable
        {
            get { return _restartable; }
            set
            {
                _restartable = value;
                OnPropertyChanged("Restartable");
            }
        }
        public bool Installing
        {
            get { return !Closable; }
        }
        #endregion


        public WelcomeWindowVM()
        {
            
        }

        #region Commands

        #region Welcome Window

        public ICommand ClickOnlineMode
        {
            get
            {
                return new RelayCommand((param) =>
                {
                    ClickOnlineModeMethod(_currentWindow);
                });
            }
        }

        public ICommand ClickOfflineMode
        {
            get
            {
                return new RelayCommand((param) =>
                {
                    // Does nothing when Utilities.Help.CheckWindowExistence reports such a view
                    // already.
                    if (Utilities.Help.CheckWindowExistence<View.OfflineModeSelection.OfflineModeSelectionView>()) return;
                    var offlineModeSelectionV = new View.OfflineModeSelection.OfflineModeSelectionView();
                    // The welcome window is passed as parent, so choosing a model closes it too;
                    // ClosingRequest, raised on cancel, closes only the selection view.
                    var context = new OfflineModeSelection.OfflineModeSelectionVM(_currentWindow);
                    context.ClosingRequest += delegate { offlineModeSelectionV.Close(); };
                    offlineModeSelectionV.DataContext = context;
                    offlineModeSelectionV.Owner = _currentWindow;
                    offlineModeSelectionV.ShowDialog();
                });    
            }
        }
        public ICommand HelpCommand
        {
            get
            {
                return new RelayCommand((param) =>
                {
                    if (Utilities.Help.CheckWindowExistence<HelpLibraries>()) return;

                    var helpLibrariesView = new HelpLibraries();
                    var context = new ViewModel.HelpMenu.HelpLibrariesVM();
                    context.ClosingRequest += delegate { helpLibrariesView.Close(); };
                    helpLibrariesView.DataContext = context;
                    helpLibrariesView.Owner = _currentWindow;
                    helpLibrariesView.ShowDialog();
                });
            }
        }
      
        public ICommand UpdateSystemCommand
        {
            get
            {
                return new RelayCommand((param) =>
                {
                    // The wizard view model receives the wizard window itself, and the wizard
                    // shows modally over the welcome window.
                    var updateSystemdlg = new UpdateSystemWizard { Owner = _currentWindow };
                    updateSystemdlg.DataContext = new UpdateSystemWizardVM(updateSystemdlg);
                    updateSystemdlg.ShowDialog();
                });
            }
        }
        public ICommand WindowLoaded
        {
            get
            {
                return new RelayCommand((param) =>
                {
                    // The command parameter has to be the loaded window; anything else gives null
                    // and the next lines throw.
                    _currentWindow = param as Window;
                    // Blocks the calling thread for 100 ms before moving focus to the first
                    // focusable element.
                    Thread.Sleep(100);
                    _currentWindow.Dispatcher.Invoke(() => _currentWindow.MoveFocus(new TraversalRequest(FocusNavigationDirection.First)));
                    // get focus on the window and move focus to process titlebar...this is a workaround for setting focus on clicking outside textbox and comboboxes
                    if (CheckFirstTime())
                    {
                        // Installation runs on a thread-pool task so the window stays responsive;
                        // the Width change below happens without waiting for it.
                        Task.Run(() =>
                        {
                            InstallDriver();
                        });
                        
                    }
                    _currentWindow.Width = 1400;



                });
            }
        }

        /// <summary>
        /// async void, so the caller cannot await it or see its exceptions; each package step
        /// catches and logs its own failure so the rest still run, and the finally block sets
        /// Closable on every path out.
        /// </summary>
        private async  void InstallDriver()
        {
            try
            {

                InProgress = true;
                WelcomeMessage = ("WELCOME_FIRSTTIME_1").GetUIString();
                // The two messages show for 3 s and 1 s before any package work starts.
                await Task.Delay(3000);
                WelcomeMessage = ("WELCOME_FIRSTTIME_2").GetUIString();
                await Task.Delay(1000);
                try
                {
                    // Checking is set before the call; if the call throws, the catch only logs, so
                    // the status stays Checking, which is not OK and fails the all-OK test below.
                    UsbRX = UsbDriverStatus.Checking;
                    // All five calls pass the same flag value; the returned code is judged by
                    // CheckingInstallStatus rather than by the call itself.
                    var rs = DriverHelper.DriverPackagePreinstall($@"{StartupApplication}{USB_DRIVER}", 16);

                    UsbRX = CheckingInstallStatus(rs) ? UsbDriverStatus.OK : UsbDriverStatus.NOK;
                    logger.Info($"DriverPackagePreinstall USB_DRIVER {UsbRX} " + rs);
                }
                catch (Exception ex) {
                    logger.Error(ex);
                }
                try
                {
                    UsbTX = UsbDriverStatus.Checking;
                    var rs = DriverHelper.DriverPackagePreinstall($@"{StartupApplication}{FREESCALE_CDC_DRIVER}", 16);

                    UsbTX = CheckingInstallStatus(rs) ? UsbDriverStatus.OK : UsbDriverStatus.NOK;
                    logger.Info($"DriverPackagePreinstall FREESCALE_CDC_DRIVER {UsbTX} " + rs);
                }
                catch (Exception ex) {
                    logger.Error(ex);
                }
                try
                {
                    UsbBootloader = UsbDriverStatus.Checking;
                    var rs = DriverHelper.DriverPackagePreinstall($@"{StartupApplication}{BOOTLOADER_DRIVER}", 16);

                    UsbBootloader = CheckingInstallStatus(rs) ? UsbDriverStatus.OK : UsbDriverStatus.NOK;
                    logger.Info($"DriverPackagePreinstall BOOTLOADER_DRIVER {UsbBootloader} " + rs);
                }
                catch (Exception ex) {
                    logger.Error(ex);
                }
                try
                {
                    UsbRenlato = UsbDriverStatus.Checking;
                    var rs = DriverHelper.DriverPackagePreinstall($@"{StartupApplication}{RENLATO_DRIVER}", 16);

                    UsbRenlato = CheckingInstallStatus(rs) ? UsbDriverStatus.OK : UsbDriverStatus.NOK;
                    logger.Info($"DriverPackagePreinstall RENLATO_DRIVER {UsbRenlato} " + rs);
                }
                catch (Exception ex) {
                    logger.Error(ex);
                }
                try
                {
                    // The OS check picks which Dialog10 package is installed; both share the
                    // UsbDialog10 status.
                    var driver = Utilities.Help.IsWindows7 ? DIALOG10_DRIVER_win7 : DIALOG10_DRIVER;
                    UsbDialog10 = UsbDriverStatus.Checking;
                    var rs = DriverHelper.DriverPackagePreinstall($@"{StartupApplication}{driver}", 16);

                    UsbDialog10 = CheckingInstallStatus(rs) ? UsbDriverStatus.OK : UsbDriverStatus.NOK;
                    logger.Info("DriverPackagePreinstall DIALOG10_DRIVER OK " + rs);
                }
                catch (Exception ex) {
                    logger.Error(ex);
                }

                // Only five OKs clear the first-run setting, so any NOK or leftover Checking makes
                // the next start try the install again.
                if (UsbRX == UsbDriverStatus.OK && UsbTX == UsbDriverStatus.OK &&  UsbBootloader == UsbDriverStatus.OK && UsbRenlato == UsbDriverStatus.OK
                    && UsbDialog10 == UsbDriverStatus.OK)
                {
                    "firstTime".UpdateSetting(false);
                    WelcomeMessage = ("WELCOME_FIRSTTIME_4").GetUIString();
                    _done = true;
                }

                else {
                    // Both failure branches allow a restart; only the message differs between a
                    // non-elevated process and one already running as administrator.
                    if (!IsAdministrator())
                    {
                        WelcomeMessage = ("WELCOME_FIRSTTIME_5").GetUIString();
                        Restartable = true;
                    }
                    else {
                        WelcomeMessage = ("WELCOME_FIRSTTIME_3").GetUIString();
                        Restartable = true;
                    }
                }
                
            }
            finally {
                Closable = true;
                
            }
            
        }
        /// <summary>
        /// Logger named after this class, shared by all instances.
        /// </summary>
        private static readonly ILog logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// A missing or non-bool setting makes the as cast give null and .Value then throws; the
        /// catch stores true and returns true, so unreadable state counts as a first run. Example:
        /// a stored false returns false and no install starts.
        /// </summary>
        private bool CheckFirstTime()
        {
            logger.Info("Inside CheckFirstTime");
            try
            {
                bool? firstTime = "firstTime".LoadSetting() as bool?;
                logger.Info("Inside CheckFirstTime after getting the setting");
                return firstTime.Value;
            }
            catch
            {
                logger.Info("Inside CheckFirstTime catch");
                "firstTime".UpdateSetting(true);
                return true;
            }
            
        }

        

        public void ClickOnlineModeMethod(Window currentWindow)
        {
            View.Connection.ConnectionV connectioV = new View.Connection.ConnectionV();
            Connection.ConnectionVM connVM = new Connection.ConnectionVM(currentWindow);
            // Places the dialog so its top sits 550 units above the welcome window's bottom edge
            // and centres it horizontally: window Left 100, Width 1400 and dialog Width 600 give
            // Left 500. This needs the dialog to have a set Width, since an unset WPF Width is
            // NaN.
            connectioV.Top = currentWindow.Top + currentWindow.Height - 550;
            connectioV.Left = currentWindow.Left + (currentWindow.Width - connectioV.Width) / 2;
            connectioV.DataContext = connVM;
            connectioV.Owner = currentWindow;
            connectioV.ShowDialog();
        }

        // Check to see if install am error or not
        private bool CheckingInstallStatus(long status)
        {
            // Maps a preinstall return code to success. On a 64-bit OS or in a 64-bit process,
            // codes 0, 1, 2, 5 and 183 pass and any other fails, e.g. 3 gives false and the
            // package shows NOK. On a 32-bit OS in a 32-bit process every code passes, so the
            // package shows OK whenever the call returns.
            bool is64BitOperatingSystem = Environment.Is64BitOperatingSystem;
            bool is64BitProcess = Environment.Is64BitProcess;
            logger.Info($"Check install status: 64bit OS = {is64BitOperatingSystem}; 64bit process = {is64BitProcess}; status = {status}");
            if (is64BitOperatingSystem || is64BitProcess)
            {
                if (status == 0 || status == 1 || status == 2 || status == 5)
                {
                    return true;
                }
                else if (status == 183)
                {
                    return true;
                }

            }
            else
            {
                return true;
            }
            return false;
        }
        private static bool IsAdministrator()
        {
            // Checks the current process token; under UAC an administrator account running without
            // elevation returns false here.
            var identity = WindowsIdentity.GetCurrent();
            var principal = new WindowsPrincipal(identity);
            return principal.IsInRole(WindowsBuiltInRole.Administrator);
        }
        public ICommand RestartAdmin
        {
            get
            {
                return new RelayCommand((p) =>
                {
                    // Relaunches this executable with the runas verb so Windows asks for
                    // elevation; the app shuts down only after the new process starts. If starting
                    // fails, for example when the elevation prompt is declined, the exception is
                    // logged and this instance keeps running.
                    var exeName = Process.GetCurrentProcess().MainModule.FileName;
                    ProcessStartInfo startInfo = new ProcessStartInfo(exeName);
                    startInfo.Verb = "runas";
                    startInfo.UseShellExecute = true; // the verb is a shell verb; without the shell it is ignored
                    try
                    {
                        var p2 = Process.GetProcessById(Process.Start(startInfo).Id);
                        Application.Current.Shutdown();
                    }
                    catch (Exception ex) { logger.Error(ex); }
                });
            }
        }
        public ICommand CloseInstallDialog
        {
            get
            {
                return new RelayCommand((p) =>
                {
                    // After a fully successful install only the progress panel is hidden; after a
                    // failure the welcome window itself closes.
                    if (_done) {
                        InProgress = false;
                        return;
                    }
                    _currentWindow.Close();
                });
            }
        }
        #endregion
        #endregion
        #region Public Properties
        /// <summary>
        /// Filled once from Module.AppVersion when the view model is created.
        /// </summary>
        private string _ver = Module.AppVersion;
        public string Version
        {
            get => _ver;
            set
            {
                _ver = value;
                OnPropertyChanged("Version");
            }
        }

        #endregion
    }
}
