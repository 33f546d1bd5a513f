/*
 * Shared base for Dialog 20 DFU updates. It reads the firmware image and its CRC from a zip and
 * builds SLIP-framed packets. Each packet is a 0xC0 delimiter, a 4-byte header carrying sequence
 * and length, a payload, and a CRC-16 (initial value 0xFFFF) computed over the unescaped header
 * and payload. Packet builders call CreatePacketHeader, which advances _seqNumber modulo 8, so
 * packets have to be built in the order they are sent. WaitDFUAcked then blocks until an
 * acknowledgement frame arrives or six seconds pass.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using LorneDex.WS800.Model.Connection;
using LorneDex.WS800.Model.Update;

namespace LorneDex.WS800.UpdateFirmware.Dialog20
{
	public abstract class UpdateDialog20Firmware : UpdateFirmwareService
	{
		/// <summary>
		/// The root path ends with a directory separator, so a file name can be appended to it
		/// directly.
		/// </summary>
		public string RENLATO_FW_ROOT = CommonApplicationData;
		/// <summary>
		/// WaitDFUAcked compares only the first and sixth bytes of this pattern.
		/// </summary>
		protected readonly byte[] DFU_ACKED = { 0xC0, 0x10, 0x00, 0x00, 0xF0, 0xC0 };
		protected int _seqNumber;

		public override FirmwareInfo LoadFirmwareFile()
		{
			var fileName = GetUpdateFile();

			return LoadDialog20FirmwareFile(RENLATO_FW_ROOT, fileName);
		}

		/// <summary>
		/// h[0] packs two fixed flag bits, the next sequence number in bits 3-5 and the current one
		/// in bits 0-2. The payload length is split across h[1] (low nibble shifted up, plus 0xE)
		/// and h[2] (the bits above). h[3] makes the four header bytes sum to zero modulo 256.
		/// Worked example with seq 1 and length 20: D1, 4E, 01, and E0.
		/// </summary>
		protected byte[] CreatePacketHeader(int packageLength, ref int seqNumber)
		{
			var h = new byte[4];

			const int controlFlag = 1;
			const int startByte = 1;
			int seqNumByte = seqNumber + 1;

			h[0] = (byte)((controlFlag << 7) | (startByte << 6) | (seqNumByte << 3) | seqNumber); //0xD1
			h[1] = (byte)((((packageLength << 4) & 0xFF) | 0xE) & 0xFF); //0x3E
			h[2] = (byte)((packageLength >> 4) & 0xFF); //0x02
			byte chkNum = (byte)(255 - (h[0] + h[1] + h[2] & 0xff));
			h[3] = (byte)(chkNum + 1); //0xFD

			// The field the caller passes by reference wraps through 0 to 7.
			seqNumber = (seqNumber + 1) % 8;

			return h;
		}

		/// <summary>
		/// Only the zip's "manifest.json" entry and the entry named exactly fwFileName + ".bin" are
		/// used. If either one is missing, FileCRC or ByteDatos keeps its default.
		/// </summary>
		public FirmwareInfo LoadDialog20FirmwareFile(string path, string fwFileName)
		{
			var fw = new FirmwareInfo();
			using (var archive = ZipFile.OpenRead(path + fwFileName + ".zip"))
			{
				foreach (var entry in archive.Entries)
				{
					if (entry.FullName.EndsWith("manifest.json", System.StringComparison.OrdinalIgnoreCase))
					{
						// The regex needs a comma after the digits, so a firmware_crc16 value that
						// is the last field in its object is not matched.
						var regex = "\"firmware_crc16\":\\s?(\\d+),";
						var match = Regex.Match(Encoding.UTF8.GetString(ReadFully(entry)), regex);
						if (match.Success)
						{
							var val = match.Groups[1].Value;
							
							fw.FileCRC = long.Parse(val);
						}
					}
					else if (entry.FullName.Equals(fwFileName + ".bin", System.StringComparison.OrdinalIgnoreCase))
					{
						fw.ByteDatos = ReadFully(entry).ToList();
					}
				}
			}
			return fw;
		}

		/// <summary>
		/// The entry is copied in 16 KB chunks into a MemoryStream until Read returns 0, and the
		/// result is returned as one array.
		/// </summary>
		public byte[] ReadFully(ZipArchiveEntry entry)
		{
			using (Stream input = entry.Open())
			{
				byte[] buffer = new byte[16 * 1024];
				using (MemoryStream ms = new MemoryStream())
				{
					int read;
					while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
					{
						ms.Write(buffer, 0, read);
					}
					return ms.ToArray();
				}
			}
		}

		/// <summary>
		/// Applies SLIP byte stuffing. 0xC0 becomes DB DC, 0xDB becomes DB DD, and every other byte
		/// is copied as is. For example, 12 C0 DB becomes 12 DB DC DB DD.
		/// </summary>
		protected void AddBytesToList(ref List<byte> list, params byte[] bytes)
		{
			foreach (byte b in bytes)
			{
				if (b == 0xC0)
				{
					list.Add(0xDB);
					list.Add(0xDC);
				}
				else if (b == 0xDB)
				{
					list.Add(0xDB);
					list.Add(0xDD);
				}
				else
				{
					list.Add(b);
				}
			}
		}

		/// <summary>
		/// The init payload is command 0x01, four 0xFF flag bytes, four 0xFF app_id bytes, protocol
		/// 0x0001, hardware version 0xFFFE, and the low 16 bits of FileCRC padded to four bytes.
		/// </summary>
		protected List<byte> CreateInitPacket(FirmwareInfo firmware)
		{
			var initPacket = new List<byte>
			                 {
				                 0xC0,//start of command - header
                                  
			                 };

			var hPacket = CreatePacketHeader(20, ref _seqNumber);//Header of package

			initPacket.Add(hPacket[0]); //1B -
			initPacket.Add(hPacket[1]); //3E
			initPacket.Add(hPacket[2]); //02
			initPacket.Add(hPacket[3]); //FD

			initPacket.Add(0x01);//command type: dfu_init
			initPacket.Add(0x00);
			initPacket.Add(0x00);
			initPacket.Add(0x00);

			initPacket.Add(0xFF);// ota_b flag
			initPacket.Add(0xFF);
			initPacket.Add(0xFF);
			initPacket.Add(0xFF);

			initPacket.Add(0xFF);// app_id
			initPacket.Add(0xFF);
			initPacket.Add(0xFF);
			initPacket.Add(0xFF);

			initPacket.Add(0x01);// device protocol
			initPacket.Add(0x00);

			initPacket.Add(0xFE);// hw_version
			initPacket.Add(0xFF);

			byte[] fw_crc16 = new byte[]
			                  {
				                  (byte)((firmware.FileCRC) & 0xFF),
								  (byte)((firmware.FileCRC >> 8) & 0xFF),
				                  0x00, 0x00
			                  };

			initPacket.Add(fw_crc16[0]);
			initPacket.Add(fw_crc16[1]);
			initPacket.Add(fw_crc16[2]);
			initPacket.Add(fw_crc16[3]);
			
			//Firmware CRC function (from byte 1 to byte 24)
			byte[] chksum = Crc16Ccitt.ComputeChecksumBytes(initPacket.ToArray(), Crc16Ccitt.InitialCrcValue.NonZero1, 1, 24);

			// The raw CRC field is removed and re-added escaped, after the checksum has been
			// computed over the unescaped bytes.
			initPacket.RemoveRange(initPacket.Count-4, 4);
			AddBytesToList(ref initPacket, fw_crc16);
			AddBytesToList(ref initPacket, chksum);

			initPacket.Add(0xC0);

			return initPacket;
		}

		protected abstract List<byte> CreateStartPacket(FirmwareInfo firmware);

		protected List<byte> CreateImagePacket(FirmwareInfo firmware, int address)
		{
			var startPacket = new List<byte>
			                  {
				                  0xC0,//start of command - header
			                  };

			// The length is 516, which is four command bytes plus 512 data bytes. That makes h[1]
			// 0x4E and h[2] 0x20.
			var hPacket = CreatePacketHeader(512 + 4, ref _seqNumber);

			startPacket.Add(hPacket[0]); //D1
			startPacket.Add(hPacket[1]); //02
			startPacket.Add(hPacket[2]); //20
			startPacket.Add(hPacket[3]); //FD

			startPacket.Add(0x04); //cmd_upload_build
			startPacket.Add(0x00);
			startPacket.Add(0x00);
			startPacket.Add(0x00);

			// The CRC is computed over an unescaped copy (indices 1 to 520: header, command and
			// 512 data bytes). The frame itself gets the data in escaped form.
			List<byte> temp = new List<byte>(startPacket);

			var blockData = GetDataToSend(firmware.ByteDatos, address, 512);
			temp.AddRange(blockData);
			byte[] checksum = Crc16Ccitt.ComputeChecksumBytes(temp.ToArray(), Crc16Ccitt.InitialCrcValue.NonZero1, 1, 512 + 8);

			// Here the header and command bytes stay unescaped, and only the data and the CRC go
			// through AddBytesToList.
			AddBytesToList(ref startPacket, blockData);
			AddBytesToList(ref startPacket, checksum);
			
			startPacket.Add(0xC0);

			return startPacket;
		}


		protected List<byte> CreateStopPacket()
		{
			var stopPacket = new List<byte>(12)
			                 {
				                 0xC0,//start of command - header
			                 };

			// The stop packet carries only command 0x05, so its length is 4 and its CRC covers 8
			// bytes.
			var hPacket = CreatePacketHeader(4, ref _seqNumber);
			stopPacket.Add(hPacket[0]); //D1
			stopPacket.Add(hPacket[1]); //02
			stopPacket.Add(hPacket[2]); //20
			stopPacket.Add(hPacket[3]); //FD

			stopPacket.Add(0x05);
			stopPacket.Add(0x00);
			stopPacket.Add(0x00);
			stopPacket.Add(0x00);

			byte[] checksum = Crc16Ccitt.ComputeChecksumBytes(stopPacket.ToArray(), Crc16Ccitt.InitialCrcValue.NonZero1, 1, 4+4);

			AddBytesToList(ref stopPacket, checksum);

			stopPacket.Add(0xC0);

			return stopPacket;
		}

		protected List<byte> CreateLastImagePacket(FirmwareInfo firmware, int address)
		{
			var lastPacket = new List<byte>
			                 {
				                 0xC0//start of command - header
			                 };

			// This is the number of bytes left after the last full block. For example, FileSize
			// 1300 at address 1024 gives 276, and the header length is then 280.
			var packetSize = (int)(firmware.FileSize - address);

			var hPacket = CreatePacketHeader(packetSize + 4, ref _seqNumber);
			lastPacket.Add(hPacket[0]); //D1
			lastPacket.Add(hPacket[1]); //02
			lastPacket.Add(hPacket[2]); //20
			lastPacket.Add(hPacket[3]); //FD

			lastPacket.Add(0x04); //cmd_upload_build
			lastPacket.Add(0x00);
			lastPacket.Add(0x00);
			lastPacket.Add(0x00);

			var next = new List<byte>(lastPacket);
			// Everything after the leading 0xC0 is removed and the header and command are added
			// back escaped. This differs from CreateImagePacket, which adds them raw.
			lastPacket.RemoveRange(1, lastPacket.Count - 1);
			AddBytesToList(ref lastPacket, next.Skip(1).ToArray());

			var blockData = GetDataToSend(firmware.ByteDatos, address, packetSize);
			next.AddRange(blockData);

			byte[] checksum = Crc16Ccitt.ComputeChecksumBytes(next.ToArray(), Crc16Ccitt.InitialCrcValue.NonZero1, 1, packetSize + 8);

			AddBytesToList(ref lastPacket, blockData);
			AddBytesToList(ref lastPacket, checksum);
			
			lastPacket.Add(0xC0);

			return lastPacket;
		}

		/// <summary>
		/// The int.MaxValue split keeps each Skip within an int count; with an int from, parte is
		/// always 0 except when from equals int.MaxValue. Without len it takes a 128-byte Mondo chunk.
		/// </summary>
		protected byte[] GetDataToSend(List<byte> fileBytes, int from, int len = 128)
		{
			var result = new List<byte>();

			var skip = from % int.MaxValue;
			var parte = from / int.MaxValue;

			if (parte == 0)
			{
				// Near the end of the list, Skip and Take return fewer than len bytes, and none at
				// all once from is past the end.
				result.AddRange(fileBytes.Skip(skip).Take(len));
			}
			if (parte == 1)
			{
				result.AddRange(fileBytes.Skip(int.MaxValue).Skip(skip).Take(len));
			}
			if (parte == 2)
			{
				result.AddRange(fileBytes.Skip(int.MaxValue).Skip(int.MaxValue).Skip(skip).Take(len));
			}

			return result.ToArray();
		}

		/// <summary>
		/// resp is local, so bytes from an earlier exchange are not carried over. Bytes after the
		/// sixth are ignored.
		/// </summary>
		protected void WaitDFUAcked(IConnection connection)
		{
			var resp = new List<byte>();
			var _timeout = new System.Threading.CancellationTokenSource(GetTimeout());
			do
			{
				// The deadline is checked only between Receive calls. If the first byte received
				// is not 0xC0, resp[0] never changes, so the loop can only end by timing out.
				if (_timeout.IsCancellationRequested)
				{
					throw new System.TimeoutException();
				}

				var buff = connection.Receive();
				if(buff != null)
					resp.AddRange(buff);
			} while (resp.Count < 6 || resp[0] != DFU_ACKED[0] || resp[5] != DFU_ACKED[5]);
		}

		private System.TimeSpan GetTimeout()
		{
			return System.TimeSpan.FromSeconds(6);
		}
	}
}
