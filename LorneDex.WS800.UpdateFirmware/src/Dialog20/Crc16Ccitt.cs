/*
 * Computes a CRC-16 with polynomial 0x1021, most significant bit first, over a window of a byte
 * array, starting from a chosen initial value. Each call first rebuilds the shared static
 * 256-entry lookup table and then runs one table lookup per byte.
 */
using System;

namespace LorneDex.WS800.UpdateFirmware.Dialog20
{
	public class Crc16Ccitt
	{
		const ushort poly = 0x1021;// 4129;
		static ushort[] table = new ushort[256];

		public enum InitialCrcValue { Zeros = 0x0000, NonZero1 = 0xffff, NonZero2 = 0x1d0f }

		/// <summary>
		/// Only bytes from index from up to min(from + length, bytes.Length) - 1 are used, so a
		/// window that runs past the array's end is cut short. With the defaults, at most the first
		/// 100 bytes are used.
		/// </summary>
		public static ushort ComputeChecksum(byte[] bytes, InitialCrcValue initialValue, int from = 0, int length = 100)
		{
			ushort crc = (ushort)initialValue;

			// The table is refilled on every call and gets the same values each time, so nothing
			// depends on an earlier call.
			for (int i = 0; i < table.Length; ++i)
			{
				ushort wcrc = 0;
				ushort temp = (ushort)(i << 8);

				for (int j = 0; j < 8; ++j)
				{
					if (((wcrc ^ temp) & 0x8000) != 0)
					{
						wcrc = (ushort)((wcrc << 1) ^ poly);
					}
					else
					{
						wcrc = (ushort)(wcrc << 1);
					}
					temp = (ushort)(temp << 1);
				}

				table[i] = wcrc;
			}

			for (int i = from; i < Math.Min(length + from, bytes.Length); ++i)
			{
				// The high byte of the running CRC, XORed with the input byte, picks the table
				// entry, and the low byte moves up eight bits.
				crc = (ushort)((crc << 8) ^ table[((crc >> 8) ^ (0xff & bytes[i]))]);
			}

			return crc;
		}

		public static byte[] ComputeChecksumBytes(byte[] bytes, InitialCrcValue initialValue, int from = 0, int length = 100)
		{
			// BitConverter returns the two CRC bytes in the machine's byte order, which is low
			// byte first on little-endian hosts.
			return BitConverter.GetBytes(ComputeChecksum(bytes, initialValue, from, length));
		}
	}
}
