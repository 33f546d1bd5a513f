/*
 * Wraps FslWinusb driver calls in static methods that share one set of pipe descriptors. An open
 * method finds a device by interface GUID, queries pipes 0 to 3 of alternate interface 0 into the
 * static sWinusb_ep fields, and sets a transfer-timeout policy. The read and write methods then
 * address those pipes by the stored PipeId, so an open must succeed first, and opening another
 * device overwrites the same fields. With bDebugMode set, every method returns true without
 * touching the driver, except the control transfers, which first require bJM60_Working.
 */
using System;
using log4net;
using FslWinusb;
using System.Reflection;

namespace LorneDex.WS800.Repository.Connection
{
    public class WinUSB
    {
        /// <summary>
        /// Receives the exceptions caught by the open methods, logged with an empty message.
        /// </summary>
        private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public static bool bPlotRightToLeft = false;
        public static bool bJM60_Working = false; // Cualquier operacion con el ws808 está en progreso

        public static bool bWindowsBussy = false;
        public static bool bootloader_working = false;
        public static bool datalogger_working = false;
        public static bool bridge_working = false;
        /// <summary>
        /// This flag is checked at the start of every driver call so that no USB traffic happens.
        /// The control methods check bJM60_Working before it, so they can still return false in
        /// debug mode.
        /// </summary>
        public static bool bDebugMode = false; // Para no enviar nada por usb

        /// <summary>
        /// Each write method clears bWrite_Good and each read method clears bRead_Good before its
        /// transfer; the outcome is reported only through the return value.
        /// </summary>
        public static bool bWrite_Good = false;
        public static bool bRead_Good = false;

        /// <summary>
        /// fnWinusb_Read_Pipe3 resets this to zero before each read on pipe 3.
        /// </summary>
        public static int icuentams = 0;
        public static byte[] baWinusb_buffer_out = new byte[16];
        public static byte[] baWinusb_buffer_out32 = new byte[32];

        public static byte[] baWinusb_buffer_in = new byte[16];
        public static byte[] baWinusb_buffer_in32 = new byte[32];

        // DESCRIPTORES DE USB
        public static FslWinusb.FslWinusb.USB_INTERFACE_DESCRIPTOR sWinusb = new FslWinusb.FslWinusb.USB_INTERFACE_DESCRIPTOR();
        /// <summary>
        /// fnWinusb_QueryPipe fills these fields for pipe indexes 0 to 3 during an open, and the
        /// read and write methods take PipeId from them. In debug mode they keep their default
        /// values.
        /// </summary>
        public static FslWinusb.FslWinusb.WINUSB_PIPE_INFORMATION sWinusb_ep0 = new FslWinusb.FslWinusb.WINUSB_PIPE_INFORMATION();
        public static FslWinusb.FslWinusb.WINUSB_PIPE_INFORMATION sWinusb_ep1 = new FslWinusb.FslWinusb.WINUSB_PIPE_INFORMATION();
        public static FslWinusb.FslWinusb.WINUSB_PIPE_INFORMATION sWinusb_ep2 = new FslWinusb.FslWinusb.WINUSB_PIPE_INFORMATION();
        public static FslWinusb.FslWinusb.WINUSB_PIPE_INFORMATION sWinusb_ep3 = new FslWinusb.FslWinusb.WINUSB_PIPE_INFORMATION();

        public static bool conectado = false;
        public static bool bgADC_started = false;

