/*
 * Static helpers that build settings-file paths under a fixed subfolder of the user's local
 * application data folder. They also convert objects to and from JSON with
 * DataContractJsonSerializer, through files or strings, and check or create folders. Others read
 * free and total disk space, format byte counts and build the version label. The JSON and folder
 * helpers catch exceptions, log them through LogWriter and report failure as a false return, so
 * callers check the bool instead of catching.
 */
using MelviRix.Log;
using System;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Windows.Controls;

namespace MelviRix.iSMARTDAC
{
    internal class AppHelper
    {
        /// <summary>
        /// GetAppDataFolder joins this to the local application data folder, and every path getter
        /// below builds on it.
        /// </summary>
        private const string settingFileSubFolder = "DL950Conv";
        private const string viewSettingFileName = "view.ini";
        /// <summary>
        /// The returned path still holds the {0} placeholder, which must be filled with
        /// string.Format before it names a real file.
        /// </summary>
        private const string monitorDisplaySettingFileName = @"display_{0}.ini";
        private const string latestSettingFileName = "~latestSettingFile.isp";
        public const string canSettingFileName = "setting.ini";
        private const string reportInfoFileName = "report.ini";
        private const string mathSettingFileName = "mathsetting.json";
        public const string canSendSettingFileName = "sendcan.ini";

