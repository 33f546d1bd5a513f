/*
 * Runs a serial firmware upgrade for a master, slave or transmitter unit, chosen by the type
 * passed to the constructor. When the window loads, the unit's COM ports are found in the
 * registry, and the firmware file name and flash command are chosen. The programming command sends
 * that flash command on the master port, reopens the target port, then sends a start packet, an
 * init packet, the image in 512-byte pieces and a stop packet. Each packet is framed by 0xC0
 * bytes, has a four-byte header numbered from the shared _seqNumber, is byte-escaped by
 * AddBytesToList and ends in a CRC-16. WaitResponse blocks after each packet until an
 * acknowledgment arrives, the 6000 ms limit passes, or the window's closing handler cancels the
 * shared _cancelToken.
 */
using LorneDex.WS800.Common.MVVM;
using LorneDex.WS800.GUI.Utilities;
using LorneDex.WS800.GUI.View.Help;
using LorneDex.WS800.Model;
using LorneDex.WS800.Model.Command;
using LorneDex.WS800.Model.Connection;
using LorneDex.WS800.Model.SystemStatus;
using LorneDex.WS800.Repository.Command.Extension;
using LorneDex.WS800.Repository.Connection;
using LorneDex.WS800.Repository.Threading;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

namespace LorneDex.WS800.GUI.ViewModel.UpdateWizardRenlato.UpgradeFirmware
{
    /// <summary>
    /// Each bound property below raises OnPropertyChanged with its own name, so the background
    /// upgrade task can report state, status text, progress and button state to the window by
    /// assigning them.
    /// </summary>
    public class UpgradeHubVM : ViewModelBase
    {
        /// <summary>
        /// WaitResponse compares only the first and sixth bytes of this array with a reply. In
        /// effect it accepts any six received bytes that both begin and end with the 0xC0 frame
        /// delimiter.
        /// </summary>
        private readonly byte[] DFU_ACKED = new byte[] { 0xC0, 0x10, 0, 0, 0xF0, 0xC0 };

        /// <summary>
        /// Firmware file names passed with RENLATO_FW_ROOT to FirmwareUltilities.ReadFirmwareFile;
        /// WindowLoaded picks one of them from the unit type.
        /// </summary>
        private const string MASTER_FW = "DRXM";
        private const string SLAVE_FW = "DRXS";
        private const string TX_FW = "DTX";
        private const string PORT_NAME = "PortName";
        /// <summary>
        /// Device instance paths under HKEY_LOCAL_MACHINE; FindCOMPort reads the PortName value
        /// below each instance subkey.
        /// </summary>
        public const string MASTER_REG = "SYSTEM\\CurrentControlSet\\Enum\\USB\\VID_10C4&PID_EA70&MI_00";
        public const string MASTER_REG2 = "SYSTEM\\CurrentControlSet\\Enum\\USB\\VID_146E&PID_0050&MI_02";
        public const string TX_REG = "SYSTEM\\CurrentControlSet\\Enum\\USB\\VID_10C4&PID_EA60";
        public const string SLAVE_REG = "SYSTEM\\CurrentControlSet\\Enum\\USB\\VID_10C4&PID_EA70&MI_01";
        /// <summary>
        /// Milliseconds WaitResponse waits for one acknowledgment before it throws
        /// TimeoutException.
        /// </summary>
        private const int TIME_OUT = 6000;

        /// <summary>
        /// Starts as the start text; after a run it becomes the close text, and _done makes the
        /// next press close the window.
        /// </summary>
        private string _commandName = Help.GetUIString("UPGRADE_HUB_START");

        protected string RENLATO_FW_ROOT = Help.CommonApplicationData;

        private string _programingStatus;
        private bool _inProgress;
        private bool _programable;
        private long _progressValue;
        /// <summary>
        /// Percent scale by default; SendImage switches it to the image size in bytes, and
        /// SendStopPacket sets it back to 100.
        /// </summary>
        private long _progressMax = 100;
        private string _programingState;
        private string _upgradeTitle;
        private bool _working;

        public string CommandName
        {
            get
            {
                return _commandName;
            }

            set
            {
                _commandName = value;
                OnPropertyChanged("CommandName");
            }
        }

