/*
 * Flashes receiver firmware over a COM port, one selected slot at a time, on a background task,
 * and reports progress through bound properties. ProgramingCommand stops the shared background
 * threads, reads the padded data file, opens a connection per slot and sends the start command. It
 * then answers the receiver's frames in a loop: FlashReceiver frames report a stage and may
 * request a byte range, and GetFlashBlock frames are answered with a batch of address-prefixed
 * chunks followed by a checksum. A watchdog ends the run if progress stalls, and window events
 * cancel the run through the shared token source. Once a run ends, the same command closes the
 * window.
 */
namespace LorneDex.WS800.GUI.ViewModel.UpdateWizard.UpgradeFirmware
{
    using LorneDex.WS800.Common.MVVM;
    using LorneDex.WS800.GUI.Utilities;
    using LorneDex.WS800.GUI.View.Help;
    using LorneDex.WS800.Model;
    using LorneDex.WS800.Model.Command;
    using LorneDex.WS800.Model.SystemStatus;
    using LorneDex.WS800.Repository.Command.Extension;
    using LorneDex.WS800.Repository.Connection;
    using LorneDex.WS800.Repository.Threading;
    using log4net;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Input;

    /// <summary>
    /// Lớp thực hiện các tác vụ và thao tác trên file flash firmware RF.
    /// </summary>
    public class UpgradeRXFlashVM : ViewModelBase
    {
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private const string COMPRESSED = "txC.dat";
        private const string UN_COMPRESSED = "tx.dat";
        private int _progressValue;
        private bool _erasing;
        private readonly Window _currentWindow;
        /// <summary>
        /// Created anew by each ProgramingCommand run and cancelled by the window's Closing and
        /// Closed handlers; it is null before the first run, which is why those handlers use ?.
        /// </summary>
        private CancellationTokenSource _cancellation;
        /// <summary>
        /// Set in the finally block of a run, whether it succeeded or not; after that,
        /// ProgramingCommand closes the window instead of flashing again.
        /// </summary>
        private bool _done;
        private readonly Receiver _rxInfo;
        /// <summary>
        /// Slot numbers, flashed in list order; each one goes into the start command and into the
        /// UI messages.
        /// </summary>
        private readonly List<int> _cards;
        private readonly string _port;
        /// <summary>
        /// Stage used by the GetFlashBlock branch; reset to 0 by FlashReceiver stage 0 or by
        /// UpdateProgrammingState for stage 1, and moved to 3 and then 4 by the block address
        /// checks.
        /// </summary>
        private int _flashState;

        /// <summary>
        /// Tên lệnh hiển thị trên nút
        /// </summary>
        public string CommandName
        {
            get => _commandName;
            set
            {
                _commandName = value;
                OnPropertyChanged("CommandName");
            }
        }

        /// <summary>
        /// Trạng thái lập trình
        /// </summary>
        public string ProgramingState
        {
            get => _programingState;
            set
            {
                _programingState = value;
                OnPropertyChanged("ProgramingState");
            }
        }

        /// <summary>
        /// Giá trị tiến trình lập trình
        /// </summary>
        public int ProgressValue
        {
            get => _progressValue;
            set
            {
                _progressValue = value;
                OnPropertyChanged("ProgressValue");
            }
        }

        /// <summary>
        /// Số byte đã ghi trên tổng số byte
        /// </summary>
        public string ProgramingStatus
        {
            get => _programingStatus;
            set
            {
                _programingStatus = value;
                OnPropertyChanged("ProgramingStatus");
            }
        }

        /// <summary>
        /// Cho phép bắt đầu lập trình
        /// </summary>
        public bool Programable
        {
            get => _programable;
            set
            {
                _programable = value;
                OnPropertyChanged("Programable");
            }
        }

        /// <summary>
        /// Đang xóa bộ nhớ flash
        /// </summary>
        public bool Erasing
        {
            get => _erasing;
            set
            {
                _erasing = value;
                OnPropertyChanged("Erasing");
            }
        }

