/*
 * Declares the channel kind and the result structs that DataStatistics fills, and the IFormula
 * pass/fail checks with their implementations. Each formula keeps its numbers in paramList. It
 * shows them in FormulaExpression only when CheckParamValid passes and tests a value in
 * CheckResult. Copy returns a new object of the same type with its own list of the same values. No
 * CheckResult calls CheckParamValid. With too few parameters, indexing throws
 * ArgumentOutOfRangeException, and First() on an empty list throws InvalidOperationException.
 */
using System;
using System.Collections.Generic;
using System.Linq;


namespace MelviRix.Test.Logic
{
    /// <summary>
    /// CreateStatisticInfo picks BenchTerminal when a setting channel has a terminal, and
    /// DeviceChannel otherwise.
    /// </summary>
    public enum ChannelKind
    {
        BenchTerminal,//试验台端子排；
        DeviceChannel,//测量设备通道；
    }
    /// <summary>
    /// The value GetMatchedChs returns: group-local indexes split into normal and ambient, plus
    /// their total.
    /// </summary>
    public  struct StatisticChIndex
    {
        public int groupChlNum;
        public int[] chIndexs;
        public int[] ambientChIndexs;
    }
    
    public interface IFormula
    {
        //对结果的描述；例如:1<a<5;a,b,c...are from Setting.ParamList
        string FormulaExpression { get; }
        
         /// <summary>
         /// The meaning and the needed count of the values depend on the implementation.
         /// </summary>
         List<double> paramList { get; set; }
        
        //将测量的结果和参数带入中下列公式进行描述检查(Measured Test Value)；
        bool CheckResult(double measuredValue);
        bool CheckParamValid();
       IFormula Copy();
    }
    /// <summary>
    /// Both result types are structs, so a copy still shares its arrays with the original.
    /// </summary>
    public struct StatisticResult
    {
        public string TestName;
        public StatisticGroup[] statisticGroups;
    }
    public struct StatisticGroup
    {
        public string groupName;
        /// <summary>
        /// These are indexes within the group, not the provider's flat channel numbers.
        /// </summary>
        public int[] ambientTemperChIndexs;
        public StatisticChannel[] statisticChannels;
    }

    /// <summary>
    /// Holds a centre value and a tolerance: paramList [10, 0.5] shows as "10±0.5".
    /// </summary>
    public class FormulaCalcuRange : IFormula
    {
        public FormulaCalcuRange()
        {
            paramList = new List<double>();
        }

        public string FormulaExpression
        {
            get
            {
                if (CheckParamValid())
                {
                    object[] objs = (from p in paramList select p.ToString()).ToArray();
                    // The object array fills the format placeholders in order; the numbers are
                    // printed in the current culture, and values past those used are ignored.
                    return string.Format("{0}±{1}", objs);
                }
                else
                    return string.Empty;
            }
        }

        public List<double> paramList { get; set; }

        public bool CheckResult(double measuredValue)
        {
            // Math.Max and Math.Min let a negative tolerance work too: [10, -0.5] still accepts
            // 9.5 to 10.5, both ends included.
            double min = paramList[0] - paramList[1];
            double max = paramList[0] + paramList[1];

            return measuredValue <= Math.Max(min, max) && measuredValue >= Math.Min(min, max);
        }

        public bool CheckParamValid()
        {
            return paramList.Count >= 2;
        }

        public IFormula Copy()
        {
            FormulaCalcuRange formula = new FormulaCalcuRange();

            double[] temp = new double[paramList.Count];
            // Copying into a new array gives the copy its own list, so editing one formula's
            // parameters does not change the other.
            this.paramList.CopyTo(temp);
            formula.paramList = temp.ToList();

            return formula;
        }
    }

    /// <summary>
    /// Holds a base value, a factor and a percent tolerance: [100, 1, 5] shows as "100×（1±5%）".
    /// </summary>
    public class FormulaCalcuRate : IFormula
    {
        public FormulaCalcuRate()
        {
            paramList = new List<double>();
        }

