/*
 * Erases and reprograms a microcontroller over USB control transfers from an S19 firmware file
 * whose path is held in the static TXHubFile. subExecute runs the erase pass and then the
 * programming pass. Each pass first checks WinUSB.bJM60_Working. The erase walks fixed 512-byte
 * address blocks. Programming turns the file's S1 records into a queue of packets, each with up to
 * 8 data bytes, and sends them one by one. Both passes use the same send-then-poll handshake and
 * report progress through object arrays whose first element is a numeric code. A Test class drives
 * a serial connection by hand and holds several checksum helpers.
 */
using LorneDex.WS800.Common;
using LorneDex.WS800.Model;
using LorneDex.WS800.Model.Connection;
using LorneDex.WS800.Repository.Connection;
using log4net;
using RJCP.IO.Ports;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;

namespace LorneDex.WS800.Repository
{
    public class Bootloader
    {
        #region Singleton

        /// <summary>
        /// Each read of this property builds a new Bootloader. Only the static fields TXHubFile and
        /// logger are shared between the instances.
        /// </summary>
        public static Bootloader Instance
        {
            get { return new Bootloader(); }
        }

        #endregion

        /// <summary>
        /// subErase returns nothing and only reports its outcome through reporter, so programming
        /// starts whether or not the erase succeeded. The return value is the programming result
        /// alone.
        /// </summary>
        public bool subExecute(IProgress<Object[]> reporter)
        {
            subErase(reporter);
            return subProgram(reporter);
        }

        #region Variable Definition
        /// <summary>
        /// Path of the S19 file. It must be set before subExecute, because subProcesaArchivo opens
        /// it with a StreamReader.
        /// </summary>
        public static string TXHubFile;
        private readonly String enter = Environment.NewLine;
        /// <summary>
        /// Ends up holding the number of packets built by the most recent subProcesaArchivo call.
        /// </summary>
        int lineag;
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        #endregion
        //Subrutinas

        # region Erase Methods

        private void subErase(IProgress<Object[]> reporter)
        {
            // Without a working device, no reports are sent and the erase is skipped.
            if (!WinUSB.bJM60_Working)
            {
                logger.Debug("The JM60 is not Connected or is Not in a Bootloader Mode.");
                return;
            }
            // Code 1 carries a message key, 2 the address being handled, 3 a progress value, 4 a
            // completion key and 5 a total count. Code 6 is sent here with no payload.
            reporter.Report(new Object[] { 1, "BOOTLOADER_ERASING_START" });

            reporter.Report(new Object[] { 6, null });

            //Proceso de borrado
            logger.Debug("Erasing ... ");
            if (fnEraseMemory(reporter))
            {
                logger.Debug("Erasing Done");
                reporter.Report(new Object[] { 1, "BOOTLOADER_ERASING_OK" });
                reporter.Report(new Object[] { 4, "BOOTLOADER_ERASING_DONE" });
            }
            else
            {
                logger.Debug("Error while Erasing");
                reporter.Report(new Object[] { 1, "BOOTLOADER_ERASING_NOK" });
            }
        }

