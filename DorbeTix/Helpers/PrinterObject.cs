/*
 * Wraps a printer connection, either a serial port or a TCP socket, behind one base class with
 * virtual open, close, clear, read and write methods whose base versions do nothing and return
 * null. CreatePrinterObject looks at the first comma-separated field of a settings string to pick
 * the subclass, and that subclass parses the remaining fields. Callers open the port before
 * reading or writing. Each subclass sets IsOpen, and WriteData checks it after a failed write to
 * decide whether to reopen the connection and retry once or rethrow. The parameterless ReadData
 * keeps reading 1024-byte chunks until a chunk comes back short.
 */
using DorbeTix.Models.Enums;
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace DorbeTix.Helpers
{
    /// <summary>
    /// Printer communication port object
    /// </summary>
    public class PrinterObject
    {
        #region Public property

        /// <summary>
        /// communication port
        /// </summary>
        public PrinterPortEnum PortType { get; set; }

        /// <summary>
        /// Whether the communication port is open
        /// </summary>
        public bool IsOpen { get; set; }

        #endregion

        #region Virtual method

        /// <summary>
        /// Open the communication port
        /// </summary>
        virtual public void OpenPort() { }

        /// <summary>
        /// Close the communication port
        /// </summary>
        virtual public void ClosePort() { }

        /// <summary>
        /// Release the resources of the communication port
        /// </summary>
        virtual public void Dispose() { }

        /// <summary>
        /// The base version has no buffer to clear, so it does nothing.
        /// </summary>
        virtual public void ClearBuffer() { }

        virtual public byte[] ReadData()
        {
            return null;
        }

        virtual public byte[] ReadData(int intLength)
        {
            return null;
        }

        /// <summary>
        /// The base version reports zero bytes read and returns null, not an empty array.
        /// </summary>
        virtual public byte[] ReadData(int intLength, out int readCount)
        {
            readCount = 0;
            return null;
        }

        virtual public void WriteData(byte[] byteData){ }

        virtual public void WriteData(byte[] byteData, int intOffset, int intLength) { }

        #endregion

        /// <summary>
        /// Returns an object instance corresponding to the communication port that parses the communication configuration string
        /// </summary>
        /// <param name="strPortSetting"></param>
        /// <returns></returns>
        public static PrinterObject CreatePrinterObject(string strPortSetting)
        {
            // The match ignores case and surrounding spaces: " com , COM3, 9600, None, 8, One"
            // yields "COM" and builds a SerialPortObject. A null setting throws
            // NullReferenceException here.
            switch (strPortSetting.Split(',')[0].Trim().ToUpper())
            {
                case "COM":
                    return new SerialPortObject(strPortSetting);
                case "USB":
                    return new UsbObject();
                case "TCP":
                    return new TcpObject(strPortSetting);
            }
            // Any other prefix, including an empty string, which Split turns into one empty field,
            // lands here.
            throw new Exception("Invalid param:" + strPortSetting);
        }
    }

    /// <summary>
    /// Serial port object
    /// </summary>
    public class SerialPortObject : PrinterObject
    {
        /// <summary>
        /// The port is created and configured in the constructor but is opened only by OpenPort.
        /// </summary>
        private SerialPort spt = new SerialPort();
        /// <summary>
        /// WriteDataByPacket never passes more than this many bytes to one SerialPort.Write call.
        /// </summary>
        private const int Max_Write_Packet_Size = 128;

        /// <summary>
        /// Create a serial object
        /// </summary>
        /// <param name="strPortSetting"></param>
        public SerialPortObject(string strPortSetting)
        {
            string[] arrCommSetting = strPortSetting.Split(',');
            // The setting needs at least six fields: type, port name, baud rate, parity, data bits
            // and stop bits. Any extra fields are ignored.
            if (arrCommSetting.Length < 6)
                throw new Exception("Invalid param:" + strPortSetting);
            spt.PortName = arrCommSetting[1].Trim();
            // int.Parse throws FormatException if the baud-rate or data-bits field is not a
            // number.
            spt.BaudRate = int.Parse(arrCommSetting[2].Trim());
            // Parity and stop bits are parsed case-insensitively from enum names, so "none" and
            // "One" are accepted. An unknown name throws ArgumentException.
            spt.Parity = (Parity)Enum.Parse(typeof(Parity), arrCommSetting[3].Trim(), true);
            spt.DataBits = int.Parse(arrCommSetting[4].Trim());
            spt.StopBits = (StopBits)Enum.Parse(typeof(StopBits), arrCommSetting[5].Trim(), true);

            // With one-second timeouts, a stalled read or write fails with a TimeoutException
            // instead of blocking.
            spt.ReadTimeout = 1000;
            spt.WriteTimeout = 1000;

            this.PortType = PrinterPortEnum.COM;
        }

        #region Communication object method

        /// <summary>
        /// Open the serial port
        /// </summary>
        public override void OpenPort()
        {
            // IsOpen becomes true only if Open succeeds. Open throws if the port is missing or
            // already in use.
            spt.Open();
            this.IsOpen = true;
        }

        public override void ClosePort()
        {
            spt.Close();
            this.IsOpen = false;
        }

        public override void Dispose()
        {
            // Dispose leaves IsOpen unchanged.
            spt.Dispose();
        }

        public override void ClearBuffer()
        {
            // Bytes waiting in both the receive and transmit buffers of the driver are thrown
            // away.
            spt.DiscardInBuffer();
            spt.DiscardOutBuffer();
        }

        public override byte[] ReadData()
        {
            List<byte> alResult = new List<byte>();
            int intPacketLength = 1024;
            byte[] bReaded;
            do
            {
                // Reading continues while a full chunk comes back. With 2500 bytes pending, the
                // reads return 1024, 1024 and 452 bytes, and the loop stops after 2500.
                bReaded = ReadData(intPacketLength);
                alResult.AddRange(bReaded);
            } while (bReaded.Length >= intPacketLength);
           
            return alResult.ToArray();
        }

        public override byte[] ReadData(int intLength)
        {
            int nReadLength = spt.BytesToRead;
            // The loop polls every 50 ms while fewer bytes than requested are waiting. It stops
            // once the count stops growing between two polls. For example, a request for 1024 with
            // 300 pending, still 300 after 50 ms, breaks and returns 300 bytes. With nothing
            // pending, it returns an empty array after one sleep.
            while (nReadLength < intLength)
            {
                Thread.Sleep(50);
                if (nReadLength == spt.BytesToRead)
                    break;
                nReadLength = spt.BytesToRead;
            }
            // More bytes may have arrived than were asked for, so the read is capped at intLength.
            // The rest stays in the driver buffer for the next call.
            if (nReadLength > intLength)
                nReadLength = intLength;
            byte[] bRD = new byte[nReadLength];
            spt.Read(bRD, 0, bRD.Length);

            return bRD;
        }

        public override byte[] ReadData(int intLength,out int readCount)
        {
            int nReadLength = spt.BytesToRead;
            while (nReadLength < intLength)
            {
                Thread.Sleep(50);
                if (nReadLength == spt.BytesToRead)
                    break;
                nReadLength = spt.BytesToRead;
            }
            if (nReadLength > intLength)
                nReadLength = intLength;
            byte[] bRD = new byte[nReadLength];
            spt.Read(bRD, 0, bRD.Length);
            // Same waiting and capping as ReadData(int), but the byte count is also returned
            // through readCount.
            readCount = nReadLength;
            return bRD;
        }

        public override void WriteData(byte[] byteData)
        {
            WriteData(byteData, 0, byteData.Length);
        }

        public override void WriteData(byte[] byteData, int intOffset, int intLength)
        {
            try
            {
                // On any failure while the port is marked open, the port is closed, reopened, and
                // the whole range is sent once more from intOffset. Packets that went out before
                // the failure are therefore sent again, and an exception from the second attempt
                // reaches the caller.
                WriteDataByPacket(byteData, intOffset, intLength);
            }
            catch (Exception e)
            {
                if(this.IsOpen)
                {
                    spt.Close();
                    this.OpenPort();
                    WriteDataByPacket(byteData, intOffset, intLength);
                }
                else
                {
                    // If the port was never opened, the original exception is rethrown to the
                    // caller.
                    throw e;
                }
            }
        }

        private void WriteDataByPacket(byte[] byteData, int intOffset, int intLength)
        {
            int nWritePos = intOffset;
            while (nWritePos < intOffset + intLength)
            {
                bool blBuffFree = true;
                // Before each packet, CTS is polled up to 1000 times with 5 ms sleeps, so the wait
                // lasts about five seconds at most.
                for (int i = 0; i < 1000; i++)
                {
                    if (spt.CtsHolding)
                    {
                        blBuffFree = false;
                        break;
                    }
                    else
                        Thread.Sleep(5);
                }
                // If CTS never rises, the write fails with a timeout instead of leaving the
                // remaining bytes unsent without a word.
                if (blBuffFree)
                {
                    throw new TimeoutException("CTS not raised");
                }

                int nWriteLength;
                // Writes are split into 128-byte packets. Offset 0 with length 300 gives writes of
                // 128, 128 and 44 bytes.
                if (nWritePos + Max_Write_Packet_Size < intOffset + intLength)
                    nWriteLength = Max_Write_Packet_Size;
                else
                    nWriteLength = intOffset + intLength - nWritePos;
                spt.Write(byteData, nWritePos, nWriteLength);

                nWritePos += nWriteLength;
            }
        }



        #endregion

        /// <summary>
        /// Get the serial port name in ascending order
        /// </summary>
        /// <returns>Get the serial port name</returns>
        public static string[] GetSerialPortList()
        {
            string[] sSerialPorts = SerialPort.GetPortNames();
            // Array.Sort uses culture-aware string comparison, so "COM10" sorts before "COM2".
            Array.Sort(sSerialPorts);
            return sSerialPorts;
        }
    }

    public class TcpObject : PrinterObject
    {

        #region Network related members

        private TcpClient tcpclient;
        private IPEndPoint ipepServer;

        #endregion

        /// <summary>
        /// Create a network object
        /// </summary>
        /// <param name="strPortSetting"></param>
        public TcpObject(string strPortSetting)
        {
            //TCP,IP Address, Port number
            string[] arrCommSetting = strPortSetting.Split(',');
            // The setting must be "TCP,address,port". IPAddress.Parse accepts only a literal IP
            // address, not a host name, and a bad address or port throws here.
            if (arrCommSetting.Length < 3)
                throw new Exception("Invalid param:" + strPortSetting);

            IPAddress ipAddress = IPAddress.Parse(arrCommSetting[1].Trim());
            ipepServer = new IPEndPoint(ipAddress, int.Parse(arrCommSetting[2].Trim()));
            PortType = PrinterPortEnum.NET;
        }

        #region Communication object method

        public override void OpenPort()
        {
            try
            {
                // The connection is made on open. Any error is caught without being rethrown, so
                // IsOpen keeps its previous value and tcpclient keeps its earlier instance.
                // Callers must check IsOpen to know whether the connection worked.
                tcpclient = new TcpClient(ipepServer.Address.ToString(), ipepServer.Port);
                // One-second receive and send timeouts stop a blocked socket read or write from
                // hanging indefinitely.
                tcpclient.ReceiveTimeout = 1000;
                tcpclient.SendTimeout = 1000;
                this.IsOpen = true;
            }
            catch (Exception)
            {
            }
        }

        public override void ClosePort()
        {
            // Nothing is done before the first OpenPort, because tcpclient is still null.
            if (tcpclient != null)
            {
                tcpclient.Close();
                this.IsOpen = false;
            }
        }

        public override void Dispose()
        {
            // Dispose closes the client but leaves IsOpen unchanged.
            if (tcpclient != null)
                tcpclient.Close();
        }

        public override void ClearBuffer()
        {
            // A socket has no buffer to discard, so clearing means reading and dropping whatever
            // input is pending.
            this.ReadData();
        }

        public override byte[] ReadData()
        {
            List<byte> alResult = new List<byte>();
            int intPacketLength = 1024;
            byte[] bReaded;
            do
            {
                // Uses the same chunk loop as the serial version, ending when a chunk comes back
                // shorter than 1024 bytes.
                bReaded = ReadData(intPacketLength);
                alResult.AddRange(bReaded);
            } while (bReaded.Length >= intPacketLength);

            return alResult.ToArray();
        }

        public override byte[] ReadData(int intLength)
        {
            NetworkStream ns = tcpclient.GetStream();

            // If no data is available, the method waits one 50 ms sleep. It reads only if data has
            // arrived by then, so an idle connection returns an empty array instead of blocking
            // for the receive timeout.
            if (!ns.DataAvailable)
                System.Threading.Thread.Sleep(50);

            byte[] bRecData = new byte[intLength];
            int reclen = 0;
            if (ns.DataAvailable)
                reclen = ns.Read(bRecData, 0, bRecData.Length);

            byte[] bResult = new byte[reclen];
            Array.Copy(bRecData, bResult, bResult.Length);

            return bResult;
        }

        public override byte[] ReadData(int intLength,out int readCount)
        {
            NetworkStream ns = tcpclient.GetStream();

            if (!ns.DataAvailable)
                System.Threading.Thread.Sleep(50);

            byte[] bRecData = new byte[intLength];
            int reclen = 0;
            if (ns.DataAvailable)
                reclen = ns.Read(bRecData, 0, bRecData.Length);

            byte[] bResult = new byte[reclen];
            Array.Copy(bRecData, bResult, bResult.Length);
            // Same as ReadData(int), with the received count also returned through readCount.
            readCount = reclen;
            return bResult;
        }

        public override void WriteData(byte[] byteData)
        {
            this.WriteData(byteData, 0, byteData.Length);
        }

        public override void WriteData(byte[] byteData, int intOffset, int intLength)
        {
            try
            {
                tcpclient.GetStream().Write(byteData, intOffset, intLength);
            }
            catch (Exception e)
            {
                // After a failed write while marked open, the client is closed, reopened and
                // written once more. Because OpenPort swallows connection errors, whatever the
                // second write throws goes to the caller.
                if (this.IsOpen)
                {
                    if (tcpclient != null)
                        tcpclient.Close();
                    this.OpenPort();
                    tcpclient.GetStream().Write(byteData, intOffset, intLength);
                }
                else
                {
                    throw e;
                }
            }
        }

        #endregion
    }
}
