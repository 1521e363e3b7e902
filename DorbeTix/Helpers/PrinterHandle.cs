/*
 * Sends firmware and font files to a printer through a PrinterObject port and reports each stage
 * through the DownloadAction event. SetPrinter must supply and open the port first. Every read,
 * write and transfer goes through that single printer field, and Dispose releases it. Four of the
 * transfer routines restart the link by closing and reopening the port, split the file into
 * packets framed with a fixed header, offset, length and CRC32, and send each packet up to four
 * times until an 8-byte reply matches. PrinterUpdate_Industry instead streams 4096-byte blocks
 * after one handshake and reads no reply per block.
 */
using DorbeTix.Models.Enums;
using System;
using System.Text;
using System.Threading;
using System.IO;

namespace DorbeTix.Helpers
{
    /// <summary>
    /// Owns one PrinterObject at a time. None of its members guard against a missing printer, so
    /// SetPrinter has to run before any read, write or update call.
    /// </summary>
    public class PrinterHandle
    {
        /// <summary>
        /// ActionParam is null for most statuses. For Start and Progress it is an object array
        /// holding a "xKB/yKB" string and an int count. For Exception it is an array holding the
        /// exception message.
        /// </summary>
        public delegate void DownloadActionDelegate(DownloadStatusEnum ActionType, object ActionParam);
        /// <summary>
        /// The update methods raise this directly at every stage, so a handler should be attached
        /// before any of them runs.
        /// </summary>
        public event DownloadActionDelegate DownloadAction;

        /// <summary>
        /// Detaches every handler, leaving DownloadAction null. Callers can then reuse the instance
        /// without the earlier listeners still receiving status.
        /// </summary>
        public void ClearDelegate()
        {
            if (DownloadAction != null)
            {
                // GetInvocationList returns a separate array, so removing handlers inside the loop
                // leaves the iteration intact.
                Delegate[] delegates = DownloadAction.GetInvocationList();
                foreach (Delegate d in delegates)
                {
                    DownloadAction -= d as DownloadActionDelegate;
                }
            }
        }

        /// <summary>
        /// Shared by every member. It is set and opened by SetPrinter, and cleared to null by
        /// Dispose.
        /// </summary>
        private PrinterObject printer = null;
        /// <summary>  
        /// 停止升级为true，继续升级为false 
        /// </summary>  
        public bool StopFlag
        {
            // Only PrinterUpdate_Bin and PrinterUpdate_Bin_R42P read this, before each packet and
            // in their retry and read loops. The Bluetooth, Industry and font transfers ignore it.
            get;
            set;
        }
        /// <summary>
        /// Leaves printer null. SetPrinter supplies the port.
        /// </summary>
        public PrinterHandle()
        {
            
        }

        /// <summary>
        /// 设置打印机并打开端口
        /// </summary>
        /// <param name="printer"></param>
        public void SetPrinter(PrinterObject printer)
        {
            this.printer = printer;
            // The port is opened here, so the update methods normally find it open. They still
            // reopen it if IsOpen is false.
            this.printer.OpenPort();
        }



        /// <summary>
        /// 读取数据
        /// </summary>
        /// <returns></returns>
        public byte[] ReadData()
        {
            // Passes straight through to the current printer, as do WriteData and ClearBuffer
            // below. There is no null check, so these need SetPrinter first.
            return this.printer.ReadData();
        }

        /// <summary>
        /// 写入数据
        /// </summary>
        /// <param name="byteData"></param>
        public void WriteData(byte[] byteData)
        {
            this.printer.WriteData(byteData);
        }

        /// <summary>
        /// 清空缓存
        /// </summary>
        public void ClearBuffer()
        {
            this.printer.ClearBuffer();
        }


        /// <summary>
        /// 销毁打印机
        /// </summary>
        public void Dispose()
        {
            // The port is closed before the object is disposed. Nulling the field makes a second
            // Dispose do nothing, but any later member other than SetPrinter then has no printer
            // to use.
            if (printer != null)
            {
                printer.ClosePort();
                printer.Dispose();
                printer = null;
            }
        }



