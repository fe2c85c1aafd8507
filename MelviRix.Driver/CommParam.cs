/*
 * Holds connection settings for every supported link type at once, and CommType picks which one is
 * in effect. MakeConnectionString switches on CommType and forwards to the matching settings
 * object's own MakeConnectionString, so the text format for each link lives in that class.
 * DeviceBase.MakeComm reads CommType, Timeout and the matching settings object to build the live
 * IComm.
 */
namespace MelviRix.Driver
{
    /// <summary>
    /// 通訊參數類別
    /// </summary>
    public class CommParam : TMComm
    {
        #region Field/Property

        /// <summary>
        /// 取得或設定通訊模式
        /// </summary>
        public CommType CommType { get; set; }

        /// <summary>
        /// 取得或設定RS232C通訊參數
        /// </summary>
        public RS232C RS232 { get; set; }

        /// <summary>
        /// 取得或設定乙太網通訊參數
        /// </summary>
        public Ethernet Ethernet { get; set; }

        /// <summary>
        /// 取得或設定TM GPIB 通訊參數
        /// </summary>
        public TMGpib Gpib { get; set; }

        /// <summary>
        /// 取得或設定 TM RS233 通訊參數
        /// </summary>
        public TMRS232C TMRS232 { get; set; }

        /// <summary>
        /// 取得或設定 TM USB 的通訊參數
        /// </summary>
        public TMUsb Usb{ get; set; }

        /// <summary>
        /// 取得或設定 TM VXI11委託的通訊參數
        /// </summary>
        public TMVXI11 VXI11{ get; set; }

        /// <summary>
        /// 取得或設定通訊逾時類別
        /// </summary>
        public int Timeout { get; set; }

        /// <summary>
        /// 取得或設定裝置驅動程式的額外參數
        /// </summary>
        public string ExtData { get; set; }

        /// <summary>
        /// TM驅動程式專用，接收資料結尾要刪除的字數
        /// </summary>
        public int TMTrimTailSize { get; set; }

        #endregion Field/Property

        #region Constructor

        /// <summary>
        /// 建構函式
        /// </summary>
        public CommParam()
        {
            // With CommType None, MakeConnectionString returns "" and DeviceBase.MakeComm builds
            // no comm until a type is set. Every settings object starts non-null, so the switch
            // can dereference them without checks unless a caller assigns null.
            CommType = CommType.None;
            RS232 = new RS232C();
            Ethernet = new Ethernet();
            Gpib = new TMGpib();
            TMRS232 = new TMRS232C();
            Usb = new TMUsb();
            VXI11 = new TMVXI11(); ;
            Timeout = 5000;
            ExtData = "";
            TMTrimTailSize = 0;
        }

        #endregion Constructor

        #region Method

        /// <summary>
        /// 依據通訊模式產生接到裝置描述文字
        /// </summary>
        /// <returns>接到裝置描述文字</returns>
        public override string MakeConnectionString()
        {
            string result = "";
            switch (CommType)
            {
                // GPIB, TM RS232, USB and VXI11 return only their settings object's text.
                case CommType.TM_CTL_GPIB:
                    result = Gpib.MakeConnectionString();
                    break;
                case CommType.TM_CTL_RS232:
                    result = TMRS232.MakeConnectionString();
                    break;
                case CommType.TM_CTL_USB:
                    result = Usb.MakeConnectionString();
                    break;
                case CommType.TM_CTL_VXI11:
                    result = VXI11.MakeConnectionString();
                    break;
                // TM_CTL_ETHER builds a three-field text in place instead of using Ethernet's
                // "host,port"; e.g. host h gives "h,anonymous," with an empty last field.
                case CommType.TM_CTL_ETHER:
                    result = string.Format("{0},{1},{2}", Ethernet.Host, "anonymous", "");
                    break;
                case CommType.TM_CTL_SOCKET:
                    result = Ethernet.MakeConnectionString();
                    break;
                // VISAUSB uses the same Usb settings as TM_CTL_USB, so both produce identical
                // text.
                case CommType.TM_CTL_VISAUSB:
                    result = Usb.MakeConnectionString();
                    break;
                case CommType.RS232:
                    result = RS232.MakeConnectionString();
                    break;
                // SOCKET and TM_CTL_SOCKET share the Ethernet "host,port" text.
                case CommType.SOCKET:
                    result = Ethernet.MakeConnectionString();
                    break;
                // None and any value not listed above yield an empty string.
                default:
                    result = "";
                    break;
            }

            return result;
        }

        #endregion Method
    }
}
