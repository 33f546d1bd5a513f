/*
 * Common base for firmware updaters. A subclass supplies the file name, the device init command
 * and the Update routine. The base provides whole-file loading, progress events, a busy-wait delay
 * and big-endian byte conversion.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using LorneDex.WS800.Model.Command;
using LorneDex.WS800.Model.Connection;
using LorneDex.WS800.Model.Update;
using static System.Math;

namespace LorneDex.WS800.UpdateFirmware
{
    public abstract class UpdateFirmwareService
    {
        public delegate void UpdateEventDelegate(UpdateEventType type, params object[] parameters);

	    /// <summary>
	    /// These are the place values of the fourth, third and second bytes of a big-endian number:
	    /// 16777216, 65536 and 256.
	    /// </summary>
	    public static readonly int BYTE_4 = (int)Pow(2, 24);
		public static readonly int BYTE_3 = (int)Pow(2, 16);
		public static readonly int BYTE_2 = (int)Pow(2, 8);

		public static readonly string LorneDexVersion = @"LorneDex\Lornedex WS800 and DIALOG 20 Remote" + Path.DirectorySeparatorChar;

		public static readonly string CommonApplicationData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData)
            + Path.DirectorySeparatorChar + LorneDexVersion;

        public abstract string GetUpdateFile();

        /// <summary>
        /// GetUpdateFile must return a full path here. Only ByteDatos is filled, so FileSize is
        /// left at its default.
        /// </summary>
        public virtual FirmwareInfo LoadFirmwareFile()
        {
            var fileName = GetUpdateFile();

            var firmwareInfo = new FirmwareInfo
                               {
	                               ByteDatos = new List<byte>(File.ReadAllBytes(fileName))
                               };

            return firmwareInfo;
        }

        public int UpdatingSlot { get; set; }

        public CancellationTokenSource Token { get; set; }

        public event UpdateEventDelegate UpdateEventHandler;

        protected virtual void EventHandler(UpdateEventType type, params object[] parameters)
        {
            // With no subscribers, the event is silently skipped.
            UpdateEventHandler?.Invoke(type, parameters);
        }

        public abstract void Update();

        public abstract byte[] GetInitCommand();

        /// <summary>
        /// This spins on DateTime.Now without yielding, so the thread stays busy for the whole
        /// wait, unlike Thread.Sleep.
        /// </summary>
        public void Wait(long miliseconds)
        {
            DateTime start = DateTime.Now;
            TimeSpan _timeout;

            do
            {
                _timeout = DateTime.Now - start;
            } while (_timeout.TotalMilliseconds < miliseconds);
        }

        /// <summary>
        /// Writes the low size bytes, most significant first, and drops any higher bytes. For
        /// example, 0x012345 with size 3 gives 01 23 45, and with size 2 gives 23 45.
        /// </summary>
        public static List<byte> ConvertToByte(long value, int size)
        {
            var byteList = new List<byte>(size);
            while (size > 0)
            {
                size--;
                byteList.Add((byte)((value >> (8 * size)) & 0xFF));
            }

            return byteList;
        }
        public static List<byte> ConvertToByte(int value, int size)
        {
            var byteList = new List<byte>(size);
            while (size > 0)
            {
                size--;
                byteList.Add((byte)((value >> (8 * size)) & 0xFF));
            }

            return byteList;
        }
    }
}
