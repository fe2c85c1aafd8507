/*
 * The tests drive the fixture's in-process server through TestServiceExecutor, whose single client
 * carries the session from one call to the next. Each fact opens that client, logs in and ends
 * logged out, and the theory closes it. The facts check login outcomes, server and session info,
 * the message list and the idle timeout. The theory runs the program itself under mono from a
 * copied exe and a rewritten config, then stops it by Enter or by a kill. Tests in the
 * "ConfigData" collection do not run in parallel, so they share the process-wide store and message
 * manager without overlap.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using DAQTestServer;
using MelviRix.Message;
using MelviRix.Test.Base;
using MelviRix.TestServer;
using Xunit;

namespace MelviRix.Tests
{
    /// <summary>
    /// The server's start, sessions, server info and messages, through the real client.
    /// </summary>
    [Collection("ConfigData")]
    public class ServerStartTests : IClassFixture<ServerFixture>
    {
        /// <summary>
        /// One fixture serves the whole class, so every test here talks to the same server and
        /// store.
        /// </summary>
        private readonly ServerFixture server;

        public ServerStartTests(ServerFixture server)
        {
            this.server = server;
        }

        /// <summary>
        /// Returns the messages numbered from startNo on. The server's answer is filtered again on
        /// MessageNo, so anything it returns with a lower number is dropped.
        /// </summary>
        private static List<InstantMessage> NewMessages(long startNo)
        {
            List<InstantMessage> messages = null;
            Assert.Equal(ErrorCode.None, TestServiceExecutor.Execute(c => c.GetInstantMessage(startNo, -1, out messages)));
            return messages.Where(m => m.MessageNo >= startNo).ToList();
        }

        [Fact]
        public void AdminLogsInReadsTheServerAndItsMessagesAndLogsOut()
        {
            Version serverVersion = null;
            TimeSpan diff = TimeSpan.Zero;
            // Taken before the login so that GetInstantMessageByTime(start) includes the login
            // message.
            DateTime start = DateTime.Now;
            // The client is opened without a login, so it has no session for the first calls.
            TestServiceExecutor.Open(server.Uri);
            // A wrong password hash is refused with PasswordError.
            Assert.Equal(ErrorCode.PasswordError, TestServiceExecutor.Execute(c => c.Login(TestService.ServerVersion, DateTime.Now, "admin", ServerFixture.Hash("x"), out serverVersion, out diff)));
            // A client version one major above the server's is refused with VersionNotMatch, yet
            // serverVersion still comes back set to the server's version, as the next line checks.
            Assert.Equal(ErrorCode.VersionNotMatch, TestServiceExecutor.Execute(c => c.Login(new Version(TestService.ServerVersion.Major + 1, 0), DateTime.Now, "admin", ServerFixture.Hash(""), out serverVersion, out diff)));
            Assert.Equal(TestService.ServerVersion, serverVersion);
            // The client's clock is sent one minute behind, and diff comes back as about +60 s.
            // The range 59..70 allows up to 10 s for the call itself.
            Assert.Equal(ErrorCode.None, TestServiceExecutor.Execute(c => c.Login(TestService.ServerVersion, DateTime.Now.AddMinutes(-1), "admin", ServerFixture.Hash(""), out serverVersion, out diff)));
            Assert.InRange(diff.TotalSeconds, 59, 70);
            Guid sessionID = Guid.Empty;
            // The session ID is read from the client after the login and reused below to reopen a
            // client with it.
            TestServiceExecutor.Execute(c => sessionID = c.SessionID);

            ServerInfo info = null;
            Assert.Equal(ErrorCode.None, TestServiceExecutor.Execute(c => c.GetServerInfo(out info)));
            // This client is the only one logged in on the fixture's server at this point.
            Assert.Equal(1, info.OnlineClientNum);
            List<string> sessions = null;
            Assert.Equal(ErrorCode.None, TestServiceExecutor.Execute(c => c.GetSessionInfo(out sessions)));
            // Each GetSessionInfo entry is one string. The single session's entry holds its ID,
            // its user name and its address.
            Assert.Contains(sessionID.ToString(), sessions.Single());
            Assert.Contains("UserName:admin", sessions.Single());
            Assert.Contains("IPAddress:127.0.0.1", sessions.Single());
            List<InstantMessage> messages = null;
            Assert.Equal(ErrorCode.None, TestServiceExecutor.Execute(c => c.GetInstantMessageByTime(start, out messages)));
            // Exactly one IMLogin has arrived since start, and its only argument is the user name.
            InstantMessage login = messages.Single(m => m.Code == InstantMessageCode.IMLogin);
            Assert.Equal("admin", login.Args.Single());
            // NewMessages(login.MessageNo) begins with the login message itself, because its
            // filter keeps numbers >= startNo.
            Assert.Equal(login.MessageNo, NewMessages(login.MessageNo).First().MessageNo);

            Assert.Equal(ErrorCode.None, TestServiceExecutor.Execute(c => c.Logout()));
            // After Logout the same client gets NotLogin.
            Assert.Equal(ErrorCode.NotLogin, TestServiceExecutor.Execute(c => c.GetServerInfo(out info)));
            // a client reopened with the old session's ID
            TestServiceExecutor.Close();
            // A new client that carries the logged-out session's ID is still refused.
            TestServiceExecutor.Open(server.Uri, sessionID);
            Assert.Equal(ErrorCode.NotLogin, TestServiceExecutor.Execute(c => c.GetServerInfo(out info)));
            TestServiceExecutor.Close();
            // The fixture's Login opens yet another client. The logout message has a number after
            // the login's, so NewMessages finds it.
            Assert.Equal(ErrorCode.None, server.Login());
            Assert.Contains(NewMessages(login.MessageNo), m => m.Code == InstantMessageCode.IMLogout);
            Assert.Equal(ErrorCode.None, TestServiceExecutor.Execute(c => c.Logout()));
        }

        [Fact]
        public void ASessionKeptAliveStaysAndOneLeftIdleIsDropped()
        {
            Assert.Equal(ErrorCode.None, server.Login());
            Guid sessionID = Guid.Empty;
            TestServiceExecutor.Execute(c => sessionID = c.SessionID);
            ServerInfo info = null;
            Stopwatch watch = Stopwatch.StartNew();
            // KeepAlive every 0.5 s for 6 s, which is longer than the 5 s SessionTimeout. The
            // session is still there afterwards only because of these calls.
            while (watch.Elapsed.TotalSeconds < 6)
            {
                TestServiceExecutor.Execute(c => c.KeepAlive());
                Thread.Sleep(500);
            }
            Assert.Equal(ErrorCode.None, TestServiceExecutor.Execute(c => c.GetServerInfo(out info)));

            // 6.5 s without any call is more than the 5 s timeout, so the session is dropped.
            Thread.Sleep(6500);
            Assert.Equal(ErrorCode.NotLogin, TestServiceExecutor.Execute(c => c.GetServerInfo(out info)));
            Assert.Equal(ErrorCode.None, server.Login());
            List<string> sessions = null;
            Assert.Equal(ErrorCode.None, TestServiceExecutor.Execute(c => c.GetSessionInfo(out sessions)));
            // The new login has a new session, and the dropped one's ID is in no entry.
            Assert.DoesNotContain(sessions, s => s.Contains(sessionID.ToString()));
            Assert.Equal(ErrorCode.None, TestServiceExecutor.Execute(c => c.Logout()));
        }

        /// <summary>
        /// DAQTestServer.exe with its own .config (a copy beside a copy of the exe; the libraries
        /// from bin/): store, data root and log beside it, the service on the port it names, until
        /// Enter, or with no console input until a kill; either stop writes the messages still held.
        /// </summary>
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void TheProgramStartsFromItsConfigAndStopsOnEnterOrAKill(bool enter)
        {
            // The exe is copied into a fresh folder so that its store, data root and log are made
            // beside the copy and not in bin.
            string folder = TestHelper.NewTempDir();
            string exe = Path.Combine(folder, "DAQTestServer.exe");
            File.Copy(Path.Combine(TestHelper.BinDir, "DAQTestServer.exe"), exe);
            int port = ServerFixture.FreePort();
            // bin's config is rewritten for the copy: the loopback host, the free port and
            // DemoMode set to true.
            XDocument config = XDocument.Load(Path.Combine(TestHelper.BinDir, "DAQTestServer.exe.config"));
            foreach (XElement setting in config.Root.Element("appSettings").Elements("add"))
            {
                string key = setting.Attribute("key").Value;
                if (key == "ServiceHost") setting.SetAttributeValue("value", "127.0.0.1");
                if (key == "ServicePort") setting.SetAttributeValue("value", port.ToString());
                if (key == "DemoMode") setting.SetAttributeValue("value", "true");
            }
            config.Save(exe + ".config");

            // The exe runs under mono with stdin and stdout redirected. MONO_PATH lets the copied
            // exe load its libraries from bin.
            var info = new ProcessStartInfo("mono", "\"" + exe + "\"") { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true };
            info.EnvironmentVariables["MONO_PATH"] = TestHelper.BinDir;
            using (Process process = Process.Start(info))
            {
                try
                {
                    // The first output line announces the URI. Reading it also waits until the
                    // server is up before the folder and store are checked.
                    Assert.StartsWith("DAQTestServer listens on net.tcp://127.0.0.1:" + port + "/TestService", process.StandardOutput.ReadLine());
                    Assert.True(Directory.Exists(Path.Combine(folder, "data", "temp")));
                    Assert.True(File.Exists(Path.Combine(folder, "ConfigData.db")));

                    Version serverVersion;
                    TimeSpan diff;
                    TestServiceExecutor.Open(String.Format("net.tcp://127.0.0.1:{0}/TestService", port));
                    Assert.Equal(ErrorCode.None, TestServiceExecutor.Execute(c => c.Login(TestService.ServerVersion, DateTime.Now, "admin", ServerFixture.Hash(""), out serverVersion, out diff)));
                    ServerInfo serverInfo = null;
                    Assert.Equal(ErrorCode.None, TestServiceExecutor.Execute(c => c.GetServerInfo(out serverInfo)));
                    Assert.Equal(1, serverInfo.OnlineClientNum);
                    Assert.Equal(ErrorCode.None, TestServiceExecutor.Execute(c => c.Logout()));
                    // The client is closed before the stop, so no connection to the child stays
                    // open.
                    TestServiceExecutor.Close();

                    if (enter)
                    {
                        // An empty line on stdin is the Enter that stops the program.
                        process.StandardInput.WriteLine();
                    }
                    else
                    {
                        // stdin is closed first so the program has no console input, and kill then
                        // sends its default SIGTERM.
                        process.StandardInput.Close();
                        Thread.Sleep(500);
                        Process.Start("kill", process.Id.ToString()).WaitForExit();
                    }
                    Assert.True(process.WaitForExit(20000));
                    // Both stops write the stop line to the log. The monthly message files are
                    // joined, and the logout code is looked for as three digits in parentheses, so
                    // a code of 7 reads "(007)".
                    Assert.Contains("Stop DAQTestServer", File.ReadAllText(Path.Combine(folder, "log", "Log.txt")));
                    string messages = String.Concat(Directory.GetFiles(Path.Combine(folder, "log"), "DAQTestServer_*_Message.txt").Select(File.ReadAllText));
                    Assert.Contains(String.Format("({0:000})", (int)InstantMessageCode.IMLogout), messages);
                }
                finally
                {
                    // If an assertion failed before the child exited, it is killed so that no
                    // server is left running.
                    if (!process.HasExited)
                    {
                        process.Kill();
                    }
                }
            }
        }
    }
}
