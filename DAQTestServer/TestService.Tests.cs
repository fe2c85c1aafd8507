/*
 * Keeps the in-memory objects of the tests that sessions open and run, and forwards the contract's
 * run, data, mark, display and manual calls to them. OpenTest makes an object on the first open
 * through CreateTest and stores it in tests. Every later call finds it through GetTest, which also
 * looks in deviceTests and checks the kind the call needs. Closing a test, a session going away
 * (CloseHeldTests) and a test stopping itself all end in DropUnused, which removes the object only
 * when IsUnused says so. Each access to the dictionary shown here is under lock on tests.
 * RecoverTests reopens the tests an external tool reports at startup.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using MelviRix.Data.Core;
using MelviRix.Data.Provider;
using MelviRix.Log;
using MelviRix.Message;
using MelviRix.Server.Base;
using MelviRix.Server.Test;
using MelviRix.Test.Base;
using MelviRix.Test.DBAccess;
using EventLogEntryType = MelviRix.Log.EventLogEntryType;

namespace DAQTestServer
{
    /// <summary>
    /// Running tests: open, start, stop, status, data, marks, display settings, alarms and manual intervention.
    /// </summary>
    public partial class TestService
    {
        #region Field

        /// <summary>
        /// The opened and the running tests by ID: one object per test, shared by the sessions that
        /// open it, dropped once no session has it open and it does not run.
        /// </summary>
        private readonly Dictionary<long, DAQTestBase> tests = new Dictionary<long, DAQTestBase>();

        #endregion Field

        #region Test objects

        /// <summary>
        /// The test object of the row's kind (TestSetting.ClassName) over the devices its
        /// channels name; null when there is no such row. A kind of its own run is chosen by its
        /// name (a high-speed capture ends on its trigger); any other kind records from start to
        /// stop as a RecoverableTest, so that it can be paused and goes on after a crash.
        /// </summary>
        private DAQTestBase CreateTest(ConfigdataEntities context, long testID)
        {
            TestSetting row;
            List<DeviceSetting> deviceList;
            // A missing row returns null, which OpenTest turns into NotExist.
            if (!DBTest.GetItem(context, testID, out row))
            {
                return null;
            }
            // The device list comes from the global context, not from the session's; a null list
            // counts as empty.
            GlobalDBContext.Context.GetDBDeviceList(out deviceList);
            // Keeps only the devices that at least one channel of the test's groups names:
            // channels on devices 3 and 5 pick those two out of the list. A test with no channels
            // gets an empty array.
            DeviceSetting[] devices = (deviceList ?? new List<DeviceSetting>()).Where(d => row.Groups.Any(g => g.Channels.Any(c => c.DevID == d.ID))).ToArray();

            DAQTestBase test;
            // ClassName must match exactly, and a null or unknown name falls to the default case.
            switch (row.ClassName)
            {
                case "TempUpTestSetting":
                    test = new TempUpTest(engine, dataFolder, devices);
                    break;
                case "DualIntervalTestSetting":
                    test = new DualIntervalTest(engine, dataFolder, devices);
                    break;
                case "ManualTestSetting":
                    test = new ManualTest(engine, dataFolder, devices);
                    break;
                case "HighSpeedOfflineManualTestSetting":
                    test = new InputSpecialityTest(engine, dataFolder, devices);
                    break;
                default:
                    test = new RecoverableTest(engine, dataFolder, devices);
                    break;
            }
            // Every object gets this handler, so each self-stop is announced and dropped the same
            // way.
            test.TestAutoStopped = OnTestAutoStopped;
            return test;
        }

        /// <summary>
        /// Opens the test for the session: its object, made on the first open.
        /// </summary>
        private ErrorCode OpenTest(Session session, long testID, out DAQTestBase test, out TestSetting testSetting)
        {
            ErrorCode result;
            testSetting = null;
            lock (tests)
            {
                // created is true when no object is held for the ID. The new object goes into
                // tests only after its Open returns None, so a failed first open leaves nothing
                // behind. The lock is held across CreateTest and Open, so a second open of the
                // same ID waits and then finds the stored object instead of making another.
                bool created = !tests.TryGetValue(testID, out test);
                if (created)
                {
                    test = CreateTest(session.DBContext, testID);
                }
                result = test != null ? test.Open(session, session.DBContext, testID, out testSetting) : ErrorCode.NotExist;
                if (created && result == ErrorCode.None)
                {
                    tests.Add(testID, test);
                }
            }
            return result;
        }

        /// <summary>
        /// The session and the opened test (or device trial run) of the ID as a T: NotOpen when the
        /// test is not open, NotPermit when it is of another kind.
        /// </summary>
        private ErrorCode GetTest<T>(Guid sessionID, long testID, out Session session, out T test) where T : DAQTestBase
        {
            test = null;
            ErrorCode result = GetSession(sessionID, out session);
            if (result == ErrorCode.None)
            {
                DAQTestBase opened;
                lock (tests)
                {
                    // tests is searched first, so an ID found in both dictionaries resolves to the
                    // test, not to the device trial run.
                    tests.TryGetValue(testID, out opened);
                }
                if (opened == null)
                {
                    DeviceTest deviceTest;
                    lock (deviceTests)
                    {
                        deviceTests.TryGetValue(testID, out deviceTest);
                    }
                    opened = deviceTest;
                }
                // as T gives null when the opened object is not a T. So an ID in neither
                // dictionary gives NotOpen, and an object of another kind gives NotPermit.
                test = opened as T;
                result = opened == null ? ErrorCode.NotOpen : test == null ? ErrorCode.NotPermit : ErrorCode.None;
            }
            return result;
        }

        private void DropUnused(DAQTestBase test)
        {
            // The IsUnused check and the removal share one lock with OpenTest, so an open of the
            // same ID cannot fall between them. An object still in use simply stays.
            lock (tests)
            {
                if (test.IsUnused())
                {
                    tests.Remove(test.ID);
                }
            }
        }

        /// <summary>
        /// A test stopped itself (its stop condition met, a failed write): the clients are told. Its
        /// scan may still hold the test's lock, so it is dropped from another thread.
        /// </summary>
        private void OnTestAutoStopped(object sender, EventArgs e)
        {
            DAQTestBase test = (DAQTestBase)sender;
            // The message is sent on the calling thread before the drop is queued, so clients hear
            // of the stop even if the object then stays because a session still has it open.
            MessageManager.Manager.AppendMessage(test.ID, InstantMessageCode.IMAutoStop, test.Name);
            ThreadPool.QueueUserWorkItem(state => DropUnused(test));
        }

        /// <summary>
        /// The data as the contract sends it: a MemDataProvider of its own.
        /// </summary>
        private static MemDataProvider ToMemDataProvider(IDataProvider data)
        {
            IDataProvider copy = null;
            // Asks the provider for everything from OriginNo to NextNo - 1: OriginNo 100 and
            // NextNo 150 ask for records 100 to 149. If that read fails, an empty provider with
            // the same tags, origin, time and interval is made, so the client still gets the
            // layout. A null input gives null.
            if (data != null && !data.GetData(data.OriginNo, data.NextNo - 1, out copy))
            {
                copy = new MemDataProvider(data.Tags, data.OriginNo, data.OriginTime, data.Interval, 1, true);
            }
            return (MemDataProvider)copy;
        }

        partial void CloseHeldTests(Session session)
        {
            List<DAQTestBase> opened;
            lock (tests)
            {
                // The values are copied under the lock, so each Close and DropUnused below runs
                // without it; DropUnused takes the lock itself.
                opened = tests.Values.ToList();
            }
            foreach (DAQTestBase test in opened)
            {
                // Only a Close that returns None leads to a DropUnused call for that object. The
                // session's device trial run is stopped after all tests are closed.
                if (test.Close(session.ID) == ErrorCode.None)
                {
                    DropUnused(test);
                }
            }
            StopDeviceTest(session);
        }

        /// <summary>
        /// A test is kept while a session has it open or it runs.
        /// </summary>
        partial void IsTestOpen(long testID, ref bool open)
        {
            lock (tests)
            {
                // Any object held in tests counts, including one that runs with no session
                // attached. DeleteTestNode treats such a test as open and refuses to delete it.
                open = tests.ContainsKey(testID);
            }
        }

        /// <summary>
        /// Run at the start, before the clients: ProTESTFileRecovery (beside the program) takes the
        /// recordings a crash left in the temp folder to their tests' folders, marks a test whose
        /// last record is too old aborted and prints the IDs of the others ("12,15,"), a dual
        /// test's as a new copy. Each of them is opened: a recoverable test records on in its
        /// file, the copy starts.
        /// </summary>
        public void RecoverTests()
        {
            // Stays empty when the tool cannot be started or throws; the error is only logged, and
            // then no test is reopened.
            string ids = "";
            try
            {
                // The tool is looked up beside the entry assembly, and dataFolder goes to it as
                // one quoted argument, so a path with spaces stays one argument.
                string tool = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "ProTESTFileRecovery.exe");
                using (Process process = Process.Start(new ProcessStartInfo(tool, "\"" + dataFolder + "\"") { UseShellExecute = false, RedirectStandardOutput = true }))
                {
                    // All output is read before WaitForExit, so the tool can finish writing
                    // without the redirected pipe filling up and stalling it.
                    ids = process.StandardOutput.ReadToEnd();
                    process.WaitForExit();
                }
            }
            catch (Exception e)
            {
                LogWriter.Instance.WriteToLog(e);
            }

            // A session made here, not fetched through GetSession, opens the recovered tests, and
            // its ID is the one each test is closed with below.
            Session server = new Session(null, "", ServerVersion);
            // With output "12,15," the split gives "12" and "15"; RemoveEmptyEntries drops the
            // empty piece after the last comma.
            foreach (string id in ids.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                DAQTestBase test;
                TestSetting testSetting;
                ErrorCode result = OpenTest(server, Int64.Parse(id), out test, out testSetting);
                if (result == ErrorCode.None)
                {
                    RecoverableTest recoverable = test as RecoverableTest;
                    // A RecoverableTest records on into its existing file; any other kind is
                    // started. Closing this session right after leaves DropUnused to decide, under
                    // IsUnused, whether the object stays in tests.
                    result = recoverable != null ? recoverable.Recover(server.DBContext) : test.Start(server.DBContext);
                    test.Close(server.ID);
                    DropUnused(test);
                }
                // Each ID is logged with its outcome, failed opens included.
                LogWriter.Instance.WriteToLog(EventLogEntryType.Information, String.Format("Recover test {0}: {1}", id, result));
            }
        }

        #endregion Test objects

        #region Run

        /// <summary>
        /// testType is not read: the kind is the test's own (CreateTest).
        /// </summary>
        public ErrorCode OpenTest(Guid sessionID, long testID, long testType, out TestSetting testSetting)
        {
            Session session;
            DAQTestBase test;
            testSetting = null;
            ErrorCode result = GetSession(sessionID, out session);
            if (result == ErrorCode.None)
            {
                // The object is shared with every other session that opened the same ID; this
                // session is only added as one more holder.
                result = OpenTest(session, testID, out test, out testSetting);
            }
            return result;
        }

        public ErrorCode CloseTest(Guid sessionID, long testID)
        {
            Session session;
            DAQTestBase test;
            ErrorCode result = GetTest(sessionID, testID, out session, out test);
            if (result == ErrorCode.None)
            {
                // Close gets the caller's session ID. DropUnused runs whatever Close returned, so
                // the object goes only once it is unused, and Close's result is what the caller
                // sees.
                result = test.Close(sessionID);
                DropUnused(test);
            }
            return result;
        }

        public ErrorCode GetOpenedTestSetting(Guid sessionID, long testID, out TestSetting testSetting)
        {
            Session session;
            DAQTestBase test;
            ErrorCode result = GetTest(sessionID, testID, out session, out test);
            testSetting = result == ErrorCode.None ? test.GetTestSetting() : null;
            return result;
        }

        public ErrorCode StartTest(Guid sessionID, long testID)
        {
            Session session;
            DAQTestBase test;
            ErrorCode result = GetTest(sessionID, testID, out session, out test);
            // Start runs with the caller's context, and its own code is returned unchanged.
            return result == ErrorCode.None ? test.Start(session.DBContext) : result;
        }

        public ErrorCode StopTest(Guid sessionID, long testID)
        {
            Session session;
            DAQTestBase test;
            ErrorCode result = GetTest(sessionID, testID, out session, out test);
            return result == ErrorCode.None ? test.Stop(session.DBContext) : result;
        }

        public ErrorCode PauseTest(Guid sessionID, long testID)
        {
            Session session;
            RecoverableTest test;
            // Asking for a RecoverableTest makes a pause of any other kind of object answer
            // NotPermit without reaching the test.
            ErrorCode result = GetTest(sessionID, testID, out session, out test);
            return result == ErrorCode.None ? test.Pause(session.DBContext) : result;
        }

        public ErrorCode ResumeTest(Guid sessionID, long testID)
        {
            Session session;
            RecoverableTest test;
            // As in PauseTest, only a RecoverableTest can be resumed; any other kind answers
            // NotPermit.
            ErrorCode result = GetTest(sessionID, testID, out session, out test);
            return result == ErrorCode.None ? test.Resume(session.DBContext) : result;
        }

        public ErrorCode CancelTest(Guid sessionID, long testID)
        {
            Session session;
            DAQTestBase test;
            ErrorCode result = GetTest(sessionID, testID, out session, out test);
            return result == ErrorCode.None ? test.Cancel(session.DBContext) : result;
        }

        public ErrorCode ResetTest(Guid sessionID, TestSetting test)
        {
            Session session;
            DAQTestBase opened;
            // The opened object is found by the ID inside the setting passed in, and Reset then
            // receives that whole setting.
            ErrorCode result = GetTest(sessionID, test.ID, out session, out opened);
            return result == ErrorCode.None ? opened.Reset(session.DBContext, test) : result;
        }

        public ErrorCode TriggerTest(Guid sessionID, long testID, int triggerType, object param)
        {
            Session session;
            DAQTestBase test;
            bool testChanged;
            ErrorCode result = GetTest(sessionID, testID, out session, out test);
            return result == ErrorCode.None ? test.TriggerTest(session.DBContext, triggerType, param, out testChanged) : result;
        }

        public ErrorCode GetTestStatus(Guid sessionID, long testID, out TestRunStatus status)
        {
            Session session;
            DAQTestBase test;
            ErrorCode result = GetTest(sessionID, testID, out session, out test);
            // On any lookup error the status is Unknown and the error code is returned.
            status = result == ErrorCode.None ? test.Status : TestRunStatus.Unknown;
            return result;
        }

        public ErrorCode GetRunningTestList(Guid sessionID, out List<TestNode> settingList)
        {
            Session session;
            settingList = null;
            ErrorCode result = GetSession(sessionID, out session);
            if (result == ErrorCode.None)
            {
                List<DAQTestBase> opened;
                lock (tests)
                {
                    opened = tests.Values.ToList();
                }
                settingList = new List<TestNode>();
                // Only objects held in tests are looked at, so a test is listed only while its
                // object is kept. Each node is read from the global context, and a failed read
                // just leaves that test out of the list.
                foreach (DAQTestBase test in opened.Where(t => TestRunnerStatusHelper.IsTestRunning(t.Status)))
                {
                    TestNode node;
                    if (GlobalDBContext.Context.GetTestItem(test.ID, out node))
                    {
                        settingList.Add(node);
                    }
                }
            }
            return result;
        }

        public ErrorCode GetTestDevState(Guid sessionID, long testID, out List<DeviceCommStatus> statusList)
        {
            Session session;
            DAQTestBase test;
            ErrorCode result = GetTest(sessionID, testID, out session, out test);
            // On a lookup error the list is null, not empty.
            statusList = result == ErrorCode.None ? test.GetDeviceStatus() : null;
            return result;
        }

        public ErrorCode GetTestAlarmHold(Guid sessionID, long testID, out bool alarmHold)
        {
            Session session;
            DAQTestBase test;
            ErrorCode result = GetTest(sessionID, testID, out session, out test);
            // false whenever the lookup fails, so a missing test never reads as holding an alarm.
            alarmHold = result == ErrorCode.None && test.AlarmHold;
            return result;
        }

        public ErrorCode AckTestAlarm(Guid sessionID, long testID)
        {
            Session session;
            DAQTestBase test;
            ErrorCode result = GetTest(sessionID, testID, out session, out test);
            if (result == ErrorCode.None)
            {
                test.AckAlarm();
            }
            return result;
        }

        #endregion Run

        #region Data

        public ErrorCode GetTestData(Guid sessionID, long testID, ref long startNo, ref long endNo, out MemDataProvider data)
        {
            Session session;
            DAQTestBase test;
            IDataProvider provider = null;
            ErrorCode result = GetTest(sessionID, testID, out session, out test);
            if (result == ErrorCode.None)
            {
                // Start and end numbers go in and come back by ref, so after the call they hold
                // whatever range the test set.
                test.GetData(ref startNo, ref endNo, out provider);
            }
            // Runs even on a lookup error: provider is still null then, so data comes out null.
            data = ToMemDataProvider(provider);
            return result;
        }

        public ErrorCode GetTestRawData(Guid sessionID, long testID, ref long startNo, ref long endNo, out byte[] dataBuf)
        {
            Session session;
            DAQTestBase test;
            dataBuf = null;
            ErrorCode result = GetTest(sessionID, testID, out session, out test);
            if (result == ErrorCode.None)
            {
                test.GetRawData(ref startNo, ref endNo, out dataBuf);
            }
            return result;
        }

        public ErrorCode GetTestAllData(Guid sessionID, long testID, out MemDataProvider data)
        {
            Session session;
            DAQTestBase test;
            IDataProvider provider = null;
            ErrorCode result = GetTest(sessionID, testID, out session, out test);
            if (result == ErrorCode.None)
            {
                // Same as GetTestData but asks for the whole recording, with no range in or out.
                test.GetData(out provider);
            }
            data = ToMemDataProvider(provider);
            return result;
        }

        public ErrorCode GetTestDataRange(Guid sessionID, long testID, out long startNo, out long endNo)
        {
            Session session;
            DAQTestBase test;
            startNo = -1;
            endNo = -1;
            ErrorCode result = GetTest(sessionID, testID, out session, out test);
            if (result == ErrorCode.None)
            {
                // On a lookup error both numbers stay -1.
                test.GetDataRange(out startNo, out endNo);
            }
            return result;
        }

        public ErrorCode GetDualTestData(Guid sessionID, long testID, ref long startNo, ref long endNo, out MemDataProvider data)
        {
            Session session;
            DualIntervalTest test;
            IDataProvider provider = null;
            // Asking for DualIntervalTest makes every dual call answer NotPermit for any other
            // kind of test.
            ErrorCode result = GetTest(sessionID, testID, out session, out test);
            if (result == ErrorCode.None)
            {
                // The range is read and returned by ref the same way as in GetTestData, but from
                // the dual recording.
                test.GetDualData(ref startNo, ref endNo, out provider);
            }
            data = ToMemDataProvider(provider);
            return result;
        }

        public ErrorCode GetDualTestRawData(Guid sessionID, long testID, ref long startNo, ref long endNo, out byte[] dataBuf)
        {
            Session session;
            DualIntervalTest test;
            dataBuf = null;
            ErrorCode result = GetTest(sessionID, testID, out session, out test);
            if (result == ErrorCode.None)
            {
                test.GetDualRawData(ref startNo, ref endNo, out dataBuf);
            }
            return result;
        }

        public ErrorCode GetDualTestAllData(Guid sessionID, long testID, out MemDataProvider data)
        {
            Session session;
            DualIntervalTest test;
            IDataProvider provider = null;
            ErrorCode result = GetTest(sessionID, testID, out session, out test);
            if (result == ErrorCode.None)
            {
                test.GetDualData(out provider);
            }
            data = ToMemDataProvider(provider);
            return result;
        }

        public ErrorCode GetDualTestDataRange(Guid sessionID, long testID, out long startNo, out long endNo)
        {
            Session session;
            DualIntervalTest test;
            startNo = -1;
            endNo = -1;
            ErrorCode result = GetTest(sessionID, testID, out session, out test);
            if (result == ErrorCode.None)
            {
                // As in GetTestDataRange, both stay -1 on a lookup error.
                test.GetDualDataRange(out startNo, out endNo);
            }
            return result;
        }

        #endregion Data

        #region Marks and display

        public ErrorCode GetTestMark(Guid sessionID, long testID, ref int startIndex, ref int endIndex, out List<DataMark> marks)
        {
            Session session;
            DAQTestBase test;
            marks = null;
            ErrorCode result = GetTest(sessionID, testID, out session, out test);
            if (result == ErrorCode.None)
            {
                // The indices go in and come back by ref, so after the call they are the ones the
                // test used. marks stays null on a lookup error.
                test.GetMarks(ref startIndex, ref endIndex, out marks);
            }
            return result;
        }

        public ErrorCode AppendTestMark(Guid sessionID, long testID, DataMark mark)
        {
            Session session;
            DAQTestBase test;
            ErrorCode result = GetTest(sessionID, testID, out session, out test);
            if (result == ErrorCode.None)
            {
                test.AppendMark(mark);
            }
            return result;
        }

        public ErrorCode DeleteTestMark(Guid sessionID, long testID, long groupMask, long start, long end)
        {
            Session session;
            DAQTestBase test;
            ErrorCode result = GetTest(sessionID, testID, out session, out test);
            if (result == ErrorCode.None)
            {
                // groupMask, start and end go to the test unchanged; the test decides which marks
                // they match.
                test.DeleteMarks(groupMask, start, end);
            }
            return result;
        }

        public ErrorCode UpdateTestDisplaySetting(Guid sessionID, long testID, byte[] displaySetting)
        {
            Session session;
            DAQTestBase test;
            ErrorCode result = GetTest(sessionID, testID, out session, out test);
            if (result == ErrorCode.None)
            {
                // The bytes are passed on as they are, with no check on them here.
                test.UpdateDisplaySetting(displaySetting);
            }
            return result;
        }

        public ErrorCode GetTestDisplaySetting(Guid sessionID, long testID, out byte[] displaySetting)
        {
            Session session;
            DAQTestBase test;
            displaySetting = null;
            ErrorCode result = GetTest(sessionID, testID, out session, out test);
            if (result == ErrorCode.None)
            {
                test.GetDisplaySetting(out displaySetting);
            }
            return result;
        }

        #endregion Marks and display

        #region Manual intervention

        public ErrorCode WriteTestData(Guid sessionID, long testID, int tagIndex, double value)
        {
            Session session;
            DAQTestBase test;
            ErrorCode result = GetTest(sessionID, testID, out session, out test);
            // The value goes straight to the opened test at tagIndex, and the test's own code is
            // returned.
            return result == ErrorCode.None ? test.WriteData(tagIndex, value) : result;
        }

        public ErrorCode ExecuteOnTag(Guid sessionID, long testID, int tagIndex, string command, out string recvMessage)
        {
            Session session;
            DAQTestBase test;
            recvMessage = null;
            ErrorCode result = GetTest(sessionID, testID, out session, out test);
            // Runs the command on the device behind the tag. The reply comes back in recvMessage,
            // which stays null on a lookup error.
            return result == ErrorCode.None ? test.ExecuteOnDevice(tagIndex, command, out recvMessage) : result;
        }

        public ErrorCode ExecuteOnDevice(Guid sessionID, long testID, string devName, string command, out string recvMessage)
        {
            Session session;
            DAQTestBase test;
            recvMessage = null;
            ErrorCode result = GetTest(sessionID, testID, out session, out test);
            // Works like ExecuteOnTag, except that the device is chosen by its name rather than
            // through a tag.
            return result == ErrorCode.None ? test.ExecuteOnDevice(devName, command, out recvMessage) : result;
        }

        #endregion Manual intervention
    }
}
