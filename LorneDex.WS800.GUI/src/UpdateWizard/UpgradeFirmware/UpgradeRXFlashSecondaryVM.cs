/*
 * A WPF view model flashes a firmware data file into each receiver card slot in `_cards`, one slot
 * after another, over a single serial connection. `ProgramingCommand` loads the file and sends the
 * flash-init command for the first slot. From then on the device drives the work:
 * `ComPort_DataReceived` routes each reply either to `SendNextCommand`, which answers range
 * requests and moves to the next slot on completion, or to `SendFlashBlockCommand`, which streams
 * one block of chunks plus a checksum. `_currentSlotIndex`, `_lastAddress`, `_isVerify`,
 * `_fileData` and `Programable` are shared by these paths. A watchdog started by `WindowLoaded`
 * reports failure when `_lastAddress` stops moving.
 */
using LorneDex.WS800.Common.MVVM;
using LorneDex.WS800.GUI.Utilities;
using LorneDex.WS800.GUI.View.Help;
using LorneDex.WS800.Model;
using LorneDex.WS800.Model.Command;
using LorneDex.WS800.Repository.Command.Extension;
using LorneDex.WS800.Repository.Connection;
using LorneDex.WS800.Repository.Threading;
using log4net;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace LorneDex.WS800.GUI.ViewModel.UpdateWizard.UpgradeFirmware
{
    public class UpgradeRXFlashSecondaryVM : ViewModelBase
    {
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private const string COMPRESSED = "txC.dat";
        private const string UN_COMPRESSED = "tx.dat";

        private string _commandName = Help.GetUIString("COMMON_START");
        private string _programingState = Help.GetUIString("UPGRADE_RX_RF_PROGRAMING_INIT");
        private string _programingStatus = "";
        private bool _programable = true;
        /// <summary>
        /// Progress is counted in bytes; `ProgressMax` keeps 100 only until `ProgramingCommand`
        /// sets it to the padded file length.
        /// </summary>
        private int _progressValue = 0;
        private bool _erasing;
        private int _progressMax = 100;

        readonly Window _currentWindow;
        /// <summary>
        /// Created by `WindowLoaded`, and cancelled when the user confirms closing during a run;
        /// cancellation stops both the watchdog and the handling of incoming serial data.
        /// </summary>
        CancellationTokenSource _cancellation;
        bool _done = false;
        readonly Receiver _rxInfo;
        readonly List<int> _cards;
        readonly string _port;
        /// <summary>
        /// Start address of the latest flash-block request from the device. It is reset to 0 for
        /// each slot, read by the watchdog to detect stalls, and a drop below it switches to the
        /// verify pass.
        /// </summary>
        int _lastAddress;
        bool _isVerify = false;
        readonly SystemRSConnection _connection;
        readonly Command _flashInitCmd = new Command() { Id = CommandType.FlashReceiver };
        readonly Command _flashDataCmd = new Command() { Id = CommandType.FlashData };
        readonly Command _flashProgCmd = new Command() { Id = CommandType.GetFlashBlock };
        readonly Command _checkSumCmd = new Command() { Id = CommandType.SendCs };
        /// <summary>
        /// Index into `_cards` of the slot being flashed; it only moves forward, when the device
        /// reports state 0x05.
        /// </summary>
        int _currentSlotIndex=0;
        byte[] _fileData;

        public string CommandName
        {
            get { return _commandName; }
            set
            {
                _commandName = value;
                OnPropertyChanged("CommandName");
            }
        }
        public string ProgramingState
        {
            get { return _programingState; }
            set
            {
                _programingState = value;
                OnPropertyChanged("ProgramingState");
            }
        }
        public int ProgressValue
        {
            get { return _progressValue; }
            set
            {
                _progressValue = value;
                OnPropertyChanged("ProgressValue");
            }
        }
        public string ProgramingStatus
        {
            get { return _programingStatus; }
            set
            {
                _programingStatus = value;
                OnPropertyChanged("ProgramingStatus");
            }
        }
        /// <summary>
        /// False while a run is in progress. While true, serial data is ignored, the watchdog does
        /// nothing and closing needs no confirmation.
        /// </summary>
        public bool Programable
        {
            get { return _programable; }
            set
            {
                _programable = value;
                OnPropertyChanged("Programable");
            }
        }
        /// <summary>
        /// Set by device state 0x02 and cleared by 0x03; the watchdog does not count a stall as
        /// failure while this is true.
        /// </summary>
        public bool Erasing
        {
            get { return _erasing; }
            set
            {
                _erasing = value;
                OnPropertyChanged("Erasing");
            }
        }
        public int ProgressMax
        {
            get { return _progressMax; }
            set
            {
                _progressMax = value;
                OnPropertyChanged("ProgressMax");
            }
        }
        public UpgradeRXFlashSecondaryVM(Window window, List<int> cards, Receiver rxInfo, string port)
        {
            _currentWindow = window;
            _rxInfo = rxInfo;
            _cards = cards;
            _port = port;
            // Every existing connection is dropped first, so the connection created next is the
            // only one the manager holds during flashing.
            ConnectionManager.Instance.RemoveAll();
            _connection = new SystemRSConnection(_port, ReceiverMode.Undefined, false)
            {
                ComPort = {   Handshake = Handshake.RequestToSendXOnXOff  }
            };

            ConnectionManager.Instance.Add(_connection);
            _connection.ComPort.DataReceived += ComPort_DataReceived;
            // While idle, closing just drops the connection. During a run the user must confirm;
            // on OK the watchdog is cancelled before the connection is dropped, and on Cancel the
            // window stays open.
            _currentWindow.Closing += (s, e) =>
            {
               if(Programable)
               {
                   ConnectionManager.Instance.RemoveAll();
               }
               else
               {
                   var result = MessageDialog.ShowWarning("COMMON_WARNING", "UPGRADE_RX_RF_WARNING", _currentWindow, MessageBoxButton.OKCancel);
                   if (result == MessageBoxResult.OK)
                   {
                       _cancellation?.Cancel();
                       ConnectionManager.Instance.RemoveAll();
                       e.Cancel = false;
                   }
                   else
                   {
                       e.Cancel = true;
                   }
               }
            };
        }

        public ICommand WindowLoaded
        {
            get
            {
                return new RelayCommand((p) =>
                {
                    // Each execution creates a new token source and watchdog task; the getter also
                    // returns a new command object on every read.
                    _cancellation = new CancellationTokenSource();
                    Task.Run(async () =>
                    {
                        // Every 10 seconds the watchdog compares `_lastAddress` with its value at
                        // the previous tick. Example: tick 1 sees 0 then 8140, so it stores 8140;
                        // if tick 2 still sees 8140 while programming and not erasing, the run is
                        // marked failed. Only flash-block requests change `_lastAddress`, so any
                        // 10-second span without one, outside erasing, fails.
                        var addressCache = 0;
                        while (!_cancellation.IsCancellationRequested)
                        {
                            await Task.Delay(10 * 1000);
                            if ((!Programable) && (!Erasing) && _lastAddress == addressCache)
                            {
                                // failed
                                ProgramingState = Help.GetUIString("UPGRADE_RX_FAIL");
                                // Setting `_done` makes the next press of the button, now labelled
                                // Close, close the window instead of starting over.
                                _done = true;
                                Programable = true;
                                CommandName = Help.GetUIString("COMMON_CLOSE");
                                return;
                            }
                            Console.WriteLine(addressCache);
                            addressCache = _lastAddress;
                        }
                    });
                });
            }
        }


        /// <summary>
        /// Raised by `SerialPort` on a worker thread. Byte 3 of each received frame is the command
        /// id, and byte 4 is the state used by `SendNextCommand`.
        /// </summary>
        private void ComPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            if (_cancellation.IsCancellationRequested || Programable)
            {
                return;
            }
            var data = ReadDataFromComPort();
            if (data == null)
            {
                return;
            }
            var comId = data[3];
            if (comId == CommandType.FlashReceiver.GetValue())
            {
                SendNextCommand(data);
            }
            else if (comId == CommandType.GetFlashBlock.GetValue())
            {
                // `Invoke` is synchronous, so the serial thread waits until the whole block,
                // including the busy-waits, has been written on the UI thread.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    SendFlashBlockCommand(data);
                });

            }
        }
        private void SendFlashBlockCommand(byte[] data)
        {
            var address = GetFlashBlockAddress(data);

            var cardId = _cards[_currentSlotIndex];
            // A request below the previous address means the device has restarted from a lower
            // address, which is treated as the verify pass until the next slot resets the flag.
            if ((address < _lastAddress) && !_isVerify)
            {
                _isVerify = true;
            }
            _lastAddress = address;
            if (_isVerify)
            {
                UpdateProgrammingState(4, cardId);
            }
            else
            {
                UpdateProgrammingState(3, cardId);
            }
            // Each block is 148 chunks of 55 bytes, which is 8140 bytes. Example: a block at 0
            // sends 0–54, 55–109, and so on up to 8085–8139.
            long cs = 0;
            for (var i = 0; i < 148; i++)
            {
                var dataToBeSent = GetDataToSendSecond(_fileData, address, 55);
                // The checksum is summed while the three header bytes are still zero, so it covers
                // only file bytes.
                cs = cs + UpdateCheckSum(dataToBeSent);
                // The 24-bit chunk address is written big-endian over the header. Example:
                // 0x012345 becomes 0x01, 0x23, 0x45.
                dataToBeSent[0] = (byte) ((address >> 16) & 0xff);
                dataToBeSent[1] = (byte) ((address >> 8) & 0xff);
                dataToBeSent[2] = (byte) (address & 0xff);
                _flashProgCmd.Body = dataToBeSent;
                logger.Debug($"Sent FlashChunk from {address} to {address+55}");
                address += 55;
                ProgressValue = address;
                ProgramingStatus = $"{address}/{ProgressMax} bytes";
                _connection.Write(CommandUtils.Build(_flashProgCmd), false);
            }
            // Only the low 24 bits of the running sum are sent, big-endian, after a 10 ms
            // busy-wait.
            _checkSumCmd.Body = new byte[]{
                (byte)((cs>>16) & 0xff),
                (byte)((cs>>8) & 0xff),
                (byte)((cs) & 0xff)};
            Wait(10);
            _connection.Write(CommandUtils.Build(_checkSumCmd), false);
        }

        private int GetFlashBlockAddress(byte[] data)
        {
            // Reads a 24-bit big-endian address from bytes 5–7. Example: 0x01, 0x20, 0x00 gives
            // 73728.
            return (int)(data[5] * Math.Pow(2, 16) + data[6] * Math.Pow(2, 8) + data[7]);
        }

        private void SendNextCommand(byte[] data)
        {
            var programabableId = data[4];
            // The state is shown before it is handled, so `Erasing` and the progress fields are
            // already updated when the switch runs.
            UpdateProgrammingState(programabableId, _cards[_currentSlotIndex]);
            switch (programabableId)
            {
                case 0x01: // Requested, Send data file
                case 0x03: // first section erased, ready for programming second section
                case 0x04: // second section erased, ready for programming, send data
                    var address = GetAddress(data);
                    var length = GetLength(data);
                    Console.WriteLine($"Address {address}:: length {length}");
                    // The device sends the last offset of the range, so `length + 1` bytes are
                    // sent. Example: address 0 and length 99 sends bytes 0–99.
                    _flashDataCmd.Body = GetDataToSendFirst(_fileData, address, length + 1);
                    _connection.Write(CommandUtils.Build(_flashDataCmd), false);
                    break;
                case 0x02: // eraseing
                    logger.Info("Erasing "+_cards[_currentSlotIndex]);
                    break;
                case 0x05:
                    logger.Info("Completed" + _cards[_currentSlotIndex]);
                    // The index is incremented before the call, so the next slot starts, or the
                    // run finishes once the index passes the last card.
                    UpdateOnSlot(++_currentSlotIndex);
                    break;
                default:
                    logger.Info("ERROR");
                    break;
            }
        }

        private void UpdateOnSlot(int slotIndex)
        {
            try
            {
                if (_cards.Count() > slotIndex)
                {
                    // Per-slot state is reset before the init command, so a new slot starts on the
                    // programming pass and the address-drop check starts from 0.
                    _isVerify = false;
                    _lastAddress = 0;
                    logger.Info($"Update on slot {_cards[slotIndex]}, index {slotIndex}");
                    _connection.Write(CommandUtils.Build(_flashInitCmd.ToCommand(_cards[slotIndex])), false);
                }
                else
                {
                    logger.Info($"Done");
                    _done = true;
                    CommandName = Help.GetUIString("COMMON_CLOSE");
                    Programable = true;
                    // Success is set only here, after every slot has reported completion. Errors
                    // while dropping the connection are swallowed so the finished state stands.
                    IsSuccess = true;
                    try
                    {
                        ConnectionManager.Instance.RemoveAll();
                    }
                    catch (Exception)
                    {

                    }
                }
            }
            catch (Exception e)
            {
                // Write failures are logged with the slot index and then rethrown to the caller.
                logger.Info(slotIndex);
                logger.Error(e);
                throw;
            }
        }

        private int GetLength(byte[] data)
        {
            // Bytes 9–12 read as a 32-bit big-endian value, computed in double and cast to int.
            return (int)(data[9] * Math.Pow(2, 24) + data[10] * Math.Pow(2, 16) + data[11] * Math.Pow(2, 8) + data[12]);
        }
        private int GetAddress(byte[] data)
        {
            // Bytes 5–8 read as a 32-bit big-endian value, in the same way as `GetLength`.
            return (int)(data[5] * Math.Pow(2, 24) + data[6] * Math.Pow(2, 16) + data[7] * Math.Pow(2, 8) + data[8]);
        }

        private byte[] ReadDataFromComPort()
        {
            return _connection.Receive();
        }

        public ICommand ProgramingCommand
        {
            get
            {
                return new RelayCommand((p) =>
                {
                    // The background read, write and sync threads are stopped, so only this view
                    // model's handler talks to the port.
                    BackgroundReadThread.Instance.Stop();
                    BackgroundWriteThread.Instance.Stop();
                    SynchronizeThread.Instance.Stop();
                    if (_done)
                    {
                        _currentWindow.Close();
                    }
                    else
                    {
                        _fileData = ReadDatFile();
                        ProgressMax = _fileData.Length;
                        _currentSlotIndex = 0;
                        // `Programable` must be false before the first write, or the reply would
                        // be dropped by `ComPort_DataReceived`.
                        Programable = false;
                        UpdateOnSlot(_currentSlotIndex);
                    }

                });
            }
        }

        public bool IsSuccess { get; internal set; }

        /// <summary>
        /// Busy-waits by polling the clock, keeping the calling thread, here the UI thread,
        /// occupied for about the given number of milliseconds.
        /// </summary>
        static void Wait(Int32 input)
        {
            var now = DateTime.Now;
            do
            {
            } while (DateTime.Now - now < TimeSpan.FromMilliseconds(input));
            return;
        }


        /// <summary>
        /// Plain sum of all bytes; the three zero header bytes add nothing.
        /// </summary>
        private long UpdateCheckSum(byte[] dataSent)
        {
            long cs = 0;
            foreach (var b in dataSent)
                cs = cs + b;
            return cs;
        }

        /// <summary>
        /// Maps a device state to localized text for the slot. States 0x05, 99 and any unknown
        /// value also clear the progress display, and 99 and unknown values are logged as errors.
        /// </summary>
        private void UpdateProgrammingState(int programingState, int slot)
        {
            switch (programingState)
            {
                case 0x01:
                    ProgramingState = Help.GetUIString("UPGRADE_RX_RF_PROGRAMING_1", slot);
                    break;
                case 0x02:
                    ProgramingState = Help.GetUIString("UPGRADE_RX_RF_PROGRAMING_2", slot);
                    Erasing = true;
                    break;
                case 0x03:
                    ProgramingState = Help.GetUIString("UPGRADE_RX_RF_PROGRAMING_3", slot);
                    Erasing = false;
                    break;
                case 0x04:
                    ProgramingState = Help.GetUIString("UPGRADE_RX_RF_PROGRAMING_4", slot);
                    // Blocks the calling thread for 50 ms on every verify-pass block request as
                    // well as on state 0x04.
                    Wait(50);
                    break;
                case 0x05:
                    ProgramingState = Help.GetUIString("UPGRADE_RX_RF_PROGRAMING_5", slot);
                    ProgressValue = 0;
                    ProgramingStatus = "";
                    break;
                case 99:
                    ProgramingState = Help.GetUIString("UPGRADE_RX_RF_PROGRAMING_99", slot);
                    logger.Error(ProgramingState);
                    ProgressValue = 0;
                    ProgramingStatus = "";
                    break;
                default:
                    ProgramingState = Help.GetUIString("UPGRADE_RX_RF_PROGRAMING_ELSE", programingState, slot);
                    logger.Error(ProgramingState);
                    ProgressValue = 0;
                    ProgramingStatus = "";
                    break;
            }
        }
        /// <summary>
        /// Returns a 3-byte zero header followed by up to `len` file bytes from `from`. For any
        /// `from` below Int32.MaxValue, segment is 0 and adjLoc equals `from`. Near the end of the
        /// array, fewer bytes are returned.
        /// </summary>
        public byte[] GetDataToSendSecond(byte[] fileBytes, int from, int len)
        {
            var toBeSent = new List<Byte> { 0, 0, 0 };
            var adjLoc = from % Int32.MaxValue;
            var segment = from / Int32.MaxValue;
            if (segment == 0)
            {
                toBeSent.AddRange(fileBytes.Skip(adjLoc).Take(len));
            }
            if (segment == 1)
            {
                toBeSent.AddRange(fileBytes.Skip(Int32.MaxValue).Skip(adjLoc).Take(len));
            }
            if (segment == 2)
            {
                toBeSent.AddRange(fileBytes.Skip(Int32.MaxValue).Skip(Int32.MaxValue).Skip(adjLoc).Take(len));
            }
            return toBeSent.ToArray();
        }
        /// <summary>
        /// Same slice as `GetDataToSendSecond` but without the header, used for range requests.
        /// </summary>
        public byte[] GetDataToSendFirst(byte[] fileBytes, int from, int len)
        {
            var toBeSent = new List<Byte>();
            var adjLoc = from % Int32.MaxValue;
            var segment = from / Int32.MaxValue;
            if (segment == 0)
            {
                toBeSent.AddRange(fileBytes.Skip(adjLoc).Take(len));
            }
            if (segment == 1)
            {
                toBeSent.AddRange(fileBytes.Skip(Int32.MaxValue).Skip(adjLoc).Take(len));
            }
            if (segment == 2)
            {
                toBeSent.AddRange(fileBytes.Skip(Int32.MaxValue).Skip(Int32.MaxValue).Skip(adjLoc).Take(len));
            }
            return toBeSent.ToArray();
        }

        private byte[] ReadDatFile()
        {
            var datas = File.ReadAllBytes(Utilities.Help.CommonApplicationData + GetRFFile());
            // Adds 9002 zero bytes. Since 9002 exceeds the 8140-byte block, every chunk of a block
            // that starts inside the file comes out a full 55 bytes.
            Array.Resize(ref datas, datas.Length + 9002);
            return datas;
        }
        private string GetRFFile()
        {
            // Compressed receivers take the compressed image; otherwise PCB version 1 or lower,
            // and also NaN, selects `rxO.dat`, and anything above 1 selects `rxN.dat`.
            if (_rxInfo.Compressed)
            {
                return "rxC.dat";
            }
            if (!(_rxInfo.PCBVersion > 1d))
            {
                return "rxO.dat";
            }
            return "rxN.dat";
        }
    }
}
