using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using MelviRix.Data.Core;
using MelviRix.Data.Provider;
using MelviRix.Driver;
using MelviRix.Log;
using MelviRix.Test.Base;

namespace MelviRix.Data.Engine
{
    /// <summary>
    /// Reads the measuring devices for the tasks of the running tests. A device is mounted once for
    /// all tasks using it (DeviceBase over the driver that supports its type, or over a DemoDevice
    /// when the program's appSettings have DemoMode true). A task, keyed by its test's ID, holds the
    /// test's channels as tags and a buffer of records numbered from 0: number n is the time
    /// origin + n * interval. Execute builds the numbers that are due: a device that keeps its own
    /// rows (FIFO mode) gives the row nearest to that time, another is read for each number. Values
    /// are recorded as doubles with their status and the alarm bits of the channel's levels.
    /// A device that fails or comes back leaves a mark on the data.
    /// </summary>
    public class DataEngine
    {
        #region Field/Property

        /// <summary>Type code of a recorded value (a double).</summary>
        private const int DoubleType = 1032;

        private static readonly TimeSpan ReconnectInterval = new TimeSpan(0, 0, 5);

        private readonly object sync = new object();
        private readonly Dictionary<long, DAQTask> tasks = new Dictionary<long, DAQTask>();
        private readonly Dictionary<long, MountedDevice> devices = new Dictionary<long, MountedDevice>();
        private readonly int capacity;
        private readonly bool demoMode;

        #endregion Field/Property

        #region Constructor

        /// <param name="capacity">Most tasks at once; CreateTask refuses more.</param>
        public DataEngine(int capacity)
        {
            this.capacity = capacity;
            bool demo;
            demoMode = Boolean.TryParse(ConfigurationManager.AppSettings["DemoMode"], out demo) && demo;
            if (!demoMode)
            {
                DriverHelper.LoadDrivers();
            }
        }

        #endregion Constructor

        #region Devices

        /// <summary>
        /// Mounts and connects the device, or counts one more user of a mounted one.
        /// </summary>
        public bool MountDevice(DeviceSetting device)
        {
            lock (sync)
            {
                MountedDevice mounted;
                if (!devices.TryGetValue(device.ID, out mounted))
                {
                    mounted = new MountedDevice(device, demoMode);
                    devices.Add(device.ID, mounted);
                }
                mounted.MountCount++;
                return mounted.Connected;
            }
        }

        /// <summary>
        /// Disconnects the device when its last user unmounts it.
        /// </summary>
        public void UnmountDevice(DeviceSetting device)
        {
            lock (sync)
            {
                MountedDevice mounted;
                if (devices.TryGetValue(device.ID, out mounted) && --mounted.MountCount <= 0)
                {
                    mounted.Device.Disconnect();
                    devices.Remove(device.ID);
                }
            }
        }

        /// <summary>
        /// True while a task reads the device.
        /// </summary>
        public bool IsMounted(long deviceID)
        {
            lock (sync)
            {
                return devices.ContainsKey(deviceID);
            }
        }

        /// <summary>
        /// Connects the device as a mount does (through its driver, or a DemoDevice in DemoMode),
        /// reads its serial number and channels and disconnects it; false when it cannot be read.
        /// </summary>
        public bool ReadDeviceInfo(DeviceSetting device, out string serialNo, out List<ChannelInfo> channels)
        {
            MountedDevice mounted = new MountedDevice(device, demoMode);
            serialNo = mounted.SerialNo;
            channels = null;
            bool result = mounted.Connected && mounted.Device.ReadChannelInfo(out channels);
            mounted.Device.Disconnect();
            return result;
        }

        #endregion Devices

        #region Tasks

