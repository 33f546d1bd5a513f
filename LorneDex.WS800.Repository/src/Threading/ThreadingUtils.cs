/*
 * Sends request frames to receivers over connections from ConnectionManager and waits for a
 * matching reply frame, retrying when an attempt times out. A reply is recognised as a frame whose
 * byte 4 holds the payload length, whose total size is that length plus 6, and whose byte 3 is the
 * command id; some paths also require a final byte of 254. ExecuteAsync does not read the
 * connection itself: it starts BackgroundReadThread with a filter whose progress callback stores
 * matching frames in the static _data, and it polls that field. Because _data and
 * BackgroundReadThread are static, concurrent ExecuteAsync calls share them. Reconnect and
 * PingDevice probe a device with a status or name request.
 */
using LorneDex.WS800.Model;
using LorneDex.WS800.Model.Command;
using LorneDex.WS800.Model.Connection;
using LorneDex.WS800.Model.SystemStatus;
using LorneDex.WS800.Model.Threading;
using LorneDex.WS800.Repository;
using LorneDex.WS800.Repository.Command.Builder;
using LorneDex.WS800.Repository.Command.Extension;
using LorneDex.WS800.Repository.Connection;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace LorneDex.WS800.Repository.Threading
{
	public static class ThreadingUtils
	{
		private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// Latest frame reported by BackgroundReadThread through Callback; polled by ExecuteAsync's
		/// worker and reset to null in ExecuteAsync's finally block.
		/// </summary>
		private static ThreadingData _data;

		/// <summary>
		/// Sends ReadStatus to device 0 and reads raw bytes until a complete ReadStatus frame
		/// arrives, with each attempt bounded by timeout and up to retryTimes attempts; matchedCmd
		/// is not read. After retryTimes empty attempts it throws TimeoutException, and
		/// cancellation surfaces as OperationCanceledException wrapping the original.
		/// </summary>
		public static async Task<Model.Command.Command> FindLorneDexReceiver(string connectionAddress,
			ConnectionType connectionType, TimeSpan timeout, CancellationTokenSource cts,
			Model.Command.Command matchedCmd = null, int retryTimes = 10)
		{
			var conn = Connection.ConnectionManager.Instance.CreateConnection(connectionAddress,
				connectionType, ReceiverMode.Undefined);
			var commandDatos =
				new Model.Command.Command { Id = CommandType.ReadStatus, Device = 0 }.Build();
			var retryCounter = 0;
			logger.Info(
				$"Write command {CommandType.ReadStatus} to {connectionAddress}: {commandDatos.Length} bytes");
			try
			{
				while (retryCounter < retryTimes)
				{
					cts?.Token.ThrowIfCancellationRequested();
					Model.Command.Command readCmd = await Task.Run(() =>
					{
						var cancellationTokenSource = new CancellationTokenSource(timeout);
						// Send request
						conn.Write(commandDatos, true);

						var readBytes = new List<byte>();
						while (!cancellationTokenSource.IsCancellationRequested)
						{
							cts?.Token.ThrowIfCancellationRequested();

							var tmp = conn.Receive();
							if (tmp != null)
								readBytes.AddRange(tmp);

							// Completeness test: with a 3-byte payload, byte 4 is 3 and the frame
							// is complete at exactly 9 bytes; because the test is an equality, a
							// buffer holding more than one frame does not pass.
							if (readBytes.Count >= 6 && readBytes[4] + 6 == readBytes.Count)
							{
								logger.Debug($"Found device {readBytes.Count}, cmd {readBytes[3]}");
								// The casts assume an RSConnection; for any other connection type
								// they throw, the empty catch absorbs it, and the frame is still
								// checked below.
								try
								{
									((RSConnection)conn).ComPort.DiscardInBuffer();
									((RSConnection)conn).ComPort.DiscardOutBuffer();
								}
								catch
								{
								}

								// Only a ReadStatus reply is returned; a complete frame with
								// another id is dropped and reading carries on in an empty buffer.
								if (readBytes[3] == CommandType.ReadStatus.GetValue())
									return GenericCommandBuilder.Parse(readBytes.ToArray(), ReceiverMode.Undefined);
								readBytes.Clear();
							}
						}
						return null;
					}, cts?.Token ?? CancellationToken.None);

					// Null means the per-attempt timeout ran out without a ReadStatus frame; the
					// serial buffers are discarded so stale bytes do not join the next reply.
					if (readCmd == null)
					{
						retryCounter++;
						logger.Info(
							$"Retry #{retryCounter} send {CommandType.ReadStatus} to {connectionAddress}");
						try
						{
							((RSConnection)conn).ComPort.DiscardInBuffer();
							((RSConnection)conn).ComPort.DiscardOutBuffer();
						}
						catch (Exception)
						{
						}
					}
					else
						return readCmd;
				}

				logger.Error(
					$"Timeout when sending {CommandType.ReadStatus}  to {connectionAddress} after {retryCounter} times retry");
				throw new TimeoutException(
					"Timeout when connecting to device. If the issue still happens, restart and reconnect again.");
			}
			catch (OperationCanceledException e)
			{
				// Canceled or timeout
				throw new OperationCanceledException($"Connection to {connectionAddress}  to {connectionAddress} is cancelled", e);
			}
		}

		/// <summary>
		///     Execute a Command.
		///     DO NOT use this method to send WS command.
		/// </summary>
		public static async Task<Model.Command.Command> ExecuteAsync(this Model.Command.Command command, string connectionAddress,
			ConnectionType connectionType, TimeSpan timeout, CancellationTokenSource cts,
			Model.Command.Command matchedCmd = null, int retryTimes = 10)
		{
			// Defaults the expected reply to the request itself, so the reply must carry the
			// request's command id.
			matchedCmd = matchedCmd ?? command;
			// Renlato command ids select the Renlato receiver mode, which also decides how the reply
			// is parsed; every other id uses Undefined.
			var mode = command.Id is RenlatoCommandType ? ReceiverMode.Renlato : ReceiverMode.Undefined;
			var connection = Connection.ConnectionManager.Instance.CreateConnection(connectionAddress,
				connectionType, mode);
			// Body.Length + 6 logs the size of the frame that Build produces around the body.
			logger.Info(
				$"Write command {command.Id} to {connectionAddress}: {command.Body.Length + 6} bytes {WriteBytes(command.Body)}");
			var retryCounter = 0;
			Model.Command.Command readCmd = null;
			try
			{
				connection.Open();
				while (retryCounter < retryTimes)
				{
					cts?.Token.ThrowIfCancellationRequested();
					// Background read task
					BackgroundReadThread.Instance.Filter = new ThreadingFilter
					{
						Reporter = new Progress<ThreadingData>(Callback),
						Condition = param => param.Id.GetValue() == matchedCmd.Id.GetValue()
					};
					// The filter set just above lets only frames whose id equals matchedCmd's id
					// reach Callback, which stores them in _data; the reader is pointed at this
					// address and started again on every attempt.
					BackgroundReadThread.Instance.ConnectionAddress = connectionAddress;
					BackgroundReadThread.Instance.Start();
					readCmd = await Task.Run(() =>
					{
						var cancellationTokenSource = new CancellationTokenSource(timeout);
						try
						{
							// Send request
							connection.Write(command.Build(), true);
						}
						catch (SocketException e)
						{
							// On a socket failure the cached connection is removed and a new one
							// created, so the next attempt writes on it; returning null counts as
							// a failed attempt.
							logger.Fatal(e.Message, e);
							Connection.ConnectionManager.Instance.Remove(connectionAddress);
							connection = Connection.ConnectionManager.Instance.CreateConnection(connectionAddress,
								connectionType, mode);
							return null;
						}

						// Busy-polls _data until the per-attempt timeout; a frame is accepted only
						// if it came from this address and matchedCmd.Matched accepts it, which is
						// tested in addition to the filter's id check.
						while (!cancellationTokenSource.IsCancellationRequested)
						{
							cts?.Token.ThrowIfCancellationRequested();
							if (_data != null &&
								_data.ConAddress.Equals(connectionAddress) &&
								matchedCmd.Matched(_data.Command))
							{
								return _data.Command;
							}
						}
						return null;
					}, cts?.Token ?? CancellationToken.None);
					if (readCmd == null)
					{
						retryCounter++;
						logger.Info(
							$"Retry #{retryCounter} send {command.Id} to {connectionAddress}");
					}
					else
						break;
				}

				// Also reached after a successful break; the counter only reaches retryTimes when
				// every attempt returned null.
				if (retryCounter >= retryTimes)
				{
					logger.Error(
						$"Timeout when sending {command.Id} to {connectionAddress} after {retryCounter} times retry");
					throw new TimeoutException(
						"Timeout when connecting to device. If the issue still happens, restart and reconnect again.");
				}
			}
			catch (OperationCanceledException e)
			{
				// Canceled or timeout
				throw new OperationCanceledException($"Connection to {connectionAddress}  to {connectionAddress} is cancelled", e);
			}
			finally
			{
				// Runs on success, timeout and cancellation alike: the filter is cleared, the
				// reader restarted without it, and _data reset so a later call cannot pick up this
				// call's reply.
				BackgroundReadThread.Instance.Filter = null;
				BackgroundReadThread.Instance.Start();

				_data = null;
			}

			return readCmd;
		}


		/// <summary>
		///     Execute a synchronous Command.
		///     DO NOT use this method to send WS command.
		/// </summary>
		public static async Task<Model.Command.Command> ExecuteSync(this Model.Command.Command command, string connectionAddress,
			ConnectionType connectionType, CancellationTokenSource cts, TimeSpan timeout,
			Model.Command.Command matchedCmd = null, int retryTimes = 10)
		{
			// Same contract as ExecuteAsync but reads the connection directly; note that cts comes
			// before timeout in this parameter list.
			matchedCmd = matchedCmd ?? command;
			var mode = command.Id is RenlatoCommandType ? ReceiverMode.Renlato : ReceiverMode.Undefined;
			var connection = Connection.ConnectionManager.Instance.CreateConnection(connectionAddress,
				connectionType, mode);

			logger.Info(
				$"Write command {command.Id} to {connectionAddress}: {command.Body.Length + 6} bytes - ({WriteBytes(command.Body)})");
			var retryCounter = 0;
			try
			{
				while (retryCounter < retryTimes)
				{
					cts?.Token.ThrowIfCancellationRequested();
					Model.Command.Command readCmd = await Task.Run(() =>
					{
						var cancellationTokenSource = new CancellationTokenSource(timeout);
						try
						{
							// Send request
							connection.Write(command.Build(), true);
						}
						catch (SocketException e)
						{
							logger.Fatal(e.Message, e);
							Connection.ConnectionManager.Instance.Remove(connectionAddress);
							connection = Connection.ConnectionManager.Instance.CreateConnection(connectionAddress,
								connectionType, mode);
							return null;
						}

						var readBytes = new List<byte>();
						// The loop has no normal exit: it ends with a parsed reply or with
						// OperationCanceledException from either token, and a per-attempt timeout
						// therefore leaves the retry loop through the outer catch rather than
						// counting as a retry.
						while (true)
						{
							cts?.Token.ThrowIfCancellationRequested();
							cancellationTokenSource.Token.ThrowIfCancellationRequested();

							// Accepts a buffer that is exactly one frame ending in 254 with the
							// expected id at byte 3; for example, with a 2-byte payload byte 4 is
							// 2, the buffer holds 8 bytes and byte 7 is 254.
							if (readBytes.Count > 5 && readBytes.Last() == 254
										&& readBytes.Count == readBytes[4] + 6
										&& matchedCmd.Id.GetValue() == readBytes[3])
							{
								return GenericCommandBuilder.Parse(readBytes.ToArray(), mode);
							}
							// A whole frame that is not the reply is dropped, so the next frame
							// begins the buffer.
							if (readBytes.Count > 5 && readBytes.Count >= readBytes[4] + 6)
								readBytes.RemoveRange(0, readBytes[4] + 6);

							// New bytes are appended after the checks, so a frame that has just
							// arrived is tested on the next pass.
							var tmp = connection.Receive();
							if (tmp != null)
								readBytes.AddRange(tmp);
						}
					}, cts?.Token ?? CancellationToken.None);

					if (readCmd == null)
					{
						retryCounter++;
						logger.Info(
							$"Retry #{retryCounter} send {command.Id} to {connectionAddress}");
					}
					else
						return readCmd;
				}

				if (retryCounter >= retryTimes)
				{
					logger.Error(
						$"Timeout when sending {command.Id}  to {connectionAddress} after {retryCounter} times retry");
					throw new TimeoutException(
						"Timeout when connecting to device. If the issue still happens, restart and reconnect again.");
				}
			}
			catch (OperationCanceledException e)
			{
				// Canceled or timeout
				throw new OperationCanceledException($"Connection to {connectionAddress}  to {connectionAddress} is cancelled", e);
			}

			return null;
		}


		/// <summary>
		///     Execute a Command. UI Thread won't freeze
		///     DO NOT use this method to send WS command.
		/// </summary>
		public static async Task<Model.Command.Command> ExecuteAsyncTX(this Model.Command.Command txCommand,
			string connectionAddress, ConnectionType connectionType, TimeSpan timeout, CancellationTokenSource cts,
			Model.Command.Command matchedCmd = null)
		{
			// Makes a single attempt without retries; the write and the whole wait are bounded by
			// privateCts, which cancels after timeout.
			matchedCmd = matchedCmd ?? txCommand;
			// Only RenlatoTXCommandType ids switch to Renlato mode here, unlike ExecuteAsync which
			// checks RenlatoCommandType.
			var mode = txCommand.Id is RenlatoTXCommandType ? ReceiverMode.Renlato : ReceiverMode.Undefined;
			var connection = Connection.ConnectionManager.Instance.CreateConnection(connectionAddress,
				connectionType, mode, true);
			var privateCts = new CancellationTokenSource();
			privateCts.CancelAfter(timeout);
			try
			{
				return await Task.Run(() =>
				{
					logger.Debug(
						$"Send {txCommand.Id} to {connectionAddress}: {txCommand.Length} bytes");
					// A failed write throws TaskCanceledException, which the first catch rethrows
					// unchanged; that catch has to stay ahead of the OperationCanceledException
					// catch because TaskCanceledException derives from it.
					if (!connection.Write(txCommand.Build(), true))
						throw new
							TaskCanceledException($"Writing data to {connectionAddress} is failed");

					var readBytes = new List<byte>();
					while (true)
					{
						cts?.Token.ThrowIfCancellationRequested();
						privateCts.Token.ThrowIfCancellationRequested();

						// Same single-frame test as in ExecuteSync, but here frames that do not
						// match are not trimmed from the buffer.
						if (readBytes.Count > 5 && readBytes.Last() == 254
											   && readBytes.Count == readBytes[4] + 6
											   && matchedCmd.Id.GetValue() == readBytes[3])
						{
							return GenericCommandBuilder.Parse(readBytes.ToArray(), mode, true);
						}

						var tmp = connection.Receive();
						if (tmp != null)
							readBytes.AddRange(tmp);
					}
				});
			}
			catch (TaskCanceledException)
			{
				throw;
			}
			catch (OperationCanceledException e)
			{
				// Canceled or timeout
				if (privateCts.IsCancellationRequested)
					throw new OperationCanceledException("Timeout", e);
				// Reached when privateCts has not fired, so the caller's cts caused the
				// cancellation; a fired privateCts is reported as "Timeout" just above.
				throw new OperationCanceledException("Connection to " + connectionAddress + " is cancelled", e);
			}
		}

		/// <summary>
		/// Convenience overload with optional cts and a Com connection by default, forwarding to
		/// the full overload.
		/// </summary>
		public static async Task<Model.Command.Command> ExecuteAsyncTX(this Model.Command.Command txCommand,
			string connectionAddress, TimeSpan timeout, CancellationTokenSource cts = null,
			ConnectionType connectionType = ConnectionType.Com, Model.Command.Command matchedCmd = null)
		{
			return await ExecuteAsyncTX(txCommand, connectionAddress, connectionType, timeout, cts, matchedCmd);
		}

		/// <summary>
		/// Target of the Progress reporter; Progress invokes it on the synchronization context
		/// captured at creation, or on the thread pool if none, so _data may be written on a thread
		/// other than the poller's.
		/// </summary>
		private static void Callback(ThreadingData obj)
		{
			_data = obj;
		}

		/// <summary>
		/// Repeatedly creates a fresh connection, sends GetRcvrName to device 100 slot 0, waits 400
		/// ms, then polls every 200 ms for up to 1 s for a reply that matches the request,
		/// returning that connection. Renlato and Dialog10 modes use the RenlatoCommandType id. It
		/// returns null only after cts is cancelled; without a cts a new, never-cancelled one is
		/// used, so it ends only on a match.
		/// </summary>
		public static async Task<IConnection> Reconnect(string address, ConnectionType type, ReceiverMode mode,
			CancellationTokenSource cts = null)
		{
			var getReceiverName =
				new Model.Command.Command
				{
					Device = 100,
					Slot = 0,
					Id = mode != ReceiverMode.Renlato && mode != ReceiverMode.Dialog10
						? CommandType.GetRcvrName
						: RenlatoCommandType.GetRcvrName
				};
			var cmdData = getReceiverName.Build();

			if (cts == null) cts = new CancellationTokenSource();
			return await Task.Run((async () =>
			{
				while (!cts.IsCancellationRequested)
				{
					var connection = ConnectionManager.Instance.CreateNew(address, type, mode);
					connection.Write(cmdData, false);
					await Task.Delay(400);
					var privateCts = new CancellationTokenSource(1000);
					while (!privateCts.IsCancellationRequested && !cts.IsCancellationRequested)
					{
						var readData = connection.Receive();
						if (readData != null)
						{
							try
							{
								// Each received chunk is parsed on its own rather than
								// accumulated; parse errors are logged and polling continues.
								if (GenericCommandBuilder.Parse(readData, mode).Matched(getReceiverName))
									return connection;
							}
							catch (Exception e)
							{
								logger.Error(e);
							}
						}

						await Task.Delay(200);
					}
				}

				return null;
			}));
		}

		/// <summary>
		/// Writes one ReadStatus and returns true if a complete ReadStatus frame arrives within 500
		/// ms; any exception, including cancellation of cts, leads to false.
		/// </summary>
		public static bool PingDevice(string port, CancellationTokenSource cts)
		{
			var conn = ConnectionManager.Instance.CreateConnection(port, ConnectionType.Com,
				ReceiverMode.Undefined, false);
			var commandDatos =
				new Model.Command.Command { Id = CommandType.ReadStatus, Device = 0 }.Build();
			logger.Info(string.Format("Write command {0} to {1}: {2} bytes",
				CommandType.ReadStatus, port, commandDatos.Length));
			try
			{
				cts?.Token.ThrowIfCancellationRequested();
				var internalCts = new CancellationTokenSource(500);

				conn.Write(commandDatos, false);

				var readBytes = new List<byte>();
				while (!internalCts.IsCancellationRequested)
				{
					cts?.Token.ThrowIfCancellationRequested();
					var tmp = conn.Receive();
					if (tmp != null)
						readBytes.AddRange(tmp);
					if (readBytes.Count >= 6 && readBytes[4] + 6 == readBytes.Count &&
						readBytes[3] == CommandType.ReadStatus.GetValue())
					{
						logger.Debug($"Found device {readBytes.Count}");
						logger.Info("PingedDevice");
						return true;
					}
				}
				logger.Info("PingDevice False");
				return false;
			}
			catch (Exception)
			{
			}

			logger.Info("PingDevice False");
			return false;
		}

		/// <summary>
		/// Renders bytes as unpadded hex separated by spaces, e.g. {0x0A, 0xFF} gives "0xA 0xFF";
		/// Trim drops the trailing space, and an empty body yields an empty string.
		/// </summary>
		private static string WriteBytes(byte[] body)
		{
			var arrayContentString = string.Empty;
			for (var i = 0; i < body.Length; i++)
			{
				arrayContentString += $"0x{body[i]:X} ";
			}

			return arrayContentString.Trim();
		}
	}
}
