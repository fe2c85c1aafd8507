/*
 * Runs a test with no data acquisition of its own. It creates no DAQ task or file provider, does
 * no data, device or alarm update, and its file path is empty. Start and Stop only change the
 * stored status under the write lock and leave the engine measuring. Cancel resets the status to
 * created when a DB context is given, and every method returns None.
 */
using System;
using MelviRix.Data.Engine;
using MelviRix.Data.Core;
using MelviRix.Log;
using MelviRix.Test.Base;
using MelviRix.Test.DBAccess;
using MelviRix.Message;
using MelviRix.Server.Base;

namespace MelviRix.Server.Test
{
    /// <summary>
    /// 最も一般的なSTARTからSTOPまでのテスト。
    /// </summary>
    public class ManualTest : DAQTestBase
    {
        #region プロパティ
        /// <summary>
        /// フルパスのファイル名
        /// </summary>
        public override string FileFullPath
        {
            get { return String.Empty; }
        }
        #endregion
        #region コンストラクタ
        /// <summary>
        /// テストを生成する
        /// </summary>
        /// <param name="engine">所属エンジン</param>
        /// <param name="dataFolder">データフォルダ</param>
        /// <param name="devices">マウントデバイス</param>
        public ManualTest(DataEngine engine, string dataFolder, DeviceSetting[] devices = null, bool trialMode = false)
            : base(engine, dataFolder, devices, trialMode)
        {
        }
        #endregion
        #region メソッド
        /// <summary>
        /// テストを開始する。
        /// </summary>
        /// <returns>エラーコード</returns>
        public override ErrorCode Start(ConfigdataEntities context)
        {
            ErrorCode ret = ErrorCode.None;
            using (WriterLockWrapper rlock = new WriterLockWrapper(this.rwLock, GlobalSetting.LockTimeout))
            {
                // If the setting is missing or the base mode is already RUNNING, Start does
                // nothing and still returns None.
                if (this.Setting != null && ((int)this.Status & (int)TestRunStatus.MASK_BASEMODE) != (int)TestRunStatus.RUNNING)
                {
                    LogWriter.Instance.WriteToLog(EventLogEntryType.Information, "Start to test.");
                    ret = ErrorCode.None;

                    SetTestStatus(context, TestRunStatus.RUNNING);

                    // OnStart gets -1, the same value CreateDAQTask returns here, since no task is
                    // created.
                    this.OnStart(-1);
                }
            }
            return ret;
        }
        /// <summary>
        /// テストを停止する
        /// </summary>
        /// <param name="context">DBH</param>
        /// <param name="status">次のステータス</param>
        /// <returns>エラーコード</returns>
        public override ErrorCode Stop(ConfigdataEntities context, TestRunStatus status = TestRunStatus.FINISHED)
        {
            using (WriterLockWrapper rlock = new WriterLockWrapper(this.rwLock, GlobalSetting.LockTimeout))
            {
                // The requested status parameter is ignored; the test is always marked finished.
                this.SetTestStatus(context, TestRunStatus.FINISHED);

                //エンジンは継続計測する
            }
            return ErrorCode.None;
        }
        /// <summary>
        /// テストの収録データの破棄をする。
        /// </summary>
        /// <param name="context">DBとの接続状況</param>
        /// <returns>エラーコード</returns>
        public override ErrorCode Cancel(ConfigdataEntities context)
        {
            ErrorCode ret = ErrorCode.None;

            using (WriterLockWrapper rlock = new WriterLockWrapper(this.rwLock, GlobalSetting.LockTimeout))
            {
                if (context != null)
                {
                    // Without a context the status stays as it is, and None is returned in both
                    // cases.
                    this.SetTestStatus(context, TestRunStatus.CREATED);
                }
            }

            return ret;
        }

        /// <summary>
        /// This override and the empty overrides below it mean the test does no data reading,
        /// device polling or alarm evaluation.
        /// </summary>
        protected override void UpdateData(long counter)
        {
            return;
        }

        protected override void UpdateDeviceStatus(long counter)
        {
            return;
        }
        protected override void UpdateAlarmStatus(IDataProvider data, long startNo, long endNo)
        {

        }
        protected override IDataProvider CreateFileDataProvider(IDataProvider data)
        {
            // Without a file data provider nothing is recorded to disk.
            return null;
        }
        /// <summary>
        /// DAQタスクを生成する
        /// </summary>
        protected override long CreateDAQTask()
        {
            // -1 signals that no DAQ task exists.
            return -1;
        }
        /// <summary>
        /// マウントしたデバイスを解除し、DAQタスクを削除する
        /// </summary>
        protected override void DeleteDAQTask()
        {
        }
        
        /// <summary>
        /// 条件が満足された
        /// </summary>
        /// <param name="conditionMatchedTime">条件一致時刻</param>
        private void SetConditionMatched(DateTime conditionMatchedTime)
        {
            return;
        }

        /// <summary>
        /// Testの変更を知らせる。
        /// </summary>
        private void NotifyTBTestChanged()
        {
            // Marks this test as modified in the global DB context, keyed by the setting's ID.
            GlobalDBContext.Context.SetTBTestModified(this.Setting.ID);
        }
        #endregion
    }
}
