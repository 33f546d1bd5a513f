/*
 * View model for the transmitter update window. On load it takes the port from the static TXPort,
 * starts a polling loop that searches for the transmitter again whenever TXPortDisconnected is
 * set, and reads the current hub, RF and EEPROM versions from the device and the latest ones from
 * version.set. It then shows whether an update is needed and how long it should take. The update
 * command runs the RF, EEPROM and hub upgrade dialogs in that order for the parts that are behind,
 * then reads the versions again. The device read sets _compressed, which picks the latest RF and
 * EEPROM versions, so it must run before the file is read. Closing the window cancels the loop and
 * removes all connections.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Input;
using LorneDex.WS800.Common.MVVM;
using LorneDex.WS800.GUI.Utilities;
using LorneDex.WS800.GUI.View.Help;
using LorneDex.WS800.GUI.View.UpdateWizard.UpgradeFirmware;
using LorneDex.WS800.GUI.ViewModel.UpdateWizard.UpgradeFirmware;
using LorneDex.WS800.Model.Command;
using LorneDex.WS800.Model.SystemStatus;
using LorneDex.WS800.Model.TX;
using LorneDex.WS800.Model.Update;
using LorneDex.WS800.Repository.Command.Extension;
using LorneDex.WS800.Repository.Connection;
using LorneDex.WS800.Repository.Threading;
using log4net;

namespace LorneDex.WS800.GUI.ViewModel.UpdateWizard
{
    /// <summary>
    /// Update TX View Model
    /// </summary>
    public class UpdateTXVM : ViewModelBase
    {
        private static readonly ILog logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// One ReadAll command object is reused for every version read.
        /// </summary>
        private readonly Command readTXInfo = new Command { Id = TXCommandType.ReadAll };

        private readonly Window _currentWindow;

        private const string RELEASE_NOTE_TX = "TXRN.txt";
        private const string TXEEVER = "TXEEVER";
        private const string TXFPGAVER = "TXFPGAVER";
        private const string TXHUBVER = "TXHUBVER";
        private const string TXEECOMPVER = "TXEECOMPVER";
        private const string TXFPGACOMPVER = "TXFPGACOMPVER";
        /// <summary>
        /// Set from the transmitter on each version read and false until the first read succeeds;
        /// it selects the compressed or plain latest versions and is passed to the RF flash view
        /// model.
        /// </summary>
        private bool _compressed;

        /// <summary>
        /// Static, so it is shared by every instance and by other code; the caller sets it before
        /// the window loads, and the monitoring loop may overwrite it.
        /// </summary>
        public static string TXPort { get; set; }
        /// <summary>
        /// The monitoring loop searches for the transmitter only while this is true, and clears it
        /// once a port is found.
        /// </summary>
        public static bool TXPortDisconnected { get; set; }

        /// <summary>
        /// Created when monitoring starts; the Closing handler cancels it, which ends the loop on
        /// its next pass.
        /// </summary>
        private System.Threading.CancellationTokenSource cancellation = null;

        private FirmwareModel _version;
        /// <summary>
        /// Current and Latest Version
        /// </summary>
        public FirmwareModel Version
        {
            get { return _version; }
            set
            {
                _version = value;
                OnPropertyChanged(nameof(Version));
            }
        }

        private bool _updatable;
        /// <summary>
        /// If update or not.
        /// </summary>
        public bool Updatable
        {
            get { return _updatable; }
            set
            {
                _updatable = value;
                OnPropertyChanged(nameof(Updatable));
            }
        }

        private string _txType;
        /// <summary>
        /// TX Type.
        /// </summary>
        public string TxType
        {
            get { return _txType; }
            set
            {
                _txType = value;
                OnPropertyChanged(nameof(TxType));
            }
        }

        private string _approximate;
        public string Approximate
        {
            get { return _approximate; }
            set
            {
                _approximate = value;
                OnPropertyChanged(nameof(Approximate));
            }
        }

        /// <summary>
        /// Create a UpdateTXVM instance
        /// </summary>
        /// <param name="current"></param>
        public UpdateTXVM(Window current)
        {
            _currentWindow = current;

            // Every component version object is created up front, so bindings and the Updated
            // checks on TXHub, TXRFCp and TXEECp never meet null.
            Version = new FirmwareModel
            {
                TXHub = new FirmwareModel.Version(),
                TXEECp = new FirmwareModel.Version(),
                TXRFCp = new FirmwareModel.Version(),
                TXRFUncp = new FirmwareModel.Version(),
                TXEEUncp = new FirmwareModel.Version()
            };

            _currentWindow.Closing += (s, e) =>
            {
                if (cancellation != null)
                {
                    cancellation.Cancel();
                }
                // Removes every connection held by ConnectionManager, not only TXPort, whenever
                // the window closes.
                ConnectionManager.Instance.RemoveAll();
            };
        }

        public ICommand WindowLoaded
        {
            get
            {
                return new RelayCommand(async (p) =>
                {
                    TXPort = TXPort;
                    // A null port closes the window silently; an empty one shows the not-found
                    // error first.
                    if (TXPort == null)
                    {
                        _currentWindow.Close();
                        return;
                    }
                    if (TXPort == string.Empty)
                    {
                        MessageDialog.ShowError("COMMON_ERROR", "CONNECT_TX_NOTFOUND_ERROR", _currentWindow,
                            MessageBoxButton.OK, MessageBoxImage.Hand);
                        _currentWindow.Close();
                        return;
                    }

                    TXPortDisconnected = false;
                    // Not awaited: the async void method returns at its first delay and then keeps
                    // polling once a second on the UI context until the window closes.
                    MonitoringTXConnection();

                    try
                    {
                        // Any failure of the device read shows the message and closes the window
                        // before the version file is read.
                        await CheckCurrentTXVersion();
                    }
                    catch (Exception e)
                    {
                        logger.Error(e);
                        MessageDialog.ShowError("COMMON_ERROR", Help.GetUIString("UPDATE_TX_ERROR_CONNECTION", e.Message), _currentWindow,
                            MessageBoxButton.OK, MessageBoxImage.Hand);
                        _currentWindow.Close();
                        return;
                    }
                    // Must follow the device read, because the latest RF and EEPROM versions
                    // depend on _compressed.
                    CheckingLatestVersion();

                    // Only TXHub, TXRFCp and TXEECp decide whether anything is left to update.
                    if (Version.TXEECp.Updated && Version.TXHub.Updated && Version.TXRFCp.Updated)
                    {
                        Updatable = false;
                        MessageDialog.ShowInfo("COMMON_INFO", "UPDATE_TX_UP_TO_DATE", _currentWindow,
                            MessageBoxButton.OK, null);
                    }
                    else
                    {
                        // Each outdated part adds its own estimate, hub 2, RF 5 and EEPROM 1
                        // minute, so an outdated hub and RF with a current EEPROM give 7 and all
                        // three give 8.
                        var minutes = 0;
                        Updatable = true;
                        if (!Version.TXHub.Updated)
                        {
                            minutes += 2;
                        }

                        if (!Version.TXRFCp.Updated)
                        {
                            minutes += 5;
                        }

                        if (!Version.TXEECp.Updated)
                        {
                            minutes += 1;
                        }

                        Approximate = Help.GetUIString("UPDATE_TX_TIME", minutes);
                    }
                });
            }
        }

        /// <summary>
        /// Polls once a second until cancelled. While TXPortDisconnected is set it searches again:
        /// an empty result keeps the flag set, a port clears it, and null leaves the flag set with
        /// TXPort now null, so the search repeats on the next pass. Cancellation is checked only
        /// before each pass, so the loop can run up to one delay after the window closes.
        /// </summary>
        private async void MonitoringTXConnection()
        {
            cancellation = new System.Threading.CancellationTokenSource();
            while (!cancellation.IsCancellationRequested)
            {
                if (TXPortDisconnected)
                {
                    TXPort = Help.FindTransmitter(_currentWindow);
                    if (TXPort == string.Empty)
                    {
                        TXPortDisconnected = true;
                    }
                    else if (TXPort != null)
                    {

                        TXPortDisconnected = false;
                    }
                }
                await System.Threading.Tasks.Task.Delay(1000);
            }
 
        }

        public ICommand UpdateTXFirmware
        {
            get
            {
                return new RelayCommand(async (p) =>
                {
                    try
                    {
                        // RF runs first, then EEPROM, then hub; each step asks for confirmation
                        // and opens its modal upgrade dialog only on OK.
                        if (!Version.TXRFCp.Updated)
                        {
                            var txRFResult = MessageDialog.ShowInfo("UPGRADE_TX_RF_TITLE",
                                Help.GetUIString("UPDATE_TX_TIME", 5), _currentWindow, MessageBoxButton.OK, null);
                            if (txRFResult == MessageBoxResult.OK)
                            {
                                var upgradeFirmware = new UpgradeTXFlash {Owner = _currentWindow};
                                // Passes the compressed flag from the last device read to the
                                // flash view model.
                                upgradeFirmware.DataContext = new UpgradeTXFlashVM(upgradeFirmware, _compressed);
                                upgradeFirmware.ShowDialog();
                            }
                        }

                        if (!Version.TXEECp.Updated)
                        {
                            var txEEResult = MessageDialog.ShowInfo("UPGRADE_TX_EEPROM_TITLE",
                                Help.GetUIString("UPDATE_TX_TIME", 1), _currentWindow, MessageBoxButton.OK, null);
                            if (txEEResult == MessageBoxResult.OK)
                            {
                                var txEEProm = new UpgradeTXEE {Owner = _currentWindow};
                                txEEProm.DataContext = new UpgradeTXEEVM(txEEProm);
                                txEEProm.ShowDialog();
                            }
                        }

                        if (!Version.TXHub.Updated)
                        {
                            var txHubResult = MessageDialog.ShowInfo("UPGRADE_TX_HUB_TITLE",
                                Help.GetUIString("UPDATE_TX_TIME", 2), _currentWindow, MessageBoxButton.OK, null);
                            if (txHubResult == MessageBoxResult.OK)
                            {
                                var upgradeTXHub = new UpgradeTXHub {Owner = _currentWindow};
                                upgradeTXHub.DataContext = new UpgradeTXHubVM(upgradeTXHub);
                                upgradeTXHub.ShowDialog();
                                // After TX Hub upgrade, just close the window
                                _currentWindow.Close();
                                // Returning here skips the re-read and the result message below.
                                return;
                            }
                        }

                        // try to read, refresh ui.
                        ConnectionManager.Instance.Remove(TXPort);
                        // Re-reads only the current versions; the latest versions are not read
                        // again here, so they keep the values chosen at load.
                        await CheckCurrentTXVersion();
                        if (Version.TXEECp.Updated && Version.TXHub.Updated && Version.TXRFCp.Updated)
                        {
                            Updatable = false;
                            MessageDialog.ShowInfo("COMMON_INFO", "UPDATE_TX_UP_TO_DATE", _currentWindow,
                                MessageBoxButton.OK, null);
                        }
                        else
                        {
                            // Anything still behind keeps Updatable true so the user can run the
                            // command again, and is reported as a failed update.
                            Updatable = true;
                            MessageDialog.ShowInfo("COMMON_INFO", "UPDATE_TX_FAILED", _currentWindow,
                                MessageBoxButton.OK, null);
                        }
                    }
                    catch (Exception e)
                    {
                        logger.Error(e);
                        // The error dialog appears only when the window is active, but the window
                        // closes in either case.
                        if (_currentWindow.IsActive)
                        {
                            MessageDialog.ShowError("COMMON_ERROR", Help.GetUIString("UPDATE_TX_ERROR_CONNECTION", e.Message), _currentWindow,
                                MessageBoxButton.OK, MessageBoxImage.Hand);
                        }

                        _currentWindow.Close();

                    }
                });
            }
        }

        public ICommand ShowReleaseNotes
        {
            get
            {
                return new RelayCommand((p) =>
                {
                    // Release notes are read as UTF-8 text from the common application data
                    // folder; a missing file shows an error instead.
                    var releaseNotePath = Help.CommonApplicationData + RELEASE_NOTE_TX;

                    if (!File.Exists(releaseNotePath))
                    {
                        MessageDialog.ShowError("COMMON_ERROR", "UPDATE_DOWNLOAD_RN_ERROR", _currentWindow,
                            MessageBoxButton.OK, MessageBoxImage.Hand);
                        return;
                    }

                    var releaseNote = File.ReadAllText(releaseNotePath, Encoding.UTF8);

                    Help.ShowReleaseNote(_currentWindow, "UPDATE_DOWNLOAD_RN_TX", releaseNote);
                });
            }
        }

        /// <summary>
        /// Deserializes version.set as XML into a Version object; any read or parse error is
        /// swallowed and the values of a new Version are used. The RF and EEPROM latest values come
        /// from the compressed or plain entries according to _compressed.
        /// </summary>
        private Version CheckingLatestVersion()
        {
            var version = new Version();
            try
            {
                var serializer = new System.Xml.Serialization.XmlSerializer(typeof(Version));
                using (System.IO.TextReader reader = new System.IO.StreamReader(Help.CommonApplicationData + "version.set"))
                {
                    version = (Version)serializer.Deserialize(reader);
                }
            }
            catch {
            }

            Version.TXHub.Latest = version.WS800TxHub;
            Version.TXRFCp.Latest = _compressed? version.WS800TxRFComp : version.WS800TxRF;
            Version.TXEECp.Latest = _compressed ? version.WS800TxEEComp : version.WS800TxEE;
            return version;
        }

        private async System.Threading.Tasks.Task CheckCurrentTXVersion()
        {
            // Updatable is cleared while reading, so the update action stays off until the caller
            // decides again.
            Updatable = false;

            // Reads all transmitter info with a 50-second timeout and no cancellation source; a
            // null reply makes result null, so the next line throws, and both callers catch
            // exceptions.
            var result = (TxInfoModel)(await ThreadingUtils.ExecuteAsyncTX(readTXInfo, TXPort, TimeSpan.FromMilliseconds(50000), null))?.ToModel();

            // Numbers are formatted with one decimal in the invariant culture, so 2 becomes "2.0"
            // with a dot on every locale.
            Version.TXEECp.Current = result.TxEEVersion.ToString("0.0", CultureInfo.InvariantCulture);
            Version.TXHub.Current = result.TxHubVersion.ToString("0.0", CultureInfo.InvariantCulture);
            Version.TXRFCp.Current = result.TxRfVersion.ToString("0.0", CultureInfo.InvariantCulture);

            // Updated on each read; the next CheckingLatestVersion call uses it.
            _compressed = result.Compressed;

            TxType = Help.GetUIString("UPDATE_TX_MODEL",result.TxType.ToString());
        }
    }
}
