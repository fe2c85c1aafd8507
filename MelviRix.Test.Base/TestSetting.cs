using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml;
using MelviRix.Data.Core;

namespace MelviRix.Test.Base
{
    /// <summary>
    /// The whole setting of a test or project as stored in the database. ExtSetting holds the
    /// extra data of the test kind (MelviRix.Test.Logic); Ext01..Ext05 are free texts (Ext01 math
    /// setting, Ext02 / Ext03 times the stop / start condition matched, Ext05 non-empty keeps the
    /// display layout).
    /// </summary>
    public class TestSetting : TestNode
    {
        #region Properties
        public double Interval { get; set; }
        public byte[] ExtSetting { get; set; }
        public string Ext01 { get; set; }
        public string Ext02 { get; set; }
        public string Ext03 { get; set; }
        public string Ext04 { get; set; }
        public string Ext05 { get; set; }

        public string Category { get; set; }
        public string ProductName { get; set; }
        public string ProductType { get; set; }
        public string ProductCategory { get; set; }
        public string ProductNo { get; set; }
        public string ProductMark { get; set; }
        public DateTime ProductDate { get; set; }
        public string ClientCompanyName { get; set; }
        public string MakerName { get; set; }
        public string SampleNo { get; set; }
        public int SampleNum { get; set; }
        public string SampleSource { get; set; }
        public string SampleStatus { get; set; }
        public string SamplePlan { get; set; }
        public DateTime SampleDate { get; set; }
        public DateTime SampleGotDate { get; set; }
        public string ProjectNo { get; set; }
        public string FileNo { get; set; }
        public string ReportNo { get; set; }
        public string TestLocation { get; set; }
        public double AmbientTemperture { get; set; }
        public double AmbientHumidity { get; set; }
        public string Tester { get; set; }
        public string Confirmor { get; set; }
        public string Comment { get; set; }
        public ObservableCollection<TestGroupSetting> Groups { get; set; } = new ObservableCollection<TestGroupSetting>();
        #endregion

        #region File names
        /// <summary>
        /// Folder of the test's data files relative to the data root, e.g. "/12/"; it begins and
        /// ends with the path separator, as the callers append it to the root and a file name.
        /// </summary>
        public string MakeRelativeFilePath()
        {
            return Path.DirectorySeparatorChar + ID.ToString() + Path.DirectorySeparatorChar;
        }

        /// <summary>
        /// "test_&lt;ID&gt;_trend.ptf": the recovery tool takes the id from the second '_' part.
        /// </summary>
        public string MakeTrendDataFileName()
        {
            return MakeFileName("trend") + ".ptf";
        }

        /// <summary>
        /// The second series of a dual test: the main name followed by "-2".
        /// </summary>
        public string MakeDualTrendDataFileName()
        {
            return MakeFileName("trend") + "-2.ptf";
        }

        public string MakeTrendDataFilePath()
        {
            return MakeRelativeFilePath() + MakeTrendDataFileName();
        }

        public string MakeTrendPicFileName()
        {
            return MakeFileName("trend") + ".jpg";
        }

        public string MakeWavePicFileName(int index)
        {
            return MakeFileName("wave" + index.ToString()) + ".jpg";
        }

        private string MakeFileName(string kind)
        {
            return "test_" + ID.ToString() + "_" + kind;
        }
        #endregion

        /// <summary>
        /// True when any channel has an alarm set on one of its levels.
        /// </summary>
        public bool IsAlarmSetted()
        {
            if (Groups != null)
            {
                foreach (TestGroupSetting group in Groups)
                {
                    foreach (TestChannelSetting ch in group.Channels)
                    {
                        DeviceChannelSetting dc = ch.Channel ?? (ch.Terminal != null ? ch.Terminal.Channel : null);
                        if (dc != null && dc.Channel != null && dc.Channel.alarmTypes.Any(t => t != (short)AlarmType.Null))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Deep copy through the data contract, so the copy shares no list with this one.
        /// </summary>
        public TestSetting CloneTest()
        {
            DataContractSerializer serializer = new DataContractSerializer(typeof(TestSetting));
            using (MemoryStream stream = new MemoryStream())
            {
                serializer.WriteObject(stream, this);
                stream.Position = 0;
                return (TestSetting)serializer.ReadObject(stream);
            }
        }

        /// <summary>
        /// Writes the setting in the binary form of its data contract.
        /// </summary>
        public void SaveToBinaryFile(string path)
        {
            DataContractSerializer serializer = new DataContractSerializer(typeof(TestSetting));
            using (FileStream stream = File.Create(path))
            using (XmlDictionaryWriter writer = XmlDictionaryWriter.CreateBinaryWriter(stream))
            {
                serializer.WriteObject(writer, this);
            }
        }
    }
}
