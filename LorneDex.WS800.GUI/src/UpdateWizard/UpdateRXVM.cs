/*
 * Runs the receiver update window. On load it reads firmware versions from the connected receiver
 * over a COM port and compares them with the versions listed in a version.set file on disk. It
 * then estimates an update time and checks three USB driver packages. Hub, MUX, software and
 * per-slot RF, EE and decoder versions live in UpdateFirmwareVersion objects: InitVariable creates
 * their OnDevice entries once and CheckVersion fills them. The update command walks hub, MUX, RF,
 * EE and decoder in that order, opening a modal progress window for each, and every device command
 * shares one cancellation token that is cancelled when the window closes.
 */
using LorneDex.WS800.Common.MVVM;
using LorneDex.WS800.Common.Utilities;
using LorneDex.WS800.Repository.Command.Extension;
using LorneDex.WS800.GUI.View.Help;
using LorneDex.WS800.GUI.View.UpdateWizard;
using LorneDex.WS800.GUI.View.UpdateWizard.UpgradeFirmware;
using LorneDex.WS800.GUI.ViewModel.UpdateWizard.UpgradeFirmware;
using LorneDex.WS800.Model;
using LorneDex.WS800.Model.Command;
using LorneDex.WS800.Model.ModelVO;
using LorneDex.WS800.Model.Update;
using LorneDex.WS800.Model.Update.FirmwareModel;
using LorneDex.WS800.GUI.Utilities;
using LorneDex.WS800.GUI.ViewModel.UpdateWizard.WS800;
using LorneDex.WS800.GUI.ViewModel.UpdateWizard.WS800.UpdateFirmware.WS800.RX;
using LorneDex.WS800.Repository.Connection;
using LorneDex.WS800.Repository.Threading;
using log4net;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Xml.Serialization;

namespace LorneDex.WS800.GUI.ViewModel.UpdateWizard
{
    /// <summary>
    /// View model for the receiver update window. The constructor needs the owning window, the COM
    /// port name and a Receiver. That Receiver's Slots count fixes how many per-card entries exist
    /// for the whole life of the instance.
    /// </summary>
    public class UpdateRXVM : ViewModelBase
    {
        #region ===== PROPERTIES / FIELDS =====

        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// AppDomain.BaseDirectory normally ends with a path separator, so the driver file names
        /// below are concatenated to it without one.
        /// </summary>
        private static readonly string StartupApplication = AppDomain.CurrentDomain.BaseDirectory;

        /// <summary>
        /// Driver package files in the application folder, each preinstalled in turn by
        /// CheckingDrivers.
        /// </summary>
        private const string USB_DRIVER = "newcombousb.inf";
        private const string FREESCALE_CDC_DRIVER = "USB_CDC_Driver_freescale.inf";
        private const string BOOTLOADER_DRIVER = "Bootloader.inf";

        /// <summary>
        /// The release note names start with a backslash because they are appended directly to
        /// Help.CommonApplicationData.
        /// </summary>
        private const string RELEASE_NOTE_RX = "\\DRFRN.txt";

        private const string RELEASE_NOTE_RX_CARD = "\\CARDRN.txt";

        private const string RELEASE_NOTE_SOFTWARE = "\\GUIRN.txt";

        private const string FILEDATE = "FILEDATE";
        private const string HUBVER = "HUBVER";
        private const string GUIVER = "GUIVER";
        private const string FRAMEFPGAVER = "FRAMEFPGAVER";
        private const string RXFPGAVER = "RXFPGAVER";
        private const string RXFPGAVER18 = "RXFPGAVER18";
        private const string RXFPGACOMPVER = "RXFPGACOMPVER";
        private const string RXEEVER = "RXEEVER";

        /// <summary>
        /// Holds the release date and the three USB driver statuses. Only InitVariable replaces the
        /// object; CheckVersion and CheckingDrivers change its members.
        /// </summary>
        private RXVersionInformation _rxVersion;
        public RXVersionInformation RXVersion
        {
            get => this._rxVersion;
            set
            {
                this._rxVersion = value;
                OnPropertyChanged("RXVersion");
            }
        }

        /// <summary>
        /// True when the summed time estimate is nonzero, meaning at least one hub, MUX, RF, EE or
        /// decoder comparison asked for an update; the software row is not counted.
        /// </summary>
        private bool _updatable;
        public bool Updatable
        {
            get => this._updatable;
            set
            {
                this._updatable = value;
                OnPropertyChanged("Updatable");
            }
        }

        /// <summary>
        /// Localized text built from the UPDATE_RX_TIME string and the summed estimate computed in
        /// CheckVersion.
        /// </summary>
        private string _approximate;
        public string Approximate
        {
            get => this._approximate;
            set
            {
                this._approximate = value;
                OnPropertyChanged("Approximate");
            }
        }

