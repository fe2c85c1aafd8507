/*
 * Unit tests that run without a server. They cover the TestRunStatus helpers and masks, the
 * survival of a combined status through DataContract serialization, the nesting and timeout of the
 * lock wrappers, and TestSetting cloning, alarm detection and data file naming. MakeSetting builds
 * the one group with a direct channel and a terminal channel that three of the tests start from.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Threading;
using MelviRix.Data.Core;
using MelviRix.Test.Base;
using Xunit;

namespace MelviRix.Tests
{
    public class TestRunStatusTests
    {
        /// <summary>
        /// Each row gives a status and the expected created, running, finished and pausing results.
        /// The condition-matched bits never change the base mode, PAUSING counts only alongside
        /// FINISHED, and CANCELED and Unknown give false for all four.
        /// </summary>
        [Theory]
        [InlineData(TestRunStatus.CREATED, true, false, false, false)]
        [InlineData(TestRunStatus.RUNNING, false, true, false, false)]
        [InlineData(TestRunStatus.RUNNING | TestRunStatus.START_COND_MATCHED | TestRunStatus.STOP_COND_MATCHED, false, true, false, false)]
        [InlineData(TestRunStatus.FINISHED, false, false, true, false)]
        [InlineData(TestRunStatus.FINISHED | TestRunStatus.STOP_COND_MATCHED, false, false, true, false)]
        [InlineData(TestRunStatus.FINISHED | TestRunStatus.PAUSING, false, false, true, true)]
        [InlineData(TestRunStatus.CANCELED, false, false, false, false)]
        [InlineData(TestRunStatus.Unknown, false, false, false, false)]
        public void HelpersReadTheBaseModeAndThePausingBit(TestRunStatus status, bool created, bool running, bool finished, bool pausing)
        {
            Assert.Equal(created, TestRunnerStatusHelper.IsTestCreated(status));
            Assert.Equal(running, TestRunnerStatusHelper.IsTestRunning(status));
            Assert.Equal(finished, TestRunnerStatusHelper.IsTestFinished(status));
            Assert.Equal(pausing, TestRunnerStatusHelper.IsTestPausing(status));
        }

        [Fact]
        public void MasksSplitTheFieldsAsTheServerReadsThem()
        {
            TestRunStatus status = TestRunStatus.RUNNING | TestRunStatus.STOP_COND_MATCHED | TestRunStatus.START_COND_MATCHED;
            // DualIntervalTest and ManualTest test the base mode as ((int)Status & 0x0F) == 2.
            Assert.Equal(2, (int)status & 0x0F);
            // MASK_BASEMODE keeps RUNNING and drops both condition bits.
            Assert.Equal(TestRunStatus.RUNNING, status & TestRunStatus.MASK_BASEMODE);
            // MASK_STOPMODE keeps STOP_COND_MATCHED but drops START_COND_MATCHED, so the two
            // condition bits fall in different fields.
            Assert.Equal(TestRunStatus.STOP_COND_MATCHED, status & TestRunStatus.MASK_STOPMODE);
            Assert.Equal(TestRunStatus.PAUSING, (TestRunStatus.FINISHED | TestRunStatus.PAUSING) & TestRunStatus.MASK_STOPMODE);

            // A combined status must travel in a data contract (GetTestStatus, TestNode.Status).
            TestNode node = new TestNode { Status = TestRunStatus.FINISHED | TestRunStatus.PAUSING | TestRunStatus.STOP_COND_MATCHED };
            // The serializer is built for the base type Node while a TestNode is written, so the
            // round trip also needs the derived type to come back, as the cast checks.
            DataContractSerializer serializer = new DataContractSerializer(typeof(Node));
            using (MemoryStream stream = new MemoryStream())
            {
                serializer.WriteObject(stream, node);
                // Rewinds the stream so ReadObject starts at the written data.
                stream.Position = 0;
                Assert.Equal(node.Status, ((TestNode)serializer.ReadObject(stream)).Status);
            }
        }

        [Fact]
        public void ReaderLockNestsInsideTheWriterLockOfTheSameThread()
        {
            ReaderWriterLock rwLock = new ReaderWriterLock();
            // With ReaderWriterLock, a reader request from the thread that holds the writer lock
            // is granted without blocking, so the inner wrapper must not deadlock.
            using (new WriterLockWrapper(rwLock, 1000))
            {
                using (new ReaderLockWrapper(rwLock, 1000))
                {
                }
                // Releasing the inner reader wrapper must leave the writer lock held until the
                // outer wrapper is disposed.
                Assert.True(rwLock.IsWriterLockHeld);
            }
            Assert.False(rwLock.IsWriterLockHeld);

            bool timedOut = false;
            using (new ReaderLockWrapper(rwLock, 1000))
            {
                // While this thread holds a reader lock, the other thread's writer request times
                // out after 100 ms; ReaderWriterLock reports that with ApplicationException.
                Thread other = new Thread(() =>
                {
                    try { new WriterLockWrapper(rwLock, 100).Dispose(); }
                    catch (ApplicationException) { timedOut = true; }
                });
                other.Start();
                // Joining inside the using keeps the reader lock held for the other thread's whole
                // attempt, and makes its write to timedOut visible before the assertion.
                other.Join();
            }
            Assert.True(timedOut);
        }
    }

    public class TestSettingTests
    {
        /// <summary>
        /// Builds one group with two channels. T1 uses a device channel directly. T2 reaches a
        /// device channel through terminal X1, and that channel has alarm type High at index 1.
        /// </summary>
        private static TestSetting MakeSetting()
        {
            TestSetting setting = new TestSetting { ID = 12, Name = "a_b test" };
            TestGroupSetting group = new TestGroupSetting { Name = "Group01" };
            group.Channels.Add(new TestChannelSetting { Name = "T1", DevID = 3, Channel = new DeviceChannelSetting { DevID = 3, Channel = new ChannelInfo { no = 1 } } });
            ChannelInfo terminalChannel = new ChannelInfo { no = 2 };
            terminalChannel.alarmTypes[1] = (short)AlarmType.High;
            group.Channels.Add(new TestChannelSetting { Name = "T2", BenchID = 4, Terminal = new TerminalSetting { BenchID = 4, TerminalName = "X1", Channel = new DeviceChannelSetting { DevID = 5, Channel = terminalChannel } } });
            setting.Groups.Add(group);
            return setting;
        }

        [Fact]
        public void CloneSharesNoGroupOrChannelWithItsSource()
        {
            TestSetting source = MakeSetting();
            // The changes below to the clone's group list, channel list and a terminal channel's
            // max must not reach the source, which shows the copy is deep down to ChannelInfo.
            TestSetting clone = source.CloneTest();

            // What DAQTestBase.FilterGA10Channels does to its clone.
            clone.Groups[0].Channels.RemoveAt(0);
            clone.Groups[0].Channels[0].Terminal.Channel.Channel.max = 99;
            clone.Groups.Add(new TestGroupSetting());

            Assert.Single(source.Groups);
            Assert.Equal(2, source.Groups[0].Channels.Count);
            Assert.Equal(0, source.Groups[0].Channels[1].Terminal.Channel.Channel.max);
            Assert.Equal("X1", clone.Groups[0].Channels[0].Terminal.TerminalName);
            Assert.Equal(12, clone.ID);
            Assert.Equal(TestRunStatus.CREATED, clone.Status);
        }

        [Fact]
        public void AlarmIsSetWhenAnyChannelDirectOrThroughATerminalHasOne()
        {
            TestSetting setting = MakeSetting();
            // True only because of T2's terminal channel, since T1's channel has no alarm set.
            Assert.True(setting.IsAlarmSetted());

            setting.Groups[0].Channels[1].Terminal.Channel.Channel.alarmTypes[1] = (short)AlarmType.Null;
            // Setting index 1 back to AlarmType.Null leaves no alarm anywhere, so Null counts as
            // unset.
            Assert.False(setting.IsAlarmSetted());

            setting.Groups[0].Channels[0].Channel.Channel.alarmTypes[3] = (short)AlarmType.Low;
            // An alarm at any index of a direct channel is enough.
            Assert.True(setting.IsAlarmSetted());
        }

        [Fact]
        public void FileNamesParseBackToTheTestIdAsTheRecoveryToolReadsThem()
        {
            TestSetting setting = MakeSetting();
            string root = TestHelper.NewTempDir();

            // ProTESTFileRecovery: the id is the second '_' part of a .ptf and of its .mrk, and
            // the mark's path begins with the data file's path.
            string dataFile = Path.Combine(root, "temp", setting.MakeTrendDataFileName());
            // The mark file's name is the data file's full name plus .mrk, so its path starts with
            // the data file's path.
            string markFile = dataFile + ".mrk";
            Assert.Equal(".ptf", Path.GetExtension(dataFile));
            // Part 1 of the file name split on '_' still parses to 12, even though the test name
            // contains an underscore.
            Assert.Equal(12L, Int64.Parse(Path.GetFileName(dataFile).Split('_')[1]));
            Assert.Equal(12L, Int64.Parse(Path.GetFileName(markFile).Split('_')[1]));
            Assert.StartsWith(dataFile, markFile);

            // The dual file is "<main>-2.ptf".
            string dual = setting.MakeDualTrendDataFileName();
            // The dual file keeps the main name without extension and adds -2.ptf, so the same
            // split still yields the ID.
            Assert.Equal(Path.GetFileNameWithoutExtension(dataFile) + "-2.ptf", dual);
            Assert.Equal(12L, Int64.Parse(dual.Split('_')[1]));

            // The relative folder is appended to the data root as written.
            string rel = setting.MakeRelativeFilePath();
            // Starting and ending with a separator lets root + rel + file name be joined by plain
            // string concatenation, as the rest of this test and the server tests do.
            Assert.Equal(Path.DirectorySeparatorChar, rel[0]);
            Assert.Equal(Path.DirectorySeparatorChar, rel[rel.Length - 1]);
            Directory.CreateDirectory(root + rel);
            // Writes at root plus MakeTrendDataFilePath and then finds the file under root + rel,
            // so that path is the relative folder followed by the file name.
            File.WriteAllText(root + setting.MakeTrendDataFilePath(), "");
            Assert.True(File.Exists(Path.Combine(root + rel, setting.MakeTrendDataFileName())));
        }
    }
}