        /// <summary>
        /// Giá trị tối đa của tiến trình
        /// </summary>
        public int ProgressMax
        {
            get => _progressMax;
            set
            {
                _progressMax = value;
                OnPropertyChanged("ProgressMax");
            }
        }

        private string _commandName = Help.GetUIString("COMMON_START");
        private string _programingState = Help.GetUIString("UPGRADE_RX_RF_PROGRAMING_INIT");
        private string _programingStatus = "";
        /// <summary>
        /// Starts true, so closing the window before a run begins asks nothing; the run sets it
        /// false while it is busy.
        /// </summary>
        private bool _programable = true;
        /// <summary>
        /// Placeholder maximum, replaced by the padded file length when each slot starts.
        /// </summary>
        private int _progressMax = 100;

        /// <summary>
        /// Khởi tạo lớp UpgradeRXFlashVM
        /// </summary>
        /// <param name="window"> màn hình </param>
        /// <param name="cards"> Danh sách slot cần lập trình </param>
        /// <param name="rxInfo"> Thông tin receiver </param>
        /// <param name="port"> Port kết nối </param>
        public UpgradeRXFlashVM(Window window, List<int> cards, Receiver rxInfo, string port)
        {
            _currentWindow = window;
            _rxInfo = rxInfo;
            _cards = cards;
            _port = port;
            // Once the window has closed, all connections are removed and any running update is cancelled.
            _currentWindow.Closed += (s, e) =>
            {
                ConnectionManager.Instance.RemoveAll();
                _cancellation?.Cancel();
            };
        }

        /// <summary>
        /// Khởi tạo tác vụ ban đầu
        /// </summary>
        public ICommand WindowLoaded => new RelayCommand(p =>
        {
            // Each execution of this command adds another Closing handler. It only asks for
            // confirmation while Programable is false, which is between the start of a run and its
            // finally block. OK cancels the token so the worker loop stops at its next check, and
            // lets the close go ahead. Cancel keeps the window open.
            _currentWindow.Closing += (s, e) =>
            {
                if (Programable)
                    return;
                var rs = MessageDialog.ShowWarning("COMMON_WARNING", "UPGRADE_RX_RF_WARNING", _currentWindow, MessageBoxButton.OKCancel);
                if (rs == MessageBoxResult.OK)
                {
                    _cancellation?.Cancel();
                    e.Cancel = false;
                }
                else
                {
                    e.Cancel = true;
                }
            };
        });