        /// <summary>
        /// True when CheckingDrivers did not report all three driver packages as OK, including when
        /// it threw.
        /// </summary>
        private bool _usbAdminRight;
        public bool ShowTextRemindAdministrator
        {
            get => this._usbAdminRight;
            set
            {
                this._usbAdminRight = value;
                OnPropertyChanged("ShowTextRemindAdministrator");
            }
        }

        /// <summary>
        /// True while CheckVersion is reading; its finally block resets it even when reading fails.
        /// </summary>
        private bool _inProgress;
        public bool InProgress
        {
            get => this._inProgress;
            set
            {
                this._inProgress = value;
                OnPropertyChanged("InProgress");
            }
        }

        /// <summary>
        /// One-based slot labels, one per receiver slot, built by InitVariable.
        /// </summary>
        public List<object> Slots { get; set; }

        private readonly Window _currentWindow;
        /// <summary>
        /// Passed to every device command in this class and cancelled when the window starts
        /// closing, so commands still waiting on the port are abandoned.
        /// </summary>
        private readonly CancellationTokenSource _cancellation;

        /// <summary>
        /// COM port of the receiver. It is rewritten in place whenever
        /// FindReceiverIfConnectionIsDead is called with out _port.
        /// </summary>
        private string _port;

        /// <summary>
        /// One-based slot numbers whose RF firmware or EE data is older than the disk version. Each
        /// CheckVersion call rebuilds them empty, and they are handed to the flash and EE update
        /// view models.
        /// </summary>
        private List<int> _rfCardList;
        private List<int> _eeCardList;
        /// <summary>
        /// Zero-based slot indexes whose decoder needs an update, unlike the one-based RF and EE
        /// lists.
        /// </summary>
        private List<int> _decoderList;
        /// <summary>
        /// Replaced by the GetInit reply in CheckVersion. Its Slots count and Compressed flag drive
        /// the later card and decoder reads.
        /// </summary>
        private Receiver _receiver;
        private UpdateFirmwareVersion _decoder;
        /// <summary>
        /// Versions read from version.set, or null when that file could not be read.
        /// </summary>
        private Version _hardDrive;

        public UpdateRXVM(Window current, string port, Receiver receiver)
        {
            _cancellation = new CancellationTokenSource();
            _currentWindow = current;
            _port = port;
            _receiver = receiver;
            // InitVariable must run before any version read, because CheckVersion indexes the
            // per-slot OnDevice lists it creates.
            InitVariable();

            // Closing drops every open connection and cancels the shared token.
            _currentWindow.Closing += (s, e) =>
                                      {
                                          ConnectionManager.Instance.RemoveAll();
                                          _cancellation?.Cancel();
                                      };
        }

        public ICommand WindowLoaded
        {
            get
            {
                // Each get builds a new command object. Its async lambda runs the first full
                // version check once the window has loaded.
                return new RelayCommand(async p =>
                                        {
                                            await CheckVersion();
                                        }
                                       );
            }
        }

