/*
 * Static helpers for the firmware update code: they cut a slice out of a firmware byte array, with
 * or without a three-byte zero prefix, add up bytes into a checksum, and spin for a delay. The
 * methods share no state and can be called in any order.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LorneDex.WS800.GUI.ViewModel.UpdateWizard
{
    public static class FirmwareUtils
    {
        /// <summary>
        /// Adds every byte as an unsigned value into a long, so the sum cannot overflow for any
        /// array size; {0x01, 0xFF} gives 256 and an empty array gives 0.
        /// </summary>
        public static long UpdateCheckSum(this byte[] dataSent)
        {
            long checkSumValue = 0;

            foreach (byte btValue in dataSent)
            {
                checkSumValue += btValue;
            }

            return checkSumValue;
        }

        /// <summary>
        /// Returns three zero bytes followed by up to len bytes starting at index from, the same
        /// bytes GetDataToSendSecond builds; from 1000 with len 256 gives 259 bytes, and fewer when
        /// the file ends sooner.
        /// </summary>
        public static byte[] GetDataToFlashBlockSent(byte[] fileBytes, int from, int len)
        {
            System.Collections.Generic.List<byte> result = new System.Collections.Generic.List<byte> {
                0x00, 0x00, 0x00
            };

            int to = (from % int.MaxValue);
            // Any from below int.MaxValue gives a quotient of 0 and takes the first branch; from
            // equal to int.MaxValue gives 1 with to 0, and a quotient outside 0 to 2 adds nothing,
            // leaving only the prefix.
            int toDivided = from / int.MaxValue;

            if ( toDivided == 0 )
            {
                result.AddRange(fileBytes.Skip(to).Take( len ));
            }
            else if (toDivided == 1)
            {
                result.AddRange(fileBytes.Skip(int.MaxValue).Skip( to ).Take( len ));
            }
            else if (toDivided == 2)
            {
                result.AddRange(fileBytes.Skip(int.MaxValue).Skip(int.MaxValue).Skip( to ).Take( len ));
            }

            return result.ToArray();
        }

        /// <summary>
        /// Busy-waits on the calling thread until input milliseconds have passed by DateTime.Now;
        /// zero or a negative value returns after the first check.
        /// </summary>
        public static void Wait(int input)
        {
            DateTime d1 = DateTime.Now;
            do
            {
            } while (DateTime.Now - d1 < TimeSpan.FromMilliseconds(input));
        }

        /// <summary>
        /// Takes the same slice as GetDataToSendSecond but adds no prefix, so from 0 with len 4
        /// returns exactly the first four bytes.
        /// </summary>
        public static byte[] GetDataToSendFirst(this byte[] fileBytes, int from, int len)
        {
            System.Collections.Generic.List<byte> result = new System.Collections.Generic.List<byte>();

            var to = (from % int.MaxValue);
            var toDivided = from / int.MaxValue;

            if (toDivided == 0)
            {
                result.AddRange(fileBytes.Skip(to).Take(len));
            }
            else if (toDivided == 1)
            {
                result.AddRange(fileBytes.Skip(int.MaxValue).Skip(to).Take(len));
            }
            else if (toDivided == 2)
            {
                result.AddRange(fileBytes.Skip(int.MaxValue).Skip(int.MaxValue).Skip(to).Take(len));
            }

            return result.ToArray();
        }

        public static byte[] GetDataToSendSecond(this byte[] fileBytes, int from, int len)
        {
            System.Collections.Generic.List<byte> result = new System.Collections.Generic.List<byte> {
                0x00, 0x00, 0x00
            };

            var to = (from % int.MaxValue);
            var toDivided = from / int.MaxValue;

            if (toDivided == 0)
            {
                result.AddRange(fileBytes.Skip(to).Take(len));
            }
            else if (toDivided == 1)
            {
                result.AddRange(fileBytes.Skip(int.MaxValue).Skip(to).Take(len));
            }
            else if (toDivided == 2)
            {
                result.AddRange(fileBytes.Skip(int.MaxValue).Skip(int.MaxValue).Skip(to).Take(len));
            }

            return result.ToArray();
        }
    }
}