        /// <summary>
        /// Erases blocks from 0x1000 up to 0xFA00 in steps of 0x200, which is 118 blocks in all.
        /// The first block that fails all of its attempts stops the loop. The result is true only
        /// when the last block handled succeeded, or when debug mode is on.
        /// </summary>
        private static bool fnEraseMemory(IProgress<Object[]> reporter)
        {
            bool fnEraseMemoryRet = false;
            bool bEraseOK = false;

            //Erase RAM...
            for (ushort iEstado = 0x1000; iEstado <= 0xFA00; iEstado += 0x200)
            {
                // The block runs from iEstadoU to iEstadoU plus 0x1FF, so the block at 0x1200
                // covers 0x1200 to 0x13FF.
                ushort iEstadoU = iEstado;
                ushort iEstadoD = (ushort)(iEstado + 0x1FF);
                // Two blocks start later than their 512-byte boundary: 0x1000 starts at 0x10B0 and
                // 0x1800 starts at 0x1960. Their end addresses stay 0x11FF and 0x19FF.
                if (iEstadoU == 4096)
                {
                    iEstadoU = 0x10B0;
                }
                if (iEstadoU == 6144)
                {
                    iEstadoU = 0x1960;
                }
                // 0x82 is the request sent to erase a range, and 0x8F is the one-byte status read
                // polled afterwards. fnProgramar uses the same 0x8F poll.
                byte iComandoOut = 0x8F;
                byte iComandoOut2 = 0x82;
                bEraseOK = false;

                int iIntentos = 0;
                var txtLista = new Byte[0x8];

                int t = 0;
                int iContador = 0;
                // Up to three attempts are made for each block. The poll counter t is declared
                // outside this loop, so its value carries over from one attempt to the next.
                while ((!bEraseOK) & (iIntentos < 3))
                {
                    logger.Debug("0x" + Convert.ToString(iEstadoU, 16));
                    reporter.Report(new Object[] { 2, "0x" + Convert.ToString(iEstadoU, 16) });
                    // The end address is passed before the start address here, with a data length
                    // of 0.
                    if (WinUSB.fnWinusb_ControlOut(iComandoOut2, iEstadoD, iEstadoU, 0, txtLista))
                    {
                        while (t < 20 & !bEraseOK)
                        {
                            var iReadOK = WinUSB.fnWinusb_ControlIn(iComandoOut, 0, 0, 1, ref txtLista);
                            // In debug mode, every poll reads as success whatever the device
                            // answered.
                            if (WinUSB.bDebugMode) txtLista[0] = 0x1;
                            if (iReadOK & txtLista[0] == 1)
                            {
                                bEraseOK = true;
                                t = 0;
                                iContador++;
                            }
                            t++;
                        }
                        if (t >= 20)
                        {
                            logger.Debug("Timeout en Erase");
                        }
                    }
                    iIntentos++;
                }

                if (!bEraseOK)
                {
                    logger.Debug("Error while Erasing");
                    break;
                }
                else
                {
                    reporter.Report(new Object[] { 3, (iEstado / 64000 * 100 / 2) });
                }
            }
            // A block that failed all 3 tries ends the erase, so the result is false.
            if (bEraseOK) fnEraseMemoryRet = true;

            // Debug mode forces success even when a block failed.
            if (WinUSB.bDebugMode) fnEraseMemoryRet = true;

            return fnEraseMemoryRet;
        }

        #endregion

        //sub to program MCU
        private bool subProgram(IProgress<Object[]> reporter)
        {
            // Unlike subErase, this check returns false, so subExecute reports failure when no
            // device is present.
            if (!WinUSB.bJM60_Working)
            {
                logger.Debug("The JM60 is not Connected or is Not in a Bootloader Mode.");
                return false;
            }
            //Proceso de Programacion
            logger.Debug("Programming ... ");
            return subProgramMcu(reporter);

        }

        /// <summary>
        /// Builds the whole packet queue from the file before any transfer. Then it sends every
        /// packet with request 0x81 and reports a final key for success or failure.
        /// </summary>
        private bool subProgramMcu(IProgress<Object[]> reporter)
        {
            var txtpaso = subProcesaArchivo(reporter);
            reporter.Report(new Object[] { 1, "BOOTLOADER_PROGRAMMING_START" });//INICIA PROGRAMACION
            if (fnProgramar(0x81, txtpaso, reporter))
            {
                reporter.Report(new Object[] { 1, "BOOTLOADER_PROGRAMMING_COMPLETED" });//INICIA PROGRAMACION 100%
                logger.Debug("Programming Done");
                logger.Debug("Done!");
                return true;
            }
            reporter.Report(new Object[] { 1, "BOOTLOADER_PROGRAMMING_FAILED" });
            logger.Debug("Error HUB Programming");
            return false;
        }