        /// <summary>
        /// Re-reads everything and rebuilds the update plan. The order matters: the GetInit reply
        /// is needed before the card read (slot count) and before the decoder check (Compressed
        /// flag), and each disk version must be set before its Validate call. Time adds 1 for the
        /// hub, 1 for the MUX, 3.5 per RF card, 0.5 per EE card and 3 per decoder. For example, a
        /// hub update plus two RF cards and one EE card gives 1 + 7 + 0.5 = 8.5.
        /// </summary>
        private async Task CheckVersion()
        {
            // This call sits outside the try, so an exception here reaches the caller. A receiver
            // that cannot be found closes the window and nothing is read.
            if (!FindReceiverIfConnectionIsDead(out _port))
            {
                Close();
                return;
            }

            try
            {
                // The lists are new on every call, so each re-check after an update starts the
                // plan from scratch.
                _rfCardList = new List<int>();
                _eeCardList = new List<int>();
                _decoderList = new List<int>();
                var time = 0.0;

                InProgress = true;
                _receiver = await CheckCurrentReceiverVersion();
                // A null result makes the next line throw. The catch below logs it, and the
                // remaining checks in this call are skipped.
                _hardDrive = LoadFirmwareOnHardDrive();
                HubVersion.OnHardDrive = _hardDrive.WS800Hub;
                MuxVersion.OnHardDrive = _hardDrive.WS800Mux;
                // Compressed receivers compare their RF cards against the separate compressed RF
                // build listed on disk.
                RFVersion.OnHardDrive = _receiver.Compressed ? _hardDrive.WS800CardRFComp : _hardDrive.WS800CardRF;
                EEVersion.OnHardDrive = _hardDrive.WS800CardEE;
                RXVersion.FWReleaseDate.Latest = _hardDrive.WS800ReleaseDate;
                Software.OnHardDrive = _hardDrive.WS800Software;
                // The software row compares the disk version with the version of the running
                // application.
                Software.OnDevice[0].Version = LorneDex.WS800.GUI.Utilities.Module.AppVersion;
                // The result only sets NeedToUpdate for display; the software row adds nothing to
                // the time estimate.
                Validate(Software.OnHardDrive, Software.OnDevice[0]);

                var cardInfo = await CheckCurrentRXVersion();
                // The "#0.0#" format gives one to two decimals in invariant culture, so 2 becomes
                // "2.0" and 2.15 stays "2.15". Validate then parses "2.15" as major 2, minor 15.
                HubVersion.OnDevice[0].Version = _receiver.ReceiverVersion.ToString("#0.0#", System.Globalization.CultureInfo.InvariantCulture);
                var needToUpdate = Validate(HubVersion.OnHardDrive, HubVersion.OnDevice[0]);
                time += needToUpdate ? 1 : 0;
                MuxVersion.OnDevice[0].Version = _receiver.MUX.ToString("#0.0#", System.Globalization.CultureInfo.InvariantCulture);
                needToUpdate = Validate(MuxVersion.OnHardDrive, MuxVersion.OnDevice[0]);
                time += needToUpdate ? 1 : 0;
                // Card entries are taken in the order CheckCurrentRXVersion returned them. RF and
                // EE are judged independently per card, and index + 1 is stored so both lists hold
                // one-based slot numbers.
                for (var index = 0; index < cardInfo.Count; index++)
                {
                    RFVersion.OnDevice[index].Version = cardInfo[index].FrFirmwareVersion;
                    needToUpdate = Validate(RFVersion.OnHardDrive, RFVersion.OnDevice[index]);
                    if (needToUpdate)
                    {
                        time += 3.5;
                        _rfCardList.Add(index + 1);
                    }

                    EEVersion.OnDevice[index].Version = cardInfo[index].EeVersion;
                    needToUpdate = Validate(EEVersion.OnHardDrive, EEVersion.OnDevice[index]);
                    if (needToUpdate)
                    {
                        time += 0.5;
                        _eeCardList.Add(index + 1);
                    }
                }

                // The decoder check depends on the hub, MUX and RF versions written just above,
                // because CanUpdateDecoder takes them per slot.
                var decoderTime = await CheckDecoderVersion();
                time += decoderTime;

                // The driver preinstall runs on a worker thread; if any package fails, the
                // administrator reminder is shown.
                var usbDriver = await CheckingDrivers();
                ShowTextRemindAdministrator = !usbDriver;

                // Any nonzero total enables updating. A total of 0 means every compared part is
                // current or could not be compared.
                Updatable = !time.Equals(0);
                Approximate = Help.GetUIString("UPDATE_RX_TIME", time);
            }
            catch (Exception ex)
            {
                // Errors are only logged; properties already set in this pass keep their values.
                logger.Error(ex);
            }
            finally
            {
                this.InProgress = false;
            }
        }

        private void Close()
        {
            // Closing the window also fires the Closing handler from the constructor, which
            // cancels the token and drops connections.
            _currentWindow?.Close();
        }

        /// <summary>
        /// Sends GetInit with a five-second timeout and casts the decoded reply to Receiver; a
        /// reply decoded as another type throws InvalidCastException.
        /// </summary>
        private async Task<Receiver> CheckCurrentReceiverVersion()
        {
            var cmd = new Command{ Id = CommandType.GetInit };
            var rx = await ThreadingUtils.ExecuteSync(cmd, _port, LorneDex.WS800.Model.SystemStatus.ConnectionType.Com, _cancellation, TimeSpan.FromSeconds(5));
            return (Receiver)rx.ToModel();
        }

        public ICommand RestartAdmin
        {
            get
            {
                return new RelayCommand
                (p =>
                 {
                     // Relaunches the current executable with the runas verb, which asks Windows
                     // for elevation, then shuts this instance down.
                     var startInfo = new ProcessStartInfo(Process.GetCurrentProcess().MainModule.FileName)
                                     {
                                         Verb = "runas"
                                     };
                     // If the user declines the elevation prompt, Process.Start throws; the error
                     // is logged and this instance keeps running.
                     try
                     {
                         var id = Process.Start(startInfo).Id;
                         Process.GetProcessById(id);
                         Application.Current.Shutdown();
                     }
                     catch (Exception e)
                     {
                         logger.Error(e);
                     }
                 });
            }
        }
        /// <summary>
        /// Reads the receiver release notes as UTF-8 from the common application data folder. A
        /// missing file shows an error dialog instead of an empty note.
        /// </summary>
        public ICommand ShowReleaseNotesRX
        {
            get
            {
                return new RelayCommand
                (p =>
                 {
                     var path = Help.CommonApplicationData + RELEASE_NOTE_RX;
                     if (!File.Exists(path))
                     {
                         MessageDialog.Show("COMMON_ERROR", "UPDATE_DOWNLOAD_RN_ERROR", MessageBoxButton.OK, MessageBoxImage.Error, _currentWindow, null);
                         return;
                     }
                     var contentRN = File.ReadAllText(path, Encoding.UTF8);
                     Help.ShowReleaseNote(_currentWindow, "UPDATE_DOWNLOAD_RN_RX", contentRN);
                 });
            }
        }