        #region 升级
        /// <summary>
        /// 通过蓝牙方式升级
        /// </summary>
        /// <param name="fileName"></param>
        public void PrinterUpdate_Bluetooth(string fileName)
        {
            try
            {
                // A fixed size is used here because the Bluetooth path does not query pack_length.
                UInt32 intPacketSize = 2016;
                long lngFinishedSize = 0;
                int intNum = 0;
                var restartFlag = false;



                // The file is opened before the port is touched, so a missing file throws straight
                // into the outer catch and is reported as Exception.
                using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read))
                {


                    //重启打印机
                    if (!printer.IsOpen)
                    {
                        printer.OpenPort();
                    }



                    // No enter-update command is sent. The restart is only this close followed by
                    // the reopen loop.
                    printer.ClosePort();
                    // Up to ten reopen attempts, each after a 1 s pause. The first OpenPort that
                    // doesn't throw sets restartFlag and stops the loop, so a failed restart takes
                    // about 10 s.
                    for (int i = 0; i < 10; i++)
                    {
                        Thread.Sleep(1000);
                        try
                        {
                            printer.OpenPort();
                            restartFlag = true;
                            break;
                        }
                        catch
                        {

                        }

                    }
                    if (!restartFlag)
                    {
                        //重启打印机失败，显示提示信息
                        DownloadAction(DownloadStatusEnum.RestartPrinterFailed, null);
                        return;
                    }

                    //从机响应[1-3次]，为0，代表应答；否则超时
                    byte[] recvBuf = null;


                    // Packet count rounds up. For example, a 5000-byte file gives ceil(5000 /
                    // 2016) = 3 packets.
                    int intCycles = System.Convert.ToInt32(Math.Ceiling(System.Convert.ToDouble(fs.Length) / System.Convert.ToDouble(intPacketSize)));
                    int intLen = (int)fs.Length;
                    // An empty file ends here with FileIsNull, before any Start status.
                    if (intLen == 0)
                    {
                        this.DownloadAction(DownloadStatusEnum.FileIsNull, null);
                        return;
                    }
                    // The total shown is ceil(KB + 1). For 5000 bytes that is ceil(4.88 + 1) = 6.
                    // The count passed is the packet count plus one.
                    this.DownloadAction(DownloadStatusEnum.Start, new object[] { string.Format("{0}KB/{1}KB", 0, Math.Ceiling((fs.Length / 1024.0) + 1)), intCycles + 1 });

                    // The 19-byte header is 7 fixed bytes followed by three 4-byte fields, at
                    // offsets 7, 11 and 15.
                    byte isendLen = 19;
                    byte[] bytesSend = null;
                    recvBuf = new byte[8];

                    restartFlag = false;
                    for (int i = 0; i < intCycles; i++)
                    {
                        int j;
                        // Every packet but the last takes a full 2016 bytes. For 5000 bytes, j is
                        // 2016, 2016, and then the remaining 968.
                        if (intLen > intPacketSize)
                        {
                            j = (int)intPacketSize;
                            intLen -= j;
                        }
                        else
                        {
                            j = intLen;
                        }

                        // A new array is built for each packet because its length depends on j.
                        bytesSend = new byte[isendLen + j];
                        bytesSend[0] = 0x1B;
                        bytesSend[1] = 0x1D;
                        bytesSend[2] = 0x3F;
                        bytesSend[3] = 0x30;
                        bytesSend[4] = 0x31;
                        bytesSend[5] = 0x0A;
                        bytesSend[6] = 0x00;

                        if (j > 0)
                            fs.Read(bytesSend, isendLen, j);

                        // The offset is the packet index times 2016, written low byte first by
                        // Int32ToByteArray. Packet 2 therefore carries offset 4032.
                        Int32ToByteArray(i * (int)intPacketSize, bytesSend, 7);
                        Int32ToByteArray(j, bytesSend, 11);
                        // The checksum is computed from the payload start, isendLen, over j bytes,
                        // so the header fields are not covered by it.
                        Int32ToByteArray((int)CheckCrc.GetCrc32_1(bytesSend, isendLen, (uint)j), bytesSend, 15);

                        int k = 0;
                        // The loop runs with k = 0, 1, 2 and 3, so the same packet is sent at most
                        // four times.
                        do
                        {
                            try
                            {
                                int iread = 0;
                                int iWillRead = recvBuf.Length;
                                int doCount = 0;
                                // Clearing the buffer keeps bytes from an earlier attempt from
                                // satisfying the reply check below.
                                for (int m = 0; m < recvBuf.Length; m++)
                                {
                                    recvBuf[m] = 0;
                                }

                                printer.WriteData(bytesSend, 0, bytesSend.Length);
                                // The last packet waits 4500 ms before reading. Every other packet
                                // waits only 50 ms.
                                if (i == intCycles - 1)
                                {
                                    Thread.Sleep(4500);
                                }
                                else
                                {
                                    Thread.Sleep(50);
                                }
                                int willReadCount = 0;
                                // Up to five reads, with pauses of 30, 60, 90, 120 and 150 ms
                                // while bytes are still missing. A timeout counts as a read that
                                // returned nothing.
                                do
                                {
                                    try
                                    {
                                        willReadCount = 0;
                                        // Each read is put after the bytes gathered so far, so a
                                        // reply that arrives in pieces is checked whole.
                                        Array.Copy(printer.ReadData(iWillRead, out willReadCount), 0, recvBuf, iread, willReadCount);
                                        iread += willReadCount;
                                        iWillRead -= willReadCount;
                                    }
                                    catch (TimeoutException ep)
                                    {
                                    }
                                    if (iWillRead > 0)
                                    {
                                        Thread.Sleep((++doCount) * 30);
                                    }

                                } while ((iWillRead > 0) && (doCount < 5));
                                // An incomplete reply is reported here and then still checked.
                                // SlaveResponseFailed can therefore be raised more than once for
                                // one packet.
                                if (iWillRead > 0)
                                    this.DownloadAction(DownloadStatusEnum.SlaveResponseFailed, null);

                                // Only the first three bytes and the last byte of the 8-byte reply
                                // are tested. Any other reply leads to a resend.
                                restartFlag = recvBuf[0] == 0x1B && recvBuf[1] == 0x1C && recvBuf[2] == 0x26 && recvBuf[7] == 0x00;
                            }
                            catch (Exception ep)
                            {
                                restartFlag = false;
                                // Rethrowing leaves the packet loop, and the outer catch reports
                                // the message as Exception.
                                throw ep;
                            }

                            if (restartFlag)
                                break;
                        } while (k++ < 3);

                        // A packet still unacknowledged after the retries ends the transfer, as in
                        // PrinterUpdate_Bin.
                        if (!restartFlag)
                        {
                            this.DownloadAction(DownloadStatusEnum.SlaveResponseFailed, null);
                            return;
                        }

                        // Completed KB is rounded up, so 2016 bytes shows as 2KB. The int count
                        // starts at 0 here, while Start announced packet count plus one.
                        lngFinishedSize += (long)j;
                        this.DownloadAction(DownloadStatusEnum.Progress, new object[] { string.Format("{0}KB/{1}KB", Math.Ceiling(lngFinishedSize / 1024.0), Math.Ceiling((fs.Length / 1024.0) + 1)), intNum++ });
                    }

                    fs.Close();

                    this.DownloadAction(DownloadStatusEnum.Success, null);
                }
            }
            catch (Exception ex)
            {
                // Any exception during the transfer, including file and port errors, is reported
                // as Exception with its message. It is not rethrown.
                this.DownloadAction(DownloadStatusEnum.Exception, new object[] { ex.Message });
            }
        }


        /// <summary>
        /// 通过串口的方式执行bin文件升级打印机程序
        /// </summary>
        /// <returns></returns>
        public bool PrinterUpdate_Bin(string strFilePath)
        {

            // 1B 1C 26 20 56 31 20 64 6F 20 22 6F 74 61 22 0D 0A + 数据包偏移(uint32_t) + 数据包长度(uint32_t) + CRC32 + 数据包数据
            try
            {
                // This is only a starting value. GetValueParam below replaces it with the size the
                // printer reports.
                UInt32 intPacketSize = 1024;
                long lngFinishedSize = 0;
                var restartFlag = false;

                if (!printer.IsOpen)
                {
                    printer.OpenPort();
                }
                // The enter_ota command is sent before the close and reopen. The port is then
                // reopened up to ten times, one second apart.
                DoAction("enter_ota");
                printer.ClosePort();
                for (int i = 0; i < 10; i++)
                {
                    Thread.Sleep(1000);
                    try
                    {
                        printer.OpenPort();
                        restartFlag = true;
                        break;
                    }
                    catch
                    {

                    }
                }
                if (!restartFlag)
                {
                    //重启打印机失败，显示提示信息
                    DownloadAction(DownloadStatusEnum.RestartPrinterFailed, null);
                    return false;
                }
                // The buffer is cleared after the reopen and before the pack_length query, so
                // leftover bytes are not read as the query's reply.
                ClearBuffer();


                //获得包大小
                if (!GetValueParam("pack_length", out intPacketSize))
                {
                    // This fallback applies only when the reply has fewer than 4 bytes. A reported
                    // size of 0 makes the division below infinite, Convert.ToInt32 throws
                    // OverflowException, and the catch reports Exception.
                    intPacketSize = 1024; //默认包大小为1K
                }


                //从机响应[1-3次]，为0，代表应答；否则超时
                byte[] recvBuf = null;
                // The 29-byte header is a 17-byte fixed prefix followed by offset at 17, length at
                // 21 and CRC at 25.
                byte isendLen = 29;
                byte[] bytesSend = null;
                recvBuf = new byte[8];
                restartFlag = false;
                using (FileStream fs = new FileStream(strFilePath, FileMode.Open, FileAccess.Read))
                {
                    //是否存在标志
                    int intCycles = Convert.ToInt32(Math.Ceiling(Convert.ToDouble(fs.Length) / Convert.ToDouble(intPacketSize)));
                    // Only an empty file gives zero cycles. It ends the transfer with FileIsNull
                    // and false.
                    if (intCycles == 0)
                    {
                        this.DownloadAction(DownloadStatusEnum.FileIsNull, null);
                        return false;
                    }
                    // The 100 here is the maximum of the percentage that Progress reports for this
                    // transfer.
                    this.DownloadAction(DownloadStatusEnum.Start, new object[] { string.Format("{0}KB/{1}KB", 0, Math.Ceiling(fs.Length / (1024.0))), 100 });

                    //循环中长度为零，退出操作
                    int intLen = (int)fs.Length;
                    for (int i = 0; i < intCycles; i++)
                    {
                        //取消操作[停止传输]
                        if (StopFlag == true)
                        {
                            // Cancellation is checked only here, between packets, and while
                            // waiting for replies. A packet already being sent finishes first.
                            DownloadAction(DownloadStatusEnum.Cancel, null);
                            return false;
                        }
                        int j;
                        if (intLen > intPacketSize)
                        {
                            j = (int)intPacketSize;
                            intLen -= j;
                        }
                        else
                        {
                            j = intLen;
                        }

                        // The payload starts after the 29 header bytes. A short last packet gives
                        // a shorter array.
                        bytesSend = new byte[isendLen + j];
                        bytesSend[0] = 0x1B;
                        bytesSend[1] = 0x1C;
                        bytesSend[2] = 0x26;
                        bytesSend[3] = 0x20;
                        bytesSend[4] = 0x56;
                        bytesSend[5] = 0x31;
                        bytesSend[6] = 0x20;
                        bytesSend[7] = 0x64;
                        bytesSend[8] = 0x6F;
                        bytesSend[9] = 0x20;
                        bytesSend[10] = 0x22;
                        bytesSend[11] = 0x6F;
                        bytesSend[12] = 0x74;
                        bytesSend[13] = 0x61;
                        bytesSend[14] = 0x22;
                        bytesSend[15] = 0x0D;
                        bytesSend[16] = 0x0A;

                        if (j > 0)
                            fs.Read(bytesSend, isendLen, j); //把待升级文件读入数组


                        byte[] result;
                        // An int multiplied by a UInt32 gives a long, so GetBytes returns 8 bytes
                        // that fill offsets 17 to 24. The length copy next overwrites 21 to 24, so
                        // these copies have to stay in this order.
                        result = BitConverter.GetBytes(i * intPacketSize);
                        Array.Copy(result, 0, bytesSend, 17, result.Length);
                        // j is an int, so this writes 4 bytes in the machine's byte order at
                        // offsets 21 to 24.
                        result = BitConverter.GetBytes(j);
                        Array.Copy(result, 0, bytesSend, 21, result.Length);
                        // The CRC covers only the j payload bytes and lands from offset 25.
                        result = BitConverter.GetBytes(CheckCrc.GetCrc32_1(bytesSend, isendLen, (uint)j));
                        Array.Copy(result, 0, bytesSend, 25, result.Length);



                        // At most four sends per packet. Setting StopFlag ends the retries early,
                        // and without an accepted reply that is reported as SlaveResponseFailed,
                        // not Cancel.
                        int k = 0;
                        do
                        {
                            try
                            {
                                for (int m = 0; m < recvBuf.Length; m++)
                                {
                                    recvBuf[m] = 0;
                                }

                                //bytesSend为数据包，发送给设备烧录
                                printer.WriteData(bytesSend, 0, bytesSend.Length);
                                //接收返回内容
                                int count = 0;
                                int x = 0;
                                int n = recvBuf.Length;
                                int doCount = 0;


                                // The last packet gets a longer wait: 500 ms, then up to 30 reads
                                // each after another 500 ms, about 15.5 s in total. Each read asks
                                // only for the bytes still missing and puts them after those
                                // already gathered.
                                if (i == intCycles - 1)
                                {
                                    Thread.Sleep(500);

                                    for (int l = 0; l < 30; l++)
                                    {
                                        Thread.Sleep(500);
                                        try
                                        {
                                            //一次读响应包区间段
                                            result = printer.ReadData(n);
                                            count = result.Length;
                                            Array.Copy(result, 0, recvBuf, x, result.Length);
                                            x = x + count;
                                            n = n - count;
                                            if (n == 0)
                                                break;
                                        }
                                        catch (TimeoutException ep)
                                        {

                                        }
                                    }

                                }
                                else
                                {
                                    // For other packets, up to five reads with a 50 ms pause after
                                    // each incomplete one, so about 250 ms at most. StopFlag also
                                    // ends this wait early.
                                    do
                                    {
                                        doCount++;
                                        //分段读取响应包--尝试读取 n字节
                                        try
                                        {
                                            result = printer.ReadData(n);
                                            count = result.Length;
                                            Array.Copy(result, 0, recvBuf, x, result.Length);
                                            x = x + count;
                                            n = n - count;
                                        }
                                        catch (TimeoutException ep)
                                        {

                                        }
                                        if (n > 0)
                                        {
                                            Thread.Sleep(50);
                                        }
                                    } while (n > 0 && doCount < 5 && StopFlag == false);

                                }
                                if (n > 0)
                                {
                                    // An incomplete reply on earlier attempts just falls through
                                    // to the check and a resend. On the fourth attempt (k = 3) it
                                    // ends the whole transfer with DataIsMissed.
                                    if (k >= 3)
                                    {
                                        this.DownloadAction(DownloadStatusEnum.DataIsMissed, null);
                                        return false;
                                    }
                                }


                                // The reply is accepted on its first three bytes and its last
                                // byte. The zeroing above makes missing bytes read as 0.
                                restartFlag = recvBuf[0] == 0x1B && recvBuf[1] == 0x1C && recvBuf[2] == 0x26 && recvBuf[7] == 0x00;

                            }
                            catch (Exception ep)
                            {
                                restartFlag = false;
                                throw ep;
                            }

                            if (restartFlag)
                                break;
                        } while (k++ < 3 && StopFlag == false);

                        // A packet with no accepted reply after the retries stops the transfer,
                        // and no Success is raised.
                        if (!restartFlag)
                        {
                            this.DownloadAction(DownloadStatusEnum.SlaveResponseFailed, null);
                            return false;
                        }
                        else
                        {
                            lngFinishedSize += (long)j;
                            // The percentage is rounded from the bytes sent. For a 5000-byte file,
                            // one 1024-byte packet gives round(20.48) = 20.
                            this.DownloadAction(DownloadStatusEnum.Progress, new object[] { string.Format("{0}KB/{1}KB", Math.Ceiling(lngFinishedSize / 1024.0), Math.Ceiling(fs.Length / (1024.0))), (int)Math.Round((double)lngFinishedSize / fs.Length * 100) });

                        }
                    }
                }
                // Raised only after every packet has been acknowledged.
                this.DownloadAction(DownloadStatusEnum.Success, null);
                return true;
            }
            catch (Exception ex)
            {
                this.DownloadAction(DownloadStatusEnum.Exception, new object[] { ex.Message });
                return false;
            }

        }

        /// <summary>
        /// 通过串口的方式执行表格打印升级打印机程序
        /// </summary>
        /// <returns></returns>
        public bool PrinterUpdate_Industry(string strFilePath)
        {
            try
            {
                // No restart happens here. The handshake goes out on the port as it is.
                if (!printer.IsOpen)
                {
                    printer.OpenPort();
                }

                byte[] bytesOTA = { 0x1B, 0x1c, 0x26, 0x20, 0x56, 0x31, 0x20, 0x64, 0x6F, 0x20, 0x22, 0x75, 0x70, 0x64, 0x61, 0x74, 0x65, 0x5F, 0x66, 0x69, 0x72, 0x6D, 0x77, 0x61, 0x72, 0x65, 0x22, 0x20, 0x4E, 0x41, 0x4D, 0x45, 0x2c, 0x4c, 0x45, 0x4E, 0x0D, 0x0A };
                // The template is rewritten with this file's name and length before sending, so
                // the printer is told the size up front.
                bytesOTA = UpdateFirmwareCommand(bytesOTA, strFilePath);
                //发送升级指令
                printer.WriteData(bytesOTA, 0, bytesOTA.Length);
                //延时500ms
                Thread.Sleep(500);
                //读取返回数据
                byte[] response = printer.ReadData(2);
                //判断是否升级指令有回复数据
                if (response[0] == 0x4F && response[1] == 0x4B)
                {
                    // Fixed block size with no per-block header or checksum. The file is sent as
                    // raw 4096-byte blocks.
                    byte[] dataSend = new byte[4096];
                    // Four-byte marker written after the last block to end the transfer.
                    byte[] dataEnd = { 0x5E, 0x45, 0x4E, 0x44 };

                    using (FileStream fs = new FileStream(strFilePath, FileMode.Open, FileAccess.Read))
                    {

                        // Rounds up. A 5000-byte file gives 2 blocks, the second holding 904 bytes
                        // followed by zero padding.
                        int totalPackages = Convert.ToInt32(Math.Ceiling(Convert.ToDouble(fs.Length) / Convert.ToDouble(4096)));
                        if (totalPackages == 0)
                        {
                            this.DownloadAction(DownloadStatusEnum.FileIsNull, null);
                            return false;
                        }
                        // Start announces the block count, and Progress later reports block
                        // numbers against it.
                        this.DownloadAction(DownloadStatusEnum.Start, new object[] { string.Format("{0}KB/{1}KB", 0, Math.Ceiling(fs.Length / (1024.0))), totalPackages });


                        int packageNo = 0;
                        int count;
                        // Each write sends the whole 4096-byte buffer. Past the count the read
                        // returned it is zeroed, so a short last block carries no bytes of the one before.
                        while ((count = fs.Read(dataSend, 0, dataSend.Length)) > 0)
                        {
                            Array.Clear(dataSend, count, dataSend.Length - count);
                            //发送数据
                            printer.WriteData(dataSend, 0, dataSend.Length);
                            // Progress counts the 1-based block number against the Start count.
                            this.DownloadAction(DownloadStatusEnum.Progress, new object[] { string.Format("{0}KB/{1}KB", 0, Math.Ceiling(fs.Length / (1024.0))), packageNo + 1 });
                            // No reply is read between blocks, so the transfer paces itself only
                            // by how long WriteData takes.
                            packageNo++;


                        }
                        //发送结束位
                        printer.WriteData(dataEnd, 0, dataEnd.Length);
                        // Success here only means every block and the end marker were written. No
                        // confirmation from the printer is read.
                        this.DownloadAction(DownloadStatusEnum.Success, null);
                        return true;
                    }
                }
                else
                {
                    // A 2-byte reply that doesn't match leaves the file unsent and returns false.
                    this.DownloadAction(DownloadStatusEnum.SlaveResponseFailed, null); //打印机异常
                }


                return false;
            }
            catch (Exception ex)
            {

                // Exceptions from the handshake, file access or writes all end here as Exception
                // with false.
                this.DownloadAction(DownloadStatusEnum.Exception, new object[] { ex.Message });
                return false;
            }

        }


        //判断打印机是否响应升级指令
        public bool JudgmentUpgradeMethods(string strFilePath)
        {
            // This probe sends the same update command as PrinterUpdate_Industry, so the printer
            // has received that command whenever this returns true.
            try
            {
                if (!printer.IsOpen)
                {
                    printer.OpenPort();
                }

                byte[] bytesOTA = { 0x1B, 0x1c, 0x26, 0x20, 0x56, 0x31, 0x20, 0x64, 0x6F, 0x20, 0x22, 0x75, 0x70, 0x64, 0x61, 0x74, 0x65, 0x5F, 0x66, 0x69, 0x72, 0x6D, 0x77, 0x61, 0x72, 0x65, 0x22, 0x20, 0x4E, 0x41, 0x4D, 0x45, 0x2c, 0x4c, 0x45, 0x4E, 0x0D, 0x0A };
                // FileInfo.Length throws for a missing file. That exception, like any port error,
                // is swallowed and gives false.
                bytesOTA = UpdateFirmwareCommand(bytesOTA, strFilePath);
                //发送升级指令
                printer.WriteData(bytesOTA, 0, bytesOTA.Length);
                //延时500ms
                Thread.Sleep(500);
                //读取返回数据
                byte[] response = printer.ReadData(2);
                //判断是否升级指令有回复数据
                if (response[0] == 0x4F && response[1] == 0x4B)
                {
                    // True only when the two reply bytes match the expected pair. No event is
                    // raised either way.
                    return true;
                }
            }
            catch
            {
            }
            return false;
           
        }
     
        /// <summary>
        /// 通过串口的方式执行bin文件升级打印机程序R42P[换行结束]
        /// </summary>
        /// <returns></returns>
        public void PrinterUpdate_Bin_R42P(string strFilePath)
        {
            // 1B 1C 26 20 56 31 20 64 6F 20 22 6F 74 61 22 0D 0A + 数据包偏移(uint32_t) + 数据包长度(uint32_t) + CRC32 + 数据包数据

            try
            {
                // The starting size, replaced below by the printer's pack_length when the query
                // succeeds.
                UInt32 intPacketSize = 1024;
                long lngFinishedSize = 0;
                var restartFlag = false;

                if (!printer.IsOpen)
                {
                    printer.OpenPort();
                }

                // Instead of DoAction, this variant enters update mode with this fixed 4-byte raw
                // command, then restarts the port like the other routines.
                byte[] bytesEnter = { 0x1D, 0x75, 0x55, 0xAA };
                printer.WriteData(bytesEnter, 0, bytesEnter.Length);
                printer.ClosePort();
                for (int i = 0; i < 10; i++)
                {
                    Thread.Sleep(1000);
                    try
                    {
                        printer.OpenPort();
                        restartFlag = true;
                        break;
                    }
                    catch
                    {

                    }
                }
                if (!restartFlag)
                {
                    //重启打印机失败，显示提示信息
                    DownloadAction(DownloadStatusEnum.RestartPrinterFailed, null);
                    return;
                }
                // As in PrinterUpdate_Bin, the buffer is cleared so the pack_length reply is not
                // mixed with earlier bytes.
                ClearBuffer();


                //获得包大小
                if (!GetValueParam("pack_length", out intPacketSize))
                {
                    intPacketSize = 1024; //默认包大小为1K
                }


                //从机响应[1-3次]，为0，代表应答；否则超时
                byte[] recvBuf = null;
                // The packet layout matches PrinterUpdate_Bin: a 17-byte prefix, then offset,
                // length and CRC at 17, 21 and 25, then the payload.
                byte isendLen = 29;
                byte[] bytesSend = null;
                recvBuf = new byte[8];
                restartFlag = false;
                using (FileStream fs = new FileStream(strFilePath, FileMode.Open, FileAccess.Read))
                {
                    //是否存在标志
                    int intCycles = Convert.ToInt32(Math.Ceiling(Convert.ToDouble(fs.Length) / Convert.ToDouble(intPacketSize)));
                    // An empty file ends with FileIsNull. Because this method returns void,
                    // callers see the outcome only through events.
                    if (intCycles == 0)
                    {
                        this.DownloadAction(DownloadStatusEnum.FileIsNull, null);
                        return;
                    }
                    // Unlike PrinterUpdate_Bin, Start announces the packet count, and Progress
                    // reports 1-based packet numbers against it.
                    this.DownloadAction(DownloadStatusEnum.Start, new object[] { string.Format("{0}KB/{1}KB", 0, Math.Ceiling(fs.Length / (1024.0))), intCycles });

                    //循环中长度为零，退出操作
                    int intLen = (int)fs.Length;
                    // Cancellation is checked before each packet and ends with Cancel and no
                    // Success.
                    for (int i = 0; i < intCycles; i++)
                    {
                        //取消操作[停止传输]
                        if (StopFlag == true)
                        {
                            DownloadAction(DownloadStatusEnum.Cancel, null);
                            return;
                        }
                        int j;
                        if (intLen > intPacketSize)
                        {
                            j = (int)intPacketSize;
                            intLen -= j;
                        }
                        else
                        {
                            j = intLen;
                        }

                        bytesSend = new byte[isendLen + j];
                        bytesSend[0] = 0x1B;
                        bytesSend[1] = 0x1C;
                        bytesSend[2] = 0x26;
                        bytesSend[3] = 0x20;
                        bytesSend[4] = 0x56;
                        bytesSend[5] = 0x31;
                        bytesSend[6] = 0x20;
                        bytesSend[7] = 0x64;
                        bytesSend[8] = 0x6F;
                        bytesSend[9] = 0x20;
                        bytesSend[10] = 0x22;
                        bytesSend[11] = 0x6F;
                        bytesSend[12] = 0x74;
                        bytesSend[13] = 0x61;
                        bytesSend[14] = 0x22;
                        bytesSend[15] = 0x0D;
                        bytesSend[16] = 0x0A;

                        if (j > 0)
                            fs.Read(bytesSend, isendLen, j); //把待升级文件读入数组


                        byte[] result;
                        // As in PrinterUpdate_Bin, the long product yields 8 bytes. Its upper half
                        // at 21 to 24 is overwritten by the length copy that follows.
                        result = BitConverter.GetBytes(i * intPacketSize);
                        Array.Copy(result, 0, bytesSend, 17, result.Length);
                        result = BitConverter.GetBytes(j);
                        Array.Copy(result, 0, bytesSend, 21, result.Length);
                        result = BitConverter.GetBytes(CheckCrc.GetCrc32_1(bytesSend, isendLen, (uint)j));
                        Array.Copy(result, 0, bytesSend, 25, result.Length);



                        // Up to four sends of the packet, stopping early on an accepted reply or
                        // when StopFlag is set.
                        int k = 0;
                        do
                        {
                            try
                            {
                                for (int m = 0; m < recvBuf.Length; m++)
                                {
                                    recvBuf[m] = 0;
                                }

                                //bytesSend为数据包，发送给设备烧录
                                printer.WriteData(bytesSend, 0, bytesSend.Length);
                                //接收返回内容
                                int count = 0;
                                int x = 0;
                                int n = recvBuf.Length;
                                int doCount = 0;


                                // The last packet waits up to about 15.5 s, in 500 ms steps, for
                                // its 8-byte reply. Other packets get five reads at most, 50 ms
                                // apart.
                                if (i == intCycles - 1)
                                {
                                    //结束时写入flash时间较长
                                    Thread.Sleep(500);

                                    for (int l = 0; l < 30; l++)
                                    {
                                        Thread.Sleep(500);
                                        try
                                        {
                                            //一次读响应包区间段
                                            result = printer.ReadData(n);
                                            count = result.Length;
                                            Array.Copy(result, 0, recvBuf, x, result.Length);
                                            x = x + count;
                                            n = n - count;
                                            if (n == 0)
                                                break;
                                        }
                                        catch (TimeoutException ep)
                                        {

                                        }
                                    }

                                }
                                else
                                {
                                    do
                                    {
                                        doCount++;
                                        //分段读取响应包--尝试读取 n字节
                                        try
                                        {
                                            result = printer.ReadData(n);
                                            count = result.Length;
                                            Array.Copy(result, 0, recvBuf, x, result.Length);
                                            x = x + count;
                                            n = n - count;
                                        }
                                        catch (TimeoutException ep)
                                        {

                                        }
                                        if (n > 0)
                                        {
                                            Thread.Sleep(50);
                                        }
                                    } while (n > 0 && doCount < 5 && StopFlag == false);

                                }
                                // Only the fourth incomplete reply (k = 3) ends the transfer with
                                // DataIsMissed. Earlier ones lead to a resend.
                                if (n > 0)
                                {
                                    if (k >= 3)
                                    {
                                        this.DownloadAction(DownloadStatusEnum.DataIsMissed, null);
                                        return;
                                    }
                                }


                                // Same acceptance rule as the other routines: the first three
                                // reply bytes and a zero last byte.
                                restartFlag = recvBuf[0] == 0x1B && recvBuf[1] == 0x1C && recvBuf[2] == 0x26 && recvBuf[7] == 0x00;

                            }
                            catch (Exception ep)
                            {
                                restartFlag = false;
                                throw ep;
                            }

                            if (restartFlag)
                                break;
                        } while (k++ < 3 && StopFlag == false);

                        // A packet still unacknowledged after the retries ends the transfer
                        // without Success.
                        if (!restartFlag)
                        {
                            this.DownloadAction(DownloadStatusEnum.SlaveResponseFailed, null);
                            return;
                        }

                        lngFinishedSize += (long)j;
                        // i + 1 is the number of packets finished so far.
                        this.DownloadAction(DownloadStatusEnum.Progress, new object[] { string.Format("{0}KB/{1}KB", Math.Ceiling(lngFinishedSize / 1024.0), Math.Ceiling(fs.Length / (1024.0))), i + 1 });

                    }
                }

                // Reached only after every packet has been acknowledged.
                this.DownloadAction(DownloadStatusEnum.Success, null);
            }
            catch (Exception ex)
            {
                // Errors are reported as Exception with their message and not rethrown. Since
                // there is no return value, this event is the only failure signal.
                this.DownloadAction(DownloadStatusEnum.Exception, new object[] { ex.Message });
            }
        }
        #endregion

        #region 下载字库

        /// <summary>
        /// Restarts the port, queries the packet size, and sends the font file in acknowledged
        /// packets. On success it finishes by sending a reset command. The port is closed whichever
        /// way the second try block ends.
        /// </summary>
        public void DownloadFont(string fileName)
        {
            // A null, empty or missing path ends here with FileIsNull before the port is touched.
            if (string.IsNullOrEmpty(fileName) || !System.IO.File.Exists(fileName))
            {
                DownloadAction(DownloadStatusEnum.FileIsNull, null);
                return;
            }

            int cycles = 0;
            long finishedSize = 0;

            //计算升级循环次数
            uint intPacketSize = 1024;
            long lngFinishedSize = 0;
            var restartFlag = false;

            if (!printer.IsOpen)
            {
                printer.OpenPort();
            }
            // Same close-and-reopen restart as the other routines: up to ten attempts one second
            // apart. Here the continue and break take the place of the break inside the try.
            printer.ClosePort();
            for (int i = 0; i < 10; i++)
            {
                Thread.Sleep(1000);
                try
                {
                    printer.OpenPort();
                    restartFlag = true;
                }
                catch
                {
                    continue;
                }
                break;
            }
            if (!restartFlag)
            {
                //重启打印机失败，显示提示信息
                DownloadAction(DownloadStatusEnum.RestartPrinterFailed, null);
                return;
            }

            //清空缓存
            ClearBuffer();

            //获得包大小
            if (!GetValueParam("pack_length", out intPacketSize))
            {
                // Used when the reply has fewer than 4 bytes. The restart, this query and the
                // first file pass sit outside the try below, so exceptions from them reach the
                // caller instead of being reported as Exception.
                intPacketSize = 1024; //默认包大小为1K
            }

            // A first pass only measures the file. It sets cycles, which is used in the Start
            // count, and finishedSize.
            using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read))
            {
                cycles += Convert.ToInt32(Math.Ceiling(Convert.ToDouble(fs.Length) / Convert.ToDouble(intPacketSize)));
                finishedSize += (long)fs.Length;

                fs.Close();
            }

            // The finally on this try closes the port after success, after an unacknowledged
            // packet, and after an exception.
            try
            {
                //从机响应[1-3次]，为0，代表应答；否则超时
                byte[] recvBuf = null;
                int intNum = 0;

                //循环中长度为零，退出操作
                byte isendLen = 39;
                // The 39-byte header is a 27-byte fixed prefix followed by offset at 27, length at
                // 31 and CRC at 35.
                byte[] bytesSend = null;
                recvBuf = new byte[8];
                restartFlag = false;
                using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read))
                {
                    try
                    {
                        // An empty file gives zero packets. The loop then does not run, and
                        // Success and the reset command are still sent.
                        int intCycles = Convert.ToInt32(Math.Ceiling(Convert.ToDouble(fs.Length) / Convert.ToDouble(intPacketSize)));
                        // The total KB is rounded up with one added. The count is the first pass's
                        // packet count plus one, while Progress counts from 0.
                        this.DownloadAction(DownloadStatusEnum.Start, new object[] { string.Format("{0}KB/{1}KB", 0, Math.Ceiling((fs.Length / 1024.0) + 1)), cycles + 1 });

                        int intLen = (int)fs.Length;
                        for (int i = 0; i < intCycles; i++)
                        {
                            int j;
                            if (intLen > intPacketSize)
                            {
                                j = (int)intPacketSize;
                                intLen -= j;
                            }
                            else
                            {
                                j = intLen;
                            }

                            // The array holds the header plus this packet's j payload bytes. Every
                            // packet but the last carries a full intPacketSize.
                            bytesSend = new byte[isendLen + j];
                            bytesSend[0] = 0x1B;
                            bytesSend[1] = 0x1C;
                            bytesSend[2] = 0x26;
                            bytesSend[3] = 0x20;
                            bytesSend[4] = 0x56;
                            bytesSend[5] = 0x31;
                            bytesSend[6] = 0x20;
                            bytesSend[7] = 0x64;
                            bytesSend[8] = 0x6F;
                            bytesSend[9] = 0x20;
                            bytesSend[10] = 0x22;
                            bytesSend[11] = 0x66;
                            bytesSend[12] = 0x6F;
                            bytesSend[13] = 0x6E;
                            bytesSend[14] = 0x74;
                            bytesSend[15] = 0x5F;
                            bytesSend[16] = 0x64;
                            bytesSend[17] = 0x6F;
                            bytesSend[18] = 0x77;
                            bytesSend[19] = 0x6E;
                            bytesSend[20] = 0x6C;
                            bytesSend[21] = 0x6F;
                            bytesSend[22] = 0x61;
                            bytesSend[23] = 0x64;
                            bytesSend[24] = 0x22;
                            bytesSend[25] = 0x0D;
                            bytesSend[26] = 0x0A;

                            if (j > 0)
                                fs.Read(bytesSend, isendLen, j);


                            byte[] result;
                            // Here the size is cast to int, so the product stays an int and
                            // GetBytes writes exactly 4 bytes at 27 to 30.
                            result = BitConverter.GetBytes(i * (int)intPacketSize);
                            Array.Copy(result, 0, bytesSend, 27, result.Length);
                            result = BitConverter.GetBytes(j);
                            Array.Copy(result, 0, bytesSend, 31, result.Length);
                            result = BitConverter.GetBytes(CheckCrc.GetCrc32_1(bytesSend, isendLen, (uint)j));
                            Array.Copy(result, 0, bytesSend, 35, result.Length);

                            int k = 0;
                            do
                            {
                                try
                                {
                                    for (int l = 0; l < recvBuf.Length; l++)
                                    {
                                        recvBuf[l] = 0;
                                    }

                                    printer.WriteData(bytesSend, 0, bytesSend.Length);

                                    int count = 0;
                                    int x = 0;
                                    int n = recvBuf.Length;
                                    int m = 0;
                                    // The last packet waits up to about 15.5 s for its reply, in
                                    // 500 ms steps.
                                    if (i == intCycles - 1)
                                    {
                                        //结束时写入flash时间较长
                                        Thread.Sleep(500);

                                        for (int l = 0; l < 30; l++)
                                        {
                                            Thread.Sleep(500);
                                            try
                                            {
                                                //一次读响应数据
                                                count = 0;
                                                // Each read is put after the bytes gathered so far.
                                                Array.Copy(printer.ReadData(n, out count), 0, recvBuf, x, count);
                                                x += count;
                                                n -= count;
                                                if (n == 0)
                                                {
                                                    break;
                                                }
                                            }
                                            catch (TimeoutException ep)
                                            {

                                            }
                                        }

                                    }
                                    else
                                    {

                                        // Other packets get up to five reads, with pauses of 300,
                                        // 600, 900, 1200 and 1500 ms, about 4.5 s in all.
                                        do
                                        {
                                            try
                                            {
                                                //分段读取响应数据
                                                count = 0;
                                                Array.Copy(printer.ReadData(n, out count), 0, recvBuf, x, count);
                                                x += count;
                                                n -= count;
                                            }
                                            catch (TimeoutException ep)
                                            {

                                            }
                                            if (n > 0)
                                            {
                                                Thread.Sleep((++m) * 300);
                                            }
                                        } while (n > 0 && m < 5);

                                    }

                                    // An incomplete reply is reported and then still tested below,
                                    // so this status can repeat within one packet's retries.
                                    if (n > 0)
                                        this.DownloadAction(DownloadStatusEnum.SlaveResponseFailed, null);

                                    // The reply is accepted when its first three bytes match and
                                    // its last byte is zero. Any other result resends the packet,
                                    // up to four sends in total.
                                    restartFlag = recvBuf[0] == 0x1B && recvBuf[1] == 0x1C && recvBuf[2] == 0x26 && recvBuf[7] == 0x00;

                                }
                                catch (Exception ep)
                                {
                                    restartFlag = false;
                                    throw ep;
                                }

                                if (restartFlag)
                                {
                                    break;
                                }

                            } while (k++ < 3);

                            if (!restartFlag)
                            {
                                this.DownloadAction(DownloadStatusEnum.SlaveResponseFailed, null);
                                // An unacknowledged packet ends the download: no Success and no reset.
                                return;
                            }


                            lngFinishedSize += (long)j;
                            this.DownloadAction(DownloadStatusEnum.Progress, new object[] { string.Format("{0}KB/{1}KB", Math.Ceiling(lngFinishedSize / 1024.0), Math.Ceiling(fs.Length / (1024.0))), intNum++ });
                        }

                        DownloadAction(DownloadStatusEnum.Success, null);
                        // The reset command is sent only after Success is raised. The finally then
                        // closes the port.
                        byte[] bytes = Encoding.GetEncoding("ASCII").GetBytes("\x1B\x1C\x26" + " V1 do \"reset_printer\"" + "\r\n");
                        printer.WriteData(bytes, 0, bytes.Length);

                        return;
                    }
                    finally
                    {
                        // Closes the stream whichever way the inner block ends, and before the
                        // outer finally closes the port.
                        fs.Close();
                    }

                }

            }
            catch (Exception ex)
            {
                this.DownloadAction(DownloadStatusEnum.Exception, new object[] { ex.Message });
                return ;
            }
            finally
            {
                // The port is closed on every exit from the transfer try, so SetPrinter or an
                // update method reopens it before the next use.
                printer.ClosePort();
            }
        }
        #endregion



        #region 常规方法

        /// <summary>
        /// Sends the get-value command built by CommonCommand for the key and reads one reply. At
        /// least 4 bytes give the first four as a UInt32 in machine byte order. Fewer give 0 and
        /// false, and callers then fall back to 1024.
        /// </summary>
        public bool GetValueParam(string strParamKey, out UInt32 intValue)
        {


            byte[] bytes = CommonCommand.GetCommand_GetVal(strParamKey);
            this.printer.WriteData(bytes);

            byte[] bytesReply = printer.ReadData();
            if (bytesReply.Length >= 4)
            {
                intValue = BitConverter.ToUInt32(bytesReply, 0);
                return true;
            }
            else
            {
                intValue = 0;
                return false;
            }
        }

        /// <summary>
        /// Only writes the command. No reply is read and the result is always true, so failures
        /// show up only as exceptions from WriteData.
        /// </summary>
        public bool DoAction(string strDoCommand)
        {
            byte[] bytes = CommonCommand.GetCommand_Do(strDoCommand);
            this.printer.WriteData(bytes);
            return true;
        }
        #endregion

        #region 功能函数
        /// <summary>
        /// The update_firmware command with the file's name and length in place of NAME,LEN, e.g.
        /// do "update_firmware" fw.bin,4096.
        /// </summary>
        private static byte[] UpdateFirmwareCommand(byte[] bytesOTA, string strFilePath)
        {
            // The first 28 bytes of the template are kept and the rest is replaced, so template
            // bytes past index 27 never reach the printer. FileInfo.Length throws if the file is
            // missing.
            return bytesOTA.Take(28).Concat(Encoding.UTF8.GetBytes(Path.GetFileName(strFilePath) + "," + new FileInfo(strFilePath).Length + "\r\n")).ToArray();
        }

        /// <summary>
        /// Writes i in four bytes, low byte first, starting at start. For example, 0x12345678
        /// becomes 78 56 34 12. data needs at least start + 4 bytes.
        /// </summary>
        public static void Int32ToByteArray(int i, byte[] data, int start)
        {
            data[start] = (byte)((0xFF) & i);
            data[start + 1] = (byte)((0xFF00 & i) >> 8);
            data[start + 2] = (byte)((0xFF0000 & i) >> 16);
            // The long mask keeps bits 24 to 31 even for negative i. For -1 all four bytes become
            // 0xFF.
            data[start + 3] = (byte)((0xFF000000L & i) >> 24);
        }
        #endregion
    }



}
