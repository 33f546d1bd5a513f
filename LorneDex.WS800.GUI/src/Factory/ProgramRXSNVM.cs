/*
 * Writes a receiver serial number from a factory window. The user types a decimal number and runs
 * Program. Program finds the master USB interface's COM port and splits the number into four
 * bytes, most significant first. It then sends them in a SetSN command over that port with a
 * 5-second limit. On success the new serial number is shown in Status; any failure is logged and
 * shown in an error dialog owned by this window.
 */
using System;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using LorneDex.WS800.Common.MVVM;
using LorneDex.WS800.GUI.View.Help;
using LorneDex.WS800.GUI.ViewModel.UpdateWizardRenlato.UpgradeFirmware;
using LorneDex.WS800.Model;
using LorneDex.WS800.Model.Command;
using LorneDex.WS800.Model.SystemStatus;
using LorneDex.WS800.Repository.Command.Extension;
using LorneDex.WS800.Repository.Threading;
using log4net;

namespace LorneDex.WS800.GUI.ViewModel.Factory
{
    /// <summary>
    /// Factory window that writes the serial number of the Dialog20 receiver on the master USB
    /// interface (SetSN: the four serial bytes, most significant first).
    /// </summary>
    public class ProgramRXSNVM : ViewModelBase
    {
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly Window _currentWindow;
        private string _serialNumber;
        private string _status;

        public ProgramRXSNVM(Window current)
        {
            _currentWindow = current;
        }

        /// <summary>
        /// The serial number as a decimal number, 0 to 4294967295.
        /// </summary>
        public string SerialNumber
        {
            get { return _serialNumber; }
            set
            {
                _serialNumber = value;
                OnPropertyChanged(nameof(SerialNumber));
            }
        }

        public string Status
        {
            get { return _status; }
            set
            {
                _status = value;
                OnPropertyChanged(nameof(Status));
            }
        }

        public ICommand Program => new RelayCommand(async _ =>
        {
            // Without the master interface nothing is parsed or sent; the user only sees the
            // device-not-found error.
            var port = UpgradeHubVM.FindCOMPort(UpgradeHubVM.MASTER_REG);
            if (port == null)
            {
                MessageDialog.ShowError("COMMON_ERROR", "DEVICE_NOT_FOUND", _currentWindow);
                return;
            }

            try
            {
                // Empty, non-numeric or out-of-range text such as "4294967296" makes uint.Parse
                // throw, and the catch below shows that exception's message.
                var serial = uint.Parse(SerialNumber);
                // Each shift moves one byte into the lowest 8 bits, and the cast keeps just those
                // bits: 305419896 (0x12345678) gives MSB 0x12, MID 0x34, MID2 0x56, LS 0x78.
                var receiver = new Receiver
                {
                    Serial = new SerialModel
                    {
                        MSB = (byte)(serial >> 24),
                        MID = (byte)(serial >> 16),
                        MID2 = (byte)(serial >> 8),
                        LS = (byte)serial
                    }
                };
                await ThreadingUtils.ExecuteAsync(new Command { Id = RenlatoCommandType.SetSN }.ToCommand(receiver), port,
                    ConnectionType.Com, TimeSpan.FromSeconds(5), new CancellationTokenSource());
                // Reached only when the write completed without an exception, so Status changes
                // only after a successful send.
                Status = receiver.Serial.ToString(true);
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                MessageDialog.ShowError("COMMON_ERROR", ex.Message, _currentWindow);
            }
        });

        public ICommand Close => new RelayCommand(_ => _currentWindow.Close());
    }
}
