/*
 * Tests that run tests end to end through the shared client against the fixture's DemoMode server.
 * Every test starts with a fresh login and two new demo devices, and most tests log out at the
 * end. The small helpers wrap one client call each and assert it returns None. One test starts
 * separate copies of the server and recovery programs on a port of their own, kills the server
 * while tests are recording, and checks after a restart that recording continues in the same file.
 * For that test the shared TestServiceExecutor is opened and closed against each server process in
 * turn.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using DAQTestServer;
using MelviRix.Data.Core;
using MelviRix.Data.Provider;
using MelviRix.Message;
using MelviRix.Test.Base;
using MelviRix.Test.Condition;
using MelviRix.Test.Logic;
using MelviRix.TestServer;
using Xunit;

namespace MelviRix.Tests
{
    /// <summary>
    /// Running tests through the real client against the started server in DemoMode: tests on two
    /// demo devices (A: 6 channels, channel 3 a slope 9 + n, channel 6 manual; B: 3 channels).
    /// </summary>
    [Collection("ConfigData")]
    public class TestRunOperationTests : IClassFixture<ServerFixture>
    {
        private readonly ServerFixture server;
        private readonly DeviceSetting a;
        private readonly DeviceSetting b;

        /// <summary>
        /// xUnit constructs the class again for each test, so every test logs in and gets its own
        /// pair of uniquely named devices.
        /// </summary>
        public TestRunOperationTests(ServerFixture server)
        {
            this.server = server;
            Assert.Equal(ErrorCode.None, server.Login());
            a = AddDevice("DemoA", 6);
            b = AddDevice("DemoB", 3);
        }

        /// <summary>A demo device as the client adds it, read back with its channels.</summary>
        private static DeviceSetting AddDevice(string name, int channels)
        {
            // A random six-character suffix keeps device names unique across tests; reading the
            // device back after Add gives the channels with the IDs the server assigned.
            DeviceSetting device = DeviceOperationTests.NewDevice(name + Guid.NewGuid().ToString("N").Substring(0, 6), "Ethernet,192.168.1.1,34596,YOKOGAWA-VZ20X,1,1000,10000,,,", channels);
            return DeviceOperationTests.Get(DeviceOperationTests.Add(device));
        }

        /// <summary>A test of the kind as the client adds it under the seeded test folder; it gets its ID.</summary>
        private static long AddTest(TestSetting setting, string className = null)
        {
            setting.Name = "Test" + Guid.NewGuid().ToString("N").Substring(0, 6);
            setting.Type = (long)NodeType.TestNode;
            // Every test goes under parent ID 2 as a TestFolder child; the name gets a random
            // suffix so repeated runs do not collide.
            setting.ParentID = 2;
            setting.ParentType = (long)NodeType.TestFolder;
            setting.ClassName = className;
            long id = 0;
            Assert.Equal(ErrorCode.None, Execute(c => c.AddTest(setting, out id)));
            // Writes the assigned ID back into the setting, because the data file names built
            // later are derived from it.
            setting.ID = id;
            return id;
        }

        private static TestNode Node(long id)
        {
            TestNode node = null;
            Assert.Equal(ErrorCode.None, Execute(c => c.GetTestNode(id, out node)));
            return node;
        }

        /// <summary>
        /// Returns the code instead of asserting it, so tests can also expect error codes.
        /// </summary>
        private static ErrorCode Execute(Action<TestServiceClient> act)
        {
            return TestServiceExecutor.Execute(act);
        }

        private static TestSetting Open(long id)
        {
            TestSetting setting = null;
            Assert.Equal(ErrorCode.None, Execute(c => c.OpenTest(id, 0, out setting)));
            return setting;
        }

        private static TestRunStatus Status(long id)
        {
            TestRunStatus status = TestRunStatus.Unknown;
            Assert.Equal(ErrorCode.None, Execute(c => c.GetTestStatus(id, out status)));
            return status;
        }

        /// <summary>
        /// Returns only the end of the recorded range; the start is discarded.
        /// </summary>
        private static long DataEnd(long id)
        {
            long start = -1, end = -1;
            Assert.Equal(ErrorCode.None, Execute(c => c.GetTestDataRange(id, out start, out end)));
            return end;
        }

        /// <summary>
        /// Joins by plain concatenation because the relative path starts and ends with a separator.
        /// </summary>
        private string DataFile(TestSetting setting)
        {
            return server.DataFolder + setting.MakeRelativeFilePath() + setting.MakeTrendDataFileName();
        }

        [Fact]
        public void ATestOnTwoDemoDevicesRecordsIsPausedResumedAndStoppedThroughTheClient()
        {
            // tags: A slope, A manual, B sine
            long id = AddTest(EngineTests.Setting(0, 0.1, new[] { a.Channels[2], a.Channels[5], b.Channels[0] }));
            TestSetting setting = Open(id);
            Assert.Equal(id, setting.ID);
            // A second OpenTest from the same session is refused with AlreadyOpen.
            Assert.Equal(ErrorCode.AlreadyOpen, Execute(c => c.OpenTest(id, 0, out TestSetting again)));
            // the opened test takes an updated setting
            setting.Comment = "updated while open";
            // UpdateTestSilently changes the opened test in place, and GetOpenedTestSetting then
            // returns the new comment.
            Assert.Equal(ErrorCode.None, Execute(c => c.UpdateTestSilently(setting)));
            TestSetting opened = null;
            Assert.Equal(ErrorCode.None, Execute(c => c.GetOpenedTestSetting(id, out opened)));
            Assert.Equal("updated while open", opened.Comment);
            Assert.Equal(ErrorCode.None, Execute(c => c.StartTest(id)));
            Assert.Equal(TestRunStatus.RUNNING, Status(id));
            List<TestNode> running = null;
            ServerInfo info = null;
            Assert.Equal(ErrorCode.None, Execute(c => c.GetRunningTestList(out running)));
            Assert.Contains(running, n => n.ID == id && n.Status == TestRunStatus.RUNNING);
            Assert.Equal(ErrorCode.None, Execute(c => c.GetServerInfo(out info)));
            // The server's running-test count must equal the length of the running list.
            Assert.Equal(running.Count, info.RunningTestNum);

            // each poll asks from after the end the one before returned
            long start = 0, end = -1, previousEnd = -1;
            MemDataProvider data = null;
            for (int i = 0; i < 3; i++)
            {
                // Waits until at least three records, start through start + 2, exist before
                // asking.
                Assert.True(TestHelper.WaitFor(() => DataEnd(id) >= start + 2));
                Assert.Equal(ErrorCode.None, Execute(c => c.GetTestData(id, ref start, ref end, out data)));
                // Checks that start comes back unchanged as previousEnd + 1 and that OriginNo
                // equals it, and that NextNo is end + 1: on the first pass start is 0, and an end
                // of 7 gives NextNo 8.
                Assert.Equal(new[] { previousEnd + 1, start, end + 1 }, new[] { start, data.OriginNo, data.NextNo });
                Assert.True(end > start);
                for (long n = start; n <= end; n++)
                {
                    // Tag 0 is device A's channel 3, whose value at record n is (9 + n) % 100; for
                    // example, record 95 reads 4.
                    Assert.Equal((9 + n) % 100, EngineTests.Value(data, 0, n));
                }
                previousEnd = end;
                start = end + 1;
                end = -1;
            }
            List<DeviceCommStatus> devices = null;
            // One state per device in the test, so two are expected, and the list can take a
            // moment to fill.
            Assert.True(TestHelper.WaitFor(() => Execute(c => c.GetTestDevState(id, out devices)) == ErrorCode.None && devices.Count == 2));
            Assert.All(devices, d => Assert.Equal(DeviceCommStatus.OK, d));

            // marks
            List<DataMark> marks = null;
            int first = -1, last = -1;
            Assert.Equal(ErrorCode.None, Execute(c => c.AppendTestMark(id, new DataMark { dataNo = 5, groupMask = 3, comment = "m5" })));
            Assert.Equal(ErrorCode.None, Execute(c => c.AppendTestMark(id, new DataMark { dataNo = 7, groupMask = 1, comment = "m7" })));
            // With first and last at -1, all marks are returned, and the ref values come back as
            // index 0 and index 1.
            Assert.Equal(ErrorCode.None, Execute(c => c.GetTestMark(id, ref first, ref last, out marks)));
            Assert.Equal(new object[] { 0, 1, "m5", "m7" }, new object[] { first, last, marks[0].comment, marks[1].comment });
            // Afterwards a single mark is left, at dataNo 5 with groupMask 2 instead of 3; m7,
            // whose groupMask was 1, is gone.
            Assert.Equal(ErrorCode.None, Execute(c => c.DeleteTestMark(id, 1, 0, -1)));
            // Both values were overwritten through ref by the previous call, so they are reset to
            // ask for all marks again.
            first = -1;
            last = -1;
            Assert.Equal(ErrorCode.None, Execute(c => c.GetTestMark(id, ref first, ref last, out marks)));
            Assert.Equal(new object[] { 5L, 2L }, new object[] { marks.Single().dataNo, marks.Single().groupMask });

            // the display setting saved and read back
            byte[] bytes = null;
            Assert.Equal(ErrorCode.None, Execute(c => c.GetTestDisplaySetting(id, out bytes)));
            // Parses the server's bytes, changes the first group's name and autoY, saves them, and
            // parses a fresh read to confirm both values survived.
            var display = new DisplaySetting(50, DataHelper.NUM_WavePerGroup);
            Assert.True(display.Parse(bytes, false));
            display.groups[0].groupName = "Temperatures";
            display.autoY = true;
            Assert.Equal(ErrorCode.None, Execute(c => c.UpdateTestDisplaySetting(id, display.GetBytes(false))));
            Assert.Equal(ErrorCode.None, Execute(c => c.GetTestDisplaySetting(id, out bytes)));
            display = new DisplaySetting(50, DataHelper.NUM_WavePerGroup);
            Assert.True(display.Parse(bytes, false));
            Assert.Equal(new object[] { "Temperatures", true }, new object[] { display.groups[0].groupName, display.autoY });

            // a value written to the manual channel comes back in the data
            Assert.Equal(ErrorCode.None, Execute(c => c.WriteTestData(id, 1, 42)));
            Assert.True(TestHelper.WaitFor(() =>
            {
                // Starting from the current end with to -1, the test fetches the newest records
                // and checks tag 1 at the returned last index, retrying until 42 appears.
                long from = DataEnd(id), to = -1;
                return Execute(c => c.GetTestData(id, ref from, ref to, out data)) == ErrorCode.None && data != null && EngineTests.Value(data, 1, to) == 42;
            }));

            // pause and resume: one recording in one numbering
            Assert.Equal(ErrorCode.None, Execute(c => c.PauseTest(id)));
            // A paused test reports FINISHED together with PAUSING and leaves the running list.
            Assert.Equal(TestRunStatus.FINISHED | TestRunStatus.PAUSING, Status(id));
            Assert.Equal(ErrorCode.None, Execute(c => c.GetRunningTestList(out running)));
            Assert.DoesNotContain(running, n => n.ID == id);
            // The record count in the data file at the moment of the pause; after the resume the
            // range must pass it by 10.
            long paused = DataFileTests.ReadFile(DataFile(setting)).FileDataNum;
            Assert.Equal(ErrorCode.None, Execute(c => c.ResumeTest(id)));
            Assert.Equal(TestRunStatus.RUNNING, Status(id));
            Assert.True(TestHelper.WaitFor(() => DataEnd(id) >= paused + 10));

            Assert.Equal(ErrorCode.None, Execute(c => c.StopTest(id)));
            Assert.Equal(TestRunStatus.FINISHED, Status(id));
            Assert.Equal(TestRunStatus.FINISHED, Node(id).Status);
            FileDataProvider file = DataFileTests.ReadFile(DataFile(setting));
            // The final file holds at least paused + 10 records, so resuming continued the same
            // file and numbering.
            Assert.InRange(file.FileDataNum, paused + 10, 1000);
            Assert.Equal(3, file.TagNum);
            // Nothing is left in the temp folder once the test has stopped.
            Assert.Empty(Directory.GetFiles(Path.Combine(server.DataFolder, "temp")));

            Assert.Equal(ErrorCode.None, Execute(c => c.CloseTest(id)));
            TestRunStatus status;
            // After CloseTest the test is no longer open, so a status query returns NotOpen.
            Assert.Equal(ErrorCode.NotOpen, Execute(c => c.GetTestStatus(id, out status)));
            Assert.Equal(ErrorCode.None, Execute(c => c.Logout()));
        }

        [Fact]
        public void ATempUpTestLeftRunningStopsItselfTellsTheClientsAndIsLetGo()
        {
            var tempUp = new TempUpTestSetting() { Setting = EngineTests.Setting(0, 0.05, new[] { a.Channels[2], b.Channels[0] }) };
            // Tag 0, device A's channel 3, is the channel that group 0's stop condition judges.
            tempUp.GroupJudgeChs[0].TagIndexList.Add(0);
            tempUp.StopCondition = new ConditionSetting() { Type = ConditionType.TempUpWithoutTime, SampleDataNum = 2, SampleDataInterval = 1, WithoutTempUp = false };
            long id = AddTest(tempUp.GetCompleteSetting(), nameof(TempUpTestSetting));
            TestSetting setting = Open(id);
            Assert.Equal(ErrorCode.None, Execute(c => c.StartTest(id)));
            // Closing right after the start leaves the test running on the server with no client
            // holding it open.
            Assert.Equal(ErrorCode.None, Execute(c => c.CloseTest(id)));
            Assert.Equal(TestRunStatus.RUNNING, Status(id));

            // Waits for the stop condition to end the test; the final status carries
            // STOP_COND_MATCHED beside FINISHED.
            Assert.True(TestHelper.WaitFor(() => TestRunnerStatusHelper.IsTestFinished(Node(id).Status)));
            Assert.Equal(TestRunStatus.FINISHED | TestRunStatus.STOP_COND_MATCHED, Node(id).Status);
            Assert.True(File.Exists(DataFile(setting)));
            List<InstantMessage> messages = null;
            Assert.Equal(ErrorCode.None, Execute(c => c.GetInstantMessage(0, -1, out messages)));
            // The automatic stop is announced to clients with IMAutoStop for this test's ID.
            Assert.Contains(messages, m => m.ObjectID == id && m.Code == InstantMessageCode.IMAutoStop);
            TestRunStatus status;
            // Once stopped, the server closes the test by itself, so it reports NotOpen and can
            // then be deleted.
            Assert.True(TestHelper.WaitFor(() => Execute(c => c.GetTestStatus(id, out status)) == ErrorCode.NotOpen));
            Assert.Equal(ErrorCode.None, Execute(c => c.DeleteTest(id)));
            Assert.Equal(ErrorCode.None, Execute(c => c.Logout()));
        }

        [Fact]
        public void ADualIntervalTestServesBothSeries()
        {
            // The first array is the main group and the second the dual group, recorded at
            // DualInterval 0.1 beside the main interval of 0.05.
            var dual = new DualIntervalTestSetting() { Setting = EngineTests.Setting(0, 0.05, new[] { a.Channels[2] }, new[] { a.Channels[0], b.Channels[2] }), DualInterval = 0.1 };
            dual.StoreExtData();
            long id = AddTest(dual.Setting, nameof(DualIntervalTestSetting));
            TestSetting setting = Open(id);
            Assert.Equal(ErrorCode.None, Execute(c => c.StartTest(id)));
            long start = -1, end = -1;
            // Waits until the dual series has reached at least record 10.
            Assert.True(TestHelper.WaitFor(() => Execute(c => c.GetDualTestDataRange(id, out start, out end)) == ErrorCode.None && end >= 10));

            MemDataProvider data = null;
            long from = 2, to = 8;
            Assert.Equal(ErrorCode.None, Execute(c => c.GetDualTestData(id, ref from, ref to, out data)));
            // The asked range 2..8 comes back unchanged, with OriginNo 2, NextNo 9 (to + 1) and
            // the dual interval 0.1.
            Assert.Equal(new object[] { 2L, 8L, 2L, 9L, 0.1 }, new object[] { from, to, data.OriginNo, data.NextNo, data.Interval });
            // the dual channels are numbered after the main one
            Assert.Equal(new[] { 1, 2 }, data.Tags.Select(t => t.channelInfo.no));
            Assert.Equal(ErrorCode.None, Execute(c => c.GetDualTestAllData(id, out data)));
            // NextNo - 1 is the last record of the dual series.
            Assert.InRange(data.NextNo - 1, 10, 1000);
            byte[] raw = null;
            from = 0;
            to = 9;
            Assert.Equal(ErrorCode.None, Execute(c => c.GetDualTestRawData(id, ref from, ref to, out raw)));
            // The range end comes back as 9.
            Assert.Equal(9L, to);
            Assert.NotNull(raw);

            from = 0;
            to = 9;
            Assert.Equal(ErrorCode.None, Execute(c => c.GetTestData(id, ref from, ref to, out data)));
            // The main series has only its one tag and its own interval, 0.05.
            Assert.Equal(new object[] { 1, 0.05 }, new object[] { data.TagNum, data.Interval });
            // Pausing is refused with NotPermit for this test class.
            Assert.Equal(ErrorCode.NotPermit, Execute(c => c.PauseTest(id)));

            Assert.Equal(ErrorCode.None, Execute(c => c.StopTest(id)));
            Assert.True(File.Exists(DataFile(setting)));
            // Stopping leaves both the main data file and the -2 dual file in the test's folder.
            Assert.True(File.Exists(server.DataFolder + setting.MakeRelativeFilePath() + setting.MakeDualTrendDataFileName()));
            Assert.Equal(ErrorCode.None, Execute(c => c.CloseTest(id)));
            Assert.Equal(ErrorCode.None, Execute(c => c.Logout()));
        }

        /// <summary>
        /// A dual test's math tag follows the channels of the last group that has any: after the
        /// dual channels when the main group is empty, at the start with no channel at all.
        /// </summary>
        [Fact]
        public void ADualIntervalTestsMathWaveFollowsTheChannelsShown()
        {
            var empty = new DeviceChannelSetting[0];
            // Two layouts: an empty main group with two dual channels, and no channels at all.
            foreach (var groups in new[] { new[] { empty, new[] { a.Channels[0], b.Channels[2] } }, new[] { empty, empty } })
            {
                var dual = new DualIntervalTestSetting() { Setting = EngineTests.Setting(0, 0.05, groups), DualInterval = 0.1 };
                // Ext01 defines one math tag, M1, computed from tag 0.
                dual.Setting.Ext01 = "[{\"tagNo\":\"M1\",\"expression\":\"[0] * 2\"}]";
                dual.StoreExtData();
                long id = AddTest(dual.Setting, nameof(DualIntervalTestSetting));
                Open(id);
                byte[] bytes = null;
                Assert.Equal(ErrorCode.None, Execute(c => c.GetTestDisplaySetting(id, out bytes)));
                var display = new DisplaySetting(50, DataHelper.NUM_WavePerGroup);
                Assert.True(display.Parse(bytes, false));
                // With dual channels the first waves shown are logical channels 0 and 1, followed
                // by the math wave's number; with no channel, only the math wave is shown.
                long[] shown = groups[1].Length > 0 ? new long[] { 0, 1, 1073741825 } : new long[] { 1073741825 };
                Assert.Equal(shown, display.groups[0].waves.Take(shown.Length).Select(w => w.logicalChNo));
                Assert.Equal(ErrorCode.None, Execute(c => c.CloseTest(id)));
            }
            Assert.Equal(ErrorCode.None, Execute(c => c.Logout()));
        }

        [Fact]
        public void AnInputSpecialityTestEndsItsRecordingOnTriggerTest()
        {
            // A single-channel test run with the HighSpeedOfflineManualTestSetting class.
            long id = AddTest(EngineTests.Setting(0, 0.05, new[] { a.Channels[2] }), nameof(HighSpeedOfflineManualTestSetting));
            TestSetting setting = Open(id);
            Assert.Equal(ErrorCode.None, Execute(c => c.StartTest(id)));
            Assert.True(TestHelper.WaitFor(() => DataEnd(id) >= 20));
            // Dual-series queries are refused with NotPermit for a test class without a dual
            // series.
            Assert.Equal(ErrorCode.NotPermit, Execute(c => c.GetDualTestDataRange(id, out long s, out long e)));

            // After the trigger, the data file already holds between 10 and 1000 records while the
            // test itself stays RUNNING until it is stopped.
            Assert.Equal(ErrorCode.None, Execute(c => c.TriggerTest(id, 1, null)));
            Assert.InRange(DataFileTests.ReadFile(DataFile(setting)).FileDataNum, 10, 1000);
            Assert.Equal(TestRunStatus.RUNNING, Status(id));
            Assert.Equal(ErrorCode.None, Execute(c => c.StopTest(id)));
            Assert.Equal(TestRunStatus.FINISHED, Status(id));
            Assert.Equal(ErrorCode.None, Execute(c => c.CloseTest(id)));
            Assert.Equal(ErrorCode.None, Execute(c => c.Logout()));
        }

        [Fact]
        public void SessionsShareATestAndALogoutClosesWhatItsSessionOpenedAndItsTrialRun()
        {
            // The running test is started and the idle test is only opened; both are opened by
            // this session.
            long running = AddTest(EngineTests.Setting(0, 0.1, new[] { b.Channels[2] }));
            long idle = AddTest(EngineTests.Setting(0, 0.1, new[] { b.Channels[0] }));
            DeviceSetting trial = AddDevice("Trial", 3);
            Open(running);
            Open(idle);
            Assert.Equal(ErrorCode.None, Execute(c => c.StartTest(running)));
            Assert.Equal(ErrorCode.NotExist, Execute(c => c.OpenTest(-5, 0, out TestSetting none)));
            long trialID = 0;
            // A trial run on the third device, started by this session, keeps that device in use.
            Assert.Equal(ErrorCode.None, Execute(c => c.StartTestDevice(EngineTests.Setting(0, 0.1, trial.Channels.ToArray()), out trialID)));

            // A second session, with its own client on the fixture's URI, that also opens the
            // running test.
            using (var other = new TestServiceClient(server.Uri))
            {
                Assert.Equal(ErrorCode.None, other.Login(TestService.ServerVersion, DateTime.Now, "admin", ServerFixture.Hash(""), out Version version, out TimeSpan diff));
                Assert.Equal(ErrorCode.None, other.OpenTest(running, 0, out TestSetting setting));
                // Both deletions fail while the first session still holds the idle test open and
                // its trial run uses the device.
                Assert.Equal(ErrorCode.TestIsOpen, other.DeleteTest(idle));
                Assert.Equal(ErrorCode.DeviceIsInUse, other.DeleteDevice(trial.ID));
                // The first session logs out while the second session stays connected.
                Assert.Equal(ErrorCode.None, Execute(c => c.Logout()));

                TestRunStatus status;
                // The logout closed the idle test and ended the trial run, so both can now be
                // deleted.
                Assert.Equal(ErrorCode.NotOpen, other.GetTestStatus(idle, out status));
                Assert.Equal(ErrorCode.None, other.DeleteTest(idle));
                Assert.Equal(ErrorCode.None, other.DeleteDevice(trial.ID));
                // The running test survives that logout because the second session has it open
                // too, and it is stopped and closed from that session.
                Assert.Equal(ErrorCode.None, other.GetTestStatus(running, out status));
                Assert.Equal(TestRunStatus.RUNNING, status);
                Assert.Equal(ErrorCode.None, other.StopTest(running));
                Assert.Equal(ErrorCode.None, other.CloseTest(running));
                Assert.Equal(ErrorCode.NotOpen, other.GetTestStatus(running, out status));
                Assert.Equal(ErrorCode.None, other.Logout());
            }
        }

        /// <summary>
        /// Returns 0 when the file cannot be opened yet, so polling can start before the file
        /// exists; the count is read after the reader is closed.
        /// </summary>
        private static long RecordsIn(string path)
        {
            var file = new FileDataProvider();
            bool open = file.OpenReader(path);
            file.CloseReader();
            return open ? file.FileDataNum : 0;
        }

        /// <summary>
        /// DAQTestServer.exe in DemoMode beside ProTESTFileRecovery.exe (copies, with the store and
        /// data root beside them): a test recording when the server is killed records on in its
        /// file after the restart; one whose recording is too old stays aborted.
        /// </summary>
        [Fact]
        public void AfterTheServerIsKilledARunningTestIsRecoveredAndRecordsOn()
        {
            string folder = TestHelper.NewTempDir();
            // Copies of the server and the recovery program run from a fresh folder, so their
            // store and data root are separate from the fixture's server.
            foreach (string file in new[] { "DAQTestServer.exe", "DAQTestServer.exe.config", "ProTESTFileRecovery.exe", "ProTESTFileRecovery.exe.config" })
            {
                File.Copy(Path.Combine(TestHelper.BinDir, file), Path.Combine(folder, file));
            }
            int port = ServerFixture.FreePort();
            string exe = Path.Combine(folder, "DAQTestServer.exe");
            XDocument config = XDocument.Load(exe + ".config");
            foreach (XElement add in config.Root.Element("appSettings").Elements("add"))
            {
                string key = add.Attribute("key").Value;
                if (key == "ServiceHost") add.SetAttributeValue("value", "127.0.0.1");
                if (key == "ServicePort") add.SetAttributeValue("value", port.ToString());
                if (key == "DemoMode") add.SetAttributeValue("value", "true");
            }
            config.Save(exe + ".config");

            string data = Path.Combine(folder, "data");
            // A test marked RUNNING, added next, whose temp file is written with a date three days
            // back so that it counts as a crashed recording.
            TestSetting old = new TestSetting() { Status = TestRunStatus.RUNNING, Interval = 1 };
            long id = 0, dual = 0;
            string temp = null;
            long died;
            using (Process process = StartServer(exe))
            {
                try
                {
                    Assert.Equal(ErrorCode.None, Login(port));
                    // a test on a demo device, a dual test on another, and one a crash left three days ago
                    DeviceSetting device = AddDevice("Demo", 3);
                    id = AddTest(EngineTests.Setting(0, 0.05, device.Channels.ToArray()));
                    DeviceSetting other = AddDevice("Demo", 2);
                    var dualSetting = new DualIntervalTestSetting() { Setting = EngineTests.Setting(0, 0.05, new[] { other.Channels[1] }, new[] { other.Channels[0] }), DualInterval = 0.1 };
                    dualSetting.StoreExtData();
                    dual = AddTest(dualSetting.Setting, nameof(DualIntervalTestSetting));
                    AddTest(old);
                    // Called after AddTest has set old.ID, since the temp file name is derived
                    // from the ID.
                    FileRecoveryTests.WriteCrashedFile(Path.Combine(data, "temp", old.MakeTrendDataFileName()), DateTime.Now.AddDays(-3), 4);
                    // The path of the running test's temp file, built from a setting that carries
                    // only the ID.
                    temp = Path.Combine(data, "temp", new TestSetting() { ID = id }.MakeTrendDataFileName());
                    Open(id);
                    Open(dual);
                    Assert.Equal(ErrorCode.None, Execute(c => c.StartTest(id)));
                    Assert.Equal(ErrorCode.None, Execute(c => c.StartTest(dual)));
                    // Waits up to 20 s for at least 20 records in the temp file before the crash.
                    Assert.True(TestHelper.WaitFor(() => RecordsIn(temp) >= 20, 20000));
                }
                finally
                {
                    // Kills the server to imitate a crash, then closes the shared client so the
                    // next Login opens a new connection.
                    process.Kill();
                    process.WaitForExit();
                    TestServiceExecutor.Close();
                }
            }
            // Counts the records that were in the temp file when the server died.
            died = RecordsIn(temp);

            using (Process process = StartServer(exe))
            {
                try
                {
                    Assert.Equal(ErrorCode.None, Login(port));
                    // After the restart the plain test is RUNNING again, while the stale test and
                    // the dual test are CANCELED.
                    Assert.Equal(TestRunStatus.RUNNING, Status(id));
                    Assert.Equal(TestRunStatus.CANCELED, Node(old.ID).Status);
                    // a dual test goes on as a new copy, the old one aborted
                    Assert.Equal(TestRunStatus.CANCELED, Node(dual).Status);
                    List<TestNode> running = null;
                    Assert.Equal(ErrorCode.None, Execute(c => c.GetRunningTestList(out running)));
                    // The running list holds the recovered test and exactly one other entry, the
                    // dual test's copy named with _recover.
                    TestNode copy = running.Single(n => n.ID != id);
                    Assert.Equal(Node(dual).Name + "_recover", copy.Name);
                    // Recording continues after the restart: the end passes the pre-crash count by
                    // 20.
                    Assert.True(TestHelper.WaitFor(() => DataEnd(id) >= died + 20, 20000));
                    TestRunStatus status;
                    Assert.Equal(ErrorCode.NotOpen, Execute(c => c.GetTestStatus(old.ID, out status)));
                    // This new session must open the test before it can stop it.
                    Open(id);
                    Assert.Equal(ErrorCode.None, Execute(c => c.StopTest(id)));
                    Assert.Equal(TestRunStatus.FINISHED, Node(id).Status);
                    Open(copy.ID);
                    Assert.True(TestHelper.WaitFor(() => { long s = -1, e = -1; return Execute(c => c.GetDualTestDataRange(copy.ID, out s, out e)) == ErrorCode.None && e >= 5; }));
                    Assert.Equal(ErrorCode.None, Execute(c => c.StopTest(copy.ID)));
                    Assert.Equal(ErrorCode.None, Execute(c => c.Logout()));
                    TestServiceExecutor.Close();
                    // After logging out and closing the client, a line on standard input makes the
                    // server exit, and the test waits up to 20 s for it.
                    process.StandardInput.WriteLine();
                    Assert.True(process.WaitForExit(20000));
                }
                finally
                {
                    // Kills the server only if it did not exit by itself, for example after a
                    // failed assertion.
                    if (!process.HasExited)
                    {
                        process.Kill();
                    }
                }
            }

            TestSetting named = new TestSetting() { ID = id };
            // The finished file sits at its normal place for the ID, and holds at least 20 more
            // records than were there at the crash.
            FileDataProvider recorded = DataFileTests.ReadFile(data + named.MakeRelativeFilePath() + named.MakeTrendDataFileName());
            Assert.InRange(recorded.FileDataNum, died + 20, 10000);
            // Tag 2 is the device's channel 3, so every pre-crash record still reads (9 + n) % 100
            // after the recovery.
            for (long n = 0; n < died; n++)
            {
                Assert.Equal((9 + n) % 100, EngineTests.Value(recorded, 2, n));
            }
            // No .ptf file is left in the temp folder.
            Assert.Empty(Directory.GetFiles(Path.Combine(data, "temp"), "*.ptf"));
        }

        /// <summary>
        /// Starts the copied server under mono with MONO_PATH set to bin, so assemblies that were
        /// not copied are still found. The first output line must announce that the server listens,
        /// which also means it is ready before Login. Standard input is redirected for the shutdown
        /// line.
        /// </summary>
        private static Process StartServer(string exe)
        {
            var info = new ProcessStartInfo("mono", "\"" + exe + "\"") { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true };
            info.EnvironmentVariables["MONO_PATH"] = TestHelper.BinDir;
            Process process = Process.Start(info);
            Assert.StartsWith("DAQTestServer listens", process.StandardOutput.ReadLine());
            return process;
        }

        /// <summary>
        /// Points the shared executor at the given port before logging in as admin, so later
        /// Execute calls reach that server.
        /// </summary>
        private static ErrorCode Login(int port)
        {
            TestServiceExecutor.Open(String.Format("net.tcp://127.0.0.1:{0}/TestService", port));
            return Execute(c => c.Login(TestService.ServerVersion, DateTime.Now, "admin", ServerFixture.Hash(""), out Version version, out TimeSpan diff));
        }
    }
}
