/*
 * Wraps routines from the native LibPQAnalyzer.dll. Each wrapper copies List<double> samples into
 * arrays and fills a DATA_ATTR_C with a sample rate derived from the interval and the search
 * limits. It then calls the native function and maps the result back into lists or out values,
 * treating a native return code of 0 as success. InitFlick, GetPinst, GetPst, ExitFlick and
 * harmonic_Init are public externs with no managed wrapper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace MelviRix.Test.Script
{
    /// <summary>
    /// Passed by reference to native calls, so the field order and types must match what the
    /// library expects; a C# struct is laid out sequentially by default.
    /// </summary>
    public struct DATA_ATTR_C
    {
        public uint samp_rate;              // 采样率
        public uint fd_frq_max;             // 最大搜索频率（用于过零点计算）
        public double fd_dev_lmt;           // 允许偏差限值（用于过零点计算）
        public double harmonic_cal_width;   // 计算FFT频率步长（用于谐波计算）
    }

    public class PQAnalyzer
    {
        /// <summary>
        /// Fills cyclePos with at most nMaxCyclePos entries and reports how many were written
        /// through nCyclePos, which is how CalcZeroList reads it.
        /// </summary>
        [DllImport("LibPQAnalyzer.dll")]
        static extern int CalcCyclePos(ref DATA_ATTR_C pDataAttr, double[] pData, uint nDataSize, long[] cyclePos, int nMaxCyclePos, ref int nCyclePos);

        [DllImport("LibPQAnalyzer.dll")]
        static extern int CalcFundHarmonicFreq(ref DATA_ATTR_C pDataAttr, double[] pData, uint nDataSize, ref double pFdFreq, ref double pfdStddiv);

        [DllImport("LibPQAnalyzer.dll")]
        static extern int cal_power(double[] dU, double[] dI, uint dLen,
                             ref double apparentPow, ref double activePow, ref double reactivePow, ref double urms, ref double irms);

        [DllImport("LibPQAnalyzer.dll")]
        public static extern void InitFlick(int freqType); 

        [DllImport("LibPQAnalyzer.dll")]
        public static extern int GetPinst(double[] pData, uint nDataLen, ref double pPinst);

        [DllImport("LibPQAnalyzer.dll")]
        public static extern int GetPst(double[] pPinst, uint nPinstLen, ref double pPst);

        [DllImport("LibPQAnalyzer.dll")]
        public static extern void ExitFlick(); 

        [DllImport("LibPQAnalyzer.dll")]
        public static extern void harmonic_Init();

        [DllImport("LibPQAnalyzer.dll")]
        static extern int CalcHarmonic(ref DATA_ATTR_C pDataAttr, double[] pData, uint nDataSize,
                                double[] pHarmonic, ushort nRequestOrder, ref double freq);

        /// <summary>
        /// 计算数据周期的结束位置 （过零点计算）
        /// </summary>
        public static void CalcZeroList(List<double> dataList, double interval, out List<long> zeroList, int maxBaseFreq = 70, int devLimitBaseFreq = 10, double calFreqWidth = 0.1)
        {
            zeroList = new List<long>();
            // Inputs of 100 samples or fewer return an empty list without calling native code.
            if (dataList.Count > 100)
            {
                DATA_ATTR_C attr = new DATA_ATTR_C();
                // The sample rate is the rounded reciprocal of the interval; for example, an
                // interval of 0.0002 gives 5000.
                attr.samp_rate = (uint)Math.Round(1 / interval);                
                attr.fd_frq_max = (uint)maxBaseFreq;
                attr.fd_dev_lmt = devLimitBaseFreq;
                attr.harmonic_cal_width = calFreqWidth;

                // The buffer holds up to 10000 positions, the same limit passed to the native
                // call, and only the first zeroCount entries are copied out.
                long[] zeroData = new long[10000];
                int zeroCount = 0;
                CalcCyclePos(ref attr, dataList.ToArray(), (uint)dataList.Count, zeroData, 10000, ref zeroCount);
                for (int i = 0; i < zeroCount; i++)
                {
                    zeroList.Add(zeroData[i]);
                }
            }
        }

        /// <summary>
        /// 计算数据频率 （过零点计算）
        /// </summary>
        public static bool CalcFrequency(List<double> dataList, double interval, out double frequency, int maxBaseFreq = 70, int devLimitBaseFreq = 10, double calFreqWidth = 0.1)
        {
            DATA_ATTR_C attr = new DATA_ATTR_C();
            attr.samp_rate = (uint)Math.Round(1 / interval);
            attr.fd_frq_max = (uint)maxBaseFreq;
            attr.fd_dev_lmt = devLimitBaseFreq;
            attr.harmonic_cal_width = calFreqWidth;
            
            frequency = 0;
            double fd_dev = 0;
            // Returns true only when the native call returns 0; the deviation value it also
            // outputs is discarded.
            return CalcFundHarmonicFreq(ref attr, dataList.ToArray(), (uint)dataList.Count, ref frequency, ref fd_dev) == 0;
        }

        /// <summary>
        /// 计算功率（视在功率、有功功率、无功功率、有效值）
        /// </summary>        
        public static bool CalcPower(List<double> UList, List<double> IList,
            out double apparentPow, out double activePow, out double reactivePow, out double urms, out double irms)
        {
            bool ret = false;
            apparentPow = 0;
            activePow = 0;
            reactivePow = 0;
            urms = 0;
            irms = 0;
            // The voltage and current lists must be the same length and non-empty. Otherwise every
            // output stays 0 and false is returned without a native call.
            if (UList.Count == IList.Count && UList.Count > 0)
            {
                ret = cal_power(UList.ToArray(), IList.ToArray(), (uint)UList.Count, ref apparentPow, ref activePow, ref reactivePow, ref urms, ref irms) == 0;
            }
            return ret;
        }

        /// <summary>
        /// 计算谐波计算（进行FFT频谱分析）
        /// </summary>
        public static bool CalcHarmonic(List<double> dataList, double interval, int reqestOrder, out List<double> harmonicList, int maxBaseFreq = 70, int devLimitBaseFreq = 10, double calFreqWidth = 0.1)
        {
            DATA_ATTR_C attr = new DATA_ATTR_C();
            attr.samp_rate = (uint)Math.Round(1 / interval);
            attr.fd_frq_max = (uint)maxBaseFreq;
            attr.fd_dev_lmt = devLimitBaseFreq;
            attr.harmonic_cal_width = calFreqWidth;

            double freq = 0;
            // One slot per requested order is handed to native code to fill, and reqestOrder is
            // narrowed to ushort for the call.
            double [] harmArray = new double[reqestOrder];
            bool ret = CalcHarmonic(ref attr, dataList.ToArray(), (uint)dataList.Count, harmArray, (ushort)reqestOrder, ref freq) == 0;
            if (ret)
            {
                harmonicList = harmArray.ToList<double>();
                return ret;
            }
            else
            {
                // On a non-zero native result, callers get an empty list instead of a partly
                // filled array.
                harmonicList = new List<double>();
                return ret;
            }
        }



    }
}
