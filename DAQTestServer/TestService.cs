using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Channels;
using MelviRix.Data.Engine;
using MelviRix.Log;
using MelviRix.Message;
using MelviRix.Server.Base;
using MelviRix.Test.Base;
using MelviRix.TestServer;

namespace DAQTestServer
{
    /// <summary>
    /// The test server: one object serves every client. Each operation finds its caller's session
    /// by ID (GetSession). The operations are kept by area: here the sessions, server info and
    /// messages; TestService.Nodes.cs the tree, folders, projects and tests; TestService.Users.cs
    /// users and roles; TestService.Devices.cs devices, benches and conditions; TestService.Tests.cs
    /// running tests and their data; TestService.Settings.cs settings, backup, mail and export.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple, MaxItemsInObjectGraph = Int32.MaxValue)]
    public partial class TestService : ITestService, IExecutable
    {
        #region Field/Property

        private readonly Dictionary<Guid, Session> sessions = new Dictionary<Guid, Session>();
        private ServiceHost host;
        private ScanThread executor;

        /// <summary>
        /// The data root: a folder per test, running recordings in its temp folder.
        /// </summary>
        private readonly string dataFolder;

        /// <summary>
        /// Reads the devices of the running tests and of the device trial runs.
        /// </summary>
        private readonly DataEngine engine;

        /// <summary>
        /// A client of another major or minor version cannot log in.
        /// </summary>
        public static Version ServerVersion
        {
            get { return Assembly.GetExecutingAssembly().GetName().Version; }
        }

        #endregion Field/Property

        #region Start/Stop

        /// <summary>
        /// Opens the store (its tables and first rows on the first start) and makes the data root
        /// and its temp folder.
        /// </summary>
        public TestService(string dataFolder)
        {
            this.dataFolder = dataFolder;
            Directory.CreateDirectory(Path.Combine(dataFolder, "temp"));
            // the first use of the shared context opens the store
            GC.KeepAlive(GlobalDBContext.Context);
            // no licence gives a limit of running tests
            engine = new DataEngine(Int32.MaxValue);
        }

        /// <summary>
        /// Hosts the service on net.tcp://hostName:port/TestService (binding and behaviour from the
        /// .config) and starts the executor: every second it calls each IExecutable.
        /// </summary>
        public void Open(string hostName, int port)
        {
            host = new ServiceHost(this, new Uri(String.Format("net.tcp://{0}:{1}/TestService", hostName, port)));
            host.Open();
            IExecutable[] executables = { MessageManager.Manager, this };
            long count = 0;
            executor = new ScanThread { Interval = new TimeSpan(0, 0, 1) };
            executor.OnScan = (time, skipped) =>
            {
                count++;
                foreach (IExecutable executable in executables)
                {
                    executable.OnExecute(count);
                }
            };
            executor.Start();
        }

        public void Close()
        {
            executor.Stop(true);
            // the messages since the executor's last write
            MessageManager.Manager.WriteMessageToLogFile();
            host.Close();
        }

        /// <summary>
        /// Drops the sessions that timed out.
        /// </summary>
        public void OnExecute(long count)
        {
            List<Session> timedOut;
            lock (sessions)
            {
                timedOut = sessions.Values.Where(s => s.CheckTimeout()).ToList();
            }
            foreach (Session session in timedOut)
            {
                LogWriter.Instance.WriteToLog(EventLogEntryType.Information, "Session timed out. " + session.SessionInfo);
                CloseSession(session);
            }
        }

        #endregion Start/Stop

        #region Sessions

        /// <summary>
        /// The session of the ID, marked active; NotLogin when there is none or it timed out.
        /// </summary>
        private ErrorCode GetSession(Guid sessionID, out Session session)
        {
            lock (sessions)
            {
                if (!sessions.TryGetValue(sessionID, out session) || session.CheckTimeout())
                {
                    return ErrorCode.NotLogin;
                }
            }
            session.Activate();
            return ErrorCode.None;
        }

        /// <summary>
        /// Ends the session: it is dropped and what it held is closed.
        /// </summary>
        private void CloseSession(Session session)
        {
            lock (sessions)
            {
                if (!sessions.Remove(session.ID))
                {
                    return;
                }
            }
            CloseHeldTests(session);
            MessageManager.Manager.AppendMessage(InstantMessageCode.IMLogout, session.User.Name);
        }

        /// <summary>
        /// Closes the tests the session opened and its device trial run (TestService.Tests.cs).
        /// </summary>
        partial void CloseHeldTests(Session session);

