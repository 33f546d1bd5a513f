using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Xml.Serialization;
using LorneDex.WS800.CommandVersioning;
using LorneDex.WS800.Common.MVVM;
using LorneDex.WS800.GUI.Utilities;
using LorneDex.WS800.GUI.View.Help;
using LorneDex.WS800.GUI.View.UpdateWizard.Dialog20.UpgradeFirmware;
using LorneDex.WS800.GUI.View.UpdateWizard.UpgradeFirmware;
using LorneDex.WS800.GUI.View.UpdateWizardRenlato.UpgradeFirmware;
using LorneDex.WS800.GUI.ViewModel.Factory;
using LorneDex.WS800.GUI.ViewModel.UpdateWizard.Dialog20.UpdateFirmware;
using LorneDex.WS800.GUI.ViewModel.UpdateWizard.UpgradeFirmware.Dialog20;
using LorneDex.WS800.GUI.ViewModel.UpdateWizardRenlato.UpgradeFirmware;
using LorneDex.WS800.Model;
using LorneDex.WS800.Model.Command;
using LorneDex.WS800.Model.SystemStatus;
using LorneDex.WS800.Model.Update;
using LorneDex.WS800.Repository.Command.Extension;
using LorneDex.WS800.Repository.Connection;
using LorneDex.WS800.Repository.Threading;
using log4net;
using Version = LorneDex.WS800.GUI.ViewModel.UpdateWizard.Version;

namespace LorneDex.WS800.GUI.ViewModel.UpdateWizardRenlato
{
    /// <summary>
    /// Receiver update wizard for Dialog20 receivers: compares the master, slave and FPGA firmware,
    /// the master and slave bootloaders and the Mondo module on the receiver with the downloaded
    /// ones in version.set and runs the upgrade windows for the parts that are behind. The Dialog10
    /// wizard derives from it.
    /// </summary>
    public class UpdateRenlatoRXVM : ViewModelBase
    {
        protected static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        protected const string VERSION_FILE = "version.set";
        protected const string RELEASE_NOTE_DAY = "\\D20RN.txt";

        private const int MASTER = 0;
        private const int SLAVE = 1;
        private const int FPGA = 2;
        private const int BL_MASTER = 3;
        private const int BL_SLAVE = 4;
        private const int MONDO = 5;

        protected readonly Window _currentWindow;
        protected readonly CancellationTokenSource _cancellation;
        protected readonly XmlSerializer serializer = new XmlSerializer(typeof(Version));
        protected string _port;
        protected Receiver _receiver;

        private bool _inProgress;
        private bool _updatable;
        private string _approximate;
        private byte _rxCount;

        public UpdateRenlatoRXVM(Window current)
        {
            _currentWindow = current;
            _cancellation = new CancellationTokenSource();
            Firmwares = new ObservableCollection<DownloadFWInfo>();
            LoadFirmwaresRV();

            _currentWindow.Closing += (s, e) =>
            {
                _cancellation.Cancel();
                ConnectionManager.Instance.RemoveAll();
            };
        }

        /// <summary>
        /// One entry per firmware part: OldVersion is read from the receiver, NewVersion from
        /// version.set, and UptoDated is true when the part is to be upgraded.
        /// </summary>
        public ObservableCollection<DownloadFWInfo> Firmwares { get; }

        /// <summary>
        /// Set when an upgrade ran, so the caller opens the wizard again on the restarted receiver.
        /// </summary>
        public bool ReOpen { get; set; }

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
        /// Master, slave, FPGA, master bootloader, slave bootloader and Mondo, in that order.
        /// </summary>
        protected virtual void LoadFirmwaresRV()
        {
            Firmwares.Add(new DownloadFWInfo());
            Firmwares.Add(new DownloadFWInfo());
            Firmwares.Add(new DownloadFWInfo());
            Firmwares.Add(new DownloadFWInfo());
            Firmwares.Add(new DownloadFWInfo());
            Firmwares.Add(new DownloadFWInfo());
        }

        public virtual ICommand WindowLoaded
        {
            get
            {
                return new RelayCommand(async p =>
                {
                    try
                    {
                        InProgress = true;
                        CheckLatestRXVersion();
                        await CheckCurrentRXVersion();
                        var count = ValidateVersion();
                        Updatable = count > 0;
                        Approximate = Help.GetUIString("UPDATE_RX_TIME", count);
                    }
                    catch (Exception ex)
                    {
                        logger.Error(ex);
                    }
                    finally
                    {
                        InProgress = false;
                    }
                });
            }
        }