        /// <summary>
        /// Works like ShowReleaseNotesRX, but uses the card release note file and its own title
        /// key.
        /// </summary>
        public ICommand ShowReleaseNotesRXCard
        {
            get
            {
                return new RelayCommand
                (p =>
                 {
                     var path = Help.CommonApplicationData + RELEASE_NOTE_RX_CARD;
                     if (!File.Exists(path))
                     {
                         MessageDialog.Show("COMMON_ERROR", "UPDATE_DOWNLOAD_RN_ERROR", MessageBoxButton.OK, MessageBoxImage.Error, _currentWindow, null);
                         return;
                     }
                     var contentRN = File.ReadAllText(path, Encoding.UTF8);
                     Help.ShowReleaseNote(_currentWindow, "UPDATE_DOWNLOAD_RN_RX_CARD", contentRN);
                 });
            }
        }

        /// <summary>
        /// Works like ShowReleaseNotesRX, but uses the application release note file and its own
        /// title key.
        /// </summary>
        public ICommand ShowReleaseNotesSoftware
        {
            get
            {
                return new RelayCommand
                (p =>
                 {
                     var path = Help.CommonApplicationData + RELEASE_NOTE_SOFTWARE;
                     if (!File.Exists(path))
                     {
                         MessageDialog.Show("COMMON_ERROR", "UPDATE_DOWNLOAD_RN_ERROR", MessageBoxButton.OK, MessageBoxImage.Error, _currentWindow, null);
                         return;
                     }
                     var contentRN = File.ReadAllText(path, Encoding.UTF8);
                     Help.ShowReleaseNote(_currentWindow, "UPDATE_DOWNLOAD_RN_SW", contentRN);
                 });
            }
        }

