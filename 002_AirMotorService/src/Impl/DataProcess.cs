/*
 * Turns the bytes handed over by the base-class reader into frame objects and raises them as
 * events, builds outgoing command frames, and uploads firmware over the same port. A frame is
 * 0x55, 0xAA, a command byte, a payload length, the payload and two checksum bytes, so it is
 * length plus six bytes long. DealWithDate scans for 0x55 and lets DealWithStandCmd validate and
 * dispatch each frame. The tail of an unfinished frame is kept in recordbuf, and its size is
 * returned so the reader places new bytes after it. The upload sends a file in 1024-byte
 * CRC-checked blocks and reports progress through OnRecivedUpdateCmd.
 */
using System;
using System.Text;
using AirMotor.Service.Interface;
using AirMotor.Service.EventData;
using AirMotor.Service.Events;
using System.IO.Ports;
using AirMotor.Tools;
using System.Threading;
using System.IO;
using AirMotor.Service.Utils;

namespace AirMotor.Service.Impl
{
    public class DataProcess : SerialPortEntity
    {
        #region Public Event and property
        #region 以下为飞机帧数据
        /// <summary>
        /// Offset of the length byte from the 0x55 start byte; the header is the four bytes up to
        /// and including it.
        /// </summary>
        private static readonly short PACKAGE_START = 3;
        /// <summary>
        /// Largest payload length accepted; a larger length byte makes DealWithStandCmd report the
        /// frame as incomplete.
        /// </summary>
        private static readonly short DATA_LEN_MAX = 32;

        #endregion

        /// <summary>
        /// Set when the previous call left an unfinished frame in recordbuf that has to be restored
        /// to the front of the next buffer.
        /// </summary>
        private Boolean isRecord=false;
        private byte[] recordbuf;

        /// <summary>
        /// Raised synchronously on the reader thread once per dispatched frame, so parsing of the
        /// rest of the buffer waits until handlers return.
        /// </summary>
        public event OnRecivedStandCmdEventHandler OnRecivedStandCmd;
        /// <summary>
        /// Raised from YmodemUploadFile with a null sender to report upload progress.
        /// </summary>
        public event OnRecivedUpdateCmdEventHandler OnRecivedUpdateCmd;
        #endregion

        /// <summary>
        /// Convert.ToInt32 throws on non-numeric baud text before the port is touched; the port is
        /// then configured, opened and the reader started, in that order.
        /// </summary>
        public void ConnectToDevice(String com,String baud)
        {
            int baud_value = Convert.ToInt32(baud);
            InitTransceiver(com, baud_value);
            StartWork();
        }

        /// <summary>
        /// Only signals the reader loop to stop; that loop disposes the port when it exits after
        /// its current pass.
        /// </summary>
        public void DisConnectDevice()
        {
            StopStandWork();
        }

        #region Singleton
        /// <summary>
        /// Double-checked locking on the base-class field creates one DataProcess lazily; the
        /// return type is the base class, so callers cast to reach DataProcess members.
        /// </summary>
        public static SerialPortEntity GetInstance()
        {
            if (sTransceiver == null)
            {
                lock (sLock)
                {
                    if (sTransceiver == null)
                        sTransceiver = new DataProcess();
                }
            }
            return sTransceiver;
        }
        #endregion

