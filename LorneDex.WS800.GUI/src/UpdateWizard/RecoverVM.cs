/*
 * View model for a recovery window that offers several ways out of a failed update: open a hub
 * upgrade dialog in recovery form, preinstall the USB driver and show its status, open Device
 * Manager, or close with or without asking to retry. Each command getter builds a new RelayCommand
 * on every read. The upgrade commands replace this window with a modal dialog owned by this
 * window's owner. The retry and close commands record the choice in Retry before closing.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using LorneDex.WS800.Common.MVVM;
using LorneDex.WS800.Common.Utilities;
using LorneDex.WS800.GUI.View.UpdateWizard.UpgradeFirmware;
using LorneDex.WS800.GUI.View.UpdateWizardRenlato.UpgradeFirmware;
using LorneDex.WS800.GUI.ViewModel.UpdateWizard.Dialog10;
using LorneDex.WS800.GUI.ViewModel.UpdateWizard.UpgradeFirmware;
using LorneDex.WS800.GUI.ViewModel.UpdateWizard.WS800;
using LorneDex.WS800.Model.Update;
using log4net;

namespace LorneDex.WS800.GUI.ViewModel.UpdateWizard
{
    public class RecoverVM : ViewModelBase
    {
        /// <summary>
        /// Application folder; the driver command joins it to USB_DRIVER by plain string
        /// concatenation.
        /// </summary>
        private static readonly string StartupApplication = AppDomain.CurrentDomain.BaseDirectory;
        private const string USB_DRIVER = "newcombousb.inf";
        private static readonly ILog logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Set only by RetryCommand (true) and CloseCommand (false) just before the window closes;
        /// it stays false if the window is closed any other way.
        /// </summary>
        public bool Retry { get; private set; }

        private readonly Window _currentWindow;

        public RecoverVM(Window current)
        {
            _currentWindow = current;
        }

        private bool _showUSBStatus;
        public bool ShowUSBStatus
        {
            get { return _showUSBStatus; }
            set
            {
                _showUSBStatus = value;
                OnPropertyChanged(nameof(ShowUSBStatus));
            }
        }

        private UsbDriverStatus _usbDriverStatus;
        public UsbDriverStatus USBDriverStatus
        {
            get { return _usbDriverStatus; }
            set
            {
                _usbDriverStatus = value;
                OnPropertyChanged(nameof(USBDriverStatus));
            }
        }


        public ICommand RecoverCommand
        {
            get
            {
                return new RelayCommand((p) =>
                {
                    // The new window takes this window's owner because this one is closed before
                    // it is shown; ShowDialog then blocks until the upgrade dialog closes.
                    var upgradeRxHubWindow = new UpgradeRXHub {Owner = _currentWindow.Owner};
                    upgradeRxHubWindow.DataContext = new UpgradeRXHubVM(upgradeRxHubWindow, null, true);
                    _currentWindow.Close();
                    upgradeRxHubWindow.ShowDialog();
                });
            }
        }

        public ICommand Dialog10RecoverCommand
        {
            get
            {
                return new RelayCommand((p) =>
                {
                    // Same swap as RecoverCommand, but with the Dialog10 recovery view model on an
                    // UpgradeHub window.
                    var upgradeRxHubWindow = new UpgradeHub { Owner = _currentWindow.Owner };
                    upgradeRxHubWindow.DataContext = new RecoverDialog10STUSB(upgradeRxHubWindow);
                    _currentWindow.Close();
                    upgradeRxHubWindow.ShowDialog();
                });
            }
        }

        public ICommand DriverCommand
        {
            get
            {
                return new RelayCommand((p) =>
                {
                    try
                    {
                        var status = DriverHelper.DriverPackagePreinstall(StartupApplication + USB_DRIVER, 0x10);
                        // The returned status code is judged by CheckingInstallStatus; if the call
                        // throws, the error is logged and USBDriverStatus keeps its previous
                        // value.
                        USBDriverStatus = CheckingInstallStatus(status) ? UsbDriverStatus.OK : UsbDriverStatus.NOK;
                    }
                    catch (Exception e)
                    {
                        logger.Error(e);
                    }

                    // Runs whether or not installation succeeded, and toggles rather than sets, so
                    // a second run hides the status again.
                    ShowUSBStatus = !ShowUSBStatus;
                });
            }
        }

        public ICommand DeviceManagerCommand
        {
            get
            {
                return new RelayCommand((p) =>
                {
                    // UseShellExecute is needed because a .msc file is opened through its shell
                    // association rather than run as a program.
                    Process.Start(new ProcessStartInfo("devmgmt.msc") { UseShellExecute = true });
                });
            }
        }

        public ICommand RetryCommand
        {
            get
            {
                return new RelayCommand((p) =>
                {
                    Retry = true;
                    _currentWindow.Close();
                });
            }
        }

        public ICommand CloseCommand
        {
            get
            {
                return new RelayCommand((p) =>
                {
                    Retry = false;
                    _currentWindow.Close();
                });
            }
        }

        /// <summary>
        /// On a 64-bit system or process, codes 0, 1, 2 and 183 count as success and any other code
        /// as failure; when neither is 64-bit every code counts as success.
        /// </summary>
        private bool CheckingInstallStatus(long status)
        {
            if (Environment.Is64BitOperatingSystem || Environment.Is64BitProcess)
            {
                switch (status)
                {
                    case 0:
                    case 1:
                    case 2:
                        return true;
                    default:
                        if(status == 183)
                        {
                            return true;
                        }
                        return false;
                }
            }
            else
            {
                return true;
            }
        }
    }
}
