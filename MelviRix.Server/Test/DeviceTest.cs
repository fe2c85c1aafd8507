/*
 * Runs a device test for one session. It uses a setting supplied by the caller, an empty data
 * folder and trial mode off. UpdateData does nothing and no file data provider is made, so no data
 * file is written.
 */
using System;
using MelviRix.Data.Core;
using MelviRix.Data.Engine;
using MelviRix.Test.Base;

namespace MelviRix.Server.Test
{
    /// <summary>
    /// テスト制御オブジェクト
    /// </summary>
    public class DeviceTest : DAQTestBase
    {
        #region プロパティ
        /// <summary>
        /// テストしているセッションのIDを取得します。
        /// </summary>
        /// <value>テストしているセッションのID</value>
        public Guid SessionID
        {
            get;
            private set;
        }
        #endregion
        #region コンストラクタ
        /// <summary>
        /// インスタンスを構築します。
        /// </summary>
        /// <param name="mockSetting">読み取り専用なので、もし外から取得したデータを渡したら、クローンをしておいてください。</param>
        /// <param name="engine">TestBase.Engine型のオブジェクト</param>
        public DeviceTest(DataEngine engine, Guid sessionID, TestSetting mockSetting, DeviceSetting[] devices)
            : base(engine, "", devices, false)
        {
            SessionID = sessionID;
            // Setting is assigned after the base constructor has run, so it replaces whatever the
            // base set. The passed object itself is kept, not a copy.
            Setting = mockSetting;
        }
        #endregion
        #region メソッド
        /// <summary>
        /// ファイルを書く
        /// </summary>
        protected override void UpdateData(long counter)
        {
            // 何もしない
        }
        /// <summary>
        /// Returning null leaves the test without a file data provider, so nothing is recorded to
        /// disk.
        /// </summary>
        protected override IDataProvider CreateFileDataProvider(IDataProvider data)
        {
            //何もしない
            return null;
        }
        #endregion
    }
}
