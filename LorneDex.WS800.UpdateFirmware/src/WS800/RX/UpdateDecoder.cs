/*
 * Flashes a WS800 decoder over one serial port, synchronously. The .dat file's first four bytes
 * become the body of the DecoderFlashStart command, and the rest of the file, padded with 0xFF, is
 * the image. Each DecoderBlockRequest from the device is answered with 149 blocks of 55 bytes,
 * each prefixed with its 3-byte offset, followed by a byte-sum checksum. This repeats until
 * DecoderSuccess arrives. Token must be set before Update is called, because both the loop and
 * WaitResponse dereference it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using LorneDex.WS800.Model.Command;
using LorneDex.WS800.Model.Connection;
using LorneDex.WS800.Model.Update;
using LorneDex.WS800.Repository.Command.Extension;
using LorneDex.WS800.Repository.Connection;

namespace LorneDex.WS800.UpdateFirmware.WS800.RX
{
	public class UpdateDecoder : UpdateWS800Firmware
	{
		private readonly Command startDecoderPrg = new Command { Id = CommandType.DecoderFlashStart };

		private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// This is filled by LoadFirmwareFile, so GetInitCommand is only meaningful after the
		/// firmware has been loaded.
		/// </summary>
		private byte[] _checksumByte;

		/// <summary>
		/// Received bytes build up here across WaitResponse calls, and Update trims the cache after
		/// each handled request.
		/// </summary>
		private readonly List<byte> _responseCache = new List<byte>();
		private readonly string _port;

		public bool FirstPhase { get; set; }

		public UpdateDecoder(string port)
		{
			this._port = port;
		}

		public override byte[] GetInitCommand()
		{
			startDecoderPrg.Slot = UpdatingSlot;
			startDecoderPrg.Body = _checksumByte;
			return CommandUtils.Build(startDecoderPrg);
		}

		public int Time { get; set; }

		public override string GetUpdateFile()
		{
			return WS800_FW_ROOT +
				(FirstPhase ? "dc old.dat" : "dc.dat");
		}

		public override void Update()
		{
			try
			{
				EventHandler(UpdateEventType.Start);

				_responseCache.Clear();
				EventHandler(UpdateEventType.LoadFirmware);

				var firmware = LoadFirmwareFile();

				EventHandler(UpdateEventType.LoadFirmwareDone, firmware.FileSize);
				EventHandler(UpdateEventType.SendInitCommand);

				// Any existing connection registered for the port is replaced by a new
				// SystemRSConnection.
				ConnectionManager.Instance.Remove(_port);

				var connection = new SystemRSConnection(_port, Model.ReceiverMode.Undefined);
				ConnectionManager.Instance.Add(connection);

				connection.Write(GetInitCommand());

				int packetNumber = 0;
				EventHandler(UpdateEventType.SendImagePacket, packetNumber, false);

				DateTime _start = DateTime.Now;
				double interval = 0;

				while (true)
				{
					_start = DateTime.Now;
					var commandByte = WaitResponse(connection);

					logger.Info($"Interval: {(DateTime.Now - _start).TotalMilliseconds}");
					if (commandByte == CommandType.DecoderBlockRequest.GetValue())
					{
						// Bytes 5 to 7 of the request form a 24-bit big-endian value. For example,
						// 00 01 02 gives 258, and any nonzero value triggers a repeat.
						var error = _responseCache[5] * BYTE_3 + _responseCache[6] * BYTE_2 + _responseCache[7];

						var repeat = error != 0;
						if (repeat)
						{
							logger.Info("Repeat");
							// One round advances the offset by 149 × 55 − 3 = 8192, so this
							// rewinds exactly to the start of the previous round.
							packetNumber -= 8192;
							// interval still holds the duration of the last block of the previous
							// round, and it is used to retune the delay between blocks.
							CalculateTime(interval);
							EventHandler(UpdateEventType.UpdateTime, Time);
							Wait(100);
						}
						long checkSum = 0;
						for (int i = 0; i < 149; i++)
						{
							var now = DateTime.Now;

							Token.Token.ThrowIfCancellationRequested();

							var lista = GetBlock(firmware.ByteDatos, packetNumber, 55);

							// The largest possible sum, 149 × 55 × 255 = 2,089,725, fits in the
							// three bytes sent by ConvertToByte.
							checkSum += CalculateCheckSum(lista);

							var responseByte = ConvertToByte(packetNumber, 3);

							responseByte.AddRange(lista);

							var cmd = new Command { Id = CommandType.DecoderBlockRequest};
							cmd.Body = responseByte.ToArray();

							connection.Write(CommandUtils.Build(cmd));

							EventHandler(UpdateEventType.SendImagePacket, packetNumber, repeat);

							Console.WriteLine(packetNumber);
							packetNumber += 55;

							// Time defaults to 0. CalculateTime raises it to at least 1 after the
							// first repeat.
							Thread.Sleep(Time);

							interval = (DateTime.Now - now).TotalMilliseconds;
							logger.Debug($"Interval nested: {interval}");
						}

						packetNumber -= 3;
						var cmdCheckSum = new Command { Id = CommandType.DecoderBlockCheckSum};
						cmdCheckSum.Body = ConvertToByte(checkSum, 3).ToArray();

						connection.Write(CommandUtils.Build(cmdCheckSum));

						Wait(10);
						Console.WriteLine("checksum" + checkSum);
						// Nine bytes are dropped from the front of the cache, so the next
						// WaitResponse looks at the bytes that follow them.
						_responseCache.RemoveRange(0, 9); // Check Sum
					}
					else if (commandByte == CommandType.DecoderSuccess.GetValue())
						break;
					else
						_responseCache.Clear();
				}

				Console.WriteLine("done");
				EventHandler(UpdateEventType.Done);
			}
			catch (TimeoutException)
			{
				EventHandler(UpdateEventType.Timedout);
			}
			catch (OperationCanceledException)
			{
				EventHandler(UpdateEventType.Canceled);
			}
			catch (Exception exc)
			{
				EventHandler(UpdateEventType.Error, exc);
			}
		}

		/// <summary>
		/// Slow blocks shorten the delay and fast ones lengthen it. For example, interval 8 lowers
		/// Time by 4, and interval 1.5 raises it by 1. Time never goes below 1.
		/// </summary>
		private void CalculateTime(double interval)
		{
			if (interval > 5)
			{
				Time -= (int)interval - 4;
				logger.Info($"Decreased {Time}");
			}
			else if (interval < 3)
			{
				Time += (int)(3 - interval);
				logger.Info($"Increased {Time}");
			}
			else
			{
				logger.Info($"Keep {Time}");
			}


			if (Time < 1) Time = 1;
		}

		private List<byte> GetBlock(List<byte> byteDatos, int from, int count)
		{
			return byteDatos.Skip(from).Take(count).ToList();
		}

		private long CalculateCheckSum(List<byte> block)
		{
			long result = 0;
			foreach (var b in block)
			{
				result += b;
			}

			return result;
		}

		/// <summary>
		/// Waits until the cache holds at least 6 bytes, starts with 0xFD and ends with 0xFE, then
		/// returns byte 3 as the command. Cancellation and the 12-second limit are checked on each
		/// pass.
		/// </summary>
		private byte WaitResponse(IConnection connection)
		{
			var _timeout = new CancellationTokenSource(GetTimeout());
			do
			{
				Token.Token.ThrowIfCancellationRequested();

				if (_timeout.IsCancellationRequested)
				{
					throw new TimeoutException();
				}

				var buff = connection.Receive();
				if(buff != null)
					_responseCache.AddRange(buff);

			} while (_responseCache.Count < 6 || _responseCache[0] != 0xFD || _responseCache.Last() != 0xFE);

			return _responseCache[3];
		}

		private TimeSpan GetTimeout()
		{
			return TimeSpan.FromSeconds(12);
		}

		/// <summary>
		/// The four leading checksum bytes are removed from the image. Then 18000 0xFF bytes are
		/// appended, so blocks read past the end of the image are full 55-byte blocks.
		/// </summary>
		public override FirmwareInfo LoadFirmwareFile()
		{
			var fw = base.LoadFirmwareFile();

			_checksumByte = GetCheckSumByte(fw.ByteDatos);

			fw.ByteDatos.RemoveRange(0, 4);

			fw.ByteDatos.AddRange(Enumerable.Repeat((byte)0xFF, 18000));
			fw.FileSize += 10000;

			return fw;
		}

		private byte[] GetCheckSumByte(List<byte> data)
		{
			return new[] {data[0], data[1], data[2], data[3]};
		}

		/// <summary>
		/// Runs a slot-1 update on COM9. Token is not set here, and Update dereferences it.
		/// </summary>
		public static void Main(string[] ars)
		{
			var udp = new UpdateDecoder("COM9");
			udp.UpdatingSlot = 1;
			udp.Update();
		}
	}
}
