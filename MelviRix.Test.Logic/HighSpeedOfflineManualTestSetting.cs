/*
 * Gives a distinct type to a trend-wave statistic setting: it adds no members, and each
 * constructor passes its arguments straight to TrendWaveStatisticTestSetting.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using MelviRix.Test.Base;

namespace MelviRix.Test.Logic {
    public class HighSpeedOfflineManualTestSetting : TrendWaveStatisticTestSetting {
        public HighSpeedOfflineManualTestSetting() {
        }

        public HighSpeedOfflineManualTestSetting(TestSetting setting)
            : base(setting) {
        }

        public HighSpeedOfflineManualTestSetting(JToken initData, byte[] ext)
            : base(initData, ext) {
        }
    }
}
