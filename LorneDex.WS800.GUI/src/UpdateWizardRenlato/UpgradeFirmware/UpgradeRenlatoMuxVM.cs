/*
 * A WPF view model for a window that uploads a data file to a device over a serial COM port and
 * shows its progress. WindowLoaded finds the port, and the ProgramingCommand button starts a
 * background task that sends a start command and then answers the device's frames until it reports
 * state 5, cancels, times out or fails. The device drives the transfer: each frame names a command
 * id, a state and an offset, and the task replies with that slice of the padded file. Progress,
 * state text and button text are bindable properties set from the task. The task sets _done on
 * every exit, so the same button then closes the window.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Reflection;
using System.Runtime.Versioning;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using LorneDex.WS800.Common.MVVM;
using LorneDex.WS800.GUI.Utilities;
using LorneDex.WS800.GUI.View.Help;
using LorneDex.WS800.GUI.ViewModel.UpdateWizard;
using LorneDex.WS800.Model;
using LorneDex.WS800.Model.Command;
using LorneDex.WS800.Model.SystemStatus;
using LorneDex.WS800.Repository.Command.Extension;
using LorneDex.WS800.Repository.Connection;
using LorneDex.WS800.Repository.Threading;
using log4net;

namespace LorneDex.WS800.GUI.ViewModel.UpdateWizardRenlato.UpgradeFirmware
{
    public class UpgradeRenlatoMuxVM : ViewModelBase
    {
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Button text: the start label until a run ends, then either the next label or the close
        /// label.
        /// </summary>
        private string _commandName = Help.GetUIString("UPGRADE_FIRMWARE_START");
        private string _waitingStatus;

        public string WaitingStatus
        {
            get => _waitingStatus;
            set
            {
                _waitingStatus = value;
                OnPropertyChanged("WaitingStatus");
            }
        }

        public string CommandName
        {
            get => _commandName;
            set
            {
                _commandName = value;
                OnPropertyChanged("CommandName");
            }
        }

        private string _programingStatus;

        public string ProgramingStatus
        {
            get => _programingStatus;
            set
            {
                _programingStatus = value;
                OnPropertyChanged("ProgramingStatus");
            }
        }

        private bool _inProgress;

        public bool InProgress
        {
            get => _inProgress;
            set
            {
                _inProgress = value;
                OnPropertyChanged("InProgress");
            }
        }

        private int _progressMax = 100;

        public int ProgressMax
        {
            get => _progressMax;
            set
            {
                _progressMax = value;
                OnPropertyChanged("ProgressMax");
            }
        }

        private bool _programable;

        public bool Programable
        {
            get => _programable;
            set
            {
                _programable = value;
                OnPropertyChanged("Programable");
            }
        }

        private int _progressValue;

        public int ProgressValue
        {
            get => _progressValue;
            set
            {
                _progressValue = value;
                OnPropertyChanged("ProgressValue");
            }
        }

        private string _programingState;

        public string ProgramingState
        {
            get => _programingState;
            set
            {
                _programingState = value;
                OnPropertyChanged("ProgramingState");
            }
        }

        private bool _erasing;

        public bool Erasing
        {
            get => _erasing;
            set
            {
                _erasing = value;
                OnPropertyChanged("Erasing");
            }
        }

        private readonly Window _currentWindow;
        /// <summary>
        /// Created anew for each run; the Closing handler cancels it, and the transfer loop checks
        /// it at the top of each pass.
        /// </summary>
        private CancellationTokenSource _cancelToken;
        /// <summary>
        /// Set in the task's finally block on every exit, including the timeout return, so the next
        /// button press closes the window instead of starting another run.
        /// </summary>
        private bool _done;
        /// <summary>
        /// Filled by WindowLoaded and used by ProgramingCommand to open the connection; null means
        /// the USB device was not found.
        /// </summary>
        private string _port;

        public UpgradeRenlatoMuxVM(Window current, string port)
        {
            _currentWindow = current;
            // Closing is only questioned while a transfer runs. OK cancels the token and lets the
            // window close without waiting for the task; Cancel keeps the window open.
            _currentWindow.Closing += (s, e) =>
            {
                if (InProgress == false) return;
                if (MessageDialog.ShowWarning("COMMON_WARNING", "UPGRADE_RX_MUX_WARNING", _currentWindow,
                        MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                {
                    _cancelToken?.Cancel();
                    e.Cancel = false;
                }
                else
                {
                    e.Cancel = true;
                }
            };
        }

        /// <summary>
        /// Builds a new RelayCommand on each get. The port is looked up under a fixed USB registry
        /// path; if none is found the error is shown over the owner window and this window closes,
        /// which the Closing handler allows because InProgress is still false.
        /// </summary>
        public ICommand WindowLoaded => new RelayCommand(p =>
        {
            Programable = true;
            _port = UpgradeHubVM.FindCOMPort(@"SYSTEM\CurrentControlSet\Enum\USB\VID_10C4&PID_EA70&MI_00");
            if (_port == null)
            {
                MessageDialog.ShowError("COMMON_ERROR", "DEVICE_NOT_FOUND", _currentWindow.Owner);
                _currentWindow.Close();
            }
        });

        public ICommand ProgramingCommand => new RelayCommand(p =>
        {
            if (_done)
            {
                _currentWindow.Close();
            }
            else
            {
                _cancelToken = new CancellationTokenSource();
                Task.Run(() =>
                {
                    try
                    {
                        InProgress = true;

                        // The shared read, write and synchronize threads are stopped before this
                        // task opens its own connection to the port.
                        BackgroundReadThread.Instance.Stop();
                        BackgroundWriteThread.Instance.Stop();
                        RenlatoSynchronizeThread.Instance.Stop();

                        Programable = false;
                        // ProgressMax is the padded length, so progress text counts the trailing
                        // zero bytes too.
                        var fileBytes = ReadDatFile();
                        ProgressMax = fileBytes.Length;
                        var startFlashingCommand = new Command
                            {Id = CommandType.FlashFpga};

                        var flashFpgaCommand = new Command
                            {Id = CommandType.FlashData};

                        var flashChunkCommand = new Command
                            {Id = CommandType.GetFlashBlock};

                        var sendChecksumCommand = new Command
                            {Id = CommandType.SendCs};

                        // The cast throws if the manager returns another connection type; the
                        // catch below handles that like any other failure.
                        var connection =
                            (RSConnection)ConnectionManager.Instance.CreateConnection(_port, ConnectionType.Com,
                                ReceiverMode.Undefined);

                        connection.Write(startFlashingCommand.Build(), true);
                        // tempBuffer collects bytes until a whole frame arrives; state is the
                        // stage tracked from GetFlashBlock offsets; watchDog counts one-second
                        // checks without progress; lastValue is ProgressValue at the last check.
                        var tempBuffer = new List<byte>();
                        var pos = 0;
                        long checkSum = 0;
                        var state = 0;
                        var watchDog = 0;
                        var lastValue=0;
                        var time = DateTime.Now;
                        while (!_cancelToken.IsCancellationRequested)
                        {
                            // Roughly once a second ProgressValue is compared with the last seen
                            // value. Progress means the requested offset changed, so a device that
                            // keeps asking for the same offset still counts toward the timeout.
                            // After 21 unchanged checks the run ends with the timeout text; the
                            // return skips the next-label line below but the finally block still
                            // runs.
                            if (DateTime.Now - time > TimeSpan.FromSeconds(1))
                            {
                                if (lastValue==ProgressValue)
                                {

                                    logger.Debug("watchDog "+watchDog);
                                    watchDog++;
                                }
                                else
                                {
                                    logger.Debug("RESET "+watchDog);
                                    watchDog = 0;
                                    lastValue = ProgressValue;
                                }

                                if (watchDog>20)
                                {
                                    logger.Debug("timeout at state: "+state);
                                    ProgramingState = Help.GetUIString("UPGRADE_RX_MUX_TIMEOUT");
                                    CommandName = Help.GetUIString("COMMON_CLOSE");
                                    ProgramingStatus = "";
                                    Erasing = false;
                                    return;
                                }
                                time = DateTime.Now;
                            }
                            var receiveBytes = connection.Receive();
                            // No data yet and nothing buffered: poll again, which also gives the watchdog its turn.
                            if (receiveBytes == null && tempBuffer.Count == 0)
                                continue;
                            if (receiveBytes != null)
                            {
                                logger.Debug("GOT DATA");
                                tempBuffer.AddRange(receiveBytes);
                            }

                            // A frame is complete once at least 6 bytes are buffered and the last
                            // one is 0xFE. Byte 3 holds the command id and byte 4 the state.
                            if (tempBuffer.Count < 6 || tempBuffer.Last() != 0xFE)
                                continue;

                            var programingState = 0;
                            if (tempBuffer[3] == CommandType.FlashFpga.GetValue())
                            {
                                programingState = tempBuffer[4];
                                // States 1, 3 and 4 carry a 14-byte frame with offset and length,
                                // so the code waits for more bytes before acting on them.
                                if ((programingState == 1 || programingState == 3 || programingState == 4) && tempBuffer.Count < 14) continue;
                                UpdateProgrammingState(programingState);
                                // State 5 is the only path that sets IsSuccess to true.
                                if (programingState == 5)
                                {
                                    IsSuccess = true;
                                    CommandName = Help.GetUIString("UPGRADE_RX_MUX_NEXT");
                                    break;
                                }

                                if (programingState == 1 || programingState == 3 || programingState == 4)
                                {
                                    // Offset and length are 4-byte big-endian values at bytes 5-8
                                    // and 9-12. For example, bytes 00 01 02 00 give an offset of
                                    // 65536 + 512 = 66048.
                                    pos = (int)(tempBuffer[5] * Math.Pow(2, 24) + tempBuffer[6] * Math.Pow(2, 16) +
                                                tempBuffer[7] * Math.Pow(2, 8) + tempBuffer[8]);


                                    var len = (int)(tempBuffer[9] * Math.Pow(2, 24) + tempBuffer[10] * Math.Pow(2, 16) +
                                                tempBuffer[11] * Math.Pow(2, 8) + tempBuffer[12]);

                                    // len + 1 bytes are sent from pos, so a length of 255 sends
                                    // 256 bytes. Near the end of the padded file fewer bytes come
                                    // back.
                                    var sendData = GetDataToSend(fileBytes, pos, len+1);
                                    ProgressValue = pos;
                                    ProgramingStatus = $"{ProgressValue}/{ProgressMax} Bytes";

                                    flashFpgaCommand.Body = sendData;
                                    connection.Write(flashFpgaCommand.Build(), false);
                                    // Only the consumed 14 bytes are dropped; any bytes after them
                                    // stay buffered for the next frame.
                                    tempBuffer.RemoveRange(0, 14);
                                }
                                else
                                {
                                    // Other states arrive as 6-byte frames. State 2 resets the
                                    // offset and keeps the loop going; any other state here ends
                                    // the loop without setting IsSuccess.
                                    ProgramingStatus = "";
                                    tempBuffer.RemoveRange(0, 6);
                                    if (programingState == 2 || programingState == 5)
                                        pos = 0;
                                    else
                                        break;
                                }
                            }
                            else if (tempBuffer[3] == CommandType.GetFlashBlock.GetValue())
                            {
                                // A GetFlashBlock frame needs 9 bytes and carries a 3-byte
                                // big-endian offset at bytes 5-7. For example, 00 01 00 gives 256.
                                if (tempBuffer.Count < 9) continue;
                                pos = (int)(tempBuffer[5] * Math.Pow(2, 16) + tempBuffer[6] * Math.Pow(2, 8) +
                                            tempBuffer[7]);

                                    // The stage moves from 0 to 3 on the first offset above 23,
                                    // then from 3 to 4 once a later offset drops below 500. The
                                    // FlashReceiver branch resets it to 0.
                                    if(pos>23 && state==0)
                                    {
                                        state = 3;
                                    }
                                    else if(pos<500 && state==3)
                                    {
                                        state = 4;
                                    }
                               

                                if (state > 0)
                                {
                                    UpdateProgrammingState(state);
                                    if (state == 5)
                                        break;
                                }


                                // Each request is answered with 148 chunks of 55 bytes, 8140 bytes
                                // in all. Starting at offset 0, chunks go out at 0, 55, ..., 8085,
                                // and pos ends at 8140.
                                for (var i = 0; i < 148; i++)
                                {
                                    var sendData = FirmwareUtils.GetDataToSendSecond(fileBytes, pos, 55);
                                    // The checksum is added before the offset is written into
                                    // bytes 0-2 of the same array.
                                    checkSum += FirmwareUtils.UpdateCheckSum(sendData);

                                    sendData[0] = (byte)(pos >> 16 & 0xFF);
                                    sendData[1] = (byte)(pos >> 8 & 0xFF);
                                    sendData[2] = (byte)(pos & 0xFF);
                                   
                                    flashChunkCommand.Body = sendData;
                                    logger.Debug($"Sent FlashChunk from {pos} to {pos+55}");
                                    pos += 55;
                                    ProgressValue = pos;
                                    ProgramingStatus = $"{pos}/{ProgressMax} bytes";
                                    connection.Write(flashChunkCommand.Build(), true);
                                   
                                }

                                // Only the low 24 bits of the batch checksum are sent, big-endian.
                                // For example, 0x012345 is sent as 01 23 45. The sum is then
                                // reset, so each checksum covers one batch of 148 chunks.
                                sendChecksumCommand.Body = new[]
                                    {(byte) (checkSum >> 16 & 0xFF), (byte) (checkSum >> 8 & 0xFF), (byte) (checkSum & 0xFF)};
                                FirmwareUtils.Wait(10);
                                connection.Write(sendChecksumCommand.Build(), true);
                                checkSum = 0;
                                tempBuffer.RemoveRange(0, 9);
                            }
                            else if (tempBuffer[3] == CommandType.FlashReceiver.GetValue())
                            {
                                // FlashReceiver frames use the same layout as FlashFpga frames,
                                // but the reply is built by FirmwareUtils.GetDataToSendFirst.
                                int len = 0;
                                programingState = tempBuffer[4];
                                if ((programingState == 1 || programingState == 3 || programingState == 4) && tempBuffer.Count < 14) continue;
                                if (programingState == 0)
                                    state = 0;
                                UpdateProgrammingState(programingState);
                                if (programingState == 5)
                                    break;

                                if (programingState == 1 || programingState == 3 || programingState == 4)
                                {
                                    pos = (int)(tempBuffer[5] * Math.Pow(2, 24) + tempBuffer[6] * Math.Pow(2, 16) +
                                                tempBuffer[7] * Math.Pow(2, 8) + tempBuffer[8]);

                                    len = (int)(tempBuffer[9] * Math.Pow(2, 24) + tempBuffer[10] * Math.Pow(2, 16) +
                                                tempBuffer[11] * Math.Pow(2, 8) + tempBuffer[12]);
                                    
                                    // A length above 1000 is replaced by 25, so 26 bytes are sent.
                                    if (len > 1000)
                                        len = 25;

                                    flashFpgaCommand.Body = FirmwareUtils.GetDataToSendFirst(fileBytes, pos, len+1);

                                    // A failed write throws, which ends the run through the catch
                                    // block with IsSuccess false.
                                    if (!connection.Write(flashFpgaCommand.Build(), false))
                                    {
                                        throw new ConnectionException("Write timeout to " + _port + " ");
                                    }

                                    ProgressValue = pos;
                                    tempBuffer.RemoveRange(0, 14);
                                }
                                else
                                {
                                    tempBuffer.RemoveRange(0, 6);
                                    if (programingState == 2 || programingState == 5)
                                        pos = 0;
                                    else
                                        break;
                                }
                            }
                            else
                            {
                                // A frame with an unknown command id is dropped together with
                                // everything else buffered.
                                tempBuffer.Clear();
                            }
                        }

                        // Reached after a break or a cancellation, whether or not state 5 was
                        // seen; the timeout return and exceptions skip it.
                        CommandName = Help.GetUIString("UPGRADE_RX_MUX_NEXT");
                    }
                    catch (Exception ex)
                    {
                        // On failure every managed connection is removed, the error is logged, and
                        // the button becomes a close button.
                        ConnectionManager.Instance.RemoveAll();
                        logger.Error(ex);
                        IsSuccess = false;
                        CommandName = Help.GetUIString("COMMON_CLOSE");
                    }
                    finally
                    {
                        InProgress = false;
                        Programable = true;
                        _done = true;
                    }
                });
            }
        });

        /// <summary>
        /// Set true only when a FlashFpga frame reports state 5, and false when the run throws.
        /// </summary>
        public bool IsSuccess { get; internal set; }

        private byte[] ReadDatFile()
        {
            // The file name is appended straight onto the common application data path. A missing
            // file throws into the task's catch block.
            var bytes = File.ReadAllBytes(Help.CommonApplicationData + "dayfpga.dat");
            // Adds 8202 zero bytes after the file contents, so requests past the real end still
            // get data.
            Array.Resize(ref bytes, bytes.Length + 8202);
            return bytes;
        }


        /// <summary>
        /// Maps a device state to UI text. States 1 and 2 share a label and turn Erasing on, and 2
        /// also clears the byte count. State 3 turns Erasing off; 4 leaves it unchanged. States 5,
        /// 99 and unknown values reset ProgressValue to 0, which the watchdog counts as progress if
        /// it was not already 0.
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
                    ProgramingState = Help.GetUIString("UPGRADE_RX_MUX_PROGRAMINING_5");
                    ProgressValue = 0;
                    ProgramingStatus = "";
                    break;
                case 99:
                    ProgramingState = Help.GetUIString("UPGRADE_RX_MUX_PROGRAMINING_99");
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
        /// Splits from into a quotient and a remainder of Int32.MaxValue to pick a branch. For any
        /// offset from 0 up to Int32.MaxValue - 1 only the first branch runs, taking up to len
        /// bytes starting at from. With a 10-byte array, from 8 and len 5 give 2 bytes. A negative
        /// len returns an empty array.
        /// </summary>
        public byte[] GetDataToSend(byte[] fileBytes, int from, int len)
        {
            var sendData = new List<byte>();
            var pos = from % Int32.MaxValue;
            var state = from / Int32.MaxValue;
            if (state == 0)
            {
                sendData.AddRange(fileBytes.Skip(pos).Take(len));
            }

            if (state == 1)
            {
                sendData.AddRange(fileBytes.Skip(Int32.MaxValue).Skip(pos).Take(len));
            }

            if (state == 2)
            {
                sendData.AddRange(fileBytes.Skip(Int32.MaxValue).Skip(Int32.MaxValue).Skip(pos).Take(len));
            }

            return sendData.ToArray();
        }
    }
}
