using System;
using System.IO;
using MelviRix.Log;
using Newtonsoft.Json.Linq;

namespace MelviRix.Osci
{
    /// <summary>
    /// The oscilloscope settings of a wave test: the object "示波器" of the test template, kept as
    /// it is. Binary form: Int32 version 0, the settings as JSON text.
    /// </summary>
    public class OsciDevice
    {
        private const string TemplateKey = "示波器";

        private JObject settings = new JObject();

        public byte[] GetBytes()
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(ms);
            bw.Write(0);
            bw.Write(settings.ToString(Newtonsoft.Json.Formatting.None));
            return ms.ToArray();
        }

        /// <summary>
        /// Takes the settings from GetBytes' form; other bytes leave them as they were.
        /// </summary>
        public bool Parse(byte[] data)
        {
            try
            {
                BinaryReader br = new BinaryReader(new MemoryStream(data));
                if (br.ReadInt32() == 0)
                {
                    settings = JObject.Parse(br.ReadString());
                    return true;
                }
            }
            catch (Exception e)
            {
                LogWriter.Instance.WriteToLog(EventLogEntryType.Warning, "OsciDevice.Parse: " + e.Message);
            }
            return false;
        }

        /// <summary>
        /// Overlays the values of the template's oscilloscope object on the settings.
        /// </summary>
        public bool Parse(JToken initData)
        {
            JObject osci = (initData as JObject)?[TemplateKey] as JObject;
            if (osci != null)
            {
                settings.Merge(osci);
            }
            return osci != null;
        }
    }
}
