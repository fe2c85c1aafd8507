/*
 * Holds serial-port settings using the System.IO.Ports types, which DeviceBase.MakeComm hands to
 * SyncSerial for the RS232 link type. MakeConnectionString joins all six fields with commas,
 * formatting each enum by its name.
 */
using System.IO.Ports;

namespace MelviRix.Driver
{
    /// <summary>
    /// 單一COM埠的序列傳輸參數
    /// </summary>
    public class RS232C : TMComm
    {
        #region Field/Property

        /// <summary>
        /// 取得或設定COM埠編號
        /// </summary>
        public string Port { get; set; }

        /// <summary>
        /// 取得或設定通訊波特率
        /// </summary>
        public int BaudRate { get; set; }

        /// <summary>
        /// 取得或設定同位檢查的方式
        /// </summary>
        public Parity Parity { get; set; }

        /// <summary>
        /// 取得或設定位元組長度
        /// </summary>
        public int DataBits { get; set; }

        /// <summary>
        /// 取得或設定停止位的長度
        /// </summary>
        public StopBits StopBits { get; set; }

        /// <summary>
        /// 取得或設定傳輸控制模式
        /// </summary>
        public Handshake Handshake { get; set; }

        #endregion Field/Property

        #region Constructor

        public RS232C()
        {
            // Defaults to 9600 baud, 8 data bits, no parity, one stop bit and no handshake.
            Port = "COM1";
            BaudRate = 9600;
            Parity = Parity.None;
            DataBits = 8;
            StopBits = StopBits.One;
            Handshake = Handshake.None;
        }

        #endregion Constructor

        #region Method

        /// <summary>
        /// 取得特定的TM通訊方式連線描述文字
        /// </summary>
        /// <returns>特定通訊方式時的連線描述字元</returns>
        public override string MakeConnectionString()
        {
            // Enums format by name, so the defaults give "COM1,9600,None,8,One,None"; TMRS232C
            // formats its enums as numbers instead.
            return string.Format("{0},{1},{2},{3},{4},{5}", Port, BaudRate, Parity, DataBits, StopBits, Handshake);
        }

        #endregion Method
    }
}
