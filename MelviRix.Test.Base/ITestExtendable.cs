using System.Collections.Generic;
using MelviRix.Data.Core;
using Newtonsoft.Json.Linq;

namespace MelviRix.Test.Base
{
    /// <summary>
    /// A kind of test (MelviRix.Test.Logic) that keeps its own data in TestSetting.ExtSetting.
    /// </summary>
    public interface ITestExtendable
    {
        TestSetting Setting { get; set; }

        TestSetting GetCompleteSetting();

        void StoreExtData();

        void RestoreExtData();

        void ResetStatusInfo();

        bool MakeReportData(string dataFolder, JToken obj, SystemData sysData);
    }

    /// <summary>
    /// Names the reports show for ids: the parent folder, users, intervals (ms), benches, devices.
    /// </summary>
    public class SystemData
    {
        public string parentName;
        public List<NameValueItem> userList;
        public List<NameValueItem> intervalList;
        public List<NameValueItem> benchList;
        public List<NameValueItem> deviceList;
    }
}
