/*
 * Drives the firmware upgrade of a Dialog10 unit from a wizard window, for two targets chosen by
 * the type passed to the base class. Master radios are programmed over a serial port with a packet
 * sequence, and the controller is programmed through the CubeProgrammer DFU API. WindowLoaded
 * finds the device's COM port in the registry and picks the firmware file, the flash-hub data and
 * the title; it enables programming only if a port was found. ProgramingCommand then runs the
 * chosen sequence on a worker task and reports progress through the inherited state properties. In
 * live mode the synchronize, write and read threads are stopped around the upgrade and restarted
 * afterwards with a fresh connection. Once a run ends, the same command closes the window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using RJCP.IO.Ports;

using log4net;

using LorneDex.WS800.Common.MVVM;
using LorneDex.WS800.Model.Command;
using LorneDex.WS800.Model.SystemStatus;
using LorneDex.WS800.Repository.Command;
using LorneDex.WS800.Repository.Command.Extension;
using LorneDex.WS800.Repository.Connection;
using LorneDex.WS800.Repository.Threading;
using LorneDex.WS800.GUI.Utilities;
using LorneDex.WS800.GUI.View.Help;
using LorneDex.WS800.GUI.ViewModel.UpdateWizardRenlato;
using LorneDex.WS800.GUI.ViewModel.UpdateWizardRenlato.UpgradeFirmware;
using LorneDex.WS800.Model;

namespace LorneDex.WS800.GUI.ViewModel.UpdateWizard.Dialog10.UpdateFirmware
{
    class D10UpgradeHubVM : UpgradeHubVM
    {

        private static readonly string StartupApplication = AppDomain.CurrentDomain.BaseDirectory;

        //Firmware file
        private const string MASTER_FW = "DRXM10";
        private const string STUSB_FW = "STUSB";
        /// <summary>
        /// Held in a field so the callback delegates stay referenced by this instance after
        /// SetDisplayCallbacks returns, for as long as the programmer API may call them.
        /// </summary>
        private CubeProgrammerAPIWrapper.NativeMethods.DisplayCallbacks callbacksHandle;

        /// <summary>
        /// The new modifier hides constants of the same name in UpgradeHubVM, so unqualified uses
        /// in this class resolve to these two paths.
        /// </summary>
        public new const string MASTER_D10_REG = @"SYSTEM\CurrentControlSet\Enum\USB\VID_0599&PID_0041&MI_02";
        public new const string MASTER_D10_REG_1 = @"SYSTEM\CurrentControlSet\Enum\USB\VID_146E&PID_0050&MI_02";

        private string _portD10;

        public D10UpgradeHubVM(Window current, int type, bool live = false) : base(current, type, live)
        {
        }

        public override ICommand WindowLoaded
        {
            get
            {
                return new RelayCommand(p =>
                {
                    // The _1 path is tried first. If it yields null or empty, the other path's
                    // result is used, and that result may itself be null.
                    _portD10 = string.IsNullOrEmpty(UpgradeHubVM.FindCOMPort(MASTER_D10_REG_1)) ? UpgradeHubVM.FindCOMPort(MASTER_D10_REG) : UpgradeHubVM.FindCOMPort(MASTER_D10_REG_1);
                    if (_type == (int)D10FirmwareType.D10RXMSTER_FIRMWARE_TYPE)
                    {
                        _fwFile = MASTER_FW;
                        _flashHubData = new Command
                        {
                            Id = RenlatoCommandType.FlashHub,
                        }.Build(-1);
                        UpgradeTitle = Help.GetUIString("UPGRADE_MASTER_RADIOS");
                    }
                    else if (_type == (int)D10FirmwareType.D10CONTROLLER_FIRMWARE_TYPE)
                    {
                        _fwFile = STUSB_FW;
                        // The controller uses this fixed four-byte array as its flash-hub data
                        // instead of a built FlashHub command.
                        _flashHubData = new byte[] { 0xfa, 0xBF, 0x69, 0x42 };
                        UpgradeTitle = Help.GetUIString("UPGRADE_ST_USB");
                    }

                    // Check if device in DFU mode
                    if (_portD10 == null)
                    {
                        // Without a port nothing can be programmed, so the window closes and the
                        // handler returns before Programable is set.
                        MessageDialog.ShowError("COMMON_ERROR",
                            "DEVICE_NOT_FOUND", _currentWindow.Owner,
                            MessageBoxButton.OK, MessageBoxImage.Error);
                        _currentWindow.Close();
                        return;
                    }

                    MessageDialog.ShowInfo("NOTIFICATION",
                    "UPDATE_DAY_FW_REMOVE_USB", _currentWindow.Owner,
                     MessageBoxButton.OK);
                    // Reached only when a port was found, and only after the user acknowledges the
                    // notice.
                    Programable = true;
                });
            }
        }

        public override ICommand ProgramingCommand
        {
            get
            {
                return new RelayCommand(async p =>
                {
                    // Any finished attempt, successful or not, turns this into a close button,
                    // because both the success path and the finally block set _done.
                    if (_done)
                    {
                        _currentWindow.Close();
                        return;
                    }

                    try
                    {
                        InProgress = true;
                        Programable = false;

                        if (_live)
                        {
                            // The background threads are stopped before programming and are
                            // restarted in reverse order in the finally block.
                            RenlatoSynchronizeThread.Instance.Stop();
                            BackgroundWriteThread.Instance.Stop();
                            BackgroundReadThread.Instance.Stop();
                        }

                        _cancelToken = new CancellationTokenSource();
                        ProgressMax = 100;

                        // Start programing
                        await Task.Run(async () =>
                        {
                            // goodProcess changes only on the controller path; the master path
                            // reports success unless an exception escapes.
                            bool goodProcess = true;
                            // ************ MASTER ********************

                            if (_type == (int)D10FirmwareType.D10RXMSTER_FIRMWARE_TYPE)
                            {
                                // programming slave or master - Config DFU
                                var fwInfo = FirmwareUltilities.ReadFirmwareFile(RENLATO_FW_ROOT, _fwFile);
                                // This first connection carries the flash-hub command. After the
                                // one-second pause, CreateConnectionD10 reopens the port at 38400
                                // baud with no timeouts for the packet transfer.
                                var conn = (RSConnection)ConnectionManager.Instance.CreateNew(_portD10, ConnectionType.Com, ReceiverMode.Renlato);
                                ProgramingState = Help.GetUIString("UPGRADE_HUB_DFU");
                                SendFlashHub(conn);
                                await Task.Delay(1000);
                                conn = CreateConnectionD10();
                                // The sequence number restarts at 1 for each upgrade. The start,
                                // init, image and stop packets go in this order, with 3 s after
                                // the start packet and 1 s after the init packet.
                                _seqNumber = 1;
                                ProgramingState = Help.GetUIString("UPGRADE_HUB_START_PACKET");
                                Working = true;
                                SendStartPacket(fwInfo, conn);
                                await Task.Delay(3000);
                                ProgramingState = Help.GetUIString("UPGRADE_HUB_INIT_PACKET");
                                SendInitPacket(fwInfo, conn);
                                await Task.Delay(1000);
                                ProgramingState = Help.GetUIString("UPGRADE_HUB_IMAGE_PACKET");
                                Working = false;
                                SendImage(fwInfo, conn);
                                ProgramingStatus = "";
                                ProgramingState = Help.GetUIString("UPGRADE_HUB_STOP_PACKET");
                                Working = true;
                                SendStopPacket(conn);
                            }
                            else if (_type == (int)D10FirmwareType.D10CONTROLLER_FIRMWARE_TYPE)
                            {
                                // The explicit 0x00 gives the same 38400-baud setup as the default
                                // argument.
                                var conn = CreateConnectionD10(0x00);
                                ProgramingState = Help.GetUIString("UPGRADE_HUB_DFU");
                                SendFlashHub(conn);
                                await Task.Delay(2000);
                                Working = true;
                                ProgramingState = Help.GetUIString("PROGRAMMING_ST_USB");

                                CubeProgrammerAPIWrapper.SetLoadersPath();
                                await Task.Delay(1000);

                                callbacksHandle = new CubeProgrammerAPIWrapper.NativeMethods.DisplayCallbacks
                                {
                                    initProgressBar = InitProgressBar,
                                    logMessage = ReceiveMessage,
                                    loadBar = ProgressBarUpdate,
                                };
                                CubeProgrammerAPIWrapper.SetDisplayCallbacks(callbacksHandle);
                                await Task.Delay(1000);

                                logger.Info("Programming ST DFU USB :: Getting DFU Device list...");
                                // Each DFU device found is logged; an empty list disconnects and
                                // marks the run as failed, which skips the connect and program
                                // steps.
                                var rs = CubeProgrammerAPIWrapper.GetDFUDeviceList();
                                foreach (var r in rs)
                                {
                                    logger.Info("USB " + r.usbIndex + " - SerialNumber: "+ r.serialNumber);
                                }
                                if (!rs.Any())
                                {
                                    Console.WriteLine("No USB DFU available");
                                    logger.Info("Programming ST DFU USB :: No USB DFU available!");
                                    CubeProgrammerAPIWrapper.Disconnect();
                                    goodProcess = false;
                                }

                                if (goodProcess)
                                {
                                    // When several DFU devices are present, only the first in the
                                    // list is connected and programmed. A nonzero return from this
                                    // call or from StartProgramDFUDevice counts as failure.
                                    var connectFlag = CubeProgrammerAPIWrapper.ConnectDfuBootloader(rs[0].usbIndex);
                                    logger.Info("Programming ST DFU USB :: Connecting to DFU Bootloader...");
                                    await Task.Delay(500);

                                    if (connectFlag != 0)
                                    {
                                        Console.WriteLine("Can't connect to DFU bootloader!");
                                        logger.Info("Programming ST DFU USB :: Failed on Connecting to DFU Bootloader!");
                                        CubeProgrammerAPIWrapper.Disconnect();
                                        goodProcess = false;
                                    }
                                }

                                if (goodProcess)
                                {
                                    // The hex file comes from CommonApplicationData, not from
                                    // RENLATO_FW_ROOT like the type 0 image.
                                    var connectFlag = CubeProgrammerAPIWrapper.StartProgramDFUDevice(Help.CommonApplicationData + "STUSB.hex");
                                    logger.Info("Programming ST DFU USB :: Programming DFU Device...");
                                    await Task.Delay(500);

                                    if (connectFlag != 0)
                                    {
                                        logger.Info("Programming ST DFU USB :: Failed on Programming DFU Device!");
                                        CubeProgrammerAPIWrapper.Disconnect();
                                        goodProcess = false;
                                    }
                                }

                                // These cleanup calls run on every controller attempt, including
                                // one that already disconnected after a failed step.
                                CubeProgrammerAPIWrapper.Disconnect();
                                CubeProgrammerAPIWrapper.DeleteInterfaceList();
                            }

                            // IsSuccess is set only here, so a run that throws leaves it at its
                            // previous value.
                            ProgramingState = goodProcess ? Help.GetUIString("UPGRADE_HUB_D10_DONE") : Help.GetUIString("UPGRADE_HUB_FAILED");
                            IsSuccess = goodProcess;

                            Working = false;
                            ProgressValue = 0;
                            // All connections, including those opened above, are dropped before
                            // the task returns.
                            ConnectionManager.Instance.RemoveAll();
                        });
                        _done = true;
                        CommandName = Help.GetUIString("UPGRADE_HUB_CLOSE");
                    }
                    catch (TimeoutException e)
                    {
                        logger.Error(e);
                        // For a timeout, the dialog appears only if the window is active, and its
                        // text includes the step that was current in ProgramingState.
                        if (_currentWindow.IsActive)
                        {
                            MessageDialog.ShowError("COMMON_ERROR",
                            Help.GetUIString("UPGRADE_HUB_TIMED_OUT", ProgramingState), _currentWindow,
                            MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                        CommandName = Help.GetUIString("UPGRADE_HUB_CLOSE");
                        ProgramingState = Help.GetUIString("UPGRADE_HUB_FAILED");
                    }
                    catch (Exception e)
                    {
                        logger.Error(e);
                        // Other exceptions always show their message. CommandName is not changed
                        // here, but the finally block still sets _done.
                        MessageDialog.ShowError("COMMON_ERROR", e.Message, _currentWindow,
                            MessageBoxButton.OK, MessageBoxImage.Error);
                        ProgramingState = Help.GetUIString("UPGRADE_HUB_FAILED");
                    }
                    finally
                    {
                        _done = true;
                        Programable = true;
                        InProgress = false;
                        Working = false;
                        ProgressValue = 0;
                        // In live mode a connection is recreated on the same port, then the read,
                        // write and synchronize threads start, the reverse of the order they were
                        // stopped in.
                        if (_live)
                        {
                            ConnectionManager.Instance.Remove(_portD10);
                            ConnectionManager.Instance.CreateNew(_portD10, ConnectionType.Com, ReceiverMode.Renlato);
                            BackgroundReadThread.Instance.Start();
                            BackgroundWriteThread.Instance.Start();
                            RenlatoSynchronizeThread.Instance.Start();
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Type 0x02 selects 115200 baud and passes true as the last CreateNew argument; any other
        /// value gives 38400 baud and false. ReadTimeout and WriteTimeout of -1 let reads and
        /// writes wait without a limit.
        /// </summary>
        private RSConnection CreateConnectionD10(int type = 0)
        {
            var conn = (RSConnection)ConnectionManager.Instance.CreateNew(_portD10, ConnectionType.Com, ReceiverMode.Renlato, type == 0x02);
            conn.ComPort.ReadTimeout = -1;
            conn.ComPort.WriteTimeout = -1;
            conn.ComPort.DtrEnable = false;
            conn.ComPort.BaudRate = type == 0x02 ? 115200 : 38400;
            return conn;
        }

        // CUBE Loading callbacks
        static void ReceiveMessage(int messgaeType, string message)
        {
            // The message type is ignored; every message goes to both the console and the log.
            Console.WriteLine(message);
            logger.Info("Programming Dialog10 STM :: " + message);
        }

        static void InitProgressBar()
        {

        }

        static void ProgressBarUpdate(int currentProgress, int total)
        {
            
        }
    }
}