        /// <summary>
        /// Reads the S19 file line by line and keeps only S1 records. Each record's data is cut
        /// into packets of at most 8 bytes, each packet as hex text: count, start address high and
        /// low, end address high and low, then the data. Example: an S1 record at 0x1960 with 10
        /// data bytes gives "0819601967" plus 16 data digits, then "0219681969" plus 4 data digits.
        /// </summary>
        private Queue<string> subProcesaArchivo(IProgress<Object[]> reporter)
        {
            var sArchivos = TXHubFile;
            //Procesar archivo S19 para mcu programming
            reporter.Report(new Object[] { 1, "BOOTLOADER_PROGRAMMING_INIT" });

            // Encoding.Default is the fallback, and the true argument lets a byte order mark
            // choose the encoding.
            StreamReader reader = new StreamReader(sArchivos, Encoding.Default, true);
            int lineanum = 0;
            Queue<String> txtpaso = new Queue<String>();
            while (reader.Peek() != -1)
            {
                String txt = reader.ReadLine();

                // Other record types (S0, S9 and so on) and empty lines are skipped.
                if (!string.IsNullOrEmpty(txt) && txt.Substring(0, 2).Equals("S1"))
                {
                    // In an S1 record, characters 2 to 3 are the byte count, 4 to 7 the 16-bit
                    // address, and then the data followed by a two-digit checksum. The
                    // Substring(8, Length - 10) call keeps only the data digits.
                    int ini1h = Convert.ToInt32(txt.Substring(4, 2), 16);
                    int ini1l = Convert.ToInt32(txt.Substring(6, 2), 16);
                    int dirini = (ini1h << 8) + ini1l;
                    int dirini2 = Convert.ToInt32(txt.Substring(2, 2), 16);
                    int dircom = dirini;
                    String data = txt.Substring(8, txt.Length - 10);
                    //Partir en grupos de 8 Hasta que se acaben...
                    string NuevaLinea = "";
                    int datcont = 0;
                    // Takes two hex digits (one byte) at a time. dircom counts the address one
                    // past the last byte taken, so dircom - 1 is the packet's end address.
                    while (data.Length > 0)
                    {
                        NuevaLinea = NuevaLinea + data.Substring(0, 2);
                        data = data.Substring(2);
                        dircom = dircom + 1;
                        datcont = datcont + 1;
                        // A full 8-byte packet is queued, and the next packet starts at the
                        // address right after it.
                        if (datcont >= 0x8)
                        {
                            int u = dirini / 256;
                            int d = dirini % 256;
                            int u2 = (dircom - 1) / 256;
                            int d2 = (dircom - 1) % 256;
                            StringBuilder newLine = new StringBuilder();
                            newLine.Append(fnHexa(datcont.ToString("X")));
                            newLine.Append(fnHexa(u.ToString("X")));
                            newLine.Append(fnHexa(d.ToString("X")));
                            newLine.Append(fnHexa(u2.ToString("X")));
                            newLine.Append(fnHexa(d2.ToString("X")));
                            newLine.Append(NuevaLinea);
                            txtpaso.Enqueue(newLine.ToString());
                            dirini = dircom;
                            datcont = 0;
                            lineanum = lineanum + 1;
                            NuevaLinea = "";
                        }
                    }
                    // Queues the leftover bytes (1 to 7) of a record whose data length is not a
                    // multiple of 8.
                    if (datcont > 0)
                    {
                        int u40 = dirini / 256;
                        int d41 = dirini % 256;
                        int u53 = (dircom - 1) / 256;
                        int d54 = (dircom - 1) % 256;
                        StringBuilder newLine = new StringBuilder();
                        newLine.Append(fnHexa(datcont.ToString("X")));
                        newLine.Append(fnHexa(u40.ToString("X")));
                        newLine.Append(fnHexa(d41.ToString("X")));
                        newLine.Append(fnHexa(u53.ToString("X")));
                        newLine.Append(fnHexa(d54.ToString("X")));
                        newLine.Append(NuevaLinea);
                        txtpaso.Enqueue(newLine.ToString());
                        lineanum = lineanum + 1;
                    }

                    //Proceso para contabilizar lineas
                    lineag = lineanum + 1;
                }

            }
            // Every queued packet is built before any USB transfer begins.
            reader.Close();

            //Proceso para contabilizar lineas
            lineag = lineanum;

            return txtpaso;
        }

