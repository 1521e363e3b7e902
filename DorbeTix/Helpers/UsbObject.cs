/*
 * Wraps one USB port handle of a native library as a PrinterObject. The constructor creates the
 * handle, OpenPort and ClosePort open and close it, the ReadData and WriteData overloads move
 * bytes through it, and Dispose or the finalizer destroys it. All native calls share the usbport
 * field, so the handle is used only between construction and Dispose. Open failures are silent and
 * show only through IsOpen, while close and write failures throw with the native return code in
 * the message.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using System.Linq;

namespace DorbeTix.Helpers
{
    public class UsbObject : PrinterObject
    {
        #region Win32API

        private const string DllFile = "hprtio.dll";

        //定义hprtio函数
        [DllImport(DllFile, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        static extern int dalnerix_io_port_creator(ref IntPtr handle, byte[] setting);

        [DllImport(DllFile, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        static extern int dalnerix_io_port_destroy(IntPtr handle);

        [DllImport(DllFile, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        static extern int dalnerix_io_open(IntPtr handle);

        [DllImport(DllFile, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        static extern int dalnerix_io_close(IntPtr handle);

        [DllImport(DllFile, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        static extern int dalnerix_io_read(IntPtr handle, byte[] buf, int offset, int nBytesToRead, ref int pnBytesReaded);

        [DllImport(DllFile, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        static extern int dalnerix_io_write(IntPtr handle, byte[] buf, int offset, int buf_size, ref int writed_count);

        [DllImport(DllFile, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        static extern int dalnerix_io_control(IntPtr handle,
                                                           int controlid,
                                                           string valuename,
                                                           byte[] inbuf,
                                                           int inbuf_size,
                                                           byte[] outbuf,
                                                           int outbuf_size,
                                                           ref int returned);




        /// <summary>
        /// Only DALNERIX_SUCCESS and the IO_CONTROL ids are used in this class. The rest map return
        /// codes from the native library.
        /// </summary>
        private static class Constants
        {


            public const Int32 DALNERIX_SUCCESS = 0;


            public const Int32 DALNERIX_E_INVALID_PARAMETER = -1;
            public const Int32 DALNERIX_E_NOT_ENOUGH_BUFFER = -2;
            public const Int32 DALNERIX_E_INVALID_MODEL_TYPE = -3;
            public const Int32 DALNERIX_E_NOT_SUPPORT = -4;
            public const Int32 DALNERIX_E_BAD_HANDLE = -6;
            public const Int32 DALNERIX_E_NOT_IMPLEMENTED = -7;
            public const Int32 DALNERIX_E_INVALID_MODEL = -8;
            public const Int32 DALNERIX_E_NOT_ENOUGH_MEMORY = -9;
            public const Int32 DALNERIX_E_NOT_TARGET_PRINTER = -10;
            public const Int32 DALNERIX_E_INVALID_ENVIRONMENT = -11;
            public const Int32 DALNERIX_E_OPEN_FILE_ERROR = -20;
            public const Int32 DALNERIX_E_LOAD_IMAGE_ERROR = -21;
            public const Int32 DALNERIX_E_ANALYSIS_IMAGE_ERROR = -22;
            public const Int32 DALNERIX_E_IMAGE_BAD_SIZE = -25;
            public const Int32 DALNERIX_E_INVALID_DATA = -30;

            public const Int32 DALNERIX_E_BASE = -100;

            public const Int32 DALNERIX_E_DRIVER_INCORRECT_DATA = -101;
            public const Int32 DALNERIX_E_DRIVER_PRINTER_STATE_ERROR = -102;


            public const Int32 DALNERIX_E_IO_ERROR = -300;
            public const Int32 DALNERIX_E_IO_INVALID_SETTING = -301;
            public const Int32 DALNERIX_E_IO_NAME_TOO_LONG = -302;
            public const Int32 DALNERIX_E_IO_OS_VERSION_TOO_LOW = -304;

            public const Int32 DALNERIX_E_IO_INVALID_HANDLE = -308;
            public const Int32 DALNERIX_E_IO_PORT_NOT_OPEN = -309;
            public const Int32 DALNERIX_E_IO_PORT_ALREADY_OPEN = -310;
            public const Int32 DALNERIX_E_IO_OPEN_FAILED = -311;
            public const Int32 DALNERIX_E_IO_GETATTR_ERROR = -312;
            public const Int32 DALNERIX_E_IO_SETATTR_ERROR = -313;

            public const Int32 DALNERIX_E_IO_WRITE_FAILED = -321;
            public const Int32 DALNERIX_E_IO_WRITE_TIMEOUT = -322;
            public const Int32 DALNERIX_E_IO_READ_FAILED = -331;
            public const Int32 DALNERIX_E_IO_READ_TIMEOUT = -332;

            public const Int32 DALNERIX_E_IO_FLUSH_FAILED = -341;


            public const Int32 DALNERIX_E_IO_SERIAL_INVALID_BAUDRATE = -351;
            public const Int32 DALNERIX_E_IO_SERIAL_INVALID_HANDSHAKE = -352;
            public const Int32 DALNERIX_E_IO_SERIAL_INVALID_PARITY = -353;
            public const Int32 DALNERIX_E_IO_SERIAL_INVALID_BYTESIZE = -354;
            public const Int32 DALNERIX_E_IO_SERIAL_INVALID_STOPBITS = -355;
            public const Int32 DALNERIX_E_IO_SERIAL_INVALID_FLOWCONTROL = -356;

            public const Int32 DALNERIX_E_IO_EHTERNET_CONNECT_ABORT = -361;

            public const Int32 DALNERIX_E_IO_INVALID_USB_PATH = -371;
            public const Int32 DALNERIX_E_IO_USB_DEVICE_NOT_FOUND = -372;
            public const Int32 DALNERIX_E_IO_USB_DEVICE_BUSY = -373;

            /// <summary>
            /// Bounds of the range holding the LIBUSB-mapped codes listed below, -1101 through
            /// -1199.
            /// </summary>
            public const Int32 DALNERIX_E_IO_LIBUSB_E_START = -1100;
            public const Int32 DALNERIX_E_IO_LIBUSB_E_END = -1200;
            public const Int32 DALNERIX_E_LIBUSB_SUCCESS = -1101;
            public const Int32 DALNERIX_E_LIBUSB_ERROR_IO = -1102;
            public const Int32 DALNERIX_E_LIBUSB_ERROR_INVALID_PARAM = -1103;
            public const Int32 DALNERIX_E_LIBUSB_ERROR_ACCESS = -1104;
            public const Int32 DALNERIX_E_LIBUSB_ERROR_NO_DEVICE = -1105;
            public const Int32 DALNERIX_E_LIBUSB_ERROR_NOT_FOUND = -1106;
            public const Int32 DALNERIX_E_LIBUSB_ERROR_BUSY = -1107;
            public const Int32 DALNERIX_E_LIBUSB_ERROR_TIMEOUT = -1108;
            public const Int32 DALNERIX_E_LIBUSB_ERROR_OVERFLOW = -1109;
            public const Int32 DALNERIX_E_LIBUSB_ERROR_PIPE = -1110;
            public const Int32 DALNERIX_E_LIBUSB_ERROR_INTERRUPTED = -1111;
            public const Int32 DALNERIX_E_LIBUSB_ERROR_NO_MEM = -1112;
            public const Int32 DALNERIX_E_LIBUSB_ERROR_NOT_SUPPORTED = -1113;
            public const Int32 DALNERIX_E_LIBUSB_ERROR_OTHER = -1199;


            public const Int32 DALNERIX_E_MSR_TRACK_NOT_READY = -401;

            public const Int32 DALNERIX_E_SMART_CARD_NOT_READY = -411;

            public const Int32 DALNERIX_E_EH_SET_ERROR = -501;
            public const Int32 DALNERIX_E_EH_DECRYPT_ERROR = -511;



            /// <summary>
            /// Control ids passed as controlid to dalnerix_io_control; OpenPort sends 5 and,
            /// depending on its answer, 7.
            /// </summary>
            public const Int32 IO_CONTROL_LPT_GETREADSUPPORT = 2;
            public const Int32 IO_CONTROL_USB_ISUSBLPT = 5;
            public const Int32 IO_CONTROL_USB_USBLPTGETREADSUPPORT = 7;


        }


        #endregion

        /// <summary>
        /// Native port handle, filled by dalnerix_io_port_creator in the constructor. IntPtr.Zero
        /// marks it as destroyed, which makes any further Dispose a no-op.
        /// </summary>
        private IntPtr usbport = IntPtr.Zero;
        public const CharSet charSet = CharSet.Ansi;
        /// <summary>
        /// A non-zero return from the creator throws, so construction completes only when the
        /// creator reported success. PortType is set only after that.
        /// </summary>
        public UsbObject() : base()
        {
            int rtn = dalnerix_io_port_creator(ref usbport, Encoding.ASCII.GetBytes("USB"));
            if (rtn != Constants.DALNERIX_SUCCESS)
            {
                throw new Exception("USB error code:" + rtn.ToString());
            }

            PortType = Models.Enums.PrinterPortEnum.USB;
        }
        /// <summary>
        /// Dispose does not suppress finalization, so this also runs after an explicit Dispose,
        /// where the zero check makes it do nothing.
        /// </summary>
        ~UsbObject()
        {
            Dispose();
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only destroys the handle: it neither calls dalnerix_io_close nor clears IsOpen, so
        /// ClosePort, which needs the handle, has to come first if wanted.
        /// </summary>
        public override void Dispose()
        {
            if (usbport != IntPtr.Zero)
            {
                dalnerix_io_port_destroy(usbport);
                usbport = IntPtr.Zero;
            }
        }

        /// <summary>
        /// A failed open returns without throwing or touching IsOpen, and any exception is
        /// swallowed, so callers learn the outcome only from IsOpen.
        /// </summary>
        public override void OpenPort()
        {
            try
            {
                int rtn = dalnerix_io_open(usbport);
                if (rtn != Constants.DALNERIX_SUCCESS)
                {
                    return;
                }

                byte[] recvbuf = new byte[1];
                int retbytes = 0;

                // Zeroed first so that, if the query writes nothing back, the byte stays zero and
                // the read-support query below is skipped.
                recvbuf[0] = 0;
                dalnerix_io_control(usbport, Constants.IO_CONTROL_USB_ISUSBLPT, "", null, 0, recvbuf, 1, ref retbytes);

                // A non-zero answer to the ISUSBLPT query triggers the read-support query, which
                // writes into the same one-byte buffer.
                if (recvbuf[0] != 0)
                {
                    dalnerix_io_control(usbport, Constants.IO_CONTROL_USB_USBLPTGETREADSUPPORT, "", null, 0, recvbuf, 1, ref retbytes);
                }

                // IsOpen becomes true once dalnerix_io_open succeeds, whatever the control queries
                // returned.
                IsOpen = true;
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// A failed close throws before IsOpen is cleared, so the object still reports open.
        /// </summary>
        public override void ClosePort()
        {
            int rtn = dalnerix_io_close(usbport);
            if (rtn != Constants.DALNERIX_SUCCESS)
            {
                throw new Exception("USB error code:" + rtn.ToString());
            }
            IsOpen = false;
        }

        /// <summary>
        /// Clears pending input by reading until a short read and discarding the bytes.
        /// </summary>
        public override void ClearBuffer()
        {
            ReadData();
        }

        /// <summary>
        /// Reads 1024-byte chunks until one comes back shorter and concatenates them. If the reads
        /// return 1024, 1024 and 452, the result is 2500 bytes. Two full chunks followed by a read
        /// of 0 also stop the loop.
        /// </summary>
        public override byte[] ReadData()
        {
            List<byte> bytesR = new List<byte>();

            int bufLen = 1024;
            byte[] bReadByte;
            do
            {
                bReadByte = ReadData(bufLen);
                bytesR.AddRange(bReadByte);
            }
            while (bReadByte.Length >= bufLen);

            return bytesR.ToArray(); ;
        }
        /// <summary>
        /// The native return code is ignored. The result is the buffer trimmed to the reported
        /// count, so a read that reports 0 gives an empty array.
        /// </summary>
        public override byte[] ReadData(int intLength)
        {
            byte[] buf = new byte[intLength];
            int nBytesReaded = 0;
            dalnerix_io_read(usbport, buf, 0, buf.Length, ref nBytesReaded);
            byte[] bytes = new byte[nBytesReaded];
            Array.Copy(buf, bytes, bytes.Length);
            return bytes;
        }
        /// <summary>
        /// Same as ReadData(int), and also hands the reported count back through readCount.
        /// </summary>
        public override byte[] ReadData(int intLength, out int readCount)
        {
            byte[] buf = new byte[intLength];
            int nBytesReaded = 0;
            dalnerix_io_read(usbport, buf, 0, buf.Length, ref nBytesReaded);
            byte[] bytes = new byte[nBytesReaded];
            Array.Copy(buf, bytes, bytes.Length);
            readCount = nBytesReaded;
            return bytes;
        }

        public override void WriteData(byte[] byteData)
        {
            // Writes the whole array; a null array throws here.
            WriteData(byteData, 0, byteData.Length);
        }

        /// <summary>
        /// If a write fails while IsOpen is true, the port is closed with its result ignored,
        /// reopened through OpenPort, and the write retried once; a second failure throws. When
        /// IsOpen is false, the first failure throws. OpenPort swallows its own errors, so the
        /// retry's return code alone decides. Success is judged by the return code only;
        /// bytesWritten is not compared with intLength.
        /// </summary>
        public override void WriteData(byte[] byteData, int intOffset, int intLength)
        {
            int bytesWritten = 0;
            int rtn = dalnerix_io_write(usbport, byteData, intOffset, intLength, ref bytesWritten);
            if (rtn != Constants.DALNERIX_SUCCESS)
            {
                if(IsOpen)
                {
                    rtn = dalnerix_io_close(usbport);
                    OpenPort();
                    rtn = dalnerix_io_write(usbport, byteData, intOffset, intLength, ref bytesWritten);
                    if (rtn != Constants.DALNERIX_SUCCESS)
                    {
                        throw new Exception("USB error code:" + rtn.ToString());
                    }
                }
                else
                {
                    throw new Exception("USB error code:" + rtn.ToString());
                }
                
            }
        }
    }
}
