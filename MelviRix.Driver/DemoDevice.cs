/*
 * Simulates a device without any I/O: Connect and Disconnect always succeed, and ReadData computes
 * one synthetic value per channel from a shared sample counter and that channel's wave type.
 * WriteData stores values by channel number, and Manual-wave channels read them back. Setup must
 * run before ReadData, because waveTypes is paired with channels by list position and chValueDict
 * only accepts channel numbers that Setup registered.
 */
using System;
using System.Collections.Generic;
using MelviRix.Data.Core;

namespace MelviRix.Driver
{
    /// <summary>
    /// 模擬測試裝置
    /// </summary>
    public class DemoDevice : DeviceCommBase
    {
        /// <summary>
        /// Starts at -1 because ReadData increments before use, so the first sample is number 0.
        /// </summary>
        protected long dataNo = -1;
        protected List<WaveType> waveTypes = new List<WaveType>();
        protected double min = 0;
        protected double max = 100;
        /// <summary>
        /// Last value written per channel number; only keys added by Setup accept writes.
        /// </summary>
        protected Dictionary<int, double> chValueDict = new Dictionary<int, double>();
        protected List<ChannelInfo> channels = new List<ChannelInfo>();

        /// <summary>
        /// 連線到裝置
        /// </summary>
        /// <param name="comm">通訊類別實例</param>
        /// <param name="reconnect">是否是重新連線</param>
        /// <param name="configRecipe">設定檔</param>
        /// <returns>連線是否成功</returns>
        public override bool Connect(IComm comm, bool reconnect, byte[] configRecipe = null)
        {
            return true;
        }

        /// <summary>
        /// 中斷連線
        /// </summary>
        /// <param name="comm">通訊類別實例</param>
        /// <returns>中斷連線是否成功</returns>
        public override bool Disconnect(IComm comm)
        {
            return true;
        }

        /// <summary>
        /// 模擬裝置不是驅動程式外掛,沒有支援的裝置型號
        /// </summary>
        public override bool GetDriverInfo(out string[] devTypes, out ushort[] portNos, out string configUrl, out int id)
        {
            devTypes = new string[0];
            portNos = new ushort[0];
            configUrl = "";
            id = 0;
            // Returning false means DriverHelper.LoadDrivers never registers this class as a
            // driver.
            return false;
        }

        /// <summary>
        /// 讀取裝置的基本資訊(每次讀取一筆,以電腦時間為時戳)
        /// </summary>
        public override bool ReadBasicInfo(IComm comm, out string serialNo, out TimeSpan interval, out bool fifoMode, out bool timeCalib)
        {
            serialNo = "DEMO";
            interval = new TimeSpan(0, 0, 1);
            fifoMode = false;
            timeCalib = false;
            return true;
        }

        /// <summary>
        /// 讀取設定為DEMO的頻道
        /// </summary>
        public override bool ReadChannelInfo(IComm comm, out List<ChannelInfo> channels)
        {
            // Hands out the list given to Setup itself, not a copy.
            channels = this.channels;
            return true;
        }

        /// <summary>
        /// 設定模式化的資料
        /// </summary>
        /// <param name="waveTypes">各頻道的波形</param>
        /// <param name="min">資料的最小值</param>
        /// <param name="max">資料的最大值</param>
        /// <param name="channels">設定為DEMO的頻道</param>
        public void Setup(List<WaveType> waveTypes, double min, double max, List<ChannelInfo> channels)
        {
            // Resets the counter so every waveform restarts at sample 0. Dictionary.Add throws if
            // channels holds the same channel number twice.
            this.dataNo = -1;
            this.waveTypes = waveTypes;
            this.min = min;
            this.max = max;
            this.channels = channels;
            this.chValueDict.Clear();
            foreach (ChannelInfo ch in channels)
            {
                this.chValueDict.Add(ch.no, 0);
            }
        }

        /// <summary>
        /// 從裝置讀取資料
        /// </summary>
        /// <param name="comm">通訊類別實例</param>
        /// <param name="dataTime">資料時間</param>
        /// <param name="dataDict">存放資料的Collection</param>
        /// <param name="configChanged">Config參數是否被改變(不需要值)</param>
        /// <param name="sessionChanged">Session參數是否被改變(不需要值)</param>
        /// <returns>讀取資料是否成功</returns>
        public override bool ReadData(IComm comm, out DateTime dataTime, out Dictionary<int, List<double>> dataDict, out bool configChanged, out bool sessionChanged)
        {
            configChanged = false;
            sessionChanged = false;
            dataTime = DateTime.Now;
            // One counter step per call, shared by all channels.
            dataNo++;
            dataDict = new Dictionary<int, List<double>>();
            for (int i = 0; i < this.channels.Count; i++)
            {
                // waveTypes[i] applies to channels[i] by position; the period passed is always
                // 100.
                double value = this.CalcData(this.waveTypes[i], this.channels[i].no, this.min, this.max, this.dataNo, 100);
                // If a channel number repeats, only its first entry produces a value.
                if (!dataDict.ContainsKey(this.channels[i].no))
                {
                    dataDict.Add(this.channels[i].no, new List<double> { value });
                }
            }

            return true;
        }

