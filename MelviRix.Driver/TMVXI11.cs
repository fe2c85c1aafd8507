/*
 * Supplies VXI-11 connection settings as a TMComm subclass, whose connection string is simply the
 * device address, preset by the constructor and replaceable through the property.
 */
namespace MelviRix.Driver
{
    /// <summary>
    /// TM_CTL_VXI11 通訊參數
    /// </summary>
    public class TMVXI11 : TMComm
    {
        #region Field/Property

        /// <summary>
        /// 取得或設定裝置IP位址
        /// </summary>
        public string Address { get; set; }

        #endregion Field/Property

        #region Constructor

        /// <summary>
        /// 建構函式
        /// </summary>
        public TMVXI11()
        {
            // Preset so a new, unconfigured instance still yields a non-empty connection string.
            this.Address = "192.168.168.100";
        }

        #endregion Constructor

        #region Method/Function

        /// <summary>
        /// 取得特定的 TM 通訊方式連線描述文字
        /// </summary>
        /// <returns>特定通訊方式時的連線描述字元</returns>
        public override string MakeConnectionString()
        {
            // Returns the address unchanged, with no prefix or validation; a null or empty Address
            // passes straight through.
            return Address;
        }

        #endregion Method/Function
    }
}
