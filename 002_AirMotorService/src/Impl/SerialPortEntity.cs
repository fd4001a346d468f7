/*
 * Owns one serial port and a background read loop that feeds received bytes to the subclass's
 * DealWithDate, carrying over whatever that method reports as unconsumed. InitTransceiver has to
 * run before StartWork, which opens the port and queues the loop on the thread pool.
 * PauseStandWork, ResumeStandWork and StopStandWork steer the loop through three auto-reset
 * events. The static instance and lock fields back a subclass's singleton accessor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AirMotor.Service.Interface;
using System.IO.Ports;
using AirMotor.Tools;
using System.Threading;

namespace AirMotor.Service.Impl
{
    public abstract class SerialPortEntity : IDisposable
    {
        /// <summary>
        /// Static in the base, so a single instance is shared across all subclasses.
        /// </summary>
        protected static SerialPortEntity sTransceiver;
        protected static object sLock = new object();

        #region 数据
        private static readonly short TIMEOUT_READ = 500;
        private static readonly short TIMEOUT_WHITE = 500;
        private static readonly short DEFAULT_BUFSIZE = 1024;

        private Timer myTimer;
        private AutoResetEvent resumeEvent;
        private AutoResetEvent pauseEvent;
        private AutoResetEvent stopEvent;

        protected SerialPort CurrentSerialPort;
        private Thread _currentThread;
        #endregion

        public SerialPortEntity()
        { }

        /// <summary>
        /// 获取本机串口名列表
        /// </summary>
        /// <returns></returns>
        public static IList<String> GetComList()
        {
            string[] coms = SerialPort.GetPortNames();
            return coms.ToList();
        }
        /// <summary>
        /// Creates a new port and new events on every call, with 500 ms read and write timeouts;
        /// the port is not opened here.
        /// </summary>
        protected void InitTransceiver(String portname, int baudrate)
        {
            CurrentSerialPort = new SerialPort();
            resumeEvent = new AutoResetEvent(false);
            pauseEvent = new AutoResetEvent(false);
            stopEvent = new AutoResetEvent(false);

            if (CurrentSerialPort != null)
            {
                CurrentSerialPort.BaudRate = baudrate;
                CurrentSerialPort.PortName = portname;
                CurrentSerialPort.ReadTimeout = TIMEOUT_READ;
                CurrentSerialPort.WriteTimeout = TIMEOUT_WHITE;
            }
        }

        /// <summary>
        /// Does nothing if the port is already open, so a second call starts no second loop; Open
        /// throws if the port name is invalid or in use.
        /// </summary>
        protected void StartWork()
        {
            if (CurrentSerialPort!=null && !CurrentSerialPort.IsOpen)
            {
                CurrentSerialPort.Open();
                ThreadPool.QueueUserWorkItem(_read);
            }
        }

        /// <summary>
        /// Number of bytes at the front of the next buffer reserved for the frame tail returned by
        /// DealWithDate.
        /// </summary>
        private int _recordoffset=0;
        /// <summary>
        /// Each pass allocates a fresh 1024-byte buffer, reads in after the reserved offset, and
        /// stores DealWithDate's return as the new offset; passes are at least 100 ms apart because
        /// the stop check waits that long.
        /// </summary>
        private void _read(Object o)
        {
            do
            {
                // While paused the loop blocks without reading, so another user of the port such
                // as the firmware upload gets every byte; the carried-over offset is dropped on
                // resume, and a stop while paused ends the loop.
                if (pauseEvent.WaitOne(0))
                {
                    if (WaitHandle.WaitAny(new WaitHandle[] { resumeEvent, stopEvent }) == 1) break;
                    _recordoffset = 0;
                }
                byte[] readbuf = new byte[DEFAULT_BUFSIZE];
                try
                {

                    int bytesToRead = CurrentSerialPort.BytesToRead;
                    // Caps the read so reserved plus new bytes fit in 1024, e.g. with 3 reserved
                    // and 2000 waiting it reads 1021.
                    int bufferSize = bytesToRead > DEFAULT_BUFSIZE - _recordoffset ? DEFAULT_BUFSIZE - _recordoffset : bytesToRead;
                    int actualLength = CurrentSerialPort.Read(readbuf, _recordoffset, bufferSize);

                    _recordoffset = DealWithDate(readbuf, _recordoffset + actualLength);
                }
                catch (TimeoutException)
                {
                }
                catch (Exception e)
                {
                    // Other errors are logged and the loop keeps running with the offset
                    // unchanged.
                    Console.WriteLine("eeeeeeeee" + e.Message);
                }
            } while (!stopEvent.WaitOne(100));

            //The End
            if (CurrentSerialPort != null)
            {
                // The loop disposes the port itself once stopped.
                CurrentSerialPort.Dispose();
            }
        }

        //清空缓冲区内的数据
        public void clearReadBuffer()
        {
            // Reads and discards only what is buffered at this moment; bytes arriving afterwards
            // are kept.
            if (CurrentSerialPort != null && CurrentSerialPort.IsOpen)
            {
                int bytesToRead = CurrentSerialPort.BytesToRead;
                byte[] readbuf = new byte[bytesToRead];
                int actualLength = CurrentSerialPort.Read(readbuf, 0, bytesToRead);
                Console.WriteLine("Clear data size:" + actualLength);
            }
        }

        public void PauseStandWork()
        {
            // Takes effect at the reader's next pass; a resume signalled while not paused stays
            // set, so a later pause ends at once.
            pauseEvent.Set();
        }

        public void ResumeStandWork()
        {
            resumeEvent.Set();
        }

        protected void StopStandWork()
        {
            // Ends the read loop after its current pass, which then disposes the port.
            stopEvent.Set();
        }

        /// <summary>
        /// 发送数据
        /// </summary>
        public void SendDate(byte[] buf,int offset,int len)
        {
            if (CurrentSerialPort != null && CurrentSerialPort.IsOpen)
            {
                CurrentSerialPort.Write(buf, offset, len);
            }
        }

        public void Dispose()
        {
            if (stopEvent != null) stopEvent.Set();
            if (CurrentSerialPort != null) CurrentSerialPort.Dispose();
        }

        /// <summary>
        /// Receives len valid bytes from index 0 and returns how many of the trailing bytes should
        /// be handed back at the front of the next call.
        /// </summary>
        protected abstract int DealWithDate(byte[] buf, int len);
    }
}