        #region Implements SerialPortEntity
        /// <summary>
        /// buf holds len valid bytes from index 0, and the first of them are the slots the reader
        /// left free for carried-over bytes. The return value is the number of bytes carried over.
        /// It is zero when every frame was consumed or no start byte remained. Example: len 10 with
        /// a 0x55 at index 7 gives code 2, so bytes 7 to 9 go into recordbuf and 3 is returned.
        /// </summary>
        protected override int DealWithDate(byte[] buf, int len)
        {
            int result = 0;
            int offset = 0;     //偏移量
            if (isRecord)
            {
                // Has to run before scanning: the reader wrote the new bytes after the
                // carried-over count, and this fills the gap in front of them.
                Array.Copy(recordbuf, 0, buf, 0, recordbuf.Length);
                isRecord = false;
            }
            while (offset < len)
            {
                // Distance from offset to the next 0x55, or -1 when none is left, in which case
                // the remaining bytes are dropped.
                var headerCheckCode = checkHeadCmd(buf, offset, len);
                if (headerCheckCode >= 0)
                {
                    offset += headerCheckCode;
                    int cmdlen = 0;
                    var standCheckCode = DealWithStandCmd(buf, offset, len, ref cmdlen);

                    if (standCheckCode == 0)
                    {
                        // Valid frame already dispatched: skip all datalen plus six bytes of it.
                        offset += cmdlen;
                        continue;
                    }
                    else if (standCheckCode == 2)
                    {
                        // Incomplete frame: keep everything from its 0x55 to the end and stop
                        // scanning until more data arrives.
                        result = len - offset;
                        if (result > 0)
                        {
                            recordbuf = new byte[result];
                            Array.Copy(buf, offset, recordbuf, 0, result);
                            isRecord = true;
                            offset += result;
                            break;
                        }
                        else
                            continue;
                    }
                    else
                    {
                        // Bad second byte, command or checksum: step past this 0x55 only, so a
                        // real frame starting inside the rejected bytes can still be found.
                        offset += 1;
                        continue;
                    }
                }
                else
                {
                    break;
                }
            }
            return result;
        }
        #endregion

        /// <summary>
        /// 处理飞机基本命令
        /// </summary>
        /// <param name="buf"></param>
        /// <param name="begindex"></param>
        /// <param name="reallen"></param>
        /// <param name="cmdlen"></param>
        /// <returns>
        /// 0: 成功
        /// 1: 命令错误
        /// 2: 命令读取不完整
        /// </returns>
        private int DealWithStandCmd(byte[] buf, int begindex, int reallen, ref int cmdlen)
        {
            int result = -1;

            if (begindex + PACKAGE_START < reallen)
            {
                if (buf[begindex + 1] == 0xaa)
                {
                    byte cmd = buf[begindex + 2];
                    // Only commands from 0x80 to 0x8F inclusive are accepted; anything else counts
                    // as a bad frame.
                    if (0x80 <= cmd && 0x8f >= cmd)
                    {
                        byte datalen = buf[begindex + 3];
                        if (datalen <= DATA_LEN_MAX && begindex + PACKAGE_START + datalen + 2 < reallen)
                        {
                            if (checkSum(buf, begindex + 2, datalen + 2))
                            {
                                // Two start bytes, command, length, payload and two checksum
                                // bytes.
                                cmdlen = datalen + 6;       //包长度
                                result = 0;
                                byte[] databuffer;
                                switch (cmd)
                                {
                                    case 0x80:
                                        databuffer = new byte[datalen];
                                        // The payload starts four bytes after the 0x55; the copy
                                        // gives each decoded object its own array, independent of
                                        // the reused receive buffer.
                                        Array.Copy(buf, begindex + 4, databuffer, 0, datalen);
                                        // A payload whose length is not the expected 27 bytes
                                        // still raises an event, with the decoded fields left at
                                        // zero.
                                        AirMotorInfoData infoData = new AirMotorInfoData(cmd, datalen, databuffer);
                                        _setStandCmd(infoData);
                                        break;
                                    case 0x81:
                                    case 0x82:
                                    case 0x83:
                                    case 0x84:
                                    case 0x86:
                                    case 0x87:
                                    case 0x89:
                                    case 0x8a:
                                    case 0x8b:
                                    case 0x8c:
                                    case 0x8d:
                                        StandBaseData baseData = new StandBaseData(cmd, datalen);
                                        _setStandCmd(baseData);
                                        break;
                                    case 0x85:
                                        databuffer = new byte[datalen];
                                        Array.Copy(buf, begindex + 4, databuffer, 0, datalen);
                                        AirMotorTypeData typeData = new AirMotorTypeData(cmd, datalen, databuffer);
                                        _setStandCmd(typeData);
                                        break;
                                    case 0x8f:
                                        databuffer = new byte[datalen];
                                        Array.Copy(buf, begindex + 4, databuffer, 0, datalen);
                                        AirMotorStandData smoothData = new AirMotorStandData(cmd, datalen, databuffer);
                                        _setStandCmd(smoothData);
                                        break;
                                }
                            }
                            else
                                result = 1;
                        }
                        else
                            result = 2;
                    }
                    else
                        result = 1;
                }
                else
                    result = 1;
            }
            else
                result = 2;
            return result;
        }

