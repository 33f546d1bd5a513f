/*
 * View model for the main update wizard window. Its commands open the firmware download dialog,
 * detect a transmitter or receiver and open the update window that matches its kind, or close the
 * wizard. Both update commands first require version.set in the common application data folder and
 * stop with an error if it is absent. Detection returns null, an empty string, a device kind name
 * or a port name, and each command branches on that value. All dialogs are modal and owned by this
 * window.
 */
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using LorneDex.WS800.Common.MVVM;
using LorneDex.WS800.GUI.Utilities;
using LorneDex.WS800.GUI.View.Help;
using LorneDex.WS800.GUI.View.UpdateRenlatoWizard;
using LorneDex.WS800.GUI.View.UpdateWizard;
using LorneDex.WS800.GUI.View.UpdateWizardDialog10;
using LorneDex.WS800.GUI.View.UpdateWizardRenlato;
using LorneDex.WS800.GUI.ViewModel.UpdateWizard.Dialog10;
using LorneDex.WS800.GUI.ViewModel.UpdateWizard.WS800;
using LorneDex.WS800.GUI.ViewModel.UpdateWizardRenlato;
using LorneDex.WS800.Model;
using LorneDex.WS800.Model.Command;
using LorneDex.WS800.Model.SystemStatus;
using LorneDex.WS800.Repository.Command.Extension;
using LorneDex.WS800.Repository.Threading;
using log4net;

namespace LorneDex.WS800.GUI.ViewModel.UpdateWizard
{
    /// <summary>
    /// Firmware Wizard View Model
    /// </summary>
    public class UpdateSystemWizardVM : ViewModelBase
    {
        private static readonly ILog logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        private readonly Window _currentWindow;

        /// <summary>
        /// Create a FirmwareWizardVM instance
        /// </summary>
        /// <param name="current"></param>
        public UpdateSystemWizardVM(Window current)
        {
            _currentWindow = current;
        }

        public ICommand DownloadCommand
        {
            get
            {
                return new RelayCommand((p) =>
                {
                    // Modal, so the command returns only after the download dialog closes.
                    var window = new DownloadFirmwareNew {Owner = _currentWindow};
                    window.ShowDialog();
                });
            }
        }

        public ICommand UpdateTXCommand
        {
            get
            {
                return new RelayCommand((p) =>
                {
                    // UpdateTXVM later reads the latest versions from this file, so a missing file
                    // stops the command here before any device search.
                    if (!File.Exists(Help.CommonApplicationData + "version.set"))
                    {
                        MessageDialog.ShowError("COMMON_ERROR", "UPDATE_LOCAL_FILE_ERROR", _currentWindow,
                            MessageBoxButton.OK, MessageBoxImage.Hand);
                        return;
                    }

                    // null means nothing is done. An empty string means no transmitter was found
                    // and opens flash recovery. "Renlato" and "Dialog10" pick those wizards. Any
                    // other value is a port name.
                    var foundedPort = Help.FindTransmitter(_currentWindow);
                    if (foundedPort != null)
                    {
                        
                        // Renlato and Dialog10 transmitters share one wizard, UpdateRenlatoTX.
                        if (foundedPort == "") //overload when no tx found
                        {
                            var flashRecovery = new RecoverTXRenlato { Owner = _currentWindow };
                            flashRecovery.ShowDialog();
                        }
                        else if (foundedPort == "Renlato" || foundedPort == "Dialog10")
                        {
                            var window = new UpdateRenlatoTX { Owner = _currentWindow };
                            var viewModel = new UpdateRenlatoTXVM(window);
                            window.DataContext = viewModel;
                            window.ShowDialog();
                        }
                        else
                        {
                            var window = new UpdateTX {Owner = _currentWindow};
                            // TXPort is static and must be set before the window loads, because
                            // UpdateTXVM reads it in its WindowLoaded command rather than taking
                            // it as a constructor argument.
                            UpdateTXVM.TXPort = foundedPort;
                            window.DataContext = new UpdateTXVM(window);
                            window.ShowDialog();
                        }
                    }
                });
            }
        }

