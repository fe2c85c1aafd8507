/*
 * Pairs one IComm with one IDeviceComm driver and forwards calls to it. Setup must run first: it
 * builds the comm from a CommParam and passes both to the driver's SetConfig. Every later call
 * passes the stored comm to the driver, and while no driver is set they return false, 0 or default
 * out values instead of throwing. The usual order is Setup, Connect, reads and writes, then
 * Disconnect; Setup, Connect and Disconnect also write log entries.
 */
using System;
using System.Collections.Generic;
using MelviRix.Data.Core;
using MelviRix.Log;

namespace MelviRix.Driver
{
    /// <summary>
    /// 裝置基礎類別
    /// </summary>
    public class DeviceBase
    {
        #region Field/Property

        /// <summary>
        /// 目標使用的通訊實例
        /// </summary>
        protected IComm comm;

        /// <summary>
        /// 通訊類別實例
        /// </summary>
        protected IDeviceComm device;

        #endregion Field/Property

        #region Constructor

        /// <summary>
        /// 建構函式
        /// </summary>
        public DeviceBase()
        {
        }

        #endregion Constructor

        #region Method

        /// <summary>
        /// 開始使用特定的驅動程式來控制裝置
        /// </summary>
        /// <param name="param">通訊參數</param>
        /// <param name="driverName">被使用的裝置驅動程式名稱(dll的名稱)</param>
        /// <param name="channels">裝置的頻道資訊</param>
        /// <returns>是否設定成功</returns>
        public virtual bool Setup(CommParam param, string driverName, List<ChannelInfo> channels)
        {
            // The name is looked up in DriverHelper.DriverDict, which LoadDrivers fills; an
            // unknown name or a failed creation returns false and leaves the current comm and
            // driver as they were.
            bool ret = false;
            // This local shadows the field; the field is only assigned in the other overload.
            IDeviceComm device = DriverHelper.CreateDeviceComm(driverName);

            if (device != null)
            {
                ret = this.Setup(param, device, channels);
            }

            return ret;
        }

        /// <summary>
        /// 開始使用特定的驅動程式來控制裝置
        /// </summary>
        /// <param name="param">通訊參數</param>
        /// <param name="deviceComm">特定裝置的驅動程式</param>
        /// <param name="channels">裝置的頻道資訊</param>
        /// <returns>是否設定成功</returns>
        public virtual bool Setup(CommParam param, IDeviceComm deviceComm, List<ChannelInfo> channels)
        {
            // comm is null when CommType is None, and the driver still receives it. This overload
            // returns true whatever SetConfig returns.
            this.comm = DeviceBase.MakeComm(param);
            this.device = deviceComm;
            // The interval handed to the driver is fixed at one second.
            this.device.SetConfig(this.comm, param, new TimeSpan(0, 0, 1), channels);
            LogWriter.Instance.WriteToLog(EventLogEntryType.Information, string.Format("DeviceBase Setup, connection string:{0}.", param.MakeConnectionString()));
            return true;
        }

        /// <summary>
        /// 連線到裝置
        /// </summary>
        /// <param name="reconnect">是否是重新連線</param>
        /// <returns>連線是否成功</returns>
        public virtual bool Connect(bool reconnect)
        {
            bool ret = false;
            if (this.device != null)
            {
                // No config recipe is passed here, so the driver gets its default of null.
                ret = this.device.Connect(this.comm, reconnect);
            }
            // The result is logged even when no driver is set, in which case it is false.
            LogWriter.Instance.WriteToLog(EventLogEntryType.Information, string.Format("Connect to device, result:{0}", ret));

            return ret;
        }

        /// <summary>
        /// 中斷連線
        /// </summary>
        /// <returns>中斷連線是否成功</returns>
        public virtual bool Disconnect()
        {
            bool ret = false;
            if (this.device != null)
            {
                ret = this.device.Disconnect(this.comm);
            }
            LogWriter.Instance.WriteToLog(EventLogEntryType.Information, string.Format("Disconnect to device"));

            return ret;
        }

        /// <summary>
        /// 檢查裝置的 channel id 和之前沒連線時的 channel 是否兌的起來
        /// </summary>
        /// <param name="offlineChannels">上一次沒連線時的 channel 配置</param>
        /// <param name="channelValids">檢查結果</param>
        public virtual void CheckChannelConfig(List<ChannelInfo> offlineChannels, List<bool> channelValids)
        {
            if (this.device != null)
            {
                // With no driver, channelValids is left untouched.
                this.device.CheckChannelConfig(offlineChannels, channelValids);
            }
        }

        /// <summary>
        /// 讀取裝置的基本資訊
        /// </summary>
        /// <param name="serialNo">裝置的序號</param>
        /// <param name="interval">取值間隔時間</param>
        /// <param name="fifoMode">是否使用 FIFO 模式</param>
        /// <returns>讀取裝置的基本資訊是否成功</returns>
        public virtual bool ReadBasicInfo(out string serialNo, out TimeSpan interval, out bool fifoMode, out bool timeCalib)
        {
            bool ret = false;
            if (this.device != null)
            {
                // The driver assigns the out values; the branch below supplies defaults and the
                // method returns false.
                ret = this.device.ReadBasicInfo(this.comm, out serialNo, out interval, out fifoMode, out timeCalib);
            }
            else
            {
                serialNo = "";
                interval = new TimeSpan(0, 0, 1);
                fifoMode = false;
                timeCalib = false;
            }

            return ret;
        }

