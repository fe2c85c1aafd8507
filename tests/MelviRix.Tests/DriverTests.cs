/*
 * Tests the VZ20X driver and the demo device. Most driver facts start bin/ProgramHost.exe under
 * mono with a class and job name. The job in DriverJobs runs inside that process, and RunJob
 * treats a non-zero exit code as failure, using the job's standard output as the failure message.
 * LoggerProcess starts bin/VZ20XLogger.exe on a port it picks itself and kills the process on
 * Dispose. The search test builds two network namespaces joined by a veth pair, runs the logger in
 * one and the job in the other, and deletes both in a finally block. DemoDeviceTests runs in
 * process and traces each generated wave value.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using MelviRix.Data.Core;
using MelviRix.Driver;
using MelviRix.Log;
using Xunit;

namespace MelviRix.Tests
{
    /// <summary>
    /// DriverHelper loads bin/Drivers/ beside the entry assembly, so the jobs with drivers run in
    /// a program of their own (bin/ProgramHost.exe running DriverJobs), against the VZ20X stand-in.
    /// </summary>
    public class DriverTests
    {
        [Fact]
        public void LoadsTheVZ20XPluginAndCreatesItByName()
        {
            RunJob("LoadDrivers");
        }

        [Fact]
        public void ReadsInfoChannelsAndTimedRowsFromTheLoggerAndRunsACommand()
        {
            RunJob("ReadLogger");
        }

        [Fact]
        public void KeepsEachRowOnceFromALoggerThatHandsBackItsLastRowAgain()
        {
            // ReadLogger appends its args to the logger's command line, so this run starts the
            // logger with --overlap.
            RunJob("ReadLogger --overlap");
        }

        [Fact]
        public void FailsOnARefusedConnectionAWrongPasswordAndAShortReply()
        {
            RunJob("LoggerErrors");
        }

        /// <summary>
        /// The search broadcasts on every interface: here only on a veth pair between two network
        /// namespaces the test makes, the driver in one and the stand-in in the other.
        /// </summary>
        [NetnsFact]
        public void SearchFindsTheLoggerInsideANetworkNamespace()
        {
            // Needs root and the ip tool. Otherwise NetnsFactAttribute skips the test.
            RunJobInNetns("DriverJobs", "Search");
        }

        /// <summary>
        /// Runs the job in a network namespace (10.201.0.1, its loopback up) joined by a veth pair
        /// to another where the stand-in answers the search (10.201.0.2).
        /// </summary>
        internal static void RunJobInNetns(string type, string job)
        {
            // Eight hex characters of a new GUID make both namespace names unique to this run, so
            // concurrent or earlier runs cannot clash with them.
            string suffix = Guid.NewGuid().ToString("N").Substring(0, 8);
            string pc = "mrxpc" + suffix;
            string vz = "mrxvz" + suffix;
            try
            {
                // The order matters: both namespaces must exist before the veth pair is created
                // with one end placed in each. Each end then gets an address in the same subnet,
                // and the ends and both loopbacks are brought up before any process uses them.
                Ip("netns add " + pc);
                Ip("netns add " + vz);
                Ip("link add vzpc netns " + pc + " type veth peer name vzlog netns " + vz);
                Ip("-n " + pc + " addr add 10.201.0.1/24 dev vzpc");
                Ip("-n " + vz + " addr add 10.201.0.2/24 dev vzlog");
                Ip("-n " + pc + " link set vzpc up");
                Ip("-n " + vz + " link set vzlog up");
                Ip("-n " + vz + " link set lo up");
                Ip("-n " + pc + " link set lo up");
                // The logger runs inside the second namespace through an ip netns exec prefix. It
                // is killed when the job in the first namespace has ended, whether the job passed
                // or failed.
                using (new LoggerProcess("--search", NetnsFactAttribute.Ip, "netns exec " + vz + " "))
                {
                    RunJob(job, NetnsFactAttribute.Ip, "netns exec " + pc + " ", type);
                }
            }
            finally
            {
                // Deletion does not check the exit code, so cleanup after a failed setup step
                // still runs and does not replace the original exception.
                Ip("netns del " + pc, false);
                Ip("netns del " + vz, false);
            }
        }

        /// <summary>
        /// Standard error is read to its end before WaitForExit, so a child that fills the pipe
        /// cannot stall. When check is true, a non-zero exit fails with ip's own error text.
        /// </summary>
        static void Ip(string args, bool check = true)
        {
            using (Process p = Process.Start(new ProcessStartInfo(NetnsFactAttribute.Ip, args) { UseShellExecute = false, RedirectStandardError = true }))
            {
                string error = p.StandardError.ReadToEnd();
                p.WaitForExit();
                Assert.True(!check || p.ExitCode == 0, "ip " + args + ": " + error);
            }
        }

        /// <summary>
        /// Builds prefix + optional "mono " + the quoted host + "MelviRix.Tests.&lt;type&gt;
        /// &lt;job&gt;". With the default command, mono runs the host directly. With command = ip
        /// and prefix = "netns exec X ", the call becomes ip netns exec X mono "…ProgramHost.exe"
        /// MelviRix.Tests.DriverJobs Search.
        /// </summary>
        internal static void RunJob(string job, string command = "mono", string prefix = "", string type = "DriverJobs")
        {
            string host = Path.Combine(TestHelper.BinDir, "ProgramHost.exe");
            string args = prefix + (command == "mono" ? "" : "mono ") + "\"" + host + "\" MelviRix.Tests." + type + " " + job;
            using (Process p = Process.Start(new ProcessStartInfo(command, args) { UseShellExecute = false, RedirectStandardOutput = true }))
            {
                // The output is read to its end before the exit code is checked, so the child can
                // never block on a full pipe, and the output serves as the failure text.
                string output = p.StandardOutput.ReadToEndAsync().Result;
                Assert.True(p.WaitForExit(60000), job + " did not end");
                Assert.True(p.ExitCode == 0, output);
            }
        }
    }

    /// <summary>
    /// Skipped, with its reason, where network namespaces cannot be made.
    /// </summary>
    public class NetnsFactAttribute : FactAttribute
    {
        /// <summary>
        /// The first of these paths that exists, or null when none does. A null value makes
        /// NetnsFactAttribute skip the test.
        /// </summary>
        public static readonly string Ip = new[] { "/usr/sbin/ip", "/sbin/ip", "/usr/bin/ip", "/bin/ip" }.FirstOrDefault(File.Exists);

        /// <summary>
        /// xUnit skips a fact whose Skip is set, and shows the text as the reason. The root check
        /// goes by user name only.
        /// </summary>
        public NetnsFactAttribute()
        {
            if (Environment.UserName != "root")
            {
                Skip = "needs root to make network namespaces";
            }
            else if (Ip == null)
            {
                Skip = "needs ip (iproute2) to make network namespaces";
            }
        }
    }

    /// <summary>
    /// The VZ20X stand-in (bin/VZ20XLogger.exe) for one test.
    /// </summary>
    public class LoggerProcess : IDisposable
    {
        private Process process;

        public int Port { get; private set; }

        /// <summary>
        /// The logger gets --port 0 and must write "ready &lt;port&gt;" as its first line of
        /// output. The six characters of "ready " are cut off before the port is parsed.
        /// </summary>
        public LoggerProcess(string args, string command = "mono", string prefix = "")
        {
            string exe = Path.Combine(TestHelper.BinDir, "VZ20XLogger.exe");
            string all = prefix + (command == "mono" ? "" : "mono ") + "\"" + exe + "\" --port 0 " + args;
            process = Process.Start(new ProcessStartInfo(command, all) { UseShellExecute = false, RedirectStandardOutput = true });
            // A logger that exits without output yields "", so StartsWith fails with a message
            // instead of a null reference.
            string line = process.StandardOutput.ReadLine() ?? "";
            Assert.StartsWith("ready ", line);
            Port = int.Parse(line.Substring(6));
        }

        public void Dispose()
        {
            // The logger runs until it is killed. The wait ensures it has exited before the handle
            // is released.
            process.Kill();
            process.WaitForExit();
            process.Dispose();
        }
    }

    /// <summary>
    /// Jobs run by bin/ProgramHost.exe; each throws when it fails.
    /// </summary>
    public static class DriverJobs
    {
        /// <summary>
        /// Checks that the plugin is registered under its name, with its device type list and its
        /// port list. The plugin must load from Drivers/ beside this assembly. A known name creates
        /// a driver instance, and an unknown name gives null.
        /// </summary>
        public static void LoadDrivers(string[] args)
        {
            DriverHelper.LoadDrivers();
            DriverInfo info = DriverHelper.DriverDict["VZ20X"];
            Assert.Equal(new[] { "YOKOGAWA-VZ20X" }, info.SupportedDeviceTypeList);
            Assert.Equal(new ushort[] { 34596 }, info.SupportedDevicePortNoList);
            Assert.Equal(Path.Combine(Path.GetDirectoryName(typeof(DriverJobs).Assembly.Location), "Drivers", "VZ20X.dll"), info.Type.Assembly.Location);
            Assert.Equal("VZ20X", DriverHelper.CreateDeviceComm("VZ20X").GetType().Name);
            Assert.Null(DriverHelper.CreateDeviceComm("MODBUS"));
        }

        public static void ReadLogger(string[] args)
        {
            // The logger's own interval argument is 10. The rows it hands back come out 1 s apart,
            // as the interval read below shows.
            using (LoggerProcess logger = new LoggerProcess("--interval 10 " + string.Join(" ", args)))
            {
                // USER1 is the user that SetupVZ20X places in ExtData. Here the password matches
                // the one the logger accepts, while LoggerErrors passes a different one.
                DeviceBase device = SetupVZ20X(logger.Port, "USER1");
                Assert.True(device.Connect(false));

                string serialNo;
                TimeSpan interval;
                bool fifoMode, timeCalib;
                Assert.True(device.ReadBasicInfo(out serialNo, out interval, out fifoMode, out timeCalib));
                Assert.Equal("VZ8000000001", serialNo);
                Assert.Equal(TimeSpan.FromSeconds(1), interval);

                List<ChannelInfo> channels;
                Assert.True(device.ReadChannelInfo(out channels));
                Assert.Equal(Enumerable.Range(1, 8), channels.Select(c => c.no));
                Assert.Equal(new[] { "", "mV", "V", "℃", "℃", "V", "V", "V" }, channels.Select(c => c.unit));
                Assert.All(channels, c => Assert.Equal(1, c.decimalPoint));
                // input types 0 and 13 and above take the range, the others the scale
                Assert.Equal(new[] { -100.0, 1000.0, 0, 500, -100, 1000 },
                    new[] { channels[0].min, channels[0].max, channels[1].min, channels[1].max, channels[4].rangeMin, channels[4].rangeMax });
                device.UpdateChannelInfo(channels);

                // rows of 1 s: the second read goes on from the row after the first read's last one
                Thread.Sleep(1300);
                int count;
                DateTime first = ReadRows(device, out count);
                Assert.NotEqual(0, count);
                Thread.Sleep(1100);
                int count2;
                // The second read starts exactly count seconds after the first read's start. This
                // means no row is repeated or skipped between reads.
                Assert.Equal(first.AddSeconds(count), ReadRows(device, out count2));
                Assert.NotEqual(0, count2);

                // action 2 stops measuring; the stand-in knows no action 9
                string reply;
                // An action the logger does not know makes ExecuteOnDevice return false.
                Assert.False(device.ExecuteOnDevice("9,0", out reply));
                Assert.True(device.ExecuteOnDevice("2,0", out reply));
                Thread.Sleep(1100);
                int none;
                ReadRows(device, out none);
                // After action 2, a read still succeeds but returns no rows.
                Assert.Equal(0, none);

                // measuring again after the pause: the read leads with fill rows for the gap, from
                // the row after the last one handed back
                Assert.True(device.ExecuteOnDevice("1,0", out reply));
                Thread.Sleep(1300);
                // Rows still start one after the last row handed back, because the gap is filled
                // with rows whose channel-1 value is NaN, and ReadRows skips those.
                Assert.Equal(first.AddSeconds(count + count2), ReadRows(device, out count));
                Assert.NotEqual(0, count);
                Assert.True(device.Disconnect());
            }
        }

        public static void LoggerErrors(string[] args)
        {
            // Binds an OS-chosen loopback port and releases it at once. This leaves a port number
            // with no listener for the refused connection.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            Assert.False(SetupVZ20X(port, "USER1").Connect(false));

            using (LoggerProcess logger = new LoggerProcess("--short"))
            {
                // the refused password is not written to the log
                List<string> log = new List<string>();
                // The handler collects log messages only while Connect runs. It is removed in
                // finally so that later log lines never reach the list.
                LogAppendedHandler handler = l => log.Add(l.Message);
                LogWriter.LogAppendedEvent += handler;
                try
                {
                    Assert.False(SetupVZ20X(logger.Port, "USER2").Connect(false));
                }
                finally
                {
                    LogWriter.LogAppendedEvent -= handler;
                }
                Assert.DoesNotContain(log, m => m.Contains("USER2"));

                DeviceBase device = SetupVZ20X(logger.Port, "USER1");
                Assert.True(device.Connect(false));
                DateTime time;
                Dictionary<int, List<double>> data;
                bool configChanged, sessionChanged;
                // With --short, the logger accepts the login, but reading data fails.
                Assert.False(device.ReadData(out time, out data, out configChanged, out sessionChanged));
            }

            // a connection that says it received, yet received nothing, fails the login
            IDeviceComm driver = DriverHelper.CreateDeviceComm("VZ20X");
            // ExtData takes the same comma form that SetupVZ20X builds. Connect receives an
            // EmptyComm instead of a socket.
            driver.SetConfig(null, new CommParam() { ExtData = ",USER1,,USER1" }, TimeSpan.FromSeconds(1), new List<ChannelInfo>());
            // Connect runs on a task with a 5 s limit. A driver that keeps waiting on zero-byte
            // receives then fails the job instead of hanging it.
            Task<bool> connect = Task.Run(() => driver.Connect(new EmptyComm(), false));
            Assert.True(connect.Wait(5000), "Connect did not end");
            Assert.False(connect.Result);
        }

        public static void Search(string[] args)
        {
            DriverHelper.LoadDrivers();
            IDeviceComm driver = DriverHelper.CreateDeviceComm("VZ20X");
            Assert.True(driver.CanSearchDevice());
            Assert.True(driver.SearchDevices());
            // The search returns at once. The one-second wait gives the logger time to answer
            // before the results are read.
            Thread.Sleep(1000);
            // Only the logger's namespace is reachable over the veth pair, so exactly one device
            // must be found. It must carry its address, its port and the login from its reply.
            DeviceBasicInfo found = Assert.Single(driver.GetSearchedDevices());
            Assert.Equal("YOKOGAWA-VZ20X", found.Name);
            Assert.Equal(new object[] { DevCommType.EthernetTCP, "10.201.0.2", 34596, "VZ800-8CH", "USER1", "USER1" },
                new object[] { found.connection.commType, found.connection.host, found.connection.port, found.connection.extraInfo, found.connection.userName, found.connection.password });
        }

        /// <summary>
        /// Loads the drivers and prepares a DeviceBase for the VZ20X driver over a socket to
        /// loopback on port, with a 2 s timeout. ExtData is ",USER1,," followed by the password.
        /// </summary>
        static DeviceBase SetupVZ20X(int port, string password)
        {
            DriverHelper.LoadDrivers();
            CommParam param = new CommParam() { CommType = CommType.SOCKET, Timeout = 2000, ExtData = ",USER1,," + password };
            param.Ethernet.Host = "127.0.0.1";
            param.Ethernet.Port = (ushort)port;
            DeviceBase device = new DeviceBase();
            Assert.True(device.Setup(param, "VZ20X", new List<ChannelInfo>()));
            return device;
        }

        /// <summary>
        /// Reads the new rows; channel n of a row holds n * 100 + the seconds within the minute of
        /// the row's time (the stand-in's rule), channel 8 is +OVER.
        /// </summary>
        static DateTime ReadRows(DeviceBase device, out int count)
        {
            DateTime time;
            Dictionary<int, List<double>> data;
            bool configChanged, sessionChanged;
            Assert.True(device.ReadData(out time, out data, out configChanged, out sessionChanged));
            // Every channel list holds one entry per row. Channel 1's count is the row count, and
            // row r is timed at time + r seconds.
            count = data[1].Count;
            for (int row = 0; row < count; row++)
            {
                if (double.IsNaN(data[1][row]))
                {
                    // a fill row of a gap
                    continue;
                }
                DateTime t = time.AddSeconds(row);
                for (int ch = 1; ch <= 7; ch++)
                {
                    // Tenths of a second come from integer division: Millisecond / 100 gives the
                    // tenth, and / 10.0 turns it into a fraction. For example, channel 3 at second
                    // 7 with 250 ms gives 300 + 7 + 0.2 = 307.2.
                    Assert.Equal(ch * 100 + t.Second + t.Millisecond / 100 / 10.0, data[ch][row], 6);
                }
                // The channel that the logger reports as +OVER arrives as positive infinity.
                Assert.Equal(double.PositiveInfinity, data[8][row]);
            }
            return time;
        }
    }

    /// <summary>
    /// A connection whose every receive succeeds with no byte.
    /// </summary>
    class EmptyComm : IComm
    {
        public bool Open() { return true; }
        public bool Close() { return true; }
        public bool Send(byte[] buf, int offset, int size) { return true; }
        /// <summary>
        /// Each receive reports success with zero bytes received, so the login exchange can never
        /// get a reply.
        /// </summary>
        public bool Receive(byte[] buf, int offset, int size, ref int received) { received = 0; return true; }
    }

    public class DemoDeviceTests
    {
        [Fact]
        public void YieldsEachWaveTypeThroughDeviceBase()
        {
            List<ChannelInfo> channels = Enumerable.Range(1, 6).Select(i => new ChannelInfo() { no = i }).ToList();
            DemoDevice demo = new DemoDevice();
            // Channels 1 to 6 get Manual, Sin, Square, Slope, Triangle and Ln in list order. The
            // 90 is the scale the expected values below are built from.
            demo.Setup(new List<WaveType>() { WaveType.Manual, WaveType.Sin, WaveType.Square, WaveType.Slope, WaveType.Triangle, WaveType.Ln }, 0, 90, channels);
            DeviceBase device = new DeviceBase();
            Assert.True(device.Setup(new CommParam(), demo, channels));
            Assert.True(device.Connect(false));
            List<ChannelInfo> read;
            Assert.True(device.ReadChannelInfo(out read));
            // ReadChannelInfo hands back the very list given to Setup, not a copy.
            Assert.Same(channels, read);
            // Writing 42 to channel 1 reports one value written. Channel 1 is the manual channel,
            // so every sample below reads 42.
            Assert.Equal(1, device.WriteData(new Dictionary<int, double>() { { 1, 42 } }));

            List<double>[] samples = Enumerable.Range(1, 6).Select(i => new List<double>()).ToArray();
            for (int n = 0; n < 100; n++)
            {
                DateTime time;
                Dictionary<int, List<double>> data;
                bool configChanged, sessionChanged;
                Assert.True(device.ReadData(out time, out data, out configChanged, out sessionChanged));
                // Each read yields exactly channels 1 to 6, with one value each.
                Assert.Equal(Enumerable.Range(1, 6), data.Keys.OrderBy(k => k));
                for (int ch = 1; ch <= 6; ch++)
                {
                    samples[ch - 1].Add(Assert.Single(data[ch]));
                }
            }
            Assert.All(samples[0], v => Assert.Equal(42, v));
            // Traced for sample 10 of channel 2: 45 * (1 + sin(2 + 10°)).
            Assert.Equal(45 * (1 + Math.Sin(2 + 10 * Math.PI / 180)), samples[1][10], 9);
            Assert.All(samples[2], v => Assert.Contains(v, new[] { 60.0, 30.0, 0 }));
            // slope over 100 samples from 3 * ch, triangle up and down over 100 samples
            Assert.Equal(new[] { 90.0 * 12 / 100, 90.0 * 99 / 100, 0 }, new[] { samples[3][0], samples[3][87], samples[3][88] });
            // Traced: channel 5 starts at 15. Sample 34 is at 49 and sample 35 at 50, the peak,
            // 90. Sample 84 is at position 99 on the way down, which gives 2 * 90 * (100 - 99) /
            // 100.
            Assert.Equal(new[] { 2 * 90.0 * 15 / 100, 2 * 90.0 * 49 / 100, 2 * 90.0 * 50 / 100, 2 * 90.0 * 1 / 100 }, new[] { samples[4][0], samples[4][34], samples[4][35], samples[4][84] });
            Assert.Equal(90 * Math.Log(19) / Math.Log(50000), samples[5][0], 9);
            Assert.True(device.Disconnect());
        }
    }
}