        /// <summary>
        /// The client's IP address: Mono's net.tcp gives it as the channel's remote address.
        /// </summary>
        private static string ClientAddress()
        {
            OperationContext context = OperationContext.Current;
            object property;
            if (context.IncomingMessageProperties.TryGetValue(RemoteEndpointMessageProperty.Name, out property))
            {
                return ((RemoteEndpointMessageProperty)property).Address;
            }
            return context.Channel.RemoteAddress != null ? context.Channel.RemoteAddress.Uri.Host : "";
        }

        public ErrorCode Login(Version version, DateTime loginTime, string userName, byte[] password,
            out Guid sessionID, out Version serverVersion, out TimeSpan serverDiffTime)
        {
            sessionID = Guid.Empty;
            serverVersion = ServerVersion;
            serverDiffTime = DateTime.Now - loginTime;
            if (version == null || version.Major != serverVersion.Major || version.Minor != serverVersion.Minor)
            {
                return ErrorCode.VersionNotMatch;
            }

            User user;
            if (!GlobalDBContext.Context.AuthenticateUser(userName, password, out user))
            {
                return ErrorCode.PasswordError;
            }

            Session session = new Session(user, ClientAddress(), version);
            lock (sessions)
            {
                sessions.Add(session.ID, session);
            }
            sessionID = session.ID;
            MessageManager.Manager.AppendMessage(InstantMessageCode.IMLogin, userName);
            return ErrorCode.None;
        }

        public ErrorCode Logout(Guid sessionID)
        {
            Session session;
            ErrorCode result = GetSession(sessionID, out session);
            if (result == ErrorCode.None)
            {
                CloseSession(session);
            }
            return result;
        }

        /// <summary>
        /// Guid.Empty is no session: the call only checks the line.
        /// </summary>
        public void KeepAlive(Guid sessionID)
        {
            Session session;
            GetSession(sessionID, out session);
        }

        public ErrorCode GetSessionInfo(Guid sessionID, out List<string> sessionInfoList)
        {
            Session session;
            sessionInfoList = null;
            ErrorCode result = GetSession(sessionID, out session);
            if (result == ErrorCode.None)
            {
                lock (sessions)
                {
                    sessionInfoList = sessions.Values.Select(s => s.SessionInfo).ToList();
                }
            }
            return result;
        }

        #endregion Sessions

        #region Server

        /// <summary>
        /// ProductInfo (the licensed limits) stays null: no licence is read.
        /// </summary>
        public ErrorCode GetServerInfo(Guid sessionID, out ServerInfo info)
        {
            Session session;
            info = null;
            ErrorCode result = GetSession(sessionID, out session);
            if (result == ErrorCode.None)
            {
                List<TestNode> running;
                info = new ServerInfo();
                lock (sessions)
                {
                    info.OnlineClientNum = sessions.Count;
                }
                info.RunningTestNum = GetRunningTestList(sessionID, out running) == ErrorCode.None ? running.Count : 0;
            }
            return result;
        }

        public ErrorCode GetServerStatus(Guid sessionID, out ServerStatus status)
        {
            Session session;
            ErrorCode result = GetSession(sessionID, out session);
            status = result == ErrorCode.None ? new ServerStatus() : null;
            return result;
        }

        /// <summary>
        /// Reloads the session's users from the store.
        /// </summary>
        public void RefreshDBContext(Guid sessionID)
        {
            Session session;
            if (GetSession(sessionID, out session) == ErrorCode.None)
            {
                session.DBContext.Refresh(System.Data.Objects.RefreshMode.StoreWins, session.DBContext.TBUser);
            }
        }

        #endregion Server

        #region Messages

        /// <summary>
        /// The messages numbered startNo to endNo; a negative startNo gives the newest, a negative
        /// endNo up to the newest.
        /// </summary>
        public ErrorCode GetInstantMessage(Guid sessionID, long startNo, long endNo, out List<InstantMessage> messageList)
        {
            Session session;
            messageList = null;
            ErrorCode result = GetSession(sessionID, out session);
            if (result == ErrorCode.None)
            {
                MessageManager.Manager.GetMessage(startNo, endNo, out messageList);
            }
            return result;
        }

        public ErrorCode GetInstantMessageByTime(Guid sessionID, DateTime startTime, out List<InstantMessage> messageList)
        {
            Session session;
            messageList = null;
            ErrorCode result = GetSession(sessionID, out session);
            if (result == ErrorCode.None)
            {
                MessageManager.Manager.GetMessage(startTime, out messageList);
            }
            return result;
        }

        /// <summary>
        /// StringRes has no members yet: the list is empty.
        /// </summary>
        public ErrorCode GetStringRes(Guid sessionID, out List<StringRes> stringList)
        {
            Session session;
            ErrorCode result = GetSession(sessionID, out session);
            stringList = result == ErrorCode.None ? new List<StringRes>() : null;
            return result;
        }

        #endregion Messages
    }
}