        /// <summary>
        /// 讀取通道資訊
        /// </summary>
        /// <param name="channels">頻道資訊</param>
        /// <returns>讀取通道資訊是否成功</returns>
        public virtual bool ReadChannelInfo(out List<ChannelInfo> channels)
        {
            bool ret = false;
            if (this.device != null)
            {
                ret = this.device.ReadChannelInfo(this.comm, out channels);
            }
            else
            {
                channels = new List<ChannelInfo>();
            }

            return ret;
        }

        /// <summary>
        /// 修改頻道資訊
        /// </summary>
        /// <param name="channels">頻道資訊</param>
        public virtual void UpdateChannelInfo(List<ChannelInfo> channels)
        {
            if (this.device != null)
            {
                this.device.UpdateChannelInfo(channels);
            }
        }

        /// <summary>
        /// 從裝置讀資料
        /// </summary>
        /// <param name="dataTime">資料時戳</param>
        /// <param name="dataDict">取得的資料</param>
        /// <param name="configChanged">裝置的組態是否被改變</param>
        /// <param name="sessionChanged">測試參數是否被改變</param>
        /// <returns>是否讀取成功</returns>
        public virtual bool ReadData(out DateTime dataTime, out Dictionary<int, List<double>> dataDict, out bool configChanged, out bool sessionChanged)
        {
            bool ret = false;
            if (this.device != null)
            {
                ret = this.device.ReadData(this.comm, out dataTime, out dataDict, out configChanged, out sessionChanged);
            }
            else
            {
                configChanged = false;
                sessionChanged = false;
                // DateTime.MinValue together with an empty dictionary marks a read with no driver.
                dataTime = DateTime.MinValue;
                dataDict = new Dictionary<int, List<double>>();
            }

            return ret;
        }

        /// <summary>
        /// 設定資料到裝置
        /// </summary>
        /// <param name="dataDict">欲設定的資料</param>
        /// <returns>寫入的資料個數</returns>
        public virtual int WriteData(Dictionary<int, double> dataDict)
        {
            int ret = 0;
            if (this.device != null)
            {
                // WriteData is the only forwarding method that catches driver exceptions: it logs
                // a warning and returns 0 written.
                try
                {
                    ret = this.device.WriteData(this.comm, dataDict);
                }
                catch (Exception ex)
                {
                    LogWriter.Instance.WriteToLog(EventLogEntryType.Warning, string.Format("Failed in DeviceBase.WriteData(). Ex:{0}", ex.Message));
                }
            }

            return ret;
        }

        /// <summary>
        /// 是否允許傳送設定檔
        /// </summary>
        /// <returns>允許設定檔</returns>
        public virtual bool IsConfigRecipeEnabled()
        {
            bool ret = false;
            if (this.device != null)
            {
                ret = this.device.IsConfigRecipeEnabled();
            }

            return ret;
        }

        /// <summary>
        /// 讀取裝置設定檔
        /// </summary>
        /// <param name="recipe">設定檔</param>
        /// <returns>讀取裝置設定檔是否成功</returns>
        public virtual bool ReadConfigRecipe(out byte[] recipe)
        {
            bool ret = false;
            // recipe stays null unless the driver supplies one.
            recipe = null;
            if (this.device != null)
            {
                ret = this.device.ReadConfigRecipe(this.comm, out recipe);
            }

            return ret;
        }

        /// <summary>
        /// 重設設定檔
        /// </summary>
        /// <param name="recipe">設定檔</param>
        /// <returns>重設設定檔是否成功</returns>
        public virtual bool SetConfigRecipe(byte[] recipe)
        {
            bool ret = false;
            if (this.device != null)
            {
                ret = this.device.SetConfigRecipe(this.comm, recipe);
            }

            return ret;
        }

        /// <summary>
        /// 對裝置下達指令
        /// </summary>
        /// <param name="command">指令</param>
        /// <param name="recvMessage">接收到的訊息</param>
        /// <returns>接收訊息是否成功</returns>
        public bool ExecuteOnDevice(string command, out string recvMessage)
        {
            bool ret = false;

            if (this.device != null)
            {
                ret = this.device.ExecuteOnDevice(this.comm, command, out recvMessage);
            }
            else
            {
                recvMessage = "";
            }

            return ret;
        }

        /// <summary>
        /// Maps CommType to an IComm, each built with param.Timeout: RS232 to SyncSerial, SOCKET to
        /// SyncSocket on the Ethernet host and port, GPIB and ETHER to SyncTMCommProxy, every other
        /// non-None type to SyncTMComm, and None to null.
        /// </summary>
        private static IComm MakeComm(CommParam param)
        {
            IComm comm = null;
            if (param.CommType == CommType.RS232)
            {
                SyncSerial sync = new SyncSerial();
                sync.Setup(param.RS232, param.Timeout, param);
                comm = sync;
            }
            else if (param.CommType == CommType.SOCKET)
            {
                comm = new SyncSocket(param.Ethernet.Host, param.Ethernet.Port, param.Timeout, param);
            }
            else if (param.CommType == CommType.TM_CTL_GPIB ||
                     param.CommType == CommType.TM_CTL_ETHER)
            {
                SyncTMCommProxy sync = new SyncTMCommProxy();
                sync.Setup(param, param.Timeout);
                comm = sync;
            }
            else if (param.CommType != CommType.None)
            {
                // Covers the remaining TM link types, such as TM_CTL_USB and TM_CTL_VXI11.
                SyncTMComm sync = new SyncTMComm();
                sync.Setup(param, param.Timeout);
                comm = sync;
            }

            return comm;
        }

        #endregion Method
    }
}