        public string ProgramingStatus
        {
            get
            {
                return _programingStatus;
            }

            set
            {
                _programingStatus = value;
                OnPropertyChanged("ProgramingStatus");
            }
        }

        public bool InProgress
        {
            get
            {
                return _inProgress;
            }

            set
            {
                _inProgress = value;
                OnPropertyChanged("InProgress");
            }
        }

        public bool Programable
        {
            get
            {
                return _programable;
            }

            set
            {
                _programable = value;
                OnPropertyChanged("Programable");
            }
        }

        public long ProgressValue
        {
            get
            {
                return _progressValue;
            }

            set
            {
                _progressValue = value;
                OnPropertyChanged("ProgressValue");
            }
        }

        public long ProgressMax
        {
            get
            {
                return _progressMax;
            }

            set
            {
                _progressMax = value;
                OnPropertyChanged("ProgressMax");
            }
        }

        public string ProgramingState
        {
            get
            {
                return _programingState;
            }

            set
            {
                _programingState = value;
                OnPropertyChanged("ProgramingState");
            }
        }

        public string UpgradeTitle
        {
            get
            {
                return _upgradeTitle;
            }

            set
            {
                _upgradeTitle = value;
                OnPropertyChanged("UpgradeTitle");
            }
        }

        public bool Working
        {
            get
            {
                return _working;
            }

            set
            {
                _working = value;
                OnPropertyChanged("Working");
            }
        }

        protected System.Windows.Window _currentWindow;
        protected CancellationTokenSource _cancelToken;
        protected bool _done;
        protected int _type;
        protected string _port;
        protected string _masterPort;
        protected string _fwFile;
        protected byte[] _flashHubData;
        /// <summary>
        /// Header sequence number shared by every packet builder; CreatePacketHeader advances it
        /// modulo 8, and each run resets it to 1 before the start packet.
        /// </summary>
        protected int _seqNumber;
        protected bool _live;

        public UpgradeHubVM(System.Windows.Window current, int type, bool live = false)
        {
            _currentWindow = current;

            _type = type;
            _live = live;

            // Closing is only intercepted while a run is in progress. Confirming cancels the
            // shared token, which ends the wait loops in WaitResponse and SendImage, and drops
            // every open connection.
            _currentWindow.Closing += (s, e) =>
            {
                // Check closing process
                if (InProgress)
                {
                    // Check window status
                    if (MessageDialog.ShowWarning("COMMON_WARNING", "UPGRADE_HUB_WARNING", _currentWindow, System.Windows.MessageBoxButton.OKCancel) == System.Windows.MessageBoxResult.OK)
                    {
                        // Close process
                        e.Cancel = false;

                        // Cancel process
                        _cancelToken?.Cancel();
                        ConnectionManager.Instance.RemoveAll();
                    }
                    else
                    {
                        // Keep alive until process stopped
                        e.Cancel = true;
                    }
                }
            };
        }

