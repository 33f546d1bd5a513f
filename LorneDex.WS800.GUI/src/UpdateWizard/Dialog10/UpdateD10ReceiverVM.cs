/*
 * Checks and updates the two firmware images of a Dialog10 receiver, building on
 * UpdateRenlatoRXVM. Firmwares holds two entries: slot 0 for the master image and slot 1 for the
 * ST USB image. Each slot gets the version installed on the device, read with a GetInit command
 * over the receiver's COM port, and the version listed in the local version file. WindowLoaded
 * runs this check and enables updating when any slot is flagged. UpdateRXFirmware then flashes the
 * flagged slots in turn through modal UpgradeHub dialogs and stops at the first failure.
 */
using System;
using log4net;
using System.Windows;
using System.Windows.Input;
using LorneDex.WS800.Common.MVVM;
using LorneDex.WS800.GUI.Utilities;
using System.IO;
using System.Xml.Serialization;
using System.Threading.Tasks;
using LorneDex.WS800.Model;
using LorneDex.WS800.Model.Command;
using LorneDex.WS800.Model.SystemStatus;
using LorneDex.WS800.Model.Update;
using LorneDex.WS800.Repository.Command;
using LorneDex.WS800.Repository.Command.Extension;
using LorneDex.WS800.Repository.Connection;
using LorneDex.WS800.Repository.Threading;
using LorneDex.WS800.GUI.View.Help;
using System.Collections.Generic;
using LorneDex.WS800.GUI.View.UpdateWizardRenlato.UpgradeFirmware;
using LorneDex.WS800.GUI.ViewModel.UpdateWizard.Dialog10.UpdateFirmware;
using LorneDex.WS800.GUI.ViewModel.UpdateWizardRenlato;
using LorneDex.WS800.GUI.ViewModel.UpdateWizardRenlato.UpgradeFirmware;
using System.IO.Ports;

namespace LorneDex.WS800.GUI.ViewModel.UpdateWizard.Dialog10
{
    public class UpdateD10ReceiverVM : UpdateRenlatoRXVM
    {
        public UpdateD10ReceiverVM(Window current) : base(current)
        {
        }
        #region Private functions
        /// <summary>
        /// Adds the two placeholder entries that the other methods address directly as indices 0
        /// and 1. With fewer entries, those index accesses would throw.
        /// </summary>
        protected override void LoadFirmwaresRV()
        {
            Firmwares.Add(new DownloadFWInfo());
            Firmwares.Add(new DownloadFWInfo());
        }

        #endregion

        #region Commands

        public override ICommand ShowReleaseNotesRX
        {
            get
            {
                return new RelayCommand(p =>
                {
                    // Reads the release notes file from the application data folder as UTF-8. A
                    // missing file shows an error and nothing else.
                    string file = Help.CommonApplicationData + RELEASE_NOTE_DAY;
                    if (!System.IO.File.Exists(file))
                    {
                        MessageDialog.Show("COMMON_ERROR", "UPDATE_DOWNLOAD_RN_ERROR", MessageBoxButton.OK, MessageBoxImage.Error, _currentWindow);
                        return;
                    }

                    var content = System.IO.File.ReadAllText(file, System.Text.Encoding.UTF8);
                    Help.ShowReleaseNote(_currentWindow, "UPDATE_DOWNLOAD_RN_D10", content);
                    return;

                }, null);
            }
        }

