/*
 * Flashes a receiver bootloader over serial ports, as a background task. The firmware zip name
 * depends on whether the target is the master and on the newer variant flag. The flash command
 * goes out on the master port. The update port is then opened at 38400 baud and sent SLIP-framed
 * DFU packets in a fixed order: start, init, full 512-byte image blocks, one shorter final block,
 * and stop. After each packet the code waits for the six-byte acknowledgement. The inherited
 * _seqNumber is reset to 1 before the start packet, and every packet builder advances it, so
 * packets must be built in the order they are sent.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using LorneDex.WS800.Model.Command;
using LorneDex.WS800.Model.Connection;
using LorneDex.WS800.Model.SystemStatus;
using LorneDex.WS800.Model.Update;
using LorneDex.WS800.Repository.Command.Extension;
using LorneDex.WS800.Repository.Connection;

namespace LorneDex.WS800.UpdateFirmware.Dialog20.RX
{
    public class UpdateBootloader : UpdateDialog20Firmware
	{
		private readonly bool _isMaster;
		private readonly string _masterPort;
		private readonly string _updatePort;

		private readonly bool _NewD20;

		public UpdateBootloader(string masterPort, string updatePort, bool newD20 = false)
		{
			_masterPort = masterPort;
			_updatePort = updatePort;
			// The target counts as the master exactly when both port names are the same string.
			_isMaster = masterPort == updatePort;
			_NewD20 = newD20;
		}

		public override string GetUpdateFile()
		{
			// These are base names: LoadDialog20FirmwareFile adds ".zip" for the archive and
			// ".bin" for the entry it reads inside.
			if(_NewD20)
			return _isMaster
				? @"DRXMBL20"
				: @"DRXSBL20";
			else
				return _isMaster
				? @"DRXMBL"
				: @"DRXSBL";
		}

		/// <summary>
		/// The master and the slave get different flash command ids. Either way, the command is
		/// written to the master port in Update.
		/// </summary>
		public override byte[] GetInitCommand()
		{
			var prg = new Command
			          {
				          Id = _isMaster
					               ? RenlatoCommandType.FlashHub
					               : RenlatoCommandType.FlashHubSlave
			          };

			return CommandUtils.Build(prg);
		}

		public override void Update()
		{
			// Update returns at once. The caller learns the outcome only through the Done,
			// Timedout or Error events raised from this task.
			Task.Run(() =>
			         {
				         try
				         {
					         EventHandler(UpdateEventType.LoadFirmware);
					         var firmware = LoadFirmwareFile();
					         EventHandler(UpdateEventType.LoadFirmwareDone, firmware.FileSize);

					         EventHandler(UpdateEventType.SendInitCommand);
					         // The flash command always travels over the master port, even when a
					         // slave on another port is the one being updated.
					         var conn = ConnectionManager.Instance.CreateNew(_masterPort, ConnectionType.Com, Model.ReceiverMode.Renlato);
					         conn.Write(GetInitCommand());

					         System.Threading.Thread.Sleep(1000);

					         var connection = (RSConnection)ConnectionManager.Instance.CreateNew(_updatePort, ConnectionType.Com, Model.ReceiverMode.Renlato);
					         // A value of -1 (SerialPort.InfiniteTimeout) turns off the port's own
					         // read and write timeouts. The only limit left is the six-second
					         // check inside WaitDFUAcked.
					         connection.ComPort.ReadTimeout = -1;
					         connection.ComPort.WriteTimeout = -1;
					         connection.ComPort.DtrEnable = false;
					         connection.ComPort.BaudRate = 38400;
					         _seqNumber = 1;

					         EventHandler(UpdateEventType.SendStartPacket);
					         var startPacket = CreateStartPacket(firmware);
					         connection.Write(startPacket.ToArray());
					         WaitDFUAcked(connection);

					         System.Threading.Thread.Sleep(1000);

					         EventHandler(UpdateEventType.SendInitPacket);
					         var data = CreateInitPacket(firmware);
					         connection.Write(data.ToArray());
					         WaitDFUAcked(connection);


					         System.Threading.Thread.Sleep(1000);
					         int addr = 0;
					         // Full blocks are sent while at least 512 bytes remain from addr. For
					         // example, with FileSize 1300, blocks go out at 0 and 512, addr ends
					         // at 1024, and the last packet carries 276 bytes. With FileSize 1024,
					         // no last packet is sent.
					         while (firmware.FileSize > addr + 512 - 1)
					         {
						         EventHandler(UpdateEventType.SendImagePacket, addr);

						         data = CreateImagePacket(firmware, addr);

						         connection.Write(data.ToArray());
						         WaitDFUAcked(connection);

						         addr += 512;
					         }
					         EventHandler(UpdateEventType.SendImagePacket, addr);
					         if (addr < firmware.FileSize)
					         {
						         data = CreateLastImagePacket(firmware, addr);
						         connection.Write(data.ToArray());
						         WaitDFUAcked(connection);
					         }

					         EventHandler(UpdateEventType.SendImagePacketDone);
					         System.Threading.Thread.Sleep(1000);
					         EventHandler(UpdateEventType.SendStopPacket);
					         data = CreateStopPacket();
					         connection.Write(data.ToArray());
					         WaitDFUAcked(connection);

					         EventHandler(UpdateEventType.Done);
				         }
				         catch (TimeoutException)
				         {
					         // The timeout comes from WaitDFUAcked when no acknowledgement frame
					         // arrives within its limit.
					         EventHandler(UpdateEventType.Timedout);
				         }
				         catch (Exception exc)
				         {
					         EventHandler(UpdateEventType.Error, exc);
				         }
			         });
		}

		/// <summary>
		/// Payload layout after the frame byte and the 4-byte header: command 0x03, an ota_b flag,
		/// app_id, the little-endian firmware length and a zeroed CRC field, each four bytes.
		/// </summary>
		protected override List<byte> CreateStartPacket(FirmwareInfo firmware)
		{
			var startPacket = new List<byte>
			                  {
				                  0xC0,//start of command - header
			                  };

			// The length of 20 counts only the payload after the header: five 4-byte fields.
			var hPacket = CreatePacketHeader(20, ref _seqNumber);

			startPacket.Add(hPacket[0]); //D1
			startPacket.Add(hPacket[1]); //02
			startPacket.Add(hPacket[2]); //20
			startPacket.Add(hPacket[3]); //FD

			startPacket.Add(0x03);
			startPacket.Add(0x00);
			startPacket.Add(0x00);
			startPacket.Add(0x00);

			startPacket.Add(0x02); // ota_b flag
			startPacket.Add(0x00);
			startPacket.Add(0x00);
			startPacket.Add(0x00);
			startPacket.Add(0x00); // app_id
			startPacket.Add(0x00);
			startPacket.Add(0x00);
			startPacket.Add(0x00);

			byte[] fw_size = new byte[]
			                 {
				                 (byte)((firmware.FileSize) & 0xFF),
								 (byte)((firmware.FileSize >> 8) & 0xFF),
								 (byte)((firmware.FileSize >> 16) & 0xFF),
								 (byte)((firmware.FileSize >> 24) & 0xFF)
			                 };

			startPacket.Add(fw_size[0]);//MBL Length
			startPacket.Add(fw_size[1]);
			startPacket.Add(fw_size[2]);
			startPacket.Add(fw_size[3]);

			startPacket.Add(0x00); // Fw CRC16
			startPacket.Add(0x00);
			startPacket.Add(0x00);
			startPacket.Add(0x00);

			// At this point the list holds 25 raw bytes. The CRC covers indices 1 to 24, which are
			// the header plus the payload, taken before any escaping.
			byte[] checksum = Crc16Ccitt.ComputeChecksumBytes(startPacket.ToArray(), Crc16Ccitt.InitialCrcValue.NonZero1, 1, 24);

			// This drops the raw size and CRC fields (8 bytes) so they can be re-added through
			// AddBytesToList. That step escapes any 0xC0 or 0xDB in the size, so they cannot be
			// mistaken for a frame delimiter.
			startPacket.RemoveRange(startPacket.Count - 8, 8);
			AddBytesToList(ref startPacket, fw_size);

			startPacket.Add(0x00); // Fw CRC16
			startPacket.Add(0x00);
			startPacket.Add(0x00);
			startPacket.Add(0x00);

			AddBytesToList(ref startPacket, checksum);
			
			// A trailing 0xC0 closes the SLIP frame that the leading 0xC0 opened.
			startPacket.Add(0xC0);

			return startPacket;
		}
	}
}
