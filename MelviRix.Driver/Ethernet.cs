/*
 * Holds the host and port for socket links; MakeConnectionString joins them as "host,port" for
 * CommParam's socket types, and DeviceBase.MakeComm passes both values straight to SyncSocket.
 */
namespace MelviRix.Driver
{
    /// <summary>
    /// 乙太網通訊參數
    /// </summary>
    public class Ethernet : TMComm
    {
        #region Field/Property

        /// <summary>
        /// 取得或設定欲連結的裝置的IP位址
        /// </summary>
        public string Host { get; set; }

        /// <summary>
        /// 取得或設定欲連接的裝置的埠口位址
        /// </summary>
        public ushort Port { get; set; }

        #endregion Field/Property

        #region Constructor

        /// <summary>
        /// 建構函式
        /// </summary>
        public Ethernet()
        {
            // Fixed defaults, used until a caller assigns its own values.
            Host = "192.168.168.100";
            Port = 10001;
        }

        #endregion Constructor

        #region Method

        /// <summary>
        /// 取得特定的TM通訊方式連線描述文字
        /// </summary>
        /// <returns>特定通訊方式時的連線描述字元</returns>
        public override string MakeConnectionString()
        {
            // Example: host h and port 80 give "h,80".
            return string.Format("{0},{1}", Host, Port);
        }

        #endregion Method
    }
}