        public ICommand UpdateRXCommand
        {
            get
            {
                // Async lambda so the init command can be awaited without blocking the UI thread;
                // the device search itself runs synchronously.
                return new RelayCommand(async (p) =>
                {
                    if (!File.Exists(Help.CommonApplicationData + "version.set"))
                    {
                        MessageDialog.ShowError("COMMON_ERROR", "UPDATE_LOCAL_FILE_ERROR", _currentWindow,
                            MessageBoxButton.OK, MessageBoxImage.Hand);
                        return;
                    }

                    
                    // Handled like the transmitter result: null does nothing, an empty string
                    // reports no receiver, Renlato or Dialog10 picks a wizard and anything else is
                    // used as a port name.
                    var port = Help.FindReceiver(_currentWindow, 10000);
                    
                    logger.Info("UpdateRXCommand::FoundReceiver: " + port);

                    if (port != null)
                    {
                        if (port == "")
                        {
                            MessageDialog.ShowInfo("COMMON_INFO", "UPDATE_RX_NOT_FOUND", _currentWindow,
                                MessageBoxButton.OK, null);
                        }
                        else if (port == "Renlato")
                        {
                            var updateRenlatoRX = new UpdateRenlatoRX() { Owner = _currentWindow};
                            var viewModel = new UpdateRenlatoRXVM(updateRenlatoRX);
                            updateRenlatoRX.DataContext = viewModel;
                            updateRenlatoRX.ShowDialog();

                            // Each time the closed wizard's view model sets ReOpen, a fresh window
                            // and view model replace the closed ones; the loop ends when the
                            // latest view model leaves ReOpen false.
                            var reopen = viewModel.ReOpen;
                            while(reopen != false)
                            {
                                var renlatoRx = new UpdateRenlatoRX { Owner = _currentWindow };
                                var renlatoRXVM = new UpdateRenlatoRXVM(renlatoRx);
                                renlatoRx.DataContext = renlatoRXVM;
                                renlatoRx.ShowDialog();
                                reopen = renlatoRXVM.ReOpen;

                                logger.Info("UpdateRenlatoRX ReOpen" + reopen);
                            }
                        }
                        else if (port =="Dialog10")
                        {
                            var window = new UpdateDialog10RX { Owner = _currentWindow };
                            var viewModel = new UpdateD10ReceiverVM(window);
                            window.DataContext = viewModel;
                            window.ShowDialog();

                            // Same reopen loop as the Renlato branch, for Dialog10 receivers.
                            var reOpen = viewModel.ReOpen;
                            while (reOpen)
                            {
                                var newD10Rx = new UpdateDialog10RX { Owner = _currentWindow };
                                var newD10RxVm = new UpdateD10ReceiverVM(newD10Rx);
                                newD10Rx.DataContext = newD10RxVm;
                                newD10Rx.ShowDialog();
                                reOpen = newD10RxVm.ReOpen;
                                logger.Info("UpdateDialog10RX ReOpen" + reOpen);
                            }
                        }
                        else
                        {
                            var window = new UpdateRX() {Owner = _currentWindow};
                            // Sends GetInit to the port over COM with a five-second timeout and
                            // casts the converted reply to a Receiver, which UpdateRXVM receives
                            // together with the port; an exception here leaves the command without
                            // opening the window.
                            var receiverModel = (Model.Receiver)((await ThreadingUtils.ExecuteAsync(
                                new Command() {Id = CommandType.GetInit}, port,
                                ConnectionType.Com, System.TimeSpan.FromSeconds(5), new System.Threading.CancellationTokenSource())).ToModel());

                            var viewModel = new UpdateRXVM(window, port, receiverModel);
                            window.DataContext = viewModel;
                            window.ShowDialog();
                        }
                    }
                });
            }
        }

        public ICommand CloseCommand
        {
            get
            {
                return new RelayCommand((p) =>
                {
                    // The null check lets the command run even when the view model was built
                    // without a window.
                    if (_currentWindow != null)
                    {
                        _currentWindow.Close();
                    }
                });
            }
        }
    }
}
