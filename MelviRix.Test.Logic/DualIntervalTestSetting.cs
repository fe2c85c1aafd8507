/*
 * Adds a double setting, DualInterval, to the inherited trend statistic setting and keeps it in
 * the setting's ExtSetting bytes. StoreExtData writes a version int, DualInterval, HasFormula and
 * the two inherited lists as JSON with type names. RestoreExtData must read these back in exactly
 * that order. ResetStatusInfo returns the setting and its metric items to a freshly created state.
 */
using System;
using System.Linq;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using MelviRix.Test.Base;

namespace MelviRix.Test.Logic {
    public class DualIntervalTestSetting : TrendStatisticTestSetting {
        /// <summary>
        /// Defaults to 1.0, because the long literal 1L converts to double.
        /// </summary>
        public double DualInterval {
            get;
            set;
        } = 1L;

        public DualIntervalTestSetting() {
        }
        public DualIntervalTestSetting(TestSetting setting)
            : base(setting) {
        }

        public DualIntervalTestSetting(JToken initData, byte[] ext)
            : base(initData, ext) {
        }

        public override void StoreExtData() {
            MemoryStream ms = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(ms);

            var conSetting = new JsonSerializerSettings();
            conSetting.TypeNameHandling = TypeNameHandling.All;

            // Version marker 0. RestoreExtData reads the fields only when it finds 0, so a new
            // layout needs a new number here and a matching branch there.
            writer.Write(0);
            writer.Write(DualInterval);
            writer.Write(HasFormula);
            // TypeNameHandling.All embeds "$type" names. SerializerHelper.DeserializeParamList
            // relies on them and checks them against its allowed types.
            writer.Write(JsonConvert.SerializeObject(dataSource, conSetting));
            writer.Write(JsonConvert.SerializeObject(paramSource, conSetting));

            ms.Close();
            Setting.ExtSetting = ms.ToArray();
        }

        public override void RestoreExtData() {
            if (Setting.ExtSetting != null) {
                MemoryStream ms = new MemoryStream(Setting.ExtSetting);
                BinaryReader reader = new BinaryReader(ms);

                int version = reader.ReadInt32();

                // Any other version leaves all four values as they were.
                if (version == 0) {
                    DualInterval = reader.ReadDouble();
                    HasFormula = reader.ReadBoolean();
                    dataSource = SerializerHelper.DeserializeParamList<TestMetricItem>(reader.ReadString());
                    paramSource = SerializerHelper.DeserializeParamList<TestParamItem>(reader.ReadString());
                }

                reader.Close();
                ms.Close();
            }
        }

        public override void ResetStatusInfo() {
            Setting.Status = TestRunStatus.CREATED;
            Setting.Confirmor = "";
            Setting.CreateTime = DateTime.Now;
            Setting.UpdateTime = DateTime.Now;
            Setting.StartTime = DateTime.MinValue;
            Setting.EndTime = DateTime.MinValue;
            // Ext01, Ext04 and Ext05 are kept, and only these two notes are cleared.
            Setting.Ext02 = "";
            Setting.Ext03 = "";

            // Each metric item loses its measured value and result and is enabled again, so no
            // item stays disabled from the earlier run.
            foreach (TestMetricItem item in dataSource) {
                item.MeasureValue = string.Empty;
                item.IsEnabled = true;
                item.TestResult = "";
            }
        }
    }
}
