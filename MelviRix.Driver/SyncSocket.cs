/*
 * Blocking TCP link to one device, used through IComm. Open drops any earlier connection, connects
 * within the timeout and applies the same milliseconds to every later blocking read and write. A
 * failed Open leaves no client behind. Send and Receive turn every exception into false, so a call
 * made before Open or after Close just fails.
 */
using System;
using System.Net.Sockets;
using MelviRix.Log;

namespace MelviRix.Driver
{
    /// <summary>
    /// 同步的TCP通訊
    /// </summary>
    public class SyncSocket : IComm
    {
        private string host;
        private ushort port;
        private int timeout;
        private TcpClient client;

        /// <summary>
        /// 建構函式
        /// </summary>
        /// <param name="host">裝置的IP位址</param>
        /// <param name="port">裝置的埠口</param>
        /// <param name="timeout">逾時時間(ms)</param>
        /// <param name="param">通訊參數</param>
        public SyncSocket(string host, ushort port, int timeout, CommParam param)
        {
            this.host = host;
            this.port = port;
            this.timeout = timeout;
        }

        public bool Open()
        {
            this.Close();
            try
            {
                this.client = new TcpClient();
                // Wait returns false when the connect does not finish within timeout ms. Connect
                // errors arrive here wrapped, so the log takes the base exception's message.
                if (this.client.ConnectAsync(this.host, this.port).Wait(this.timeout))
                {
                    this.client.ReceiveTimeout = this.timeout;
                    this.client.SendTimeout = this.timeout;
                    return true;
                }
            }
            catch (Exception ex)
            {
                LogWriter.Instance.WriteToLog(EventLogEntryType.Warning, string.Format("SyncSocket failed to connect {0}:{1}. Ex:{2}", this.host, this.port, ex.GetBaseException().Message));
            }
            // Reached on timeout or error; it disposes the half-made client so that client stays
            // null.
            this.Close();
            return false;
        }

        public bool Close()
        {
            if (this.client != null)
            {
                this.client.Close();
                this.client = null;
            }
            return true;
        }

        public bool Send(byte[] buf, int offset, int size)
        {
            try
            {
                this.client.GetStream().Write(buf, offset, size);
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
                received = this.client.GetStream().Read(buf, offset, size);
            }
            catch (Exception)
            {
                received = 0;
            }
            // Read returns 0 when the peer has closed the connection, so a closed link and an
            // error both report false. A true result may still hold fewer than size bytes.
            return received > 0;
        }
    }
}