        #region 帧数据处理
        /// <summary>
        /// Returns the distance from startindex to the first 0x55 before index datalen, or -1;
        /// datalen is the end index of valid data, not a count from startindex.
        /// </summary>
        private int checkHeadCmd(byte[] buf, int startindex, int datalen)
        {
            int i = 0;
            while (startindex + i < datalen)
            {
                if (buf[startindex + i] == 0x55)
                {
                    return i;
                }
                else
                    i++;
            }
            return -1;
        }

        /// <summary>
        /// Keeps two running totals: sum adds each byte and sum1 adds each new value of sum. Only
        /// their low bytes are compared with the two bytes right after the checked range. Example:
        /// bytes 0x81, 0x00 give sum 0x81 and sum1 0x102, so the expected checksum bytes are 0x81,
        /// 0x02.
        /// </summary>
        private bool checkSum(byte[] buf, int beginindex, int len)
        {
            int sum = 0;
            int sum1 = 0;
            for (int i = 0; i < len; i++)
            {
                sum += buf[beginindex + i];
                sum1 += sum;
            }
            byte sumbyte = (byte)sum;
            byte sum1byte = (byte)sum1;

            if (sumbyte == buf[beginindex + len] && sum1byte == buf[beginindex + len + 1])
                return true;
            else
                return false;
        }

        /// <summary>
        /// Same two totals as checkSum, written into the two bytes after the range; buf is changed
        /// in place, returned, and has to have room for them.
        /// </summary>
        public static byte[] AddSum(byte[] buf, int beginindex, int len)
        {
            int sum = 0;
            int sum1 = 0;
            for (int i = 0; i < len; i++)
            {
                sum += buf[beginindex + i];
                sum1 += sum;
            }
            buf[beginindex + len] = (byte)sum;
            buf[beginindex + len + 1] = (byte)sum1;
            return buf;
        }
        #endregion

        #region 发布命令
        private void _setStandCmd(StandBaseData data)
        {
            if (OnRecivedStandCmd != null)
            {
                OnRecivedStandCmd(this, new OnRecivedStandCmdEventArgs()
                {
                    Data = data
                });
            }
        }
        #endregion

        #region 构造返回参数
        /// <summary>
        /// One-byte payload: the checksum covers command, length and data at indexes 2 to 4 and is
        /// written to indexes 5 and 6.
        /// </summary>
        public static byte[] getCmdBuffer(byte cmd,byte data)
        {
            byte[] tempbuf = { 0x55, 0xaa, 0x00, 0x01, 0x00, 0x00, 0x00 };
            tempbuf[2] = cmd;
            tempbuf[4] = data;
            return AddSum(tempbuf, 2, 3);
        }

        /// <summary>
        /// Two-byte payload taken from BitConverter in host byte order; the checksum covers indexes
        /// 2 to 5 and lands at 6 and 7.
        /// </summary>
        public static byte[] getCmdBuffer(byte cmd, ushort data)
        {
            byte[] tempbuf = { 0x55, 0xaa, 0x00, 0x02, 0x00, 0x00, 0x00,0x00 };
            tempbuf[2] = cmd;
            Array.Copy(BitConverter.GetBytes(data), 0, tempbuf, 4, 2);
            return AddSum(tempbuf, 2, 4);
        }