        public string FormulaExpression
        {
            get
            {
                if (CheckParamValid())
                {
                    object[] objs = (from p in paramList select p.ToString()).ToArray();
                    return string.Format("{0}×（{1}±{2}%）", objs);
                }
                else
                    return string.Empty;
            }
        }

        public List<double> paramList { get; set; }

        public bool CheckResult(double measuredValue)
        {
            // Only the tolerance is divided by 100: [100, 1, 5] gives 100 × 0.95 = 95 and 100 ×
            // 1.05 = 105, and 95 to 105 passes, ends included.
            double min = paramList[0] * (paramList[1] - paramList[2] / 100);
            double max = paramList[0] * (paramList[1] + paramList[2] / 100);

            return measuredValue <= Math.Max(min, max) && measuredValue >= Math.Min(min, max);
        }

        public bool CheckParamValid()
        {
            return paramList.Count >= 3;
        }

        public IFormula Copy()
        {
            FormulaCalcuRate formula = new FormulaCalcuRate();

            double[] temp = new double[paramList.Count];
            this.paramList.CopyTo(temp);
            formula.paramList = temp.ToList();

            return formula;
        }
    }

    public class FormulaGeq : IFormula
    {
        public FormulaGeq()
        {
            paramList = new List<double>();
        }

        public string FormulaExpression
        {
            get
            {
                if (CheckParamValid())
                {
                    object[] objs = (from p in paramList select p.ToString()).ToArray();
                    return string.Format("≥{0}", objs);
                }
                else
                    return string.Empty;
            }
        }

        public List<double> paramList { get; set; }

        public bool CheckResult(double measuredValue)
        {
            // A value passes when it is greater than or equal to the first parameter; NaN fails
            // both comparisons.
            return (measuredValue > paramList.First()) || (measuredValue == paramList.First());
        }

        public bool CheckParamValid()
        {
            return paramList.Count >= 1;
        }

        public IFormula Copy()
        {
            FormulaGeq formula = new FormulaGeq();

            double[] temp = new double[paramList.Count];
            this.paramList.CopyTo(temp);
            formula.paramList = temp.ToList();

            return formula;
        }
    }

    public class FormulaGreaterThan : IFormula
    {
        public FormulaGreaterThan()
        {
            paramList = new List<double>();
        }

        public string FormulaExpression
        {
            get
            {
                if (CheckParamValid())
                {
                    object[] objs = (from p in paramList select p.ToString()).ToArray();
                    return string.Format("＞{0}", objs);
                }
                else
                    return string.Empty;
            }
        }

        public List<double> paramList { get; set; }

        public bool CheckResult(double measuredValue)
        {
            // A value equal to the limit fails.
            return measuredValue > paramList.First();
        }

        public bool CheckParamValid()
        {
            return paramList.Count >= 1;
        }

        public IFormula Copy()
        {
            FormulaGreaterThan formula = new FormulaGreaterThan();

            double[] temp = new double[paramList.Count];
            this.paramList.CopyTo(temp);
            formula.paramList = temp.ToList();

            return formula;
        }
    }

    public class FormulaLeq : IFormula
    {
        public FormulaLeq()
        {
            paramList = new List<double>();
        }

        public string FormulaExpression
        {
            get
            {
                if (CheckParamValid())
                {
                    object[] objs = (from p in paramList select p.ToString()).ToArray();
                    return string.Format("≤{0}", objs);
                }
                else
                    return string.Empty;
            }
        }

        public List<double> paramList { get; set; }

        public bool CheckResult(double measuredValue)
        {
            // Accepts values up to and including the first parameter.
            return measuredValue < paramList.First() || measuredValue == paramList.First();
        }

        public bool CheckParamValid()
        {
            return paramList.Count > 0;
        }

        public IFormula Copy()
        {
            FormulaLeq formula = new FormulaLeq();

            double[] temp = new double[paramList.Count];
            this.paramList.CopyTo(temp);
            formula.paramList = temp.ToList();

            return formula;
        }
    }

    public class FormulaLessThan : IFormula
    {
        public FormulaLessThan()
        {
            paramList = new List<double>();
        }