        /// <summary>
        /// Runs the updates in a fixed order: hub, MUX, RF cards, EE data, decoders. Each step asks
        /// for confirmation with its own time estimate and is skipped if declined. A confirmed hub
        /// update restarts the application whatever the outcome, while a failed MUX, RF, EE or
        /// decoder step returns at once. Every return still passes through the finally block, so
        /// versions are read again before the command ends.
        /// </summary>
        public ICommand UpdateRXFirmware
        {
            get
            {
                return new RelayCommand(async p =>
                                        {
                                            try
                                            {
                                                var updated = false;

                                                // NeedToUpdate is nullable, so null (versions not
                                                // comparable) and false both skip this step.
                                                if (HubVersion.OnDevice[0].NeedToUpdate == true)
                                                {
                                                    // The hub estimate is a fixed 1, the same weight
                                                    // CheckVersion adds for the hub.
                                                    var result = MessageDialog.ShowInfo("UPGRADE_RX_HUB_TITLE", Help.GetUIString("UPDATE_RX_TIME", 1), _currentWindow);
                                                    if (result == MessageBoxResult.OK)
                                                    {
                                                        var window = new UpgradeRXHub
                                                                     {
                                                                         Owner = _currentWindow
                                                                     };
                                                        // Unlike the later steps, the hub update uses the
                                                        // current port without pinging or searching for the
                                                        // receiver first.
                                                        var viewModel = new UpgradeRXHubVM(window, _port, false);
                                                        window.DataContext = viewModel;
                                                        window.ShowDialog();
                                                        updated = true;
                                                        if (!viewModel.IsSuccess)
                                                        {
                                                            MessageDialog.ShowError("COMMON_ERROR", "RESTART_WARNING", _currentWindow);
                                                            // Both outcomes restart the application, and the
                                                            // return below skips every remaining step in this
                                                            // pass.
                                                            Help.Restart();
                                                        }
                                                        else
                                                        {
                                                            MessageDialog.ShowInfo("NOTIFICATION", "UPGRADE_RX_SUCCESS_REBOOT", _currentWindow);
                                                            Help.Restart();
                                                        }

                                                        return;
                                                    }
                                                }

                                                if (MuxVersion.OnDevice[0].NeedToUpdate == true)
                                                {
                                                    var result = MessageDialog.ShowInfo("UPGRADE_RX_MUX_TITLE", Help.GetUIString("UPDATE_RX_TIME", 2), _currentWindow);
                                                    if (result == MessageBoxResult.OK)
                                                    {
                                                        // Before each later step the port is pinged again
                                                        // and replaced with a newly found one if the ping
                                                        // fails. If no receiver is found, the window closes
                                                        // and the command stops.
                                                        if (!FindReceiverIfConnectionIsDead(out _port))
                                                        {
                                                            Close();
                                                            return;
                                                        }
                                                        var window = new UpgradeRXMux
                                                                     {
                                                                         Owner = _currentWindow
                                                                     };
                                                        var viewModel = new UpgradeRXMuxVM(window, _port);
                                                        window.DataContext = viewModel;
                                                        window.ShowDialog();

                                                        // All connections are dropped after the MUX window
                                                        // closes, whether or not the update succeeded.
                                                        ConnectionManager.Instance.RemoveAll();

                                                        if (!viewModel.IsSuccess)
                                                        {
                                                            MessageDialog.ShowError("COMMON_ERROR", "UPGRADE_RX_FAIL_REBOOT", _currentWindow);
                                                            return;
                                                        }
                                                        else
                                                        {
                                                            MessageDialog.ShowInfo("NOTIFICATION", "UPGRADE_RX_SUCCESS_REBOOT", _currentWindow);
                                                            // After a successful MUX update, CheckVersion
                                                            // rebuilds the RF, EE and decoder lists, so the
                                                            // steps below act on freshly read versions.
                                                            await CheckVersion();
                                                            updated = false;
                                                        }
                                                    }
                                                }

                                                // This reads the list rebuilt by the last
                                                // CheckVersion. With two RF cards, the dialog shows
                                                // an estimate of 2 × 3.5 = 7.
                                                if (_rfCardList.Count > 0)
                                                {
                                                    var result = MessageDialog.ShowInfo("UPGRADE_RX_RF_TITLE", Help.GetUIString("UPDATE_RX_TIME", _rfCardList.Count * 3.5), _currentWindow);
                                                    if (result == MessageBoxResult.OK)
                                                    {
                                                        if (!FindReceiverIfConnectionIsDead(out _port))
                                                        {
                                                            Close();
                                                            return;
                                                        }
                                                        var window = new UpgradeRXFlash
                                                                     {
                                                                         Owner = _currentWindow
                                                                     };
                                                        // The flash view model receives the one-based slot
                                                        // list and the Receiver read during the last check.
                                                        var viewModel = new UpgradeRXFlashSecondaryVM(window, _rfCardList, _receiver, _port);
                                                        window.DataContext = viewModel;
                                                        window.ShowDialog();
                                                        updated = true;
                                                        if (!viewModel.IsSuccess)
                                                        {
                                                            MessageDialog.ShowError("COMMON_ERROR", "UPGRADE_RX_FAIL_REBOOT", _currentWindow);
                                                            return;
                                                        }

                                                        // This re-check refreshes _eeCardList before the EE
                                                        // step reads it.
                                                        await CheckVersion();
                                                    }
                                                }

                                                // With three EE cards, the estimate shown is 3 × 0.5
                                                // = 1.5.
                                                if (_eeCardList.Count > 0)
                                                {
                                                    var result = MessageDialog.ShowInfo("UPGRADE_RX_EEPROM_TITLE", Help.GetUIString("UPDATE_RX_TIME", _eeCardList.Count * 0.5), _currentWindow);
                                                    if (result == MessageBoxResult.OK)
                                                    {
                                                        if (!FindReceiverIfConnectionIsDead(out _port))
                                                        {
                                                            Close();
                                                            return;
                                                        }
                                                        var window = new UpgradeRXEE
                                                                     {
                                                                         Owner = _currentWindow
                                                                     };
                                                        // The EE view model receives the one-based EE slot
                                                        // list and the Receiver from the last check.
                                                        var viewModel = new UpgradeRXEEVM(window, _eeCardList, _receiver, _port);
                                                        window.DataContext = viewModel;
                                                        window.ShowDialog();
                                                        updated = true;
                                                        if (!viewModel.IsSuccess)
                                                        {
                                                            MessageDialog.ShowError("COMMON_ERROR", "UPGRADE_RX_FAIL_REBOOT", _currentWindow);
                                                            return;
                                                        }
                                                    }
                                                }

                                                // updated is only still true here after an RF or EE
                                                // window succeeded, because failures return earlier
                                                // and the hub step always returns. The re-check that
                                                // follows refreshes the decoder list before the
                                                // decoder step.
                                                if (updated)
                                                {
                                                    MessageDialog.ShowInfo("NOTIFICATION", "UPGRADE_RX_SUCCESS_REBOOT", _currentWindow);
                                                    await CheckVersion();
                                                }

                                                // Only slots whose comparison returned true count;
                                                // entries with null are ignored.
                                                if (DecoderVersion.OnDevice.Where(slot => slot.NeedToUpdate == true).Any())
                                                {
                                                    // This dialog's estimate uses 0.5 per listed
                                                    // decoder.
                                                    var result = MessageDialog.ShowInfo("UpdateDecoder", Help.GetUIString("UPDATE_RX_TIME", _decoderList.Count * 0.5), _currentWindow);
                                                    if (result == MessageBoxResult.OK)
                                                    {
                                                        if (!FindReceiverIfConnectionIsDead(out _port))
                                                        {
                                                            Close();
                                                            return;
                                                        }
                                                        var window = new UpdateFirmwareProgress
                                                                     {
                                                                         Owner = _currentWindow
                                                                     };
                                                        // The decoder view model receives the zero-based
                                                        // decoder slot list.
                                                        var viewModel = new UpdateDecoderVM(window, _port, _decoderList);
                                                        window.DataContext = viewModel;
                                                        window.ShowDialog();

                                                        if (!viewModel.IsSuccess)
                                                        {
                                                            MessageDialog.ShowError("COMMON_ERROR", "UPGRADE_RX_FAIL_REBOOT", _currentWindow);
                                                            return;
                                                        }

                                                        MessageDialog.ShowInfo("NOTIFICATION", "UPGRADE_RX_SUCCESS_REBOOT", _currentWindow);
                                                        ConnectionManager.Instance.RemoveAll();
                                                        await CheckVersion();
                                                    }
                                                }
                                            }
                                            catch (Exception e)
                                            {
                                                logger.Error(e);
                                            }
                                            finally
                                            {
                                                // The final re-check runs on every exit path,
                                                // including the early returns above. It has its own
                                                // try because CheckVersion calls
                                                // FindReceiverIfConnectionIsDead outside its own
                                                // catch.
                                                try
                                                {
                                                    await CheckVersion();
                                                }
                                                catch (Exception e)
                                                {
                                                    logger.Error(e);
                                                }
                                            }
                                        }
                                       );
            }
        }

