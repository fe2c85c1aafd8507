/*
 * Tests four subsystems through their public calls. DisplaySetting is checked for its save, load
 * and byte round trip and its mark bookkeeping. Math channels are computed by MathEngine over a
 * MemDataProvider. ResampleCSVFile writes resampled CSV lines. TrendWaveStatisticTestSetting
 * carries oscilloscope settings through a stored TestSetting. Each test builds its input in memory
 * or in a fresh temp directory, so no test depends on another. The extern alias makes
 * MelviRix.Math resolve from the assembly referenced as mathlib.
 */
extern alias mathlib;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MelviRix.Data.Core;
using MelviRix.Data.CSVFile;
using MelviRix.Data.Provider;
using MelviRix.Osci;
using MelviRix.Server.Test;
using MelviRix.Test.Base;
using MelviRix.Test.Logic;
using mathlib::MelviRix.Math;
using Newtonsoft.Json.Linq;
using Xunit;

namespace MelviRix.Tests
{
    public class DisplaySettingTests
    {
        /// <summary>
        /// Builds a layout with one group and one wave set away from their defaults, so a save and
        /// load that drops any of these fields fails the checks. The marks are added out of dataNo
        /// order (30, 10, 20), so the tests can tell insertion order from dataNo order.
        /// </summary>
        static DisplaySetting MakeLayout()
        {
            DisplaySetting setting = new DisplaySetting(50, DataHelper.NUM_WavePerGroup);
            setting.labelMode = LabelMode.fixedRevI;
            setting.showAlarm = true;
            GroupSetting group = setting.groups[2];
            group.use = true;
            group.groupName = "Group03";
            // A negative value, which the round trip must keep with its sign.
            group.dataPerLine = -100;
            WaveSetting wave = group.waves[4];
            wave.logicalChNo = 1073741825;
            wave.use = true;
            wave.scaleMax = 40;
            wave.color = GroupSetting.GetColor(4);
            wave.yAxis.type = AxisType.auto;
            wave.yAxis.titleMode = TitleMode.@fixed;
            wave.yAxis.tripUse[1] = true;
            wave.yAxis.tripValue[1] = -5.5;
            // The marks receive keys 0, 1 and 2 in the order they are added, as the delete test
            // below relies on.
            setting.AddMark(new DataMark() { dataNo = 30, groupMask = 1, comment = "a" });
            setting.AddMark(new DataMark() { dataNo = 10, groupMask = 3, comment = "b" });
            setting.AddMark(new DataMark() { dataNo = 20, groupMask = 2, comment = "c" });
            return setting;
        }

        [Fact]
        public void SavedLoadedAndSentAsBytesKeepsGroupsWavesAndMarks()
        {
            DisplaySetting setting = MakeLayout();
            string path = Path.Combine(TestHelper.NewTempDir(), "test_1_trend.pts");
            Assert.True(setting.Save(path));

            DisplaySetting loaded = new DisplaySetting(50, DataHelper.NUM_WavePerGroup);
            Assert.True(loaded.Load(path));
            // Equal byte images show that every field GetBytes(true) writes came back through Save
            // and Load, not only the fields checked one by one below.
            Assert.Equal(setting.GetBytes(true), loaded.GetBytes(true));
            WaveSetting wave = loaded.groups[2].waves[4];
            // Each expected literal is typed like its field, with the L suffix for the channel
            // number and 40.0 for the scale, because boxed values of different numeric types never
            // compare equal.
            Assert.Equal(new object[] { "Group03", -100, 1073741825L, 40.0, AxisType.auto, TitleMode.@fixed, -5.5, LabelMode.fixedRevI },
                new object[] { loaded.groups[2].groupName, loaded.groups[2].dataPerLine, wave.logicalChNo, wave.scaleMax, wave.yAxis.type, wave.yAxis.titleMode, wave.yAxis.tripValue[1], loaded.labelMode });
            // The comments come back in insertion order (a, b, c), not in dataNo order (10, 20,
            // 30).
            Assert.Equal(new[] { "a", "b", "c" }, loaded.dataMarks.Values.Select(m => m.comment));
            // A wave that MakeLayout never touched still holds -1 after the load.
            Assert.Equal(-1, loaded.groups[2].waves[5].logicalChNo);

            // a client's layout replaces the layout and leaves the marks
            DisplaySetting client = new DisplaySetting(50, DataHelper.NUM_WavePerGroup);
            client.groups[0].use = true;
            Assert.True(loaded.Parse(client.GetBytes(false), false));
            Assert.True(loaded.groups[0].use);
            Assert.False(loaded.groups[2].use);
            Assert.Equal(3, loaded.dataMarks.Count);

            // A five-byte buffer is refused, and the next assertion shows it left the layout
            // parsed just before unchanged.
            Assert.False(loaded.Parse(new byte[] { 9, 0, 0, 0, 1 }, true));
            Assert.True(loaded.groups[0].use);
        }

