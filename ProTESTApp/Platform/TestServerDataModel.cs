using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using MelviRix.Message;
using MelviRix.Test.Base;
using MelviRix.Test.Panel;
using MelviRix.TestServer;

namespace MelviRix.Platform
{
    /// <summary>
    /// The client's side of the test server: the login to net.tcp://host:ServicePort/TestService
    /// (the port from the client's .config, 8524 when unset; the password as the SHA-256 of its
    /// UTF-8 text), the session kept alive by a call every KeepAliveInterval seconds (10) while
    /// logged in, and the server's data the panels read. Touches no WPF type.
    /// </summary>
    public class TestServerDataModel : IServerDataModel
    {
        private static readonly TestServerDataModel dataModel = new TestServerDataModel();

        private int servicePort;
        private readonly TimeSpan keepAliveInterval;
        private readonly Timer keepAliveTimer;
        private bool logined;
        private List<User> userList = new List<User>();
        private List<DeviceSetting> deviceList = new List<DeviceSetting>();

        /// <summary>
        /// Raised when the server cannot be reached while logged in (TestServiceExecutor's fatal
        /// error), on the thread of the failed call.
        /// </summary>
        public EventHandler TestServerFatalErrorEvent;

        public static TestServerDataModel DataModel
        {
            get { return dataModel; }
        }

        public string WorkFolder { get; set; }
        public int DataBlockSize { get; set; }
        public bool IsDemoMode { get; set; }
        public string ProductMode { get; set; }
        public AppSetting AppSetting { get; private set; }
        public ServerInfo SvrInfo { get; set; }

        /// <summary>
        /// The user of the last login.
        /// </summary>
        public User CurrentUser { get; private set; }

        /// <summary>
        /// The server of the last login runs on this machine.
        /// </summary>
        public bool IsLocalAccess { get; private set; }

        /// <summary>
        /// The server's devices as last read (at the login and by RefreshDeviceList).
        /// </summary>
        public IEnumerable<DeviceSetting> DeviceList
        {
            get { return deviceList; }
        }

        /// <summary>
        /// The server keeps its oscilloscopes among its devices (DeviceList): none apart.
        /// </summary>
        public IEnumerable<DeviceSetting> OsciloscopeDeviceList
        {
            get { return new DeviceSetting[0]; }
        }

        private TestServerDataModel()
        {
            AppSetting = new AppSetting();
            if (!Int32.TryParse(ConfigurationManager.AppSettings["ServicePort"], out servicePort))
            {
                servicePort = 8524;
            }
            int seconds;
            if (!Int32.TryParse(ConfigurationManager.AppSettings["KeepAliveInterval"], out seconds))
            {
                seconds = 10;
            }
            keepAliveInterval = TimeSpan.FromSeconds(seconds);
            keepAliveTimer = new Timer(KeepAlive);
            TestServiceExecutor.FatalErrorEvent += OnFatalError;
        }

        /// <summary>
        /// Logs in and reads the server's information, its users and devices. The versions and the
        /// time difference (server less client) are given whatever the result.
        /// </summary>
        public ErrorCode Login(string host, string userName, string password, DateTime localTime, out ServerInfo info,
            out Version serverVersion, out Version clientVersion, out TimeSpan timeDiff)
        {
            Version version = Assembly.GetExecutingAssembly().GetName().Version;
            Version svrVersion = null;
            TimeSpan diff = TimeSpan.Zero;
            ServerInfo svrInfo = null;
            byte[] hash;
            using (SHA256 sha = SHA256.Create())
            {
                hash = sha.ComputeHash(Encoding.UTF8.GetBytes(password));
            }

            ErrorCode result = ErrorCode.CannotConnectServer;
            if (TestServiceExecutor.Open(String.Format("net.tcp://{0}:{1}/TestService", host, servicePort)))
            {
                result = TestServiceExecutor.Execute(client => client.Login(version, localTime, userName, hash, out svrVersion, out diff));
            }
            if (result == ErrorCode.None)
            {
                result = TestServiceExecutor.Execute(client => client.GetServerInfo(out svrInfo));
            }
            if (result == ErrorCode.None)
            {
                ObservableCollection<User> users = null;
                result = TestServiceExecutor.Execute(client => client.GetUserList(out users));
                userList = (users != null) ? users.ToList() : new List<User>();
                CurrentUser = userList.FirstOrDefault(u => u.Name == userName);
                RefreshDeviceList();
                IsLocalAccess = IsLocalHost(host);
                logined = true;
                keepAliveTimer.Change(keepAliveInterval, keepAliveInterval);
            }

            info = svrInfo;
            serverVersion = svrVersion;
            clientVersion = version;
            timeDiff = diff;
            return result;
        }

        public void Logout()
        {
            logined = false;
            keepAliveTimer.Change(Timeout.Infinite, Timeout.Infinite);
            TestServiceExecutor.Execute(client => client.Logout());
            TestServiceExecutor.Close();
        }

        public void RefreshDeviceList()
        {
            ObservableCollection<DeviceSetting> devices = null;
            TestServiceExecutor.Execute(client => client.GetDeviceList(out devices));
            if (devices != null)
            {
                deviceList = devices.ToList();
            }
        }

        /// <summary>
        /// "" for a user the login did not list.
        /// </summary>
        public string GetUserName(long userId)
        {
            User user = userList.FirstOrDefault(u => u.ID == userId);
            return (user != null) ? user.Name : "";
        }

        /// <summary>
        /// The folder of the data the client works on, emptied at each start.
        /// </summary>
        public string GetWorkDataFolder()
        {
            return Path.Combine(WorkFolder, "Data");
        }

        private void KeepAlive(object state)
        {
            if (logined)
            {
                TestServiceExecutor.Execute(client => client.KeepAlive());
            }
        }

        private void OnFatalError(object sender, EventArgs e)
        {
            if (logined && TestServerFatalErrorEvent != null)
            {
                TestServerFatalErrorEvent(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// A loopback address or one of this machine's; a name that cannot be resolved is not.
        /// </summary>
        private static bool IsLocalHost(string host)
        {
            try
            {
                IPAddress[] local = Dns.GetHostAddresses(Dns.GetHostName());
                return Dns.GetHostAddresses(host).Any(a => IPAddress.IsLoopback(a) || local.Contains(a));
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