        /// <summary>
        /// Thực hiện ghi firmware RF hoặc đóng cửa sổ khi đã xong
        /// </summary>
        public ICommand ProgramingCommand => new RelayCommand(p =>
        {
            // A missing or non-int "rfTime" setting gives 0. The value is written back so the
            // setting exists afterwards, and it is used as the millisecond pause between chunks.
            var rs = Utilities.Help.LoadSetting("rfTime") as int?;
            var sleep = rs.GetValueOrDefault();
            Utilities.Help.UpdateSetting("rfTime", sleep);

            if (_done)
            {
                _currentWindow.Close();
                return;
            }
            // A fresh token per run, so a cancel from an earlier run does not stop this one.
            _cancellation = new CancellationTokenSource();
            Task.Run(() =>
            {
                // Starts at 1 so the error message has a slot number even if an exception is
                // thrown before the first slot is reached.
                var slot = 1;
                var failed = false;
                try
                {
                    // These threads are stopped before the port is used here; nothing in this
                    // method starts them again.
                    BackgroundReadThread.Instance.Stop();
                    BackgroundWriteThread.Instance.Stop();
                    SynchronizeThread.Instance.Stop();
                    // Disables starting another run and turns on the close confirmation.
                    Programable = false;
                    foreach (var i in _cards)
                    {
                        if (_cancellation.IsCancellationRequested)
                            break;
                        slot = i;
                        logger.Info("Start programing on slot " + i);

                        // The file is read again for every slot; its padded length becomes the
                        // progress maximum.
                        var dataFile = ReadDatFile();
                        ProgressMax = dataFile.Length;

                        var from = 0;
                        // A new connection is created for each slot, with RTS/XON handshaking set
                        // on its port.
                        var conn = (RSConnection)ConnectionManager.Instance.CreateNew(_port, ConnectionType.Com, ReceiverMode.Undefined, false);
                        conn.ComPort.Handshake = RJCP.IO.Ports.Handshake.RtsXOn;
                        var frFirm = new Command
                        {
                            Id = CommandType.FlashReceiver
                        };
                        var fd = new Command
                        {
                            Id = CommandType.FlashData
                        };

                        var getFlashBlock = new Command
                        {
                            Id = CommandType.GetFlashBlock
                        };

                        var sendCs = new Command
                        {
                            Id = CommandType.SendCs
                        };

                        // The start command is built for slot i. If the write fails, the catch
                        // block shows a connection error with this slot.
                        if (!conn.Write(frFirm.ToCommand(i).Build()))
                            throw new ConnectionException("Problem when connect to port " + _port + " ");
                        var receivedBytes = new List<byte>();
                        // Running byte sum of the chunks in the current block batch; it is sent
                        // with SendCs and then reset.
                        long checkSumWrite = 0;
                        // Last stage seen. The watchdog below only counts while this is 3 or 4.
                        var state = 0;
                        var status = 0;
                        var watchDog = 0;
                        var after = DateTime.Now;
                        while (!_cancellation.IsCancellationRequested)
                        {
                            if (state == 3 || state == 4)
                            {
                                // Every 2 seconds, the watchdog counts one more strike if
                                // ProgressValue has not moved; any movement resets the count.
                                // After more than 10 strikes in a row (over 20 seconds without
                                // progress) it marks fwOK false and returns from the task, which
                                // skips the remaining slots, although the finally block still
                                // runs.
                                if ((DateTime.Now - after) > TimeSpan.FromSeconds(2))
                                {
                                    if (status == ProgressValue)
                                    {
                                        logger.Debug("watchDog " + watchDog);
                                        watchDog++;
                                    }
                                    else
                                    {
                                        logger.Debug("RESET " + watchDog);
                                        watchDog = 0;
                                        status = ProgressValue;
                                    }

                                    if (watchDog > 10)
                                    {
                                        logger.Debug("timeout at state: " + _flashState);
                                        ProgramingState = Help.GetUIString("UPGRADE_RX_RF_TIMEOUT");
                                        Help.UpdateSetting("fwOK", false);
                                        return;
                                    }

                                    after = DateTime.Now;
                                }
                            }

                            // Receive can return null. Bytes build up across reads, and a frame is
                            // only parsed once at least 6 bytes are buffered and the last one is
                            // 0xFE.
                            var rec = conn.Receive();
                            if (rec != null)
                                receivedBytes.AddRange(rec);
                            if (receivedBytes.Count < 6 || receivedBytes.Last() != 0xFE)
                                continue;
                            // Byte 3 holds the command id and byte 4 holds the stage reported by
                            // the receiver.
                            if (receivedBytes[3] == CommandType.FlashReceiver.GetValue())
                            {
                                Console.WriteLine("FlashReceiver " + receivedBytes[4]);
                                var done = 0;
                                var programingState = receivedBytes[4];
                                // Stages 1, 3 and 4 carry two 4-byte numbers and make a 14-byte
                                // frame, so the loop waits until that many bytes have arrived.
                                if ((programingState == 1 || programingState == 3 || programingState == 4) && receivedBytes.Count < 14)
                                    continue;
                                if (programingState == 0)
                                {
                                    _flashState = 0;
                                }

                                // The UI is updated before the check for stage 5, so the
                                // completion message is shown. Stage 5 leaves the while loop and
                                // moves on to the next slot.
                                UpdateProgrammingState(programingState, i);
                                if (programingState == 5)
                                {
                                    break;
                                }

                                state = programingState;
                                if (programingState == 1 || programingState == 3 || programingState == 4)
                                {
                                    // Big-endian 32-bit offset from bytes 5 to 8 and count from
                                    // bytes 9 to 12; for example, bytes 00 00 01 2C give 300. A
                                    // count over 1000 is replaced by 25. The reply carries count +
                                    // 1 file bytes from the offset, so a count of 99 sends 100
                                    // bytes.
                                    from = (int)((receivedBytes[5] * Math.Pow(2, 24)) + (receivedBytes[6] * Math.Pow(2, 16)) + (receivedBytes[7] * Math.Pow(2, 8)) + receivedBytes[8]);
                                    done = (int)((receivedBytes[9] * Math.Pow(2, 24)) + (receivedBytes[10] * Math.Pow(2, 16)) + (receivedBytes[11] * Math.Pow(2, 8)) + receivedBytes[12]);
                                    if (done > 1000)
                                        done = 25;
                                    fd.Body = GetDataToSendFirst(dataFile, from, done + 1);
                                    if (!conn.Write(fd.Build()))
                                        throw new ConnectionException("Write timeout to " + _port + " ");
                                    ProgressValue = from;
                                    // Only the 14 bytes of this frame are consumed; any bytes
                                    // after them stay in the buffer.
                                    receivedBytes.RemoveRange(0, 14);
                                    continue;
                                }

                                // Every other stage uses a 6-byte frame. Any stage except 2,
                                // including 0 and 99, sets failed and leaves this slot's loop. The
                                // later slots still run, but the final IsSuccess will be false.
                                receivedBytes.RemoveRange(0, 6);
                                if (programingState != 2 && programingState != 5)
                                {
                                    failed = true;
                                    break;
                                }

                                from = 0;
                                continue;
                            }
                            if (receivedBytes[3] == CommandType.GetFlashBlock.GetValue())
                            {
                                // GetFlashBlock frames are 9 bytes long and carry a 24-bit
                                // big-endian address in bytes 5 to 7; for example, 01 00 00 gives
                                // 65536.
                                if (receivedBytes.Count < 9)
                                    continue;
                                Console.WriteLine("FlashReceiver " + receivedBytes[4]);
                                from = (int)((receivedBytes[5] * Math.Pow(2, 16)) + (receivedBytes[6] * Math.Pow(2, 8)) + receivedBytes[7]);

                                // The first address above 23 moves the stage from 0 to 3. A later
                                // address below 500 while at 3 moves it to 4. The UI is only
                                // updated once the stage is above 0.
                                if (from > 23 && _flashState == 0)
                                {
                                    _flashState = 3;
                                }
                                else if (from < 500 && _flashState == 3)
                                {
                                    _flashState = 4;
                                }

                                if (_flashState > 0)
                                {
                                    UpdateProgrammingState(_flashState, i);
                                    if (_flashState == 5)
                                    {
                                        break;
                                    }
                                }

                                state = _flashState;

                                // Each request is answered with 148 chunks of 55 bytes, which is
                                // 8140 bytes, each chunk starting at the current address. The 9002
                                // padding bytes from ReadDatFile cover a batch that starts before
                                // the real end of the data, filling the tail with zeros.
                                for (var ib = 0; ib < 148; ib++)
                                {
                                    var dataSent = GetDataToSendSecond(dataFile, from, 55);
                                    // The checksum is taken before the address overwrites the 3
                                    // leading placeholder bytes. Those bytes are zero, so only the
                                    // file bytes count.
                                    checkSumWrite += UpdateCheckSum(dataSent);

                                    dataSent[0] = (byte)((from >> 16) & 0xFF);
                                    dataSent[1] = (byte)((from >> 8) & 0xFF);
                                    dataSent[2] = (byte)(from & 0xFF);

                                    getFlashBlock.Body = dataSent;
                                    logger.Debug($@"Sent FlashChunk from {from} to {from + 55}");
                                    from += 55;
                                    // Advancing ProgressValue here is what keeps the watchdog from
                                    // counting strikes.
                                    ProgressValue = from;

                                    ProgramingStatus = $"{from}/{ProgressMax} bytes";

                                    if (!conn.Write(getFlashBlock.Build()))
                                        throw new ConnectionException("Write timeout to " + _port + " ");

                                    Thread.Sleep(sleep);
                                }
                                // The low 24 bits of the sum are sent big-endian; for example,
                                // 0x012345 is sent as 01 23 45.
                                sendCs.Body = new[]
                                {
                                    (byte) ((checkSumWrite >> 16) & 0xFF),
                                    (byte) ((checkSumWrite >> 8) & 0xFF),
                                    (byte) (checkSumWrite & 0xFF)
                                };
                                logger.Debug("BTR 2 " + conn.ComPort.BytesToRead);
                                // One millisecond more than the chunk pause before the checksum is
                                // sent.
                                Thread.Sleep(sleep + 1);
                                if (!conn.Write(sendCs.Build()))
                                    throw new ConnectionException("Write timeout to " + _port + " ");
                                checkSumWrite = 0;
                                receivedBytes.RemoveRange(0, 9);
                            }
                            else
                            {
                                // A frame with any other command id discards the whole buffer,
                                // including any partial bytes that follow it.
                                receivedBytes.Clear();
                            }
                        }
                    }

                    // This is true only if every slot was handled without cancellation or a failed stage.
                    IsSuccess = !_cancellation.IsCancellationRequested && !failed;
                }
                catch (Exception e)
                {
                    // Shows the exception message together with the slot that was being flashed.
                    ProgramingState = Help.GetUIString("UPGRADE_RX_RF_ERROR_CONNECTION", e.Message, slot);
                    logger.Error(e);
                    IsSuccess = false;
                }
                finally
                {
                    // Runs after success, failure, a timeout return or an exception. It makes the
                    // next click close the window, re-enables the button and turns off the close
                    // confirmation.
                    _done = true;
                    CommandName = Help.GetUIString("COMMON_CLOSE");
                    Programable = true;
                }
            });
        });

