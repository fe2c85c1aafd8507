/*
 * Holds a statistic project's TestSetting, a sample level and a list of named parameters. It keeps
 * the level and list in ExtSetting as a version int, the level and type-named JSON. MakeReportData
 * adds one JSON object to the caller's token, keyed by a shortened project name. That object holds
 * the setting's descriptive fields and three parallel parameter arrays.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.IO;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using MelviRix.Test.Base;


namespace MelviRix.Test.Logic {
    public class StatisticProjectSetting : ITestExtendable {
		#region ------------------属性成员-------------------
		/// <summary>
		/// 测试项属性类
		/// </summary>
		public TestSetting Setting { get; set; }
		public int SampleLevel { get; set; }
		public ObservableCollection<TestParamItem> paramSource { get; set; }
		#endregion ------------------属性成员-------------------

		public StatisticProjectSetting() {
			//测试参数初始化
			Setting = new TestSetting();
			paramSource = new ObservableCollection<TestParamItem>();

			// The sample level starts at 1 and is replaced by the stored value on restore.
			SampleLevel = 1;
		}

		public StatisticProjectSetting(TestSetting setting)
			: this() {
			Setting = setting;
			// Setting must be in place first because RestoreExtData reads its ExtSetting.
			RestoreExtData();
		}

		/// <summary>
		/// Both arguments are ignored, so the result equals one from the parameterless constructor.
		/// </summary>
		public StatisticProjectSetting(JToken initData, byte[] ext)
			: this() {
		}

		public TestSetting GetCompleteSetting() {
			StoreExtData();
			return Setting;
		}

		public virtual void StoreExtData() {
			MemoryStream ms = new MemoryStream();
			BinaryWriter writer = new BinaryWriter(ms);

			var conSetting = new JsonSerializerSettings();
			conSetting.TypeNameHandling = TypeNameHandling.All;

			writer.Write(0);
			writer.Write(SampleLevel);
			writer.Write(JsonConvert.SerializeObject(paramSource, conSetting));

			ms.Close();
			Setting.ExtSetting = ms.ToArray();
		}

        public virtual void RestoreExtData() {
			if (Setting.ExtSetting != null) {
				MemoryStream ms = new MemoryStream(Setting.ExtSetting);
				BinaryReader reader = new BinaryReader(ms);
				int version = reader.ReadInt32();
				// The level is read right after the version, before the version is checked,
				// matching the order in which StoreExtData writes it.
				SampleLevel = reader.ReadInt32();

				if (version == 0) {
					paramSource = SerializerHelper.DeserializeParamList<TestParamItem>(reader.ReadString());
				}

				reader.Close();
				ms.Close();
			}
		}

		public void ResetStatusInfo() {
		}

		public bool MakeReportData(string dataFolder, JToken token, SystemData sysData) {
			JObject json = new JObject();

			//项目名称需要短化，作为前缀使用
			string name = Setting.InnerName.Replace("_", string.Empty).Replace("-", string.Empty).Replace(" ", string.Empty).Replace('.','．');
			// Underscores, hyphens and spaces are dropped, '.' becomes the full-width '．', and
			// then only the last 9 characters are kept. For example, "Temp_Test-Run 01.a" becomes
			// "TempTestRun01．a" and then "stRun01．a".
			if(name.Length > 9) {
				name = name.Substring(name.Length - 9);
			}
			// json has no parent yet, so it is attached itself rather than copied, and the fields
			// filled below appear in token. Projects whose shortened names match replace each
			// other's entry.
			token[name] = json;

			//测试设定基本信息
			json["ID"] = Setting.ID.ToString();
			json["名称"] = Setting.Name;
			// In these custom formats "/" is the current culture's date separator, so the output
			// can differ by culture.
			json["创建时间"] = Setting.CreateTime.ToString("yyyy/MM/dd");
			json["更新时间"] = Setting.UpdateTime.ToString("yyyy/MM/dd");
			json["项目分类"] = Setting.Category;
			json["产品名称"] = Setting.ProductName;
			json["产品型号"] = Setting.ProductType;
			json["产品分类"] = Setting.ProductCategory;
			json["样品编号"] = Setting.SampleNo;
			json["产品编号"] = Setting.ProductNo;
			json["文件编号"] = Setting.FileNo;
			json["项目编号"] = Setting.ProjectNo;
			json["测试者"] = Setting.Tester;
			json["确认者"] = Setting.Confirmor;
			json["开始时间"] = Setting.StartTime.ToString("yyyy/MM/dd");
			json["结束时间"] = Setting.EndTime.ToString("yyyy/MM/dd");
			json["备注"] = Setting.Comment;
			json["产品商标"] = Setting.ProductMark;
			json["委托单位"] = Setting.ClientCompanyName;
			json["制造单位"] = Setting.MakerName;
			json["测试分类"] = Setting.TestCategory;
			json["样品级别"] = SampleLevel;
			json["样品来源"] = Setting.SampleSource;
			json["样品数量"] = Setting.SampleNum;
			json["抽样日期"] = Setting.SampleDate.ToString("yyyy/MM/dd");
			json["生产日期"] = Setting.ProductDate.ToString("yyyy/MM/dd");
			json["样品到达日期"] = Setting.SampleGotDate.ToString("yyyy/MM/dd");
			json["样品状态"] = Setting.SampleStatus;
			json["抽样方案"] = Setting.SamplePlan;
			json["检测依据"] = Setting.TestRule;
			json["检测地点"] = Setting.TestLocation;
			json["报表编号"] = Setting.ReportNo;
			json["环境温度"] = Setting.AmbientTemperture;
			json["环境湿度"] = Setting.AmbientHumidity;
            json["注释1"] = Setting.Ext01;
            json["注释2"] = Setting.Ext02;
            json["注释3"] = Setting.Ext03;
            json["注释4"] = Setting.Ext04;
            json["注释5"] = Setting.Ext05;

			//参数
			JArray jname = new JArray();
			JArray jvalue = new JArray();
			JArray junit = new JArray();

			// Names, values and units are added per item, so equal indexes describe the same
			// parameter.
			foreach (TestParamItem item in paramSource) {
				jname.Add(item.ParamName);
				jvalue.Add(item.ParamValue);
				junit.Add(item.ParamUnit);
			}

			json["参数名"] = jname;
			json["参数值"] = jvalue;
			json["参数单位"] = junit;

			// Always returns true; unlike the manual setting, no status check is made here.
			return true;
		}

        private ObservableCollection<T> DeserializeParamList<T>(string jsonStr) {
			var setting = new JsonSerializerSettings();
			setting.TypeNameHandling = TypeNameHandling.All;


			return JsonConvert.DeserializeObject(jsonStr, typeof(ObservableCollection<T>), setting) as ObservableCollection<T>;
		}

    }
}