        /// <summary>
        /// Makes the task of the setting's channels read from the given devices.
        /// </summary>
        /// <returns>The setting's ID; -1 when the engine runs its most tasks already, the ID has a task or the interval is not positive.</returns>
        public long CreateTask(TaskType type, TestSetting setting, DeviceSetting[] devices)
        {
            lock (sync)
            {
                if (tasks.Count >= capacity || tasks.ContainsKey(setting.ID) || setting.Interval <= 0)
                {
                    return -1;
                }
                tasks.Add(setting.ID, new DAQTask(setting, devices));
                return setting.ID;
            }
        }

        public void DeleteTask(long id)
        {
            lock (sync)
            {
                tasks.Remove(id);
            }
        }

        public bool Start(long id)
        {
            lock (sync)
            {
                DAQTask task;
                if (tasks.TryGetValue(id, out task))
                {
                    task.Started = true;
                }
                return task != null;
            }
        }

        public void Stop(long id)
        {
            lock (sync)
            {
                DAQTask task;
                if (tasks.TryGetValue(id, out task))
                {
                    task.Started = false;
                }
            }
        }

        public void GetTaskNumInfo(out int tasks, out int capacity)
        {
            lock (sync)
            {
                tasks = this.tasks.Count;
                capacity = this.capacity;
            }
        }

        /// <summary>
        /// Reads the task's devices and records the data numbers that are due.
        /// </summary>
        public void Execute(long id)
        {
            lock (sync)
            {
                DAQTask task;
                if (!tasks.TryGetValue(id, out task) || !task.Started)
                {
                    return;
                }
                DateTime now = DateTime.Now;
                long firstNo = (task.Buffer != null) ? task.Buffer.NextNo : 0;
                MountedDevice[] mounted = task.DeviceIDs.Select(d => devices.ContainsKey(d) ? devices[d] : null).ToArray();

                // rows of FIFO devices go to every task reading the device
                foreach (MountedDevice device in mounted.Where(d => d != null && d.FifoMode).Distinct())
                {
                    List<Row> rows = device.ReadRows();
                    foreach (DAQTask t in tasks.Values.Where(t => t.Started))
                    {
                        for (int i = 0; i < t.DeviceIDs.Length; i++)
                        {
                            if (t.DeviceIDs[i] == device.Setting.ID)
                            {
                                t.Queues[i].AddRange(rows);
                            }
                        }
                    }
                }

                if (task.Buffer == null)
                {
                    // the first FIFO row starts the numbering; without FIFO devices, now does
                    int first = Array.FindIndex(mounted, d => d != null && d.FifoMode);
                    if (first >= 0 && task.Queues[first].Count == 0)
                    {
                        UpdateDeviceStatus(task, mounted, firstNo);
                        return;
                    }
                    DateTime origin = (first >= 0) ? task.Queues[first][0].Time : now;
                    task.Buffer = new MemDataProvider(task.Tags, 0, origin, task.Interval, DataProviderHelper.CalcMaxDataNum(task.Interval, 10), true);
                }

                double half = task.Interval / 2;
                for (long no = task.Buffer.NextNo; ; no++)
                {
                    DateTime time;
                    task.Buffer.GetTime(no, out time);
                    if (time > now)
                    {
                        break;
                    }
                    // a working FIFO device decides a number once it has a row past it
                    bool ready = true;
                    for (int i = 0; i < mounted.Length && ready; i++)
                    {
                        if (mounted[i] != null && mounted[i].FifoMode && mounted[i].Connected)
                        {
                            List<Row> queue = task.Queues[i];
                            queue.RemoveAll(r => (time - r.Time).TotalSeconds > half);
                            ready = queue.Count > 0;
                        }
                    }
                    if (!ready)
                    {
                        break;
                    }
                    Row[] rows = new Row[mounted.Length];
                    for (int i = 0; i < mounted.Length; i++)
                    {
                        if (mounted[i] == null)
                        {
                            continue;
                        }
                        if (!mounted[i].FifoMode)
                        {
                            List<Row> read = mounted[i].ReadRows();
                            rows[i] = (read.Count > 0) ? read[0] : null;
                        }
                        else if (task.Queues[i].Count > 0 && (task.Queues[i][0].Time - time).TotalSeconds <= half)
                        {
                            rows[i] = task.Queues[i][0];
                            task.Queues[i].RemoveAt(0);
                        }
                    }
                    task.Buffer.AppendData(no, task.MakeRecord(rows));
                }
                UpdateDeviceStatus(task, mounted, firstNo);
            }
        }

