/*
 * Drives a window that rewrites the EEPROM of selected receiver cards over a COM port. When the
 * window loads, WindowLoaded clears open connections and reads card info from the receiver into
 * _rxInfo.RXCards. ProgramingCommand relies on that info: for each card it picks a .dat file,
 * patches the card's identity bytes into it, and streams it in 32-byte chunks, sending each chunk
 * only after the receiver replies with a ready frame. Programable is false while either step runs,
 * and the window's Closing handler then asks before cancelling the shared CancellationTokenSource.
 * After a run, the same command closes the window.
 */
using LorneDex.WS800.Common.Utilities;
using LorneDex.WS800.GUI.Utilities;
using LorneDex.WS800.GUI.View.Help;
using LorneDex.WS800.Model.Command;
using LorneDex.WS800.Model.ModelVO;
using LorneDex.WS800.Model.Slot;
using LorneDex.WS800.Repository.Command;
using LorneDex.WS800.Repository.Command.Adapter;
using LorneDex.WS800.Repository.Command.Extension;
using LorneDex.WS800.Repository.Connection;
using LorneDex.WS800.Repository.Threading;
using CommonServiceLocator;
using log4net;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using LorneDex.WS800.Model.SystemStatus;
using Help = LorneDex.WS800.GUI.Utilities.Help;
using LorneDex.WS800.GUI.View.UpdateWizard.UpgradeFirmware;
using LorneDex.WS800.Model;
using LorneDex.WS800.Model.Connection;
using System.Windows;
using System.Windows.Threading;

namespace LorneDex.WS800.GUI.ViewModel.UpdateWizard.UpgradeFirmware
{
    public class UpgradeRXEEVM : Common.MVVM.ViewModelBase
    {
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Number of bytes written to each card: the loop stops once the address reaches it, giving
        /// 8192 / 32 = 256 chunks per card, and it is also the progress bar maximum.
        /// </summary>
        private const int TX_EEPROM_SIZE = 8192;
        /// <summary>
        /// Last byte of every receiver frame; the receive loop treats a buffer ending in it as a
        /// complete reply.
        /// </summary>
        private const byte EndChar = 254;

        /// <summary>
        /// File names picked by GetEEUpdateFile and appended to Help.CommonApplicationData; the
        /// *_PCC00 names hold the same text as RX_EE1 and RX_EE2, so those two branches load the
        /// same files.
        /// </summary>
        private const string RX_EE1 = "rxee.dat";
        private const string RX_EE2 = "rxee2.dat";
        private const string RX_EE1_PCC00 = "rxee.dat";
        private const string RX_EE2_PCC00 = "rxee2.dat";
        private const string RX_EE25 = "rxee25.dat";
        private const string RX_EE15 = "rxee15.dat";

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
        /// False while card info is loading or a programming run is under way; while false, closing
        /// the window asks for confirmation. If loading fails it stays false.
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

        public int ProgressMax
        {
            get { return _progressMax; }
            set
            {
                _progressMax = value;
                OnPropertyChanged("ProgressMax");
            }
        }

        /// <summary>
        /// Button caption; it is replaced by the close text when a run ends, and from then on the
        /// same command closes the window.
        /// </summary>
        string _commandName = Help.GetUIString("UPGRADE_TX_EEPROM_COMMAND");
        string _programingState;
        int _progressValue;
        string _programingStatus = "";
        bool _programable = true;
        int _progressMax = 100;
        readonly Window _currentWindow;
        private readonly Command readTXInfo = new Command { Id = TXCommandType.ReadAll };

        /// <summary>
        /// Replaced at load and at each programming start; the Closing handler cancels whichever
        /// one is current, and both transfer loops check it.
        /// </summary>
        private CancellationTokenSource _cancellation;
        /// <summary>
        /// Set in the finally block after any run, successful or not, so the next press of the
        /// programming command closes the window instead of programming again.
        /// </summary>
        private bool _done;
        /// <summary>
        /// 1-based slot numbers of the cards to program; every command and every RXCards lookup
        /// uses slot - 1.
        /// </summary>
        readonly List<int> _cards;
        readonly Receiver _rxInfo;
        readonly string _port;

