/*
 * Answers client calls for devices, device search, trial runs, benches and stop conditions. Each
 * call first resolves its session through GetSession, and the first failing step's ErrorCode is
 * returned. Device writes read the device itself through the engine (ReadDevice) before storing,
 * and successful device and bench changes post an instant message through MessageManager;
 * condition changes post none. Search keeps one driver object per device type in searchDrivers, so
 * SearchDevices and a later GetSearchedDevices reach the same object. Trial runs live in
 * deviceTests under negative IDs, one per session, and the reference counts all come from one read
 * of the stored tests in CountTestChannels.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using MelviRix.Data.Core;
using MelviRix.Driver;
using MelviRix.Message;
using MelviRix.Server.Base;
using MelviRix.Server.Test;
using MelviRix.Test.Base;
using MelviRix.Test.Condition;
using MelviRix.Test.DBAccess;

namespace DAQTestServer
{
    /// <summary>
    /// Devices, device search and trial runs, benches and stop conditions.
    /// </summary>
    public partial class TestService
    {
        #region Field/Property

        /// <summary>
        /// The device trial runs by ID, each the one of its session (Session.DeviceTestID). A trial
        /// run's ID is negative: it meets no test of the store, where DeviceTest still writes its
        /// status, and -1 stays the session's "none".
        /// </summary>
        private readonly Dictionary<long, DeviceTest> deviceTests = new Dictionary<long, DeviceTest>();
        /// <summary>
        /// Interlocked.Decrement runs before the value is used, so the first trial run gets -2, the
        /// next -3, and -1 is never handed out; concurrent starts still get distinct IDs.
        /// </summary>
        private long lastDeviceTestID = -1;

        /// <summary>
        /// The driver object of each device type searched: SearchDevices starts its search and
        /// GetSearchedDevices collects what it found.
        /// </summary>
        private readonly Dictionary<string, IDeviceComm> searchDrivers = new Dictionary<string, IDeviceComm>();

        #endregion Field/Property

        #region Devices

        /// <summary>
        /// The device types of the loaded drivers with their TCP ports and set-up tools (none in
        /// DemoMode, where no driver is loaded).
        /// </summary>
        public ErrorCode GetSupportedModbusDevList(out ObservableCollection<ModbusDeviceInfo> devices)
        {
            // Types and ports are paired by index within each driver, and a type with no port at
            // its index gets 0: types [A, B] with ports [502] give A on 502 and B on 0. Drivers'
            // lists are concatenated in DriverDict's order.
            devices = new ObservableCollection<ModbusDeviceInfo>(DriverHelper.DriverDict.Values.SelectMany(d => d.SupportedDeviceTypeList.Select((type, i) =>
                new ModbusDeviceInfo() { DevName = type, PortNo = i < d.SupportedDevicePortNoList.Count ? d.SupportedDevicePortNoList[i] : 0, Url = d.Url })));
            return ErrorCode.None;
        }

        /// <summary>
        /// Returns no ErrorCode: devices stays null when the session is unknown or the database
        /// read fails.
        /// </summary>
        public void GetDeviceList(Guid sessionID, out ObservableCollection<DeviceSetting> devices)
        {
            Session session;
            List<DeviceSetting> list;
            devices = null;
            if (GetSession(sessionID, out session) == ErrorCode.None && GlobalDBContext.Context.GetDBDeviceList(out list))
            {
                devices = new ObservableCollection<DeviceSetting>(list);
            }
        }

        /// <summary>
        /// Refuses a name another device has, then reads the device's serial number and channels
        /// from it as the engine mounts it.
        /// </summary>
        private ErrorCode ReadDevice(Session session, DeviceSetting device, long exceptID)
        {
            // exceptID is left out of the name check, so AddDevice passes 0 and UpdateDevice
            // passes the device's own ID, which lets a device keep its name.
            bool used;
            string serialNo;
            List<ChannelInfo> channels;
            if (!DBDevice.IsNameUsed(session.DBContext, device.Name, exceptID, out used))
            {
                return ErrorCode.DatabaseError;
            }
            if (used)
            {
                return ErrorCode.DeviceNameAlreadyExists;
            }
            if (!engine.ReadDeviceInfo(device, out serialNo, out channels))
            {
                return ErrorCode.CannotGetDeviceInfo;
            }
            device.SerialNo = serialNo;
            // The channels the device reports replace any the caller sent, each tagged with the
            // device's current ID.
            device.Channels = new ObservableCollection<DeviceChannelSetting>(channels.Select(c => new DeviceChannelSetting() { DevID = device.ID, Channel = c }));
            return ErrorCode.None;
        }

        /// <summary>
        /// Stores the device with what it tells of itself (serial number, channels) under a new ID.
        /// </summary>
        public ErrorCode AddDevice(Guid sessionID, DeviceSetting device, out long addedID)
        {
            Session session;
            addedID = 0;
            // Each step runs only while result is still None, so the first failing step's code is
            // returned, addedID stays 0, and the message is posted only after a stored add.
            ErrorCode result = GetSession(sessionID, out session);
            if (result == ErrorCode.None)
            {
                result = ReadDevice(session, device, 0);
            }
            if (result == ErrorCode.None)
            {
                result = DBDevice.Add(session.DBContext, device, ref addedID) ? ErrorCode.None : ErrorCode.DatabaseError;
            }
            if (result == ErrorCode.None)
            {
                MessageManager.Manager.AppendMessage(addedID, InstantMessageCode.IMCreateDevice, device.Name);
            }
            return result;
        }

        /// <summary>
        /// Writes the whole device, read again from the device itself.
        /// </summary>
        public ErrorCode UpdateDevice(Guid sessionID, DeviceSetting device)
        {
            Session session;
            DeviceSetting stored;
            ErrorCode result = GetSession(sessionID, out session);
            if (result == ErrorCode.None)
            {
                // The stored copy is only proof that the ID exists; the values written are the
                // caller's, with serial number and channels read fresh from the device.
                result = DBDevice.GetItem(session.DBContext, device.ID, out stored) ? ReadDevice(session, device, device.ID) : ErrorCode.NotExist;
            }
            if (result == ErrorCode.None)
            {
                result = DBDevice.Update(session.DBContext, device) ? ErrorCode.None : ErrorCode.DatabaseError;
            }
            if (result == ErrorCode.None)
            {
                MessageManager.Manager.AppendMessage(device.ID, InstantMessageCode.IMUpdateDevice, device.Name);
            }
            return result;
        }

        /// <summary>
        /// Writes the device's other values without reading the device: its name, type, address,
        /// serial number and channels stay as stored.
        /// </summary>
        public ErrorCode UpdateDeviceInfo(Guid sessionID, DeviceSetting device)
        {
            Session session;
            DeviceSetting stored = null;
            ErrorCode result = GetSession(sessionID, out session);
            if (result == ErrorCode.None && !DBDevice.GetItem(session.DBContext, device.ID, out stored))
            {
                result = ErrorCode.NotExist;
            }
            if (result == ErrorCode.None)
            {
                // These fields are copied onto the caller's object before writing, so the write
                // cannot rename, move or re-channel the device; stored is set whenever this branch
                // runs.
                device.Name = stored.Name;
                device.DeviceType = stored.DeviceType;
                device.Address = stored.Address;
                device.SerialNo = stored.SerialNo;
                device.Channels = stored.Channels;
                result = DBDevice.Update(session.DBContext, device) ? ErrorCode.None : ErrorCode.DatabaseError;
            }
            if (result == ErrorCode.None)
            {
                MessageManager.Manager.AppendMessage(device.ID, InstantMessageCode.IMUpdateDevice, device.Name);
            }
            return result;
        }

        /// <summary>
        /// A device read now by a test or a trial run is in use; one a stored test uses cannot be
        /// deleted either.
        /// </summary>
        public ErrorCode DeleteDevice(Guid sessionID, long deviceID)
        {
            Session session;
            DeviceSetting stored = null;
            Dictionary<long, int> refNumList = null;
            ErrorCode result = GetSession(sessionID, out session);
            if (result == ErrorCode.None && !DBDevice.GetItem(session.DBContext, deviceID, out stored))
            {
                result = ErrorCode.NotExist;
            }
            if (result == ErrorCode.None)
            {
                // A mounted device is refused before the tests are counted, so refNumList stays
                // null then, and the next check short-circuits on result before touching it.
                result = engine.IsMounted(deviceID) ? ErrorCode.DeviceIsInUse : CountTestChannels(session, c => c.DevID, out refNumList);
            }
            if (result == ErrorCode.None && refNumList.ContainsKey(deviceID))
            {
                result = ErrorCode.DeviceUsedBeDeleted;
            }
            if (result == ErrorCode.None)
            {
                result = DBDevice.Delete(session.DBContext, deviceID) ? ErrorCode.None : ErrorCode.DatabaseError;
            }
            if (result == ErrorCode.None)
            {
                // stored was read before the delete, so its name is still available for the
                // message.
                MessageManager.Manager.AppendMessage(deviceID, InstantMessageCode.IMDeleteDevice, stored.Name);
            }
            return result;
        }

        public ErrorCode GetDevice(Guid sessionID, long deviceID, out DeviceSetting device)
        {
            Session session;
            device = null;
            ErrorCode result = GetSession(sessionID, out session);
            if (result == ErrorCode.None && !DBDevice.GetItem(session.DBContext, deviceID, out device))
            {
                result = ErrorCode.NotExist;
            }
            return result;
        }

        #endregion Devices

        #region Search

        /// <summary>
        /// The driver object kept for the device type, made at its first use; null when no loaded
        /// driver supports the type.
        /// </summary>
        private IDeviceComm SearchDriver(string devTypeName)
        {
            // The lock keeps concurrent calls for one type from making two driver objects, so
            // every later call gets the one kept object.
            lock (searchDrivers)
            {
                IDeviceComm driver;
                if (!searchDrivers.TryGetValue(devTypeName, out driver))
                {
                    // When several loaded drivers list the type, the first in DriverDict's order
                    // is used.
                    DriverInfo info = DriverHelper.DriverDict.Values.FirstOrDefault(d => d.SupportedDeviceTypeList.Contains(devTypeName));
                    driver = (info != null) ? DriverHelper.CreateDeviceComm(info.Type) : null;
                    // A missing driver is not cached, so each call for an unsupported type looks
                    // again.
                    if (driver != null)
                    {
                        searchDrivers.Add(devTypeName, driver);
                    }
                }
                return driver;
            }
        }

        /// <summary>
        /// A type no driver supports cannot be searched; that is no error.
        /// </summary>
        public ErrorCode CanSearchDevice(Guid sessionID, string devTypeName, out bool canSearch)
        {
            Session session;
            ErrorCode result = GetSession(sessionID, out session);
            // canSearch is false when the session is unknown, but the returned code tells that
            // case apart from an unsupported type.
            IDeviceComm driver = (result == ErrorCode.None) ? SearchDriver(devTypeName) : null;
            canSearch = driver != null && driver.CanSearchDevice();
            return result;
        }

        /// <summary>
        /// Starts the search and returns at once; GetSearchedDevices collects the devices found.
        /// </summary>
        public ErrorCode SearchDevices(Guid sessionID, string devTypeName)
        {
            Session session;
            ErrorCode result = GetSession(sessionID, out session);
            if (result == ErrorCode.None)
            {
                IDeviceComm driver = SearchDriver(devTypeName);
                // No driver for the type gives NotExist; a driver that refuses to search gives
                // CannotGetDeviceInfo.
                result = (driver == null) ? ErrorCode.NotExist : driver.SearchDevices() ? ErrorCode.None : ErrorCode.CannotGetDeviceInfo;
            }
            return result;
        }

        public ErrorCode GetSearchedDevices(Guid sessionID, string devTypeName, out List<DeviceBasicInfo> devices)
        {
            Session session;
            devices = null;
            ErrorCode result = GetSession(sessionID, out session);
            if (result == ErrorCode.None)
            {
                IDeviceComm driver = SearchDriver(devTypeName);
                result = (driver != null) ? ErrorCode.None : ErrorCode.NotExist;
                // The list comes from the kept driver object that SearchDevices started for this
                // type.
                devices = (driver != null) ? driver.GetSearchedDevices() : null;
            }
            return result;
        }

        #endregion Search

        #region Trial run

        /// <summary>
        /// Starts a DeviceTest of the mock setting's channels on their stored devices, in place of
        /// the session's previous one. testID is the trial run's new ID; its data are read as a
        /// test's.
        /// </summary>
        public ErrorCode StartTestDevice(Guid sessionID, TestSetting mockSetting, out long testID)
        {
            Session session;
            testID = -1;
            ErrorCode result = GetSession(sessionID, out session);
            if (result != ErrorCode.None)
            {
                return result;
            }
            // The session's previous trial run is stopped first; the NotExist it returns when
            // there is none is ignored.
            StopDeviceTest(session);
            List<DeviceSetting> devices = new List<DeviceSetting>();
            // Each device used by any channel is loaded once however many channels read it, and
            // one missing device ends the call with NotExist before anything starts.
            foreach (long id in mockSetting.Groups.SelectMany(g => g.Channels).Select(c => c.DevID).Distinct())
            {
                DeviceSetting device;
                if (!DBDevice.GetItem(session.DBContext, id, out device))
                {
                    return ErrorCode.NotExist;
                }
                devices.Add(device);
            }

            // a copy of a test may come in any state: the trial run starts as a new test
            mockSetting.ID = Interlocked.Decrement(ref lastDeviceTestID);
            mockSetting.Status = TestRunStatus.CREATED;
            DeviceTest test = new DeviceTest(engine, session.ID, mockSetting, devices.ToArray());
            // The run is registered only after it starts, so on failure testID stays -1 and
            // deviceTests holds no entry for it.
            result = test.Start(session.DBContext);
            if (result == ErrorCode.None)
            {
                lock (deviceTests)
                {
                    deviceTests.Add(mockSetting.ID, test);
                }
                // Storing the ID on the session is what lets StopTestDevice and the next
                // StartTestDevice find this run.
                session.DeviceTestID = testID = mockSetting.ID;
            }
            return result;
        }

        public ErrorCode StopTestDevice(Guid sessionID, long testID)
        {
            Session session;
            ErrorCode result = GetSession(sessionID, out session);
            if (result == ErrorCode.None)
            {
                // Only the session's own current trial run can be stopped; any other ID, including
                // another session's, answers NotExist.
                result = (session.DeviceTestID == testID) ? StopDeviceTest(session) : ErrorCode.NotExist;
            }
            return result;
        }

        /// <summary>
        /// Stops the session's trial run; NotExist when it has none.
        /// </summary>
        private ErrorCode StopDeviceTest(Session session)
        {
            DeviceTest test;
            lock (deviceTests)
            {
                // Taking the entry out under the lock means a second stop for the same session
                // finds nothing and returns NotExist instead of stopping the run twice.
                if (!deviceTests.TryGetValue(session.DeviceTestID, out test))
                {
                    return ErrorCode.NotExist;
                }
                deviceTests.Remove(session.DeviceTestID);
            }
            session.DeviceTestID = -1;
            // Stop runs outside the lock, so a slow stop does not hold up other sessions' starts
            // and stops.
            return test.Stop(session.DBContext);
        }

        #endregion Trial run

        #region References

        /// <summary>
        /// How many stored tests have channels of each key that key() gives (null: none).
        /// </summary>
        private static ErrorCode CountTestChannels(Session session, Func<TestChannelSetting, long?> key, out Dictionary<long, int> refNumList)
        {
            List<TestSetting> tests;
            refNumList = null;
            if (!DBDevice.GetTestGroups(session.DBContext, out tests))
            {
                return ErrorCode.DatabaseError;
            }
            // Distinct works within each test, so a test counts once per key however many channels
            // share it; GroupBy then counts tests per key. Tests reading devices 5, 5 and 7, and 5
            // give {5: 2, 7: 1}. Null keys are dropped, and a key no test uses is absent rather
            // than 0.
            refNumList = tests.SelectMany(t => t.Groups.SelectMany(g => g.Channels).Select(key).Where(k => k != null).Distinct())
                .GroupBy(k => k.Value).ToDictionary(g => g.Key, g => g.Count());
            return ErrorCode.None;
        }

        /// <summary>
        /// By device ID, the number of stored tests that read the device.
        /// </summary>
        public ErrorCode GetDeviceRefNumList(Guid sessionID, out Dictionary<long, int> refNumList)
        {
            Session session;
            refNumList = null;
            ErrorCode result = GetSession(sessionID, out session);
            // refNumList stays null when the session is unknown.
            return (result == ErrorCode.None) ? CountTestChannels(session, c => c.DevID, out refNumList) : result;
        }

        /// <summary>
        /// By channel number, the number of stored tests that read the channel of the device,
        /// directly or through a bench's terminal.
        /// </summary>
        public ErrorCode GetChannelRefNumList(Guid sessionID, long deviceID, out Dictionary<long, int> refNumList)
        {
            Session session;
            refNumList = null;
            ErrorCode result = GetSession(sessionID, out session);
            // Channels on other devices give null and are left out; a channel given through a
            // bench terminal is counted under the terminal's channel number.
            return (result == ErrorCode.None) ? CountTestChannels(session, c => (c.DevID == deviceID) ? (c.Channel ?? c.Terminal.Channel).Channel.no : (long?)null, out refNumList) : result;
        }

        /// <summary>
        /// By the index of the terminal in the bench, the number of stored tests that read the
        /// terminal.
        /// </summary>
        public ErrorCode GetTerminalRefNumList(Guid sessionID, long benchID, out Dictionary<long, int> refNumList)
        {
            Session session;
            BenchSetting bench = null;
            refNumList = null;
            ErrorCode result = GetSession(sessionID, out session);
            if (result == ErrorCode.None && !DBBench.GetItem(session.DBContext, benchID, out bench))
            {
                result = ErrorCode.NotExist;
            }
            if (result == ErrorCode.None)
            {
                // The key is the terminal's position in this list, found by name: with terminals
                // [T1, T2], a test channel on T2 counts under 1. A name listed twice counts under
                // its first index.
                List<string> names = bench.Terminals.Select(t => t.TerminalName).ToList();
                // A test channel counts only when it names this bench and a terminal still on it.
                result = CountTestChannels(session, c => (c.BenchID == benchID && c.Terminal != null && names.Contains(c.Terminal.TerminalName)) ? names.IndexOf(c.Terminal.TerminalName) : (long?)null, out refNumList);
            }
            return result;
        }

        #endregion References

        #region Benches

        public void GetBenchList(Guid sessionID, out ObservableCollection<BenchSetting> benchs)
        {
            Session session;
            benchs = null;
            if (GetSession(sessionID, out session) == ErrorCode.None)
            {
                // benchs stays null when the session is unknown; otherwise it holds what
                // DBBench.GetItems fills in.
                DBBench.GetItems(session.DBContext, ref benchs);
            }
        }

        public ErrorCode AddBench(Guid sessionID, BenchSetting bench, out long addedID)
        {
            Session session;
            addedID = 0;
            ErrorCode result = GetSession(sessionID, out session);
            if (result == ErrorCode.None)
            {
                result = DBBench.Add(session.DBContext, bench, ref addedID) ? ErrorCode.None : ErrorCode.DatabaseError;
            }
            if (result == ErrorCode.None)
            {
                MessageManager.Manager.AppendMessage(addedID, InstantMessageCode.IMCreateBench, bench.Name);
            }
            return result;
        }

        public ErrorCode UpdateBench(Guid sessionID, BenchSetting bench)
        {
            Session session;
            ErrorCode result = GetSession(sessionID, out session);
            if (result == ErrorCode.None)
            {
                // A failed write is reported as NotExist here, where AddBench reports
                // DatabaseError.
                result = DBBench.Update(session.DBContext, bench) ? ErrorCode.None : ErrorCode.NotExist;
            }
            if (result == ErrorCode.None)
            {
                MessageManager.Manager.AppendMessage(bench.ID, InstantMessageCode.IMUpdateBench, bench.Name);
            }
            return result;
        }

        public ErrorCode DeleteBench(Guid sessionID, long benchID)
        {
            Session session;
            BenchSetting stored = null;
            ErrorCode result = GetSession(sessionID, out session);
            // The bench is read before deleting so its name is at hand for the message; a failed
            // read or a failed delete both answer NotExist.
            if (result == ErrorCode.None && !(DBBench.GetItem(session.DBContext, benchID, out stored) && DBBench.Delete(session.DBContext, benchID)))
            {
                result = ErrorCode.NotExist;
            }
            if (result == ErrorCode.None)
            {
                MessageManager.Manager.AppendMessage(benchID, InstantMessageCode.IMDeleteBench, stored.Name);
            }
            return result;
        }

        public ErrorCode GetBench(Guid sessionID, long benchID, out BenchSetting bench)
        {
            Session session;
            bench = null;
            ErrorCode result = GetSession(sessionID, out session);
            if (result == ErrorCode.None && !DBBench.GetItem(session.DBContext, benchID, out bench))
            {
                result = ErrorCode.NotExist;
            }
            return result;
        }

        #endregion Benches

        #region Conditions

        /// <summary>
        /// Returns no ErrorCode: conditions stays null when the session is unknown.
        /// </summary>
        public void GetConditionList(Guid sessionID, out ObservableCollection<ConditionSetting> conditions)
        {
            Session session;
            conditions = null;
            if (GetSession(sessionID, out session) == ErrorCode.None)
            {
                DBCondition.GetItems(session.DBContext, ref conditions);
            }
        }

        public ErrorCode AddCondition(Guid sessionID, ConditionSetting condition, out long addedID)
        {
            Session session;
            addedID = 0;
            ErrorCode result = GetSession(sessionID, out session);
            // Unlike devices and benches, conditions post no instant message on add, update or
            // delete.
            if (result == ErrorCode.None && !DBCondition.Add(session.DBContext, condition, ref addedID))
            {
                result = ErrorCode.DatabaseError;
            }
            return result;
        }

        public ErrorCode UpdateCondition(Guid sessionID, ConditionSetting condition)
        {
            Session session;
            ErrorCode result = GetSession(sessionID, out session);
            // A failed write is reported as NotExist.
            if (result == ErrorCode.None && !DBCondition.Update(session.DBContext, condition))
            {
                result = ErrorCode.NotExist;
            }
            return result;
        }

        public ErrorCode DeleteCondition(Guid sessionID, long conditionID)
        {
            Session session;
            ErrorCode result = GetSession(sessionID, out session);
            // A failed delete is reported as NotExist, with no check that the condition exists
            // first.
            if (result == ErrorCode.None && !DBCondition.Delete(session.DBContext, conditionID))
            {
                result = ErrorCode.NotExist;
            }
            return result;
        }

        public ErrorCode GetCondition(Guid sessionID, long conditionID, out ConditionSetting condition)
        {
            Session session;
            condition = null;
            ErrorCode result = GetSession(sessionID, out session);
            if (result == ErrorCode.None && !DBCondition.GetItem(session.DBContext, conditionID, out condition))
            {
                result = ErrorCode.NotExist;
            }
            return result;
        }

        #endregion Conditions
    }
}
