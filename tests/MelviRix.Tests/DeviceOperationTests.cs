/*
 * Drives devices, trial runs, benches and stop conditions through the service client against a
 * logged-in test server, with each call's ErrorCode asserted. NewDevice, Add, Get and ReadTrialRun
 * are shared with DeviceJobs, whose jobs run in a host program of their own and open their own
 * server. The collection attribute puts these tests together with every other class in
 * "ConfigData", so they share a collection with the tests that use that database.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using MelviRix.Data.Core;
using MelviRix.Data.Provider;
using MelviRix.Message;
using MelviRix.Test.Base;
using MelviRix.Test.Condition;
using MelviRix.Test.DBAccess;
using MelviRix.TestServer;
using Xunit;

namespace MelviRix.Tests
{
    /// <summary>
    /// Devices, trial runs, benches and stop conditions through the real client: demo devices on
    /// the tests' server (DemoMode), the VZ20X stand-in through its driver on a server of a
    /// program of its own (bin/ProgramHost.exe running DeviceJobs, no DemoMode).
    /// </summary>
    [Collection("ConfigData")]
    public class DeviceOperationTests : IClassFixture<ServerFixture>
    {
        /// <summary>
        /// A single fixture instance is shared by every test in this class through IClassFixture.
        /// </summary>
        private readonly ServerFixture server;

        public DeviceOperationTests(ServerFixture server)
        {
            this.server = server;
            // xUnit builds a new instance of the class for each test, so each test begins with a
            // fresh login to the shared server.
            Assert.Equal(ErrorCode.None, server.Login());
        }

        /// <summary>
        /// A device as the client's device panel makes it: VZ20X over Ethernet (a demo device in DemoMode).
        /// </summary>
        internal static DeviceSetting NewDevice(string name, string address, int channels = 0)
        {
            // Type 9 and DeviceType "1" are the values the device panel sets; UpdateDeviceInfo
            // later has to leave DeviceType as "1".
            DeviceSetting device = EngineTests.Device(0, name, channels);
            device.Type = 9;
            device.Guid = Guid.NewGuid();
            device.DeviceType = "1";
            device.Address = address;
            device.UserName = "USER1";
            device.UserID = "";
            // The password matches the user name; the driver job shows that "USER2" makes
            // AddDevice fail with CannotGetDeviceInfo.
            device.Password = "USER1";
            device.CheckTime = DateTime.Today;
            // The calibration is valid for one year less one day from today, and the demo test
            // reads this value back unchanged.
            device.ValidTime = DateTime.Today.AddYears(1).AddDays(-1);
            device.Comment = "";
            return device;
        }

        internal static long Add(DeviceSetting device)
        {
            long id = 0;
            // Asserts success, so a test fails at the point where the add fails; id remains 0 only
            // if the call never sets it.
            Assert.Equal(ErrorCode.None, TestServiceExecutor.Execute(c => c.AddDevice(device, out id)));
            return id;
        }

        internal static DeviceSetting Get(long id)
        {
            DeviceSetting device = null;
            Assert.Equal(ErrorCode.None, TestServiceExecutor.Execute(c => c.GetDevice(id, out device)));
            return device;
        }

        /// <summary>
        /// Waits for the trial run's first count numbers and reads them through GetTestData.
        /// </summary>
        internal static IDataProvider ReadTrialRun(long testID, long count)
        {
            MemDataProvider data = null;
            // Polls with a limit of 20000 until exactly count rows come back; with count 10, rows
            // 0 through 9 are requested.
            Assert.True(TestHelper.WaitFor(() =>
            {
                // start and end are reset on every poll because GetTestData takes them by ref and
                // may change them.
                long start = 0, end = count - 1;
                return TestServiceExecutor.Execute(c => c.GetTestData(testID, ref start, ref end, out data)) == ErrorCode.None
                    && data != null && data.DataNum == count;
            }, 20000));
            return data;
        }

        private static Dictionary<long, int> RefNums(Func<TestServiceClient, Dictionary<long, int>> get)
        {
            Dictionary<long, int> refNumList = null;
            // Only the executor's result is asserted; in the lambdas that call this method, the
            // error code of the inner Get call is discarded and only the dictionary is used.
            Assert.Equal(ErrorCode.None, TestServiceExecutor.Execute(c => refNumList = get(c)));
            return refNumList;
        }

        [Fact]
        public void DemoDevicesAreAddedListedAndUpdatedUnderNamesOfTheirOwn()
        {
            DeviceSetting demo = NewDevice("Demo", "Ethernet,192.168.1.1,34596,YOKOGAWA-VZ20X,1,1000,10000,,,", 3);
            long id = Add(demo);
            // A second device may share the same address as long as its name differs, while
            // reusing the name "Demo" is rejected.
            long other = Add(NewDevice("Other", demo.Address));
            long none;
            Assert.Equal(ErrorCode.DeviceNameAlreadyExists, TestServiceExecutor.Execute(c => c.AddDevice(NewDevice("Demo", demo.Address), out none)));

            DeviceSetting stored = Get(id);
            // For a demo device the server reports the serial number as "DEMO".
            Assert.Equal(new object[] { "Demo", "DEMO", demo.Address, demo.ValidTime }, new object[] { stored.Name, stored.SerialNo, stored.Address, stored.ValidTime });
            // The three requested channels come back numbered 1 to 3, each tied to the new device
            // id.
            Assert.Equal(new[] { 1, 2, 3 }, stored.Channels.Select(c => c.Channel.no));
            Assert.All(stored.Channels, c => Assert.Equal(id, c.DevID));
            ObservableCollection<DeviceSetting> devices = null;
            TestServiceExecutor.Execute(c => c.GetDeviceList(out devices));
            // Filters to the two ids and checks that the earlier device is listed before the later
            // one.
            Assert.Equal(new[] { id, other }, devices.Where(d => d.ID == id || d.ID == other).Select(d => d.ID));

            // the whole device, read again; not under the other's name
            stored.Name = "Demo 2";
            stored.Address = "Ethernet,192.168.1.2,34596,YOKOGAWA-VZ20X,1,1000,10000,,,";
            Assert.Equal(ErrorCode.None, TestServiceExecutor.Execute(c => c.UpdateDevice(stored)));
            Assert.Equal(new[] { "Demo 2", stored.Address }, new[] { Get(id).Name, Get(id).Address });
            stored.Name = "Other";
            // Renaming to a name that another device already holds is rejected, even for an
            // existing device.
            Assert.Equal(ErrorCode.DeviceNameAlreadyExists, TestServiceExecutor.Execute(c => c.UpdateDevice(stored)));

            // its calibration dates and comment: name, type, address and channels stay
            stored.Name = "Renamed";
            stored.DeviceType = "2";
            stored.Address = "Ethernet,10.0.0.1,1,YOKOGAWA-VZ20X,1,1000,10000,,,";
            stored.Channels.RemoveAt(0);
            stored.ValidTime = DateTime.Today.AddYears(2);
            stored.Comment = "calibrated";
            Assert.Equal(ErrorCode.None, TestServiceExecutor.Execute(c => c.UpdateDeviceInfo(stored)));
            DeviceSetting info = Get(id);
            Assert.Equal(new object[] { "Demo 2", "1", "Ethernet,192.168.1.2,34596,YOKOGAWA-VZ20X,1,1000,10000,,,", 3, DateTime.Today.AddYears(2), "calibrated" },
                new object[] { info.Name, info.DeviceType, info.Address, info.Channels.Count, info.ValidTime, info.Comment });

            Assert.Equal(ErrorCode.None, TestServiceExecutor.Execute(c => c.DeleteDevice(other)));
            Assert.Equal(ErrorCode.NotExist, TestServiceExecutor.Execute(c => c.GetDevice(other, out info)));
            // An id that no longer exists fails with NotExist for both reading and info updates.
            Assert.Equal(ErrorCode.NotExist, TestServiceExecutor.Execute(c => c.UpdateDeviceInfo(new DeviceSetting() { ID = other })));
        }

        [Fact]
        public void ATrialRunOfADemoDeviceServesDataUntilItIsStopped()
        {
            long id = Add(NewDevice("Trial", "Ethernet,192.168.1.1,34596,YOKOGAWA-VZ20X,1,1000,10000,,,", 3));
            DeviceSetting device = Get(id);
            long testID = 0;
            TestSetting mock = EngineTests.Setting(0, 0.05, device.Channels.ToArray());
            Assert.Equal(ErrorCode.None, TestServiceExecutor.Execute(c => c.StartTestDevice(mock, out testID)));
            // Trial runs receive ids below -1, which keeps them apart from the positive ids of
            // stored tests.
            Assert.True(testID < -1);

            // the third channel's wave is a slope: 9 + n
            IDataProvider data = ReadTrialRun(testID, 10);
            Assert.Equal(Enumerable.Range(9, 10).Select(v => (double)v), Enumerable.Range(0, 10).Select(n => EngineTests.Value(data, 2, n)));
            // A device cannot be deleted while a trial run is reading from it.
            Assert.Equal(ErrorCode.DeviceIsInUse, TestServiceExecutor.Execute(c => c.DeleteDevice(id)));

            // a second run takes the first one's place
            long secondID = 0;
            Assert.Equal(ErrorCode.None, TestServiceExecutor.Execute(c => c.StartTestDevice(mock, out secondID)));
            // Starting a second run replaced the first, so stopping the first id finds nothing to
            // stop.
            Assert.Equal(ErrorCode.NotExist, TestServiceExecutor.Execute(c => c.StopTestDevice(testID)));
            Assert.Equal(ErrorCode.None, TestServiceExecutor.Execute(c => c.StopTestDevice(secondID)));
            // Stopping the same run a second time fails, so each run can be stopped exactly once.
            Assert.Equal(ErrorCode.NotExist, TestServiceExecutor.Execute(c => c.StopTestDevice(secondID)));
            Assert.Equal(ErrorCode.None, TestServiceExecutor.Execute(c => c.DeleteDevice(id)));
            // Once the device is deleted, a trial run over its channels cannot start.
            Assert.Equal(ErrorCode.NotExist, TestServiceExecutor.Execute(c => c.StartTestDevice(mock, out testID)));
        }

        /// <summary>
        /// A stored test reads channels 1 and 3 of the device directly and channel 2 through
        /// terminal "T2" of a bench; the bench and a stop condition are stored and read back.
        /// </summary>
        [Fact]
        public void ABenchAndAStopConditionAreStoredAndWhatTestsUseIsCountedAndKept()
        {
            long id = Add(NewDevice("Wired", "Ethernet,192.168.1.1,34596,YOKOGAWA-VZ20X,1,1000,10000,,,", 3));
            DeviceSetting device = Get(id);
            // Terminals are named from channel numbers, giving T1 to T3, and each terminal wraps
            // the device's own channel.
            BenchSetting bench = new BenchSetting() { Name = "Bench", Type = 7, Terminals = new ObservableCollection<TerminalSetting>(
                device.Channels.Select(c => new TerminalSetting() { TerminalName = "T" + c.Channel.no, Channel = c })) };
            long benchID = 0;
            Assert.Equal(ErrorCode.None, TestServiceExecutor.Execute(c => c.AddBench(bench, out benchID)));
            bench.ID = benchID;
            bench.Name = "Bench 1";
            Assert.Equal(ErrorCode.None, TestServiceExecutor.Execute(c => c.UpdateBench(bench)));
            BenchSetting stored = null;
            Assert.Equal(ErrorCode.None, TestServiceExecutor.Execute(c => c.GetBench(benchID, out stored)));
            // Type is compared with 7L, so the stored bench type is a long; Terminals[1] is "T2"
            // on channel 2.
            Assert.Equal(new object[] { "Bench 1", 7L, "T2", 2 }, new object[] { stored.Name, stored.Type, stored.Terminals[1].TerminalName, stored.Terminals[1].Channel.Channel.no });
            ObservableCollection<BenchSetting> benches = null;
            TestServiceExecutor.Execute(c => c.GetBenchList(out benches));
            Assert.Contains(benches, b => b.ID == benchID);

            ConditionSetting condition = new ConditionSetting() { Name = "Stable", Type = ConditionType.TempUpWithTime, RunTime = new TimeSpan(2, 0, 0), ValueLimit = 0.5, Description = "2 h" };
            long conditionID = 0;
            Assert.Equal(ErrorCode.None, TestServiceExecutor.Execute(c => c.AddCondition(condition, out conditionID)));
            condition.ID = conditionID;
            condition.SampleDataNum = 5;
            Assert.Equal(ErrorCode.None, TestServiceExecutor.Execute(c => c.UpdateCondition(condition)));
            ConditionSetting read = null;
            Assert.Equal(ErrorCode.None, TestServiceExecutor.Execute(c => c.GetCondition(conditionID, out read)));
            // StoreData output is compared in place of the fields one by one, so SampleDataNum,
            // set only by the update, must survive the round trip.
            Assert.Equal(condition.StoreData(), read.StoreData());
            Assert.Equal(new[] { "Stable", "2 h" }, new[] { read.Name, read.Description });
            ObservableCollection<ConditionSetting> conditions = null;
            TestServiceExecutor.Execute(c => c.GetConditionList(out conditions));
            Assert.Contains(conditions, c => c.ID == conditionID);

            // The test uses channel indexes 0 and 2 directly, and channel 2 through the bench
            // terminal added on the next line.
            TestSetting test = EngineTests.Setting(0, 1, new[] { device.Channels[0], device.Channels[2] });
            test.Groups[0].Channels.Add(new TestChannelSetting() { BenchID = benchID, DevID = id, Terminal = stored.Terminals[1] });
            long testID = 0;
            // The test is written straight into the database with DBTest rather than through the
            // service.
            Assert.True(DBTest.Add(new ConfigdataEntities(), test, ref testID));
            Assert.Equal(1, RefNums(c => { Dictionary<long, int> l; c.GetDeviceRefNumList(out l); return l; })[id]);
            // Every channel counts once, with channel 2 reached through the terminal, while the
            // device counts once for the single test.
            Assert.Equal(new Dictionary<long, int>() { { 1, 1 }, { 2, 1 }, { 3, 1 } }, RefNums(c => { Dictionary<long, int> l; c.GetChannelRefNumList(id, out l); return l; }));
            Assert.Equal(new Dictionary<long, int>() { { 1, 1 } }, RefNums(c => { Dictionary<long, int> l; c.GetTerminalRefNumList(benchID, out l); return l; }));
            // A device that a stored test refers to cannot be deleted, which is a different error
            // from the in-use error a trial run gives.
            Assert.Equal(ErrorCode.DeviceUsedBeDeleted, TestServiceExecutor.Execute(c => c.DeleteDevice(id)));

            // The bench can be deleted even though the stored test still refers to its terminal.
            Assert.Equal(ErrorCode.None, TestServiceExecutor.Execute(c => c.DeleteBench(benchID)));
            Assert.Equal(ErrorCode.NotExist, TestServiceExecutor.Execute(c => c.GetBench(benchID, out stored)));
            Assert.Equal(ErrorCode.None, TestServiceExecutor.Execute(c => c.DeleteCondition(conditionID)));
            Assert.Equal(ErrorCode.NotExist, TestServiceExecutor.Execute(c => c.GetCondition(conditionID, out read)));
        }

        [Fact]
        public void AVZ20XDeviceIsReadThroughItsDriverAndRunOnTrial()
        {
            // Runs the named job of type DeviceJobs in the host program, where the device is read
            // through its real driver.
            DriverTests.RunJob("AddAndRunVZ20X", type: "DeviceJobs");
        }

        [NetnsFact]
        public void TheServerSearchesForVZ20XDevicesInsideANetworkNamespace()
        {
            // Runs only where NetnsFact allows it, executing the Search job inside a network
            // namespace.
            DriverTests.RunJobInNetns("DeviceJobs", "Search");
        }
    }

    /// <summary>
    /// Jobs run by bin/ProgramHost.exe (no DemoMode, bin/Drivers/), each with a test server of its
    /// own called through the real client; each throws when it fails.
    /// </summary>
    public static class DeviceJobs
    {
        public static void AddAndRunVZ20X(string[] args)
        {
            // The logger is opened first, so its port is known when the address is built; the
            // server is disposed before it.
            using (LoggerProcess logger = new LoggerProcess("--interval 10"))
            using (ServerFixture server = new ServerFixture())
            {
                Assert.Equal(ErrorCode.None, server.Login());
                ObservableCollection<ModbusDeviceInfo> types = null;
                Assert.Equal(ErrorCode.None, TestServiceExecutor.Execute(c => c.GetSupportedModbusDevList(out types)));
                // Single throws unless exactly one Modbus type is supported, and that type must
                // listen on port 34596.
                Assert.Equal(new object[] { "YOKOGAWA-VZ20X", 34596 }, new object[] { types.Single().DevName, types.Single().PortNo });

                // its serial number and channels as the stand-in tells them; a wrong password reads nothing
                string address = "Ethernet,127.0.0.1," + logger.Port + ",YOKOGAWA-VZ20X,1,1000,10000,,,";
                long id = DeviceOperationTests.Add(DeviceOperationTests.NewDevice("VZ", address));
                DeviceSetting device = DeviceOperationTests.Get(id);
                // The serial number and the 8 channels come from the device at logger.Port, not
                // from the request.
                Assert.Equal("VZ8000000001", device.SerialNo);
                Assert.Equal(Enumerable.Range(1, 8), device.Channels.Select(c => c.Channel.no));
                DeviceSetting wrong = DeviceOperationTests.NewDevice("VZ wrong", address);
                wrong.Password = "USER2";
                long none;
                Assert.Equal(ErrorCode.CannotGetDeviceInfo, TestServiceExecutor.Execute(c => c.AddDevice(wrong, out none)));

                // channel n of a row is n * 100 + the seconds of its time
                long testID = 0;
                TestSetting mock = EngineTests.Setting(0, 1, new[] { device.Channels[0], device.Channels[1] });
                Assert.Equal(ErrorCode.None, TestServiceExecutor.Execute(c => c.StartTestDevice(mock, out testID)));
                IDataProvider data = DeviceOperationTests.ReadTrialRun(testID, 2);
                for (long n = 0; n < 2; n++)
                {
                    DateTime t;
                    data.GetTime(n, out t);
                    // Channel index 1 is channel 2, so the expected value is 200 plus seconds plus
                    // tenths: at 12.345 s, 345 / 100 gives 3, which becomes 0.3, for 212.3,
                    // compared to 6 decimals.
                    Assert.Equal(200 + t.Second + t.Millisecond / 100 / 10.0, EngineTests.Value(data, 1, n), 6);
                }
                Assert.Equal(ErrorCode.None, TestServiceExecutor.Execute(c => c.StopTestDevice(testID)));
                Assert.Equal(ErrorCode.None, TestServiceExecutor.Execute(c => c.DeleteDevice(id)));
            }
        }

        /// <summary>
        /// In the namespace of the job the stand-in answers from 10.201.0.2; a type no driver
        /// supports cannot be searched.
        /// </summary>
        public static void Search(string[] args)
        {
            // This job has no logger, so whatever it finds answers from inside the namespace.
            using (ServerFixture server = new ServerFixture())
            {
                Assert.Equal(ErrorCode.None, server.Login());
                bool canSearch = false;
                Assert.Equal(ErrorCode.None, TestServiceExecutor.Execute(c => c.CanSearchDevice("YOKOGAWA-VZ20X", out canSearch)));
                Assert.True(canSearch);
                Assert.Equal(ErrorCode.None, TestServiceExecutor.Execute(c => c.CanSearchDevice("GATE", out canSearch)));
                Assert.False(canSearch);
                // A type that no driver can search is refused with NotExist, not with a false
                // flag.
                Assert.Equal(ErrorCode.NotExist, TestServiceExecutor.Execute(c => c.SearchDevices("GATE")));

                Assert.Equal(ErrorCode.None, TestServiceExecutor.Execute(c => c.SearchDevices("YOKOGAWA-VZ20X")));
                // The search runs after SearchDevices returns, so the job waits one second before
                // reading its results.
                Thread.Sleep(1000);
                List<DeviceBasicInfo> found = null;
                Assert.Equal(ErrorCode.None, TestServiceExecutor.Execute(c => c.GetSearchedDevices("YOKOGAWA-VZ20X", out found)));
                // Exactly one device must be found, at the namespace address, on port 34596, with
                // user "USER1".
                DeviceBasicInfo vz = Assert.Single(found);
                Assert.Equal(new object[] { "YOKOGAWA-VZ20X", "10.201.0.2", 34596, "VZ800-8CH", "USER1" },
                    new object[] { vz.Name, vz.connection.host, vz.connection.port, vz.connection.extraInfo, vz.connection.userName });
            }
        }
    }
}