        public virtual ICommand ShowReleaseNotesRX
        {
            get
            {
                return new RelayCommand(p =>
                {
                    var file = Help.CommonApplicationData + RELEASE_NOTE_DAY;
                    if (!File.Exists(file))
                    {
                        MessageDialog.Show("COMMON_ERROR", "UPDATE_DOWNLOAD_RN_ERROR", MessageBoxButton.OK, MessageBoxImage.Error, _currentWindow);
                        return;
                    }

                    Help.ShowReleaseNote(_currentWindow, "UPDATE_DOWNLOAD_RN_DAY", File.ReadAllText(file, System.Text.Encoding.UTF8));
                });
            }
        }

        /// <summary>
        /// Reads the receiver on the Dialog20 master USB interface: the card firmware of the master
        /// and the slave, and the FPGA version; then, as the Renlato window does, the bootloader and
        /// Mondo versions and the receiver count, each where the card firmware answers it.
        /// </summary>
        protected virtual async Task CheckCurrentRXVersion()
        {
            _port = UpgradeHubVM.FindCOMPort(UpgradeHubVM.MASTER_REG);

            ConnectionManager.Instance.Remove(_port);
            var response = await ThreadingUtils.ExecuteAsync(new Command
            {
                Id = RenlatoCommandType.GetInit
            }, _port, ConnectionType.Com, TimeSpan.FromSeconds(5), _cancellation);

            _receiver = (Receiver)response.ToModel();

            Firmwares[MASTER].OldVersion = _receiver.RXCards[0].FrFirmwareVersion;
            Firmwares[SLAVE].OldVersion = _receiver.RXCards[1].FrFirmwareVersion;
            Firmwares[FPGA].OldVersion = _receiver.MUX.ToString("0.0", CultureInfo.InvariantCulture);

            if (VersioningHelper.IsSupport(RenlatoCommandType.BootloaderVersion, Firmwares[MASTER].OldVersion, Firmwares[SLAVE].OldVersion))
            {
                var bootloader = (BootloaderVersion)(await ThreadingUtils.ExecuteAsync(new Command { Id = RenlatoCommandType.BootloaderVersion },
                    _port, ConnectionType.Com, TimeSpan.FromSeconds(5), _cancellation)).ToModel();
                Firmwares[BL_MASTER].OldVersion = bootloader.Master;
                Firmwares[BL_SLAVE].OldVersion = bootloader.Slave;
            }

            if (VersioningHelper.IsSupport(RenlatoCommandType.GetMondoVersion, Firmwares[MASTER].OldVersion, Firmwares[SLAVE].OldVersion))
            {
                var mondo = await CommandExecutor.Execute(new Command { Id = RenlatoCommandType.GetMondoVersion }, _port, ConnectionType.Com, TimeSpan.FromSeconds(5), _cancellation);
                if (mondo.IsSucceed)
                {
                    Firmwares[MONDO].OldVersion = (string)mondo.Command.ToModel();
                }
            }

            if (VersioningHelper.IsSupport(RenlatoCommandType.GetRXCount, Firmwares[MASTER].OldVersion, Firmwares[SLAVE].OldVersion))
            {
                _rxCount = (byte)(await ThreadingUtils.ExecuteAsync(new Command { Id = RenlatoCommandType.GetRXCount },
                    _port, ConnectionType.Com, TimeSpan.FromSeconds(5), _cancellation)).ToModel();
            }
        }

