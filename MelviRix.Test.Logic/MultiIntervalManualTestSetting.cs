/*
 * Gives a distinct type to the multi-interval setting for manual runs; it adds no members and
 * forwards every constructor to MultiIntervalTestSetting.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using MelviRix.Test.Base;

namespace MelviRix.Test.Logic {
    public class MultiIntervalManualTestSetting : MultiIntervalTestSetting {
        public MultiIntervalManualTestSetting() {
        }

        public MultiIntervalManualTestSetting(TestSetting setting)
            : base(setting) {
        }

        public MultiIntervalManualTestSetting(JToken initData, byte[] ext)
            : base(initData, ext) {
        }
    }
}