        /// <summary>
        /// Empty payload, e.g. command 0x81 yields 55 AA 81 00 81 02.
        /// </summary>
        public static byte[] getCmdBuffer(byte cmd)
        {
            byte[] tempbuf = { 0x55, 0xaa, 0x00, 0x00, 0x00, 0x00 };
            tempbuf[2] = cmd;
            return AddSum(tempbuf, 2, 2);
        }

        /// <summary>
        /// Runs the whole transfer on the calling thread and reads the port directly, so the
        /// background reader takes bytes from the same stream unless PauseStandWork was called
        /// first. Each wait-for-data loop sleeps 200 ms up to MAXTIME times, about 200 seconds.
        /// Each read-until loop allows MAXTIME unexpected bytes. A ReadByte that waits past the
        /// 5-second timeout ends the transfer through the TimeoutException handler. Every early
        /// return leaves Status false with a message.
        /// </summary>
        public MessageResult YmodemUploadFile(string path)
        {
            MessageResult result=new MessageResult();
            //1M的烧写时间
            int MAXTIME = 1000;
            //1、等待飞行器重启完成
            Thread.Sleep(1000);
            clearReadBuffer();
            // Raised from the 500 ms set by InitTransceiver for the slower replies during the
            // transfer, and still at this value when the method returns.
            CurrentSerialPort.ReadTimeout = 5000;
            Int32 packetNumber = 0x00;
            Int32 invertedPacketNumber = 0xff;
            byte[] data = new byte[1024];
            byte[] CRC = new byte[2];
            // Opened before the try, so a missing file throws straight to the caller; once open,
            // the finally block closes it on every return path.
            FileStream fileStream = new FileStream(path, FileMode.Open, FileAccess.Read);
            int readcount;
            try
            {
                byte status = 0;
                int outtimes = 0;
                //2、向飞机发送初始帧
                while (CurrentSerialPort.BytesToRead <= 0)
                {
                    outtimes++;
                    Thread.Sleep(200);
                    Console.Write(".");
                    if (outtimes > MAXTIME)
                    {
                        result.Massage = "请检查设备连接状态，并重新尝试烧写如果一直出现此错误请检查设备是否出现故障！";
                        return result;
                    }
                }
                clearReadBuffer();
                //3、等待飞机处于引导程序
                if (!checkIsBootloaderStatus())
                {
                    Console.WriteLine("程序未进入BootLoader模式!");
                    result.Massage = "程序未进入BootLoader模式!";
                    return result;
                }
                Console.WriteLine("Enter BootLoader mode");
                // Block 0 carries the file name and size, numbered 0 with inverse 0xFF.
                sendYmodemInitialPacket(0x01, packetNumber, invertedPacketNumber, data, 1024, path, fileStream, CRC, 2);
                long leng = fileStream.Length;
                // Progress maximum is one more than the number of whole 1024-byte blocks, e.g.
                // 3000 bytes gives 2 + 1 = 3.
                int max = Convert.ToInt32(leng / 1024 + 1);
                sendUpdateEvent(1, max, packetNumber);
                Console.WriteLine("send initalpacket");
                outtimes = 0;
                while (CurrentSerialPort.BytesToRead <= 0)
                {
                    outtimes++;
                    Thread.Sleep(200);
                    Console.Write(".");
                    if (outtimes > MAXTIME)
                    {
                        result.Massage = "请检查设备连接状态，检查固件是否存在异常，或尝试更换一个固件！";
                        return result;
                    }
                }
                outtimes = 0;
                //4、应答固件升级过程
                while ((status = (byte)CurrentSerialPort.ReadByte()) != 0x43)
                {
                    outtimes++;
                    Console.WriteLine(status.ToString("X2"));
                    if (outtimes > MAXTIME)
                    {
                        result.Massage = "固件升级过程出现错误，请尝试重新烧写！";
                        return result;
                    }
                }
                //5、发送消息帧
                do
                {
                    // A file whose size is a multiple of 1024 takes one extra Read that returns 0
                    // and leaves the loop at the break.
                    readcount = fileStream.Read(data, 0, 1024);

                    if (readcount == 0)
                    {
                        break;
                    }
                    if (readcount != 1024)
                    {
                        // The last block is padded with zeros to the full 1024 bytes, because the
                        // CRC and the send always use the whole array.
                        for (int i = readcount; i < 1024; i++) data[i] = 0;
                    }
                    packetNumber++;
                    // Block numbers run 1 to 255 and then wrap to 0, matching the single byte
                    // sent.
                    if (packetNumber > 0xff) packetNumber -= 0x100;
                    Console.WriteLine(packetNumber);
                    // Inverse of the block number, e.g. block 5 is sent with 250.
                    invertedPacketNumber = 0xff - packetNumber;
                    // CRC-16-CCITT starting from zero over the whole padded block.
                    Crc16Ccitt crc = new Crc16Ccitt(InitialCrcValue.Zeros);
                    CRC = crc.ComputeChecksumBytes(data);
                    sendYmodemPacket(0x02, packetNumber, invertedPacketNumber, data, 1024, CRC, 2);
                    sendUpdateEvent(2, max, packetNumber);
                    outtimes = 0;
                    while (CurrentSerialPort.BytesToRead <= 0)
                    {
                        outtimes++;
                        Thread.Sleep(200);
                        Console.Write(".");
                        if (outtimes > MAXTIME)
                        {
                            result.Massage = "固件升级过程出现错误，请尝试重新烧写！";
                            return result;
                        }
                    }
                    outtimes = 0;
                    // Each block has to be answered with 0x06 before the next one is read from the
                    // file.
                    while ((status = (byte)CurrentSerialPort.ReadByte()) != 0x06)
                    {
                        outtimes++;
                        Console.WriteLine(status.ToString("X2")+"  packetnum:"+packetNumber);
                        if (outtimes > MAXTIME)
                        {
                            result.Massage = "固件升级过程出现错误，请尝试重新烧写！";
                            return result;
                        }
                    }
                }
                while (1024 == readcount);

                //6、发送结束帧
                CurrentSerialPort.Write(new byte[] { 0x04 }, 0, 1);
                // After the single 0x04 byte, an all-zero block numbered 0 with inverse 0xFF
                // closes the session.
                packetNumber = 0x00;
                invertedPacketNumber = 0xff;
                data = new byte[1024];
                CRC = new byte[2];
                sendYmodemClosingPacket(0x02, packetNumber, invertedPacketNumber, data, 1024, CRC, 2);
                sendUpdateEvent(3, max, max);
                outtimes = 0;
                while (CurrentSerialPort.BytesToRead <= 0)
                {
                    outtimes++;
                    Thread.Sleep(200);
                    Console.Write(".");
                    if (outtimes > MAXTIME)
                    {
                        result.Massage = "固件升级过程出现错误，请尝试重新烧写！";
                        return result;
                    }
                }
                while ((status = (byte)CurrentSerialPort.ReadByte()) != 0x06)
                {
                    outtimes++;
                    Console.WriteLine(status.ToString("X2")+"  packetnum:"+packetNumber);
                    if (outtimes > MAXTIME)
                    {
                        result.Massage = "固件升级过程结束时出现错误，请尝试重新烧写！";
                        return result;
                    }
                }
                //7、完成烧写
                result.Status = true;
                Console.WriteLine("File transfer is succesful");
                // Step 4 reports completion with zero max and value.
                sendUpdateEvent(4, 0, 0);
            }catch(TimeoutException)
            {
                Console.WriteLine("Device does not answering");
                // Any ReadByte that timed out lands here; other exceptions propagate after the
                // file is closed.
                result.Massage = "设备长时间未应答，请检查设备连接或尝试重新升级程序！";
                return result;
            }
            finally
            {
                fileStream.Close();
            }
            return result;
        }
        /// <summary>
        /// Passes a null sender; handlers receive the step, the block count and the current block
        /// number.
        /// </summary>
        private void sendUpdateEvent(int step,int max,int value)
        {
            if (OnRecivedUpdateCmd != null)OnRecivedUpdateCmd(null, new OnRecivedUpdateCmdEventArgs(step, max, value));
        }
        #endregion