        /// <summary>
        /// Opens the device whose interface GUID is built below, configures its four pipes and
        /// returns true. Returns false when the device is not found or a driver call throws.
        /// </summary>
        public static bool fnWinusb_OpenConfig_DeviceL()
        {
            if (bDebugMode)
                return true;

            bool retorno = false;
            // Check if device is present with GUID id.

            FslWinusb.FslWinusb.GUID_APP guid = new FslWinusb.FslWinusb.GUID_APP()
            {
                DataA = -1479300210,
                DataB = 36689,
                DataC = 19598,
                Data0 = 135,
                Data1 = 43,
                Data2 = 62,
                Data3 = 127,
                Data4 = 83,
                Data5 = 204,
                Data6 = 241,
                Data7 = 130,
            };
            // An exception from any driver call is logged and yields false, but pipes queried
            // before it keep their new values.
            try
            {
                if (FslWinusb.FslWinusb.usb_open_device(guid)) // Try to open the device.
                {
                    // Query results are not checked, so a failed query leaves that field as it was
                    // and the open still reports success.
                    fnWinusb_QueryPipe(0, 0, ref sWinusb_ep0);
                    fnWinusb_QueryPipe(0, 1, ref sWinusb_ep1);
                    fnWinusb_QueryPipe(0, 2, ref sWinusb_ep2);  // Para recibir
                    fnWinusb_QueryPipe(0, 3, ref sWinusb_ep3);  // Para recibir
                                                                // Aquí ya están configurados los pipes
                    uint ui_Retorno;

                    // Each pipe gets the PIPE_TRANSFER_TIMEOUT policy with the argument 4, and
                    // both the out result and the return value are discarded.
                    FslWinusb.FslWinusb.usb_SetPipePolicy(sWinusb_ep0.PipeId, FslWinusb.FslWinusb.PIPE_TRANSFER_TIMEOUT, 4, out ui_Retorno);
                    FslWinusb.FslWinusb.usb_SetPipePolicy(sWinusb_ep1.PipeId, FslWinusb.FslWinusb.PIPE_TRANSFER_TIMEOUT, 4, out ui_Retorno);
                    FslWinusb.FslWinusb.usb_SetPipePolicy(sWinusb_ep2.PipeId, FslWinusb.FslWinusb.PIPE_TRANSFER_TIMEOUT, 4, out ui_Retorno);
                    FslWinusb.FslWinusb.usb_SetPipePolicy(sWinusb_ep3.PipeId, FslWinusb.FslWinusb.PIPE_TRANSFER_TIMEOUT, 4, out ui_Retorno);

                    // True here means only that usb_open_device succeeded.
                    retorno = true;
                }
            }
            catch (Exception ex)
            {
                logger.Error("", ex);
            }

            return retorno;
        }
        /// <summary>
        /// Runs the same sequence as fnWinusb_OpenConfig_DeviceL with a different interface GUID.
        /// It writes the same static pipe fields, so whichever open ran last decides which device
        /// the pipe methods talk to.
        /// </summary>
        public static bool fnWinusb_OpenConfig_DeviceD()
        {
            if (bDebugMode)
                return true;

            bool retorno = false;
            // Check if device is present with GUID id.

            FslWinusb.FslWinusb.GUID_APP guid = new FslWinusb.FslWinusb.GUID_APP()
            {
                DataA = 1467615838,
                DataB = 35218,
                DataC = 4572,
                Data0 = 131,
                Data1 = 20,
                Data2 = 8,
                Data3 = 0,
                Data4 = 32,
                Data5 = 12,
                Data6 = 154,
                Data7 = 102,
            };

            try
            {
                if (FslWinusb.FslWinusb.usb_open_device(guid)) // Try to open the device.
                {
                    fnWinusb_QueryPipe(0, 0, ref sWinusb_ep0);
                    fnWinusb_QueryPipe(0, 1, ref sWinusb_ep1);
                    fnWinusb_QueryPipe(0, 2, ref sWinusb_ep2);  // Para recibir
                    fnWinusb_QueryPipe(0, 3, ref sWinusb_ep3);  // Para recibir
                                                                // Aquí ya están configurados los pipes
                    uint ui_Retorno;

                    FslWinusb.FslWinusb.usb_SetPipePolicy(sWinusb_ep0.PipeId, FslWinusb.FslWinusb.PIPE_TRANSFER_TIMEOUT, 4, out ui_Retorno);
                    FslWinusb.FslWinusb.usb_SetPipePolicy(sWinusb_ep1.PipeId, FslWinusb.FslWinusb.PIPE_TRANSFER_TIMEOUT, 4, out ui_Retorno);
                    FslWinusb.FslWinusb.usb_SetPipePolicy(sWinusb_ep2.PipeId, FslWinusb.FslWinusb.PIPE_TRANSFER_TIMEOUT, 4, out ui_Retorno);
                    FslWinusb.FslWinusb.usb_SetPipePolicy(sWinusb_ep3.PipeId, FslWinusb.FslWinusb.PIPE_TRANSFER_TIMEOUT, 4, out ui_Retorno);

                    retorno = true;
                }
            }
            catch (Exception ex)
            {
                logger.Error("", ex);
            }

            return retorno;
        }

