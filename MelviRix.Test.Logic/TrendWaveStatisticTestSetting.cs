/*
 * A trend statistic setting that also holds an OsciDevice, saved with the formula flag and both
 * item lists in Setting.ExtSetting; report generation adds wave picture names once the test has
 * finished.
 */
using System;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using System.IO;
using MelviRix.Osci;
using MelviRix.Test.Base;
using Newtonsoft.Json;

namespace MelviRix.Test.Logic
{
    /// <summary>
    /// 趋势波形统计
    /// </summary>
    public class TrendWaveStatisticTestSetting : TrendStatisticTestSetting
    {
        public OsciDevice Device { get; set; }
        public TrendWaveStatisticTestSetting()
        {
            Device = new OsciDevice();
        }
        public TrendWaveStatisticTestSetting(TestSetting setting)
        {
            Device = new OsciDevice();
            Setting = setting;
            // Setting must be assigned first because RestoreExtData reads Setting.ExtSetting.
            RestoreExtData();
        }
        public TrendWaveStatisticTestSetting(JToken initData, byte[] ext):base(initData,ext)
        {
            Device = new OsciDevice();
            if (ext!=null&&ext.Length!=0)
            {
                // The binary ext data is parsed first and the JSON initData second, so initData is
                // applied last.
                Device.Parse(ext);
            }
            Device.Parse(initData);
        }
        public override void StoreExtData()
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(ms);
            JsonSerializerSettings settings = new JsonSerializerSettings();
            settings.TypeNameHandling = TypeNameHandling.All;
            // Layout: int 0, bool HasFormula, two length-prefixed JSON strings with type names,
            // then an int length and the device bytes; RestoreExtData reads them back in this
            // order.
            bw.Write(0);//Index
            bw.Write(HasFormula);
            bw.Write(JsonConvert.SerializeObject(dataSource, settings));
            bw.Write(JsonConvert.SerializeObject(paramSource, settings));
            byte [] deviceData=Device.GetBytes();
            bw.Write(deviceData.Length);
            bw.Write(deviceData);
            ms.Close();
            // ToArray still works after the MemoryStream is closed.
            Setting.ExtSetting = ms.ToArray();
        }
        public override void RestoreExtData()
        {
            if (Setting.ExtSetting!=null)
            {
                MemoryStream ms =new MemoryStream(Setting.ExtSetting);
                BinaryReader br = new BinaryReader(ms);
                // Data with any leading value other than 0 is ignored, leaving the current fields
                // untouched.
                if (br.ReadInt32()==0)
                {
                    HasFormula = br.ReadBoolean();
                    dataSource = SerializerHelper.DeserializeParamList<TestMetricItem>(br.ReadString());
                    paramSource = SerializerHelper.DeserializeParamList<TestParamItem>(br.ReadString());
                    // The device block is optional: data that ends after the two strings resets
                    // Device to a fresh OsciDevice.
                    if (br.BaseStream.Position<br.BaseStream.Length)
                    {
                        int n=br.ReadInt32();
                        byte []deviceData = br.ReadBytes(n);
                        Device.Parse(deviceData);
                    }
                    else
                    {
                        Device = new OsciDevice();
                    }
                }
                br.Close();
                ms.Close();
            }
        }

        public override bool MakeReportData(string dataFolder, Newtonsoft.Json.Linq.JToken token, SystemData sysData)
        {
            bool bRet= base.MakeReportData(dataFolder, token, sysData);
            // Wave pictures are added only when the status counts as finished; the base result is
            // returned unchanged either way.
            if (TestRunnerStatusHelper.IsTestFinished(Setting.Status))
            {
                WavePictureHelper.ReportWavePicture(dataFolder, Setting, token);
            }
            return bRet;
        }
    }

}
