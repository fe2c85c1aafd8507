using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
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
            DateTime start = DateTime.Now;
            Assert.Equal(ErrorCode.None, server.Login());
            SystemSetting system = null;
            Assert.Equal(ErrorCode.None, TestServiceExecutor.Execute(c => c.GetSystemSetting(out system)));
            Assert.Equal(SystemLanguage.Chinese, system.Language);
            Assert.Equal(ErrorCode.None, TestServiceExecutor.Execute(c => c.SetSystemSetting(new SystemSetting { Language = SystemLanguage.English })));
            Assert.Equal(ErrorCode.None, TestServiceExecutor.Execute(c => c.GetSystemSetting(out system)));
            Assert.Equal(SystemLanguage.English, system.Language);

            string backupDir = TestHelper.NewTempDir();
            string missing = Path.Combine(backupDir, "missing");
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

            Directory.CreateDirectory(Path.Combine(server.DataFolder, "7"));
            File.WriteAllBytes(Path.Combine(server.DataFolder, "7", "test_7_trend.ptf"), new byte[] { 1, 2, 3 });
            string fifo = Path.Combine(server.DataFolder, "hold");
            Process.Start("mkfifo", fifo).WaitForExit();
            try
            {
                Assert.Equal(ErrorCode.None, TestServiceExecutor.Execute(c => c.BackupImmediately()));
                Assert.Equal(ErrorCode.BackupIsRunning, TestServiceExecutor.Execute(c => c.BackupImmediately()));
            }
            finally
            {
                File.WriteAllText(fifo, "");
            }
            List<InstantMessage> messages = null;
            Assert.True(TestHelper.WaitFor(() => TestServiceExecutor.Execute(c => c.GetInstantMessageByTime(start, out messages)) == ErrorCode.None
                && messages.Any(m => m.Code == InstantMessageCode.IMEndBackup)));
            File.Delete(fifo);
            Assert.Contains(messages, m => m.Code == InstantMessageCode.IMStartBackup);

            string copy = Directory.GetDirectories(backupDir).Single();
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Path.Combine(copy, "data", "7", "test_7_trend.ptf")));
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
            string mailDir = Path.Combine(TestHelper.NewTempDir(), "mail");
            int port = ServerFixture.FreePort();
            using (Process smtp = Process.Start(new ProcessStartInfo("/usr/bin/python3",
                String.Format("-m aiosmtpd -n -l 127.0.0.1:{0} -c aiosmtpd.handlers.Mailbox {1}", port, mailDir)) { UseShellExecute = false }))
            {
                try
                {
                    Assert.True(TestHelper.WaitFor(() =>
                    {
                        try
                        {
                            new TcpClient("127.0.0.1", port).Close();
                            return true;
                        }
                        catch (SocketException)
                        {
                            return false;
                        }
                    }));

                    Assert.Equal(ErrorCode.None, server.Login());
                    EmailServer mailServer = new EmailServer { Host = "127.0.0.1", Port = port, MailFrom = "daq@example.com" };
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

                    EmailCode mailCode = EmailCode.SendFailed;
                    Assert.Equal(ErrorCode.None, TestServiceExecutor.Execute(c => c.SendTestMailMsg("lab@example.com", saved, out mailCode)));
                    Assert.Equal(EmailCode.None, mailCode);
                    string newMail = Path.Combine(mailDir, "new");
                    Assert.True(TestHelper.WaitFor(() => Directory.Exists(newMail) && Directory.GetFiles(newMail).Length == 1));
                    string mail = File.ReadAllText(Directory.GetFiles(newMail).Single());
                    Assert.Contains("To: lab@example.com", mail);
                    Assert.Contains("From: daq@example.com", mail);

                    Assert.Equal(ErrorCode.None, TestServiceExecutor.Execute(c => c.SendTestMailMsg("no address", saved, out mailCode)));
                    Assert.Equal(EmailCode.AddressInvalid, mailCode);
                    saved.Port = ServerFixture.FreePort();
                    Assert.Equal(ErrorCode.None, TestServiceExecutor.Execute(c => c.SendTestMailMsg("lab@example.com", saved, out mailCode)));
                    Assert.Equal(EmailCode.SendFailed, mailCode);
                    Assert.Equal(ErrorCode.None, TestServiceExecutor.Execute(c => c.Logout()));
                }
                finally
                {
                    smtp.Kill();
                }
            }
        }
    }
}