        /// <summary>
        /// Sends each queued packet with request iComando, passing the start and end address, the
        /// byte count as the length, and an 8-byte buffer. After each send it polls 0x8F for a
        /// status byte of 1. A packet that fails all three attempts returns false at once and
        /// leaves the rest of the queue unsent. An empty queue returns false.
        /// </summary>
        private bool fnProgramar(int iComando, Queue<String> txtpaso, IProgress<Object[]> reporter)
        {
            int nocom = txtpaso.Count;
            // Code 5 gives the total packet count, so later code-3 reports (packets done) can be
            // read against it.
            reporter.Report(new Object[] { 5, nocom });

            byte[] txtLista = new Byte[8];
            bool isCmdOk = false;
            int BlkCountIntentos = 0;
            while (txtpaso.Count > 0)
            {
                string strline = txtpaso.Dequeue();
                // The first five hex pairs are decoded back into the count, the start address and
                // the end address. For "0819601967…" this gives count 8, start 0x1960 and end
                // 0x1967.
                ushort iComandoOut = (ushort)Convert.ToInt32(strline.Substring(0, 2), 16);
                ushort iEstadoU = (ushort)((Convert.ToInt32(strline.Substring(2, 2), 16) << 8) + Convert.ToInt32(strline.Substring(4, 2), 16));
                ushort iEstadoD = (ushort)((Convert.ToInt32(strline.Substring(6, 2), 16) << 8) + Convert.ToInt32(strline.Substring(8, 2), 16));

                // Unused slots stay 0xFF, so a 2-byte packet is sent as 2 data bytes followed by
                // six 0xFF bytes.
                for (int data = 0; data <= 7; data++)
                {
                    txtLista[data] = 0xFF;
                }
                // Data digits start at character 10, right after the 10-character header.
                for (int data = 0; data <= iComandoOut - 1; data++)
                {
                    string byteinput = strline.Substring((data * 2) + 10 + 1 - 1, 2);
                    txtLista[data] = (Byte)Convert.ToInt32(byteinput, 16);
                }

                Byte iComandoIn = 0x8f;
                isCmdOk = false;
                int i = 0;
                // Three attempts, each with up to 20 status polls; here t is reset for every
                // attempt.
                while ((!isCmdOk) & (i < 3))
                {
                    reporter.Report(new Object[] { 2, "0x" + Convert.ToString(iEstadoU, 16) });
                    if (WinUSB.fnWinusb_ControlOut((byte)iComando, iEstadoU, iEstadoD, iComandoOut, txtLista))
                    {
                        var t = 0;
                        while (t < 20 & !isCmdOk)
                        {
                            // The status read is written into txtLista, the same buffer that holds
                            // the packet data.
                            var iReadOK = WinUSB.fnWinusb_ControlIn(iComandoIn, 0, 0, 1, ref txtLista);
                            if (iReadOK & txtLista[0] == 1)
                            {
                                isCmdOk = true;
                                t = 0;
                            }
                            else
                            {
                                isCmdOk = false;
                            }
                            if (txtLista[0] == 0xFF && t > 19)
                            {
                                return false;
                            }
                            t++;
                        }
                        if (t >= 20)
                        {
                            logger.Debug("Timeout.");
                        }
                    }
                    i++;
                }
            // A packet that fails all 3 attempts ends the programming run with false.
            if (!isCmdOk)
                return false;
            if (i<3)
                {
                    BlkCountIntentos++;
                    // Progress equals packets taken from the queue. With 50 packets and 49 left,
                    // it reports 1.
                    reporter.Report(new Object[] { 3, (nocom - txtpaso.Count) });
                }
            }
            // Reached only when every packet succeeded, so the value is true unless the queue was
            // empty.
            return isCmdOk;
        }

