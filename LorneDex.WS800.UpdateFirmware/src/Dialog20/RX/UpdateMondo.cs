/*
 * Sends a Mondo firmware image to a device over the master serial port, then follows the device's
 * status replies until it reports the master, any slave and the restarted firmware. Update runs
 * the whole sequence on a background task and reports each stage through EventHandler. Serial
 * replies arrive on the port's DataReceived event, where GetResponse assembles frames in _cache
 * and hands a status byte to _response under _responseLock. WaitResponse polls and consumes that
 * value from the update task, so the two threads share only _response. The finally block restores
 * a normal connection on the master port whatever the outcome.
 */
using LorneDex.WS800.Model;
using LorneDex.WS800.Model.Command;
using LorneDex.WS800.Model.SystemStatus;
using LorneDex.WS800.Model.Update;
using LorneDex.WS800.Repository.Command.Extension;
using LorneDex.WS800.Repository.Connection;
using LorneDex.WS800.Repository.Threading;
using log4net;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace LorneDex.WS800.UpdateFirmware.Dialog20.RX
{
    public class UpdateMondo : UpdateDialog20Firmware
    {
        /// <summary>
        /// Set by the constructor; decides whether Update waits for the image to be passed on to a
        /// slave.
        /// </summary>
        private bool _isSlaveConnected = false;
        /// <summary>
        /// Default WaitResponse limit in milliseconds; passing -1 instead gives 6 * 10000 * 6 =
        /// 360000 ms.
        /// </summary>
        const int TIME_OUT = 10000;
        public string MondoFile { get; set; }
        /// <summary>
        /// master port
        /// </summary>
        private string _master;
        /// <summary>
        /// Latest decoded status, written by the serial event thread and cleared by WaitResponse
        /// when read; an unread value is overwritten by the next one.
        /// </summary>
        private int? _response = null;
        private readonly object _responseLock = new object();
        /// <summary>
        /// Collects raw bytes across DataReceived events until a whole frame is present; only
        /// GetResponse touches it.
        /// </summary>
        private readonly List<byte> _cache = new List<byte>();
        public UpdateMondo(string masterPort, bool isSlave)
        {
            _master = masterPort;
            _isSlaveConnected = isSlave;
        }


        public override byte[] GetInitCommand()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The Mondo image is not sent as DFU packets: its start is the SendMondoStart command that
        /// Update builds.
        /// </summary>
        protected override List<byte> CreateStartPacket(FirmwareInfo firmware)
        {
            throw new NotImplementedException();
        }

        public override string GetUpdateFile()
        {
            return this.MondoFile;
        }

        public override FirmwareInfo LoadFirmwareFile()
        {
            string file = GetUpdateFile();
            // The path is RENLATO_FW_ROOT and the file name joined by plain concatenation, with no
            // separator added between them.
            var ret = new FirmwareInfo
            {
                /**read file*/
                ByteDatos = new List<Byte>(File.ReadAllBytes(RENLATO_FW_ROOT + file))
            };
            //extend for control data
            ret.ByteDatos.AddRange(new byte[1000]);
            // The 1000 zero bytes let chunk reads that run past the end of the image still find
            // data, for example the chunk at 384 for a 300-byte image.
            return ret;
        }

        /// <summary>
        /// Mondo update sends the image as iterative commands
        /// </summary>
        public override void Update()
        {
            // Returns at once; callers learn the outcome only from the events, and Done is always
            // raised last by the finally block.
            Task.Run(() =>
            {
                // Contains is case-sensitive: a file name with "USBC" selects slot 3 and any other
                // selects slot 0. The same slot goes on every command.
                int slot = this.MondoFile.Contains("USBC") ? 3 : 0;
                SystemRSConnection comm = null;
                EventHandler(UpdateEventType.Start);
                try
                {
                    EventHandler(UpdateEventType.LoadFirmware);
                    var info = LoadFirmwareFile();
                    EventHandler(UpdateEventType.LoadFirmwareDone, info.FileSize);
                    //Start
                    ConnectionManager.Instance.Remove(_master);
                    comm = new SystemRSConnection(_master, ReceiverMode.Renlato, false);
                    ConnectionManager.Instance.Add(comm);
                    comm.ComPort.DataReceived += ComPort_DataReceived;

                    Thread.Sleep(1000);
                    long fileSize = info.FileSize;
                    // The start command carries the image size as a 4-byte value built by
                    // ConvertToByte.
                    var cmd = new Command()
                    {
                        Id = RenlatoCommandType.SendMondoStart,
                        Body = UpdateFirmwareService.ConvertToByte(fileSize, 4).ToArray(),
                        Slot = slot
                    };
                    EventHandler(UpdateEventType.SendStartPacket);
                    Console.WriteLine($"sending start with Slot = {cmd.Slot}");
                    comm.Write(cmd.Build());

                    Thread.Sleep(25);

                    // Each pass sends a Data1 chunk and then a Data2 chunk, moving the cursor 128
                    // per chunk. For a 300-byte image the chunks start at 0, 128 and 256, with a
                    // wait after each one. The Data2 chunk at 384 raises the cursor to 512, which
                    // is greater than 300 and ends the loop. The check is strictly greater and
                    // runs only after Data2, so a 256-byte image also sends chunks at 256 and 384.
                    int cursor = 0;
                    do
                    {
                        Token.Token.ThrowIfCancellationRequested();

                        EventHandler(UpdateEventType.SendImagePacket, cursor);
                        //2. data1
                        var data1 = new Command()
                        {
                            Id = RenlatoCommandType.SendMondoData1,
                            Body = GetDataToSend(info.ByteDatos, cursor),
                            Slot = slot
                        };
                        var dataBytes = data1.Build();
                        Console.WriteLine($"sending data1 with Slot = {data1.Slot}");
                        comm.Write(dataBytes);
                        cursor += 128;
                        Console.WriteLine($"{cursor}/{fileSize}");

                        Thread.Sleep(25);
                        // Uses the 10 s default and ignores the status value; any reply lets the
                        // next chunk go, while no reply throws TimeoutException.
                        WaitResponse();

                        //3.data2
                        var data2 = new Command()
                        {
                            Id = RenlatoCommandType.SendMondoData2,
                            Body = GetDataToSend(info.ByteDatos, cursor),
                            Slot = slot
                        };
                        dataBytes = data2.Build();
                        Console.WriteLine($"sending data2 with Slot = {data2.Slot}");
                        comm.Write(dataBytes);
                        cursor += 128;
                        Console.WriteLine($"{cursor}/{fileSize}");
                        if (cursor > fileSize)
                        {
                            //finished the last packet
                            Thread.Sleep(300);
                            break;
                        }
                        Thread.Sleep(25);
                        WaitResponse();
                    } while (true);

                    Console.WriteLine("Sending firmware done. waiting for the response");
                    EventHandler(UpdateEventType.SendImagePacketDone);
                    //wait master response with the time out
                    if (WaitResponse(-1) == 1)
                    {
                        EventHandler(UpdateEventType.MondoUpdateMasterDone);
                    }
                    else
                    {
                        EventHandler(UpdateEventType.MondoUpdateMasterFailed);
                        return;
                    }
                    /**
                      * send slave Update                           
                      */
                    Console.WriteLine("Checking for a connected slave");
                    int totalWait = 0;
                    if (_isSlaveConnected)
                    {
                        // Reports progress every 100 ms for up to 6000 ms (60 ticks). Cancelling
                        // ends this early, and WaitResponse then throws
                        // OperationCanceledException.
                        while (!Token.IsCancellationRequested && totalWait < 6000)
                        {
                            totalWait += 100;
                            EventHandler(UpdateEventType.MondoSendImageToSlave, totalWait);
                            Thread.Sleep(100);
                        }
                        // Status 2 is the slave-done reply; it may come any time within 360 s
                        // after the fixed wait.
                        if (WaitResponse(-1) == 2)
                        {
                            EventHandler(UpdateEventType.MondoSendImageToSlaveDone);
                        }
                        else
                        {
                            EventHandler(UpdateEventType.MondoSendImageToSlaveFailed);
                            return;
                        }
                    }
                    else
                    {
                        EventHandler(UpdateEventType.SlaveDoesNotExisted);
                    }

                    /**
                     * now all done, wait for the firmware to start on the device
                     */

                    Console.WriteLine("doing some more waiting");
                    EventHandler(UpdateEventType.MondoUpdateFirmwareStartOnDevice, 0);
                    totalWait = 0;
                    // A fixed 13 s pause while the device starts its new firmware, reporting
                    // elapsed milliseconds every 100 ms.
                    while (!Token.IsCancellationRequested && (totalWait < 13000))
                    {
                        totalWait += 100;
                        EventHandler(UpdateEventType.MondoUpdateFirmwareStartOnDevice, totalWait);
                        Thread.Sleep(100);
                    }
                    /**
                     * last, command to starting communication
                     */

                    Console.WriteLine("waiting for the device to come up");
                    // Points the synchronize thread at the master port, creating a Receiver when
                    // none exists, before the background threads start.
                    if (RenlatoSynchronizeThread.Instance.CurrentReceiver == null)
                    {
                        RenlatoSynchronizeThread.Instance.CurrentReceiver = new Receiver()
                        {
                            Address = _master
                        };
                    }
                    else
                    {
                        RenlatoSynchronizeThread.Instance.CurrentReceiver.Address = _master;
                    }
                    Console.WriteLine("starting up the background threads");
                    BackgroundWriteThread.Instance.Start();
                    RenlatoSynchronizeThread.Instance.Start();
                    // GetResponse returns 0 for any complete frame that is not GetMondoStatus, so
                    // any such frame counts here. A non-zero status raises no event before the
                    // finally block.
                    if (WaitResponse(-1) == 0)
                    {
                        EventHandler(UpdateEventType.MondoUpdateFirmwareStartOnDeviceDone);
                    }

                }
                catch (OperationCanceledException ex)
                {
                    EventHandler(UpdateEventType.Canceled, ex);
                }
                catch(TimeoutException ex)
                {
                    EventHandler(UpdateEventType.Timedout, ex);
                }
                catch (Exception ex)
                {
                    EventHandler(UpdateEventType.Error, ex);
                }

                finally
                {
                    // Unhooks the handler, stops the synchronize thread started above and
                    // registers a new Com connection in Renlato mode that is not started. Done is
                    // raised whether the update succeeded, failed, timed out or was cancelled.
                    Console.WriteLine("in the finally part of the try");
                    if (comm != null)
                    {
                        comm.ComPort.DataReceived -= ComPort_DataReceived;
                    }
                    RenlatoSynchronizeThread.Instance.Stop();
                    ConnectionManager.Instance.CreateNew(_master, type: ConnectionType.Com,
                        mode: ReceiverMode.Renlato, starting: false);
                    EventHandler(UpdateEventType.Done);
                }
            });
        }

        /// <summary>
        /// Runs on the serial port's event thread. An incomplete frame yields null and leaves any
        /// pending _response untouched.
        /// </summary>
        private void ComPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            Console.WriteLine($"ComPort_DataReceived");
            var result = GetResponse();
            if (result.HasValue)
            {
                lock (_responseLock)
                {
                    _response = result;
                }
            }
        }

        /// <summary>
        /// Spins without sleeping until a status arrives. The caller's cancellation is checked
        /// before the local timeout, so cancelling wins when both apply. Reading also clears
        /// _response, so each status is returned only once.
        /// </summary>
        private int WaitResponse(int time = TIME_OUT)
        {
            CancellationTokenSource tokenSource;
            if (time == -1) {
                tokenSource = new CancellationTokenSource(6 * TIME_OUT * 6);
            }
            else {
                tokenSource = new CancellationTokenSource(time);
            }
            do
            {
                Token.Token.ThrowIfCancellationRequested();
                //receive with demanded time
                if (tokenSource.IsCancellationRequested)
                {
                    throw new TimeoutException();
                }
                lock (_responseLock)
                {
                    if (this._response.HasValue)
                    {
                        var ret = _response.Value;
                        this._response = null;
                        return ret;
                    }
                }
            } while (true);
        }

        private int? GetResponse()
        {
            // Reads from the connection registered under the master port, which Update added
            // before hooking this handler.
            var data = ConnectionManager.Instance.Get(_master).Receive();
            if (data == null)
            {
                return null;
            }
            Console.WriteLine($"got data {Print(data)}");
            _cache.AddRange(data);
            /**
             * write result
             */
            if (_cache.Count > 5 && _cache[4] + 6 == _cache.Count)
            {
                Console.WriteLine($"got data +{_cache[3]}");
                if (_cache[3] == RenlatoCommandType.GetMondoStatus.GetValue())
                {
                    var result = _cache[5];
                    _cache.Clear();
                    return result;
                }

                _cache.Clear();
                return 0;
            }
            else if ( _cache.Count > 100)
            {
                _cache.Clear();
            }
            return null;
        }

        /// <summary>
        /// Formats each byte as a decimal number followed by a space, for example "1 255 ".
        /// </summary>
        private string Print(byte[] cache)
        {
            var s = new StringBuilder();
            foreach (var t in cache)
            {
                s.Append(t).Append(" ");
            }

            return s.ToString();
        }
    }
}