        [Fact]
        public void MarksKeepTheirKeysInOrderAndLoseGroupsOnDelete()
        {
            DisplaySetting setting = MakeLayout();
            // group 0 off the marks on 10..30: "a" is left in no group, "b" keeps group 1
            setting.DeleteMark(1, 10, 30);
            // Traced: "a" (dataNo 30, mask 1) drops to mask 0 and key 0 is removed. "b" (dataNo
            // 10, mask 3) drops to mask 2. "c" (dataNo 20, mask 2) is unchanged, so keys 1 and 2
            // remain.
            Assert.Equal(new[] { 1, 2 }, setting.dataMarks.Keys);
            Assert.Equal(2, setting.dataMarks[1].groupMask);
            setting.AddMark(new DataMark() { dataNo = 5, groupMask = 1 });
            // The new mark takes key 3, after the highest key so far, rather than reusing the
            // freed key 0.
            Assert.Equal(new[] { 1, 2, 3 }, setting.dataMarks.Keys);
            // With -1 as the group argument and the range 0..-1, every remaining mark is removed
            // here (dataNo 5, 10 and 20).
            setting.DeleteMark(-1, 0, -1);
            Assert.Empty(setting.dataMarks);
            setting.ResetMarks();
            setting.AddMark(new DataMark());
            // After ResetMarks, key numbering starts again from 0.
            Assert.Equal(0, setting.dataMarks.ElementAt(0).Key);
        }
    }

    public class MathTests
    {
        static readonly DateTime T0 = new DateTime(2024, 5, 1, 10, 0, 0);

        /// <summary>
        /// Makes count measured tags with indexes 0..count-1 and channel numbers 1..count. All of
        /// them use type 1032, the same type the CSV test uses with two-field records.
        /// </summary>
        static List<TagInfo> DoubleTags(int count)
        {
            return Enumerable.Range(0, count).Select(i => new TagInfo() { index = (short)i, channelInfo = new ChannelInfo() { no = i + 1, type = 1032 } }).ToList();
        }

        /// <summary>
        /// Lays out one data number the way AppendData takes it: for each tag, a ushort status and
        /// then the double value. A NaN value gets NoData in the status's high byte, which is where
        /// the tests read DataStatus back with status &gt;&gt; 8.
        /// </summary>
        static byte[] Record(params double[] values)
        {
            MemoryStream stream = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(stream);
            foreach (double v in values)
            {
                bw.Write(Double.IsNaN(v) ? (ushort)((int)DataStatus.NoData << 8) : (ushort)0);
                bw.Write(v);
            }
            return stream.ToArray();
        }

        [Fact]
        public void AMathChannelIsComputedFromTwoChannels()
        {
            MathConfig config = new MathConfig();
            Assert.True(config.LoadMathSetting("[{\"tagNo\":\"M1\",\"unit\":\"V\",\"max\":500,\"expression\":\"[0] * 2 + [1]\"},{\"tagNo\":\"M2\",\"expression\":\"[2] / 10\"}]"));
            // numbered after the measured channels, as the test does
            for (int i = 0; i < config.TagList.Count; i++)
            {
                // The measured tags hold indexes 0 and 1, so M1 gets 2 and M2 gets 3, and the [2]
                // in M2's expression refers to M1's result.
                config.TagList[i].tagInfo.index = (short)(2 + i);
            }
            Assert.Equal(500, config.TagList[0].tagInfo.channelInfo.max);

            MemDataProvider meas = new MemDataProvider(DoubleTags(2), 0, T0, 1, 100, true);
            MathEngine engine = new MathEngine();
            // The returned provider carries the measured tags followed by the math tags, which
            // gives four tags here.
            IDataProvider full = engine.Setup(meas, config, new MathCalculation(false), 100, null);
            engine.StartMath(true);
            // Two records appended at 5 fill data numbers 5 and 6. Number 6 holds tag0 = 2 and
            // tag1 = 20, so M1 = 2 * 2 + 20 = 24 and M2 = 24 / 10 = 2.4.
            meas.AppendData(5, Record(1, 10).Concat(Record(2, 20)).ToArray());
            engine.Execute();
            meas.AppendData(7, Record(3, Double.NaN));
            engine.Execute();

            // OriginNo is the first appended number (5). NextNo is one past number 7, the last
            // append, which gives 8.
            Assert.Equal(new long[] { 5, 8, 4 }, new[] { full.OriginNo, full.NextNo, full.TagNum });
            double value;
            ushort status;
            Assert.True(full.GetData(2, 6, out value, out status));
            Assert.Equal(new object[] { 24.0, (ushort)0 }, new object[] { value, status });
            Assert.True(full.GetData(3, 6, out value, out status));
            Assert.Equal(2.4, value, 9);
            // Tag 0 at number 7 is the measured value 3, unchanged by the math pass.
            Assert.True(full.GetData(0, 7, out value, out status));
            Assert.Equal(3.0, value);
            // an input without data makes both results Invalid
            full.GetData(3, 7, out value, out status);
            Assert.Equal(DataStatus.Invalid, (DataStatus)(status >> 8));

            // An entry without an expression is refused, and so is text that is not JSON.
            Assert.False(new MathConfig().LoadMathSetting("[{\"tagNo\":\"M1\"}]"));
            Assert.False(new MathConfig().LoadMathSetting("not json"));
        }
    }

