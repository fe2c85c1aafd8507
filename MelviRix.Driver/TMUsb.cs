/*
 * Holds a single USB device ID, whose connection text is just that number; CommParam uses it for
 * both TM_CTL_USB and TM_CTL_VISAUSB.
 */
namespace MelviRix.Driver
{
    /// <summary>
    /// TM_CTL_USB 通訊參數
    /// </summary>
    public class TMUsb : TMComm
    {
        #region Field/Property

        /// <summary>
        /// 取得或設定裝置ID
        /// </summary>
        public int ID { get; set; }

        #endregion Field/Property

        #region Constructor

        /// <summary>
        /// 建構函式
        /// </summary>
        public TMUsb()
        {
            // With the default ID the connection text is "1".
            this.ID = 1;
        }

        #endregion Constructor

        #region Method/Function

        /// <summary>
        /// 取得特定的TM通訊方式連線描述文字
        /// </summary>
        /// <returns>特定通訊方式時的連線描述字元</returns>
        public override string MakeConnectionString()
        {
            return this.ID.ToString();
        }

        #endregion Method/Function
    }
}
