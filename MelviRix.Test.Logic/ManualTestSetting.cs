/*
 * Keeps a list of manual test rows beside a TestSetting and carries the list in the setting's
 * ExtSetting bytes as a version int followed by plain JSON. Rows come either from stored bytes
 * through the TestSetting constructor, or from a JSON definition whose parallel arrays are matched
 * by index. GetCompleteSetting writes the list back before handing out the setting. MakeReportData
 * turns a finished run into three parallel report arrays.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using MelviRix.Test.Base;

namespace MelviRix.Test.Logic {
    public class ManualTestSetting : ITestExtendable {
        #region ------------------属性成员-------------------
        /// <summary>
        /// 测试项属性类
        /// </summary>
        public TestSetting Setting { get; set; }
        public List<ManualTestDataItem> dataSource { get; set; }
        #endregion ------------------属性成员-------------------

        public ManualTestSetting() {
            Setting = new TestSetting();
            dataSource = new List<ManualTestDataItem>();
        }

        public ManualTestSetting(TestSetting setting)
            : this() {
            Setting = setting;
            // Setting must be assigned before this call, since RestoreExtData reads its
            // ExtSetting. Without stored bytes, the empty list from this() stays.
            RestoreExtData();
        }

        public ManualTestSetting(JToken initData, byte[] ext) {
            Setting = new TestSetting();
            dataSource = new List<ManualTestDataItem>();

            // Rows are built only when both required values and descriptions exist, and the number
            // of required values sets the row count.
            if (initData["要求值"] != null && initData["描述"] != null) {
                JToken[] reqValues = initData["要求值"].ToArray();
                JToken[] descriptions = initData["描述"].ToArray();
                JToken[] settingValues = initData["设定值"] != null ? initData["设定值"].ToArray() : new JToken[0];

                for (int i = 0; i < reqValues.Count(); i++) {
                    // Shorter description or set-value arrays are tolerated. For example, 3
                    // required values, 2 descriptions and 1 set value give row 3 an empty
                    // description and give rows 2 and 3 a null measured value.
                    ManualTestDataItem data = new ManualTestDataItem() {
                        TestStandardValue = (string)reqValues[i],
                        TestMeasuredValue = i < settingValues.Count() ? (string)settingValues[i] : null,
                        TestResult = ""
                    };
                    data.TestDescription = i < descriptions.Count() ? descriptions[i].ToString() : string.Empty;
                    dataSource.Add(data);
                }
            }
        }

        public TestSetting GetCompleteSetting() {
            // Storing first makes ExtSetting match the current rows, so edits made to dataSource
            // are not lost.
            StoreExtData();
            return Setting;
        }

        public virtual void StoreExtData() {
            MemoryStream ms = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(ms);

            writer.Write(0);

            // No type names are written here, and RestoreExtData reads this with a default
            // serializer, so both sides must stay plain JSON.
            writer.Write(JsonConvert.SerializeObject(dataSource));

            ms.Close();
            Setting.ExtSetting = ms.ToArray();
        }

        public virtual void RestoreExtData() {
            if (Setting.ExtSetting != null) {
                MemoryStream ms = new MemoryStream(Setting.ExtSetting);
                BinaryReader reader = new BinaryReader(ms);

                int version = reader.ReadInt32();

                if (version == 0) {
                    dataSource = DeserializeParam(reader.ReadString());
                }

                reader.Close();
                ms.Close();
            }
        }

        public void ResetStatusInfo() {
            Setting.Status = TestRunStatus.CREATED;
            Setting.Confirmor = "";
            Setting.CreateTime = DateTime.Now;
            Setting.UpdateTime = DateTime.Now;
            Setting.StartTime = DateTime.MinValue;
            Setting.EndTime = DateTime.MinValue;
            Setting.Ext02 = "";
            Setting.Ext03 = "";
        }

        public virtual bool MakeReportData(string dataFolder, JToken obj, SystemData sysData) {
            bool ret = false;

            // Nothing is written unless the status counts as finished, and the false result tells
            // the caller so.
            if (TestRunnerStatusHelper.IsTestFinished(Setting.Status)) {
                //提取结果数据表
                List<ManualTestDataItem> resultList = dataSource;

                if (resultList != null) {
                    JArray sets = new JArray();
                    JArray sources = new JArray();
                    JArray results = new JArray();

                    for (int i = 0; i < resultList.Count; i++) {
                        // Each required entry joins description and standard value, so "Voltage"
                        // and "5V" become "Voltage:5V". The three arrays share indexes row by row.
                        sets.Add(resultList[i].TestDescription + ":" + resultList[i].TestStandardValue);
                        sources.Add(resultList[i].TestMeasuredValue);
                        results.Add(resultList[i].TestResult);
                    }

                    obj["要求值"] = sets;
                    obj["实测值"] = sources;
                    obj["结论"] = results;
                }

                // Returns true once finished, even when the list is null and no arrays were added.
                ret = true;
            }

            return ret;
        }

        protected List<ManualTestDataItem> DeserializeParam(string jsonStr) {
            JsonSerializer serializer = new JsonSerializer();

            StringReader sr = new StringReader(jsonStr);
            return serializer.Deserialize(new JsonTextReader(sr), typeof(List<ManualTestDataItem>)) as List<ManualTestDataItem>;
        }
    }
}