        #endregion Tasks

        #region Data

        /// <summary>
        /// Buffered range, both ends included; -1, -1 when there is no data.
        /// </summary>
        public void GetDataRange(long id, out long startNo, out long endNo)
        {
            lock (sync)
            {
                DAQTask task;
                startNo = -1;
                endNo = -1;
                if (tasks.TryGetValue(id, out task) && task.Buffer != null && task.Buffer.DataNum > 0)
                {
                    task.Buffer.GetDataRange(out startNo, out endNo);
                }
            }
        }

        /// <summary>
        /// Copy of the buffered part of startNo..endNo (startNo -1: from the oldest, endNo -1: to
        /// the newest), at most maxNum numbers from startNo on (-1: all); startNo and endNo become
        /// the range returned. Null when there is no data there.
        /// </summary>
        public IDataProvider GetDataProvider(long id, ref long startNo, ref long endNo, int maxNum = -1)
        {
            lock (sync)
            {
                DAQTask task;
                if (!tasks.TryGetValue(id, out task) || task.Buffer == null || task.Buffer.DataNum == 0)
                {
                    return null;
                }
                long start = System.Math.Max(startNo, task.Buffer.OriginNo);
                long end = (endNo < 0) ? task.Buffer.NextNo - 1 : System.Math.Min(endNo, task.Buffer.NextNo - 1);
                if (maxNum > 0 && end - start + 1 > maxNum)
                {
                    end = start + maxNum - 1;
                }
                IDataProvider data;
                if (!task.Buffer.GetData(start, end, out data))
                {
                    return null;
                }
                startNo = start;
                endNo = end;
                return data;
            }
        }

        public IDataProvider GetDataProvider(long id)
        {
            long startNo = -1;
            long endNo = -1;
            return GetDataProvider(id, ref startNo, ref endNo);
        }

        /// <summary>
        /// Raw records of startNo..endNo (endNo -1: to the newest), at most 1000 of them; endNo
        /// becomes the last number delivered, startNo - 1 (and dataBuf null) when there is none.
        /// </summary>
        public void GetRawData(long id, ref long startNo, ref long endNo, ref byte[] dataBuf)
        {
            lock (sync)
            {
                DAQTask task;
                dataBuf = null;
                if (tasks.TryGetValue(id, out task) && task.Buffer != null)
                {
                    dataBuf = DataProviderHelper.MakeScanData(task.Buffer, ref startNo, ref endNo, 1000);
                }
                else
                {
                    endNo = startNo - 1;
                }
            }
        }

        /// <summary>
        /// The task's marks from index (-1: the first) to lastIndex (-1: the newest); lastIndex
        /// becomes the index of the last mark returned, index - 1 when there is none.
        /// </summary>
        public List<DataMark> GetMarks(long id, ref int index, ref int lastIndex)
        {
            lock (sync)
            {
                DAQTask task;
                List<DataMark> marks = tasks.TryGetValue(id, out task) ? task.Marks : new List<DataMark>();
                int first = System.Math.Max(index, 0);
                int last = (lastIndex < 0) ? marks.Count - 1 : System.Math.Min(lastIndex, marks.Count - 1);
                index = first;
                lastIndex = System.Math.Max(last, first - 1);
                return marks.Skip(first).Take(lastIndex - first + 1).ToList();
            }
        }

        /// <summary>
        /// True once a recorded value was in alarm, until AckAlarm.
        /// </summary>
        public bool GetAlarmHold(long id)
        {
            lock (sync)
            {
                DAQTask task;
                return tasks.TryGetValue(id, out task) && task.AlarmHold;
            }
        }