        /// <summary>
        /// Pads single-digit hex to two digits: 8.ToString("X") is "8" and becomes "08". Every
        /// value passed here is 255 or less, so the result is always two digits.
        /// </summary>
        private String fnHexa(string hexValue)
        {
            return hexValue.Length == 1 ? "0" + hexValue : hexValue;
        }

    }

    #region Testing JM60 Bootloader through Connection


    /// <summary>
    /// Manual console driver for a receiver on a serial port, plus checksum helpers. Frames start
    /// with 0xFD, end with 0xFE, and are byte[4] + 6 bytes long.
    /// </summary>
    class Test
    {
        /// <summary>
        /// Opens COM15 in Renlato mode and sends two frames two seconds apart. After another two
        /// seconds it does a single Receive and prints whatever bytes came back.
        /// </summary>
        public static void Main()
        {
            IConnection tmp = ConnectionManager.Instance.CreateConnection("COM15", LorneDex.WS800.Model.SystemStatus.ConnectionType.Com, ReceiverMode.Renlato, false);
            byte[] input = new byte[1];
            byte[] data = new byte[1];
          
            System.Threading.Thread.Sleep(2000);
            // Byte 4 is 0x01, so this frame is 1 + 6 = 7 bytes long.
            byte[] buffer = { 0xFD, 0x00, 0x00, 0x04, 0x01, 0x01, 0xFE };
            Console.Write("Sent Mute: ");
            foreach (var o in buffer)
                Console.Write(o + " ");
            Console.WriteLine();
            tmp.Write(buffer, false);

            System.Threading.Thread.Sleep(2000);
            // Byte 4 is 0x00, so this frame has no payload and is 6 bytes long.
            buffer = new byte[6] { 0xFD, 0x00, 0x00, 0x01, 0x00, 0xFE };
            tmp.Write(buffer, false);

            System.Threading.Thread.Sleep(2000);
            // One read only; a reply that arrives later, or in several pieces, is not seen here.
            buffer = tmp.Receive();
            if (buffer != null)
            {
                Console.Write("Received ReadStatus: ");
                foreach (var o in buffer)
                    Console.Write(o + " ");
            }
            Console.WriteLine();
            Console.Read();
            Console.Read();
        }


        //---------- CRC -----------
        static long checksum(byte[] list)
        {
            // Fletcher-16: two running sums mod 255, with the second sum in the high byte. For {1,
            // 2}, c0 goes 1 then 3 and c1 goes 1 then 4, giving 0x0403.
            int c0 = 0;
            int c1 = 0;
            foreach (UInt32 item in list)
            {
                c0 = (c0 + (int)item) % 255;
                c1 = (c1 + c0) % 255;
            }

            return ((long)c1 << 8 | (long)c0);
        }

        /// <summary>
        /// Turns hex text into bytes two digits at a time: "0A1B" gives {0x0A, 0x1B}. An odd
        /// trailing digit is dropped.
        /// </summary>
        static byte[] HexToBytes(string input)
        {
            byte[] result = new byte[input.Length / 2];
            for (int i = 0; i < result.Length; i++)
            {
                result[i] = Convert.ToByte(input.Substring(2 * i, 2), 16);
            }
            return result;
        }

