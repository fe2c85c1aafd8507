using System;
using MelviRix.Data.Core;
using System.Linq;


namespace MelviRix.Test.Logic
{
    /// <summary>
    /// 試験用チャネルの統計データ
    /// </summary>
    public struct StatisticChannel
    {
        #region フィールド

        /// <summary>
        /// グループ名
        /// </summary>
        public string groupName;

        /// <summary>
        /// チャネルインデックス
        /// </summary>
        public int chIndex;

        /// <summary>
        /// 小数点以下の桁数
        /// </summary>
        public int deciPos;

        /// <summary>
        /// 記録器チャネルor端子台チャネルの種別
        /// </summary>
        public ChannelKind kind;

        /// <summary>
        /// 周囲温度チャンネルフラグ
        /// </summary>
        public bool isAmbientCh;

        /// <summary>
        /// 端子台ID
        /// </summary>
        public long benchID;

        /// <summary>
        /// 該当端子名
        /// </summary>
        public string terminalName;

        /// <summary>
        /// 記録器ID
        /// </summary>
        public long devID;

        /// <summary>
        /// 記録器CH番号
        /// </summary>
        public long devChNo;

        /// <summary>
        /// 該当チャネル名
        /// </summary>
        public string name;

        /// <summary>
        /// カーソル範囲内の最大値
        /// </summary>
        public double maxTemper;

        /// <summary>
        /// カーソル範囲内の最小値
        /// </summary>
        public double minTemper;

        /// <summary>
        /// 最大温度を読み取った時間
        /// </summary>
        public DateTime maxTemperTime;

        /// <summary>
        /// 最小温度を読み取った時間
        /// </summary>
        public DateTime minTemperTime;

        /// <summary>
        /// 負荷を印加し始めたときの周囲温度
        /// </summary>
        public double[] startAmbientTempers;

        /// <summary>
        /// 最高温度を記録したときの周囲温度
        /// </summary>
        public double[] AmbientTempersOnMaxTemper;

        /// <summary>
        /// 負荷を印加して定常状態になったときの周囲温度
        /// </summary>
        public double[] endAmbientTempers;

        /// <summary>
        /// 試験を開始したときの温度
        /// </summary>
        public double startTemper;

        /// <summary>
        /// 試験を終了したときの温度
        /// </summary>
        public double endTemper;

        /// <summary>
        /// 基準温度を使用するかどうか
        /// </summary>
        public bool useBaseTemper;

        /// <summary>
        /// 基準温度
        /// </summary>
        public double baseTemper;

        /// <summary>
        /// 単位
        /// </summary>
        public string unit;

        /// <summary>
        /// 器械_上限温度
        /// </summary>
        public double UplimitTemper;

        /// <summary>
        /// 額定功率：定常状態での温度　（Steady State Temperature：稳态响应结果）
        /// </summary>
        public double[] SteadyStateTempers;

        /// <summary>
        /// 額定功率：从开始功率施加到温度达到稳定状态时刻的时间（Hour）
        /// </summary>
        public double[] SteadyStateHours;

        /// <summary>
        /// 額定功率点：温度达到稳定状态时刻
        /// </summary>
        public DateTime[] SteadyStateTimes;

        #endregion

        #region 計算結果値

        /// <summary>
        /// 温度上昇値
        /// </summary>
        public double MaxTemperRise
        {
            get
            {
                // Each value is rounded to deciPos before subtracting. With deciPos 1, a max of
                // 85.26 and an ambient average of 25.04 give 85.3 - 25.0 = 60.3. An empty ambient
                // array makes the rise NaN.
                return Round(this.maxTemper) - Round(GetAverage(AmbientTempersOnMaxTemper));
            }
        }

        /// <summary>
        /// 換算温度
        /// </summary>
        public double RegressionTemper
        {
            get
            {
                double value = double.NaN;

                if (this.useBaseTemper == true)
                {
                    // The value is NaN when the base temperature is not used.
                    value = MaxTemperRise + this.baseTemper;
                }

                return value;
            }
        }

        /// <summary>
        /// 換算温度（小数点以下四捨五入）
        /// </summary>
        public int RegressionTemper01
        {
            get
            {
                int value = int.MinValue;

                if (!double.IsNaN(this.RegressionTemper))
                {
                    // Adding 0.5 and then casting truncates toward zero. That rounds halves up
                    // only for non-negative values: 59.5 gives 60, but -2.7 gives -2. int.MinValue
                    // marks that no value exists.
                    value = (int)(this.RegressionTemper + 0.5);
                }

                return value;
            }
        }

        /// <summary>
        /// Peak To Peak温度
        /// </summary>
        public double PeakToPeakTemper
        {
            get
            {
                return Round(this.maxTemper) - Round(this.minTemper);
            }
        }

        /// <summary>
        /// 温度上昇値
        /// </summary>
        public double endTemperRise
        {
            get
            {
                // This uses the readings at cursorB for both the channel and its ambient
                // temperatures.
                return Round(this.endTemper) - Round(GetAverage(this.endAmbientTempers));
            }
        }

        /// <summary>
        /// 換算温度
        /// </summary>
        public double endRegressionTemper
        {
            get
            {
                double value = double.NaN;

                if (this.useBaseTemper == true)
                {
                    value = this.endTemperRise + this.baseTemper;
                }

                return value;
            }
        }


        /// <summary>
        /// 平均値を算出する
        /// </summary>
        /// <param name="values"></param>
        /// <returns></returns>
        private double GetAverage(double[] values)
        {
            int count = values.Length;
            double sum = 0f;
            double average = 0f;

            // An empty array yields NaN rather than throwing, and any NaN element also makes the
            // sum NaN.
            if (count == 0)
            {
                average = Double.NaN;
                return average;
            }

            sum = values.Sum();
            average = sum / count;

            return average;
        }

        /// <summary>
        /// 10進数の範囲で四捨五入する。
        /// </summary>
        /// <param name="value">丸める値</param>
        /// <returns>丸めた値</returns>
        private double Round(double value)
        {
            // Math.Round uses midpoint-to-even rounding, so 2.5 at 0 digits gives 2. deciPos
            // outside 0 to 15 throws ArgumentOutOfRangeException.
            return Math.Round(value, deciPos);
        }

        #endregion

    }
}
