/*
 * Drives DataEngine the way a test run uses it: devices are mounted, a task is created and
 * started, Execute is called on each scan, and the data is read back. The Device and Setting
 * helpers build a DeviceSetting with numbered channels and a TestSetting whose groups point at
 * those channels. The main in-process test uses two demo devices to check values, raw reads, alarm
 * hold, the marks left by a lost device, stop and delete. A separate test checks that a ScanThread
 * can be stopped from its own callback and started again. The VZ20X engine job runs inside
 * bin/ProgramHost.exe and is checked by its exit code.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using MelviRix.Data.Core;
using MelviRix.Data.Engine;
using MelviRix.Test.Base;
using Xunit;

namespace MelviRix.Tests
{
    /// <summary>
    /// The data engine as a test drives it: devices mounted, a task created and started, Execute
    /// on every scan of a ScanThread, data read back. In-process it runs in DemoMode (App.config);
    /// with the VZ20X driver it runs in a program of its own (bin/ProgramHost.exe, EngineJobs).
    /// </summary>
    public class EngineTests
    {
        /// <summary>
        /// Channels are numbered 1..channels and tagged "CH&lt;n&gt;". Each one carries the
        /// device's ID as DevID, so Setting can link a test channel back to its device.
        /// </summary>
        internal static DeviceSetting Device(long id, string name, int channels, int decimalPoint = 0)
        {
            return new DeviceSetting()
            {
                ID = id,
                Name = name,
                Channels = new ObservableCollection<DeviceChannelSetting>(Enumerable.Range(1, channels).Select(no =>
                    new DeviceChannelSetting() { DevID = id, Channel = new ChannelInfo() { no = no, tagNo = "CH" + no, decimalPoint = decimalPoint } }))
            };
        }

        /// <summary>
        /// Each array passed in becomes one group. The tag order across the groups is the tag index
        /// order that the data provider reports below.
        /// </summary>
        internal static TestSetting Setting(long id, double interval, params DeviceChannelSetting[][] groups)
        {
            TestSetting setting = new TestSetting() { ID = id, Interval = interval };
            foreach (DeviceChannelSetting[] group in groups)
            {
                TestGroupSetting g = new TestGroupSetting();
                foreach (DeviceChannelSetting ch in group)
                {
                    g.Channels.Add(new TestChannelSetting() { DevID = ch.DevID, Channel = ch });
                }
                setting.Groups.Add(g);
            }
            return setting;
        }

        [Fact]
        public void TwoDemoDevicesYieldDataMarksAndAlarmsAndRefuseATaskPastTheLimit()
        {
            DeviceSetting a = Device(1, "DemoA", 6);
            DeviceSetting b = Device(2, "DemoB", 3);
            // DemoMode waves by channel: Sin, Square, Slope, Triangle, Ln, Manual
            b.Channels[2].Channel.alarmTypes[1] = (short)AlarmType.High;
            b.Channels[2].Channel.alarmValues[1] = 15;
            // tags: A ch3 (slope), A ch6 (manual), B ch1 (sin); B ch3 (slope, alarm from 15)
            TestSetting setting = Setting(10, 0.1, new[] { a.Channels[2], a.Channels[5], b.Channels[0] }, new[] { b.Channels[2] });

            // The 1 is the task limit that GetTaskNumInfo reports as capacity, which is why a
            // second task is refused with -1.
            DataEngine engine = new DataEngine(1);
            Assert.True(engine.MountDevice(a));
            Assert.True(engine.MountDevice(b));
            // CreateTask returns the TestSetting's ID as the task number.
            Assert.Equal(10, engine.CreateTask(TaskType.DAQTask, setting, new[] { a, b }));
            Assert.Equal(-1, engine.CreateTask(TaskType.DAQTask, Setting(11, 1), new[] { a }));
            int tasks, capacity;
            engine.GetTaskNumInfo(out tasks, out capacity);
            Assert.Equal(new[] { 1, 1 }, new[] { tasks, capacity });

            DateTime started = DateTime.Now;
            Assert.True(engine.Start(10));
            // The scan interval matches the task's 0.1 s interval, so each Execute adds about one
            // data number.
            ScanThread scan = new ScanThread() { Interval = new TimeSpan(0, 0, 0, 0, 100) };
            scan.OnScan = (scanTime, skip) => engine.Execute(10);
            scan.Start();
            long start, end;
            Assert.True(TestHelper.WaitFor(() => { engine.GetDataRange(10, out start, out end); return end >= 8; }));
            // This writes 42 to tag 1, the manual channel. It happens only after number 8 exists,
            // so the write shows up at 9 or later.
            Assert.True(engine.WriteData(10, 1, 42));
            Assert.True(TestHelper.WaitFor(() => { engine.GetDataRange(10, out start, out end); return end >= 14; }));
            // Stop(true) is called from outside the callback. After it, no further scan runs, as
            // the ScanThread test checks.
            scan.Stop(true);
            Assert.Equal(new[] { DeviceCommStatus.OK, DeviceCommStatus.OK }, engine.GetDeviceStatus(10).ToArray());

            IDataProvider data = engine.GetDataProvider(10);
            long last = data.NextNo - 1;
            Assert.Equal(new long[] { 0, 4 }, new[] { data.OriginNo, data.TagNum });
            Assert.InRange(data.OriginTime, started, started.AddSeconds(1));
            DateTime time;
            data.GetTime(last, out time);
            // The time of number n is OriginTime + n * 0.1 s.
            Assert.Equal(data.OriginTime.AddSeconds(last * 0.1), time);
            Assert.All(data.Tags, t => Assert.Equal(1032, t.channelInfo.type));
            int written = -1;
            for (int n = 0; n <= last; n++)
            {
                // Tag 0 is a slope channel 3, which starts at 3 * 3 = 9 and rises 1 per number.
                Assert.Equal(9 + n, Value(data, 0, n));
                Assert.Equal(50 * (1 + Math.Sin(1 + n * Math.PI / 180)), Value(data, 2, n), 9);
                double value;
                ushort status;
                data.GetData(3, n, out value, out status);
                // Tag 3 is channel 3 of the second device with the same slope. Its status turns to
                // 2 from number 6 on, the first number where the value reaches 15 (9 + 6).
                Assert.Equal(new object[] { 9.0 + n, n >= 6 ? 2 : 0 }, new object[] { value, (int)status });
                if (Value(data, 1, n) == 42 && written < 0)
                {
                    written = n;
                }
                // The manual tag reads 0 until the write takes effect. From then on it reads 42
                // for every later number.
                Assert.Equal(written >= 0 ? 42 : 0, Value(data, 1, n));
            }
            Assert.InRange(written, 9, last);

            // reads continue from the number after the last one delivered
            long from = 3, to = -1;
            byte[] buffer = null;
            engine.GetRawData(10, ref from, ref to, ref buffer);
            // Traced: from 3 to last covers last - 2 numbers. Each number takes 40 bytes: four
            // tags of a ushort status and a double, 10 bytes each.
            Assert.Equal(new long[] { 3, last, (last - 2) * 40 }, new long[] { from, to, buffer.Length });
            from = last + 1;
            // A start past the end returns no buffer and leaves to at the last number.
            engine.GetRawData(10, ref from, ref to, ref buffer);
            Assert.Equal(new object[] { last, null }, new object[] { to, buffer });
            from = -1;
            to = -1;
            // With -1 for both bounds and a count of 5, the provider covers numbers 0 to 4.
            Assert.Equal(5, engine.GetDataProvider(10, ref from, ref to, 5).DataNum);
            Assert.Equal(new long[] { 0, 4 }, new[] { from, to });

            // the alarm holds until acknowledged, and again with the next value in alarm
            Assert.True(engine.GetAlarmHold(10));
            engine.AckAlarm(10);
            Assert.False(engine.GetAlarmHold(10));
            // Sleeping longer than the 100 ms interval ensures that the next Execute takes a new
            // value, which is still above 15.
            Thread.Sleep(150);
            engine.Execute(10);
            Assert.True(engine.GetAlarmHold(10));

            // a device gone and back leaves two marks; its channels have no data meanwhile
            engine.GetDataRange(10, out start, out last);
            engine.UnmountDevice(b);
            Thread.Sleep(150);
            engine.Execute(10);
            Assert.Equal(new[] { DeviceCommStatus.OK, DeviceCommStatus.FAILED }, engine.GetDeviceStatus(10).ToArray());
            engine.GetDataRange(10, out start, out end);
            double v;
            ushort st;
            engine.GetDataProvider(10).GetData(3, end, out v, out st);
            // The second device's tag has NoData at the newest number while the device is gone.
            Assert.Equal(DataStatus.NoData, (DataStatus)(st >> 8));
            engine.MountDevice(b);
            Thread.Sleep(150);
            engine.Execute(10);
            Assert.Equal(new[] { DeviceCommStatus.OK, DeviceCommStatus.OK }, engine.GetDeviceStatus(10).ToArray());
            int index = -1, lastIndex = -1;
            List<DataMark> marks = engine.GetMarks(10, ref index, ref lastIndex);
            Assert.Equal(new[] { "DemoB: communication failed", "DemoB: communication recovered" }, marks.Select(m => m.comment));
            // The marks fall one after the last number before the loss and one after the last
            // number during the loss.
            Assert.Equal(new[] { last + 1, end + 1 }, marks.Select(m => m.dataNo));
            // index and lastIndex come back as the positions of the first and the last mark
            // returned. Asking from position 2, past the last mark, returns nothing and still
            // reports lastIndex 1.
            Assert.Equal(new[] { 0, 1 }, new[] { index, lastIndex });
            index = 2;
            lastIndex = -1;
            Assert.Empty(engine.GetMarks(10, ref index, ref lastIndex));
            Assert.Equal(1, lastIndex);

            engine.Stop(10);
            engine.GetDataRange(10, out start, out end);
            Thread.Sleep(150);
            engine.Execute(10);
            long stopped;
            engine.GetDataRange(10, out start, out stopped);
            // An Execute after Stop adds no data numbers.
            Assert.Equal(end, stopped);
            engine.DeleteTask(10);
            Assert.Null(engine.GetDataProvider(10));
            // DeleteTask frees the single slot, so a new task can now be created.
            Assert.Equal(11, engine.CreateTask(TaskType.DAQTask, Setting(11, 1), new[] { a }));
        }

        [Fact]
        public void AScanThreadStoppedFromItsOwnScanStartsAgain()
        {
            // Each pass increments count. On the third pass the callback stops its own thread with
            // Stop(false).
            ScanThread scan = new ScanThread() { Interval = new TimeSpan(0, 0, 0, 0, 20) };
            int count = 0;
            scan.OnScan = (time, skip) =>
            {
                if (++count == 3)
                {
                    scan.Stop(false);
                }
            };
            scan.Start();
            Assert.True(TestHelper.WaitFor(() => count >= 3));
            // The pause shows no fourth scan runs after the stop from inside the callback.
            Thread.Sleep(200);
            Assert.Equal(3, count);
            // The same ScanThread starts again after stopping itself.
            scan.Start();
            Assert.True(TestHelper.WaitFor(() => count >= 6));
            scan.Stop(true);
            int stopped = count;
            // After Stop(true) from outside, count stays where it was.
            Thread.Sleep(200);
            Assert.Equal(stopped, count);
        }

        [Fact]
        public void ReadsTheVZ20XLoggerThroughItsDriver()
        {
            string host = Path.Combine(TestHelper.BinDir, "ProgramHost.exe");
            // Runs EngineJobs.ReadLogger in a process of its own, in the same way RunJob runs the
            // driver jobs. The job's output becomes the failure message.
            using (Process p = Process.Start(new ProcessStartInfo("mono", "\"" + host + "\" MelviRix.Tests.EngineJobs ReadLogger") { UseShellExecute = false, RedirectStandardOutput = true }))
            {
                string output = p.StandardOutput.ReadToEndAsync().Result;
                Assert.True(p.WaitForExit(60000), "ReadLogger did not end");
                Assert.True(p.ExitCode == 0, output);
            }
        }

        /// <summary>
        /// Fails the test when GetData reports no value, and returns only the value.
        /// </summary>
        internal static double Value(IDataProvider data, int tag, long no)
        {
            double value;
            ushort status;
            Assert.True(data.GetData(tag, no, out value, out status));
            return value;
        }
    }

    /// <summary>
    /// Jobs run by bin/ProgramHost.exe (the drivers in bin/Drivers/, no DemoMode); each throws when it fails.
    /// </summary>
    public static class EngineJobs
    {
        public static void ReadLogger(string[] args)
        {
            // The 2 is the task limit.
            DataEngine engine = new DataEngine(2);
            DeviceSetting vz = EngineTests.Device(5, "VZ", 8, 1);
            // Username, user ID and password are set alongside Address for the mount. The password
            // matches the one the logger accepts.
            vz.DeviceType = "1";
            vz.UserName = "USER1";
            vz.UserID = "";
            vz.Password = "USER1";
            // tags: channels 1, 2 and 8 (+OVER)
            TestSetting setting = EngineTests.Setting(20, 1, new[] { vz.Channels[0], vz.Channels[1], vz.Channels[7] });
            long start, end;
            using (LoggerProcess logger = new LoggerProcess("--interval 10"))
            {
                // The address is one comma-separated string, and the logger's port is inserted
                // into it after the logger reports that port.
                vz.Address = "Ethernet,127.0.0.1," + logger.Port + ",YOKOGAWA-VZ20X,1,1000,10000,,,";
                Assert.True(engine.MountDevice(vz));
                Assert.Equal(20, engine.CreateTask(TaskType.DAQTask, setting, new[] { vz }));
                Assert.True(engine.Start(20));
                // No ScanThread runs here, so the wait condition itself calls Execute on each poll
                // until number 2 exists.
                Assert.True(TestHelper.WaitFor(() => { engine.Execute(20); engine.GetDataRange(20, out start, out end); return end >= 2; }));
                Assert.Equal(new[] { DeviceCommStatus.OK }, engine.GetDeviceStatus(20).ToArray());

                // each row as the logger made it: channel n is n * 100 + the seconds of its time
                IDataProvider data = engine.GetDataProvider(20);
                for (long n = 0; n < data.NextNo; n++)
                {
                    DateTime t;
                    data.GetTime(n, out t);
                    // For each stored number, tag n carries the row the logger made at the time
                    // stored for that number: 100 or 200 plus seconds and tenths.
                    Assert.Equal(100 + t.Second + t.Millisecond / 100 / 10.0, EngineTests.Value(data, 0, n), 6);
                    Assert.Equal(200 + t.Second + t.Millisecond / 100 / 10.0, EngineTests.Value(data, 1, n), 6);
                    double v;
                    ushort status;
                    data.GetData(2, n, out v, out status);
                    Assert.Equal(DataStatus.PlusOver, (DataStatus)(status >> 8));
                }

                // action 2 stops measuring: no new rows, so no new numbers; the logger knows no action 9
                string reply = "";
                // The device can be addressed by its name ("VZ") or by its index (0). An action
                // the logger does not know returns false.
                Assert.False(engine.ExecuteOnDevice(20, "VZ", "9,0", ref reply));
                Assert.True(engine.ExecuteOnDevice(20, 0, "2,0", ref reply));
                engine.Execute(20);
                engine.GetDataRange(20, out start, out end);
                Thread.Sleep(2500);
                long stopped;
                engine.Execute(20);
                engine.GetDataRange(20, out start, out stopped);
                // The range allows one number that was already under way when action 2 took
                // effect.
                Assert.InRange(stopped, end, end + 1);
            }

            // the logger gone: the device fails, a mark tells where, the numbers go on without data
            Thread.Sleep(1100);
            engine.Execute(20);
            Assert.NotEqual(DeviceCommStatus.OK, engine.GetDeviceStatus(20)[0]);
            int index = -1, lastIndex = -1;
            Assert.Equal("VZ: communication failed", Assert.Single(engine.GetMarks(20, ref index, ref lastIndex)).comment);
            engine.GetDataRange(20, out start, out end);
            IDataProvider after = engine.GetDataProvider(20);
            double value;
            ushort st;
            after.GetData(0, end, out value, out st);
            // The number stored after the failure has NoData in its status.
            Assert.Equal(DataStatus.NoData, (DataStatus)(st >> 8));
            // This unmounts the device, the last step of the job.
            engine.UnmountDevice(vz);
        }
    }
}
