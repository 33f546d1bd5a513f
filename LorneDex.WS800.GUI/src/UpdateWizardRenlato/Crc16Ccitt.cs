/*
 * Computes a 16-bit CRC over a byte range, most significant bit first, using a 256-entry lookup
 * table and one of three starting values. ComputeChecksum refills the shared static table on every
 * call before it processes any bytes. ComputeChecksumBytes returns the same value as two bytes.
 */
using System;

namespace LorneDex.WS800.GUI.ViewModel.UpdateWizardRenlato
{

    public class Crc16Ccitt
    {
        const ushort poly = 4129;
        static readonly ushort[] table = new ushort[256];

        public enum InitialCrcValue { Zeros, NonZero1 = 0xffff, NonZero2 = 0x1D0F }

        public static ushort ComputeChecksum(byte[] bytes, InitialCrcValue initialValue, int from = 0, int length = 100)
        {
            ushort crc = (ushort)initialValue;

            ushort temp, a;
            for (int i = 0; i < table.Length; ++i)
            {
                temp = 0;
                a = (ushort)(i << 8);
                for (int j = 0; j < 8; ++j)
                {
                    if (((temp ^ a) & 0x8000) != 0)
                    {
                        temp = (ushort)((temp << 1) ^ poly);
                    }
                    else
                    {
                        temp <<= 1;
                    }
                    a <<= 1;
                }
                table[i] = temp;
            }

            // Clamps the end of the range, so from 0 with the default length of 100 over a 40-byte
            // array reads all 40 bytes; an empty range returns the initial value unchanged.
            var cAux = Math.Min(length + from, bytes.Length);

            for (int i = from; i < cAux; ++i)
            {
                // The CRC's high byte XORed with the input byte picks a table entry, which is
                // XORed into the CRC shifted left by 8; the cast drops the bits past 16.
                crc = (ushort)((crc << 8) ^ table[((crc >> 8) ^ (0xff & bytes[i]))]);
            }

            return crc;
        }
        public static byte[] ComputeChecksumBytes(byte[] bytes, InitialCrcValue initialValue, int from = 0, int length = 100)
        {
            // Byte order follows BitConverter, which means the machine's endianness.
            return BitConverter.GetBytes(ComputeChecksum(bytes, initialValue, from, length));
        }

    }
}
