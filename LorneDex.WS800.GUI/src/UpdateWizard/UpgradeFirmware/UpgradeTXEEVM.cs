/*
 * Rewrites the EEPROM of a TX device over its COM port. On load it reopens the connection on
 * UpdateTXVM.TXPort and reads the device's info, which later picks the .dat image and patches
 * identity bytes into it. The programming command then, on a worker thread, sends an init command
 * and streams the 8192-byte image in 16-byte chunks, sending each chunk only after the device
 * replies ready. A CancellationTokenSource shared with the Closing handler stops the stream when
 * the user confirms closing mid-run, and _done turns the button into a plain close after any run.
 */
using LorneDex.WS800.Common.MVVM;
using LorneDex.WS800.GUI.Utilities;
using LorneDex.WS800.GUI.View.Help;
using LorneDex.WS800.Model.Command;
using LorneDex.WS800.Model.Connection;
using LorneDex.WS800.Model.SystemStatus;
using LorneDex.WS800.Model.TX;
using LorneDex.WS800.Repository.Command.Adapter;
using LorneDex.WS800.Repository.Command.Extension;
using LorneDex.WS800.Repository.Connection;
using LorneDex.WS800.Repository.Threading;
using log4net;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace LorneDex.WS800.GUI.ViewModel.UpdateWizard.UpgradeFirmware
{
    public class UpgradeTXEEVM : ViewModelBase
    {
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Four images, chosen by the TX Band flag and its Compressed flag; see ReadDatFile.
        /// </summary>
        private const string COMPRESSED = "txeeC.dat";
        private const string UN_COMPRESSED = "txee.dat";
        private const string COMPRESSED_2 = "txeeC2.dat";
        private const string UN_COMPRESSED_2 = "txee2.dat";

        private string _commandName = Help.GetUIString("UPGRADE_TX_EEPROM_COMMAND");
        public bool IsSuccess { get; private set; } = false;
        private string _programingState = Help.GetUIString("UPGRADE_TX_EEPROM_LOADING");
        private string _programingStatus = "";
        private bool _programable = true;
        private int _progressValue;
        private int _progressMax = 100;
        private readonly Window _currentWindow;
        /// <summary>
        /// Set by WindowLoaded; ReadDatFile, UpdateDatFileData and ProgramingCommand all read it,
        /// so programming relies on a successful load.
        /// </summary>
        private TxInfoModel _txInfo;
        private readonly Command readTXInfo = new Command { Id = TXCommandType.ReadAll };
        /// <summary>
        /// Created per programming run and null before the first one, which is why the Closing
        /// handler checks it before cancelling.
        /// </summary>
        private CancellationTokenSource _cancellation;
        private bool _done = false;

        public UpgradeTXEEVM(Window current)
        {
            _currentWindow = current;
            _currentWindow.Closing += (s, e) =>
            {
                // Programable is false both while loading and while programming, so the warning
                // covers both; when true the window closes with no prompt.
                if (Programable) return;
                if (MessageDialog.ShowWarning("COMMON_WARNING", "UPGRADE_TX_EEPROM_WARNING", _currentWindow, MessageBoxButton.OKCancel)
                    == MessageBoxResult.OK)
                {
                    if (_cancellation != null)
                    {
                        _cancellation.Cancel();
                    }
                    e.Cancel = false;
                }
                else
                {
                    e.Cancel = true;
                }
            };
        }

        public string CommandName
        {
            get { return _commandName; }
            set
            {
                _commandName = value;
                OnPropertyChanged(nameof(CommandName));
            }
        }

        public string ProgramingState
        {
            get { return _programingState; }
            set
            {
                _programingState = value;
                OnPropertyChanged(nameof(ProgramingState));
            }
        }
        public int ProgressValue
        {
            get { return _progressValue; }
            set
            {
                _progressValue = value;
                OnPropertyChanged(nameof(ProgressValue));
            }
        }

        public string ProgramingStatus
        {
            get { return _programingStatus; }
            set
            {
                _programingStatus = value;
                OnPropertyChanged(nameof(ProgramingStatus));
            }
        }

        public bool Programable
        {
            get { return _programable; }
            set
            {
                _programable = value;
                OnPropertyChanged(nameof(Programable));
            }
        }
        public int ProgressMax
        {
            get { return _progressMax; }
            set
            {
                _progressMax = value;
                OnPropertyChanged(nameof(ProgressMax));
            }
        }

        #region Commands

        public ICommand WindowLoaded => new RelayCommand(async p =>
        {
            try
            {
                // Drops every open connection and opens a fresh COM connection on the shared TX
                // port before reading the device info with a two-second timeout.
                Programable = false;
                ConnectionManager.Instance.RemoveAll();
                ConnectionManager.Instance.CreateNew(UpdateTXVM.TXPort, ConnectionType.Com);
                _txInfo = await CheckCurrentTXVersion();
                Programable = true;
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                // On any load failure the message is shown and _done is set, so the button can
                // only close the window.
                ProgramingState = Help.GetUIString("UPDATE_TX_ERROR_CONNECTION", ex.Message);
                Programable = true;
                CommandName = Help.GetUIString("COMMON_CLOSE");
                _done = true;
            }
        });

        public ICommand ProgramingCommand => new RelayCommand(async p => {

            if (_done)
            {
                _currentWindow.Close();
                return;
            }
            _cancellation = new CancellationTokenSource();
            await Task.Run(() =>
           {
               try
               {
                   Programable = false;
                   ProgramingState = Help.GetUIString("UPGRADE_TX_EEPROM_PROGRAMING");
                   var data = ReadDatFile(_txInfo.Compressed);
                   // 8192 matches the slot limit below, so ProgressValue reaches the maximum with
                   // the last chunk.
                   ProgressMax = 8192;
                   UpdateDatFileData(ref data);
                   int slot = 0;
                   byte[] firstMess = null;
                   var connection = ConnectionManager.Instance.Get(UpdateTXVM.TXPort);

                   var init = new Command { Id = TXCommandType.EEProgInit };
                   var command = new Command { Id = TXCommandType.EEProg };

                   // EEProgInit is written once; no chunk is sent until the device answers with a
                   // ready reply.
                   if (!connection.Write(init.Build(), true))
                   {
                       throw new ConnectionException("Connection problem to " + UpdateTXVM.TXPort);
                   }
           #region Programing TX EEPROM 
                   while (true)
                   {
                       if (_cancellation.IsCancellationRequested)
                       {
                           break;
                       }
                       // firstMess is null on the first pass, so nothing is sent until a ready
                       // reply has filled command with a chunk; each later pass sends the chunk
                       // prepared on the pass before.
                       if (firstMess != null)
                       {
                           var open2 = command.Build();
                           if (!connection.Write(open2, true))
                           {
                               throw new ConnectionException("Connection problem " + UpdateTXVM.TXPort);
                           }
                       }
                       var rs = new List<byte>();
                       // Slot reaches 8192 after 512 chunks of 16 bytes. The last chunk was sent
                       // at the top of this pass, so its reply is read once after a 500 ms pause,
                       // then a fixed three-byte frame is written and the run is marked
                       // successful.
                       if (slot >= 8192)
                       {
                           Thread.Sleep(500);
                           connection.Receive();
                           connection.Write(new byte[] { 0xFD, 0x06, 0xFE }, false);
                           IsSuccess = true;
                           break;
                       }
                       while (!_cancellation.IsCancellationRequested)
                       {
                           var bs = connection.Receive();
                           if (bs != null)
                           {
                               rs.AddRange(bs);
                           }
                           // A reply counts as complete once its last byte is 0xFE; index 1 holds
                           // the reply type and index 2 a status. Any complete reply other than
                           // TxEEReady with status 0 is dropped and reading goes on.
                           if (rs.Count > 0 && rs.Last() == 0xFE
                               && (rs[1] != TXCommandType.TxEEReady.GetValue() || rs[2] != 0))
                           {
                               rs.Clear();
                               continue;
                           }
                           if (rs.Count > 0 && rs.Last() == 0xFE
                               && rs[1] == TXCommandType.TxEEReady.GetValue()
                               && rs[2] == 0)
                           {
                               // Stores the next 16 bytes and their slot in command for the next
                               // pass and advances the counter; a ready reply at slot 32 prepares
                               // bytes 32 to 47 and shows "48/8192 bytes".
                               firstMess = GetDataToSend(data, slot, 16);
                               command.Body = firstMess;
                               command.Slot = slot;
                               slot += 16;
                               ProgressValue = slot;
                               ProgramingStatus = $"{slot}/{8192} bytes";
                               Thread.Sleep(3); 
                               break;
                           }
                       }
                   }
           #endregion Programing TX EEPROM
                   // Reached both after the final frame and after a cancellation break.
                   ProgramingState = Help.GetUIString("UPGRADE_TX_EEPROM_COMPLETE");
               }
               catch (Exception ex)
               {
                   // Only a ConnectionException sets the disconnected flag on UpdateTXVM; other
                   // errors are just logged and reported.
                   if (ex is ConnectionException)
                   {
                       UpdateTXVM.TXPortDisconnected = true;
                   }
                   logger.Error(ex);
                   ProgramingState = Help.GetUIString("UPGRADE_TX_EEPROM_ERROR");
               }
               finally
               {
                   // Runs after success, error and cancellation alike: the port is released and
                   // _done is set, so any later click closes the window.
                   ConnectionManager.Instance.Remove(UpdateTXVM.TXPort);
                   _done = true;
                   CommandName = Help.GetUIString("COMMON_CLOSE");
                   Programable = true;
               }

           });
        });

        /// <summary>
        /// Writes the device's own identity into the image in place before sending. Year and Month
        /// share byte 3 as high and low nibble, so Year 3 and Month 9 give 0x39; this holds only
        /// while both are below 16. The PCB version byte goes to offset 72 or 862 depending on the
        /// compressed layout, and byte 13 is overwritten only when SwitchMode is set.
        /// </summary>
        private byte[] UpdateDatFileData(ref byte[] fileData)
        {
            logger.Info("UpdateDatFileData");
            fileData[3] = (byte)((_txInfo.Year << 4) + _txInfo.Month);
            fileData[4] = _txInfo.Day;
            fileData[5] = (byte)(int)_txInfo.TxType;
            fileData[6] = _txInfo.SerialNumber.LS;
            fileData[7] = _txInfo.SerialNumber.MID;
            fileData[12] = (byte)(_txInfo.Compressed ? 1 : 0);
            double pcb = (double)_txInfo.PCBVersion;
            if (_txInfo.Compressed)
            {
                fileData[72] = AdapterUtils.VersionToByte(pcb);
            }
            else
            {
                fileData[862] = AdapterUtils.VersionToByte(pcb);
            }
            if (_txInfo.SwitchMode)
            {
                fileData[13] = 0xb3;
            }
            return fileData;
        }

        #endregion Commands

        #region Methods

        /// <summary>
        /// Sends ReadAll to the TX port, waits up to two seconds for the reply and converts it to
        /// TxInfoModel.
        /// </summary>
        private async Task<TxInfoModel> CheckCurrentTXVersion()
        {
            ProgramingState = Help.GetUIString("UPGRADE_TX_EEPROM_LOADING");
            var read = await ThreadingUtils.ExecuteAsyncTX(readTXInfo, UpdateTXVM.TXPort, TimeSpan.FromSeconds(2));
            ProgramingState = Help.GetUIString("UPGRADE_TX_EEPROM_LOADED");
            return (TxInfoModel)read.ToModel();
        }

        /// <summary>
        /// Band true picks txeeC.dat or txee.dat, false the files ending in 2. Each line holds one
        /// decimal byte value; a blank line or a value above 255 makes byte.Parse throw, which the
        /// programming command catches and reports as an error.
        /// </summary>
        private byte[] ReadDatFile(bool compressed)
        {
            var result = new List<byte>();
            var locatetion = Help.CommonApplicationData;
            string[] lines = File.ReadAllLines(locatetion + (_txInfo.Band ? (compressed ? COMPRESSED : UN_COMPRESSED) : (compressed ? COMPRESSED_2 : UN_COMPRESSED_2)));
            foreach (var line in lines)
            {
                var lb = byte.Parse(line);
                result.Add(lb);
            }
            return result.ToArray();
        }

        /// <summary>
        /// Splits the position into a block index and an offset using int.MaxValue; for slots 0 to
        /// 8192 the block is 0, so the call returns len bytes starting at from. Take returns fewer
        /// bytes when the image ends first.
        /// </summary>
        public byte[] GetDataToSend(byte[] fileBytes, int from, int len)
        {
            int from1 = from % int.MaxValue;
            int type = from / int.MaxValue;
            if (type == 0)
            {
                return fileBytes.Skip(from1).Take(len).ToArray();
            }
            if (type == 1)
            {
                return fileBytes.Skip(int.MaxValue).Skip(from1).Take(len).ToArray();
            }
            if (type == 2)
            {
                return fileBytes.Skip(int.MaxValue)
                    .Skip(int.MaxValue).Skip(from1).Take(len).ToArray();
            }
            return new byte[0];
        }
        #endregion Methods
    }
}