        public void AckAlarm(long id)
        {
            lock (sync)
            {
                DAQTask task;
                if (tasks.TryGetValue(id, out task))
                {
                    task.AlarmHold = false;
                }
            }
        }

        public void GetTags(long id, ref List<TagInfo> tags)
        {
            lock (sync)
            {
                DAQTask task;
                if (tasks.TryGetValue(id, out task))
                {
                    tags = task.Tags.Select(t => (TagInfo)t.Clone()).ToList();
                }
            }
        }

        /// <summary>
        /// A new list of the states of the task's devices, in the order they were given.
        /// </summary>
        public List<DeviceCommStatus> GetDeviceStatus(long id)
        {
            lock (sync)
            {
                DAQTask task;
                return tasks.TryGetValue(id, out task) ? new List<DeviceCommStatus>(task.Statuses) : new List<DeviceCommStatus>();
            }
        }

        #endregion Data

        #region Device operations

        /// <summary>
        /// Writes the value to the channel of the tag on its device.
        /// </summary>
        public bool WriteData(long id, int tagIndex, double value)
        {
            lock (sync)
            {
                MountedDevice device = FindTagDevice(id, tagIndex);
                return device != null && device.Device.WriteData(new Dictionary<int, double>() { { tasks[id].Tags[tagIndex].channelInfo.no, value } }) > 0;
            }
        }

        public bool ExecuteOnDevice(long id, int tagIndex, string command, ref string recvMessage)
        {
            lock (sync)
            {
                MountedDevice device = FindTagDevice(id, tagIndex);
                return device != null && device.Device.ExecuteOnDevice(command, out recvMessage);
            }
        }

        /// <summary>
        /// Sends the command to the task's device of that name; recvMessage is its reply.
        /// </summary>
        public bool ExecuteOnDevice(long id, string devName, string command, ref string recvMessage)
        {
            lock (sync)
            {
                DAQTask task;
                MountedDevice device = null;
                if (tasks.TryGetValue(id, out task))
                {
                    device = task.DeviceIDs.Where(d => devices.ContainsKey(d)).Select(d => devices[d]).FirstOrDefault(d => d.Setting.Name == devName);
                }
                return device != null && device.Device.ExecuteOnDevice(command, out recvMessage);
            }
        }

        #endregion Device operations

        #region Method

        private MountedDevice FindTagDevice(long id, int tagIndex)
        {
            DAQTask task;
            MountedDevice device = null;
            if (tasks.TryGetValue(id, out task) && tagIndex >= 0 && tagIndex < task.Tags.Count)
            {
                devices.TryGetValue(task.TagDeviceIDs[tagIndex], out device);
            }
            return device;
        }

        /// <summary>
        /// Takes the states of the task's devices; a device failing or coming back leaves a mark
        /// on the first data number of this Execute, in every group.
        /// </summary>
        private static void UpdateDeviceStatus(DAQTask task, MountedDevice[] mounted, long no)
        {
            for (int i = 0; i < mounted.Length; i++)
            {
                DeviceCommStatus last = task.Statuses[i];
                DeviceCommStatus now = (mounted[i] != null) ? mounted[i].Status : DeviceCommStatus.FAILED;
                bool failed = (now == DeviceCommStatus.NG || now == DeviceCommStatus.FAILED);
                string change = null;
                if (failed && (last == DeviceCommStatus.OK || last == DeviceCommStatus.UNKNOWN))
                {
                    change = "communication failed";
                }
                else if (now == DeviceCommStatus.OK && (last == DeviceCommStatus.NG || last == DeviceCommStatus.FAILED))
                {
                    change = "communication recovered";
                }
                if (change != null)
                {
                    task.Marks.Add(new DataMark() { dataNo = no, groupMask = -1, comment = task.DeviceNames[i] + ": " + change });
                }
                task.Statuses[i] = now;
            }
        }

        #endregion Method

        /// <summary>
        /// One reading of a device: the values by channel number.
        /// </summary>
        private class Row
        {
            public DateTime Time;
            public Dictionary<int, double> Values = new Dictionary<int, double>();
        }

