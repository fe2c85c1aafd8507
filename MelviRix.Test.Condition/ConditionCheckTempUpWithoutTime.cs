/*
 * Matches once a full sample window exists and the channel checks pass, with no elapsed-time
 * requirement; the sample spacing grows with the recorded length.
 */
using System;

namespace MelviRix.Test.Condition
{
    public class ConditionCheckTempUpWithoutTime : ConditionCheckBase
    {
        protected override bool CheckSampleData(long no, DateTime time)
        {
            base.CheckSampleData(no, time);
            var num = GetSampleDataNum();
            bool result = true;
            if (result) {
                result = (num >= spCondition.SampleDataNum);
            }
            if (result) {
                result = this.IsConditionMatched();
            }
            return result;
        }

        /// <summary>
        /// The spacing is SampleTimePercent of the time from data number 0 to the newest number,
        /// but at least SampleDataInterval. Example: NextNo 1001, Interval 60 and 20 percent give
        /// 12000 s, a step of 200.
        /// </summary>
        protected override int GetSampleDataNumInterval()
        {
            var num = 0d;
            var seconds = (memDataProvider.NextNo - 1)*memDataProvider.Interval;
            var valTemp = seconds * spCondition.SampleTimePercent * (1.0)/100;
            
            if (valTemp >= spCondition.SampleDataInterval) {
                num = seconds * spCondition.SampleTimePercent * (1.0)/100;
            }
            else {
                num = spCondition.SampleDataInterval;
            }

            return (int)(num / memDataProvider.Interval);
        }
    }
}
