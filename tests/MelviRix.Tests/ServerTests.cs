/*
 * Runs the server's test classes in-process on one shared store. Login points |DataDirectory| at
 * the static Store and authenticates admin there. The Session it returns supplies the DBContext
 * that each test uses to add its row, open the test from it and read the row back. Each test
 * instance gets its own data root, engine and demo device. A test starts and stops recording,
 * waits on GetDataRange, and then checks the data file under the data root, the row's status and
 * times, and the messages that MessageManager.Manager holds for the row's ID. Two static jobs,
 * LogMessage and RecordUntilKilled, run in a separate mono process through ProgramHost.exe.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using MelviRix.Data.Core;
using MelviRix.Data.Engine;
using MelviRix.Data.Provider;
using MelviRix.Message;
using MelviRix.Server.Base;
using MelviRix.Server.Test;
using MelviRix.Test.Base;
using MelviRix.Test.Condition;
using MelviRix.Test.DBAccess;
using MelviRix.Test.Logic;
using Xunit;

namespace MelviRix.Tests
{
    /// <summary>
    /// The test objects of the server as its operations run them, in-process: a session from
    /// a login, a test opened from its row, demo devices (DemoMode), a data root with its temp
    /// folder. GlobalDBContext is one per process, so these tests share one store.
    /// </summary>
    [Collection("ConfigData")]
    public class ServerTests
    {
        /// <summary>
        /// Static, so every test of the class uses one store folder, matching the one
        /// GlobalDBContext per process. The data root is new for each instance.
        /// </summary>
        private static readonly string Store = TestHelper.NewTempDir();
        private readonly string dataRoot = TestHelper.NewTempDir();
        // channel 3 of the demo device is a slope: 9 + n at data number n
        private readonly DeviceSetting device = EngineTests.Device(1, "Demo", 3);
        /// <summary>
        /// Each instance has its own engine, so its task count after a stop shows whether this test
        /// released its task.
        /// </summary>
        private readonly DataEngine engine = new DataEngine(4);
        private readonly Session session;

        public ServerTests()
        {
            // Running files sit under dataRoot/temp, which is where the recoverable test below
            // looks for the child's file, so the folder is made before any start.
            Directory.CreateDirectory(dataRoot + "/temp");
            session = Login(Store);
        }

        /// <summary>As the server's Login: the user checked on the shared context, a session made for it.</summary>
        private static Session Login(string store)
        {
            // DataDirectory is set first so that the shared context opens the store in this
            // folder. AppDomain data is per domain, so in Record's domain this sets that domain's
            // own value.
            AppDomain.CurrentDomain.SetData("DataDirectory", store + "/");
            User user;
            using (SHA256 sha = SHA256.Create())
            {
                // SHA-256 of zero bytes is what a client sends for an empty password, the same as
                // ServerFixture.Hash("").
                Assert.True(GlobalDBContext.Context.AuthenticateUser("admin", sha.ComputeHash(new byte[0]), out user));
            }
            return new Session(user, "127.0.0.1", new Version(1, 0));
        }

        /// <summary>A new row under the seeded test folder.</summary>
        private long AddTest(TestSetting setting)
        {
            // A random six-hex-digit suffix keeps row names distinct in the shared store across
            // tests and runs.
            setting.Name = "Test" + Guid.NewGuid().ToString("N").Substring(0, 6);
            setting.Type = (long)NodeType.TestNode;
            setting.ParentID = 2;
            setting.ParentType = (long)NodeType.TestFolder;
            long id = 0;
            // Add fills id through the ref parameter and returns false on failure.
            Assert.True(DBTest.Add(session.DBContext, setting, ref id));
            return id;
        }

        private TestSetting Open(ITest test, long id)
        {
            TestSetting setting;
            // Open reads the row and hands back the setting that builds the data file paths.
            Assert.Equal(ErrorCode.None, test.Open(session, session.DBContext, id, out setting));
            return setting;
        }

        private TestSetting Row(long id)
        {
            TestSetting row;
            Assert.True(DBTest.GetItem(session.DBContext, id, out row));
            return row;
        }

        /// <summary>Waits until the test serves data up to number endNo.</summary>
        private static bool WaitForData(DAQTestBase test, long endNo)
        {
            // Polls the test's data range until its end number reaches endNo, and returns
            // WaitFor's result for the caller to assert.
            return TestHelper.WaitFor(() => { long start, end; test.GetDataRange(out start, out end); return end >= endNo; });
        }

        private string DataFile(TestSetting setting)
        {
            // The finished file's path: the data root, the setting's relative folder, then the
            // trend file name.
            return dataRoot + setting.MakeRelativeFilePath() + setting.MakeTrendDataFileName();
        }

        private static List<InstantMessage> Messages(long id, DateTime since)
        {
            List<InstantMessage> messages;
            // The manager is process-wide, so the messages since `since` are narrowed to the row's
            // ID, which leaves out those of other tests.
            MessageManager.Manager.GetMessage(since, out messages);
            return messages.Where(m => m.ObjectID == id).ToList();
        }

        /// <summary>The slope's values from number 0 to count - 1 as recorded.</summary>
        private static void AssertSlope(FileDataProvider file, int tag, long count)
        {
            // Tag 2 is the demo device's channel 3. The recorded slope wraps at 100, so n = 91
            // gives (9 + 91) % 100 = 0.
            for (long n = 0; n < count; n++)
            {
                double value;
                ushort status;
                file.GetData(tag, n, out value, out status);
                Assert.Equal((9 + n) % 100, value);
            }
        }

        [Fact]
        public void ADefaultTestOpenedFromItsRowRecordsIntoItsDataFolderAndTheMessageLog()
        {
            // The interval of 0.05 s is checked again in the file header below.
            long id = AddTest(EngineTests.Setting(0, 0.05, device.Channels.ToArray()));
            var test = new DefaultTest(engine, dataRoot, new[] { device });
            TestSetting setting = Open(test, id);
            DateTime started = DateTime.Now;
            Assert.Equal(ErrorCode.None, test.Start(session.DBContext));
            // 30 records at 0.05 s each take about 1.5 s of recording.
            Assert.True(WaitForData(test, 30));
            Assert.True(File.Exists(test.FileFullPath));
            Assert.Equal(ErrorCode.None, test.Stop(session.DBContext));

            // After the stop the running file is gone, and the recording is found at
            // DataFile(setting).
            Assert.False(File.Exists(test.FileFullPath));
            FileDataProvider file = DataFileTests.ReadFile(DataFile(setting));
            Assert.InRange(file.FileDataNum, 30, 1000);
            // The header holds origin number 0, three tags, the interval and the test's name as
            // its header text.
            Assert.Equal(new object[] { 0L, 3, 0.05, setting.Name }, new object[] { file.OriginNo, file.TagNum, file.Interval, file.FileHeaderStr });
            AssertSlope(file, 2, file.FileDataNum);

            TestSetting row = Row(id);
            Assert.Equal(TestRunStatus.FINISHED, row.Status);
            // At least 30 records at 0.05 s means a run of at least about 1.5 s, so the row's
            // times must span 1 to 60 s.
            Assert.InRange((row.EndTime - row.StartTime).TotalSeconds, 1, 60);

            // A plain run posts exactly one message for its row: the file's creation.
            Assert.Equal(InstantMessageCode.IMDataFileCreated, Assert.Single(Messages(id, started)).Code);
        }

        /// <summary>
        /// Job of bin/ProgramHost.exe (the log goes beside the program): a message, then the
        /// executor's ticks 599 and 600.
        /// </summary>
        public static void LogMessage(string[] args)
        {
            // The messages are written under the program's own folder, so bin/log is made first.
            Directory.CreateDirectory(Path.Combine(TestHelper.BinDir, "log"));
            MessageManager.Manager.AppendMessage(1, InstantMessageCode.IMDataFileCreated, "Test1");
            // The message is appended first and the two ticks follow, after which the file has one
            // more line for it.
            MessageManager.Manager.OnExecute(599);
            MessageManager.Manager.OnExecute(600);
        }

        [Fact]
        public void TheMessagesGoToTheMonthlyLogOnTheExecutorsTick()
        {
            // The file is named after the current year and month, so it gathers the lines of
            // earlier runs in the same month.
            string log = Path.Combine(TestHelper.BinDir, "log", "DAQTestServer_" + DateTime.Now.ToString("yyyy-MM") + "_Message.txt");
            // Lines are counted before and after the run rather than checking the whole file,
            // because the file accumulates across runs.
            Func<int> count = () => File.Exists(log) ? File.ReadAllLines(log).Count(l => l.EndsWith("\tTest\tIDS_IMDataFileCreated(112)")) : 0;
            int before = count();
            // The job runs in its own mono process, so the message manager that writes the line
            // belongs to that process alone.
            TestHelper.RunMono(Path.Combine(TestHelper.BinDir, "ProgramHost.exe"), typeof(ServerTests).FullName + " LogMessage");
            Assert.Equal(before + 1, count());
            // The last line is two-digit date and time fields, a tab, the text "Test", a tab and
            // the code's text.
            Assert.Matches(@"^\d\d/\d\d \d\d:\d\d:\d\d\tTest\tIDS_IMDataFileCreated\(112\)$", File.ReadAllLines(log).Last());
        }

        [Fact]
        public void ATempUpTestStopsItselfWhenItsConditionIsMetAndItsRowKeepsTheMatchedBit()
        {
            var tempUp = new TempUpTestSetting() { Setting = EngineTests.Setting(0, 0.05, device.Channels.ToArray()) };
            // channel 1 judged, no ambient; two samples 1 s apart, no further check
            tempUp.GroupJudgeChs[0].TagIndexList.Add(0);
            // Two samples taken 1 s apart are enough for the stop condition to be judged, so the
            // test stops itself.
            tempUp.StopCondition = new ConditionSetting() { Type = ConditionType.TempUpWithoutTime, SampleDataNum = 2, SampleDataInterval = 1, WithoutTempUp = false };
            // GetCompleteSetting puts the temp-up fields into the setting that is stored as the
            // row.
            long id = AddTest(tempUp.GetCompleteSetting());
            var test = new TempUpTest(engine, dataRoot, new[] { device });
            TestSetting setting = Open(test, id);
            DateTime started = DateTime.Now;
            Assert.Equal(ErrorCode.None, test.Start(session.DBContext));

            // The test calls no Stop, so the wait is on the test's own status reaching finished.
            Assert.True(TestHelper.WaitFor(() => TestRunnerStatusHelper.IsTestFinished(test.Status)));
            TestSetting row = Row(id);
            // The row's status combines FINISHED with the STOP_COND_MATCHED bit.
            Assert.Equal(TestRunStatus.FINISHED | TestRunStatus.STOP_COND_MATCHED, row.Status);
            Assert.NotEmpty(row.Ext02);
            Assert.True(File.Exists(DataFile(setting)));
            // The order is the condition message first, then the file created by the self-stop.
            Assert.Equal(new[] { InstantMessageCode.IMTempUpMeetCondition, InstantMessageCode.IMDataFileCreated }, Messages(id, started).Select(m => m.Code).ToArray());
        }

        [Fact]
        public void APausedAndResumedRecoverableTestKeepsOneFileAndServesItsNumbers()
        {
            long id = AddTest(EngineTests.Setting(0, 0.05, device.Channels.ToArray()));
            var test = new RecoverableTest(engine, dataRoot, new[] { device });
            TestSetting setting = Open(test, id);
            Assert.Equal(ErrorCode.None, test.Start(session.DBContext));
            Assert.True(WaitForData(test, 20));
            Assert.Equal(ErrorCode.None, test.Pause(session.DBContext));
            // A paused row reads FINISHED | PAUSING. Its file can be read as a finished one, and
            // its count is kept as paused.
            Assert.Equal(TestRunStatus.FINISHED | TestRunStatus.PAUSING, Row(id).Status);
            long paused = DataFileTests.ReadFile(DataFile(setting)).FileDataNum;

            Assert.Equal(ErrorCode.None, test.Resume(session.DBContext));
            Assert.Equal(TestRunStatus.RUNNING, Row(id).Status);
            // After Resume the finished file is gone again, because recording goes on into that
            // same file.
            Assert.False(File.Exists(DataFile(setting)));
            Assert.True(WaitForData(test, paused + 20));
            // data served in the file's numbering
            long start, end;
            test.GetDataRange(out start, out end);
            // The last six numbers, from end - 5 to end inclusive.
            long from = end - 5, to = end;
            IDataProvider data;
            test.GetData(ref from, ref to, out data);
            // GetData keeps from and to, and the provider uses the file's numbering. With end =
            // 50, from and to are 45 and 50, OriginNo is 45 and NextNo is 51.
            Assert.Equal(new[] { end - 5, end, end - 5, end + 1 }, new[] { from, to, data.OriginNo, data.NextNo });
            Assert.Equal(ErrorCode.None, test.Stop(session.DBContext));

            FileDataProvider file = DataFileTests.ReadFile(DataFile(setting));
            // Only one .ptf exists in the whole data root, so the resume started no second file.
            Assert.Single(Directory.GetFiles(dataRoot, "*.ptf", SearchOption.AllDirectories));
            // Numbers 0 to end were served, so the file holds at least end + 1 records.
            Assert.InRange(file.FileDataNum, end + 1, 1000);
            AssertSlope(file, 2, paused);
            // The values served after the resume equal those recorded under the same numbers.
            for (long n = end - 5; n <= end; n++)
            {
                double value, served;
                ushort status;
                file.GetData(2, n, out value, out status);
                data.GetData(2, n, out served, out status);
                Assert.Equal(value, served);
            }
            Assert.Equal(TestRunStatus.FINISHED, Row(id).Status);
        }

        /// <summary>
        /// Job of bin/ProgramHost.exe: starts the RecoverableTest of row args[2] (store args[0],
        /// data root args[1]) in a domain with the tests' .config (DemoMode) and records until the
        /// process is killed.
        /// </summary>
        public static void RecordUntilKilled(string[] args)
        {
            // The new domain uses bin as its base and the tests' config, so its DemoMode applies.
            // The args go through SetData because DoCallBack takes a method with no parameters.
            AppDomain domain = AppDomain.CreateDomain("server", null, new AppDomainSetup() { ApplicationBase = TestHelper.BinDir, ConfigurationFile = typeof(ServerTests).Assembly.Location + ".config" });
            domain.SetData("args", args);
            domain.DoCallBack(Record);
        }

        private static void Record()
        {
            string[] args = (string[])AppDomain.CurrentDomain.GetData("args");
            // Logs in again in this domain, which points its own DataDirectory at the parent's
            // store.
            Session session = Login(args[0]);
            var test = new RecoverableTest(new DataEngine(1), args[1], new[] { EngineTests.Device(1, "Demo", 3) });
            TestSetting setting;
            test.Open(session, session.DBContext, Int64.Parse(args[2]), out setting);
            test.Start(session.DBContext);
            // The thread sleeps forever while recording runs on, until the parent kills the
            // process.
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Returns 0 when the file cannot be opened, for example before it exists. Otherwise it
        /// returns the record count of a file that may still be growing.
        /// </summary>
        private static long RecordsIn(string path)
        {
            var file = new FileDataProvider();
            bool open = file.OpenReader(path);
            file.CloseReader();
            return open ? file.FileDataNum : 0;
        }

        [Fact]
        public void ARecoverableTestWhoseProcessDiedRecordsOnInTheSameFile()
        {
            long id = AddTest(EngineTests.Setting(0, 0.05, device.Channels.ToArray()));
            var test = new RecoverableTest(engine, dataRoot, new[] { device });
            var output = new StringBuilder();
            // Arguments: ProgramHost.exe, this class, the job's name, then the store, the data
            // root and the row's ID for args[0..2].
            var info = new ProcessStartInfo("mono", string.Format("\"{0}\" {1} RecordUntilKilled \"{2}\" \"{3}\" {4}", Path.Combine(TestHelper.BinDir, "ProgramHost.exe"), typeof(ServerTests).FullName, Store, dataRoot, id)) { UseShellExecute = false, RedirectStandardOutput = true };
            using (Process host = Process.Start(info))
            {
                // Output arrives on another thread and is gathered under the lock, so it can be
                // shown if the wait fails.
                host.OutputDataReceived += (sender, e) => { lock (output) { output.AppendLine(e.Data); } };
                host.BeginOutputReadLine();
                // The child's running file is looked up by a name built from a setting that
                // carries only the row's ID.
                string temp = dataRoot + "/temp/" + new TestSetting() { ID = id }.MakeTrendDataFileName();
                // recorded is true only if 20 records appeared within 30 s while the host was
                // still alive.
                bool recorded = TestHelper.WaitFor(() => RecordsIn(temp) >= 20 || host.HasExited, 30000) && !host.HasExited;
                // The kill ends the recording without any stop, leaving the row RUNNING and the
                // running file in place.
                host.Kill();
                host.WaitForExit();
                Assert.True(recorded, output.ToString());
            }
            Assert.Equal(TestRunStatus.RUNNING, Row(id).Status);

            // the server starting again: the test is opened and recovered
            TestSetting setting = Open(test, id);
            // The records the dead process left. Recover must go on from them in the same file.
            long died = RecordsIn(test.FileFullPath);
            Assert.Equal(ErrorCode.None, test.Recover(session.DBContext));
            Assert.True(WaitForData(test, died + 20));
            Assert.Equal(ErrorCode.None, test.Stop(session.DBContext));

            FileDataProvider file = DataFileTests.ReadFile(DataFile(setting));
            // A single .ptf means recovery appended to the dead process's file.
            Assert.Single(Directory.GetFiles(dataRoot, "*.ptf", SearchOption.AllDirectories));
            Assert.InRange(file.FileDataNum, died + 20, 10000);
            AssertSlope(file, 2, died);
            Assert.Equal(TestRunStatus.FINISHED, Row(id).Status);
        }

        private long AddDualTest()
        {
            // The main group is the slope (channel index 2) at 0.05 s. The dual group is channels
            // 0 and 1 at 0.1 s.
            var dual = new DualIntervalTestSetting() { Setting = EngineTests.Setting(0, 0.05, new[] { device.Channels[2] }, new[] { device.Channels[0], device.Channels[1] }), DualInterval = 0.1 };
            // StoreExtData writes DualInterval into the setting before the row is added.
            dual.StoreExtData();
            return AddTest(dual.Setting);
        }

        [Fact]
        public void ADualIntervalTestWritesBothFiles()
        {
            long id = AddDualTest();
            var test = new DualIntervalTest(engine, dataRoot, new[] { device });
            TestSetting setting = Open(test, id);
            Assert.Equal(ErrorCode.None, test.Start(session.DBContext));
            // 10 dual records at 0.1 s take about 1 s.
            Assert.True(TestHelper.WaitFor(() => { long start, end; test.GetDualDataRange(out start, out end); return end >= 10; }));
            Assert.Equal(ErrorCode.None, test.Stop(session.DBContext));

            FileDataProvider main = DataFileTests.ReadFile(DataFile(setting));
            FileDataProvider dual = DataFileTests.ReadFile(dataRoot + setting.MakeRelativeFilePath() + setting.MakeDualTrendDataFileName());
            Assert.Equal(new object[] { 1, 0.05, 2, 0.1 }, new object[] { main.TagNum, main.Interval, dual.TagNum, dual.Interval });
            Assert.InRange(dual.FileDataNum, 10, 1000);
            // The main file runs at half the dual interval, so it holds at least as many records.
            Assert.InRange(main.FileDataNum, dual.FileDataNum, 1000);
            // the dual channels are numbered after the main one
            Assert.Equal(new[] { 1, 2 }, dual.Tags.Select(t => t.channelInfo.no));
        }

        [Fact]
        public void ACancelledTestLeavesNoDataFile()
        {
            long id = AddDualTest();
            var test = new DualIntervalTest(engine, dataRoot, new[] { device });
            Open(test, id);
            Assert.Equal(ErrorCode.None, test.Start(session.DBContext));
            // The wait lasts until both running files exist, so the cancel has something to
            // remove.
            Assert.True(TestHelper.WaitFor(() => File.Exists(test.FileFullPath) && File.Exists(test.DualFileFullPath)));
            Assert.Equal(ErrorCode.None, test.Cancel(session.DBContext));

            // nor its mark files, which the next start's recovery would take for a crashed test
            Assert.Empty(Directory.GetFiles(dataRoot, "*", SearchOption.AllDirectories));
            TestSetting row = Row(id);
            // The cancelled row is back to CREATED with its StartTime cleared.
            Assert.Equal(new object[] { TestRunStatus.CREATED, DateTime.MinValue }, new object[] { row.Status, row.StartTime });
        }

        [Fact]
        public void AnInputSpecialityTestEndsItsRecordingOnATriggerAndReleasesItsTaskOnStop()
        {
            long id = AddTest(EngineTests.Setting(0, 0.05, device.Channels.ToArray()));
            var test = new InputSpecialityTest(engine, dataRoot, new[] { device });
            TestSetting setting = Open(test, id);
            DateTime started = DateTime.Now;
            Assert.Equal(ErrorCode.None, test.Start(session.DBContext));
            Assert.True(WaitForData(test, 20));
            bool changed;
            // The trigger ends the recording at once, while the test itself keeps running.
            Assert.Equal(ErrorCode.None, test.TriggerTest(session.DBContext, 1, null, out changed));

            // The running file is already gone after the trigger, and the finished file holds the
            // records so far.
            Assert.False(File.Exists(test.FileFullPath));
            long records = DataFileTests.ReadFile(DataFile(setting)).FileDataNum;
            Assert.InRange(records, 10, 1000);
            Assert.Equal(InstantMessageCode.IMDataFileCreated, Assert.Single(Messages(id, started)).Code);
            Assert.Equal(TestRunStatus.RUNNING, test.Status);

            // Stop releases the engine task, and the file's count does not change, so nothing was
            // recorded after the trigger.
            Assert.Equal(ErrorCode.None, test.Stop(session.DBContext));
            Assert.Equal(TestRunStatus.FINISHED, Row(id).Status);
            int tasks, capacity;
            engine.GetTaskNumInfo(out tasks, out capacity);
            Assert.Equal(0, tasks);
            Assert.Equal(records, DataFileTests.ReadFile(DataFile(setting)).FileDataNum);
        }

        [Fact]
        public void AManualTestChangesOnlyItsStatus()
        {
            long id = AddTest(EngineTests.Setting(0, 0.05, device.Channels.ToArray()));
            var test = new ManualTest(engine, dataRoot, new[] { device });
            Open(test, id);
            int tasks, capacity;

            // A manual test sets the row to RUNNING with a start time but adds no task to the
            // engine.
            Assert.Equal(ErrorCode.None, test.Start(session.DBContext));
            TestSetting row = Row(id);
            Assert.Equal(TestRunStatus.RUNNING, row.Status);
            Assert.NotEqual(DateTime.MinValue, row.StartTime);
            engine.GetTaskNumInfo(out tasks, out capacity);
            Assert.Equal(0, tasks);

            Assert.Equal(ErrorCode.None, test.Stop(session.DBContext));
            row = Row(id);
            Assert.Equal(TestRunStatus.FINISHED, row.Status);
            Assert.True(row.EndTime >= row.StartTime);

            // Cancel after Stop resets the row to CREATED, clears both times and leaves no file.
            Assert.Equal(ErrorCode.None, test.Cancel(session.DBContext));
            row = Row(id);
            Assert.Equal(new object[] { TestRunStatus.CREATED, DateTime.MinValue, DateTime.MinValue }, new object[] { row.Status, row.StartTime, row.EndTime });
            Assert.Empty(Directory.GetFiles(dataRoot, "*", SearchOption.AllDirectories));
        }

        [Fact]
        public void ADeviceTestServesDataAndWritesNothing()
        {
            // Row 9999 is never added. The device test is built from this setting and the
            // session's ID instead of being opened from a row.
            TestSetting mock = EngineTests.Setting(9999, 0.05, device.Channels.ToArray());
            var test = new DeviceTest(engine, session.ID, mock, new[] { device });
            Assert.Equal(ErrorCode.None, test.Start(session.DBContext));
            Assert.True(WaitForData(test, 10));
            long from = 0, to = 9;
            IDataProvider data;
            // Numbers 0 to 9 give 10 values. They stay below the wrap at 100, so each one is
            // exactly 9 + n.
            test.GetData(ref from, ref to, out data);
            Assert.Equal(10, data.DataNum);
            for (long n = 0; n < 10; n++)
            {
                double value;
                ushort status;
                data.GetData(2, n, out value, out status);
                Assert.Equal(9 + n, value);
            }
            Assert.Equal(ErrorCode.None, test.Stop(session.DBContext));

            int tasks, capacity;
            engine.GetTaskNumInfo(out tasks, out capacity);
            Assert.Equal(0, tasks);
            Assert.False(File.Exists(test.FileFullPath));
            TestSetting row;
            // No row was written for the device test's setting.
            Assert.False(DBTest.GetItem(session.DBContext, 9999, out row));
        }

        [Fact]
        public void AChannelAlarmPostsItsOnAndOffMessages()
        {
            // the slope (9 + n) is in alarm from 50 to 99
            device.Channels[2].Channel.alarmTypes[0] = (short)AlarmType.High;
            // With a high limit of 50 at 0.02 s per record, the alarm turns on near n = 41 (about
            // 0.8 s) and off where the slope wraps to 0 at n = 91 (about 1.8 s).
            device.Channels[2].Channel.alarmValues[0] = 50;
            TestSetting setting = EngineTests.Setting(0, 0.02, new[] { device.Channels[2] });
            setting.Groups[0].Channels[0].Name = "Slope";
            long id = AddTest(setting);
            var test = new DefaultTest(engine, dataRoot, new[] { device });
            Open(test, id);
            DateTime started = DateTime.Now;
            Assert.Equal(ErrorCode.None, test.Start(session.DBContext));
            // The wait is for both the on and the off message before stopping.
            Assert.True(TestHelper.WaitFor(() => Messages(id, started).Count >= 2));
            Assert.Equal(ErrorCode.None, test.Stop(session.DBContext));

            List<InstantMessage> messages = Messages(id, started);
            Assert.Equal(new[] { InstantMessageCode.IMTestAlarmOn, InstantMessageCode.IMTestAlarmOff }, messages.Take(2).Select(m => m.Code).ToArray());
            // The on message's arguments are the test name, the channel's name, "L1" and the alarm
            // type's label.
            Assert.Equal(new object[] { setting.Name, "Slope", "L1", AlarmHelper.GetAlarmTypeLable(AlarmType.High) }, messages[0].Args);
        }
    }
}
