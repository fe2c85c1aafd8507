/*
 * Static helpers compute the maximum, minimum, average, latest value and per-cycle peaks over
 * lists of double samples. List overloads work either on the last N samples or on an inclusive
 * index window. CheckListIndex normalises each window before LINQ Skip/Take slices it. The params
 * overloads skip NaN entries instead. An empty list yields NaN rather than throwing.
 * CalcPeriodPeak combines these steps: it slices the data, asks PQAnalyzer for cycle positions,
 * then runs CalcPeak on each span between every second position.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MelviRix.Test.Script
{
    public class Calculator
    {
        /// <summary>
        /// 获取数据区段(指定索引位置开始-指定索引结束位置)
        /// </summary>
        public static List<double> ExtractDataList(List<double> values, int startIndex, int endIndex)
        {            
            // Negative indices default to the list's own bounds, and both indices are then clamped
            // into 0..Count-1 before slicing.
            CheckListIndex(values, ref startIndex, ref endIndex);

            // Both indices are inclusive, so the count is end - start + 1; for example, start 2
            // and end 5 take 4 samples (indices 2 to 5).
            return values.Skip<double>(startIndex).Take<double>((endIndex - startIndex) + 1).ToList<double>();
        }

        /// <summary>
        /// 判断数值是否在指定范围内
        /// </summary>
        public static bool IsValueInRange(double value, double spanLower, double spanUpper)
        {
            return value >= spanLower && value <= spanUpper;
        }

        /// <summary>
        /// 判断数值是否满足相对误差范围
        /// </summary>
        public static bool IsValueCloseTo(double value, double stdValue, double tolerance)
        {
            // The tolerance is relative to stdValue: stdValue 100 with tolerance 0.05 accepts 95
            // through 105, with both bounds included by IsValueInRange.
            return IsValueInRange(value, stdValue * (1-tolerance), stdValue * (1+tolerance));            
        }

        #region 最大值、最小值、平均值计算
        /// <summary>
        /// 最大值计算
        /// </summary>
        public static double CalcMax(List<double> values, int lastDataNum = -1)
        {
            // An empty list gives NaN, and a lastDataNum of zero or less means the whole list is
            // used.
            double max = double.NaN;
            if (values.Count > 0)
            {
                if (lastDataNum > 0)
                {
                    // Asking for at least as many samples as exist falls back to the full list.
                    if (lastDataNum >= values.Count)
                    {
                        max = values.Max();
                    }
                    else
                    {
                        // Skipping Count - lastDataNum leaves only the newest samples: with 10
                        // values and lastDataNum 3 it skips 7 and keeps indices 7, 8 and 9.
                        max = values.Skip<double>(values.Count - lastDataNum).ToList<double>().Max();
                    }
                }
                else
                {
                    max = values.Max();
                }
            }
            return max;
        }

        public static double CalcMax(List<double> values, int startIndex, int endIndex)
        {
            double max = double.NaN;
            if (values.Count > 0)
            {
                // Uses the same inclusive window as ExtractDataList, normalised first so that
                // negative indices mean "from the first" or "to the last" sample.
                CheckListIndex(values, ref startIndex, ref endIndex);
                max = values.Skip<double>(startIndex).Take<double>((endIndex - startIndex) + 1).ToList<double>().Max();
            }
            return max;
        }

        public static double CalcMax(params double[] values)
        {
            // MinValue marks that nothing has been found yet, and NaN entries are skipped. If no
            // entry replaces the marker, for example with no arguments or only NaN, the method
            // returns NaN.
            double max = double.MinValue;
            foreach (double v in values)
            {
                if (!double.IsNaN(v) && v > max)
                    max = v;
            }
            return max == double.MinValue ? double.NaN : max;
        }

        /// <summary>
        /// 最小值计算
        /// </summary>
        public static double CalcMin(List<double> values, int lastDataNum = -1)
        {
            // Mirrors CalcMax: NaN for an empty list, and only the last lastDataNum samples when
            // that count is positive and smaller than Count.
            double min = double.NaN;
            if (values.Count > 0)
            {
                if (lastDataNum > 0)
                {
                    if (lastDataNum >= values.Count)
                    {
                        min = values.Min();
                    }
                    else
                    {
                        min = values.Skip<double>(values.Count - lastDataNum).ToList<double>().Min();
                    }
                }
                else
                {
                    min = values.Min();
                }
            }
            return min;
        }

        public static double CalcMin(List<double> values, int startIndex, int endIndex)
        {
            double min = double.NaN;
            if (values.Count > 0)
            {
                CheckListIndex(values, ref startIndex, ref endIndex);
                min = values.Skip<double>(startIndex).Take<double>((endIndex - startIndex) + 1).ToList<double>().Min();
            }
            return min;
        }

        public static double CalcMin(params double[] values)
        {
            // MaxValue is the marker here; NaN entries are skipped, and NaN is returned when no
            // entry replaced the marker.
            double min = double.MaxValue;
            foreach (double v in values)
            {
                if (!double.IsNaN(v) && v < min)
                    min = v;
            }
            return min == double.MaxValue ? double.NaN : min;
        }

        /// <summary>
        /// 平均值计算
        /// </summary>
        public static double CalcAverage(List<double> values, int lastDataNum = -1)
        {
            // Uses the same sample selection as CalcMax, and the mean covers only the selected
            // samples.
            double avg = double.NaN;
            if (values.Count > 0)
            {
                if (lastDataNum > 0)
                {
                    if (lastDataNum >= values.Count)
                    {
                        avg = values.Average();
                    }
                    else
                    {
                        avg = values.Skip<double>(values.Count - lastDataNum).ToList<double>().Average();
                    }
                }
                else
                {
                    avg = values.Average();
                }
            }
            return avg;
        }

        public static double CalcAverage(List<double> values, int startIndex, int endIndex)
        {
            double avg = double.NaN;
            if (values.Count > 0)
            {
                CheckListIndex(values, ref startIndex, ref endIndex);
                avg = values.Skip<double>(startIndex).Take<double>((endIndex - startIndex) + 1).ToList<double>().Average();
            }
            return avg;
        }

        public static double CalcAverage(params double[] values)
        {            
            double avg = double.NaN;           
            double sum = 0;
            int n = 0;
            // NaN samples are left out of both the sum and the count, so (1, NaN, 3) averages to
            // 2; with no non-NaN input, n stays 0 and NaN is returned.
            foreach(double v in values)
            {
                if (!double.IsNaN(v))
                {
                    sum += v;
                    n++;
                }
            }
            
            if (n > 0)
                avg = sum / n;
            
            return avg;
        }

        /// <summary>
        /// 瞬时值计算
        /// </summary>
        public static double CalcInstant(List<double> values)
        {
            double val = double.NaN;
            if (values.Count > 0)
            {
                // The newest sample counts as the instantaneous value.
                val = values[(values.Count - 1)];
            }
            return val;
        }

        /// <summary>
        /// 一段周期内的峰值极值计算
        /// </summary>
        public static void CalcPeriodPeak(List<double> dataList, double interval, out List<double> upperList, out List<int> upperIndexList, out List<double> lowerList, out List<int> lowerIndexList, int startIndex = -1, int endIndex = -1, int maxBaseFreq = 70, int devLimitBaseFreq = 10, double calFreqWidth = 0.1)
        {
            upperList = new List<double>();
            lowerList = new List<double>();
            upperIndexList = new List<int>();
            lowerIndexList = new List<int>();
            List<long> zeroList = new List<long>(); ;
            
            // Cycle detection and all returned indices refer to this extracted segment. When
            // startIndex is positive, the indices are offsets into the segment, not into dataList.
            List<double> myDataList = ExtractDataList(dataList, startIndex, endIndex);
            PQAnalyzer.CalcZeroList(myDataList, interval, out zeroList, maxBaseFreq, devLimitBaseFreq, calFreqWidth);
            // Fewer than three positions produce no windows, and CalcZeroList returns an empty
            // list for 100 samples or fewer.
            if (zeroList.Count > 0)
            {
                // Each window runs from position i to position i+2 and the loop advances by two,
                // so neighbouring windows share a boundary sample. For example, positions
                // 0,10,20,30,40 give windows 0-20 and 20-40.
                for (int i = 0; i < (zeroList.Count - 2); i += 2)
                {
                    int beginPos = (int)zeroList[i];
                    int endPos = (int)zeroList[i + 2];
                    double upper;
                    int upperIndex;
                    double lower;
                    int lowerIndex;

                    CalcPeak(ExtractDataList(myDataList, beginPos, endPos), out upper, out upperIndex, out lower, out lowerIndex);

                    upperList.Add(upper);
                    // CalcPeak reports indices within its window, so beginPos is added back to
                    // place them in the segment.
                    upperIndexList.Add(upperIndex + beginPos); 

                    lowerList.Add(lower);
                    lowerIndexList.Add(lowerIndex + beginPos); 
                }
            }
        }

        /// <summary>
        /// 校验数据索引值
        /// </summary>
        private static void CheckListIndex(List<double> values, ref int startIndex, ref int endIndex)
        {            
            // Negative values are first resolved to defaults (start 0, end the last index), then
            // both are clamped to 0..Count-1. With 10 values, (-1, -1) becomes (0, 9) and (3, 50)
            // becomes (3, 9).
            if (startIndex < 0)
            {
                startIndex = 0;
            }
            if (endIndex < 0)
            {
                endIndex = values.Count - 1;
            }
            if (startIndex < 0)
            {
                startIndex = 0;
            }
            if (startIndex > values.Count - 1)
            {
                startIndex = values.Count - 1;
            }
            if (endIndex < 0)
            {
                endIndex = 0;
            }
            if (endIndex > values.Count - 1)
            {
                endIndex = values.Count - 1;
            }
        }

        /// <summary>
        /// 计算一段正弦数据的峰值
        /// </summary>    
        private static void CalcPeak(List<double> values, out double upper, out int upperIndex, out double lower, out int lowerIndex)
        {
            // Starting from the opposite extremes lets the first sample set both peaks. The strict
            // comparisons keep the first index of a repeated maximum or minimum, and an empty list
            // leaves both indices at -1.
            upper = double.MinValue;
            lower = double.MaxValue;
            upperIndex = -1;
            lowerIndex = -1;
            for (int i = 0; i < values.Count; i++)
            {
                if (upper < values[i])
                {
                    upper = values[i];
                    upperIndex = i;
                }
                if (lower > values[i])
                {
                    lower = values[i];
                    lowerIndex = i;
                }
            }            
        }

        #endregion
    }
}
