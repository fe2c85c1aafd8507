/*
 * Matches at the first new data number whose time is at least RunTime after data number 0, without
 * reading samples or the data file.
 */
using System;
using MelviRix.Data.Core;

namespace MelviRix.Test.Condition
{
    public class ConditionCheckTimeSpecified : ConditionCheckBase
    {
        public override bool MeetCondition(IDataProvider provider, out DateTime meetTime)
        {
            DateTime originTime = provider.OriginTime.AddSeconds(-provider.OriginNo * provider.Interval);
            bool result = false;
            meetTime = DateTime.MinValue;
            DateTime time = default(DateTime);
            for (long dataNo = lastDataNo + 1; dataNo < provider.NextNo && !result; dataNo++) {
                provider.GetTime(dataNo, out time);
                if (time - originTime >= spCondition.RunTime) {
                    meetTime = time;
                    result = true;
                }
            }
            // Later calls resume after the newest number, and any newer number past RunTime
            // matches again.
            lastDataNo = provider.NextNo - 1;
            return result;
        }
    }
}
