/*
 * Runs a test from start to stop on the base DAQ test behaviour, and changes only the location of
 * its recording file.
 */
using MelviRix.Data.Engine;
using MelviRix.Test.Base;

namespace MelviRix.Server.Test
{
    /// <summary>
    /// 最も一般的なSTARTからSTOPまでのテスト。
    /// </summary>
    public class DefaultTest : DAQTestBase
    {
        #region プロパティ
        /// <summary>
        /// フルパスのファイル名
        /// </summary>
        public override string FileFullPath
        {
            // The file goes in the temp subfolder of the data folder and takes its name from the
            // setting's trend data file name.
            get { return DataFolder + "/temp/" + Setting.MakeTrendDataFileName(); }
        }
        #endregion
        #region コンストラクタ
        /// <summary>
        /// テストを生成する
        /// </summary>
        /// <param name="engine">所属エンジン</param>
        /// <param name="dataFolder">データフォルダ</param>
        /// <param name="devices">マウントデバイス</param>
        public DefaultTest(DataEngine engine, string dataFolder, DeviceSetting[] devices = null, bool trialMode = false)
            : base(engine, dataFolder, devices, trialMode)
        {
        }
        #endregion
    }
}
