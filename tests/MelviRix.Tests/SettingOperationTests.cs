/*
 * Tests that drive one logged-in client session through TestServiceExecutor against the fixture's
 * server, then check both the returned ErrorCode and the state read back. The backup test changes
 * the system language and tries a missing backup folder and then a real one. It then plants a data
 * file and a named pipe in the data root so the backup is still busy when a second backup is asked
 * for, waits for the end-of-backup instant message, and opens the copied folder and its SQLite
 * store. The mail test runs a local SMTP process, saves and reloads the alert config, and sends
 * three test mails. The project test exports two projects, deletes them, and imports them back
 * with and without overwrite.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using MelviRix.LibMailSender;
using MelviRix.Message;
using MelviRix.Test.Base;
using MelviRix.TestServer;
using Mono.Data.Sqlite;
using Xunit;

namespace MelviRix.Tests
{
    /// <summary>
    /// System and backup settings, backup, mail alerts, export and import of projects, through
    /// the real client against the fixture's server.
    /// </summary>
    [Collection("ConfigData")]
    public class SettingOperationTests : IClassFixture<ServerFixture>
    {
        /// <summary>
        /// Shared by every test of this class through IClassFixture, so store changes made by one
        /// test remain visible to the others.
        /// </summary>
        private readonly ServerFixture server;

        public SettingOperationTests(ServerFixture server)
        {
            this.server = server;
        }

        /// <summary>
        /// A FIFO in the data root holds the backup's copy until the test writes to it.
        /// </summary>
        [Fact]
        public void SettingsAreKeptAndABackupCopiesTheStoreAndTheDataIntoTheBackupFolder()
        {
            // Taken before any call, so GetInstantMessageByTime at the end returns only messages
            // raised from this point on.
            DateTime start = DateTime.Now;
            Assert.Equal(ErrorCode.None, server.Login());
            SystemSetting system = null;
            Assert.Equal(ErrorCode.None, TestServiceExecutor.Execute(c => c.GetSystemSetting(out system)));
            // Expects the store's initial language, so this holds only while no earlier test in
            // the shared store has changed it.
            Assert.Equal(SystemLanguage.Chinese, system.Language);
            Assert.Equal(ErrorCode.None, TestServiceExecutor.Execute(c => c.SetSystemSetting(new SystemSetting { Language = SystemLanguage.English })));
            Assert.Equal(ErrorCode.None, TestServiceExecutor.Execute(c => c.GetSystemSetting(out system)));
            Assert.Equal(SystemLanguage.English, system.Language);

            string backupDir = TestHelper.NewTempDir();
            string missing = Path.Combine(backupDir, "missing");
            // A missing folder is reported here, yet SetBackupSetting on the next line still
            // accepts it; the problem surfaces only when a backup starts, as BackupDirInvalid.
            Assert.Equal(ErrorCode.SpecifiedDirNotExists, TestServiceExecutor.Execute(c => c.CheckDirExistance(missing)));
            Assert.Equal(ErrorCode.None, TestServiceExecutor.Execute(c => c.SetBackupSetting(new BackupSetting { BackupDir = missing })));
            Assert.Equal(ErrorCode.BackupDirInvalid, TestServiceExecutor.Execute(c => c.BackupImmediately()));
            Assert.Equal(ErrorCode.None, TestServiceExecutor.Execute(c => c.CheckDirExistance(backupDir)));
            Assert.Equal(ErrorCode.None, TestServiceExecutor.Execute(c => c.SetBackupSetting(new BackupSetting { BackupDir = backupDir })));
            BackupSetting backup = null;
            Assert.Equal(ErrorCode.None, TestServiceExecutor.Execute(c => c.GetBackupSetting(out backup)));
            Assert.Equal(backupDir, backup.BackupDir);
            // the system setting stays as it was set
            Assert.Equal(ErrorCode.None, TestServiceExecutor.Execute(c => c.GetSystemSetting(out system)));
            Assert.Equal(SystemLanguage.English, system.Language);

            // Gives the backup a data file to copy; the same three bytes are expected later under
            // data/7 inside the backup copy.
            Directory.CreateDirectory(Path.Combine(server.DataFolder, "7"));
            File.WriteAllBytes(Path.Combine(server.DataFolder, "7", "test_7_trend.ptf"), new byte[] { 1, 2, 3 });
            string fifo = Path.Combine(server.DataFolder, "hold");
            // WaitForExit makes sure the pipe exists before the backup starts reading the data
            // root.
            Process.Start("mkfifo", fifo).WaitForExit();
            try
            {
                // The first call starts the backup, which then blocks on the pipe; that is why the
                // second call reliably sees BackupIsRunning instead of starting a new backup.
                Assert.Equal(ErrorCode.None, TestServiceExecutor.Execute(c => c.BackupImmediately()));
                Assert.Equal(ErrorCode.BackupIsRunning, TestServiceExecutor.Execute(c => c.BackupImmediately()));
            }
            finally
            {
                // opening it blocks until the backup reads it
                new Thread(() => File.WriteAllText(fifo, "")) { IsBackground = true }.Start();
            }
            List<InstantMessage> messages = null;
            // Polls the message list until IMEndBackup appears; messages keeps the last list
            // fetched, and the IMStartBackup check below reads that same list.
            Assert.True(TestHelper.WaitFor(() => TestServiceExecutor.Execute(c => c.GetInstantMessageByTime(start, out messages)) == ErrorCode.None
                && messages.Any(m => m.Code == InstantMessageCode.IMEndBackup)));
            // The pipe is removed only after the backup has finished with it.
            File.Delete(fifo);
            Assert.Contains(messages, m => m.Code == InstantMessageCode.IMStartBackup);

            // Single requires exactly one entry in the fresh temp folder, since only the second
            // backup setting succeeded in producing a copy.
            string copy = Directory.GetDirectories(backupDir).Single();
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Path.Combine(copy, "data", "7", "test_7_trend.ptf")));
            // Opens the copied store directly to prove it is a readable database; ExecuteScalar
            // returns the first column of the first row of TBUser.
            using (var connection = new SqliteConnection("Data Source=" + Path.Combine(copy, "ConfigData.db") + ";Enlist=False"))
            {
                connection.Open();
                using (var cmd = connection.CreateCommand())
                {
                    cmd.CommandText = "SELECT Name FROM TBUser";
                    Assert.Equal("admin", cmd.ExecuteScalar());
                }
            }
            Assert.Equal(ErrorCode.None, TestServiceExecutor.Execute(c => c.Logout()));
        }

        /// <summary>
        /// The SMTP server is Debian's aiosmtpd on 127.0.0.1, storing each mail in a Maildir.
        /// </summary>
        [Fact]
        public void MailSettingsAreKeptAndATestMailReachesTheSmtpServer()
        {
            // Delivered mails are expected as files under the new subfolder of this folder.
            string mailDir = Path.Combine(TestHelper.NewTempDir(), "mail");
            int port = ServerFixture.FreePort();
            using (Process smtp = Process.Start(new ProcessStartInfo("/usr/bin/python3",
                String.Format("-m aiosmtpd -n -l 127.0.0.1:{0} -c aiosmtpd.handlers.Mailbox {1}", port, mailDir)) { UseShellExecute = false }))
            {
                try
                {
                    // Waits until the SMTP port accepts connections, so the first send does not
                    // fail from a startup race.
                    Assert.True(TestHelper.WaitForListener(port));

                    Assert.Equal(ErrorCode.None, server.Login());
                    EmailServer mailServer = new EmailServer { Host = "127.0.0.1", Port = port, MailFrom = "daq@example.com" };
                    // Recipients go in as one comma-separated string, and the read-back below
                    // expects exactly the same string.
                    Assert.Equal(ErrorCode.None, TestServiceExecutor.Execute(c => c.SaveEmailAlertConfig(mailServer, "lab@example.com,boss@example.com", new MailAlertSetting())));
                    EmailServer saved = null;
                    string sendTo = null;
                    MailAlertSetting alarmSetting = null;
                    Assert.Equal(ErrorCode.None, TestServiceExecutor.Execute(c => c.GetEmailAlertConfig(out saved, out sendTo, out alarmSetting)));
                    Assert.Equal("127.0.0.1", saved.Host);
                    Assert.Equal(port, saved.Port);
                    Assert.Equal("daq@example.com", saved.MailFrom);
                    Assert.Equal("lab@example.com,boss@example.com", sendTo);
                    Assert.NotNull(alarmSetting);

                    // Preset to SendFailed so that reading None afterwards proves the call
                    // actually wrote the out value.
                    EmailCode mailCode = EmailCode.SendFailed;
                    Assert.Equal(ErrorCode.None, TestServiceExecutor.Execute(c => c.SendTestMailMsg("lab@example.com", saved, out mailCode)));
                    Assert.Equal(EmailCode.None, mailCode);
                    string newMail = Path.Combine(mailDir, "new");
                    // Waits for exactly one mail file, since delivery into the Maildir can lag
                    // behind the send call.
                    Assert.True(TestHelper.WaitFor(() => Directory.Exists(newMail) && Directory.GetFiles(newMail).Length == 1));
                    string mail = File.ReadAllText(Directory.GetFiles(newMail).Single());
                    Assert.Contains("To: lab@example.com", mail);
                    Assert.Contains("From: daq@example.com", mail);

                    // An unusable recipient is reported only through mailCode as AddressInvalid;
                    // the service call itself still returns None.
                    Assert.Equal(ErrorCode.None, TestServiceExecutor.Execute(c => c.SendTestMailMsg("no address", saved, out mailCode)));
                    Assert.Equal(EmailCode.AddressInvalid, mailCode);
                    // Changes only the local copy to a port with no listener, which makes the send
                    // fail with SendFailed; the saved config is left as it was.
                    saved.Port = ServerFixture.FreePort();
                    Assert.Equal(ErrorCode.None, TestServiceExecutor.Execute(c => c.SendTestMailMsg("lab@example.com", saved, out mailCode)));
                    Assert.Equal(EmailCode.SendFailed, mailCode);
                    Assert.Equal(ErrorCode.None, TestServiceExecutor.Execute(c => c.Logout()));
                }
                finally
                {
                    // Kill runs in finally so a failed assertion does not leave the SMTP process
                    // running.
                    smtp.Kill();
                }
            }
        }

        /// <summary>
        /// Adds a node with ID -1 under the given parent and returns the ID the server assigns.
        /// Interval 0.5 and ClassName DefaultTest are what the import test expects to find again on
        /// an imported test.
        /// </summary>
        private static long AddTest(long parentID, NodeType parentType, NodeType type, string name)
        {
            long id = -1;
            var test = new TestSetting { ID = -1, Type = (long)type, ParentID = parentID, ParentType = (long)parentType, Name = name, DisplayName = "", ClassName = "DefaultTest", Interval = 0.5 };
            Assert.Equal(ErrorCode.None, TestServiceExecutor.Execute(c => c.AddTest(test, out id)));
            return id;
        }

        /// <summary>
        /// Returns the children of a node through GetProjectList, in the order the server gives
        /// them; the import assertions rely on that order.
        /// </summary>
        private static List<TestNode> List(long parentID)
        {
            List<TestNode> list = null;
            Assert.Equal(ErrorCode.None, TestServiceExecutor.Execute(c => c.GetProjectList(parentID, out list)));
            return list;
        }

        [Fact]
        public void TwoProjectsExportedAndDeletedComeBackWithTheirTestsByImport()
        {
            Assert.Equal(ErrorCode.None, server.Login());
            List<TestDirectory> dirs = null;
            Assert.Equal(ErrorCode.None, TestServiceExecutor.Execute(c => c.GetDirectoryList(1, out dirs, 2052)));
            // Single fails unless exactly one TestFolder is among the directories returned.
            TestDirectory top = dirs.Single(d => d.Type == (long)NodeType.TestFolder);
            long folder = -1;
            // The parent is the folder's RefID, not its ID; ID -1 marks a new directory.
            var dir = new TestDirectory { ID = -1, Type = (long)NodeType.TestFolder, ParentID = top.RefID, ParentType = top.Type, Name = "export", DisplayName = "" };
            Assert.Equal(ErrorCode.None, TestServiceExecutor.Execute(c => c.AddDirectory(dir, out folder)));
            long p1 = AddTest(folder, NodeType.TestFolder, NodeType.Project, "P1");
            long p2 = AddTest(folder, NodeType.TestFolder, NodeType.Project, "P2");
            long t1 = AddTest(p1, NodeType.Project, NodeType.TestNode, "P1-a");
            AddTest(p1, NodeType.Project, NodeType.TestNode, "P1-b");
            AddTest(p2, NodeType.Project, NodeType.TestNode, "P2-a");

            string file = Path.Combine(TestHelper.NewTempDir(), "projects.db");
            // A list that holds a test node (t1) next to a project is refused with NotExist, and
            // the export is then repeated with two projects.
            Assert.Equal(ErrorCode.NotExist, TestServiceExecutor.Execute(c => c.ExportProjects(new List<long> { p1, t1 }, file)));
            Assert.Equal(ErrorCode.None, TestServiceExecutor.Execute(c => c.ExportProjects(new List<long> { p1, p2 }, file)));
            Assert.Equal(ErrorCode.None, TestServiceExecutor.Execute(c => c.DeleteProject(p1)));
            Assert.Equal(ErrorCode.None, TestServiceExecutor.Execute(c => c.DeleteProject(p2)));
            // With both projects deleted the folder is empty, so everything listed after the
            // import comes from the file.
            Assert.Empty(List(folder));

            List<long> ids = new List<long>();
            Assert.Equal(ErrorCode.SpecifiedFileNotExists, TestServiceExecutor.Execute(c => c.ImportProjects(file + ".no", folder, ref ids, false)));
            // ids receives the new project IDs through ref; the next assertions require them to
            // match the listing order, P1 then P2.
            Assert.Equal(ErrorCode.None, TestServiceExecutor.Execute(c => c.ImportProjects(file, folder, ref ids, false)));
            List<TestNode> projects = List(folder);
            Assert.Equal(new[] { "P1", "P2" }, projects.Select(p => p.Name));
            Assert.Equal(ids, projects.Select(p => p.ID));
            Assert.Equal(new[] { "P1-a", "P1-b" }, List(ids[0]).Select(t => t.Name));
            Assert.Equal(new[] { "P2-a" }, List(ids[1]).Select(t => t.Name));
            TestSetting test = null;
            // Reads the first child of the imported P1 to check that test settings came back along
            // with the names.
            Assert.Equal(ErrorCode.None, TestServiceExecutor.Execute(c => c.GetProject(List(ids[0])[0].ID, out test)));
            Assert.Equal(0.5, test.Interval);
            Assert.Equal("DefaultTest", test.ClassName);

            // again, replacing them; without overwrite they come twice
            List<long> replaced = new List<long>();
            // With overwrite set, the import replaces the earlier copies; the old ID then reports
            // NotExist, and the folder lists just the replacement IDs.
            Assert.Equal(ErrorCode.None, TestServiceExecutor.Execute(c => c.ImportProjects(file, folder, ref replaced, true)));
            Assert.Equal(replaced, List(folder).Select(p => p.ID));
            Assert.Equal(new[] { "P1-a", "P1-b" }, List(replaced[0]).Select(t => t.Name));
            Assert.Equal(ErrorCode.NotExist, TestServiceExecutor.Execute(c => c.GetProject(ids[0], out test)));
            // Without overwrite, the same file adds a second pair: the two replaced projects plus
            // two new ones make the 4 counted next.
            Assert.Equal(ErrorCode.None, TestServiceExecutor.Execute(c => c.ImportProjects(file, folder, ref ids, false)));
            Assert.Equal(4, List(folder).Count);
            Assert.Equal(ErrorCode.None, TestServiceExecutor.Execute(c => c.Logout()));
        }
    }
}
