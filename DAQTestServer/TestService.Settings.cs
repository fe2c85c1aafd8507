/*
 * Keeps the one stored settings row and the work built on it. Each getter reads the whole row
 * through the session's context with GetSettings. Each setter goes through UpdateSettings, which
 * reads the row, lets a lambda replace one part, and writes the whole row back. A backup reads its
 * target folder from that row, then hands the copying to a background thread, and backupLock with
 * backupRunning lets only one run at a time. Mail testing, export and import reuse the session
 * check and the database helpers, and import tells the clients through MessageManager only after
 * it succeeds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using MelviRix.LibMailSender;
using MelviRix.Log;
using MelviRix.Message;
using MelviRix.Server.Base;
using MelviRix.Test.Base;
using MelviRix.Test.DBAccess;

namespace DAQTestServer
{
    /// <summary>
    /// System and backup settings, backup, mail alerts; export and import of projects.
    /// </summary>
    public partial class TestService
    {
        /// <summary>
        /// One backup at a time runs, in a thread of its own.
        /// </summary>
        private readonly object backupLock = new object();
        /// <summary>
        /// Set under backupLock by BackupImmediately before the thread starts, and cleared under
        /// the same lock in Backup's finally block, so a backup that throws still frees the next
        /// one.
        /// </summary>
        private bool backupRunning;

        #region Settings

        public ErrorCode GetSystemSetting(Guid sessionID, out SystemSetting setting)
        {
            TBSetting settings;
            ErrorCode result = GetSettings(sessionID, out settings);
            // On any error the out value is null rather than part of a row that was not read, and
            // the session or database code is returned with it.
            setting = result == ErrorCode.None ? settings.SystemSetting : null;
            return result;
        }

        public ErrorCode SetSystemSetting(Guid sessionID, SystemSetting setting)
        {
            // The lambda replaces only SystemSetting; every other part of the row is written back
            // as it was read.
            return UpdateSettings(sessionID, s => s.SystemSetting = setting);
        }

        public ErrorCode GetBackupSetting(Guid sessionID, out BackupSetting setting)
        {
            TBSetting settings;
            ErrorCode result = GetSettings(sessionID, out settings);
            setting = result == ErrorCode.None ? settings.BackupSetting : null;
            return result;
        }

        public ErrorCode SetBackupSetting(Guid sessionID, BackupSetting setting)
        {
            return UpdateSettings(sessionID, s => s.BackupSetting = setting);
        }

        /// <summary>
        /// Takes no session: it only checks the path on the server's own file system, so a client
        /// can test a backup folder before saving it.
        /// </summary>
        public ErrorCode CheckDirExistance(string path)
        {
            return Directory.Exists(path) ? ErrorCode.None : ErrorCode.SpecifiedDirNotExists;
        }

        /// <summary>
        /// The stored settings, read through the session's context.
        /// </summary>
        private ErrorCode GetSettings(Guid sessionID, out TBSetting settings)
        {
            Session session;
            settings = null;
            ErrorCode result = GetSession(sessionID, out session);
            if (result == ErrorCode.None && !DBSetting.GetItem(session.DBContext, out settings))
            {
                result = ErrorCode.DatabaseError;
            }
            return result;
        }

        /// <summary>
        /// Read, change, write of the single settings row. A failed session returns its own code,
        /// and a failed read or write returns DatabaseError. change runs only after the read
        /// succeeds, so a lambda never sees a null row.
        /// </summary>
        private ErrorCode UpdateSettings(Guid sessionID, Action<TBSetting> change)
        {
            Session session;
            TBSetting settings;
            ErrorCode result = GetSession(sessionID, out session);
            if (result != ErrorCode.None)
            {
                return result;
            }
            if (!DBSetting.GetItem(session.DBContext, out settings))
            {
                return ErrorCode.DatabaseError;
            }
            change(settings);
            return DBSetting.Update(session.DBContext, settings) ? ErrorCode.None : ErrorCode.DatabaseError;
        }

        #endregion Settings

        #region Backup

        /// <summary>
        /// Starts a backup into a new folder yyyyMMddHHmmss of the backup folder: a copy of the
        /// store (ConfigData.db) and of the data root (data). IMStartBackup and IMEndBackup tell
        /// the clients when it runs.
        /// </summary>
        public ErrorCode BackupImmediately(Guid sessionID)
        {
            TBSetting settings;
            ErrorCode result = GetSettings(sessionID, out settings);
            if (result != ErrorCode.None)
            {
                return result;
            }
            // A missing BackupSetting counts as an empty folder. Both give BackupDirInvalid before
            // any lock is taken, so a bad folder never blocks a later backup.
            string backupDir = settings.BackupSetting != null ? settings.BackupSetting.BackupDir : null;
            if (String.IsNullOrEmpty(backupDir) || !Directory.Exists(backupDir))
            {
                return ErrorCode.BackupDirInvalid;
            }
            // The check and the set happen under one lock, so of two calls at the same moment only
            // one sees backupRunning false; the other gets BackupIsRunning.
            lock (backupLock)
            {
                if (backupRunning)
                {
                    return ErrorCode.BackupIsRunning;
                }
                backupRunning = true;
            }
            // The name is the local start time to the second; only the path is built here, and the
            // thread creates the folder.
            string folder = Path.Combine(backupDir, DateTime.Now.ToString("yyyyMMddHHmmss"));
            // A background thread does not keep the process alive. The call returns None at once,
            // and the outcome reaches clients only as IMStartBackup and IMEndBackup, and the log.
            new Thread(() => Backup(folder)) { IsBackground = true }.Start();
            return ErrorCode.None;
        }

        private void Backup(string folder)
        {
            MessageManager.Manager.AppendMessage(InstantMessageCode.IMStartBackup, folder);
            try
            {
                Directory.CreateDirectory(folder);
                // The store copy is made while holding the global context's lock, which finally
                // releases even when the copy throws. The data files that follow are copied
                // without that lock.
                GlobalDBContext.Context.AcquireLock();
                try
                {
                    DBSetting.Backup(GlobalDBContext.Context.DBContext, Path.Combine(folder, "ConfigData.db"));
                }
                finally
                {
                    GlobalDBContext.Context.ReleaseLock();
                }
                // Each file keeps its path under dataFolder: with dataFolder C:\Data and file
                // C:\Data\7\a.dat, Substring leaves \7\a.dat and TrimStart makes it 7\a.dat, so
                // the copy is folder\data\7\a.dat. Without the trim, Path.Combine would treat
                // \7\a.dat as rooted and drop folder and data.
                foreach (string file in Directory.GetFiles(dataFolder, "*", SearchOption.AllDirectories))
                {
                    string copy = Path.Combine(folder, "data", file.Substring(dataFolder.Length).TrimStart(Path.DirectorySeparatorChar));
                    Directory.CreateDirectory(Path.GetDirectoryName(copy));
                    // File.Copy without overwrite throws when the target exists. Any exception
                    // ends the copying at that file and is logged, and the finally block still
                    // clears the flag and sends IMEndBackup.
                    File.Copy(file, copy);
                }
            }
            catch (Exception ex)
            {
                LogWriter.Instance.WriteToLog(ex);
            }
            finally
            {
                lock (backupLock)
                {
                    backupRunning = false;
                }
                MessageManager.Manager.AppendMessage(InstantMessageCode.IMEndBackup, folder);
            }
        }

        #endregion Backup

        #region Mail

        /// <summary>
        /// Sends a test mail to emailAddr through the server given, which need not be saved yet;
        /// mailCode tells whether it went out.
        /// </summary>
        public ErrorCode SendTestMailMsg(Guid sessionID, string emailAddr, EmailServer emailServer, out EmailCode mailCode)
        {
            Session session;
            mailCode = EmailCode.None;
            ErrorCode result = GetSession(sessionID, out session);
            if (result == ErrorCode.None)
            {
                // A session error returns before anything is sent and leaves mailCode at None.
                // Otherwise the ErrorCode stays None whatever mailCode reports.
                mailCode = MailSender.Send(emailServer, emailAddr, "DAQTestServer test mail", "A test mail of the alarm mails of DAQTestServer.");
            }
            return result;
        }

        public ErrorCode GetEmailAlertConfig(Guid sessionID, out EmailServer server, out string sendTo, out MailAlertSetting alarmSetting)
        {
            TBSetting settings;
            ErrorCode result = GetSettings(sessionID, out settings);
            // All three out values are null together when the session or the read fails.
            bool read = result == ErrorCode.None;
            server = read ? settings.EmailServer : null;
            sendTo = read ? settings.EmailSendTo : null;
            alarmSetting = read ? settings.MailAlertSetting : null;
            return result;
        }

        public ErrorCode SaveEmailAlertConfig(Guid sessionID, EmailServer server, string sendTo, MailAlertSetting alarmSetting)
        {
            // The server, the recipients and the alert setting are replaced together in one update
            // of the row.
            return UpdateSettings(sessionID, s =>
            {
                s.EmailServer = server;
                s.EmailSendTo = sendTo;
                s.MailAlertSetting = alarmSetting;
            });
        }

        #endregion Mail

        #region Export/Import

        /// <summary>
        /// Writes the projects with their tests to a new database file at the path on the server.
        /// </summary>
        public ErrorCode ExportProjects(Guid sessionID, List<long> projectIds, string dbFilePathInServer)
        {
            Session session;
            TestNode node;
            ErrorCode result = GetSession(sessionID, out session);
            if (result != ErrorCode.None)
            {
                return result;
            }
            // Every ID is checked before Export is called. A missing ID, or one that is a test
            // rather than a project, stops with NotExist, and Export is then never reached.
            foreach (long id in projectIds)
            {
                if (!DBTest.GetItem(session.DBContext, id, out node) || node.Type != (long)NodeType.Project)
                {
                    return ErrorCode.NotExist;
                }
            }
            return DBProject.Export(session.DBContext, projectIds, dbFilePathInServer) ? ErrorCode.None : ErrorCode.DatabaseError;
        }

        /// <summary>
        /// Adds the projects of the database file at the path on the server, with their tests,
        /// to the folder parentID as the session's user's; projectIds comes back with their new
        /// IDs. With overwrite the folder's projects of the same names are deleted first, as
        /// DeleteProject deletes them.
        /// </summary>
        public ErrorCode ImportProjects(Guid sessionID, string dbFilePathInServer, long parentID, ref List<long> projectIds, bool overwrite)
        {
            Session session;
            Node parent = new Node();
            List<TestSetting> items;
            List<TestNode> present;
            ErrorCode result = GetSession(sessionID, out session);
            if (result != ErrorCode.None)
            {
                return result;
            }
            if (!File.Exists(dbFilePathInServer))
            {
                return ErrorCode.SpecifiedFileNotExists;
            }
            if (!DBNode.GetItem(session.DBContext, parentID, parent, 2052))
            {
                return ErrorCode.NotExist;
            }
            // The file's items and the folder's present children are both read before any delete,
            // so a file that cannot be read fails with DatabaseError and the folder stays as it
            // was.
            if (!DBProject.GetItems(session.DBContext, dbFilePathInServer, out items) || !DBTestNode.GetItems(session.DBContext, parentID, out present))
            {
                return ErrorCode.DatabaseError;
            }
            // Only the project items name the projects to replace and get IMCreateProject; the
            // full item list, tests included, still goes to Import.
            List<TestSetting> projects = items.Where(i => i.Type == (long)NodeType.Project).ToList();
            // With overwrite false the filter matches nothing. A folder project is deleted when an
            // imported project has exactly its Name (== is case-sensitive). The first delete that
            // fails, such as one on a running or open test, ends the import with that code, and
            // projects deleted before it stay deleted.
            foreach (TestNode old in present.Where(p => overwrite && p.Type == (long)NodeType.Project && projects.Any(i => i.Name == p.Name)))
            {
                result = DeleteProject(sessionID, old.ID);
                if (result != ErrorCode.None)
                {
                    return result;
                }
            }
            // The caller's list is replaced with an empty one before Import, so what was passed in
            // is not read.
            projectIds = new List<long>();
            if (!DBProject.Import(session.DBContext, items, parent, session.User.ID, projectIds))
            {
                return ErrorCode.DatabaseError;
            }
            // Reached only when Import succeeds. One message per project item, using project.ID as
            // it stands after Import.
            foreach (TestSetting project in projects)
            {
                MessageManager.Manager.AppendMessage(project.ID, InstantMessageCode.IMCreateProject, project.Name);
            }
            return result;
        }

        #endregion Export/Import
    }
}
