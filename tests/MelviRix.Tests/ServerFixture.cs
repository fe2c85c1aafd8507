using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using DAQTestServer;
using MelviRix.Message;
using MelviRix.Server.Base;
using MelviRix.TestServer;

namespace MelviRix.Tests
{
    /// <summary>
    /// A test server as DAQTestServer's Main starts it: the real service in a ServiceHost on
    /// 127.0.0.1 and a free port, over a new store (Folder/ConfigData.db, admin with an empty
    /// password) and data root (Folder/data). Clients call it through TestServiceExecutor, which
    /// holds one client per process, and the store's |DataDirectory| is process-wide: so a test
    /// class takes it as IClassFixture&lt;ServerFixture&gt; in [Collection("ConfigData")].
    /// A session is dropped after 5 s without a call (SessionTimeout of the tests' App.config).
    /// On Mono a thread that made a WCF client channel is left in an open transaction: a store
    /// connection the tests open themselves needs Enlist=False (as App.config's has).
    /// </summary>
    public class ServerFixture : IDisposable
    {
        public string Folder { get; private set; }
        public string DataFolder { get; private set; }
        public string Uri { get; private set; }
        public TestService Service { get; private set; }

        public ServerFixture()
        {
            Folder = TestHelper.NewTempDir();
            DataFolder = Path.Combine(Folder, "data");
            AppDomain.CurrentDomain.SetData("DataDirectory", Folder + "/");
            DropGlobalDBContext();
            DropMessageManager();
            int port = FreePort();
            Service = new TestService(DataFolder);
            Service.Open("127.0.0.1", port);
            Uri = String.Format("net.tcp://127.0.0.1:{0}/TestService", port);
        }

        /// <summary>
        /// The process-wide shared context is made again, over the store |DataDirectory| names,
        /// at its next use: each server and the tests after it have their own.
        /// </summary>
        private static void DropGlobalDBContext()
        {
            typeof(GlobalDBContext).GetField("globalDBContext", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        }

        /// <summary>
        /// A server process has messages of its own, numbered without a gap from its first: the
        /// in-process ones of the tests before are dropped.
        /// </summary>
        private static void DropMessageManager()
        {
            typeof(MessageManager).GetField("messageManager", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        }

        public static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>The password as a client sends it: SHA-256 of its UTF-8 bytes.</summary>
        public static byte[] Hash(string password)
        {
            using (SHA256 sha = SHA256.Create())
            {
                return sha.ComputeHash(Encoding.UTF8.GetBytes(password));
            }
        }

        /// <summary>
        /// Opens TestServiceExecutor on this server and logs in; its client then holds the session.
        /// </summary>
        public ErrorCode Login(string userName = "admin", string password = "")
        {
            Version serverVersion;
            TimeSpan serverDiffTime;
            TestServiceExecutor.Open(Uri);
            return TestServiceExecutor.Execute(c => c.Login(TestService.ServerVersion, DateTime.Now, userName, Hash(password), out serverVersion, out serverDiffTime));
        }

        public void Dispose()
        {
            TestServiceExecutor.Close();
            Service.Close();
            DropGlobalDBContext();
        }
    }
}
