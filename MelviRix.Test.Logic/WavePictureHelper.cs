/*
 * Adds wave picture file names to a JSON result for indexes 0 to 15, stopping at the first missing
 * file.
 */
using System.IO;

namespace MelviRix.Test.Logic
{
    public class WavePictureHelper
    {
        //将波形图片路径添加到结果；
        public static void ReportWavePicture(string dataFolder,Base.TestSetting setting, Newtonsoft.Json.Linq.JToken obj)
        {
            for (int i = 0; i < 16; i++)
            {
                if (!File.Exists(dataFolder + setting.MakeWavePicFileName(i)))
                    break;
                string strIndex = string.Format("波形图片{0:00}", (i + 1));
                obj[strIndex] = Path.GetFileName(setting.MakeWavePicFileName(i));

                strIndex = "波形图片";
                // The unnumbered key is overwritten each pass, so it ends holding the last picture
                // found.
                obj[strIndex] = Path.GetFileName(setting.MakeWavePicFileName(i));
            }
        }
    }
}