        /// <summary>
        /// Opens a third device GUID. Unlike the other two opens, it clears bJM60_Working first and
        /// sets the timeout policy on pipe 0 only.
        /// </summary>
        public static bool fnWinusb_OpenConfig_DeviceB()
        {
            if (bDebugMode)
                return true;

            bool retorno = false;
            // Cleared before the attempt, so fnWinusb_ControlOut and fnWinusb_ControlIn return
            // false after this call until the flag is set again, whether or not the open succeeds.
            bJM60_Working = false;
            // Check if device is present with GUID id.

            FslWinusb.FslWinusb.GUID_APP guid = new FslWinusb.FslWinusb.GUID_APP()
            {
                DataA = -1521613651,
                DataB = 57450,
                DataC = 18947,
                Data0 = 149,
                Data1 = 187,
                Data2 = 37,
                Data3 = 170,
                Data4 = 204,
                Data5 = 78,
                Data6 = 108,
                Data7 = 202,
            };
            try
            {
                if (FslWinusb.FslWinusb.usb_open_device(guid)) // Try to open the device.
                {
                    fnWinusb_QueryPipe(0, 0, ref sWinusb_ep0);
                    fnWinusb_QueryPipe(0, 1, ref sWinusb_ep1);
                    fnWinusb_QueryPipe(0, 2, ref sWinusb_ep2);  // Para recibir
                    fnWinusb_QueryPipe(0, 3, ref sWinusb_ep3);  // Para recibir
                                                                // Aquí ya están configurados los pipes
                    uint ui_Retorno;
                    // Only pipe 0 receives the timeout policy here.
                    FslWinusb.FslWinusb.usb_SetPipePolicy(sWinusb_ep0.PipeId, FslWinusb.FslWinusb.PIPE_TRANSFER_TIMEOUT, 4, out ui_Retorno);
                    retorno = true;
                }
            }
            catch (Exception ex)
            {
                logger.Error("", ex);
            }

            return retorno;
        }

        /// <summary>
        /// Passes straight to usb_QueryPipe; in debug mode it returns true and leaves
        /// PipeInformation unchanged.
        /// </summary>
        public static bool fnWinusb_QueryPipe(byte AlternateInterfaceNumber, byte PipeIndex, ref FslWinusb.FslWinusb.WINUSB_PIPE_INFORMATION PipeInformation)
        {
            if (bDebugMode)
                return true;

            return FslWinusb.FslWinusb.usb_QueryPipe(AlternateInterfaceNumber, PipeIndex, ref PipeInformation);
        }

        /// <summary>
        /// Asks the driver to write BufferLength bytes of Buffer to pipe 0 and succeeds only when
        /// exactly that many are reported written: asking for 16 and getting 12 returns false. The
        /// usb_WritePipe return value is ignored.
        /// </summary>
        public static bool fnWinusb_Write_Pipe0(byte[] Buffer, int BufferLength)
        {
            if (bDebugMode)
                return true;

            uint nBytesWrite = 0;
            bWrite_Good = false;
            FslWinusb.FslWinusb.usb_WritePipe(sWinusb_ep0.PipeId, ref Buffer, BufferLength, ref nBytesWrite);

            return (nBytesWrite == BufferLength);
        }
        /// <summary>
        /// Same contract as fnWinusb_Write_Pipe0, on pipe 1.
        /// </summary>
        public static bool fnWinusb_Write_Pipe1(byte[] Buffer, int BufferLength)
        {
            if (bDebugMode)
                return true;

            uint nBytesWrite = 0;
            bWrite_Good = false;
            FslWinusb.FslWinusb.usb_WritePipe(sWinusb_ep1.PipeId, ref Buffer, BufferLength, ref nBytesWrite);

            return (nBytesWrite == BufferLength);
        }
        /// <summary>
        /// Same contract, on pipe 2.
        /// </summary>
        public static bool fnWinusb_Write_Pipe2(byte[] Buffer, int BufferLength)
        {
            if (bDebugMode)
                return true;

            uint nBytesWrite = 0;
            bWrite_Good = false;
            FslWinusb.FslWinusb.usb_WritePipe(sWinusb_ep2.PipeId, ref Buffer, BufferLength, ref nBytesWrite);

            return (nBytesWrite == BufferLength);
        }
        /// <summary>
        /// Same contract, on pipe 3.
        /// </summary>
        public static bool fnWinusb_Write_Pipe3(byte[] Buffer, int BufferLength)
        {
            if (bDebugMode)
                return true;

            uint nBytesWrite = 0;
            bWrite_Good = false;
            FslWinusb.FslWinusb.usb_WritePipe(sWinusb_ep3.PipeId, ref Buffer, BufferLength, ref nBytesWrite);

            return (nBytesWrite == BufferLength);
        }
        /// <summary>
        /// Reads from pipe 0 into buffer_in and returns true only on an exact-length read: 16 of 16
        /// gives true, while a short read of 10 gives false. The usb_ReadPipe return value is
        /// ignored.
        /// </summary>
        public static bool fnWinusb_Read_Pipe0(ref byte[] buffer_in, int BufferLenght)
        {
            if (bDebugMode)
                return true;

            uint nBytesRead = 0;
            bRead_Good = false;

            FslWinusb.FslWinusb.usb_ReadPipe(sWinusb_ep0.PipeId, ref buffer_in, BufferLenght, ref nBytesRead);

            return (nBytesRead == BufferLenght);
        }

