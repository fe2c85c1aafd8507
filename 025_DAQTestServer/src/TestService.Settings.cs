using System;
using System.Collections.Generic;
using MelviRix.LibMailSender;
using MelviRix.Message;
using MelviRix.Test.Base;

namespace DAQTestServer
{
    /// <summary>
    /// System and backup settings, backup, mail alerts; export and import of projects.
    /// </summary>
    public partial class TestService
    {
        public ErrorCode GetSystemSetting(Guid sessionID, out SystemSetting setting) { setting = null; return NotYet; }
        public ErrorCode SetSystemSetting(Guid sessionID, SystemSetting setting) { return NotYet; }
        public ErrorCode GetBackupSetting(Guid sessionID, out BackupSetting setting) { setting = null; return NotYet; }
        public ErrorCode SetBackupSetting(Guid sessionID, BackupSetting setting) { return NotYet; }
        public ErrorCode CheckDirExistance(string path) { return NotYet; }
        public ErrorCode BackupImmediately(Guid sessionID) { return NotYet; }
        public ErrorCode SendTestMailMsg(Guid sessionID, string emailAddr, EmailServer emailServer, out EmailCode mailCode) { mailCode = default(EmailCode); return NotYet; }
        public ErrorCode GetEmailAlertConfig(Guid sessionID, out EmailServer server, out string sendTo, out MailAlertSetting alarmSetting) { server = null; sendTo = null; alarmSetting = null; return NotYet; }
        public ErrorCode SaveEmailAlertConfig(Guid sessionID, EmailServer server, string sendTo, MailAlertSetting alarmSetting) { return NotYet; }
        public ErrorCode ExportProjects(Guid sessionID, List<long> projectIds, string dbFilePathInServer) { return NotYet; }
        public ErrorCode ImportProjects(Guid sessionID, string dbFilePathInServer, long parentID, ref List<long> projectIds, bool overwrite) { return NotYet; }
    }
}
