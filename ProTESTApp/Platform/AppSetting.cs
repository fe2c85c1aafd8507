using System;
using System.IO;
using System.Text;
using MelviRix.Log;

namespace MelviRix.Platform
{
    /// <summary>
    /// The host and user of the last login, kept in a file of the work folder as "name=value"
    /// lines. A file that cannot be read or written leaves the values as they are (logged).
    /// </summary>
    public class AppSetting
    {
        public string LoginUser { get; set; } = "";
        public string LoginHost { get; set; } = "";

        public void Load(string path, Encoding encoding)
        {
            try
            {
                if (File.Exists(path))
                {
                    foreach (string line in File.ReadAllLines(path, encoding))
                    {
                        int i = line.IndexOf('=');
                        if (line.StartsWith("LoginUser="))
                        {
                            LoginUser = line.Substring(i + 1);
                        }
                        else if (line.StartsWith("LoginHost="))
                        {
                            LoginHost = line.Substring(i + 1);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogWriter.Instance.WriteToLog(ex);
            }
        }

        public void Save(string path, Encoding encoding)
        {
            try
            {
                File.WriteAllLines(path, new[] { "LoginUser=" + LoginUser, "LoginHost=" + LoginHost }, encoding);
            }
            catch (Exception ex)
            {
                LogWriter.Instance.WriteToLog(ex);
            }
        }
    }
}