        /// <summary>
        /// Returns true together with the port to use: the current one if it answers a ping,
        /// otherwise one supplied by Help.FindReceiver. Callers pass out _port, so the field takes
        /// whatever FindReceiver returns, including null or empty, even when false is returned.
        /// </summary>
        private bool FindReceiverIfConnectionIsDead(out string port)
        {
            var isPinged = UpdateFirmwareHelper.PingDevice(_port, _cancellation);
            if (isPinged)
            {
                port = _port;
                return true;
            }

            // Only a failed ping leads to the search, and the port it yields is logged before
            // being judged below.
            port = Help.FindReceiver(_currentWindow, 120000, true);
            logger.Info($"FindReceiver: {port}");
            // Null returns false without any message. An empty result and "Renlato" both show the
            // not-found notice.
            if (port == null)
            {
                return false;
            }
            if (port == string.Empty)
            {
                MessageDialog.ShowInfo("COMMON_INFO", "UPDATE_RX_NOT_FOUND", _currentWindow);
                return false;
            }

            if (port == "Renlato")
            {
                MessageDialog.ShowInfo("COMMON_INFO", "UPDATE_RX_NOT_FOUND", _currentWindow);
                return false;
            }

            // Any other non-null, non-empty result is taken as the receiver's port.
            return true;
        }

        /// <summary>
        /// Reads per-card info with SendRxInfo starting at slot 0. Only when the receiver reports
        /// exactly 8 slots is a second request sent starting at slot 4, with its cards appended
        /// after the first batch. CheckVersion relies on this order matching slot order. Afterwards
        /// the background reader is stopped and all connections are removed before returning.
        /// </summary>
        private async Task<List<ReceiverCardVO>> CheckCurrentRXVersion()
        {
            var cardCount = _receiver.Slots.Count;
            var result = new List<ReceiverCardVO>(cardCount);

            var cmd = new Command
            {
                Id = CommandType.SendRxInfo,
                Slot = 0
            };

            var rx = await ThreadingUtils.ExecuteSync(cmd, _port, LorneDex.WS800.Model.SystemStatus.ConnectionType.Com, _cancellation, TimeSpan.FromSeconds(5));
            var info = (List<ReceiverCardVO>)rx.ToModel();
            result.AddRange(info);

            if (cardCount == 8)
            {
                cmd = new Command
                {
                    Id = CommandType.SendRxInfo,
                    Slot = 4
                };
                rx = await ThreadingUtils.ExecuteSync(cmd, _port, LorneDex.WS800.Model.SystemStatus.ConnectionType.Com, _cancellation, TimeSpan.FromSeconds(5));
                info = (List<ReceiverCardVO>)rx.ToModel();
                result.AddRange(info);
            }
            BackgroundReadThread.Instance.Stop();
            ConnectionManager.Instance.RemoveAll();
            return result;
        }

        /// <summary>
        /// Deserializes version.set from the common application data folder into a Version. Any
        /// failure, such as a missing or malformed file, is swallowed and null is returned.
        /// </summary>
        private Version LoadFirmwareOnHardDrive()
        {
            var result = new Version();
            try
            {
                var serializer = new XmlSerializer(typeof(Version));
                using (TextReader tr = new StreamReader(LorneDex.WS800.GUI.Utilities.Help.CommonApplicationData + "version.set"))
                {
                    result = (Version)serializer.Deserialize(tr);
                }

                return result;
            }
            catch
            {
            }

            return null;
        }

