/*
 * Uploads a firmware image to a transmitter over an existing managed connection from a WPF view
 * model. The command reads one of two image files and sends a start command. It then repeatedly
 * waits for a device frame, shows its state and answers data requests with slices of the file.
 * Each request's reply is built in one pass and sent at the start of the next, just before waiting
 * for the following frame. Errors show a dialog and close the window; otherwise the same command
 * closes the window after the run.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using LorneDex.WS800.Common.MVVM;
using LorneDex.WS800.GUI.Utilities;
using LorneDex.WS800.GUI.View.Help;
using LorneDex.WS800.Model.Command;
using LorneDex.WS800.Repository.Command.Extension;
using LorneDex.WS800.Repository.Connection;
using log4net;

namespace LorneDex.WS800.GUI.ViewModel.UpdateWizard.UpgradeFirmware
{
    public class UpgradeTXFlashVM : ViewModelBase
    {
        /// <summary>
        /// Image file names under the common application data folder; the constructor's compressed
        /// flag picks one.
        /// </summary>
        private const string COMPRESSED = "txC.dat";
        private const string UN_COMPRESSED = "tx.dat";

        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private string _commandName = Help.GetUIString("COMMON_START");

        private string _programingState = Help.GetUIString("UPGRADE_TX_RF_PROGRAMINING_INIT");

        private string _programingStatus = "";

        /// <summary>
        /// Starts true and is false while a run is active, which is also when closing the window
        /// asks for confirmation.
        /// </summary>
        private bool _programable = true;

        private int _progressMax = 100;

        private int _progressValue;

        private bool _erasing;

        private readonly Window _currentWindow;
        private readonly bool _compressed;

        public string CommandName
        {
            set
            {
                _commandName = value;
                OnPropertyChanged("CommandName");
            }
            get { return _commandName; }
        }

        public string ProgramingState
        {
            set
            {
                _programingState = value;
                OnPropertyChanged("ProgramingState");
            }
            get { return _programingState; }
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

        public string ProgramingStatus
        {
            set
            {
                _programingStatus = value;
                OnPropertyChanged("ProgramingStatus");
            }
            get { return _programingStatus; }
        }

        public bool Programable
        {
            set { _programable = value; OnPropertyChanged("Programable"); }
            get { return _programable; }
        }

        public bool Erasing
        {
            set
            {
                _erasing = value;
                OnPropertyChanged("Erasing");
            }
            get { return _erasing; }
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

        /// <summary>
        /// Only stores its arguments; the closing prompt is attached by WindowLoaded.
        /// </summary>
        public UpgradeTXFlashVM(Window window, bool compressed)
        {
            _currentWindow = window;
            _compressed = compressed;
        }

        public ICommand WindowLoaded
        {
            get
            {
                return new RelayCommand(delegate (object p)
                {
                    // The prompt appears only while Programable is false, and confirming cancels
                    // the run's token and lets the window close. Each execution of this command
                    // adds another handler.
                    _currentWindow.Closing += delegate(object s, CancelEventArgs e)
                    {
                        if (Programable) return;
                        if (
                            MessageDialog.ShowWarning("COMMON_WARNING","UPGRADE_TX_RF_WARNING", _currentWindow,
                                MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                        {
                            cancellation?.Cancel();
                            e.Cancel = false;
                        }
                        else
                        {
                            e.Cancel = true;
                        }
                    };
                });
            }
        }

        public ICommand ProgramingCommand
        {
            get
            {
                // The caption switches to close as soon as the run starts; once _done is set, the
                // next press closes the window.
                return new RelayCommand(async delegate (object p)
                {
                    if (_done)
                    {
                        _currentWindow.Close();
                        return;
                    }
                    Programable = false;
                    CommandName = Help.GetUIString("COMMON_CLOSE");
                    // A new source is created for each run; the field is declared further down
                    // next to _done.
                    cancellation = new CancellationTokenSource();
                    try
                    {
                        await Task.Run(() =>
                        {
                            try
                            {
                                uint from = 0;
                                var dat = ReadDatFile(_compressed);

                                ProgressMax = dat.Length;

                                var prepareCmd = new Model.Command.Command { Id = TXCommandType.FlashTRX };
                                var sendData = new Model.Command.Command { Id = TXCommandType.FlashData };
                                // Reuses the connection registered under UpdateTXVM.TXPort rather
                                // than opening a new one.
                                var conn = ConnectionManager.Instance.Get(UpdateTXVM.TXPort);

                                conn.Write(prepareCmd.Build());
                                byte[] dataToSend = null;
                                while (!cancellation.IsCancellationRequested)
                                {
                                    // The reply prepared at the end of the previous pass is sent
                                    // here, so each data request is answered just before waiting
                                    // for the next frame; the first pass sends nothing after the
                                    // start command.
                                    if (dataToSend != null)
                                    {
                                        conn.Write(sendData.Build());
                                    }

                                    // The buffer and state are fresh for every frame.
                                    var bytes = new List<byte>();
                                    var programingState = 0;
                                    var head = 1;

                                    while (!cancellation.IsCancellationRequested)
                                    {
                                        var result = conn.Receive();
                                        if (result != null)
                                        {
                                            bytes.AddRange(result);
                                        }
                                        // A frame is parsed once the last byte received is 254.
                                        // Two layouts are accepted: command at byte 1 and state at
                                        // byte 2 (head 1), or command at byte 3 and state at byte
                                        // 4 (head 3); any other buffer is discarded.
                                        if (bytes.Count == 0 || bytes.Last() != 254) continue;
                                        if (bytes.Count > 2 && bytes[1] == TXCommandType.FlashTRX.GetValue())
                                        {
                                            Console.WriteLine("case 1");
                                            programingState = bytes[2];
                                            // States 1, 3 and 4 also carry an offset and a length,
                                            // so they need head + 7 bytes: 8 for head 1 and 10 for
                                            // head 3.
                                            if ((programingState == 1 || programingState == 3 || programingState == 4) && bytes.Count < head + 7) continue;
                                            break;
                                        }
                                        else if (bytes.Count > 4 && bytes[3] == TXCommandType.FlashTRX.GetValue())
                                        {
                                            Console.WriteLine("case 3");
                                            head = 3;
                                            programingState = bytes[4];
                                            if ((programingState == 1 || programingState == 3 || programingState == 4) && bytes.Count < head + 7) continue;
                                            break;
                                        }
                                        bytes.Clear();
                                    }

                                    // If the run is cancelled while waiting, the last parsed
                                    // state, or 0 when none was parsed, is shown and the outer
                                    // loop then ends.
                                    UpdateProgrammingState(programingState);
                                    if (programingState == 5)
                                    {
                                        Console.WriteLine("done");
                                        break;
                                    }
                                    // States other than 1, 3, 4 and 5 clear the pending reply and
                                    // wait for the next frame without sending anything.
                                    if (!(programingState == 1 || programingState == 3 || programingState == 4))
                                    {
                                        dataToSend = null;
                                        ProgramingStatus = "";
                                        continue;
                                    }
                                    Console.WriteLine("programingState " + programingState);
                                    // The offset is big-endian in the four bytes after the state and the
                                    // length is the single byte after it, so one request asks for at most 255 bytes.
                                    from = (uint)(bytes[head + 2] * Math.Pow(2, 24) + bytes[head + 3] * Math.Pow(2, 16) + bytes[head + 4] * Math.Pow(2, 8) + bytes[head + 5]);
                                    var len = bytes[head + 6];

                                    // For example, with head 3, bytes 00 00 02 00 at positions 5
                                    // to 8 and 0x80 at position 9 request 128 bytes from offset
                                    // 512; the slice is only stored here and goes out at the top
                                    // of the next pass.
                                    dataToSend = GetDataToSend(dat, from, len);
                                    ProgressValue = (int)from;
                                    ProgramingStatus = string.Format("{0}/{1} bytes", ProgressValue, ProgressMax);
                                    sendData.Body = dataToSend;
                                }
                            }
                            catch (Exception e)
                            {
                                // A ConnectionException marks the port as disconnected for
                                // UpdateTXVM. Any exception then removes that connection, is
                                // logged and is rethrown to the awaiting handler.
                                switch (e)
                                {
                                    case ConnectionException _:
                                        UpdateTXVM.TXPortDisconnected = true;
                                        break;
                                }
                                ConnectionManager.Instance.Remove(UpdateTXVM.TXPort);
                                logger.Error(e);
                                throw e;
                            }
                            finally
                            {
                                // Programable returns to true, which stops the closing prompt, and
                                // _done turns the command into a close button.
                                Programable = true;
                                _done = true;
                            }
                        });
                    }
                    catch (Exception e)
                    {
                        // Errors end with a dialog showing the message, after which the window
                        // closes.
                        MessageDialog.ShowError("COMMON_ERROR",
                            Help.GetUIString("UPDATE_TX_ERROR_CONNECTION", e.Message), _currentWindow);
                        _currentWindow.Close();
                    }
                });
            }
        }

        private bool _done = false;
        private CancellationTokenSource cancellation;

        /// <summary>
        /// Maps a device state to the UI text. State 2 sets Erasing and state 3 clears it. States 5
        /// and 99 reset progress, and any other number is formatted into a generic message with
        /// progress cleared.
        /// </summary>
        private void UpdateProgrammingState(int programingState)
        {
            switch (programingState)
            {
                case 1:
                    ProgramingState = Help.GetUIString("UPGRADE_TX_RF_PROGRAMINING_1");
                    break;
                case 2:
                    ProgramingState = Help.GetUIString("UPGRADE_TX_RF_PROGRAMINING_2");
                    Erasing = true;
                    break;
                case 3:
                    ProgramingState = Help.GetUIString("UPGRADE_TX_RF_PROGRAMINING_3");
                    Erasing = false;
                    break;
                case 4:
                    ProgramingState = Help.GetUIString("UPGRADE_TX_RF_PROGRAMINING_4");
                    break;
                case 5:
                    ProgramingState = Help.GetUIString("UPGRADE_TX_RF_PROGRAMINING_5");
                    ProgressValue = 0;
                    ProgramingStatus = "";
                    break;
                case 99:
                    ProgramingState = Help.GetUIString("UPGRADE_TX_RF_PROGRAMINING_99");
                    ProgressValue = 0;
                    ProgramingStatus = "";
                    break;
                default:
                    ProgramingState = Help.GetUIString("UPGRADE_TX_RF_PROGRAMINING_ELSE", programingState);
                    ProgressValue = 0;
                    ProgramingStatus = "";
                    break;
            }
        }

        /// <summary>
        /// Returns up to len bytes from offset from using Skip and Take, so requests reaching past
        /// the end of the file come back short; for example, from 1000 with len 255 on a 1100-byte
        /// file yields 100 bytes.
        /// </summary>
        public byte[] GetDataToSend(byte[] fileBytes, uint from, int len)
        {
            int reminder = (int)from % int.MaxValue;
            int block = (int)from / int.MaxValue;
            switch (block)
            {
                case 0:
                    return fileBytes.Skip(reminder).Take(len).ToArray();
                case 1:
                    return fileBytes.Skip(int.MaxValue).Skip(reminder).Take(len).ToArray();
                case 2:
                    return fileBytes.Skip(int.MaxValue).Skip(int.MaxValue).Skip(reminder).Take(len).ToArray();
                default:
                    return new byte[]{};
            }
        }

        /// <summary>
        /// Reads the whole image without padding; a missing file raises an exception that ends the
        /// run with the error dialog.
        /// </summary>
        private byte[] ReadDatFile(bool compressed)
        {
            return File.ReadAllBytes($@"{Help.CommonApplicationData}{(compressed ? COMPRESSED : UN_COMPRESSED)}");
        }

        
    }
}