        public UpgradeRXEEVM(Window current, List<int> cards, Receiver rxInfo, string port)
        {
            _currentWindow = current;
            _rxInfo = rxInfo;
            _cards = cards;
            _port = port;

            // Asks only while Programable is false: OK cancels the running work and lets the
            // window close, and Cancel keeps it open. When Programable is true the close goes
            // ahead without asking.
            _currentWindow.Closing += (s, e) =>
            {
                if (!Programable)
                {
                    if (MessageDialog.ShowWarning("COMMON_WARNING", "UPGRADE_RX_EEPROM_WARNING", _currentWindow, MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                    {
                        _cancellation?.Cancel();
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
                return new Common.MVVM.RelayCommand(async p =>
                {
                    _cancellation = new CancellationTokenSource();

                    try
                    {
                        Programable = false;
                        // Drops any open connections before querying the receiver over the COM
                        // port.
                        ConnectionManager.Instance.RemoveAll();

                        List<ReceiverCardVO> rxCards = new List<ReceiverCardVO>();
                        ProgramingState = Help.GetUIString("UPGRADE_TX_EEPROM_LOADING");
                        // Queries device 0 starting at slot 0 with a 1000 ms timeout; the reply
                        // converts to a list of receiver cards.
                        Command cards = await ThreadingUtils.ExecuteAsync(new Command { Id = CommandType.SendRxInfo, Device = 0, Slot = 0 }, _port, ConnectionType.Com, TimeSpan.FromMilliseconds(1000), _cancellation, null, 10);
                        rxCards.AddRange((List<ReceiverCardVO>)cards.ToModel());

                        // A receiver with 8 slots needs a second query starting at slot 4; its
                        // cards are appended after the first reply's cards, and later code indexes
                        // RXCards by slot - 1.
                        if (_rxInfo.Slots.Count == 8)
                        {
                            Command cards2 = await ThreadingUtils.ExecuteAsync(new Command { Id = CommandType.SendRxInfo, Device = 0, Slot = 4 }, _port, ConnectionType.Com, TimeSpan.FromMilliseconds(1000), _cancellation, null, 10);
                            rxCards.AddRange((List<ReceiverCardVO>)cards2.ToModel());
                        }
                        _rxInfo.RXCards = rxCards;
                        ProgramingState = Help.GetUIString("UPGRADE_TX_EEPROM_LOADED");

                        // Reached only when every query succeeds; on any exception Programable
                        // stays false, so closing the window still prompts.
                        Programable = true;
                    }
                    catch (Exception)
                    {
                        ProgramingState = Help.GetUIString("UPGRADE_TX_EEPROM_ERROR");
                    }
                });
            }
        }

        public ICommand ProgramingCommand
        {
            get
            {
                return new Common.MVVM.RelayCommand(p =>
                {
                    // After a finished run, pressing again only closes the window.
                    if (_done)
                    {
                        _currentWindow.Close();
                    }
                    else
                    {
                        _cancellation = new CancellationTokenSource();

                        // Runs the whole transfer off the UI thread; the command returns at once
                        // and progress arrives through the bound properties.
                        Task.Run(async () =>
                        {
                            try
                            {
                                BackgroundReadThread.Instance.Stop();
                                Programable = false;
                                foreach (int slot in _cards)
                                {
                                    ProgramingState = Help.GetUIString("UPGRADE_RX_EEPROM_PROGRAMING", slot);

                                    // Loads the selected file and patches this card's identity
                                    // bytes into it in place; a missing file, a bad line or a file
                                    // under 1262 bytes throws and ends the whole run in the catch
                                    // block.
                                    byte[] fileData = ReadDatFile(slot);
                                    UpdateDatFileData(fileData, slot);

                                    int address = 0;

                                    ProgressMax = TX_EEPROM_SIZE;


                                    IConnection conn = ConnectionManager.Instance.CreateConnection(_port, ConnectionType.Com, ReceiverMode.Undefined);
                                    Command cmdInit = new Command { Id = CommandType.RxEeInit, Slot = slot - 1 };   //LorneDex will send init command before programing
                                    Command cmdProgram = new Command { Id = CommandType.RxEeProg, Slot = slot - 1 };  //LorneDex will send Program commend after programing
                                    Command cmdProgramDone = new Command { Id = CommandType.RxEeDone };
                                    //LorneDex will send done command after programing successful

                                    if (!conn.Write(cmdInit.Build()))
                                        throw new ConnectionException($"Connection problem to {_port}");

                                    // Null marks the first pass, where no chunk is prepared yet,
                                    // so the program command is first written only after the first
                                    // ready frame.
                                    byte[] dataToSend = null;
                                    await Task.Delay(500);

                                    // Each pass writes the chunk prepared in the previous pass,
                                    // then waits for the next ready frame. Trace: pass 1 prepares
                                    // address 0 (address becomes 32), pass 2 writes it and
                                    // prepares 32, and so on; the pass that prepares 8160 leaves
                                    // address at 8192, so the next pass writes that last chunk and
                                    // then sends the done command.
                                    while (!_cancellation.IsCancellationRequested)
                                    {
                                        if (dataToSend != null)
                                        {
                                            if (!conn.Write(cmdProgram.Build()))
                                                throw new ConnectionException($"Connection problem {_port}");
                                        }

                                        List<byte> buffer = new List<byte>();

                                        // Checked after the write so the final chunk reaches the
                                        // card before the done command; a failed done write is
                                        // only logged.
                                        if (address >= TX_EEPROM_SIZE)
                                        {
                                            if (!conn.Write(cmdProgramDone.Build()))
                                            {
                                                logger.Error("Send EE DONE failed");
                                            }

                                            await Task.Delay(1000);
                                            break;
                                        }
                                        // The 10-second limit restarts for each chunk.
                                        DateTime beg = DateTime.Now;

                                        while (!_cancellation.IsCancellationRequested)
                                        {
                                            //if transfer time > 10 seconds 
                                            if (DateTime.Now - beg > TimeSpan.FromSeconds(10))
                                            {
                                                ProgramingState = Help.GetUIString("UPGRADE_TX_EEPROM_ERROR");
                                                // Returning from the task skips the remaining slots;
                                                // the finally block still runs, but IsSuccess keeps
                                                // its previous value.
                                                return;
                                            }

                                            // A null read adds nothing; the loop keeps polling
                                            // until a frame arrives, the work is cancelled or the
                                            // time limit passes.
                                            byte[] ret = conn.Receive();
                                            if (ret != null)
                                                buffer.AddRange(ret);


                                            // A reply may arrive in pieces, so bytes pile up until
                                            // the last one is EndChar (254). It counts as a ready
                                            // signal only when byte 3 carries the RxEeReady code
                                            // and byte 2 is 0. Any other frame is dropped and
                                            // the wait goes on until the 10-second limit.
                                            if (buffer.Count != 0 && buffer.Last() == EndChar
                                                && (buffer.Count < 4 || buffer[3] != CommandType.RxEeReady.GetValue() || buffer[2] != 0))
                                            {
                                                buffer.Clear();
                                                continue;
                                            }
                                            // Any buffer that still ends in EndChar here is a
                                            // ready frame; a buffer not yet ending in EndChar
                                            // fails both checks and keeps collecting bytes.
                                            if (buffer.Count != 0 && buffer.Last() == EndChar && buffer[3] == CommandType.RxEeReady.GetValue() && buffer[2] == 0)
                                            {
                                                dataToSend = GetDataToSend(fileData, address, 32);
                                                // Overwrites the two placeholder bytes with the
                                                // address, high byte first; for example, 8160 gives
                                                // 0x1F, 0xE0.
                                                dataToSend[0] = (byte)(address >> 8);
                                                dataToSend[1] = (byte)(address & 0xff);
                                                cmdProgram.Body = dataToSend;
                                                address += 32;

                                                ProgressValue = address;
                                                ProgramingStatus = $"{address}/{TX_EEPROM_SIZE} bytes";
                                                break;
                                            }

                                        };
                                    }
                                    dataToSend = null;
                                    // After a cancel both loops exit quietly; this throw turns
                                    // that into the error state in the catch block.
                                    _cancellation.Token.ThrowIfCancellationRequested();
                                }
                                ProgramingState = Help.GetUIString("UPGRADE_RX_EEPROM_COMPLETE");
                                _done = true;
                                // Set only when every slot has finished.
                                IsSuccess = true;
                            }
                            catch (Exception ex)
                            {
                                logger.Error(ex);
                                ProgramingState = Help.GetUIString("UPGRADE_TX_EEPROM_ERROR");
                                IsSuccess = false;
                            }
                            finally
                            {
                                _done = true;
                                CommandName = Help.GetUIString("COMMON_CLOSE");
                                Programable = true;
                            }
                        });
                    }
                });
            }
        }

        public bool IsSuccess { get; internal set; }

        /// <summary>
        /// Writes the card's own date code, model, serial and hour bytes over fixed offsets of
        /// fileData and returns the same array; the caller ignores the return value and relies on
        /// the in-place change. Needs at least 1262 bytes.
        /// </summary>
        byte[] UpdateDatFileData(byte[] fileData, int slot)
        {
            ReceiverCardVO rx = _rxInfo.RXCards[slot - 1];

            // Year goes in the high nibble and month in the low nibble: year 5, month 3 gives (5
            // << 4) + 3 = 83 (0x53). The byte cast keeps only the low 8 bits for years of 16 or
            // more.
            fileData[2] = (byte)((rx.DateCodeX.Year << 4) + rx.DateCodeX.Month);
            fileData[3] = (byte)rx.DateCodeX.Day;
            fileData[4] = rx.ModelX.Data;
            fileData[5] = rx.SerialNumberX.LS;
            fileData[6] = rx.SerialNumberX.MID;
            //Skip fileData[7]
            fileData[8] = rx.TotalHoursX.LS;
            fileData[9] = rx.TotalHoursX.MID;
            fileData[10] = rx.TotalHoursX.MSB;

            // Bytes 11-13 and 14-16 store the hour count plus 1 and plus 2, low byte first; for
            // example, 74565 + 1 = 74566 = 0x012346 gives 0x46, 0x23, 0x01.
            int totalHour = rx.TotalHoursX.TotalHours + 1;
            fileData[11] = (byte)(totalHour & 0xff);
            fileData[12] = (byte)((totalHour >> 8) & 0xff);
            fileData[13] = (byte)((totalHour >> 16) & 0xff);

            totalHour = rx.TotalHoursX.TotalHours + 2;
            fileData[14] = (byte)(totalHour & 0xff);
            fileData[15] = (byte)((totalHour >> 8) & 0xff);
            fileData[16] = (byte)((totalHour >> 16) & 0xff);
            fileData[1261] = AdapterUtils.VersionToByte(rx.PCCVersionX);  //Update PCC Version

            return fileData;
        }

        /// <summary>
        /// Each line of the file is one decimal byte value, so the line count equals the byte
        /// count; blank lines become 0, and a non-number or a value above 255 throws.
        /// </summary>
        byte[] ReadDatFile(int slot)
        {
            List<byte> bytes = new List<byte>();
            string file = GetEEUpdateFile(slot);
            string[] lines = System.IO.File.ReadAllLines(file);
            foreach (string line in lines)
            {
                byte b = byte.Parse(string.IsNullOrEmpty(line) ? "0" : line);
                bytes.Add(b);
            }
            return bytes.ToArray();
        }

        /// <summary>
        /// Example: firmware 1.6 with PCC version 2.0 on a non-conference receiver gives
        /// rxee25.dat, and firmware 1.5 or lower always gives rxee15.dat. A null PCCVersion throws
        /// on Equals. The path is a plain concatenation, so no separator is added.
        /// </summary>
        string GetEEUpdateFile(int slot)
        {
            string file;
            // Versions are compared as numbers when they parse, otherwise as strings.
            if (CompareVersion(_rxInfo.RXCards[slot - 1].FrFirmwareVersion, "1.5") > 0)  //Case CMTS1, TYPE1,TYPE2
            {
                string pccVersion = _rxInfo.RXCards[slot - 1].PCCVersion;
                if (pccVersion.Equals("0.0"))
                {
                    file = (_rxInfo.Band) ? RX_EE1_PCC00 : RX_EE2_PCC00;
                }
                else if (CompareVersion(pccVersion, "2.1") > 0)
                {
                    file = (_rxInfo.Band) ? RX_EE1 : RX_EE2;
                }
                else
                {
                    file = (_rxInfo.ChannelCount != ChannelMode.Conference) ? RX_EE25 : RX_EE1;
                }
            }
            else
            {
                file = RX_EE15;
            }

            return Help.CommonApplicationData + file;
        }

        /// <summary>
        /// Returns a negative, zero or positive value like CompareTo. A numeric compare needs both
        /// strings to parse as System.Version with at least major.minor: "1.10" against "1.5"
        /// compares 10 with 5 and is positive, while a text compare of the same strings is
        /// negative. If either fails to parse, for example "1", the strings are compared as text.
        /// </summary>
        private static int CompareVersion(string a, string b)
        {
            System.Version va, vb;
            if (System.Version.TryParse(a, out va) && System.Version.TryParse(b, out vb))
                return va.CompareTo(vb);
            return a.CompareTo(b);
        }

        /// <summary>
        /// Returns two placeholder address bytes followed by up to len bytes of fileBytes starting
        /// at from; for example, from 64 and len 32 yields 34 bytes holding file bytes 64 to 95.
        /// Near the end of a short file, fewer bytes follow.
        /// </summary>
        public byte[] GetDataToSend(byte[] fileBytes, int from, int len)
        {
            List<byte> bytes = new List<byte>() { 0x00, 0x00 }; //Address
            // For any from between 0 and Int32.MaxValue - 1, index is 0 and position equals from,
            // so only the first branch runs.
            int position = from % Int32.MaxValue;
            int index = from / Int32.MaxValue;

            if (index == 0)
            {
                bytes.AddRange(fileBytes.Skip(position).Take(len));
            }
            if (index == 1)
            {
                bytes.AddRange(fileBytes.Skip(Int32.MaxValue).Skip(position).Take(len));
            }
            if (index == 2)
            {
                bytes.AddRange(fileBytes.Skip(Int32.MaxValue).Skip(Int32.MaxValue).Skip(position).Take(len));
            }
            return bytes.ToArray();
        }
    }
}