        /// <summary>
        /// Bitwise CRC-16/MODBUS: start value 0xFFFF and reflected polynomial 0xA001. The result is
        /// returned low byte first; for the ASCII bytes "123456789" the CRC is 0x4B37, returned as
        /// {0x37, 0x4B}.
        /// </summary>
        static byte[] crc16(byte[] data)
        {
            byte[] result = new byte[2];
            UInt16 checkSum = 0xFFFF;

            for (int i = 0; i < data.Length; i++)
            {
                checkSum ^= data[i];

                for (int bitIndex = 0; bitIndex < 8; ++bitIndex)
                {
                    if ((checkSum & 0x0001) == 0x0001)
                        checkSum = (UInt16)((checkSum >> 1) ^ 0xA001);
                    else
                        checkSum = (UInt16)(checkSum >> 1);
                }
            }
            result[1] = (byte)((checkSum >> 8) & 0xFF);
            result[0] = (byte)(checkSum & 0xFF);
            return result;

        }

        /// <summary>
        /// Table-driven reflected CRC-16 with polynomial 0xA001 and start value 0 (CRC-16/ARC). For
        /// "123456789" it gives 0xBB3D.
        /// </summary>
        public static class Crc16
        {
            const ushort polynomial = 0xA001;
            static readonly ushort[] table = new ushort[256];

            /// <summary>
            /// Each byte is XORed into the low byte of the CRC to pick a table entry, and the CRC
            /// shifts right by 8.
            /// </summary>
            public static ushort ComputeChecksum(byte[] bytes)
            {
                ushort crc = 0;
                for (int i = 0; i < bytes.Length; ++i)
                {
                    byte index = (byte)(crc ^ bytes[i]);
                    crc = (ushort)((crc >> 8) ^ table[index]);
                }
                return crc;
            }

            /// <summary>
            /// Runs once before first use and fills all 256 entries. Entry i is the CRC of byte i
            /// after eight reflected shift-and-XOR steps.
            /// </summary>
            static Crc16()
            {
                ushort value;
                ushort temp;
                for (ushort i = 0; i < table.Length; ++i)
                {
                    value = 0;
                    temp = i;
                    for (byte j = 0; j < 8; ++j)
                    {
                        if (((value ^ temp) & 0x0001) != 0)
                        {
                            value = (ushort)((value >> 1) ^ polynomial);
                        }
                        else
                        {
                            value >>= 1;
                        }
                        temp >>= 1;
                    }
                    table[i] = value;
                }
            }
        }


        //used to load table and create initial crc value 
        public enum InitialCrcValue { Zeros = 0, NonZero1 = 0xffff, NonZero2 = 0x1D0F }

        /// <summary>
        /// Table-driven, non-reflected CRC-16 with polynomial 0x1021 (4129). The start value comes
        /// from InitialCrcValue: 0xFFFF gives CRC-16/CCITT-FALSE (0x29B1 for "123456789") and 0
        /// gives XMODEM (0x31C3).
        /// </summary>
        public class Crc16Ccitt
        {
            const ushort poly = 4129;
            readonly ushort[] table = new ushort[256];
            readonly ushort initialValue;

            public ushort ComputeChecksum(byte[] bytes)
            {
                ushort crc = initialValue;
                for (int i = 0; i < bytes.Length; ++i)
                {
                    // The high byte of the CRC is XORed with the input byte to index the table,
                    // and the CRC shifts left by 8. The cast drops the bits shifted past 16.
                    crc = (ushort)((crc << 8) ^ table[((crc >> 8) ^ (0xff & bytes[i]))]);
                }
                return crc;
            }

            /// <summary>
            /// BitConverter uses the machine's byte order, so on a little-endian host the low byte
            /// comes first.
            /// </summary>
            public byte[] ComputeChecksumBytes(byte[] bytes)
            {
                return BitConverter.GetBytes(ComputeChecksum(bytes));
            }

            /// <summary>
            /// Each table entry is built from i shifted into the high byte, followed by eight
            /// MSB-first shift-and-XOR steps.
            /// </summary>
            public Crc16Ccitt(InitialCrcValue initialValue)
            {
                this.initialValue = (ushort)initialValue;
                {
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
                }
            }
        }
    }




    #endregion
}
