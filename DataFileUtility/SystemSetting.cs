/*
 * Holds the host, port, credentials and three folder paths, with defaults applied at construction.
 * The settings are persisted as JSON through AppHelper in setting.json under the application data
 * folder. Load and Save are the only methods that touch the file system.
 */
using System;

using MelviRix.iSMARTDAC;
using MelviRix.Log;

namespace DataFileUtility
{
    public class SystemSetting
    {
        public const int DefaultPortNo = 21;
        public const string DefaultUserName = "anonymous";
        public const string DefaultPassword = "";

         // setting parameter
        public string hostName = "192.168.0.100";
        public ushort portNo = DefaultPortNo;
        public string userName = DefaultUserName;
        public string password = DefaultPassword;
        public string remoteDir = "";
        public string localDir = "";
        public string rootDir = "";

        public SystemSetting()
        {
            // localDir is the only default computed at run time: the current user's documents
            // folder.
            localDir = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
        }

        public static bool Load(string path, out SystemSetting setting)
        {
            return AppHelper.LoadJson<SystemSetting>(path, out setting);
        }

        public bool Save(string path)
        {
            try
            {
                var folder = System.IO.Path.GetDirectoryName(path);
                // A failure while creating the folder is only logged. SaveJson is still called,
                // and its result decides the return value.
                if (!System.IO.Directory.Exists(folder))
                {
                    System.IO.Directory.CreateDirectory(folder);
                }
            }
            catch (Exception ex)
            {
                LogWriter.Instance.WriteToLog(EventLogEntryType.Error, $"Error happened in SystemSetting.Save(). Exception:{ex.Message}");
            }
            return AppHelper.SaveJson<SystemSetting>(path, this);
        }

        public static string MakeSettingFilePath()
        {
            // Every call produces the same path, so passing this value to both Load and Save makes
            // them read and write one file.
            return System.IO.Path.Combine(AppHelper.GetAppDataFolder(), "setting.json");
        }

        public string MakeParameterString()
        {
            return $"Host:{hostName}, Port:{portNo}, User:{userName}, Password:{password}, Remote:{remoteDir}, Local:{localDir}, Root:{rootDir}";
        }
    }
}
