/*
 * Synchronous device link through the TMCTL library, used through IComm, that exchanges ASCII
 * text. Setup must come before Open, because Open reads the stored parameters. Open replaces any
 * earlier connection and keeps the new one only when it opened.
 */
using System.Text;
using MelviRix.TMCTL;

namespace MelviRix.Driver
{
    /// <summary>
    /// 經由TMCTL的同步通訊
    /// </summary>
    public class SyncTMComm : IComm
    {
        private CommParam param;
        private int timeout;
        private TMCTLComm tmctl;

        /// <summary>
        /// 設定通訊參數
        /// </summary>
        /// <param name="param">通訊參數(CommType為TMCTL的通訊方式)</param>
        /// <param name="timeout">逾時時間(ms)</param>
        public void Setup(CommParam param, int timeout)
        {
            this.param = param;
            this.timeout = timeout;
        }

        public bool Open()
        {
            this.Close();
            TMCTLComm comm = new TMCTLComm();
            if (!comm.Open(this.param.MakeConnectionString(), (int)this.param.CommType))
            {
                return false;
            }
            // TMCTL的逾時單位是100ms
            comm.SetTimeout(this.timeout / 100);
            // The timeout above uses integer division: 3000 ms gives 30 units, and anything below
            // 100 ms gives 0. The connection is stored only after that, so a failed Open leaves
            // tmctl null.
            this.tmctl = comm;
            return true;
        }

        public bool Close()
        {
            if (this.tmctl != null)
            {
                this.tmctl.Close();
                this.tmctl = null;
            }
            return true;
        }

        public bool Send(byte[] buf, int offset, int size)
        {
            // Bytes are decoded as ASCII, so values above 127 go out as '?'.
            return this.tmctl != null && this.tmctl.Send(Encoding.ASCII.GetString(buf, offset, size));
        }

        public bool Receive(byte[] buf, int offset, int size, ref int received)
        {
            string text = "";
            received = 0;
            // A nonzero return code from the library means failure. On success, received is
            // replaced below by the number of bytes the text encodes to at offset.
            if (this.tmctl == null || this.tmctl.Receive(ref text, size, ref received) != 0)
            {
                received = 0;
                return false;
            }
            received = Encoding.ASCII.GetBytes(text, 0, text.Length, buf, offset);
            return received > 0;
        }
    }
}