        public virtual ICommand WindowLoaded
        {
            get
            {
                return new RelayCommand((p) =>
                {
                    // The master port is always looked up, because ProgramingCommand sends the
                    // flash command on _masterPort even when a slave is the target.
                    _masterPort = FindCOMPort(MASTER_REG);
                    _port = FindCOMPort(SLAVE_REG);

                    if (_type == Const.MASTER)
                    {
                        _fwFile = MASTER_FW;
                        _port = _masterPort;
                        _flashHubData = CommandUtils.Build(new LorneDex.WS800.Model.Command.Command
                        {
                            Id = RenlatoCommandType.FlashHub
                        });
                        UpgradeTitle = Help.GetUIString("UPGRADE_MASTER_RADIOS");
                    }
                    else if (_type == Const.SLAVE)
                    {
                        _fwFile = SLAVE_FW;
                        // For a slave, both the master and the slave port must be present: the
                        // flash command goes to the master and the image goes to the slave port.
                        _port = FindCOMPort(SLAVE_REG);
                        _flashHubData = CommandUtils.Build(new LorneDex.WS800.Model.Command.Command
                        {
                            Id = RenlatoCommandType.FlashHubSlave
                        });
                        UpgradeTitle = Help.GetUIString("UPGRADE_SLAVE_RADIOS");
                    }
                    else if (_type == Const.TRANSMITTER)
                    {
                        _fwFile = TX_FW;
                        _port = FindCOMPort(TX_REG);
                        // A transmitter uses one port for both roles, so the flash command and the
                        // image travel on the same port.
                        _masterPort = _port;

                        _flashHubData = CommandUtils.Build(new LorneDex.WS800.Model.Command.Command
                        {
                            Id = RenlatoTXCommandType.FlashHub
                        });
                        UpgradeTitle = Help.GetUIString("UPGRADE_HUB_TX");
                    }

                    // If either lookup found no present port, the upgrade cannot start; the error
                    // is shown over the owner window because this window is closed right after.
                    if (_masterPort == null || _port == null)
                    {
                        MessageDialog.ShowError("COMMON_ERROR", "DEVICE_NOT_FOUND", _currentWindow.Owner, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                        _currentWindow.Close();
                    }
                    else
                    {
                        MessageDialog.ShowInfo("NOTIFICATION", "UPDATE_DAY_FW_REMOVE_USB", _currentWindow.Owner);
                        Programable = true;
                    }
                });
            }
        }

        public virtual ICommand ProgramingCommand
        {
            get
            {
                return new RelayCommand(async (p) =>
                {
                    // _done is set in the finally block of every run, so after a success or a
                    // failure this command acts as a close button.
                    if (_done)
                    {
                        _currentWindow.Close();
                        return;
                    }

                    try
                    {
                        InProgress = true;
                        Programable = false;

                        // In live mode the background read, write and sync threads are stopped so
                        // they do not use the port during flashing; the finally block starts them
                        // again.
                        if (_live)
                        {
                            RenlatoSynchronizeThread.Instance.Stop();
                            BackgroundWriteThread.Instance.Stop();
                            BackgroundReadThread.Instance.Stop();
                        }

                        // Must exist before any packet is sent, because WaitResponse and SendImage
                        // read it without a null check.
                        _cancelToken = new CancellationTokenSource();

                        // Open serial port
                        ProgressMax = 100;
                        // The whole exchange runs on a worker thread. WaitResponse blocks while it
                        // polls, and the fixed delays give the unit time to restart and get ready
                        // between steps.
                        await Task.Run(async () =>
                        {
                            // Read fw file
                            FirmwareInfo fwInfo = FirmwareUltilities.ReadFirmwareFile(RENLATO_FW_ROOT, _fwFile);

                            // Create connection & Send Flash hub command
                            var conn = (RSConnection) ConnectionManager.Instance.CreateNew(_masterPort, ConnectionType.Com, ReceiverMode.Renlato);

                            ProgramingState = Help.GetUIString("UPGRADE_HUB_DFU");
                            SendFlashHub(conn);

                            // Wait for hardware restart
                            await Task.Delay(1000);
                            
                            // Open connection
                            conn = CreateConnection(_type);
                            // Each run starts numbering at 1, so the start packet's header carries
                            // sequence 1 and next 2.
                            _seqNumber = 1;

                            // Start packet
                            ProgramingState = Help.GetUIString("UPGRADE_HUB_START_PACKET");
                            Working = true;
                            SendStartPacket(fwInfo, conn);

                            // Waiting receiver active
                            await Task.Delay(3000);

                            // Init packet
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
                            Working = false;

                            ProgressValue = 0;
                            ProgramingState = Help.GetUIString("UPGRADE_HUB_DONE");
                            ConnectionManager.Instance.RemoveAll();
                        });

                        _done = true;

                        // Only reached when no exception escaped the worker task, so IsSuccess
                        // stays false after a timeout or any other failure.
                        IsSuccess = true;
                        CommandName = Help.GetUIString("UPGRADE_HUB_CLOSE");
                    }
                    catch (System.TimeoutException e)
                    {
                        logger.Error(e);

                        // ProgramingState still holds the text of the step that timed out, so it
                        // goes into the message. The dialog is skipped when the window is not
                        // active, for instance while it is closing after a cancel.
                        if (_currentWindow.IsActive)
                        {
                            MessageDialog.ShowError("COMMON_ERROR", Help.GetUIString("UPGRADE_HUB_TIMED_OUT", ProgramingState), _currentWindow, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                        }

                        CommandName = Help.GetUIString("UPGRADE_HUB_CLOSE");
                        ProgramingState = Help.GetUIString("UPGRADE_HUB_FAILED");
                    }
                    catch (Exception e)
                    {
                        logger.Error(e);
                        MessageDialog.ShowError("COMMON_ERROR", e.Message, _currentWindow, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                        ProgramingState = Help.GetUIString("UPGRADE_HUB_FAILED");
                    }
                    finally
                    {
                        _done = true;
                        Programable = true;
                        InProgress = false;
                        Working = false;
                        ProgressValue = 0;
                        
                        // Reopens the master port in receiver mode before restarting the
                        // background threads, whether the run succeeded or failed.
                        if (_live)
                        {
                            ConnectionManager.Instance.Remove(_masterPort);
                            ConnectionManager.Instance.CreateNew(_masterPort, ConnectionType.Com, ReceiverMode.Renlato);
                            BackgroundReadThread.Instance.Start();
                            BackgroundWriteThread.Instance.Start();
                            RenlatoSynchronizeThread.Instance.Start();
                        }
                    }
                });
            }
        }

        protected void SendFlashHub(RSConnection conn)
        {
            conn.Write(_flashHubData);

        }

        private RSConnection CreateConnection(int type)
        {
            // Opens the port that receives the image, which may differ from the port that got the
            // flash command. The last argument is true only for a transmitter.
            var conn = (RSConnection)ConnectionManager.Instance.CreateNew(_port, ConnectionType.Com, ReceiverMode.Renlato, type == Const.TRANSMITTER);
            // The port's own timeouts are infinite. Between Receive calls, WaitResponse checks its
            // 6000 ms token to decide when to give up.
            conn.ComPort.ReadTimeout = SerialPort.InfiniteTimeout;
            conn.ComPort.WriteTimeout = SerialPort.InfiniteTimeout;
            conn.ComPort.DtrEnable = false;
            // A transmitter is programmed at 115200 baud and a master or slave at 38400.
            conn.ComPort.BaudRate = type == Const.TRANSMITTER ? 115200 : 38400;
            return conn;
        }
        public bool IsSuccess { get; internal set; }

        /// <summary>
        /// Builds one frame: 0xC0, a 4-byte header with length 20, 16 fixed bytes, the 4-byte
        /// little-endian image size, the CRC-16 and a closing 0xC0. It then sends the frame and
        /// waits for its acknowledgment.
        /// </summary>
        protected void SendStartPacket(FirmwareInfo fwInfo, IConnection conn)
        {
            var block = new List<byte>() { 0xC0 };

            var header = CreatePacketHeader(20, ref _seqNumber);
            block.Add(header[0]);
            block.Add(header[1]);
            block.Add(header[2]);
            block.Add(header[3]);

            block.Add(0x03);
            block.Add(0x00);
            block.Add(0x00);
            block.Add(0x00);

            block.Add(0x04);
            block.Add(0x00);
            block.Add(0x00);
            block.Add(0x00);

            block.Add(0x00);
            block.Add(0x00);
            block.Add(0x00);
            block.Add(0x00);

            block.Add(0x00);
            block.Add(0x00);
            block.Add(0x00);
            block.Add(0x00);

            // Little-endian split of the size; for example, a size of 70000 (0x11170) becomes 70,
            // 17, 01, 00 in hexadecimal.
            byte[] size = new byte[] { (byte)((fwInfo.FileSize) & 0xFF), (byte)(fwInfo.FileSize >> 8 & 0xFF), (byte)(fwInfo.FileSize >> 16 & 0xFF), (byte)(fwInfo.FileSize >> 24 & 0xFF) };

            block.Add(size[0]);
            block.Add(size[1]);
            block.Add(size[2]);
            block.Add(size[3]);

            // The CRC covers the 24 bytes after the leading 0xC0, meaning the header and the 20
            // payload bytes, before any escaping is applied.
            var crc16 = Crc16Ccitt.ComputeChecksumBytes(block.ToArray(), Crc16Ccitt.InitialCrcValue.NonZero1, 1, 24);
            // The raw size bytes are removed and then added again through AddBytesToList. This way
            // a 0xC0 or 0xDB in the size is escaped in the frame but not in the CRC input.
            block.RemoveRange(block.Count - 4, 4);

            AddBytesToList(ref block, size);
            AddBytesToList(ref block, crc16);

            block.Add(0xC0);
            
            WaitResponse(conn, block.ToArray());
        }

        /// <summary>
        /// Writes the frame, then polls Receive and keeps every chunk, because an acknowledgment
        /// may arrive split across several reads. A fresh buffer is used for each call.
        /// </summary>
        protected void WaitResponse(IConnection conn, byte[] data)
        {
            conn.Write(data);
            var recData = new List<byte>();
            var cts = new CancellationTokenSource(TIME_OUT);
            // Stops either when the user cancels the shared token or after TIME_OUT ms. Only the
            // timeout throws; a user cancel just returns.
            while (!_cancelToken.IsCancellationRequested && !cts.IsCancellationRequested)
            {
                var recTemp = conn.Receive();
                if (recTemp != null)
                {
                    recData.AddRange(recTemp);
                }

                // Six bytes framed by 0xC0 at index 0 and index 5 count as an acknowledgment; the
                // four bytes between them are not checked.
                if (recData.Count >= 6 &&
                    recData[0] == DFU_ACKED[0] && recData[5] == DFU_ACKED[5])
                {
                    return;
                }
            }
            if (cts.IsCancellationRequested)
            {
                logger.Debug("Time out");
                throw new TimeoutException();
            }
        }
        
        /// <summary>
        /// Same frame layout as the start packet, with length 20 and 16 fixed bytes. The last 4
        /// payload bytes are the low 16 bits of the file CRC in little-endian order, followed by
        /// two zero bytes.
        /// </summary>
        protected void SendInitPacket(FirmwareInfo fwInfo, IConnection conn)
        {
            var block = new List<byte>() { 0xC0 };

            var header = CreatePacketHeader(20, ref _seqNumber);
            block.Add(header[0]);
            block.Add(header[1]);
            block.Add(header[2]);
            block.Add(header[3]);

            block.Add(0x01);
            block.Add(0x00);
            block.Add(0x00);
            block.Add(0x00); 
            block.Add(0xFF);           
            block.Add(0xFF);
            block.Add(0xFF);
            block.Add(0xFF);
            block.Add(0xFF);
            block.Add(0xFF);
            block.Add(0xFF);
            block.Add(0xFF);

            block.Add(0x01);
            block.Add(0x00);
            block.Add(0xFE);
            block.Add(0xFF);

            // Only the low two bytes of FileCRC are sent; for example, 0x1234ABCD gives CD, AB,
            // 00, 00.
            byte[] crc = new byte[] { (byte)((fwInfo.FileCRC) & 0xFF), (byte)(fwInfo.FileCRC >> 8 & 0xFF), 0x00, 0x00 };

            block.Add(crc[0]);
            block.Add(crc[1]);
            block.Add(crc[2]);
            block.Add(crc[3]);

            // As in the start packet, the CRC is taken over the unescaped header and payload, and
            // then the last four bytes are re-added in escaped form.
            var crc16 = Crc16Ccitt.ComputeChecksumBytes(block.ToArray(), Crc16Ccitt.InitialCrcValue.NonZero1, 1, 24);
            block.RemoveRange(block.Count - 4, 4);

            AddBytesToList(ref block, crc);
            AddBytesToList(ref block, crc16);

            block.Add(0xC0);
            WaitResponse(conn, block.ToArray());
        }
        
        /// <summary>
        /// Sends the image in frames of 512 data bytes, then one final frame with the remainder.
        /// Every frame waits for its acknowledgment, and progress is reported in bytes.
        /// </summary>
        protected void SendImage(FirmwareInfo fwInfo, IConnection conn)
        {
            ProgressMax = fwInfo.FileSize;
            var block = new List<byte>(600);
            long length = fwInfo.FileSize;
            int count = 0;

            // The loop runs while at least 512 bytes remain. For a 1300-byte file it sends offsets
            // 0 and 512, leaves count at 1024, and the last frame carries 276 bytes.
            while (!_cancelToken.IsCancellationRequested && length > count + 511) //512B
            {
                block.Add(0xC0);
                //Set Header
                var header = CreatePacketHeader(512 + 4, ref _seqNumber);
                block.Add(header[0]);
                block.Add(header[1]);
                block.Add(header[2]);
                block.Add(header[3]);

                block.Add(0x04);
                block.Add(0x00);
                block.Add(0x00);
                block.Add(0x00);

                // block2 keeps an unescaped copy of the header and the four bytes after it, with
                // the raw data added, so the CRC is taken over the unescaped frame content.
                var block2 = new List<byte>(block);

                byte[] data = GetDataToSend(fwInfo.ByteDatos, count, 512);
                //Add data
                block2.AddRange(data);

                // 520 = 4 header bytes + 4 more bytes + 512 data bytes, starting after the leading
                // 0xC0.
                var crc16 = Crc16Ccitt.ComputeChecksumBytes(block2.ToArray(), Crc16Ccitt.InitialCrcValue.NonZero1, 1, 520);

                AddBytesToList(ref block, data);
                AddBytesToList(ref block, crc16);

                block.Add(0xC0);

                WaitResponse(conn, block.ToArray());

                count += 512;
                ProgressValue = count;
                ProgramingStatus = String.Format("{0}/{1} bytes", ProgressValue, ProgressMax);
                block.Clear();
            }
            // The remainder after the full frames. When the size is a multiple of 512, this is 0,
            // and the last frame has a header length of 4 and no data.
            int length2 = (int)(length - count);
            block.Add(0xC0);

            var header2 = CreatePacketHeader(length2 + 4, ref _seqNumber);
            block.Add(header2[0]);
            block.Add(header2[1]);
            block.Add(header2[2]);
            block.Add(header2[3]);


            block.Add(0x04);
            block.Add(0x00);
            block.Add(0x00);
            block.Add(0x00);

            // block3 keeps the unescaped header for the CRC. block is cut back to its 0xC0, and
            // the header and four bytes are re-added through escaping.
            var block3 = new List<byte>(block);
            block.RemoveRange(1, block.Count - 1);
            AddBytesToList(ref block, block3.Skip(1).ToArray());

            byte[] data2 = GetDataToSend(fwInfo.ByteDatos, count, length2);
            block3.AddRange(data2);
            // length2 + 8 covers the header, the four bytes after it and the remaining data. For
            // the 276-byte example this is 284.
            var crc162 = Crc16Ccitt.ComputeChecksumBytes(block3.ToArray(), Crc16Ccitt.InitialCrcValue.NonZero1, 1, (length2) + 8);

            AddBytesToList(ref block, data2);
            AddBytesToList(ref block, crc162);

            block.Add(0xC0);
            WaitResponse(conn, block.ToArray());

            count += length2;
            ProgressValue = count;
        }

        /// <summary>
        /// Sends an 8-byte body (header with length 4 and four fixed bytes) plus its CRC, then
        /// waits for the acknowledgment. ProgressMax returns to a percent scale first.
        /// </summary>
        protected void SendStopPacket(IConnection conn)
        {
            ProgressMax = 100;
            List<byte> block = new List<byte>(12) { 0xC0 };

            var header = CreatePacketHeader(0x04, ref _seqNumber);
            block.Add(header[0]);
            block.Add(header[1]);
            block.Add(header[2]);
            block.Add(header[3]);

            block.Add(0x05);
            block.Add(0x00);
            block.Add(0x00);
            block.Add(0x00);

            // The CRC covers the 8 bytes after the leading 0xC0. Only the CRC passes through
            // escaping.
            var crc16 = Crc16Ccitt.ComputeChecksumBytes(block.ToArray(), Crc16Ccitt.InitialCrcValue.NonZero1, 1, 8);

            AddBytesToList(ref block, crc16);

            block.Add(0xC0);
            WaitResponse(conn, block.ToArray());
        }

        /**
         * Byte Index	Value
            0			SEQ [0:2], 0, 0, 1
            1			Length[3:0], Protocol Id [3:0]
            2			Length [11:4]
            3			CRC[7:0]	
         */
        private byte[] CreatePacketHeader(int packageLength, ref int seqNumber)
        {
            var packageHeader = new byte[4];

            int protocolVersion = 1;
            int gpiId = 1;

            // The header carries both the current and the next sequence number, so callers pass
            // _seqNumber by ref and get it advanced.
            int nextSeqNumber = seqNumber + 1;

            // With seqNumber 1, this gives 0x80 | 0x40 | (2 << 3) | 1 = 0xD1.
            packageHeader[0] = (byte)((protocolVersion << 7) | (gpiId << 6) | (nextSeqNumber << 3) | (seqNumber));
            // The low four bits of the length go into the high nibble, and the low nibble is fixed
            // at 14. Length 20 (0x14) gives 0x4E.
            packageHeader[1] = (byte)((((packageLength << 4) & 0xFF) | 14) & 0xFF);
            // The length bits above the low four go into byte 2; for length 20, byte 2 is 0x01.
            // For length 516 (0x204), byte 1 is 0x4E and byte 2 is 0x20.
            packageHeader[2] = (byte)((packageLength >> 4) & 0xFF);

            // (0xFF − sum) + 1 is the two's complement of the sum, so all four header bytes add to
            // 0 modulo 256. For D1, 4E, 01 the sum's low byte is 0x20, giving 0xE0.
            var crcValue = 0xFF - (byte)((packageHeader[0] + packageHeader[1] + packageHeader[2]) & 0xFF);
            packageHeader[3] = (byte)(crcValue + 1);
            // Wraps within 0 to 7, so after sequence 7 the next header uses 0.
            seqNumber = (seqNumber + 1) % 8;
            return packageHeader;
        }

        protected static readonly log4net.ILog logger = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Looks under the given HKEY_LOCAL_MACHINE path and returns the first instance's PortName
        /// that is also a currently present serial port. It returns null when none matches, when
        /// the key is absent or on any exception. For example, if the instances list COM3 and COM7
        /// but only COM7 is present, it returns COM7.
        /// </summary>
        public static string FindCOMPort(string root)
        {
            try
            {
                // The present ports filter out stale registry entries left by devices that are no
                // longer attached.
                List<string> comPorts = new List<string>(SerialPort.GetPortNames());

                RegistryKey rk1 = Registry.LocalMachine;
                RegistryKey rk2 = rk1.OpenSubKey(root, false);
                if (rk2 != null)
                {
                    foreach (string s in rk2.GetSubKeyNames())
                    {
                        RegistryKey rk3 = rk1.OpenSubKey(root + "\\" + s + "\\" + "Device Parameters", false);
                        // A missing Device Parameters key or PortName value yields null, and
                        // Contains(null) is false for the port list, so that instance is skipped.
                        string portName = rk3?.GetValue(PORT_NAME)?.ToString();

                        if (comPorts.Contains(portName))
                        {
                            return portName;
                        }
                    }
                }

                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Returns up to len bytes of fileBytes starting at offset from; Take returns fewer when
        /// the file ends first. For offsets below int.MaxValue, count is 0, so only the first
        /// branch runs. For example, from 1024 and len 276 returns bytes 1024 to 1299.
        /// </summary>
        private byte[] GetDataToSend(byte[] fileBytes, int from, int len)
        {
            var lst = new List<byte>();
            var realFrom = from % int.MaxValue;
            var count = from / int.MaxValue;
            if (count == 0)
            {
                lst.AddRange(fileBytes.Skip(realFrom).Take(len));
            }
            if (count == 1)
            {
                lst.AddRange(fileBytes.Skip(int.MaxValue).Skip(realFrom).Take(len));
            }
            if (count == 2)
            {
                lst.AddRange(fileBytes.Skip(int.MaxValue).Skip(int.MaxValue).Skip(realFrom).Take(len));
            }
            return lst.ToArray();
        }

        private void debug(byte[] l)
        {
            foreach (var i in l)
            {
            }
        }

        /// <summary>
        /// Escapes bytes for a 0xC0-delimited frame: 0xC0 becomes DB DC, 0xDB becomes DB DD, and
        /// other bytes are copied. For example, 12 C0 DB becomes 12 DB DC DB DD. The receiver must
        /// reverse this before checking the CRC, which is computed on the unescaped bytes.
        /// </summary>
        private void AddBytesToList(ref List<byte> list, params byte[] bytes)
        {
            foreach (var b in bytes)
            {
                if (b == 0xC0)
                {
                    list.Add(0xDB);
                    list.Add(0xDC);
                }
                else if (b == 0xDB)
                {
                    list.Add(0xDB);
                    list.Add(0xDD);
                }
                else
                {
                    list.Add(b);
                }
            }
        }
    }
}
