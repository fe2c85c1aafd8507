using System;
using System.Collections.Generic;
using System.Data;
using MelviRix.Data.Core;
using MelviRix.Log;

namespace MelviRix.Math
{
    /// <summary>
    /// Computes the math channels of one data number with System.Data column expressions: one row
    /// whose columns are named by tag index, the math columns holding the expressions.
    /// </summary>
    public class MathCalculation
    {
        /// <summary>Type code of a double value.</summary>
        internal const int DoubleType = 1032;

        private bool calcAbnormalData;
        private DataTable table;
        private DataRow row;
        private int measTagNum;

        /// <param name="calcAbnormalData">true: inputs that are not Normal are computed with their values; false: they make the result Invalid.</param>
        public MathCalculation(bool calcAbnormalData)
        {
            this.calcAbnormalData = calcAbnormalData;
        }

        internal void Setup(List<TagInfo> measTags, List<TagConfig> mathTags)
        {
            table = new DataTable();
            measTagNum = measTags.Count;
            foreach (TagInfo tag in measTags)
            {
                table.Columns.Add(tag.index.ToString(), typeof(double));
            }
            foreach (TagConfig tag in mathTags)
            {
                DataColumn column = table.Columns.Add(tag.tagInfo.index.ToString(), typeof(double));
                try
                {
                    column.Expression = tag.expression;
                }
                catch (Exception e)
                {
                    // a wrong expression leaves its channel Invalid
                    LogWriter.Instance.WriteToLog(EventLogEntryType.Warning, string.Format("Math expression [{0}] of tag {1}: {2}", tag.expression, tag.tagInfo.index, e.Message));
                }
            }
            row = table.NewRow();
            table.Rows.Add(row);
        }

        /// <summary>
        /// Values of the math channels at dataNo; NaN where the result is Invalid.
        /// </summary>
        internal double[] Calculate(IDataProvider meas, long dataNo)
        {
            for (int i = 0; i < measTagNum; i++)
            {
                double value;
                UInt16 status;
                bool held = meas.GetData(i, dataNo, out value, out status);
                row[i] = (held && (calcAbnormalData || (DataStatus)(status >> 8) == DataStatus.Normal)) ? (object)value : DBNull.Value;
            }
            double[] results = new double[table.Columns.Count - measTagNum];
            for (int i = 0; i < results.Length; i++)
            {
                object result = DBNull.Value;
                try
                {
                    result = row[measTagNum + i];
                }
                catch (Exception)
                {
                    // e.g. a conversion the expression cannot make
                }
                results[i] = (result is double) ? (double)result : Double.NaN;
            }
            return results;
        }
    }
}
