/*
 * Holds a single GPIB address, whose connection text is just that number.
 */
namespace MelviRix.Driver
{
    /// <summary>
    /// TM_CTL_GPIB 通訊參數
    /// </summary>
    public class TMGpib : TMComm
    {
        #region Field/Property

        /// <summary>
        /// 取得或設定裝置的 Gpib 位址
        /// </summary>
        public int Address { get; set; }


        #endregion Field/Property

        #region Constructor

        public TMGpib()
        {
            // With the default address the connection text is "1".
            Address = 1;
        }

        #endregion Constructor

        #region Method/Function

        /// <summary>
        /// 取得特定的TM通訊方式連線描述文字
        /// </summary>
        /// <returns>特定通訊方式時的連線描述字元</returns>
        public override string MakeConnectionString()
        {
            return this.Address.ToString();
        }


        #endregion Method/Function
    }
}