        /// <summary>
        /// Lập trình thành công
        /// </summary>
        public bool IsSuccess { get; internal set; }

        /// <summary>
        /// Holds the calling thread by spinning on the clock until input milliseconds have passed,
        /// without sleeping.
        /// </summary>
        private static void Wait(int input)
        {
            var start = DateTime.Now;
            do
            {
            } while ((DateTime.Now - start) < TimeSpan.FromMilliseconds(input));
        }

        /// <summary>
        /// Plain sum of the byte values as a long; for example, {0, 0, 0, 1, 2} gives 3.
        /// </summary>
        private long UpdateCheckSum(byte[] dataSent)
        {
            long check = 0;
            foreach (var t in dataSent)
            {
                check += t;
            }

            return check;
        }

        /// <summary>
        /// Maps a stage number to the status text for a slot. Stage 1 resets _flashState. Stages 2
        /// and 3 switch Erasing on and off. Stage 4 adds a 50 ms spin. Stage 5 clears the progress.
        /// Stage 99 and any unlisted stage also clear the progress and set fwOK to false.
        /// </summary>
        private void UpdateProgrammingState(int programingState, int slot)
        {
            switch (programingState)
            {
                case 1:
                    ProgramingState = Help.GetUIString("UPGRADE_RX_RF_PROGRAMING_1", slot);
                    _flashState = 0;
                    break;

                case 2:
                    ProgramingState = Help.GetUIString("UPGRADE_RX_RF_PROGRAMING_2", slot);
                    Erasing = true;
                    break;

                case 3:
                    ProgramingState = Help.GetUIString("UPGRADE_RX_RF_PROGRAMING_3", slot);
                    Erasing = false;
                    break;

                case 4:
                    ProgramingState = Help.GetUIString("UPGRADE_RX_RF_PROGRAMING_4", slot);
                    Wait(50);
                    break;

                case 5:
                    ProgramingState = Help.GetUIString("UPGRADE_RX_RF_PROGRAMING_5", slot);
                    ProgressValue = 0;
                    ProgramingStatus = "";
                    break;

                case 99:
                    ProgramingState = Help.GetUIString("UPGRADE_RX_RF_PROGRAMING_99", slot);
                    ProgressValue = 0;
                    ProgramingStatus = "";
                    Help.UpdateSetting("fwOK", false);
                    break;

                default:
                    ProgramingState = Help.GetUIString("UPGRADE_RX_RF_PROGRAMING_ELSE", programingState, slot);
                    ProgressValue = 0;
                    ProgramingStatus = "";
                    Help.UpdateSetting("fwOK", false);
                    break;
            }
        }

