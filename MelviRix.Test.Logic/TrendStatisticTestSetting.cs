/*
 * Keeps the settings of a trend-statistic test: a list of metric items, each possibly judged by a
 * formula, and a list of parameter items, alongside a shared TestSetting. They come from defaults,
 * from a TestSetting whose ExtSetting is decoded by RestoreExtData, or from a JSON definition.
 * StoreExtData, called by GetCompleteSetting, packs both lists as JSON text into ExtSetting, and
 * RestoreExtData reads them back in the same order. After the test has finished, MakeReportData
 * writes header fields, a parameter table, a metric table and a pass or fail conclusion into a
 * JSON object.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using MelviRix.Test.Base;
using MelviRix.Test.Logic.CustomFormula;

namespace MelviRix.Test.Logic
{
    public class TrendStatisticTestSetting : ITestExtendable
    {
        public MelviRix.Test.Base.TestSetting Setting { get; set; }

        /// <summary>
        /// RestoreExtData replaces this collection object rather than refilling it.
        /// </summary>
        public ObservableCollection<TestMetricItem> dataSource { get; set; }

        public ObservableCollection<TestParamItem> paramSource { get; set; }

        /// <summary>
        /// True when at least one metric has a formula; the JSON constructor recomputes it and
        /// RestoreExtData reads it back.
        /// </summary>
        public bool HasFormula { get; set; }

        public TrendStatisticTestSetting()
        {
            this.Setting = new TestSetting();
            // Starts with a single empty group.
            this.Setting.Groups.Add(new TestGroupSetting());
            this.dataSource = new ObservableCollection<TestMetricItem>();
            this.paramSource = new ObservableCollection<TestParamItem>();
            HasFormula = true;
        }

        /// <summary>
        /// The given setting replaces the default one, including its single group.
        /// </summary>
        public TrendStatisticTestSetting(TestSetting setting)
            : this()
        {
            this.Setting = setting;

            RestoreExtData();
        }

        public TrendStatisticTestSetting(JToken initData, Byte[] ext)
            : this()
        {
            // Both 指标 and 参数 must be present, and each entry must hold the keys read below.
            JToken[] itemList = initData["指标"].ToArray();
            JToken[] paramList = initData["参数"].ToArray();

            // Starts false and becomes true at the first item for which FormulaFactory returns a
            // formula.
            HasFormula = false;

            for (int ii = 0; ii < itemList.Count(); ii++)
            {
                JToken itemDef = itemList[ii];

                IFormula formula = FormulaFactory.CreateFormula(itemDef);
                List<String> paramNames = new List<String>();
                // Each 参数初值 entry is added to FormulaParamNames in its string form; a missing key
                // gives an empty list.
                JToken initValues = itemDef["参数初值"];
                if (initValues != null)
                {
                    JArray initValueParams = (initValues.ToObject<JArray>());
                    foreach (JToken param in initValueParams)
                    {
                        paramNames.Add(param.ToString());
                    }
                }

                if (formula != null)
                {
                    HasFormula = true;
                }

                // MeasureValue starts empty; TestFormula holds the formula's expression, or is
                // empty when there is no formula, which keeps the item out of the report's
                // missing-result check.
                TestMetricItem item = new TestMetricItem()
                {
                    Name = itemDef["名字"].Value<String>(),
                    Comment = itemDef["注释"].Value<String>(),
                    Unit = itemDef["单位"].Value<String>(),
                    DeciPos = itemDef["小数点"].Value<short>(),
                    MeasureValue = "",
                    FormulaParamNames = paramNames,
                    TestCheckCondition = formula,
                    TestFormula = formula != null ? formula.FormulaExpression : "",
                };

                this.dataSource.Add(item);
            }

            for (int ii = 0; ii < paramList.Count(); ii++)
            {
                JToken paramDef = paramList[ii];
                TestParamItem item = new TestParamItem()
                {
                    ParamName = paramDef["名字"].Value<String>(),
                    ParamValue = paramDef["值"].Value<String>(),
                    ParamUnit = paramDef["单位"].Value<String>()
                };

                this.paramSource.Add(item);
            }
        }

        public TestSetting GetCompleteSetting()
        {
            StoreExtData();
            return Setting;
        }

        public virtual void StoreExtData()
        {
            // Version 0 layout: Int32 version, Boolean HasFormula, then the metric list and the
            // parameter list, each as a length-prefixed JSON string; RestoreExtData reads them in
            // this order.
            MemoryStream memstream = new MemoryStream();
            BinaryWriter bwriter = new BinaryWriter(memstream);
            JsonSerializerSettings setting = new JsonSerializerSettings();
            // TypeNameHandling.All writes .NET type names into the JSON, recording the concrete
            // type of every object, including each TestCheckCondition.
            setting.TypeNameHandling = TypeNameHandling.All;

            // version
            bwriter.Write(0);
            bwriter.Write(HasFormula);
            bwriter.Write(Newtonsoft.Json.JsonConvert.SerializeObject(this.dataSource, setting));
            bwriter.Write(Newtonsoft.Json.JsonConvert.SerializeObject(this.paramSource, setting));
            memstream.Close();

            this.Setting.ExtSetting = memstream.ToArray();
        }

        public virtual void RestoreExtData()
        {
            if (this.Setting.ExtSetting != null)
            {
                MemoryStream memstream = new MemoryStream(this.Setting.ExtSetting);
                BinaryReader breader = new BinaryReader(memstream);

                int ver = breader.ReadInt32();
                // Only version 0 is read; any other version, like a null ExtSetting, leaves the
                // lists as they are.
                if (ver == 0)
                {
                    HasFormula = breader.ReadBoolean();
                    // Both lists become new collection objects, so holders of the old references
                    // keep the old items.
                    this.dataSource = SerializerHelper.DeserializeParamList<TestMetricItem>(breader.ReadString());
                    this.paramSource = SerializerHelper.DeserializeParamList<TestParamItem>(breader.ReadString());
                }

                breader.Close();
                memstream.Close();
            }
        }

        /// <summary>
        /// Clears the run results, including Ext03, and for every metric empties the measured value
        /// and result and enables it again; formulas, levels and parameters stay.
        /// </summary>
        public virtual void ResetStatusInfo()
        {
            this.Setting.Status = TestRunStatus.CREATED;
            this.Setting.Confirmor = "";
            this.Setting.CreateTime = DateTime.Now;
            this.Setting.UpdateTime = DateTime.Now;
            this.Setting.StartTime = DateTime.MinValue;
            this.Setting.EndTime = DateTime.MinValue;
            this.Setting.Ext02 = "";
            this.Setting.Ext03 = "";

            foreach (TestMetricItem item in this.dataSource)
            {
                item.MeasureValue = String.Empty;
                item.IsEnabled = true;
                item.TestResult = "";
            }
        }

        /// <summary>
        /// Writes nothing and returns false unless the status counts as finished.
        /// </summary>
        public virtual Boolean MakeReportData(String dataFolder, JToken obj, SystemData sysData)
        {
            Boolean bMeet = false;
            if (TestRunnerStatusHelper.IsTestFinished(this.Setting.Status) == true)
            {
                obj["项目名称"] = sysData.parentName;
                obj["测试名称"] = this.Setting.Name;
                obj["测试者"] = DataConvertor.FormatStringForReport(this.Setting.Tester);
                obj["确认者"] = DataConvertor.FormatStringForReport(this.Setting.Confirmor);
                obj["拥有者"] = DataConvertor.GetName(sysData.userList, (int)this.Setting.OwnerID);
                obj["开始时间"] = this.Setting.StartTime.ToString("yyyy/MM/dd HH:mm:ss");
                obj["结束时间"] = this.Setting.EndTime.ToString("yyyy/MM/dd HH:mm:ss");
                // Elapsed time shows days, hours and minutes, so 1 day, 2 hours and 5 minutes
                // gives "1Day 02h:05m"; seconds are dropped.
                TimeSpan total = this.Setting.EndTime - this.Setting.StartTime;
                obj["总时间"] = String.Format("{0}Day {1:00}h:{2:00}m", 
                                                    total.Days, 
                                                    total.Hours,
                                                    total.Minutes);
                obj["创建时间"] = this.Setting.CreateTime.ToString("yyyy/MM/dd HH:mm:ss");
                obj["备注"] = DataConvertor.FormatStringForReport(this.Setting.Comment);
                obj["采集周期"] = DataConvertor.GetName(sysData.intervalList, (int)(this.Setting.Interval * 1000));

                JArray paramItems = new JArray();

                // Each parameter becomes a row of name, value and unit.
                foreach (TestParamItem param in this.paramSource)
                {
                    JArray paramItem = new JArray();
                    paramItem.Add(param.ParamName);
                    paramItem.Add(param.ParamValue);
                    paramItem.Add(param.ParamUnit);
                    paramItems.Add(paramItem);
                }
                obj["参数表"] = paramItems;

                JArray markTableData = new JArray();
                Boolean bValid = true;
                // Each metric row has eight cells: name, comment, unit, an empty standard column,
                // the value formatted with DeciPos, level, formula and result. Disabled items are
                // listed too.
                foreach (TestMetricItem item in this.dataSource)
                {
                    JArray dataItem = new JArray();

                    dataItem.Add(item.Name);
                    dataItem.Add(item.Comment);
                    dataItem.Add(item.Unit);
                    dataItem.Add("");           //标准
                    dataItem.Add(DataConvertor.FormatValueForReport(item.MeasureValue, item.DeciPos));
                    dataItem.Add(item.TestLevel);
                    dataItem.Add(item.TestFormula);
                    dataItem.Add(item.TestResult);
                    // An item with a formula but no result fails the test; items without a formula
                    // never fail this check.
                    if ((item.TestFormula.Length > 0) && (item.TestResult.Length <= 0))
                    {
                        bValid = false;
                    }

                    // A result beginning with 不, such as 不合格, also fails the test.
                    if (item.TestResult.StartsWith("不"))
                    {
                        bValid = false;
                    }
                    
                    markTableData.Add(dataItem);
                }
                obj["指标表"] = markTableData;

                if (bValid == true)
                {
                    obj["测试结论"] = "合格";
                }
                else
                {
                    obj["测试结论"] = "不合格";
                }

                // The path is built by plain concatenation, so dataFolder needs a trailing
                // separator for the picture to be found; only the file name is stored.
                if (File.Exists((dataFolder + this.Setting.MakeTrendPicFileName())) == true)
                {
                    obj["趋势图片"] = Path.GetFileName(this.Setting.MakeTrendPicFileName());
                }

                bMeet = true;
            }

            return bMeet;
        }
    }
}
