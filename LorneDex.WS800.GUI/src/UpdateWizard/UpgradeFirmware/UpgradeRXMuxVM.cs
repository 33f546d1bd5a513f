/*
 * Drives a firmware upload to a device over a serial port from a WPF view model. Pressing the
 * command stops the background workers and replaces every managed connection with a fresh one on
 * the given port. It then sends a start command and answers the device's frames in a loop on a
 * worker task. Each frame names a command in byte 3. The loop serves file slices at the offsets
 * the device asks for, updates the bound progress properties, and ends on success, failure, a
 * stalled-progress timeout or cancellation. Closing the window mid-upload asks for confirmation,
 * and once a run ends the same command closes the window.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using LorneDex.WS800.Common.MVVM;
using LorneDex.WS800.GUI.Utilities;
using LorneDex.WS800.GUI.View.Help;
using LorneDex.WS800.Model;
using LorneDex.WS800.Model.Command;
using LorneDex.WS800.Repository.Command.Extension;
using LorneDex.WS800.Repository.Connection;
using LorneDex.WS800.Repository.Threading;
using log4net;

namespace LorneDex.WS800.GUI.ViewModel.UpdateWizard.UpgradeFirmware
{
    public class UpgradeRXMuxVM : ViewModelBase
    {
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        
        private string _waitingStatus;
        /// <summary>
        /// Caption of the programming button; it switches to the close caption once a run ends,
        /// when the same command closes the window.
        /// </summary>
        private string _commandName = Help.GetUIString("UPGRADE_FIRMWARE_START");
        private string _programingStatus;
        private int _progressMax = 100;
        private bool _inProgress;
        private bool _programable;
        private int _progressValue;
        private bool _erasing;
        private readonly Window _currentWindow;
        /// <summary>
        /// Created anew for each run by the programming command and cancelled from the window's
        /// closing handler; the loop checks it once per pass.
        /// </summary>
        private CancellationTokenSource _cancelToken = null;
        /// <summary>
        /// Set in the run's finally block; after that the programming command only closes the
        /// window.
        /// </summary>
        private bool _done = false;
        /// <summary>
        /// Serial port name used for the connection each run opens.
        /// </summary>
        private readonly string _port;
        private string _programingState;

        public string WaitingStatus
        {
            set
            {
                _waitingStatus = value;
                OnPropertyChanged("WaitingStatus");
            }
            get { return _waitingStatus; }
        }

        public string CommandName
        {
            set
            {
                _commandName = value;
                OnPropertyChanged("CommandName");
            }
            get
            {
                return _commandName;
            }
        }

        public string ProgramingStatus
        {
            set
            {
                _programingStatus = value;
                OnPropertyChanged("ProgramingStatus");
            }
            get { return _programingStatus; }
        }

        public bool InProgress
        {
            set
            {
                _inProgress = value;
                OnPropertyChanged("InProgress");
            }
            get { return _inProgress; }
        }

        public int ProgressMax
        {
            set
            {
                _progressMax = value;
                OnPropertyChanged("ProgressMax");
            }
            get { return _progressMax; }
        }

        public bool Programable
        {
            set
            {
                _programable = value;
                OnPropertyChanged("Programable");
            }
            get { return _programable; }
        }

        public int ProgressValue
        {
            set
            {
                _progressValue = value;
                OnPropertyChanged("ProgressValue");
            }
            get { return _progressValue; }
        }

        public string ProgramingState
        {
            set
            {
                _programingState = value;
                OnPropertyChanged("ProgramingState");
            }
            get
            {
                return _programingState;
            }
        }

        /// <summary>
        /// While true, the stalled-progress watchdog in the programming loop is paused;
        /// UpdateProgrammingState sets it on states 1 and 2 and clears it on state 3.
        /// </summary>
        public bool Erasing
        {
            set
            {
                _erasing = value;
                OnPropertyChanged("Erasing");
            }
            get { return _erasing; }
        }

        public UpgradeRXMuxVM(Window current, string port)
        {
            _currentWindow = current;
            _port = port;
            // The prompt appears only while a run is in progress. Confirming cancels the loop,
            // removes every managed connection and lets the window close; declining keeps the
            // window open.
            _currentWindow.Closing += delegate(object s, CancelEventArgs e)
            {
                if (!InProgress) return;
                
                if (MessageDialog.ShowWarning("COMMON_WARNING", "UPGRADE_RX_MUX_WARNING",_currentWindow,
                        MessageBoxButton.OKCancel) ==
                    MessageBoxResult.OK)
                {
                    _cancelToken?.Cancel();
                    ConnectionManager.Instance.RemoveAll();
                    e.Cancel = false;
                }
                else
                {
                    e.Cancel = true;
                }

            };
            Programable = true;
        }

        /// <summary>
        /// Bound to the window's load event; the command body is empty.
        /// </summary>
        public ICommand WindowLoaded
        {
            get
            {
                return new RelayCommand(delegate(object p)
                {
                });
            }
        }

        public ICommand ProgramingCommand
        {
            get
            {
                return new RelayCommand(delegate(object p)
                {
                    // A finished run, whether it succeeded or not, turns this command into a close
                    // button.
                    if (_done)
                    {
                        _currentWindow.Close();
                        return;
                    }

                    // A new token for each run; the closing handler cancels whichever token is
                    // current.
                    _cancelToken = new CancellationTokenSource();

                    System.Threading.Tasks.Task.Run(() =>
                    {
                        try
                        {
                            // All work, including the bound property updates, runs on a
                            // thread-pool thread; InProgress makes the closing handler ask before
                            // closing.
                            InProgress = true;
                            
                            // The shared background threads are stopped before the connections are
                            // replaced; nothing in this view model starts them again.
                            BackgroundReadThread.Instance.Stop();
                            BackgroundWriteThread.Instance.Stop();
                            SynchronizeThread.Instance.Stop();

                            Programable = false;
                            // ReadDatFile pads the file with zero bytes, so ProgressMax counts the
                            // padding too.
                            var dat = ReadDatFile();

                            ProgressMax = dat.Length;

                            var prepareCMD = new Model.Command.Command {Id = CommandType.FlashFpga};
                            var program = new Model.Command.Command {Id = CommandType.FlashData};
                            var getBlock = new Model.Command.Command {Id = CommandType.GetFlashBlock};
                            var sendCRC = new Model.Command.Command {Id = CommandType.SendCs};

                            // Every existing connection is dropped, and a single new one on _port
                            // with RTS and XOn/XOff handshaking becomes the only managed
                            // connection.
                            ConnectionManager.Instance.RemoveAll();

                            var conn =
                                new Repository.Connection.SystemRSConnection(_port, ReceiverMode.Undefined, false)
                                {
                                    ComPort =
                                    {
                                        Handshake = Handshake.RequestToSendXOnXOff
                                    }
                                };
                            ConnectionManager.Instance.Add(conn);

                            // The FlashFpga command starts the exchange; everything after it is
                            // driven by the device's replies.
                            conn.Write(prepareCMD.Build());

                            // bytes buffers received data across passes until a whole frame is
                            // present, and from is the current file offset. checkSum accumulates
                            // per block of chunks, and programingState is the loop's own state for
                            // the GetFlashBlock branch, separate from the per-frame
                            // progamingState.
                            var bytes = new List<byte>();
                            int from = 0;
                            long checkSum = 0;
                            int programingState = 0;
                            int watchDog = 0;
                            int lastProgressingValue = 0;
                            DateTime lastSend = DateTime.Now;

                            while (!_cancelToken.IsCancellationRequested)
                            {
                                // Once a second, unless erasing, the watchdog compares
                                // ProgressValue with its last value: an unchanged value adds one
                                // and a change resets the count. For example, progress stuck at
                                // 4400 for eleven consecutive checks takes watchDog from 0 to 11,
                                // which exceeds 10 and ends the run as failed after about eleven
                                // seconds.
                                if (!Erasing && DateTime.Now - lastSend > TimeSpan.FromSeconds(1))
                                {
                                    if (lastProgressingValue == ProgressValue)
                                    {
                                        logger.Debug("watchDog " + watchDog);
                                        watchDog++;
                                    }
                                    else
                                    {
                                        logger.Debug("RESET " + watchDog);
                                        watchDog = 0;
                                        lastProgressingValue = ProgressValue;
                                    }

                                    if (watchDog > 10)
                                    {
                                        logger.Debug("timeout at state: " + programingState);
                                        ProgramingState = Help.GetUIString("UPGRADE_RX_FAIL");
                                        break;
                                    }

                                    lastSend = DateTime.Now;
                                }

                                // A pass with nothing new and nothing buffered goes straight back
                                // to the loop head, so the watchdog keeps running while the device
                                // is silent.
                                var result = conn.Receive();
                                if (result == null && bytes.Count == 0) continue;

                                if (result != null) bytes.AddRange(result);
                                // Parsing waits until at least six bytes are buffered and the last
                                // received byte is 254; byte 3 then selects the branch and byte 4
                                // carries the device's state.
                                if (bytes.Count < 6 || bytes.Last() != 254) continue;
                                byte progamingState = 0;
                                if (bytes[3] == CommandType.FlashFpga.GetValue())
                                {
                                    progamingState = bytes[4];
                                    // States 1, 3 and 4 carry an offset and a length and need a
                                    // 14-byte frame; shorter buffers wait for more data.
                                    if ((progamingState == 1 || progamingState == 3 || progamingState == 4) && bytes.Count < 14) continue;

                                    UpdateProgrammingState(progamingState);

                                    if (progamingState == 5)
                                    {
                                        IsSuccess = true;
                                        break;
                                    }

                                    if (progamingState == 1 || progamingState == 3 || progamingState == 4)
                                    {
                                        // Offset and length are 32-bit big-endian values in bytes
                                        // 5 to 8 and 9 to 12; for example, bytes 00 00 10 00 give
                                        // 4096.
                                        from = (int) (bytes[5]*Math.Pow(2, 24) + bytes[6]*Math.Pow(2, 16) +
                                                      bytes[7]*Math.Pow(2, 8) + bytes[8]);
                                        var len = (int) (bytes[9]*Math.Pow(2, 24) + bytes[10]*Math.Pow(2, 16) +
                                                         bytes[11]*Math.Pow(2, 8) + bytes[12]);

                                        // The requested slice is sent as the body of a FlashData
                                        // command, and the 14 consumed bytes are removed from the
                                        // front of the buffer.
                                        var dataToSend = GetDataToSend(dat, from, len);
                                        ProgressValue = from;
                                        ProgramingStatus = string.Format("{0}/{1} bytes", ProgressValue,
                                            ProgressMax);
                                        program.Body = dataToSend;
                                        conn.Write(program.Build(), false);
                                        bytes.RemoveRange(0, 14);
                                    }
                                    else
                                    {
                                        // Other states use a 6-byte frame: state 2 rewinds the
                                        // offset to 0, and any state other than 2 or 5 ends the
                                        // run.
                                        ProgramingStatus = "";
                                        bytes.RemoveRange(0, 6);
                                        if (progamingState == 2)
                                        {
                                            from = 0;
                                        }
                                        else if (progamingState == 5)
                                        {
                                            IsSuccess = true;
                                            from = 0;
                                        }
                                        else
                                        {
                                            break;
                                        }
                                    }
                                }
                                else if (bytes[3] == CommandType.GetFlashBlock.GetValue())
                                {
                                    // GetFlashBlock replies need nine bytes; the offset is a
                                    // 24-bit big-endian value in bytes 5 to 7.
                                    if (bytes.Count < 9) continue;
                                    from = (int) (bytes[5]*Math.Pow(2, 16) + bytes[6]*Math.Pow(2, 8) + bytes[7]);
                                    // The loop-level state moves from 0 to 3 once the device asks
                                    // for an offset above 23, and from 3 to 4 when a later request
                                    // falls below 500. It stays 0 until then, so no state text is
                                    // shown for the first requests.
                                    if (from > 23 && programingState == 0)
                                    {
                                        programingState = 3;
                                    }
                                    else if (from < 500 && programingState == 3)
                                    {
                                        programingState = 4;
                                    }

                                    if (programingState > 0)
                                    {
                                        UpdateProgrammingState(programingState);

                                        if (programingState == 5)
                                        {
                                            IsSuccess = true;
                                            break;
                                        }
                                    }

                                    // Each request is answered with 148 chunks of 55 bytes, 8140
                                    // bytes in all, each sent as a GetFlashBlock command with a 3
                                    // ms pause. For example, a request at offset 1000 sends chunks
                                    // starting at 1000, 1055 and so on up to 9085, leaving from at
                                    // 9140.
                                    for (var i = 0; i < 148; i++)
                                    {
                                        var toSend = dat.GetDataToSendSecond(from, 55);

                                        // The chunk's checksum is added before its first three
                                        // bytes are overwritten with the chunk's 24-bit big-endian
                                        // offset.
                                        checkSum += toSend.UpdateCheckSum();
                                        toSend[0] = (byte) ((from >> 16) & 0xFF);
                                        toSend[1] = (byte) ((from >> 8) & 0xFF);
                                        toSend[2] = (byte) (from & 0xFF);
                                        getBlock.Body = toSend;
                                        logger.Debug(string.Format("Sent FlashChunk from {0} to {1}", from, from + 55));
                                        from += 55;
                                        ProgressValue = from;
                                        ProgramingStatus = string.Format("{0}/{1} bytes", from, ProgressMax);
                                        conn.Write(getBlock.Build());
                                        System.Threading.Thread.Sleep(3);
                                    }

                                    // The low 24 bits of the accumulated checksum follow the block
                                    // in big-endian order, and the sum restarts for the next
                                    // request; for example, a sum of 0x1234567 is sent as 23 45
                                    // 67.
                                    sendCRC.Body = new[]
                                    {
                                        (byte) ((checkSum >> 16) & 0xFF),
                                        (byte) ((checkSum >> 8) & 0xFF),
                                        (byte) (checkSum & 0xFF)
                                    };
                                    conn.Write(sendCRC.Build());
                                    System.Threading.Thread.Sleep(4);
                                    checkSum = 0;

                                    // Only the nine bytes of the request frame are consumed;
                                    // anything after it stays buffered.
                                    bytes.RemoveRange(0, 9);
                                }
                                else if (bytes[3] == CommandType.FlashReceiver.GetValue())
                                {
                                    // FlashReceiver frames use the same 6- or 14-byte layout as
                                    // FlashFpga, and state 0 also resets the loop-level state used
                                    // by the GetFlashBlock branch.
                                    int nextLen = 0;

                                    progamingState = bytes[4];
                                    if ((progamingState == 1 || progamingState == 3 || progamingState == 4) && bytes.Count < 14) continue;
                                    if (progamingState == 0)
                                    {
                                        programingState = 0;
                                    }
                                    UpdateProgrammingState(progamingState);

                                    if (progamingState == 5)
                                    {
                                        IsSuccess = true;
                                        break;
                                    }

                                    if (progamingState == 1 || progamingState == 3 || progamingState == 4)
                                    {
                                        from =
                                            (int)
                                                (bytes[5] * Math.Pow(2, 24) + bytes[6] * Math.Pow(2, 16) +
                                                 bytes[7] * Math.Pow(2, 8) + bytes[8]);
                                        nextLen =
                                            (int)
                                                (bytes[9] * Math.Pow(2, 24) + bytes[10] * Math.Pow(2, 16) +
                                                 bytes[11] * Math.Pow(2, 8) + bytes[12]);
                                        // Lengths above 1000 are replaced with 25, and one byte
                                        // more than the length is requested; for example, a length
                                        // of 1200 sends 26 bytes and a length of 40 sends 41.
                                        if (nextLen > 1000)
                                        {
                                            nextLen = 25;
                                        }


                                        program.Body = dat.GetDataToSendFirst(from, nextLen+1);
                                        


                                       // A failed write ends the run through the catch block
                                       // below, which shows the message as the state text.
                                       if (! conn.Write(program.Build(), false))
                                       {
                                           throw new ConnectionException("Write timeout to "+_port+" ");
                                       }

                                        ProgressValue = from;

                                        bytes.RemoveRange(0, 14);
                                    }
                                    else
                                    {
                                        bytes.RemoveRange(0, 6);
                                        if (progamingState == 2)
                                        {
                                            from = 0;
                                        }
                                        else if (progamingState == 5)
                                        {
                                            from = 0;

                                            IsSuccess = true;
                                        }
                                        else
                                        {
                                            break;
                                        }
                                    }
                                }
                                else
                                {
                                    // A frame with any other command byte is discarded whole,
                                    // along with any bytes buffered after it.
                                    bytes.Clear();
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            // Any failure drops every connection, logs the exception and shows its
                            // message as the state text.
                            ConnectionManager.Instance.RemoveAll();
                            logger.Error(e);
                            ProgramingState = "Error: "+e.Message;
                            IsSuccess = false;
                        }
                        finally
                        {
                            // Runs after success, failure, timeout and cancellation alike; _done
                            // makes the next press of the command close the window.
                            InProgress = false;
                            Programable = true;
                            _done = true;
                            CommandName = Help.GetUIString("COMMON_CLOSE");
                        }
                    });
                });
            }
        }

        /// <summary>
        /// Set true when the device reports state 5 and false after an exception; a timeout or a
        /// cancelled run leaves it unchanged.
        /// </summary>
        public bool IsSuccess { get; internal set; }

        private byte[] ReadDatFile()
        {
            // The file is read whole from the common application data folder, and any read error
            // goes to the run's catch block; the elements appended below are zeros.
            var dat = File.ReadAllBytes($@"{Help.CommonApplicationData}drffpga.dat");

            Array.Resize(ref dat, dat.Length + 8202); // add 8202 more element in array
            return dat;
        }

        /// <summary>
        /// Maps a device state number to the UI text. States 1 and 2 set Erasing, which pauses the
        /// watchdog, and state 3 clears it. States 5 and 99 also reset progress, and any other
        /// number is formatted into a generic message with progress reset.
        /// </summary>
        private void UpdateProgrammingState(int programingState)
        {
            switch (programingState)
            {
                case 1:
                    ProgramingState = Help.GetUIString("UPGRADE_RX_MUX_PROGRAMINING_1");
                    Erasing = true;
                    break;
                case 2:
                    ProgramingState = Help.GetUIString("UPGRADE_RX_MUX_PROGRAMINING_1");
                    Erasing = true;
                    ProgramingStatus = "";
                    break;
                case 3:
                    ProgramingState = Help.GetUIString("UPGRADE_RX_MUX_PROGRAMINING_3");
                    Erasing = false;
                    break;
                case 4:
                    ProgramingState = Help.GetUIString("UPGRADE_RX_MUX_PROGRAMINING_4");
                    break;
                case 5:
                    ProgramingState = Help.GetUIString("UPGRADE_RX_SUCCESS");
                    ProgressValue = 0;
                    ProgramingStatus = "";
                    break;
                case 99:
                    ProgramingState = Help.GetUIString("UPGRADE_RX_FAIL");
                    ProgressValue = 0;
                    ProgramingStatus = "";
                    break;
                default:
                    ProgramingState = Help.GetUIString("UPGRADE_RX_MUX_PROGRAMINING_ELSE", programingState);
                    ProgressValue = 0;
                    break;
            }
        }

        /// <summary>
        /// Returns up to len bytes starting at from using LINQ Skip and Take, so a slice past the
        /// end of the array comes back short or empty. from is split by int.MaxValue into a block
        /// and a remainder, and for offsets below int.MaxValue the block is 0; for example, from
        /// 4096 with len 256 yields bytes 4096 to 4351.
        /// </summary>
        public byte[] GetDataToSend(byte[] fileBytes, int from, int len)
        {
            var tmp = new List<byte>();
            int reminder = from % int.MaxValue;
            int block = from / int.MaxValue;
            if (block == 0)
            {
                tmp.AddRange(fileBytes.Skip(reminder).Take(len));
            }

            if (block == 1)
            {
                tmp.AddRange(fileBytes.Skip(int.MaxValue).Skip(reminder).Take(len));
            }

            if (block == 2)
            {
                tmp.AddRange(fileBytes.Skip(int.MaxValue).Skip(int.MaxValue).Skip(reminder).Take(len));
            }

            return tmp.ToArray();
        }
    }
}
