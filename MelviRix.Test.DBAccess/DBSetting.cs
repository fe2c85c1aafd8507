using System;
using MelviRix.LibMailSender;
using MelviRix.Log;
using MelviRix.Test.Base;

namespace MelviRix.Test.DBAccess
{
    /// <summary>
    /// The server's settings row: a column for each kind of setting. A setting never stored is a
    /// new one.
    /// </summary>
    public class TBSetting
    {
        public SystemSetting SystemSetting { get; set; } = new SystemSetting();
        public BackupSetting BackupSetting { get; set; } = new BackupSetting();
        public EmailServer EmailServer { get; set; } = new EmailServer();
        public string EmailSendTo { get; set; } = "";
        public MailAlertSetting MailAlertSetting { get; set; } = new MailAlertSetting();
    }

    /// <summary>
    /// The server's settings and the copy of the store. Errors are logged and answered with false.
    /// </summary>
    public static class DBSetting
    {
        public static bool GetItem(ConfigdataEntities context, out TBSetting setting)
        {
            setting = new TBSetting();
            try
            {
                DBTable.SelectInto(context, setting, "SELECT * FROM TBSetting WHERE ID = 1");
                return true;
            }
            catch (Exception ex)
            {
                LogWriter.Instance.WriteToLog(ex);
                setting = null;
                return false;
            }
        }

        public static bool Update(ConfigdataEntities context, TBSetting setting)
        {
            try
            {
                DBTable.Execute(context, "INSERT OR REPLACE INTO TBSetting (ID, SystemSetting, BackupSetting, EmailServer, EmailSendTo, MailAlertSetting) VALUES (1, @0, @1, @2, @3, @4)",
                    setting.SystemSetting, setting.BackupSetting, setting.EmailServer, setting.EmailSendTo, setting.MailAlertSetting);
                return true;
            }
            catch (Exception ex)
            {
                LogWriter.Instance.WriteToLog(ex);
                return false;
            }
        }

        /// <summary>
        /// Writes a copy of the whole store to a new file at path.
        /// </summary>
        public static bool Backup(ConfigdataEntities context, string path)
        {
            try
            {
                DBTable.Execute(context, "VACUUM INTO @0", path);
                return true;
            }
            catch (Exception ex)
            {
                LogWriter.Instance.WriteToLog(ex);
                return false;
            }
        }
    }
}