        #region YModem协议传送协议细节

        /// <summary>
        /// Fills data with the file name, a zero byte, the decimal file size, a zero byte, then
        /// zeros up to dataSize. For example, fw.bin of 3000 bytes gives fw.bin, 0, 3000, 0, then
        /// zeros. Each character is cast to one byte, keeping only its low eight bits, and name
        /// plus size have to fit within the array. Reassigning CRC here leaves the caller's array
        /// untouched.
        /// </summary>
        private void sendYmodemInitialPacket(byte STX, Int32 packetNumber, Int32 invertedPacketNumber, byte[] data, Int32 dataSize, string path, FileStream fileStream, byte[] CRC, Int32 crcSize)
        {
            string fileName = Path.GetFileName(path);
            string fileSize = fileStream.Length.ToString();
            int i;
            for (i = 0; i < fileName.Length && fileName.ToCharArray()[i] != '\0'; i++)
            {
                data[i] = (byte)fileName.ToCharArray()[i];
            }
            data[i] = 0x00;
            int j;
            for (j = 0; j < fileSize.Length && fileSize.ToCharArray()[j] != '\0'; j++)
            {
                data[i + 1 + j] = (byte)fileSize.ToCharArray()[j];
            }
            data[i + 1 + j] = 0x00;
            int k;
            for (k = i + 1 + j + 1; k < dataSize; k++)
            {
                data[k] = 0x00;
            }
            Crc16Ccitt crc = new Crc16Ccitt(InitialCrcValue.Zeros);
            CRC = crc.ComputeChecksumBytes(data);
            sendYmodemPacket(STX, packetNumber, invertedPacketNumber, data, dataSize, CRC, crcSize);
        }