        /// <summary>
        /// Preinstalls the three driver packages in order on a worker thread and stores OK or NOK
        /// for each in RXVersion. It returns true only when all three are OK. An exception is
        /// logged and returns false, and statuses set before it keep their values.
        /// </summary>
        private async Task<bool> CheckingDrivers()
        {
            return await Task.Factory.StartNew
            (() =>
             {
                 try
                 {
                     // The same flag value 16 is passed for every package, and each returned code
                     // is judged by CheckingInstallStatus.
                     var result = DriverHelper.DriverPackagePreinstall(StartupApplication + USB_DRIVER, 16);
                     RXVersion.RXUsbDriver = CheckingInstallStatus(result) ? UsbDriverStatus.OK : UsbDriverStatus.NOK;

                     result = DriverHelper.DriverPackagePreinstall(StartupApplication + FREESCALE_CDC_DRIVER, 16);
                     RXVersion.RXUsbCDCDriver = CheckingInstallStatus(result) ? UsbDriverStatus.OK : UsbDriverStatus.NOK;

                     result = DriverHelper.DriverPackagePreinstall(StartupApplication + BOOTLOADER_DRIVER, 16);
                     RXVersion.RXUsbBootDriver = CheckingInstallStatus(result) ? UsbDriverStatus.OK : UsbDriverStatus.NOK;

                     return RXVersion.RXUsbDriver == UsbDriverStatus.OK
                            && RXVersion.RXUsbCDCDriver == UsbDriverStatus.OK
                            && RXVersion.RXUsbBootDriver == UsbDriverStatus.OK;
                 }
                 catch (Exception e)
                 {
                     logger.Error(e);
                     return false;
                 }
             }
            );
        }

        /// <summary>
        /// A result code is only checked on a 64-bit operating system or in a 64-bit process, where
        /// 0, 1, 2 and 183 are accepted. Otherwise every code counts as installed, so all three
        /// driver statuses come out OK there.
        /// </summary>
        private bool CheckingInstallStatus(long status)
        {
            if (Environment.Is64BitOperatingSystem || Environment.Is64BitProcess)
            {
                // x64 (AMD64 or IA64)
                return status == 0 || status == 1 || status == 2 || status == 183;
            }

            return true;
        }

        /// <summary>
        /// Per-slot decoder versions, with one OnDevice entry per slot created by InitVariable.
        /// </summary>
        public UpdateFirmwareVersion DecoderVersion
        {
            get => this._decoder;
            set
            {
                this._decoder = value;
                OnPropertyChanged("DecoderVersion");
            }
        }

        /// <summary>
        /// For each slot, asks the receiver for the decoder checksum only when CanUpdateDecoder
        /// accepts that slot's hub, MUX and RF versions and the Compressed flag. Slots not queried
        /// keep whatever device version they already held. Every slot is then validated, and each
        /// one needing an update adds its zero-based index and adds 3 to the returned time, so two
        /// such slots give 6.
        /// </summary>
        private async Task<double> CheckDecoderVersion()
        {
            double time = 0;
            
            DecoderVersion.OnHardDrive = _hardDrive.WS800Decoder;

            var cardCount = _receiver.Slots.Count;

            for (int i = 0; i < cardCount; i++)
            {
                if (UpdateDecoderVM.CanUpdateDecoder(
                        HubVersion.OnDevice[0].Version,
                        MuxVersion.OnDevice[0].Version,
                        RFVersion.OnDevice[i].Version,
                        _receiver.Compressed))
                {
                    var cmd = new Command
                              {
                                  Id = CommandType.DecoderCheckSum
                              };
                    // ToCommand(i) aims the request at slot i, and the reply's own Slot chooses
                    // which entry receives the version string.
                    var command = cmd.ToCommand(i);
                    Command rx = await ThreadingUtils.ExecuteSync(command, _port, LorneDex.WS800.Model.SystemStatus.ConnectionType.Com, _cancellation, TimeSpan.FromSeconds(5));
                    var model = rx.ToModel();
                    var version = (string)model;
                    DecoderVersion.OnDevice[rx.Slot].Version = version;
                }

                Validate(DecoderVersion.OnHardDrive, DecoderVersion.OnDevice[i]);
                if (DecoderVersion.OnDevice[i].NeedToUpdate == true)
                {
                    _decoderList.Add(i);
                    time += 3;
                }
            }

            // As in CheckCurrentRXVersion, the read ends by stopping the background reader and
            // dropping connections.
            BackgroundReadThread.Instance.Stop();
            ConnectionManager.Instance.RemoveAll();

            return time;
        }