        /// <summary>
        /// Path.Combine inserts the separator. The folder is not created here, so CheckFolder is
        /// needed before writing files into it.
        /// </summary>
        public static string GetAppDataFolder()
        {
            // 取得程式共用資料夾
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), settingFileSubFolder);
        }

        public static string GetMonitorDisplaySettingPath()
        {
            return GetAppDataFolder() + @"\" + monitorDisplaySettingFileName;
        }

        public static string GetCANSettingFilePath()
        {
            return GetAppDataFolder() + @"\" + canSettingFileName;
        }

        public static string GetReportInfoFilePath()
        {
            return GetAppDataFolder() + @"\" + reportInfoFileName;
        }

        public static string GetCANSendSettingFilePath()
        {
            return GetAppDataFolder() + @"\" + canSendSettingFileName;
        }

        public static string GetMathSettingFilePath()
        {
            return GetAppDataFolder() + @"\" + mathSettingFileName;
        }

        /// <summary>
        /// 取得 Enumeration 型態的描述字串
        /// </summary>
        public static string GetDescription(Enum en)
        {
            // GetMember looks up the member named by ToString. For a number cast to the enum with
            // no named member, ToString gives the digits, the array is empty and the name fallback
            // below is returned.
            MemberInfo[] memInfo = en.GetType().GetMember(en.ToString());

            if (memInfo != null && memInfo.Length > 0)
            {
                // Only the first DescriptionAttribute's text is used.
                DescriptionAttribute[] attrs = memInfo[0].GetCustomAttributes(typeof(DescriptionAttribute), false) as DescriptionAttribute[];

                if (attrs != null && attrs.Length > 0)
                    return attrs[0].Description;
            }
            return en.ToString();
        }

        public static bool SaveJson<T>(string filePath, T data)
        {
            bool ret = false;

            try
            {
                // Serializing into memory first means a serializer failure throws before
                // File.WriteAllText, so an existing file is left untouched.
                DataContractJsonSerializer tmpSerializer = new DataContractJsonSerializer(typeof(T));
                using (MemoryStream ms = new MemoryStream())
                {
                    tmpSerializer.WriteObject(ms, data);
                    // The serializer writes UTF-8 bytes, so decoding them as UTF-8 gives the JSON
                    // text, and WriteAllText stores it as UTF-8 again.
                    string strJson = Encoding.UTF8.GetString(ms.ToArray());

                    // Throws if the target folder is missing; the catch below logs it and false is
                    // returned.
                    File.WriteAllText(filePath, strJson);
                    ret = true;
                }
            }
            catch (Exception e)
            {
                LogWriter.Instance.WriteToLog(EventLogEntryType.Error, "Error happened in SaveJson(). Detail:" + e.Message);
            }

            return ret;
        }

        /// <summary>
        /// Same serialization as SaveJson, but the text is returned through jsonStr instead of
        /// being written. On failure jsonStr keeps its initial value and false is returned.
        /// </summary>
        public static bool ObjectToJsonString<T>(T data, out string jsonStr)
        {
            bool ret = false;
            jsonStr = "";

            try
            {
                DataContractJsonSerializer tmpSerializer = new DataContractJsonSerializer(typeof(T));

                using (MemoryStream ms = new MemoryStream())
                {
                    tmpSerializer.WriteObject(ms, data);
                    jsonStr = Encoding.UTF8.GetString(ms.ToArray());
                    ret = true;
                }
            }
            catch (Exception e)
            {
                LogWriter.Instance.WriteToLog(EventLogEntryType.Error, "Error happened in ObjectToJsonString(). Detail:" + e.Message);
            }

            return ret;
        }

        public static bool LoadJson<T>(string filePath, out T setting) where T : new()
        {
            bool ret = false;
            // Preset so the out value is a usable default instance whenever false is returned:
            // missing file, read error or malformed JSON.
            setting = new T();

            try
            {
                // A missing file is not logged; it just returns false with the default instance.
                if (File.Exists(filePath))
                {
                    string strJson = File.ReadAllText(filePath);
                    using (MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(strJson)))
                    {
                        DataContractJsonSerializer tmpSerializer = new DataContractJsonSerializer(typeof(T));
                        setting = (T)tmpSerializer.ReadObject(ms);
                        ret = true;
                    }
                }
            }
            catch (Exception e)
            {
                LogWriter.Instance.WriteToLog(EventLogEntryType.Error, "Error happened in LoadJson(). Detail:" + e.Message);
            }

            return ret;
        }

        public static bool JsonStringToObject<T>(string jsonStr, out T data) where T : new()
        {
            bool ret = false;
            // A null string makes GetBytes throw, which lands in the catch and returns false with
            // the default instance.
            data = new T();

            try
            {
                using (MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(jsonStr)))
                {
                    DataContractJsonSerializer tmpSerializer = new DataContractJsonSerializer(typeof(T));
                    data = (T)tmpSerializer.ReadObject(ms);
                    ret = true;
                }
            }
            catch (Exception e)
            {
                LogWriter.Instance.WriteToLog(EventLogEntryType.Error, "Error happened in JsonStringToObject(). Detail:" + e.Message);
            }

            return ret;
        }

        /// <summary>
        /// 檢查目錄存不存在，不存在則建立
        /// </summary>
        public static bool CheckFolder(string folder)
        {
            // Returns true when the folder already exists or was created, and false only when
            // creation throws.
            bool ret = Directory.Exists(folder);
            if (!ret)
            {
                try
                {
                    Directory.CreateDirectory(folder);
                    ret = true;
                }
                catch (Exception e)
                {
                    LogWriter.Instance.WriteToLog(EventLogEntryType.Error, "Error happened in CheckFolder(). Detail:" + e.Message);
                }
            }
            return ret;
        }

        /// <summary>
        /// 取得路徑所屬 Drive 硬式空間
        /// </summary>
        public static void GetDiskSpace(string folder, out long freeSize, out long totalSize)
        {
            freeSize = 0;
            totalSize = 0;

            // Any failure, such as a drive that is not ready, is swallowed and leaves both outputs
            // at 0.
            try
            {
                // Path.GetPathRoot of C:\data\x gives C:\, which matches DriveInfo.Name
                // case-insensitively. A relative path or a UNC share root matches no drive, so
                // both sizes stay 0.
                string driveName = Path.GetPathRoot(folder);

                foreach (DriveInfo info in DriveInfo.GetDrives())
                {
                    if (string.Equals(driveName, info.Name, StringComparison.OrdinalIgnoreCase))
                    {
                        freeSize = info.TotalFreeSpace;
                        totalSize = info.TotalSize;
                        break;
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// 取得資料量 Byte 的文字描述
        /// </summary>
        public static string GetByteSizeString(long size)
        {
            string ret = "";
            // Thresholds are strict: exactly 1024 prints 1024, 1536 prints 1.500K and 1048576
            // prints 1024.000K. F3 uses the current culture's decimal separator.
            if (size > 1024 * 1024 * 1024.0)
            {
                ret = (size * 1.0 / 1024 / 1024 / 1024).ToString("F3") + "G";
            }
            else if (size > 1024 * 1024.0)
            {
                ret = (size * 1.0 / 1024 / 1024).ToString("F3") + "M";
            }
            else if (size > 1024)
            {
                ret = (size * 1.0 / 1024).ToString("F3") + "K";
            }
            else
            {
                ret = size.ToString();
            }

            return ret;
        }

        public static string GetVersionString()
        {
            Version versionNumber =
               Assembly.GetExecutingAssembly().GetName().Version;

            return string.Format("R{0}.{1:00}.{2:00}", versionNumber.Major, versionNumber.Minor, versionNumber.Revision);
        }

        public static string GetVersion01String()
        {
            return "";
        }
    }
}