        public override ICommand WindowLoaded
        {
            get
            {
                return new RelayCommand(async p =>
                {
                    try
                    {
                        RenlatoSynchronizeThread.Instance.CurrentReceiverDeviceID = 0;
                        InProgress = true;
                        Console.WriteLine("CheckMaster");
                        // count is the number of slots flagged UptoDated, for example 2 when both
                        // are flagged. A count of 0 disables updating. Any exception, such as a
                        // missing port, is only logged, and Updatable and Approximate keep their
                        // earlier values.
                        var count = await CheckMaster();
                        Updatable = count == 0 ? false : true;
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

        protected override async Task CheckCurrentRXVersion()
        {
            // Tries the MASTER_D10_REG_1 path first and falls back to the MASTER_D10_REG path when
            // no COM port is found there.
            _port = UpgradeHubVM.FindCOMPort("SYSTEM\\CurrentControlSet\\Enum\\USB\\VID_146E&PID_0050&MI_02");
            if (_port == null)
            {
                _port = UpgradeHubVM.FindCOMPort("SYSTEM\\CurrentControlSet\\Enum\\USB\\VID_0599&PID_0041&MI_02");
            }

            // Drops any connection already registered for this port before sending commands over
            // it.
            ConnectionManager.Instance.Remove(_port);
            var cmd = new Command
            {
                Id = RenlatoCommandType.GetInit
            };
            // GetInit is sent twice, each time with a 5-second timeout. The first response is
            // discarded and only the second becomes the Receiver model.
            await ThreadingUtils.ExecuteAsync(cmd, _port, ConnectionType.Com, TimeSpan.FromSeconds(5), _cancellation);

            var response = await ThreadingUtils.ExecuteAsync(new Command
            {
                Id = RenlatoCommandType.GetInit
            }, _port, ConnectionType.Com, TimeSpan.FromSeconds(5), _cancellation);

            // The cast and the two RXCards indexes assume the response describes a Receiver with
            // at least two cards; otherwise the exception propagates to WindowLoaded.
            _receiver = (Receiver)response.ToModel();

            Firmwares[0].OldVersion = _receiver.RXCards[0].FrFirmwareVersion;
            Firmwares[1].OldVersion = _receiver.RXCards[1].FrFirmwareVersion;
        }

        protected override Version CheckLatestRXVersion()
        {
            // Starting from a default Version means a missing or unreadable version file is
            // swallowed by the empty catch. In that case NewVersion receives the default
            // properties instead of an exception surfacing.
            var version = new Version();
            try
            {
                using (TextReader reader = new StreamReader(Help.CommonApplicationData + VERSION_FILE))
                {
                    version = (Version)serializer.Deserialize(reader);
                }
            }
            catch
            {

            }

            Firmwares[0].NewVersion = version.Dialog10Master;
            Firmwares[1].NewVersion = version.Dialog10STUSB;
            return version;
        }

        /// <summary>
        /// The latest versions are read first, so NewVersion is already set even when the device
        /// query throws.
        /// </summary>
        private async Task<int> CheckMaster()
        {
            // Get the new version available.
            CheckLatestRXVersion();

            // Get the current version.
            await CheckCurrentRXVersion();

            // Runs only after both OldVersion and NewVersion have been filled in by the two calls
            // above.
            ValidateVersion();

            int count = 0;
            if (Firmwares[0].UptoDated == true)
                count++;
            if (Firmwares[1].UptoDated == true)
                count++;

            return count;
        }

        public override ICommand UpdateRXFirmware
        {
            get
            {
                return new RelayCommand(p =>
                {
                    try
                    {
                        // RXRreboot never changes in this method, so the final reboot notice
                        // depends only on ReOpen.
                        var RXRreboot = false;
                        // Slot 0 is flashed as the master firmware type. A failure shows an error,
                        // closes the window and returns, so slot 1 is never attempted.
                        if (Firmwares[0].UptoDated == true)
                        {
                            UpgradeHub upgradeWindow = new UpgradeHub() { Owner = _currentWindow };
                            var upgradeModel = new D10UpgradeHubVM(upgradeWindow, (int)D10FirmwareType.D10RXMSTER_FIRMWARE_TYPE, false);
                            upgradeWindow.DataContext = upgradeModel;
                            upgradeWindow.ShowDialog();

                            if (upgradeModel.IsSuccess)
                            {
                                MessageDialog.ShowInfo("NOTIFICATION", "UPGRADE_RX_SUCCESS_REBOOT", _currentWindow);
                                ReOpen = true;
                            }
                            else
                            {
                                MessageDialog.ShowError("COMMON_ERROR", "UPGRADE_RX_FAIL_REBOOT", _currentWindow);
                                ReOpen = true;

                                _currentWindow.Close();
                                return;
                            }
                        }

                        // Slot 1 uses the controller firmware type and runs only when slot 0
                        // succeeded or was not flagged.
                        if (Firmwares[1].UptoDated == true)
                        {
                            UpgradeHub upgradeWindow = new UpgradeHub() { Owner = _currentWindow };
                            var upgradeModel = new D10UpgradeHubVM(upgradeWindow, (int)D10FirmwareType.D10CONTROLLER_FIRMWARE_TYPE, false);
                            upgradeWindow.DataContext = upgradeModel;
                            upgradeWindow.ShowDialog();

                            if (upgradeModel.IsSuccess)
                            {
                                MessageDialog.ShowInfo("NOTIFICATION", "UPGRADE_RX_SUCCESS_REBOOT", _currentWindow);
                                ReOpen = true;
                            }
                            else
                            {
                                MessageDialog.ShowError("COMMON_ERROR", "UPGRADE_RX_FAIL_REBOOT", _currentWindow);
                                ReOpen = true;

                                _currentWindow.Close();
                                return;
                            }
                        }

                        // ReOpen is set by either branch above. When neither slot is flagged, it
                        // keeps whatever value it had before.
                        if (ReOpen && !RXRreboot)
                        {
                            MessageDialog.ShowInfo("NOTIFICATION", "UPGRADE_RX_HUB_REBOOT", _currentWindow);
                        }

                        _currentWindow.Close();
                    }
                    catch (Exception ex)
                    {
                        // If an exception occurs, the Close call is skipped, so the window stays
                        // open after the error is logged and shown.
                        logger.Error(ex);
                        MessageDialog.ShowError("COMMON_ERROR", "Error: " + ex.Message, _currentWindow);
                    }
                });
            }
        }
        #endregion
    }
}