        /// <summary>
        /// Lấy khối dữ liệu để gửi, có 3 byte địa chỉ ở đầu
        /// </summary>
        public byte[] GetDataToSendSecond(byte[] fileBytes, int from, int len)
        {
            // Three zero placeholder bytes come first, and the caller overwrites them with the
            // chunk address. For a non-negative from below int.MaxValue, part is 0 and up to len
            // bytes are copied from from; fewer are copied near the end of the array.
            var dataList = new List<byte> { 0x00, 0x00, 0x00 };

            var fromEnd = from % int.MaxValue;
            var part = from / int.MaxValue;
            if (part == 0)
                dataList.AddRange(fileBytes.Skip(fromEnd).Take(len));
            if (part == 1)
                dataList.AddRange(fileBytes.Skip(int.MaxValue).Skip(fromEnd).Take(len));
            if (part == 2)
                dataList.AddRange(fileBytes.Skip(int.MaxValue).Skip(int.MaxValue).Skip(fromEnd).Take(len));
            return dataList.ToArray();
        }

        /// <summary>
        /// Lấy khối dữ liệu để gửi
        /// </summary>
        public byte[] GetDataToSendFirst(byte[] fileBytes, int from, int len)
        {
            // Same slicing without a prefix. For example, from 300 and len 100 return bytes 300 to
            // 399, or fewer if the array ends sooner.
            var dataList = new List<byte>();
            var fromEnd = from % int.MaxValue;
            var loop = from / int.MaxValue;
            if (loop == 0)
                dataList.AddRange(fileBytes.Skip(fromEnd).Take(len));
            if (loop == 1)
                dataList.AddRange(fileBytes.Skip(int.MaxValue).Skip(fromEnd).Take(len));
            if (loop == 2)
                dataList.AddRange(fileBytes.Skip(int.MaxValue).Skip(int.MaxValue).Skip(fromEnd).Take(len));
            return dataList.ToArray();
        }

        private byte[] ReadDatFile()
        {
            // The file name is appended directly to Help.CommonApplicationData. Array.Resize adds
            // 9002 zero bytes, so chunk reads past the real data return zeros instead of coming up
            // short.
            var bytes = System.IO.File.ReadAllBytes(Help.CommonApplicationData + GetRFFile());
            Array.Resize(ref bytes, bytes.Length + 9002);
            return bytes;
        }

        private string GetRFFile()
        {
            // Compressed receivers get rxC.dat. Otherwise a PCBVersion above 1.0 selects rxN.dat,
            // and exactly 1.0 or lower selects rxO.dat.
            if (_rxInfo.Compressed)
                return "rxC.dat";
            return _rxInfo.PCBVersion > 1.0 ? "rxN.dat" : "rxO.dat";
        }
    }
}