        /// <summary>
        /// Reads up to 1000 bytes and succeeds once six 0x43 bytes arrive in a row; any other byte
        /// restarts the count. A read timeout throws to the caller rather than returning false.
        /// </summary>
        private Boolean checkIsBootloaderStatus()
        {
            int conutB = 0;
            byte B = 0x43;
            for (int times = 0; times < 1000; times++)
            {
                if (CurrentSerialPort.ReadByte() == B)
                {
                    conutB++;
                    if (conutB > 5)
                    {
                        break;
                    }
                }
                else
                {
                    conutB = 0;
                    Console.Write('*');
                }
            }
            if (conutB > 5)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Sends whatever data holds together with its CRC; the caller passes a fresh zero-filled
        /// block.
        /// </summary>
        private void sendYmodemClosingPacket(byte STX, Int32 packetNumber, Int32 invertedPacketNumber, byte[] data, Int32 dataSize, byte[] CRC, Int32 crcSize)
        {
            Crc16Ccitt crc = new Crc16Ccitt(InitialCrcValue.Zeros);
            CRC = crc.ComputeChecksumBytes(data);
            sendYmodemPacket(STX, packetNumber, invertedPacketNumber, data, dataSize, CRC, crcSize);
        }

        /// <summary>
        /// Writes the lead byte, the low byte of the block number, its inverse, dataSize body bytes
        /// and crcSize CRC bytes as five separate writes, 1029 bytes for a 1024-byte block.
        /// </summary>
        private void sendYmodemPacket(byte STX, Int32 packetNumber, Int32 invertedPacketNumber, byte[] data, Int32 dataSize, byte[] CRC, Int32 crcSize)
        {
            CurrentSerialPort.Write(new byte[] { STX }, 0, 1);
            CurrentSerialPort.Write(new byte[] { (byte)packetNumber }, 0, 1);
            CurrentSerialPort.Write(new byte[] { (byte)invertedPacketNumber }, 0, 1);
            CurrentSerialPort.Write(data, 0, dataSize);
            CurrentSerialPort.Write(CRC, 0, crcSize);
            Console.WriteLine("white packnum:" + packetNumber);
        }
        #endregion
    }
}