        /// <summary>
        /// A device mounted for one or more tasks.
        /// </summary>
        private class MountedDevice
        {
            public readonly DeviceSetting Setting;
            public readonly DeviceBase Device = new DeviceBase();
            public int MountCount;
            public bool Connected;
            /// <summary>The device keeps its rows until read (else it is read for each row).</summary>
            public bool FifoMode;
            public DeviceCommStatus Status = DeviceCommStatus.UNKNOWN;
            public string SerialNo;
            private TimeSpan interval;
            private DateTime nextConnectTime = DateTime.MinValue;

            public MountedDevice(DeviceSetting setting, bool demoMode)
            {
                Setting = setting;
                List<ChannelInfo> channels = (setting.Channels != null) ? setting.Channels.Select(c => c.Channel).ToList() : new List<ChannelInfo>();
                bool result;
                if (demoMode)
                {
                    DemoDevice demo = new DemoDevice();
                    demo.Setup(channels.Select((c, i) => (WaveType)((i + 1) % 6)).ToList(), 0, 100, channels);
                    result = Device.Setup(new CommParam(), demo, channels);
                }
                else
                {
                    CommParam param;
                    string driverName;
                    result = MakeCommParam(setting, out param, out driverName) && Device.Setup(param, driverName, channels);
                }
                if (result)
                {
                    Connect(false);
                }
                else
                {
                    LogWriter.Instance.WriteToLog(EventLogEntryType.Error, string.Format("No driver for device {0} ({1}).", setting.Name, setting.Address));
                    Status = DeviceCommStatus.FAILED;
                    nextConnectTime = DateTime.MaxValue;
                }
            }

            /// <summary>
            /// The new rows of a FIFO device, or one row read now; none when the device fails (it
            /// is connected again after a while).
            /// </summary>
            public List<Row> ReadRows()
            {
                List<Row> rows = new List<Row>();
                if (!Connected && DateTime.Now >= nextConnectTime)
                {
                    Connect(true);
                }
                if (Connected)
                {
                    DateTime time;
                    Dictionary<int, List<double>> data;
                    bool configChanged, sessionChanged;
                    if (Device.ReadData(out time, out data, out configChanged, out sessionChanged))
                    {
                        Status = DeviceCommStatus.OK;
                        int count = data.Count > 0 ? data.Values.Max(v => v.Count) : 0;
                        for (int j = 0; j < count; j++)
                        {
                            Row row = new Row() { Time = time.AddTicks(interval.Ticks * j) };
                            foreach (KeyValuePair<int, List<double>> ch in data.Where(ch => ch.Value.Count > j))
                            {
                                row.Values[ch.Key] = ch.Value[j];
                            }
                            rows.Add(row);
                        }
                    }
                    else
                    {
                        Status = DeviceCommStatus.NG;
                        Connected = false;
                        nextConnectTime = DateTime.Now + ReconnectInterval;
                    }
                }
                return rows;
            }

            private void Connect(bool reconnect)
            {
                bool timeCalib;
                Connected = Device.Connect(reconnect) && Device.ReadBasicInfo(out SerialNo, out interval, out FifoMode, out timeCalib);
                if (!Connected)
                {
                    Status = DeviceCommStatus.FAILED;
                    nextConnectTime = DateTime.Now + ReconnectInterval;
                }
            }

            /// <summary>
            /// Address "Ethernet,host,port,device type name,...": the driver is the one that
            /// supports a type named there; ExtData carries the login (type, user name, user ID,
            /// password).
            /// </summary>
            private static bool MakeCommParam(DeviceSetting setting, out CommParam param, out string driverName)
            {
                string[] address = (setting.Address ?? "").Split(',');
                param = new CommParam();
                DriverInfo driver = DriverHelper.DriverDict.Values.FirstOrDefault(d => address.Any(a => d.SupportedDeviceTypeList.Contains(a)));
                driverName = (driver != null) ? driver.Name : null;
                ushort port;
                if (driver == null || address[0] != "Ethernet" || address.Length < 3 || !UInt16.TryParse(address[2], out port))
                {
                    return false;
                }
                param.CommType = CommType.SOCKET;
                param.Ethernet.Host = address[1];
                param.Ethernet.Port = port;
                param.ExtData = string.Join(",", setting.DeviceType, setting.UserName, setting.UserID, setting.Password);
                return true;
            }
        }

