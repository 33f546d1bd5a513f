/*
 * Loading the wizard reads the downloaded transmitter version from version.set, finds the
 * transmitter's port from its USB registry key and asks the transmitter for its ID. It then
 * compares the two versions to decide whether an upgrade is offered. UpdateTXFirmware runs the
 * shared hub upgrade window with the transmitter type and closes the wizard whatever the outcome.
 * The cancellation source and the connection manager are shared by every command: closing the
 * window cancels a pending read and drops all connections.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Xml.Serialization;
using LorneDex.WS800.Common.MVVM;
using LorneDex.WS800.GUI.Utilities;
using LorneDex.WS800.GUI.View.Help;
using LorneDex.WS800.GUI.View.UpdateWizardRenlato.UpgradeFirmware;
using LorneDex.WS800.GUI.ViewModel.UpdateWizardRenlato.UpgradeFirmware;
using LorneDex.WS800.Model.Command;
using LorneDex.WS800.Model.ModelVO;
using LorneDex.WS800.Model.Update;
using LorneDex.WS800.Repository.Command.Extension;
using LorneDex.WS800.Repository.Connection;
using LorneDex.WS800.Repository.Threading;
using log4net;
using Version = LorneDex.WS800.GUI.ViewModel.UpdateWizard.Version;

namespace LorneDex.WS800.GUI.ViewModel.UpdateWizardRenlato
{
    /// <summary>
    /// Transmitter update wizard for Dialog20 transmitters: reads the firmware version of the
    /// transmitter on its USB port, compares it with the downloaded one in version.set and runs
    /// the transmitter upgrade window when it is behind.
    /// </summary>
    public class UpdateRenlatoTXVM : ViewModelBase
    {
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Appended directly to Help.CommonApplicationData, which already ends with a separator.
        /// </summary>
        private const string VERSION_FILE = "version.set";

        private readonly Window _currentWindow;
        /// <summary>
        /// Passed to the GetID read so that closing the window stops a read that is still waiting,
        /// before its 5-second timeout.
        /// </summary>
        private readonly CancellationTokenSource _cancellation = new CancellationTokenSource();
        private bool _inProgress;
        private bool _updatable;
        private string _txType;

        public UpdateRenlatoTXVM(Window current)
        {
            _currentWindow = current;
            _currentWindow.Closing += (s, e) =>
            {
                _cancellation.Cancel();
                ConnectionManager.Instance.RemoveAll();
            };
        }

        /// <summary>
        /// OldVersion is the transmitter's, NewVersion the downloaded one; UptoDated is true when
        /// the transmitter is to be upgraded.
        /// </summary>
        public DownloadFWInfo Firmware { get; } = new DownloadFWInfo();

        public bool InProgress
        {
            get { return _inProgress; }
            set
            {
                _inProgress = value;
                OnPropertyChanged(nameof(InProgress));
            }
        }

        public bool Updatable
        {
            get { return _updatable; }
            set
            {
                _updatable = value;
                OnPropertyChanged(nameof(Updatable));
            }
        }

        public string TxType
        {
            get { return _txType; }
            set
            {
                _txType = value;
                OnPropertyChanged(nameof(TxType));
            }
        }

        public ICommand WindowLoaded
        {
            get
            {
                return new RelayCommand(async p =>
                {
                    try
                    {
                        InProgress = true;

                        // If the file is missing or cannot be deserialized, the error is only
                        // logged and the DayTx of a fresh Version is used. The TryParse below then
                        // decides whether anything can be compared.
                        var version = new Version();
                        try
                        {
                            using (TextReader reader = new StreamReader(Help.CommonApplicationData + VERSION_FILE))
                            {
                                version = (Version)new XmlSerializer(typeof(Version)).Deserialize(reader);
                            }
                        }
                        catch (Exception ex)
                        {
                            logger.Error(ex);
                        }

                        Firmware.NewVersion = version.DayTx;

                        // The transmitter's COM port is looked up under the transmitter registry
                        // key; the reply is read with a 5-second timeout.
                        var port = UpgradeHubVM.FindCOMPort(UpgradeHubVM.TX_REG);
                        var response = await ThreadingUtils.ExecuteAsyncTX(new Command { Id = RenlatoTXCommandType.GetID }, port,
                            TimeSpan.FromSeconds(5), _cancellation);
                        var transmitter = (TransmitterVO)response.ToModel();
                        Firmware.OldVersion = transmitter.HubFirmwareVersion;
                        TxType = Help.GetUIString("UPDATE_TX_MODEL", transmitter.Model);

                        // System.Version needs at least two parts. For example, "1.4" against
                        // "1.3.2" gives true because minor 4 is greater than 3. "1.4" against
                        // "1.4.0" gives false, since a missing build part counts as lower. "2"
                        // fails to parse and gives null.
                        if (System.Version.TryParse(Firmware.NewVersion, out var latest)
                            && System.Version.TryParse(Firmware.OldVersion, out var current))
                        {
                            Firmware.UptoDated = latest > current;
                        }
                        else
                        {
                            Firmware.UptoDated = null;
                        }

                        // Only a newer download enables the upgrade. A null result (an unparseable
                        // version) shows no message and leaves the upgrade disabled, while an
                        // equal or older download reports the transmitter as up to date.
                        Updatable = Firmware.UptoDated == true;
                        if (Firmware.UptoDated == false)
                        {
                            MessageDialog.ShowInfo("COMMON_INFO", "UPDATE_TX_UP_TO_DATE", _currentWindow);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any failure while finding the port, reading the ID or converting the
                        // reply ends up here, including a timeout or cancellation. The exception
                        // text is put into the localized connection error.
                        logger.Error(ex);
                        MessageDialog.ShowError("COMMON_ERROR", Help.GetUIString("UPDATE_TX_ERROR_CONNECTION", ex.Message), _currentWindow);
                    }
                    finally
                    {
                        // The busy state is always cleared, even after an error.
                        InProgress = false;
                    }
                });
            }
        }

        public ICommand UpdateTXFirmware
        {
            get
            {
                return new RelayCommand(p =>
                {
                    // Every connection the manager holds is dropped before the upgrade window
                    // starts, including the one the GetID read used.
                    ConnectionManager.Instance.RemoveAll();

                    var window = new UpgradeHub { Owner = _currentWindow };
                    // Const.TRANSMITTER selects the transmitter as the upgrade target. The false
                    // argument is passed in the same way as in the receiver wizard's hub upgrades.
                    var viewModel = new UpgradeHubVM(window, Const.TRANSMITTER, false);
                    window.DataContext = viewModel;
                    window.ShowDialog();

                    // On success the up-to-date text is reused as the report; on failure a failure
                    // notice is shown instead.
                    if (viewModel.IsSuccess)
                    {
                        MessageDialog.ShowInfo("NOTIFICATION", "UPDATE_TX_UP_TO_DATE", _currentWindow);
                    }
                    else
                    {
                        MessageDialog.ShowInfo("COMMON_INFO", "UPDATE_TX_FAILED", _currentWindow);
                    }

                    // The wizard closes after either outcome, so checking the transmitter again
                    // means opening it anew.
                    _currentWindow.Close();
                });
            }
        }

        public ICommand ShowReleaseNotes
        {
            get
            {
                return new RelayCommand(p =>
                {
                    // This is the same Dialog20 release-note file the receiver wizard shows. If it
                    // is missing, an error is shown and nothing else happens.
                    var file = Help.CommonApplicationData + "\\D20RN.txt";
                    if (!File.Exists(file))
                    {
                        MessageDialog.ShowError("COMMON_ERROR", "UPDATE_DOWNLOAD_RN_ERROR", _currentWindow);
                        return;
                    }

                    Help.ShowReleaseNote(_currentWindow, "UPDATE_DOWNLOAD_RN_DAY", File.ReadAllText(file, System.Text.Encoding.UTF8));
                });
            }
        }
    }
}
