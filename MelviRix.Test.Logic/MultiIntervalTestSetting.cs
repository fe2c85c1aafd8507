/*
 * Names a multi-interval setting that adds no members; its three constructors pass their arguments
 * to TrendWaveStatisticTestSetting unchanged.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using MelviRix.Test.Base;

namespace MelviRix.Test.Logic {
    public class MultiIntervalTestSetting : TrendWaveStatisticTestSetting {
        public MultiIntervalTestSetting() {
        }

        public MultiIntervalTestSetting(TestSetting setting)
            : base(setting) {
        }

        public MultiIntervalTestSetting(JToken initData, byte[] ext)
            : base(initData, ext) {
        }
    }
}