        /// <summary>
        /// The channels of a test read from its devices.
        /// </summary>
        private class DAQTask
        {
            public readonly double Interval;
            public readonly List<TagInfo> Tags = new List<TagInfo>();
            /// <summary>Device of each tag.</summary>
            public readonly List<long> TagDeviceIDs = new List<long>();
            public readonly long[] DeviceIDs;
            public readonly string[] DeviceNames;
            /// <summary>Rows of each FIFO device not yet recorded.</summary>
            public readonly List<Row>[] Queues;
            public readonly DeviceCommStatus[] Statuses;
            public readonly List<DataMark> Marks = new List<DataMark>();
            public MemDataProvider Buffer;
            public bool Started;
            public bool AlarmHold;

            public DAQTask(TestSetting setting, DeviceSetting[] devices)
            {
                Interval = setting.Interval;
                DeviceIDs = devices.Select(d => d.ID).ToArray();
                DeviceNames = devices.Select(d => d.Name).ToArray();
                Queues = devices.Select(d => new List<Row>()).ToArray();
                Statuses = devices.Select(d => DeviceCommStatus.UNKNOWN).ToArray();
                foreach (TestGroupSetting group in setting.Groups)
                {
                    foreach (TestChannelSetting ch in group.Channels)
                    {
                        DeviceChannelSetting dc = ch.Channel ?? ch.Terminal.Channel;
                        TagInfo tag = (TagInfo)new TagInfo() { channelInfo = dc.Channel }.Clone();
                        tag.index = (short)Tags.Count;
                        tag.channelInfo.type = DoubleType;
                        Tags.Add(tag);
                        TagDeviceIDs.Add(ch.DevID);
                    }
                }
            }

            /// <summary>
            /// The record of one data number from the row of each device (null: none).
            /// </summary>
            public byte[] MakeRecord(Row[] rows)
            {
                byte[] record = new byte[Tags.Count * (sizeof(UInt16) + sizeof(double))];
                for (int i = 0; i < Tags.Count; i++)
                {
                    ChannelInfo ch = Tags[i].channelInfo;
                    int device = Array.IndexOf(DeviceIDs, TagDeviceIDs[i]);
                    double value;
                    DataStatus status = DataStatus.NoData;
                    int alarms = 0;
                    if (device >= 0 && rows[device] != null && rows[device].Values.TryGetValue(ch.no, out value))
                    {
                        status = Double.IsNaN(value) ? DataStatus.Invalid : Double.IsPositiveInfinity(value) ? DataStatus.PlusOver : Double.IsNegativeInfinity(value) ? DataStatus.MinusOver : DataStatus.Normal;
                        for (int level = 0; level < ch.alarmTypes.Length && status == DataStatus.Normal; level++)
                        {
                            AlarmType type = (AlarmType)ch.alarmTypes[level];
                            if ((type == AlarmType.High && value >= ch.alarmValues[level]) || (type == AlarmType.Low && value <= ch.alarmValues[level]))
                            {
                                alarms |= 1 << level;
                            }
                        }
                    }
                    else
                    {
                        value = Double.NaN;
                    }
                    AlarmHold |= alarms != 0;
                    int index = i * (sizeof(UInt16) + sizeof(double));
                    BitConverter.GetBytes((UInt16)(((int)status << 8) | alarms)).CopyTo(record, index);
                    BitConverter.GetBytes(value).CopyTo(record, index + sizeof(UInt16));
                }
                return record;
            }
        }
    }
}
