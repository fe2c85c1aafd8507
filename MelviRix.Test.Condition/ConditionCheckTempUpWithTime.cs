/*
 * Matches once a full sample window exists, the time since data number 0 has reached RunTime, and
 * the channel checks pass.
 */
using System;

namespace MelviRix.Test.Condition
{
    public class ConditionCheckTempUpWithTime : ConditionCheckBase
    {
        protected override bool CheckSampleData(long no, DateTime time)
        {
            base.CheckSampleData(no, time);
            // Time of data number 0, derived back from the provider's origin.
            DateTime originTime = memDataProvider.OriginTime.AddSeconds(-memDataProvider.OriginNo * memDataProvider.Interval);
            var num = GetSampleDataNum();
            bool result = true;
            if (result) {
                result = (num >= spCondition.SampleDataNum) && (time - originTime >= reqTs);
            }
            if (result) {
                result = this.IsConditionMatched();
            }
            return result;
        }
    }
}
