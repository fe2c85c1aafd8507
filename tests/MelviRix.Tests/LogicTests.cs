/*
 * Exercises MelviRix.Test.Logic the way its callers do. Each test kind is built by
 * TestSettingFactory from a JSON template, stored with GetCompleteSetting and rebuilt from the
 * stored TestSetting, so its ext data must survive that round trip; formulas are read back the
 * same way. The statistics tests record 300 samples through FileDataProvider into a temp file,
 * read it back, and run DataStatistics over a temperature-rise test wired to those channels.
 * Report tests fill a setting with fixed values so MakeReportData's JSON can be compared field by
 * field. A plug-in kind is compiled and loaded in a separate ProgramHost process by LogicJobs.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using MelviRix.Data.Core;
using MelviRix.Data.Provider;
using MelviRix.Test.Base;
using MelviRix.Test.Condition;
using MelviRix.Test.Logic;
using Microsoft.CSharp;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace MelviRix.Tests
{
    /// <summary>
    /// MelviRix.Test.Logic's jobs as its callers use them: test kinds built by TestSettingFactory from their
    /// templates and from stored settings, formulas, statistics, report data and formatting.
    /// </summary>
    public class LogicTests
    {
        /// <summary>
        /// Temperature-rise template: the assertions show 7200 coming back as a 2 h RunTime, 180 as
        /// three samples 60 s apart, 2 as ValueLimit and base channel 1 as tag index 0.
        /// </summary>
        private const string TempUpTemplate = "{'温升参数':{'基准通道':1,'稳定范围':2,'运行时间':7200,'稳定时间':180,'仅提醒':true}}";
        private const string TrendTemplate = "{'指标':[{'FormulaType':'FormulaRange','paramList':[1,2],'参数初值':['a','b'],'名字':'U','注释':'电压','单位':'V','小数点':2}," +
            "{'FormulaType':'NoSuch','paramList':[],'名字':'I','注释':'','单位':'A','小数点':1}],'参数':[{'名字':'P','值':'5','单位':'W'}],'示波器':{'采样率':1000}}";
        /// <summary>
        /// Manual template: two requirements with descriptions but only one set value, so the
        /// second item's measured value stays empty.
        /// </summary>
        private const string ManualTemplate = "{'要求值':['≥5','≤1'],'描述':['绝缘','漏电'],'设定值':['6']}";

        /// <summary>
        /// A fixed start, so sample n of Record sits at T0 + n s.
        /// </summary>
        private static readonly DateTime T0 = new DateTime(2024, 5, 6, 8, 0, 0);

        private static string TemplateOf(string kind)
        {
            // The trend template serves every trend-based kind, and the project kind gets an empty
            // object.
            return kind == "TempUpTestSetting" ? TempUpTemplate : kind == "ManualTestSetting" ? ManualTemplate : kind == "StatisticProjectSetting" ? "{}" : TrendTemplate;
        }

        /// <summary>Built from the template, stored, and built again from the stored setting.</summary>
        private static ITestExtendable BuildAndRestore(string kind, out byte[] stored)
        {
            // With null ext bytes the kind is built from the template alone.
            ITestExtendable created = TestSettingFactory.CreateTestSetting(kind, JObject.Parse(TemplateOf(kind)), null);
            Assert.Equal(kind, created.GetType().Name);
            TestSetting setting = created.GetCompleteSetting();
            // The factory picks the kind by ClassName, so it is set before the rebuild.
            setting.ClassName = kind;
            // Cloned, so the later comparison is against the bytes as they were stored.
            stored = (byte[])setting.ExtSetting.Clone();
            ITestExtendable restored = TestSettingFactory.CreateTestSetting(setting);
            Assert.Equal(kind, restored.GetType().Name);
            // The rebuilt kind wraps the very setting it was given.
            Assert.Same(setting, restored.Setting);
            return restored;
        }

        [Theory]
        [InlineData("TempUpTestSetting")]
        [InlineData("TrendStatisticTestSetting")]
        [InlineData("TrendWaveStatisticTestSetting")]
        [InlineData("MultiIntervalTestSetting")]
        [InlineData("MultiIntervalManualTestSetting")]
        [InlineData("HighSpeedOfflineManualTestSetting")]
        [InlineData("DualIntervalTestSetting")]
        [InlineData("ManualTestSetting")]
        [InlineData("StatisticProjectSetting")]
        public void EachKindIsBuiltFromItsTemplateAndItsExtDataSurvivesTheStore(string kind)
        {
            byte[] stored;
            ITestExtendable restored = BuildAndRestore(kind, out stored);
            // storing the restored kind gives the same bytes again
            Assert.Equal(stored, restored.GetCompleteSetting().ExtSetting);

            if (restored is TempUpTestSetting tempUp)
            {
                // Base channel 1 becomes tag index 0 in group 1's ambients.
                Assert.Equal(new short[] { 0 }, tempUp.GroupAmbients[0].TagIndexList);
                Assert.Equal(4, tempUp.GroupJudgeChs.Count);
                ConditionSetting stop = tempUp.StopCondition;
                Assert.Equal(ConditionType.TempUpWithTime, stop.Type);
                // 7200 s from the template.
                Assert.Equal(TimeSpan.FromHours(2), stop.RunTime);
                // The template's 180 comes back as 3 samples 60 s apart (3 × 60 = 180).
                Assert.Equal(3, stop.SampleDataNum);
                Assert.Equal(60, stop.SampleDataInterval);
                Assert.True(stop.HasValueDiff && stop.OnlyNotified && !stop.WithoutTempUp);
                // The template's 2.
                Assert.Equal(2.0, stop.ValueLimit);
            }
            else if (restored is TrendStatisticTestSetting trend)
            {
                Assert.True(trend.HasFormula);
                TestMetricItem item = trend.dataSource[0];
                // TestFormula is the formula's expression text, "1～2" for FormulaRange 1..2.
                Assert.Equal(new object[] { "U", "电压", "V", (short)2, "1～2" }, new object[] { item.Name, item.Comment, item.Unit, item.DeciPos, item.TestFormula });
                Assert.Equal(new[] { "a", "b" }, item.FormulaParamNames);
                Assert.Equal(new double[] { 1, 2 }, ((FormulaRange)item.TestCheckCondition).paramList);
                // The unknown type NoSuch leaves no check and an empty formula text, and the build
                // does not fail.
                Assert.Null(trend.dataSource[1].TestCheckCondition);
                Assert.Equal("", trend.dataSource[1].TestFormula);
                Assert.Equal(new[] { "P", "5", "W" }, new[] { trend.paramSource[0].ParamName, trend.paramSource[0].ParamValue, trend.paramSource[0].ParamUnit });
                if (restored is TrendWaveStatisticTestSetting wave)
                {
                    // Device settings are kept as JSON bytes that still hold the template's 1000.
                    Assert.Contains("采样率\":1000", Encoding.UTF8.GetString(wave.Device.GetBytes()));
                }
                if (restored is DualIntervalTestSetting dual)
                {
                    // DualInterval is 1.0 with a template that gives no value for it.
                    Assert.Equal(1.0, dual.DualInterval);
                }
            }
            else if (restored is ManualTestSetting manual)
            {
                // Description, requirement and set value pair up by position, and the missing
                // second set value reads as empty.
                Assert.Equal(new[] { "绝缘:≥5:6", "漏电:≤1:" }, manual.dataSource.Select(d => d.TestDescription + ":" + d.TestStandardValue + ":" + d.TestMeasuredValue));
            }
            else
            {
                // The project kind built from an empty template has sample level 1 and no
                // parameters.
                Assert.Equal(1, ((StatisticProjectSetting)restored).SampleLevel);
                Assert.Empty(((StatisticProjectSetting)restored).paramSource);
            }
        }

        /// <summary>
        /// A parameter item type from this test assembly, used to check what the restore accepts.
        /// </summary>
        private class OtherParamItem : TestParamItem
        {
        }

        [Theory]
        [InlineData("TrendStatisticTestSetting")]
        [InlineData("StatisticProjectSetting")]
        public void StoredExtDataNamingATypeOutside011IsRefused(string kind)
        {
            ITestExtendable created = TestSettingFactory.CreateTestSetting(kind, JObject.Parse(TemplateOf(kind)), null);
            (created is StatisticProjectSetting project ? project.paramSource : ((TrendStatisticTestSetting)created).paramSource).Add(new OtherParamItem { ParamName = "P" });
            // Storing goes through with the foreign item in paramSource; only the restore below
            // refuses it.
            TestSetting setting = created.GetCompleteSetting();
            setting.ClassName = kind;
            // The JSON error arrives wrapped in TargetInvocationException, the wrapper reflection
            // uses for exceptions thrown by an invoked constructor.
            Exception e = Assert.Throws<TargetInvocationException>(() => TestSettingFactory.CreateTestSetting(setting));
            Assert.IsType<JsonSerializationException>(e.InnerException);
        }

        [Theory]
        [InlineData("TrendStatisticTestSetting")]
        [InlineData("DualIntervalTestSetting")]
        public void NewTestWithoutExtDataResetsAndReports(string kind)
        {
            // a test just added to the store has no ext data yet
            ITestExtendable created = TestSettingFactory.CreateTestSetting(Fill(new TestSetting { ClassName = kind, Status = TestRunStatus.FINISHED }));
            // With no ext bytes the kind still builds, and a FINISHED test still reports.
            Assert.True(created.MakeReportData(NewDataFolder(), new JObject(), Systems()));
            // Reset puts the status back to CREATED.
            created.ResetStatusInfo();
            Assert.Equal(TestRunStatus.CREATED, created.Setting.Status);
            if (created is DualIntervalTestSetting dual)
            {
                // DualInterval is still 1.0 with no stored data.
                Assert.Equal(1.0, dual.DualInterval);
            }
        }

        /// <summary>
        /// Bounds, worked: CalcuRange 5, 0.5 passes 4.5 and 5.5 and fails 4.4 and 5.6, and a
        /// negative tolerance gives the same band. CalcuRate 200, 1, 50 is 200 × (1 ± 50 %), so
        /// 100..300.
        /// </summary>
        [Theory]
        [InlineData("FormulaCalcuRange", new double[] { 5, 0.5 }, "5±0.5", new double[] { 4.5, 5.5 }, new double[] { 4.4, 5.6 })]
        [InlineData("FormulaCalcuRange", new double[] { 5, -0.5 }, "5±-0.5", new double[] { 4.5, 5.5 }, new double[] { 4.4, 5.6 })]
        [InlineData("FormulaCalcuRate", new double[] { 200, 1, 50 }, "200×（1±50%）", new double[] { 100, 300 }, new double[] { 99, 301 })]
        [InlineData("FormulaGeq", new double[] { 3 }, "≥3", new double[] { 3 }, new double[] { 2.9 })]
        [InlineData("FormulaNotLessThan", new double[] { 3 }, "≮3", new double[] { 3 }, new double[] { 2.9 })]
        [InlineData("FormulaGreaterThan", new double[] { 3 }, "＞3", new double[] { 3.1 }, new double[] { 3 })]
        [InlineData("FormulaLeq", new double[] { 3 }, "≤3", new double[] { 3 }, new double[] { 3.1 })]
        [InlineData("FormulaNotGreaterThan", new double[] { 3 }, "≯3", new double[] { 3 }, new double[] { 3.1 })]
        [InlineData("FormulaLessThan", new double[] { 3 }, "＜3", new double[] { 2.9 }, new double[] { 3 })]
        [InlineData("FormulaRange", new double[] { 1, 2 }, "1～2", new double[] { 1, 2 }, new double[] { 0.9, 2.1 })]
        public void EachFormulaPassesAndFailsAtItsBoundsReadBackFromItsJson(string type, double[] param, string expression, double[] pass, double[] fail)
        {
            // A one-metric template built from JSON.NET objects, so each case can vary the type
            // and parameters.
            string template = new JObject(new JProperty("参数", new JArray()), new JProperty("指标", new JArray(
                new JObject(new JProperty("FormulaType", type), new JProperty("paramList", new JArray(param)), new JProperty("名字", "v"),
                    new JProperty("注释", ""), new JProperty("单位", ""), new JProperty("小数点", 1))))).ToString();
            ITestExtendable created = TestSettingFactory.CreateTestSetting("TrendStatisticTestSetting", JObject.Parse(template), null);
            TestSetting setting = created.GetCompleteSetting();
            setting.ClassName = "TrendStatisticTestSetting";
            // The formula under test is the one read back from stored ext data, not the one built
            // from the template.
            IFormula formula = ((TrendStatisticTestSetting)TestSettingFactory.CreateTestSetting(setting)).dataSource[0].TestCheckCondition;

            Assert.Equal(type, formula.GetType().Name);
            // Every case's parameters are valid.
            Assert.True(formula.CheckParamValid());
            Assert.Equal(expression, formula.FormulaExpression);
            Assert.All(pass, v => Assert.True(formula.CheckResult(v), v.ToString()));
            Assert.All(fail, v => Assert.False(formula.CheckResult(v), v.ToString()));
            // The copy gets its own paramList, so changing it leaves the original as it was.
            IFormula copy = formula.Copy();
            copy.paramList[0] = 100;
            Assert.Equal(param[0], formula.paramList[0]);
        }

        [Fact]
        public void FormulaParamsAreCheckedBeforeUse()
        {
            // An equal lower and upper bound is invalid.
            Assert.False(new FormulaRange { paramList = new List<double> { 2, 2 } }.CheckParamValid());
            // CalcuRate's cases above take three parameters; with two the expression is empty.
            Assert.Equal("", new FormulaCalcuRate { paramList = new List<double> { 1, 2 } }.FormulaExpression);
            // No parameters at all is invalid.
            Assert.False(new FormulaGeq().CheckParamValid());
        }

        #region Statistics

        /// <summary>
        /// Group 1: ambient (25.04) and a channel through a terminal (40 + 0.2 n, 85.26 at 200, 80
        /// after; 999 flagged +OVER at 151); group 2: ambient (30) and a channel at 50. Recorded
        /// one a second from T0, numbers 0..299, through FileDataProvider and read back from the file.
        /// </summary>
        private static IDataProvider Record(string folder)
        {
            var tags = new List<TagInfo>();
            for (short i = 0; i < 4; i++)
            {
                // Four tags on channels 1..4, each with one decimal.
                tags.Add(new TagInfo { index = i, channelInfo = new ChannelInfo { no = i + 1, type = 1032, decimalPoint = 1 } });
            }
            string path = Path.Combine(folder, "test_1_trend.ptf");
            // Interval 1 puts sample n at T0 + n s, which the steady-point times below follow.
            var recorder = new FileDataProvider(tags, 0, T0, 1, 1000, true, false, true, null);
            File.Create(path).Close();
            Assert.True(recorder.OpenWriter(path) && recorder.WriteInfo());
            for (int n = 0; n < 300; n++)
            {
                // Coil values are 40 at n = 0, rising 0.2 per sample to 79.8 at 199, then a peak
                // of 85.26 at 200, then 80.
                double value = n < 200 ? 40 + n * 0.2 : n == 200 ? 85.26 : 80;
                // 10 bytes per tag: a two-byte status word, then the double. The values of tags 0
                // to 3 land at offsets 2, 12, 22 and 32.
                byte[] record = new byte[40];
                BitConverter.GetBytes(25.04).CopyTo(record, 2);
                // At n = 151 the coil's status high byte is PlusOver and its value is 999. The
                // statistics never report it as the maximum.
                BitConverter.GetBytes(n == 151 ? (ushort)((int)DataStatus.PlusOver << 8) : (ushort)0).CopyTo(record, 10);
                BitConverter.GetBytes(n == 151 ? 999 : value).CopyTo(record, 12);
                BitConverter.GetBytes(30.0).CopyTo(record, 22);
                BitConverter.GetBytes(50.0).CopyTo(record, 32);
                recorder.AppendData(n, record);
            }
            Assert.True(recorder.WriteData());
            recorder.CloseWriter();

            // A new provider reads the file back, so the statistics run on what was stored.
            var reader = new FileDataProvider();
            Assert.True(reader.OpenReader(path) && reader.ReadMainInfo(false, -1));
            reader.CloseReader();
            return reader;
        }

        private static TestChannelSetting Channel(string name, int no, TerminalSetting terminal = null)
        {
            // Device 3's channel with the range -10..120 and the tag name tagN. With a terminal,
            // the test channel refers to bench 7 and the terminal instead of a device channel.
            var channel = new DeviceChannelSetting { DevID = 3, Channel = new ChannelInfo { no = no, unit = "C", decimalPoint = 1, max = 120, min = -10, tagComment = "tag" + no } };
            return terminal == null ? new TestChannelSetting { Name = name, DevID = 3, Channel = channel }
                : new TestChannelSetting { Name = name, BenchID = 7, Terminal = terminal };
        }

        /// <summary>A temperature-rise test from its template with the channels of Record.</summary>
        private static TempUpTestSetting TempUpTest()
        {
            var test = (TempUpTestSetting)TestSettingFactory.CreateTestSetting("TempUpTestSetting", JObject.Parse(TempUpTemplate), null);
            Fill(test.Setting);
            // Group 1 holds amb1 on channel 1 and the coil through terminal T1 on channel 2. Group
            // 2 holds amb2 on 3 and case on 4, matching Record's four tags.
            test.Setting.Groups[0].Channels.Add(Channel("amb1", 1));
            test.Setting.Groups[0].Channels.Add(Channel("coil", 2, new TerminalSetting { BenchID = 7, TerminalName = "T1", Channel = Channel("", 2).Channel }));
            test.Setting.Groups[1].Channels.Add(Channel("amb2", 3));
            test.Setting.Groups[1].Channels.Add(Channel("case", 4));
            // Index 0 in group 2 is amb2, and it becomes that group's ambient.
            test.GroupAmbients[1].TagIndexList.Add(0);
            // The coil, index 1 of group 1, is judged.
            test.GroupJudgeChs[0].TagIndexList.Add(1);
            // The base temperature of 20 is what the report shows as 20.0.
            test.UseBaseTemperature = true;
            test.BaseTemperature = 20;
            test.Setting.Status = TestRunStatus.FINISHED;
            test.Setting.StartTime = T0;
            return test;
        }

        private static double[] SteadyPoints(TempUpTestSetting test, IDataProvider data, out double[] hours)
        {
            // The coil is channel 1 of group 1. Each call builds the statistics fresh from the
            // current settings.
            StatisticChannel coil = new DataStatistics(test, data).GenerateStatisticResult().statisticGroups[0].statisticChannels[1];
            hours = coil.SteadyStateHours;
            // Each steady temperature has its own time.
            Assert.Equal(coil.SteadyStateTempers.Length, coil.SteadyStateTimes.Length);
            return coil.SteadyStateTempers;
        }

        [Fact]
        public void StatisticsOverARecordingGiveRisePeakToPeakAndRegression()
        {
            IDataProvider data = Record(TestHelper.NewTempDir());
            StatisticResult result = new DataStatistics(TempUpTest(), data).GenerateStatisticResult();

            Assert.Equal(new[] { 0 }, result.statisticGroups[0].ambientTemperChIndexs);
            StatisticChannel coil = result.statisticGroups[0].statisticChannels[1];
            Assert.True(result.statisticGroups[0].statisticChannels[0].isAmbientCh);
            // A terminal channel reports the terminal's name and the channel's one decimal.
            Assert.Equal(new object[] { ChannelKind.BenchTerminal, "T1", 1 }, new object[] { coil.kind, coil.terminalName, coil.deciPos });
            // The 999 at 151 is flagged, so the maximum is 85.26 at 200 s.
            Assert.Equal(85.26, coil.maxTemper);
            Assert.Equal(T0.AddSeconds(200), coil.maxTemperTime);
            Assert.Equal(40, coil.minTemper);
            // 60.3 matches the peak less the ambient, both at one decimal: 85.3 − 25.0.
            Assert.Equal(60.3, coil.MaxTemperRise, 9);
            // 85.3 − 40.
            Assert.Equal(45.3, coil.PeakToPeakTemper, 9);
            Assert.Equal(80.3, coil.RegressionTemper, 9);
            Assert.Equal(80, coil.RegressionTemper01);
            // The last sample, 80, less the 25.0 ambient.
            Assert.Equal(55, coil.endTemperRise, 9);
            // The channel's max of 120.
            Assert.Equal(120, coil.UplimitTemper);
            // group 2's ambient is provider channel 2, not channel 0
            Assert.Equal(20, result.statisticGroups[1].statisticChannels[1].MaxTemperRise, 9);
            Assert.Equal(ChannelKind.DeviceChannel, result.statisticGroups[1].statisticChannels[1].kind);
            // without the stop condition matched there are no steady points
            Assert.Empty(coil.SteadyStateTempers);

            // cursors are put in order: 100..250
            coil = new DataStatistics(TempUpTest(), data, 250, 100).GenerateStatisticResult().statisticGroups[0].statisticChannels[1];
            // Sample 100 is 40 + 0.2 × 100 = 60.
            Assert.Equal(60, coil.startTemper, 9);
            // In 100..250, the peak of 85.3 less the start of 60.
            Assert.Equal(25.3, coil.PeakToPeakTemper, 9);
        }

        [Fact]
        public void SteadyPointsEndAtTheTimeTheStopConditionMatched()
        {
            IDataProvider data = Record(TestHelper.NewTempDir());
            TempUpTestSetting test = TempUpTest();
            // Steady points are only made with the stop condition matched and its time in Ext02.
            test.Setting.Status = TestRunStatus.FINISHED | TestRunStatus.STOP_COND_MATCHED;
            test.Setting.Ext02 = T0.AddSeconds(250).ToString();
            double[] hours;
            // Three points 60 s apart ending at 250 s: 130, 190 and 250 s, where the coil reads
            // 66, 78 and 80.
            Assert.Equal(new double[] { 66, 78, 80 }, SteadyPoints(test, data, out hours).Select(v => Math.Round(v, 6)));
            Assert.Equal(new double[] { 130, 190, 250 }, hours.Select(h => Math.Round(h * 3600, 6)));

            // a time past the recording is taken as its last sample
            test.Setting.Ext02 = T0.AddSeconds(1000).ToString();
            // The points end at 299 s: at 179, 239 and 299 s they read 75.8, 80 and 80.
            Assert.Equal(new double[] { 75.8, 80, 80 }, SteadyPoints(test, data, out hours).Select(v => Math.Round(v, 6)));

            // without time: the spacing grows to 40 % of the time since the start
            test.StopCondition.Type = ConditionType.TempUpWithoutTime;
            test.StopCondition.SampleTimePercent = 40;
            test.Setting.Ext02 = T0.AddSeconds(250).ToString();
            // 40 % of 250 s is 100 s, so the points at 50, 150 and 250 s read 50, 70 and 80.
            Assert.Equal(new double[] { 50, 70, 80 }, SteadyPoints(test, data, out hours).Select(v => Math.Round(v, 6)));

            // a reset test has no stop time
            test.ResetStatusInfo();
            // The matched flag is put back after the reset, and still no points come out.
            test.Setting.Status = TestRunStatus.FINISHED | TestRunStatus.STOP_COND_MATCHED;
            Assert.Empty(SteadyPoints(test, data, out hours));
        }

        #endregion

        #region Report data

        /// <summary>
        /// Fixed values for the report assertions: ID 12 gives test_12_ file names, OwnerID 1 is
        /// admin in Systems, and the product fields are empty.
        /// </summary>
        private static TestSetting Fill(TestSetting setting)
        {
            setting.ID = 12;
            setting.Name = "Test A";
            setting.Category = setting.ProductName = setting.ProductType = setting.ProductCategory = setting.SampleNo = "";
            setting.ProjectNo = setting.FileNo = setting.Confirmor = setting.Comment = "";
            setting.Tester = "Li";
            setting.OwnerID = 1;
            setting.Interval = 1;
            // Its last nine characters name the project block in the project kind's report.
            setting.InnerName = "P_1-2.x y";
            return setting;
        }

        private static SystemData Systems()
        {
            // Name and value pairs that the report uses to turn IDs into names.
            Func<string, int, NameValueItem> item = (name, value) => new NameValueItem { Name = name, Value = value };
            return new SystemData
            {
                parentName = "Project",
                userList = new List<NameValueItem> { item("admin", 1) },
                intervalList = new List<NameValueItem> { item("1s", 1000) },
                benchList = new List<NameValueItem> { item("Bench7", 7) },
                deviceList = new List<NameValueItem> { item("Dev3", 3) }
            };
        }

        /// <summary>A data folder as the callers pass it, ending with the separator.</summary>
        private static string NewDataFolder()
        {
            return TestHelper.NewTempDir() + Path.DirectorySeparatorChar;
        }

        [Theory]
        [InlineData("TempUpTestSetting")]
        [InlineData("TrendStatisticTestSetting")]
        [InlineData("TrendWaveStatisticTestSetting")]
        [InlineData("DualIntervalTestSetting")]
        [InlineData("ManualTestSetting")]
        [InlineData("StatisticProjectSetting")]
        public void ReportDataIsMadeForAFinishedTestOnly(string kind)
        {
            byte[] stored;
            // TempUp needs the channels from TempUpTest; the other kinds come from their
            // templates.
            ITestExtendable test = kind == "TempUpTestSetting" ? TempUpTest() : BuildAndRestore(kind, out stored);
            Fill(test.Setting).Status = TestRunStatus.FINISHED;
            string folder = NewDataFolder();
            // Empty picture files under the names the setting makes, in the folder handed to
            // MakeReportData.
            File.Create(folder + test.Setting.MakeTrendPicFileName()).Close();
            File.Create(folder + test.Setting.MakeWavePicFileName(0)).Close();
            File.Create(folder + test.Setting.MakeWavePicFileName(1)).Close();
            JObject report = new JObject();

            Assert.True(test.MakeReportData(folder, report, Systems()));
            if (test is TempUpTestSetting)
            {
                // The empty product name shows as (No Data), and the base temperature of 20 is
                // shown with one decimal.
                Assert.Equal(new[] { "12", "Project", "(No Data)", "admin", "1s", "test_12_trend.jpg", "20.0" }, new[] { "测试ID", "项目名称", "产品名称", "拥有者", "采集周期", "趋势图片", "基准温度" }.Select(k => (string)report[k]));
                // group 1: header, ambient, terminal channel; group 2: header, ambient, device channel
                JArray rows = (JArray)report["设定信息"];
                Assert.Equal(6, rows.Count);
                Assert.Equal("1 Group01", (string)rows[0][1]);
                // The terminal row takes its tag and limits from the terminal's channel. It shows
                // bench 7 as Bench7, then the terminal and test-channel names, with limits at one
                // decimal.
                Assert.Equal(new[] { "", "tag2", "Bench7", "T1", "coil", "C", "1", "120.0", "-10.0", "", "", "", "", "", "", "", "", "OK" }, rows[2].Select(v => (string)v));
                // amb2 is a device row: channel 3 shows as CH03 and device 3 as Dev3.
                Assert.Equal(new[] { "OK", "tag3", "Dev3", "CH03" }, rows[4].Take(4).Select(v => (string)v));
            }
            else if (test is TrendStatisticTestSetting trend)
            {
                // a metric with a formula but no result fails the test
                Assert.Equal("不合格", (string)report["测试结论"]);
                Assert.Equal("test_12_trend.jpg", (string)report["趋势图片"]);
                Assert.Equal(new[] { "P", "5", "W" }, report["参数表"][0].Select(v => (string)v));
                // Giving the metric a value and a passing result turns the verdict.
                trend.dataSource[0].MeasureValue = "1.5";
                trend.dataSource[0].TestResult = "合格";
                Assert.True(test.MakeReportData(folder, report, Systems()));
                // 1.5 is printed with the metric's two decimals.
                Assert.Equal(new[] { "U", "电压", "V", "", "1.50", "", "1～2", "合格" }, report["指标表"][0].Select(v => (string)v));
                Assert.Equal("合格", (string)report["测试结论"]);
                // Only the wave kind names a wave picture.
                Assert.Equal(test is TrendWaveStatisticTestSetting ? "test_12_wave1.jpg" : null, (string)report["波形图片"]);
            }
            else if (test is ManualTestSetting)
            {
                // Each requirement is prefixed by its description.
                Assert.Equal(new[] { "绝缘:≥5", "漏电:≤1" }, report["要求值"].Select(v => (string)v));
                Assert.Equal("6", (string)report["实测值"][0]);
            }
            else
            {
                // the project block is named by the last 9 characters of the inner name
                Assert.Equal(new[] { "Test A", "1" }, new[] { (string)report["P12．xy"]["名称"], (string)report["P12．xy"]["样品级别"] });
            }

            // After the reset the test is no longer finished, and only the project kind still
            // makes report data.
            test.ResetStatusInfo();
            report = new JObject();
            Assert.Equal(test is StatisticProjectSetting, test.MakeReportData(folder, report, Systems()));
            Assert.Equal(test is StatisticProjectSetting, report.HasValues);
        }

        #endregion

        [Fact]
        public void DataConvertorFormatsValuesForReports()
        {
            // Three decimals for a normal value; any other status prints its flag instead of the
            // value.
            Assert.Equal("1.500", DataConvertor.MeasureDataToString(1.5, DataStatus.Normal));
            Assert.Equal("+OVER", DataConvertor.MeasureDataToString(1.5, DataStatus.PlusOver));
            // NaN is blank, the double extremes stand for -OVER and +OVER, and other values get
            // two decimals.
            Assert.Equal(new[] { "", "-OVER", "+OVER", "1.23" }, new[] { double.NaN, double.MinValue, double.MaxValue, 1.234 }.Select(v => DataConvertor.DoubleToString(v)));
            // The reverse; text that is not a number gives NaN.
            Assert.Equal(new[] { double.MinValue, double.MaxValue, 1.25, double.NaN }, new[] { "-OVER", "+OVER", "1.25", "x" }.Select(DataConvertor.StringToDouble));
            // A numeric string gets the requested decimals, and other text passes through
            // unchanged.
            Assert.Equal("3.0", DataConvertor.FormatValueForReport("3", 1));
            Assert.Equal("abc", DataConvertor.FormatValueForReport("abc"));
            // Value 2 is not in the user list, so the name is empty.
            Assert.Equal("", DataConvertor.GetName(Systems().userList, 2));
        }

        [Fact]
        public void PluginKindIsFoundInPanelsBesideTheProgram()
        {
            string host = Path.Combine(TestHelper.BinDir, "ProgramHost.exe");
            // Runs LogicJobs.PluginKindFromPanels in its own ProgramHost process, naming the class
            // and the method. The job prints plug-in OK only after every check has passed.
            string output = TestHelper.RunMono(host, "MelviRix.Tests.LogicJobs PluginKindFromPanels");
            Assert.True(output.TrimEnd().EndsWith("plug-in OK"), output);
        }
    }

    /// <summary>
    /// Jobs run by bin/ProgramHost.exe; each throws when it fails.
    /// </summary>
    public static class LogicJobs
    {
        /// <summary>
        /// A minimal plug-in kind with both constructors the factory calls: one from a stored
        /// TestSetting, and one from template JSON plus ext bytes.
        /// </summary>
        private const string PluginSource = @"
using MelviRix.Test.Base;
using Newtonsoft.Json.Linq;
public class PanelTestSetting : ITestExtendable
{
    public TestSetting Setting { get; set; }
    public PanelTestSetting(TestSetting setting) { Setting = setting; }
    public PanelTestSetting(JToken initData, byte[] ext) { Setting = new TestSetting { Name = (string)initData[""name""] }; }
    public TestSetting GetCompleteSetting() { return Setting; }
    public void StoreExtData() { }
    public void RestoreExtData() { }
    public void ResetStatusInfo() { }
    public bool MakeReportData(string dataFolder, JToken obj, SystemData sysData) { return false; }
}";

        /// <summary>Compiles a plug-in kind into Panels/ beside the program and builds it by both factory forms.</summary>
        public static void PluginKindFromPanels(string[] args)
        {
            // Panels is looked up beside the entry assembly, ProgramHost.exe in bin.
            string bin = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            string panels = Path.Combine(bin, "Panels");
            // A unique name, so no file left over from another run can be loaded in its place.
            string dll = Path.Combine(panels, "Panel" + Guid.NewGuid().ToString("N") + ".dll");
            Directory.CreateDirectory(panels);
            try
            {
                // References the library that declares ITestExtendable and JSON.NET, both taken
                // from bin.
                var parameters = new CompilerParameters(new[] { "System.dll", "System.Core.dll", Path.Combine(bin, "MelviRix.Test.Base.dll"), Path.Combine(bin, "Newtonsoft.Json.dll") }, dll);
                CompilerResults results = new CSharpCodeProvider().CompileAssemblyFromSource(parameters, PluginSource);
                // On errors the compiler output becomes the failure message.
                Assert.False(results.Errors.HasErrors, string.Join("\n", results.Output.Cast<string>()));
                // a DLL that is no assembly, listed before the plug-in, is passed over
                for (int n = 0; Directory.GetFiles(panels, "*.dll")[0] == dll && n < 20; n++)
                {
                    // Adds broken files until the plug-in is no longer the first DLL listed,
                    // stopping after 20.
                    File.WriteAllText(Path.Combine(panels, "Broken" + n + ".dll"), "no assembly");
                }

                ITestExtendable created = TestSettingFactory.CreateTestSetting("PanelTestSetting", JObject.Parse("{'name':'P'}"), null);
                // The kind came from the compiled file, even with a broken DLL listed first.
                Assert.Equal(dll, created.GetType().Assembly.Location);
                Assert.Equal("P", created.Setting.Name);
                TestSetting setting = new TestSetting { ClassName = "PanelTestSetting" };
                // The stored-setting form wraps the setting it is given.
                Assert.Same(setting, TestSettingFactory.CreateTestSetting(setting).Setting);
                // A class name that no assembly defines gives null.
                Assert.Null(TestSettingFactory.CreateTestSetting(new TestSetting { ClassName = "NoSuchTestSetting" }));
                Console.WriteLine("plug-in OK");
            }
            finally
            {
                // Removes the plug-in and the broken files; Panels is deleted only if nothing else
                // is left in it.
                File.Delete(dll);
                Array.ForEach(Directory.GetFiles(panels, "Broken*.dll"), File.Delete);
                if (!Directory.EnumerateFileSystemEntries(panels).Any())
                {
                    Directory.Delete(panels);
                }
            }
        }
    }
}
