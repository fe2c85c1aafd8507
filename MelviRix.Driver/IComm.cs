namespace MelviRix.Driver
{
    /// <summary>
    /// 與裝置之間的通訊方式
    /// </summary>
    public interface IComm
    {
        /// <summary>
        /// 開啟通訊
        /// </summary>
        /// <returns>開啟是否成功</returns>
        bool Open();

        /// <summary>
        /// 關閉通訊
        /// </summary>
        /// <returns>關閉是否成功</returns>
        bool Close();

        /// <summary>
        /// 傳送資料
        /// </summary>
        /// <param name="buf">欲傳送的資料</param>
        /// <param name="offset">buf的偏移量</param>
        /// <param name="size">欲傳送的資料量</param>
        /// <returns>傳送是否成功</returns>
        bool Send(byte[] buf, int offset, int size);

        /// <summary>
        /// 接收資料,最多size個位元組
        /// </summary>
        /// <param name="buf">取得資料的記憶體</param>
        /// <param name="offset">buf的偏移量</param>
        /// <param name="size">最多可接收的資料量</param>
        /// <param name="received">接收到的資料量</param>
        /// <returns>接收是否成功(連線中斷或逾時時為false)</returns>
        bool Receive(byte[] buf, int offset, int size, ref int received);
    }
}
