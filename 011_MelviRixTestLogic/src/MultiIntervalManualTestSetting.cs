using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using MelviRix.Test.Base;
using MelviRix.Log;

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