        public string FormulaExpression
        {
            get
            {
                if (CheckParamValid())
                {
                    object[] objs = (from p in paramList select p.ToString()).ToArray();
                    return string.Format("＜{0}", objs);
                }
                else
                    return string.Empty;
            }
        }

        public List<double> paramList { get; set; }

        public bool CheckResult(double measuredValue)
        {
            // Values equal to the limit fail.
            return measuredValue < paramList.First();
        }

        public bool CheckParamValid()
        {
            return paramList.Count > 0;
        }

        public IFormula Copy()
        {
            FormulaLessThan formula = new FormulaLessThan();

            double[] temp = new double[paramList.Count];
            this.paramList.CopyTo(temp);
            formula.paramList = temp.ToList();

            return formula;
        }
    }

    public class FormulaNotGreaterThan : IFormula
    {
        public FormulaNotGreaterThan()
        {
            paramList = new List<double>();
        }

        public string FormulaExpression
        {
            get
            {
                if (CheckParamValid())
                {
                    object[] objs = (from p in paramList select p.ToString()).ToArray();
                    // Shows a different symbol, but its check is the same inclusive upper bound as
                    // FormulaLeq.
                    return string.Format("≯{0}", objs);
                }
                else
                    return string.Empty;
            }
        }

        public List<double> paramList { get; set; }

        public bool CheckResult(double measuredValue)
        {
            return measuredValue < paramList.First() || measuredValue == paramList.First();
        }

        public bool CheckParamValid()
        {
            return paramList.Count > 0;
        }

        public IFormula Copy()
        {
            FormulaNotGreaterThan formula = new FormulaNotGreaterThan();

            double[] temp = new double[paramList.Count];
            this.paramList.CopyTo(temp);
            formula.paramList = temp.ToList();

            return formula;
        }
    }

    public class FormulaNotLessThan : IFormula
    {
        public FormulaNotLessThan()
        {
            paramList = new List<double>();
        }

        public string FormulaExpression
        {
            get
            {
                if (CheckParamValid())
                {
                    object[] objs = (from p in paramList select p.ToString()).ToArray();
                    return string.Format("≮{0}", objs);
                }
                else
                    return string.Empty;
            }
        }

        public List<double> paramList { get; set; }

        public bool CheckResult(double measuredValue)
        {
            // The same inclusive lower bound as FormulaGeq.
            return (measuredValue > paramList.First()) || (measuredValue == paramList.First());
        }

        public bool CheckParamValid()
        {
            return paramList.Count > 0;
        }

        public IFormula Copy()
        {
            FormulaNotLessThan formula = new FormulaNotLessThan();

            double[] temp = new double[paramList.Count];
            this.paramList.CopyTo(temp);
            formula.paramList = temp.ToList();

            return formula;
        }
    }

    /// <summary>
    /// Holds a lower and an upper bound: [10, 20] shows as "10～20".
    /// </summary>
    public class FormulaRange : IFormula
    {
        public FormulaRange()
        {
            paramList = new List<double>();
        }

        public string FormulaExpression
        {
            get
            {
                if (CheckParamValid())
                {
                    object[] objs = (from p in paramList select p.ToString()).ToArray();
                    return string.Format("{0}～{1}", objs);
                }
                else
                    return string.Empty;
            }
        }

        public List<double> paramList { get; set; }

        public bool CheckResult(double measuredValue)
        {
            // Both bounds are inclusive, so 10 and 20 pass for [10, 20]. The order is not swapped
            // here, unlike in FormulaCalcuRange.
            return measuredValue >= paramList[0] && measuredValue <= paramList[1];
        }

        public bool CheckParamValid()
        {
            // The upper bound must be strictly greater, so [5, 5] and [20, 10] count as invalid.
            return paramList.Count >= 2 && paramList[1] > paramList[0];
        }
        public IFormula Copy()
        {
            FormulaRange formula = new FormulaRange();

            double[] temp = new double[paramList.Count];
            this.paramList.CopyTo(temp);
            formula.paramList = temp.ToList();

            return formula;
        }
    }
}
