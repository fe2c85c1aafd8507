/*
 * Keeps the settings of a temperature-rise test: a base temperature, per-group reference and judge
 * channel lists and a stop condition, alongside a shared TestSetting. Settings come from defaults,
 * from a TestSetting whose ExtSetting bytes are decoded by RestoreExtData, or from a JSON
 * definition that builds the stop condition. GetCompleteSetting packs the extra fields back into
 * ExtSetting through StoreExtData before returning the TestSetting, so the writer and the reader
 * must agree on the byte layout. Once the test has finished, MakeReportData fills a JSON object
 * with header fields and a per-channel settings table. GroupAmbientSetting turns a list of channel
 * indexes into comma-separated text and back.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using MelviRix.Test.Base;

namespace MelviRix.Test.Logic
{
    /// <summary>
    /// GroupAmbients and GroupJudgeChs are indexed by group position, and their TagIndexList
    /// entries are channel positions within that group's Channels, not global channel numbers.
    /// </summary>
    public class TempUpTestSetting : ITestExtendable
    {
        public MelviRix.Test.Base.TestSetting Setting { get; set; }
        /// <summary>
        /// The report shows BaseTemperature only when this is true; otherwise it shows "-".
        /// </summary>
        public bool UseBaseTemperature { get; set; }
        public double BaseTemperature { get; set; }
        public MelviRix.Test.Condition.ConditionSetting StopCondition { get; set; }

        /// <summary>
        /// Cleared by ResetStatusInfo and not written to ExtSetting, so it does not survive a
        /// StoreExtData and RestoreExtData round trip.
        /// </summary>
        public bool isConditionMeeted { get; set; }

        /// <summary>
        /// One entry per group; channels listed here are marked in the first column of the settings
        /// table.
        /// </summary>
        public ObservableCollection<GroupAmbientSetting> GroupAmbients { get; set; }

        /// <summary>
        /// One entry per group; channels listed here are marked in the last column of the settings
        /// table.
        /// </summary>
        public ObservableCollection<GroupAmbientSetting> GroupJudgeChs { get; set; }

        public TempUpTestSetting()
        {
            Setting = new TestSetting();
            StopCondition = new Condition.ConditionSetting();

            GroupAmbients = new ObservableCollection<GroupAmbientSetting>();
            GroupJudgeChs = new ObservableCollection<GroupAmbientSetting>();
            // Four groups named Group01 to Group04 are created, each paired with an empty
            // reference list and an empty judge list, so index ii lines up across the three
            // collections.
            for (int ii = 0; ii < 4; ii++)
            {
                GroupAmbients.Add(new GroupAmbientSetting());
                GroupJudgeChs.Add(new GroupAmbientSetting());
                Setting.Groups.Add(new TestGroupSetting());
                Setting.Groups[ii].Name = "Group0"+Convert.ToString(ii+1);
            }
        }

        /// <summary>
        /// Replaces the default TestSetting, and with it the four default groups, by the given one,
        /// then decodes its ExtSetting; the group count now comes from that setting.
        /// </summary>
        public TempUpTestSetting(TestSetting setting)
            : this()
        {
            Setting = setting;
            RestoreExtData();
        }

        public TempUpTestSetting(JToken initData, Byte[] ext)
            : this()
        {
            // Without a 温升参数 section every value stays at the constructor defaults, including the
            // default stop condition.
            JToken tempup = initData["温升参数"];
            if (tempup != null)
            {
                // Each missing key keeps the default assigned just before it is looked up.
                int refChNo = 1;
                JToken chNo = tempup["基准通道"];
                if (chNo != null)
                {
                    refChNo = chNo.Value<int>();
                }

                int stableZone = 1;
                JToken stableTimeRange = tempup["稳定范围"];
                if (stableTimeRange != null)
                {
                    stableZone = stableTimeRange.Value<int>();
                }

                int runTime = 3600;
                JToken minTime = tempup["运行时间"];
                if (minTime != null)
                {
                    runTime = minTime.Value<int>();
                }
                // maxTime holds the 稳定时间 value in seconds and is used only to derive
                // SampleDataNum.
                int maxTime = 3600;
                JToken stableTime = tempup["稳定时间"];
                if (stableTime != null)
                {
                    maxTime = stableTime.Value<int>();
                }

                bool warnOnly = false;
                JToken alarmOnly = tempup["仅提醒"];
                if (alarmOnly != null)
                {
                    warnOnly = alarmOnly.Value<bool>();
                }

                // 基准通道 is 1-based while TagIndexList is 0-based: a value of 3 becomes index 2 in
                // group 1's reference list, and a value of 0 would give -1.
                GroupAmbients[0].TagIndexList.Add((short)(refChNo - 1));

                // RunTime is taken as seconds, so 3600 gives one hour; samples are 60 apart and
                // SampleDataNum uses integer division, so a 稳定时间 of 3600 gives 60 samples and 90
                // gives 1. 稳定范围 becomes ValueLimit and 仅提醒 becomes OnlyNotified.
                StopCondition = new Condition.ConditionSetting()
                {
                    ID = -1,
                    Type = Condition.ConditionType.TempUpWithTime,
                    Name = "",
                    ReferCriterion = "",
                    Description = "",

                    RunTime = new TimeSpan(0, 0, 0, runTime),
                    SampleDataInterval = 60,
                    SampleDataNum = maxTime / 60,
                    SampleTimePercent = 20,

                    WithoutTempUp = false,
                    WithoutObviousChange = false,

                    HasValueDiff = true,
                    ValueLimit = stableZone,
                    OnlyNotified = warnOnly
                };
            }
        }

        /// <summary>
        /// Use this rather than Setting directly when the extra fields must be current, since
        /// ExtSetting is refreshed only by StoreExtData.
        /// </summary>
        public virtual TestSetting GetCompleteSetting()
        {
            StoreExtData();
            return Setting;
        }

        /// <summary>
        /// Store some parameter to TestSetting.ExtSetting
        /// </summary>
        public void StoreExtData()
        {
            // Version 1 layout: Int32 version, Boolean flag, Double base temperature, Int32 count
            // followed by that many length-prefixed strings for the reference lists, the same for
            // the judge lists, then an Int32 byte length followed by the stop condition's own
            // bytes. RestoreExtData reads the fields in exactly this order.
            MemoryStream memstream = new MemoryStream();
            BinaryWriter bwriter = new BinaryWriter(memstream);
            // Must match the RestoreExtData branch that also reads the judge lists.
            bwriter.Write(1);

            bwriter.Write(UseBaseTemperature);
            bwriter.Write(BaseTemperature);

            int count = GroupAmbients.Count;
            bwriter.Write(count);
            foreach (GroupAmbientSetting groupAmbient in GroupAmbients)
            {
                bwriter.Write(groupAmbient.ToString());
            }

            count = GroupJudgeChs.Count;
            bwriter.Write(count);
            foreach (GroupAmbientSetting groupAmbient in GroupJudgeChs)
            {
                bwriter.Write(groupAmbient.ToString());
            }

            // The length prefix lets the reader take exactly the stop condition's bytes without
            // knowing their internal format.
            Byte[] stopData = StopCondition.StoreData();
            int stopDataLen = stopData.Length;
            bwriter.Write(stopDataLen);
            bwriter.Write(stopData);

            // MemoryStream.ToArray still returns the written bytes after Close.
            memstream.Close();

            Setting.ExtSetting = memstream.ToArray();
        }

        /// <summary>
        /// Read parameter from TestSetting.ExtSetting
        /// </summary>
        public void RestoreExtData()
        {
            // A null ExtSetting leaves every property as it is, and so does an unknown version
            // number, since neither branch runs.
            if (Setting.ExtSetting != null)
            {
                MemoryStream memstream = new MemoryStream(Setting.ExtSetting);
                BinaryReader breader = new BinaryReader(memstream);

                int ver = breader.ReadInt32();
                // Version 0 data carries no judge lists, so GroupJudgeChs keeps whatever entries
                // it already had.
                if (ver == 0)
                {
                    UseBaseTemperature = breader.ReadBoolean();
                    BaseTemperature = breader.ReadDouble();
                    // Cleared first so that the stored lists replace the defaults instead of being
                    // appended to them.
                    GroupAmbients.Clear();
                    int count = breader.ReadInt32();
                    for (int ii = 0; ii < count; ii++)
                    {
                        string groupAmbientSetting = breader.ReadString();
                        GroupAmbientSetting groupAmbient = new GroupAmbientSetting();
                        groupAmbient.Parse(groupAmbientSetting);
                        GroupAmbients.Add(groupAmbient);
                    }

                    int restoreLen = breader.ReadInt32();
                    Byte[] restoreData = breader.ReadBytes(restoreLen);
                    StopCondition.RestoreData(restoreData);
                }
                else if (ver == 1)
                {
                    UseBaseTemperature = breader.ReadBoolean();
                    BaseTemperature = breader.ReadDouble();
                    GroupAmbients.Clear();

                    int count = breader.ReadInt32();
                    for (int ii = 0; ii < count; ii++)
                    {
                        string groupAmbientSetting = breader.ReadString();
                        GroupAmbientSetting groupAmbient = new GroupAmbientSetting();
                        groupAmbient.Parse(groupAmbientSetting);
                        GroupAmbients.Add(groupAmbient);
                    }

                    GroupJudgeChs.Clear();
                    count = breader.ReadInt32();
                    for (int ii = 0; ii < count; ii++)
                    {
                        string groupJudgeSetting = breader.ReadString();
                        GroupAmbientSetting groupJudgeCh = new GroupAmbientSetting();
                        groupJudgeCh.Parse(groupJudgeSetting);
                        GroupJudgeChs.Add(groupJudgeCh);
                    }

                    int stopCondLen = breader.ReadInt32();
                    Byte[] stopCondData = breader.ReadBytes(stopCondLen);
                    StopCondition.RestoreData(stopCondData);
                }

                breader.Close();
                memstream.Close();
            }
        }

        /// <summary>
        /// 恢复到试验被开始前的状态，此时试验的所有运行结果都被删除
        /// </summary>
        public void ResetStatusInfo()
        {
            // Only the status, confirmor, timestamps, Ext02 and the condition flag are reset; the
            // channel lists, base temperature and stop condition stay.
            Setting.Status = TestRunStatus.CREATED;
            Setting.Confirmor = "";
            Setting.CreateTime = DateTime.Now;
            Setting.UpdateTime = DateTime.Now;
            // Start and end go back to DateTime.MinValue, while creation and update times become
            // now.
            Setting.StartTime = DateTime.MinValue;
            Setting.EndTime = DateTime.MinValue;
            Setting.Ext02 = "";

            isConditionMeeted = false;
        }

        /// <summary>
        /// Writes nothing and returns false unless the status counts as finished; otherwise it
        /// fills obj with the header fields and the settings table and returns true.
        /// </summary>
        public virtual Boolean MakeReportData(String dataFolder, Newtonsoft.Json.Linq.JToken obj, SystemData sysData)
        {
            Boolean bMeet = false;
            if (TestRunnerStatusHelper.IsTestFinished(Setting.Status))
            {
                MakeInfoReportData(dataFolder, obj, sysData);
                MakeSettingReportData(dataFolder, obj, sysData);

                bMeet = true;
            }

            return bMeet;
        }

        /// <summary>
        /// Text fields pass through FormatStringForReport, and the owner and interval are looked up
        /// by id in the lists held by sysData.
        /// </summary>
        private void MakeInfoReportData(String dataFolder, Newtonsoft.Json.Linq.JToken obj, SystemData sysData)
        {
            obj["测试ID"] = Setting.ID.ToString();
            obj["项目名称"] = sysData.parentName;
            obj["测试名称"] = Setting.Name;
            obj["测试分类"] = DataConvertor.FormatStringForReport(Setting.Category);
            obj["产品名称"] = DataConvertor.FormatStringForReport(Setting.ProductName);
            obj["产品型号"] = DataConvertor.FormatStringForReport(Setting.ProductType);
            obj["产品分类"] = DataConvertor.FormatStringForReport(Setting.ProductCategory);
            obj["样品编号"] = DataConvertor.FormatStringForReport(Setting.SampleNo);
            obj["项目编号"] = DataConvertor.FormatStringForReport(Setting.ProjectNo);
            obj["档案编号"] = DataConvertor.FormatStringForReport(Setting.FileNo);

            if (UseBaseTemperature)
            {
                // Formatted with one decimal place.
                obj["基准温度"] = DataConvertor.FormatValueForReport(BaseTemperature.ToString(), 1) ;
            }
            else
            {
                obj["基准温度"] = "-";
            }
            obj["测试者"] = DataConvertor.FormatStringForReport(Setting.Tester);
            obj["确认者"] = DataConvertor.FormatStringForReport(Setting.Confirmor);
            obj["拥有者"] = DataConvertor.GetName(sysData.userList, (int)Setting.OwnerID);
            obj["创建时间"] = Setting.CreateTime.ToString("yyyy/MM/dd HH:mm:ss");
            obj["备注"] = DataConvertor.FormatStringForReport(Setting.Comment);
            // Interval is scaled by 1000 and truncated to int to form the lookup key, so 0.5 looks
            // up 500.
            obj["采集周期"] = DataConvertor.GetName(sysData.intervalList, (int)(Setting.Interval * 1000));

            // The picture entry is set only when the file exists under dataFolder, and it holds
            // only the file name.
            if (File.Exists(Path.Combine(dataFolder, Setting.MakeTrendPicFileName())) == true)
            {
                obj["趋势图片"] = Path.GetFileName(Setting.MakeTrendPicFileName());
            }
        }

        /// <summary>
        /// Needs at least four entries in Setting.Groups, GroupAmbients and GroupJudgeChs, because
        /// all three are indexed from 0 to 3. Groups with no channels add no rows.
        /// </summary>
        private void MakeSettingReportData(String dataFolder, Newtonsoft.Json.Linq.JToken obj, SystemData sysData)
        {
            JArray tableData = new JArray();
            obj["设定信息"] = tableData;

            int gi;
            for (gi = 0; gi < 4; gi++)
            {
                TestGroupSetting group = Setting.Groups[gi];
                GroupAmbientSetting groupAmbient = this.GroupAmbients[gi];
                GroupAmbientSetting judgeGroupAmbient = this.GroupJudgeChs[gi];

                if (group.Channels.Count > 0)
                {
                    // Group header
                    JArray groupHeader = new JArray();
                    // Every row has 18 cells: here a dash, the group label, seven dashes, eight
                    // dashes matching the four alarm type and value pairs, and a final dash for
                    // the judge column.
                    tableData.Add(groupHeader);
                    groupHeader.Add("-");
                    groupHeader.Add(String.Format(Resource.IDS_FmtGroup, (gi + 1), " ", group.Name));
                    groupHeader.Add("-");
                    groupHeader.Add("-");
                    groupHeader.Add("-");
                    groupHeader.Add("-");
                    groupHeader.Add("-");
                    groupHeader.Add("-");
                    groupHeader.Add("-");

                    for (int ai = 0; ai < 4; ai++)
                    {
                        groupHeader.Add("-");
                        groupHeader.Add("-");
                    }
                    groupHeader.Add("-");

                    // Channel data
                    for (int ci = 0; ci < group.Channels.Count; ci++)
                    {
                        JArray chData = new JArray();
                        tableData.Add(chData);

                        TestChannelSetting chSetting = group.Channels[ci];
                        Data.Core.ChannelInfo chInfo;
                        // A channel bound to a terminal takes its info from the terminal's
                        // channel; otherwise it comes from the channel set directly.
                        if (chSetting.Terminal != null)
                        {
                            chInfo = chSetting.Terminal.Channel.Channel;
                        }
                        else
                        {
                            chInfo = chSetting.Channel.Channel;
                        }

                        // ci is compared with the stored indexes, so each index refers to a
                        // position in this group's Channels.
                        if (groupAmbient.TagIndexList.Contains((short)ci) == true)
                        {
                            chData.Add(Resource.IDS_Yes);
                        }
                        else
                        {
                            chData.Add("");
                        }
                        chData.Add(chInfo.tagComment);
                        // Columns 3 and 4 hold the bench name and terminal name for a terminal, or
                        // else the device name and a label built from the device channel number.
                        if (chSetting.Terminal != null)
                        {
                            chData.Add(DataConvertor.GetName(sysData.benchList, (int)chSetting.BenchID));
                            chData.Add(chSetting.Terminal.TerminalName);
                        }
                        else
                        {
                            chData.Add(DataConvertor.GetName(sysData.deviceList, (int)chSetting.DevID));
                            chData.Add(ChannelLabelMaker.MakeDevChannelLabel((uint)chSetting.Channel.Channel.no));
                        }
                        chData.Add(chSetting.Name);

                        chData.Add(chInfo.unit);
                        chData.Add(chInfo.decimalPoint.ToString());
                        // A decimalPoint of 2 gives format F2, so a max of 12.345 prints as 12.35.
                        String fmtString = String.Format("F{0}", chInfo.decimalPoint);
                        chData.Add(chInfo.max.ToString(fmtString));
                        chData.Add(chInfo.min.ToString(fmtString));
                        // Four alarm slots, each a type label followed by a value; the value is
                        // blank when the slot's type is Null. alarmTypes and alarmValues need at
                        // least four entries.
                        for (int ai = 0; ai < 4; ai++)
                        {
                            String alarmlable = Data.Core.AlarmHelper.GetAlarmTypeLable((Data.Core.AlarmType)chInfo.alarmTypes[ai]);
                            chData.Add(alarmlable);
                            if (chInfo.alarmTypes[ai] != (int)Data.Core.AlarmType.Null)
                            {
                                chData.Add(chInfo.alarmValues[ai].ToString(fmtString));
                            }
                            else
                            {
                                chData.Add("");
                            }
                        }
                        // The last column is marked when the channel's position is in this group's
                        // judge list.
                        if (judgeGroupAmbient.TagIndexList.Contains((short)ci) == true)
                        {
                            chData.Add(Resource.IDS_Yes);
                        }
                        else
                        {
                            chData.Add("");
                        }
                    }
                }
            }
        }
    }

    public class GroupAmbientSetting
    {

        /// <summary>
        /// Channel positions within one group; order is kept and duplicates are not removed.
        /// </summary>
        public List<short> TagIndexList { get; set; }

        public GroupAmbientSetting()
        {
            TagIndexList = new List<short>();
        }

        /// <summary>
        /// Joins the indexes with commas, so [1, 3] becomes "1,3"; with no indexes the ","
        /// placeholder is trimmed away, giving an empty string.
        /// </summary>
        public override string ToString()
        {
            String str = "";

            foreach (short indexVal in TagIndexList)
            {
                str += indexVal.ToString() + ",";
            }

            if (str.Length == 0)
            {
                str = ",";
            }

            return str.Substring(0, str.Length - 1);
        }

        /// <summary>
        /// Replaces the list with each comma-separated field that parses as a short; blank or
        /// non-numeric fields are skipped, so an empty string gives an empty list and ToString
        /// output reads back unchanged.
        /// </summary>
        public void Parse(String setting)
        {
            TagIndexList.Clear();

            String[] fields = setting.Split(new char[] {','});
            foreach (String field in fields)
            {
                short val;
                if (short.TryParse(field, out val) == true)
                {
                    TagIndexList.Add(val);
                }
            }
        }
    }
}