        /// <summary>
        /// A missing or unreadable version.set leaves every part at "N/A", which is never offered
        /// for upgrade.
        /// </summary>
        protected virtual Version CheckLatestRXVersion()
        {
            var version = new Version();
            try
            {
                using (TextReader reader = new StreamReader(Help.CommonApplicationData + VERSION_FILE))
                {
                    version = (Version)serializer.Deserialize(reader);
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }

            Firmwares[MASTER].NewVersion = version.DayMaster;
            Firmwares[SLAVE].NewVersion = version.DaySlave;
            Firmwares[FPGA].NewVersion = version.DayFPGA;
            Firmwares[BL_MASTER].NewVersion = version.DayBLMaster;
            Firmwares[BL_SLAVE].NewVersion = version.DayBLSlave;
            Firmwares[MONDO].NewVersion = version.Mondo;
            return version;
        }

        /// <summary>
        /// Sets UptoDated on every part: true when the downloaded version is newer than the one on
        /// the receiver, false when it is not, null when either cannot be read as a version.
        /// Returns how many parts are to be upgraded.
        /// </summary>
        protected int ValidateVersion()
        {
            var count = 0;
            foreach (var firmware in Firmwares)
            {
                if (System.Version.TryParse(firmware.NewVersion, out var latest)
                    && System.Version.TryParse(firmware.OldVersion, out var current))
                {
                    firmware.UptoDated = latest > current;
                    if (firmware.UptoDated == true)
                    {
                        count++;
                    }
                }
                else
                {
                    firmware.UptoDated = null;
                }
            }

            return count;
        }

        /// <summary>
        /// Upgrades master, slave, FPGA, master bootloader, slave bootloader and Mondo in that order,
        /// through the windows the factory menu opens (Mondo with the downloaded module file). A
        /// failed step stops the run; after any upgrade the wizard closes and is opened again (ReOpen).
        /// </summary>
        public virtual ICommand UpdateRXFirmware
        {
            get
            {
                return new RelayCommand(p =>
                {
                    try
                    {
                        if (Firmwares[MASTER].UptoDated == true && !UpgradeHub(Const.MASTER))
                        {
                            return;
                        }

                        if (Firmwares[SLAVE].UptoDated == true && !UpgradeHub(Const.SLAVE))
                        {
                            return;
                        }

                        if (Firmwares[FPGA].UptoDated == true)
                        {
                            var window = new UpgradeRenlatoMux { Owner = _currentWindow };
                            var viewModel = new UpgradeRenlatoMuxVM(window, _port);
                            window.DataContext = viewModel;
                            window.ShowDialog();
                            if (!StepDone(viewModel.IsSuccess))
                            {
                                return;
                            }
                        }

                        if (Firmwares[BL_MASTER].UptoDated == true && !UpdateBootloader(_port))
                        {
                            return;
                        }

                        if (Firmwares[BL_SLAVE].UptoDated == true && !UpdateBootloader(UpgradeHubVM.FindCOMPort(UpgradeHubVM.SLAVE_REG)))
                        {
                            return;
                        }

                        if (Firmwares[MONDO].UptoDated == true)
                        {
                            var window = new UpdateMondo { Owner = _currentWindow };
                            var viewModel = new UpdateMondoVM(_port, _rxCount == 1, false, string.Format(GetBetaFirmwareNewVM.MONDO_FILE, Firmwares[MONDO].NewVersion), window);
                            window.DataContext = viewModel;
                            window.ShowDialog();
                            if (!StepDone(viewModel.IsSuccess))
                            {
                                return;
                            }
                        }

                        if (ReOpen)
                        {
                            MessageDialog.ShowInfo("NOTIFICATION", "UPGRADE_RX_HUB_REBOOT", _currentWindow);
                        }

                        _currentWindow.Close();
                    }
                    catch (Exception ex)
                    {
                        logger.Error(ex);
                        MessageDialog.ShowError("COMMON_ERROR", "Error: " + ex.Message, _currentWindow);
                    }
                });
            }
        }

        private bool UpgradeHub(int type)
        {
            var window = new UpgradeHub { Owner = _currentWindow };
            var viewModel = new UpgradeHubVM(window, type, false);
            window.DataContext = viewModel;
            window.ShowDialog();
            return StepDone(viewModel.IsSuccess);
        }

        /// <summary>
        /// The master bootloader is flashed on the master port itself, the slave's through its own port.
        /// </summary>
        private bool UpdateBootloader(string updatePort)
        {
            var window = new UpdateFirmwareProgress { Owner = _currentWindow };
            var viewModel = new UpdateBootloaderVM(window, _port, updatePort);
            window.DataContext = viewModel;
            window.ShowDialog();
            return StepDone(viewModel.IsSuccess);
        }

        /// <summary>
        /// Reports the step; a failure closes the wizard. Either way it is opened again.
        /// </summary>
        private bool StepDone(bool success)
        {
            ReOpen = true;
            if (success)
            {
                MessageDialog.ShowInfo("NOTIFICATION", "UPGRADE_RX_SUCCESS_REBOOT", _currentWindow);
                return true;
            }

            MessageDialog.ShowError("COMMON_ERROR", "UPGRADE_RX_FAIL_REBOOT", _currentWindow);
            _currentWindow.Close();
            return false;
        }
    }
}
