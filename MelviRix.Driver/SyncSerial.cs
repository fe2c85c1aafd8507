/*
 * Implements IComm over System.IO.Ports.SerialPort with blocking reads and writes. Setup must be
 * called before Open, Close, Send or Receive, since it creates the port from the RS232C settings
 * and applies one timeout to both reading and writing. Failures are turned into false results
 * rather than thrown, and only a failed Open is logged.
 */
using System;
using System.IO.Ports;
using MelviRix.Log;

namespace MelviRix.Driver
{
    /// <summary>
    /// 同步的序列埠通訊
    /// </summary>
    public class SyncSerial : IComm
    {
        private SerialPort port;

        /// <summary>
        /// 設定序列埠
        /// </summary>
        /// <param name="rs232">序列傳輸參數</param>
        /// <param name="timeout">逾時時間(ms)</param>
        /// <param name="param">通訊參數</param>
        public void Setup(RS232C rs232, int timeout, CommParam param)
        {
            this.port = new SerialPort(rs232.Port, rs232.BaudRate, rs232.Parity, rs232.DataBits, rs232.StopBits);
            this.port.Handshake = rs232.Handshake;
            this.port.ReadTimeout = timeout;
            this.port.WriteTimeout = timeout;
        }

        public bool Open()
        {
            try
            {
                this.port.Open();
                return true;
            }
            catch (Exception ex)
            {
                LogWriter.Instance.WriteToLog(EventLogEntryType.Warning, string.Format("SyncSerial failed to open {0}. Ex:{1}", this.port.PortName, ex.Message));
                return false;
            }
        }

        public bool Close()
        {
            // Closing a port that is not open does nothing, and Close reports true either way.
            if (this.port.IsOpen)
            {
                this.port.Close();
            }
            return true;
        }

        public bool Send(byte[] buf, int offset, int size)
        {
            try
            {
                this.port.Write(buf, offset, size);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public bool Receive(byte[] buf, int offset, int size, ref int received)
        {
            try
            {
                // Read may return fewer bytes than size; a timeout or other error is caught and
                // counted as zero bytes.
                received = this.port.Read(buf, offset, size);
            }
            catch (Exception)
            {
                received = 0;
            }
            // Success means at least one byte arrived, so a timeout gives false.
            return received > 0;
        }
    }
}
