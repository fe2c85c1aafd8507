using System;
using System.Globalization;
using System.IO;
using System.Text;
using MelviRix.Data.Core;
using MelviRix.Log;

namespace MelviRix.Data.CSVFile
{
    /// <summary>
    /// What the head of a CSV data file tells.
    /// </summary>
    public class CSVFileSetting
    {
        public string StartUser { get; set; }
        public string StopUser { get; set; }
        public DateTime StartTime { get; set; }

        public CSVFileSetting()
        {
            StartUser = "";
            StopUser = "";
            StartTime = DateTime.MinValue;
        }
    }

    /// <summary>
    /// Writes a provider's data as CSV (UTF-8): the head lines of the setting, a line naming the
    /// tags ("tag comment [unit]"), then one line per data number: its time and each tag's value
    /// with the tag's decimal places, or the status label where the value is not Normal.
    /// </summary>
    public class CSVWriter
    {
        private CSVFileSetting setting;
        private StreamWriter writer;

        public CSVWriter(CSVFileSetting setting)
        {
            this.setting = setting;
        }

        public bool Open(string path)
        {
            try
            {
                writer = new StreamWriter(path, false, new UTF8Encoding(true));
                return true;
            }
            catch (Exception e)
            {
                LogWriter.Instance.WriteToLog(e);
                return false;
            }
        }

        /// <param name="unused">No behaviour depends on it; callers pass null.</param>
        public void WriteHeader(IDataProvider provider, object unused)
        {
            writer.WriteLine("Start Time," + setting.StartTime.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture));
            writer.WriteLine("Start User," + Escape(setting.StartUser));
            writer.WriteLine("Stop User," + Escape(setting.StopUser));
            StringBuilder line = new StringBuilder("Time");
            foreach (TagInfo tag in provider.Tags)
            {
                ChannelInfo ch = tag.channelInfo;
                line.Append(',').Append(Escape(string.Format("{0} [{1}]", ch.tagComment.Length > 0 ? ch.tagComment : ch.tagNo, ch.unit)));
            }
            writer.WriteLine(line.ToString());
            writer.Flush();
        }

        /// <param name="unused">No behaviour depends on it; callers pass null.</param>
        public void AppendOneData(IDataProvider provider, long dataNo, object unused)
        {
            DateTime time;
            provider.GetTime(dataNo, out time);
            StringBuilder line = new StringBuilder(time.ToString("yyyy/MM/dd HH:mm:ss.fff", CultureInfo.InvariantCulture));
            for (int i = 0; i < provider.TagNum; i++)
            {
                double value;
                UInt16 status;
                provider.GetData(i, dataNo, out value, out status);
                DataStatus dataStatus = (DataStatus)(status >> 8);
                line.Append(',').Append(dataStatus == DataStatus.Normal ? value.ToString("F" + provider.Tags[i].channelInfo.decimalPoint, CultureInfo.InvariantCulture) : DataStatusHelper.GetStatusLabel(dataStatus));
            }
            writer.WriteLine(line.ToString());
            writer.Flush();
        }

        public void Close()
        {
            if (writer != null)
            {
                writer.Close();
                writer = null;
            }
        }

        private static string Escape(string text)
        {
            text = text ?? "";
            return (text.IndexOfAny(new[] { ',', '"', '\n' }) >= 0) ? "\"" + text.Replace("\"", "\"\"") + "\"" : text;
        }
    }
}
