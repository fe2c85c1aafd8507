using System;
using System.Collections.Generic;
using MelviRix.Data.Core;
using MelviRix.Data.Provider;

namespace MelviRix.Math
{
    /// <summary>
    /// Adds math channels to measured data: each data number of the measured provider becomes a
    /// record of the full provider holding the measured values followed by the math values.
    /// </summary>
    public class MathEngine
    {
        private IDataProvider measData;
        private MemDataProvider fullData;
        private MathCalculation calc;
        private bool started;

        /// <param name="unused">No behaviour depends on it; callers pass null.</param>
        /// <returns>The full provider (measured and math channels), filled by Execute.</returns>
        public IDataProvider Setup(IDataProvider meas, MathConfig config, MathCalculation calc, int capacity, object unused)
        {
            List<TagInfo> tags = new List<TagInfo>(meas.Tags);
            foreach (TagConfig tag in config.TagList)
            {
                tags.Add(tag.tagInfo);
            }
            calc.Setup(meas.Tags, config.TagList);
            this.measData = meas;
            this.calc = calc;
            fullData = new MemDataProvider(tags, meas.OriginNo, meas.OriginTime, meas.Interval, capacity, true, false);
            return fullData;
        }

        /// <summary>
        /// Execute computes only while the math is started.
        /// </summary>
        public void StartMath(bool start)
        {
            started = start;
        }

        /// <summary>
        /// Computes the data numbers added to the measured provider since the last call.
        /// </summary>
        public void Execute()
        {
            if (!started || measData == null)
            {
                return;
            }
            long no = (fullData.DataNum > 0) ? System.Math.Max(fullData.NextNo, measData.OriginNo) : measData.OriginNo;
            for (; no < measData.NextNo; no++)
            {
                byte[] meas = measData.GetScanData(no);
                double[] values = calc.Calculate(measData, no);
                byte[] record = new byte[meas.Length + values.Length * (sizeof(UInt16) + sizeof(double))];
                Buffer.BlockCopy(meas, 0, record, 0, meas.Length);
                int index = meas.Length;
                foreach (double value in values)
                {
                    UInt16 status = Double.IsNaN(value) || Double.IsInfinity(value) ? (UInt16)((int)DataStatus.Invalid << 8) : (UInt16)0;
                    BitConverter.GetBytes(status).CopyTo(record, index);
                    BitConverter.GetBytes(value).CopyTo(record, index + sizeof(UInt16));
                    index += sizeof(UInt16) + sizeof(double);
                }
                fullData.AppendData(no, record);
            }
        }
    }
}