        /// <summary>
        /// 寫資料到裝置
        /// </summary>
        /// <param name="comm">通訊類別實例</param>
        /// <param name="dataDict">欲寫入的資料</param>
        /// <returns>寫入的項目個數</returns>
        public override int WriteData(IComm comm, Dictionary<int, double> dataDict)
        {
            // Unknown channel numbers are ignored, yet the count returned includes them; e.g.
            // three entries with one unknown still return 3.
            foreach (KeyValuePair<int, double> kvp in dataDict)
            {
                if (this.chValueDict.ContainsKey(kvp.Key))
                {
                    this.chValueDict[kvp.Key] = kvp.Value;
                }
            }

            return dataDict.Count;
        }

        /// <summary>
        /// 產生模式化的資料
        /// </summary>
        /// <param name="waveType">波形種類</param>
        /// <param name="chNo">頻道編號</param>
        /// <param name="min">資料最低值</param>
        /// <param name="max">資料最高值</param>
        /// <param name="dataNo">資料編號</param>
        /// <param name="period">不足一處的或是週期的bit數量</param>
        /// <returns>模式化的資料</returns>
        protected double CalcData(WaveType waveType, int chNo, double min, double max, long dataNo, int period)
        {
            // Stays 0 for wave types not handled below and for Manual channels with no stored
            // value.
            double value = 0;
            if (waveType == WaveType.Manual)
            {
                if (this.chValueDict.ContainsKey(chNo))
                {
                    value = this.chValueDict[chNo];
                }
            }
            else if (waveType == WaveType.Sin)
            {
                // The phase advances one degree per sample, plus the channel number as a radian
                // offset, and the value spans min..max; e.g. min 0, max 100, chNo 0, dataNo 90
                // gives sin(π/2) = 1 and value 100.
                value = (max - min) / 2 * (1 + Math.Sin(chNo + dataNo * Math.PI / 180)) + min;
            }
            else if (waveType == WaveType.Square)
            {
                // Uses the same sine, then maps it to three levels: above the two-thirds point it
                // gives that point, below the one-third point it gives that point, and in between
                // it gives 0. E.g. min 0, max 90: upper 60, lower 30; a sine value of 75 gives 60
                // and 45 gives 0.
                value = (max - min) / 2 * (1 + Math.Sin(chNo + dataNo * Math.PI / 180)) + min;
                double upperVal = max - ((max - min) / 3);
                double lowerVal = min + ((max - min) / 3);
                if (value > upperVal)
                {
                    value = upperVal;
                }
                else if (value < lowerVal)
                {
                    value = lowerVal;
                }
                else
                {
                    value = 0;
                }
            }
            else if (waveType == WaveType.Slope)
            {
                // A ramp from min that rises over period samples and then wraps, with each channel
                // shifted by 3 samples; e.g. min 0, max 100, period 100, chNo 2, dataNo 10 gives
                // (6 + 10) % 100 = 16, so 16.
                if (period < 0)
                {
                    period = 3600;
                }
                value = (max - min) * ((chNo * 3 + dataNo) % period) / (period) + min;
            }
            else if (waveType == WaveType.Triangle)
            {
                if (period < 0)
                {
                    period = 240;
                }
                // The position within the period rises toward max over the first half and falls in
                // the second; with max 100, min 0, period 100, both interval 25 and interval 75
                // give 50.
                long interval = (chNo * 3 + dataNo) % period;
                if (interval < (period / 2))
                {
                    value = ((2 * (max - min) * interval) / period) + min;
                }
                else
                {
                    value = ((2 * (max - min) * (period - interval)) / period) + min;
                }
            }
            else if (waveType == WaveType.Ln)
            {
                // A log curve over a 50000-sample cycle: ln(k + 1) / ln(50000) scaled into
                // min..max, so k = 0 gives min and values approach max just before the wrap.
                int upperBits = 50 * 1000;
                value = (max - min) * Math.Log((chNo * 3 + dataNo) % upperBits + 1, Math.E) / Math.Log(upperBits, Math.E) + min;
            }

            return value;
        }
    }
}
