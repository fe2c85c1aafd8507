/*
 * Holds the TM serial settings as short and enum values; MakeConnectionString casts each enum to
 * int, so the text is four comma-separated numbers.
 */
namespace MelviRix.Driver
{
    /// <summary>
    /// TM_CTL_RS232 通訊參數
    /// </summary>
    public class TMRS232C : TMComm
    {
        #region Field/Property

        /// <summary>
        /// 取得或設定埠口
        /// </summary>
        public short Port { get; set; }

        /// <summary>
        /// 取得或設定傳輸速率
        /// </summary>
        public TMBaudRate BaudRate { get; set; }

        /// <summary>
        /// 取得或設定位元格式
        /// </summary>
        public TMFormat Format { get; set; }

        /// <summary>
        /// 取得或設定握手方式
        /// </summary>
        public TMHandShake HandShake { get; set; }
        #endregion

        #region Constructor

        /// <summary>
        /// 建構函式
        /// </summary>
        public TMRS232C()
        {
            // Defaults to port 1, 9600 baud, 8-bit no-parity format and no handshake.
            this.Port = 1;
            this.BaudRate = TMBaudRate.Baud_9600;
            this.Format = TMFormat.BIT_8None;
            this.HandShake = TMHandShake.None;
        }

        #endregion Constructor

        #region Method/Function

        /// <summary>
        /// 取得特定的TM通訊方式連線描述文字
        /// </summary>
        /// <returns>特定通訊方式時的連線描述字元</returns>
        public override string MakeConnectionString()
        {
            // Enums are cast to int so the text holds their numeric values, not names, unlike
            // RS232C.
            return string.Format("{0},{1},{2},{3}", Port, (int)BaudRate, (int)Format, (int)HandShake);
        }

        #endregion Method/Function
    }
}