        /// <summary>
        /// Same contract as fnWinusb_Read_Pipe0, on pipe 1.
        /// </summary>
        public static bool fnWinusb_Read_Pipe1(ref byte[] buffer_in, int BufferLenght)
        {
            if (bDebugMode)
                return true;

            uint nBytesRead = 0;
            bRead_Good = false;

            FslWinusb.FslWinusb.usb_ReadPipe(sWinusb_ep1.PipeId, ref buffer_in, BufferLenght, ref nBytesRead);

            return (nBytesRead == BufferLenght);
        }
        /// <summary>
        /// Same contract, on pipe 2.
        /// </summary>
        public static bool fnWinusb_Read_Pipe2(ref byte[] buffer_in, int BufferLenght)
        {
            if (bDebugMode)
                return true;

            uint nBytesRead = 0;
            bRead_Good = false;

            FslWinusb.FslWinusb.usb_ReadPipe(sWinusb_ep2.PipeId, ref buffer_in, BufferLenght, ref nBytesRead);

            return (nBytesRead == BufferLenght);
        }
        /// <summary>
        /// Same contract on pipe 3, and it also resets icuentams before reading.
        /// </summary>
        public static bool fnWinusb_Read_Pipe3(ref byte[] buffer_in, int BufferLenght)
        {
            if (bDebugMode)
                return true;

            uint nBytesRead = 0;
            bRead_Good = false;
            icuentams = 0;

            FslWinusb.FslWinusb.usb_ReadPipe(sWinusb_ep3.PipeId, ref buffer_in, BufferLenght, ref nBytesRead);

            return (nBytesRead == BufferLenght);
        }

        /// <summary>
        /// Reports whether the driver can answer a device-information query. The returned data is
        /// discarded, so only success matters.
        /// </summary>
        public static bool fnWinusbAlive()
        {
            if (bDebugMode)
                return true;

            uint m_ulRead = 1;
            byte[] DeviceVersion = new byte[4];

            // Call the GetDeviceInformation function.
            return FslWinusb.FslWinusb.usb_QueryDeviceInformation(1, ref m_ulRead, ref DeviceVersion);
        }
        /// <summary>
        /// Sends a vendor control request with a data stage of longitud bytes from datos. It
        /// returns false at once unless bJM60_Working is set. Otherwise it returns true only when
        /// the transfer succeeds and exactly longitud bytes move.
        /// </summary>
        public static bool fnWinusb_ControlOut(byte comando, UInt16 valor, UInt16 indice, UInt16 longitud, byte[] datos)
        {
            if (!bJM60_Working)
            {
                return false;
            }
            if (bDebugMode)
                return true;

            FslWinusb.FslWinusb.WINUSB_SETUP_PACKET winusb_setup_packet = new FslWinusb.FslWinusb.WINUSB_SETUP_PACKET();
            uint temp = 0;
            winusb_setup_packet.RequestType = 0x40; // VENDOR | H2D
            winusb_setup_packet.Request = comando;
            winusb_setup_packet.Index = indice;
            winusb_setup_packet.Length = longitud;
            winusb_setup_packet.Value = valor;

            // temp receives the byte count the driver actually transferred, which is checked
            // against longitud below.
            bool resultado = FslWinusb.FslWinusb.usb_ControlTransfer(winusb_setup_packet, ref datos, longitud, ref temp);

            if ((longitud == temp) && resultado)
                return true;
            else
                return false;
        }
        /// <summary>
        /// Reads a vendor control request's data stage into datos, with the same bJM60_Working gate
        /// and exact-length rule as fnWinusb_ControlOut. Its index, value and length are bytes
        /// widened into the setup packet, and indice comes before valor, unlike in
        /// fnWinusb_ControlOut.
        /// </summary>
        public static bool fnWinusb_ControlIn(byte comando, byte indice, byte valor, byte longitud, ref byte[] datos)
        {
            if (!bJM60_Working)
            {
                return false;
            }
            if (bDebugMode)
                return true;

            FslWinusb.FslWinusb.WINUSB_SETUP_PACKET winusbsetuppacket = new FslWinusb.FslWinusb.WINUSB_SETUP_PACKET();
            uint uiEscritos = 0;
            // 0xC0 sets the device-to-host direction bit on a vendor request to the device,
            // mirroring 0x40 in fnWinusb_ControlOut.
            winusbsetuppacket.RequestType = 0xC0;
            winusbsetuppacket.Request = comando;
            winusbsetuppacket.Index = indice;
            winusbsetuppacket.Value = valor;
            winusbsetuppacket.Length = longitud;
            bool resultado = FslWinusb.FslWinusb.usb_ControlTransfer(winusbsetuppacket, ref datos, longitud, ref uiEscritos);

            // Asking for 8 bytes and receiving 6 returns false even when the transfer call itself
            // succeeded.
            if ((longitud == uiEscritos) && resultado)
                return true;
            else
                return false;
        }
    }
}