    public class ResampleCSVFileTests
    {
        /// <summary>
        /// The head once, then one line per resampled data number from the first whole minute.
        /// </summary>
        [Fact]
        public void WritesTheHeadAndOneLinePerResampledDataNumber()
        {
            List<TagInfo> tags = new List<TagInfo>()
            {
                new TagInfo() { index = 0, channelInfo = new ChannelInfo() { tagNo = "CH01", tagComment = "Motor, top", unit = "℃", decimalPoint = 1, type = 1032 } },
                new TagInfo() { index = 1, channelInfo = new ChannelInfo() { tagNo = "CH02", unit = "V", decimalPoint = 3, type = 1032 } }
            };
            // The rows are half a second apart, and the start lies 45 s into its minute.
            MemDataProvider provider = new MemDataProvider(tags, 0, new DateTime(2024, 5, 1, 10, 0, 45), 0.5, 1000, true);
            MemoryStream stream = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(stream);
            // Forty rows are written. For each row, tag 0 gets status 0 and the value 20 + i / 10,
            // and tag 1 gets its status and the value i * 0.25. Only row 30 flags tag 1 as
            // PlusOver.
            for (int i = 0; i < 40; i++)
            {
                bw.Write((ushort)0);
                bw.Write(20 + i / 10.0);
                bw.Write(i == 30 ? (ushort)((int)DataStatus.PlusOver << 8) : (ushort)0);
                bw.Write(i * 0.25);
            }
            provider.AppendData(0, stream.ToArray());

            string path = Path.Combine(TestHelper.NewTempDir(), "resample.csv");
            ResampleCSVFile resampler = new ResampleCSVFile();
            // The 2 sets the spacing of the written lines in seconds. Open, update and close must
            // run in this order, and the file is read only after CloseResampler.
            resampler.OpenResampler(provider, 2, path);
            resampler.UpdateResampler(provider);
            resampler.CloseResampler();

            // Traced: the first whole minute is 15 s after the start, which is row 30, giving 23.0
            // and the flagged +OVER. Rows 34 and 38 follow 2 s apart, giving 23.4 and 8.500, then
            // 23.8 and 9.500. The column head shows the tag comment when it is set, else the tag
            // number, followed by the unit in brackets. The head is quoted because the comment
            // contains a comma.
            Assert.Equal(new[]
            {
                "Start Time,2024/05/01 10:01:00",
                "Start User,",
                "Stop User,",
                "Time,\"Motor, top [℃]\",CH02 [V]",
                "2024/05/01 10:01:00.000,23.0,+OVER",
                "2024/05/01 10:01:02.000,23.4,8.500",
                "2024/05/01 10:01:04.000,23.8,9.500"
            }, File.ReadAllLines(path));
            // Open returns false when the target folder does not exist. Here the folder would sit
            // under a file path.
            Assert.False(new CSVWriter(new CSVFileSetting()).Open(Path.Combine(path, "no folder", "x.csv")));
        }
    }

    public class TestLogicTests
    {
        [Fact]
        public void AWaveTestKeepsItsOscilloscopeSettingsInItsExtData()
        {
            JObject template = JObject.Parse("{\"指标\":[],\"参数\":[],\"示波器\":{\"通道\":4,\"时基\":\"1ms\"}}");
            TrendWaveStatisticTestSetting wave = new TrendWaveStatisticTestSetting(template, null);
            TestSetting stored = wave.GetCompleteSetting();

            // Rebuilding from the stored TestSetting gives the same device bytes, and those bytes
            // differ from a default OsciDevice. This shows the template's oscilloscope values were
            // carried in the stored setting.
            TrendWaveStatisticTestSetting restored = new TrendWaveStatisticTestSetting(stored);
            Assert.Equal(wave.Device.GetBytes(), restored.Device.GetBytes());
            Assert.NotEqual(new OsciDevice().GetBytes(), restored.Device.GetBytes());

            // foreign bytes leave the settings as they were; a later template overlays its values
            OsciDevice device = restored.Device;
            Assert.False(device.Parse(new byte[] { 1, 2, 3 }));
            // A template that names only one key changes that key alone. The expected device below
            // is built from both keys to show that the other key kept its earlier value.
            Assert.True(device.Parse(JObject.Parse("{\"示波器\":{\"时基\":\"2ms\"}}")));
            OsciDevice expected = new OsciDevice();
            expected.Parse(JObject.Parse("{\"示波器\":{\"通道\":4,\"时基\":\"2ms\"}}"));
            Assert.Equal(expected.GetBytes(), device.GetBytes());
            // A token that is a JSON array rather than an object is refused.
            Assert.False(device.Parse(template["指标"]));

            // the resources of MelviRix.Test.Logic are found
            Assert.Equal("(No Data)", DataConvertor.FormatStringForReport(""));
        }
    }
}