        /// <summary>
        /// Returns true only when the disk version is strictly newer, and records the outcome in
        /// NeedToUpdate: true, false, or null when either side is empty, "N/A" or not parseable.
        /// For example, disk "2.10" against device "2.9" compares minor 10 with 9 and returns true,
        /// while "2.1" against "2.10" returns false.
        /// </summary>
        private bool Validate(string hardDrive, UpdateFirmwareVersion.DeviceFirmware deviceFirmware)
        {
            if (string.IsNullOrEmpty(hardDrive)
                || hardDrive == "N/A"
                || string.IsNullOrEmpty(deviceFirmware.Version)
                || deviceFirmware.Version == "N/A")
            {
                deviceFirmware.NeedToUpdate = null;
                return false;
            }

            try
            {
                // System.Version is written out in full because this class also uses the model
                // type named Version for version.set.
                var v1 = System.Version.Parse(hardDrive);
                var v2 = System.Version.Parse(deviceFirmware.Version);
                if (v1.CompareTo(v2) > 0)
                {
                    deviceFirmware.NeedToUpdate = true;
                    return true;
                }

                deviceFirmware.NeedToUpdate = false;
                return false;
            }
            catch
            {
                deviceFirmware.NeedToUpdate = null;
                return false;
            }
        }

        /// <summary>
        /// Builds the version holders. Hub, MUX and software each get one device entry, and RF, EE
        /// and decoder get one per receiver slot, alongside one-based Slots labels. With 8 slots,
        /// the RF, EE and decoder lists each get entries 0 to 7 and Slots holds 1 to 8. Driver
        /// statuses start as NOK until CheckingDrivers runs.
        /// </summary>
        private void InitVariable()
        {
            var cardCount = _receiver.Slots.Count;
            this.Slots = new List<object>(cardCount);
            HubVersion = new UpdateFirmwareVersion();
            HubVersion.OnDevice.Add(new UpdateFirmwareVersion.DeviceFirmware());
            MuxVersion = new UpdateFirmwareVersion();
            MuxVersion.OnDevice.Add(new UpdateFirmwareVersion.DeviceFirmware());
            Software = new UpdateFirmwareVersion();
            Software.OnDevice.Add(new UpdateFirmwareVersion.DeviceFirmware());
            RFVersion = new UpdateFirmwareVersion();
            EEVersion = new UpdateFirmwareVersion();
            DecoderVersion = new UpdateFirmwareVersion();
            for (var i = 0; i < cardCount; i++)
            {
                DecoderVersion.OnDevice.Add(new UpdateFirmwareVersion.DeviceFirmware());
                RFVersion.OnDevice.Add(new UpdateFirmwareVersion.DeviceFirmware());
                EEVersion.OnDevice.Add(new UpdateFirmwareVersion.DeviceFirmware());
                Slots.Add(new F_UInt<int>(i + 1));
            }

            RXVersion = new RXVersionInformation
                         {
                             FWReleaseDate = new VersionDate(),
                             RXUsbDriver = UsbDriverStatus.NOK,
                             RXUsbBootDriver = UsbDriverStatus.NOK,
                             RXUsbCDCDriver = UsbDriverStatus.NOK,
                             Cards = Enumerable.Repeat(new RXVersionInformation.RXCardVersion(), cardCount).ToList()
                         };
        }
        
        /// <summary>
        /// Hub row; it holds the single device entry added by InitVariable, read at index 0.
        /// </summary>
        private UpdateFirmwareVersion _hub;
        public UpdateFirmwareVersion HubVersion
        {
            get => this._hub;
            set
            {
                this._hub = value;
                OnPropertyChanged("HubVersion");
            }
        }

        /// <summary>
        /// MUX row, also with one device entry read at index 0.
        /// </summary>
        private UpdateFirmwareVersion _mux;
        public UpdateFirmwareVersion MuxVersion
        {
            get => this._mux;
            set
            {
                this._mux = value;
                OnPropertyChanged("MuxVersion");
            }
        }

        /// <summary>
        /// RF row with one device entry per slot; its disk version depends on the receiver's
        /// Compressed flag.
        /// </summary>
        private UpdateFirmwareVersion _rf;
        public UpdateFirmwareVersion RFVersion
        {
            get => this._rf;
            set
            {
                this._rf = value;
                OnPropertyChanged("RFVersion");
            }
        }

        /// <summary>
        /// EE row with one device entry per slot, compared against a single disk version.
        /// </summary>
        private UpdateFirmwareVersion _ee;
        public UpdateFirmwareVersion EEVersion
        {
            get => this._ee;
            set
            {
                this._ee = value;
                OnPropertyChanged("EEVersion");
            }
        }

        /// <summary>
        /// Software row comparing the disk version with the running application's version; it is
        /// shown only and not counted in the time estimate.
        /// </summary>
        private UpdateFirmwareVersion _software;
        public UpdateFirmwareVersion Software
        {
            get => this._software;
            set
            {
                this._software = value;
                OnPropertyChanged("Software");
            }
        }
        #endregion
    }
}
