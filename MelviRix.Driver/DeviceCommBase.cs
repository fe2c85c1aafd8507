using System;
using System.Collections.Generic;
using MelviRix.Data.Core;

namespace MelviRix.Driver
{
    /// <summary>
    /// 所有驅動程式可以共用的類別
    /// </summary>
    public abstract class DeviceCommBase: IDeviceComm
    {
        /// <summary>
        /// 目前使用的通訊參數
        /// </summary>
        protected CommParam _commParam;

        /// <summary>
        /// 裝置上所配置的頻道
        /// </summary>
        protected List<ChannelInfo> _channels = new List<ChannelInfo>();

        /// <summary>
        /// 連線到裝置
        /// </summary>
        /// <param name="comm">通訊類別實例</param>
        /// <param name="reconnect">是否是重新連線</param>
        /// <param name="configRecipe">設定檔</param>
        /// <returns>連線是否成功</returns>
        public abstract bool Connect(IComm comm, bool reconnect, byte[] configRecipe = null);

        /// <summary>
        /// 中斷連線
        /// </summary>
        /// <param name="comm">通訊類別實例</param>
        /// <returns>中斷連線是否成功</returns>
        public abstract bool Disconnect(IComm comm);

        /// <summary>
        /// 取得驅動程式支援的裝置型號、通訊埠和其他功能
        /// </summary>
        /// <param name="devTypes">驅動程式支援的裝置型號</param>
        /// <param name="portNos">驅動程式支援的埠號</param>
        /// <param name="configUrl">驅動程式支援的功能</param>
        /// <param name="id">裝置編號</param>
        /// <returns>取得驅動程式支援的裝置型號、通訊埠和其他功能是否成功</returns>
        public abstract bool GetDriverInfo(out string[] devTypes, out ushort[] portNos, out string configUrl, out int id);

        /// <summary>
        /// 讀取裝置的基本資訊
        /// </summary>
        /// <param name="comm">通訊類別實例</param>
        /// <param name="serialNo">裝置序號</param>
        /// <param name="interval">量測間隔時間</param>
        /// <param name="fifoMode">裝置是否執行於FIFO模式下</param>
        /// <param name="timeCalib">是否使用裝置校正時間</param>
        /// <returns>讀取裝置的基本資訊是否成功</returns>
        public abstract bool ReadBasicInfo(IComm comm, out string serialNo, out TimeSpan interval, out bool fifoMode, out bool timeCalib);

        /// <summary>
        /// 讀取頻道資訊
        /// </summary>
        /// <param name="comm">通訊類別實例</param>
        /// <param name="channels">存放頻道的集合</param>
        /// <returns>讀取頻道資訊是否成功</returns>
        public abstract bool ReadChannelInfo(IComm comm, out  List<ChannelInfo> channels);

        /// <summary>
        /// 從裝置讀取資料
        /// </summary>
        /// <param name="comm">通訊類別實例</param>
        /// <param name="dataTime">資料時間</param>
        /// <param name="dataDict">存放資料的Collection</param>
        /// <param name="configChanged">Config參數是否被改變(Application用來更新顯示)</param>
        /// <param name="sessionChanged">Session参数是否被改变(Application用來更新顯示)</param>
        /// <returns>讀取資料是否成功</returns>
        public abstract bool ReadData(IComm comm, out DateTime dataTime, out Dictionary<int, List<double>> dataDict, out bool configChanged, out bool sessionChanged);

        /// <summary>
        /// 設定通訊相關資訊
        /// </summary>
        /// <param name="comm">通訊類別實例</param>
        /// <param name="param">通訊參數</param>
        /// <param name="interval">時戳值</param>
        /// <param name="channels">頻道資訊</param>
        /// <returns>設定通訊相關資訊是否成功</returns>
        public virtual bool SetConfig(IComm comm, CommParam param, TimeSpan interval, List<ChannelInfo> channels)
        {
            // Both references are kept as given, so later changes the caller makes to param or the
            // channel list show through here.
            _commParam = param;
            // This replaces the empty default list. If channels is null, _channels becomes null.
            _channels = channels;
            return true;
        }

        /// <summary>
        /// 檢查裝置的 channel id 和之前沒連線時的 channel 是否兌的起來
        /// </summary>
        /// <param name="offlineChannels">上一次沒連線時的 channel 配置</param>
        /// <param name="channelValids">檢查結果</param>
        public virtual void CheckChannelConfig(List<ChannelInfo> offlineChannels, List<bool> channelValids)
        {
            // The default marks every existing entry valid and ignores offlineChannels. The list
            // is never grown, so the caller must size channelValids first.
            for (int i = 0; i < channelValids.Count; i++)
            {
                channelValids[i] = true;
            }
        }

        /// <summary>
        /// 取得測試頻道資訊
        /// </summary>
        /// <param name="channels">測試的資訊</param>
        public virtual void UpdateChannelInfo(List<ChannelInfo> channels)
        {
            // Replaces the reference with no copy. A null argument overwrites the current list.
            this._channels = channels;
        }

        /// <summary>
        /// 寫資料到裝置
        /// </summary>
        /// <param name="comm">通訊類別實例</param>
        /// <param name="dataDict">存放資料的Collection</param>
        /// <returns>寫入的資料個數</returns>
        public virtual int WriteData(IComm comm, Dictionary<int, double> dataDict)
        {
            // The default writes nothing and reports 0 items, the same value DeviceBase returns
            // when a driver throws.
            return 0;
        }

        /// <summary>
        /// 是否允許傳送設定檔 
        /// </summary>
        /// <returns>是否允許傳送設定檔</returns>
        public virtual bool IsConfigRecipeEnabled()
        {
            // By default recipes are disabled, and the read and set methods below both report
            // failure.
            return false;
        }

        /// <summary>
        /// 讀取裝置設定檔
        /// </summary>
        /// <param name="comm">通訊類別實例</param>
        /// <param name="recipe">設定檔</param>
        /// <returns>讀取裝置設定檔是否成功</returns>
        public virtual bool ReadConfigRecipe(IComm comm, out byte[] recipe)
        {
            // The out recipe is null whenever false is returned here.
            recipe = null;
            return false;
        }

        /// <summary>
        /// 重設設定檔
        /// </summary>
        /// <param name="comm">通訊類別實例</param>
        /// <param name="recipe">設定檔</param>
        /// <returns>重設設定檔是否成功</returns>
        public virtual bool SetConfigRecipe(IComm comm, byte[] recipe)
        {
            return false;
        }

        /// <summary>
        /// 對裝置下指令
        /// </summary>
        /// <param name="comm">通訊類別實例</param>
        /// <param name="command">指令</param>
        /// <param name="recvMessage">訊息</param>
        /// <returns>訊息是否能被接收</returns>
        public virtual bool ExecuteOnDevice(IComm comm, string command, out string recvMessage)
        {
            // recvMessage is an empty string, never null, even on failure.
            recvMessage = "";
            return false;
        }

        /// <summary>
        /// By default searching is not supported. SearchDevices reports false and
        /// GetSearchedDevices returns a new empty list on every call.
        /// </summary>
        public virtual bool CanSearchDevice()
        {
            return false;
        }

        public virtual bool SearchDevices()
        {
            return false;
        }

        public virtual List<DeviceBasicInfo> GetSearchedDevices()
        {
            return new List<DeviceBasicInfo>();
        }
    }
}
