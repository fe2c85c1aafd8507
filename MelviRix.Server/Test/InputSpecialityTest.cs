/*
 * Runs an ordinary test that a trigger can end early. When a recording exists, the trigger stops
 * and formalizes it and halts the engine task; data updates then cease, and a later Stop only
 * releases the scan thread and the DAQ task and sets the status. When no recording exists, the
 * trigger cancels the test instead.
 */
using MelviRix.Data.Engine;
using MelviRix.Test.Base;
using MelviRix.Test.DBAccess;
using MelviRix.Message;
using MelviRix.Server.Base;

namespace MelviRix.Server.Test
{
    /// <summary>
    /// テスト制御オブジェクト
    /// </summary>
    public class InputSpecialityTest : DefaultTest
    {
        #region フィールド
        /// <summary>
        /// Set by TriggerTest after a recording has been stopped. Nothing in this class clears it,
        /// so from then on it changes how Stop and UpdateData behave.
        /// </summary>
        private bool isTriggered;
        #endregion
        #region コンストラクタ
        /// <summary>
        /// テストを生成する
        /// </summary>
        /// <param name="engine">所属エンジン</param>
        /// <param name="dataFolder">データフォルダ</param>
        /// <param name="devices">マウントデバイス</param>
        public InputSpecialityTest(DataEngine engine, string dataFolder, DeviceSetting[] devices = null, bool trialMode = false)
            : base(engine, dataFolder, devices, trialMode)
        {
        }
        #endregion
        #region メソッド
        /// <summary>
        /// テストを停止する
        /// </summary>
        /// <param name="context">DBH</param>
        /// <param name="status">次のステータス</param>
        /// <returns>エラーコード</returns>
        public override ErrorCode Stop(ConfigdataEntities context, TestRunStatus status = TestRunStatus.FINISHED)
        {
            ErrorCode ret = ErrorCode.None;
            // After a trigger, the recording and engine are already stopped, so the scan thread and
            // the DAQ task are released, the status is updated and the base stop is skipped.
            if (this.isTriggered)
            {
                this.scanThread.Stop(context != null);
                this.DeleteDAQTask();
                using (WriterLockWrapper rlock = new WriterLockWrapper(this.rwLock, GlobalSetting.LockTimeout))
                {
                    // A null context marks an automatic stop. The status is then written through
                    // the global DB context while holding its lock, and TestAutoStopped is raised
                    // below.
                    if (context != null)
                    {
                        this.SetTestStatus(context, status);
                    }
                    else
                    {
                        GlobalDBContext.Context.AcquireLock();
                        try
                        {
                            this.SetTestStatus(GlobalDBContext.Context.DBContext, status);
                        }
                        finally
                        {
                            GlobalDBContext.Context.ReleaseLock();
                        }
                    }
                }

                if (context == null && this.TestAutoStopped != null)
                {
                    this.TestAutoStopped(this, null);
                }

                OnStop(context);
            }
            else
            {
                ret = base.Stop(context, status);
            }
            return ret;
        }
        /// <summary>
        /// テストをトリガする
        /// </summary>
        /// <param name="context">DBC</param>
        /// <param name="triggerType">トリガタイプ：１はトリガ、２は条件一致</param>
        /// <param name="param">条件値</param>
        /// <param name="testChanged">テスト設定変更済みフラグ</param>
        /// <returns>エラーコード</returns>
        public override ErrorCode TriggerTest(ConfigdataEntities context, int triggerType, object param, out bool testChanged)
        {
            ErrorCode ret = ErrorCode.None;

            if (this.fileDataProvider != null)
            {
                using (WriterLockWrapper rlock = new WriterLockWrapper(this.rwLock, GlobalSetting.LockTimeout))
                {
                    // The recording is stopped and formalized under the write lock. The
                    // data-file-created message is sent only on success, but the engine task is
                    // stopped either way.
                    if (StopRecord(true))
                    {
                        MessageManager.Manager.AppendMessage(this.ID, InstantMessageCode.IMDataFileCreated, this.Name);
                    }

                    //エンジンも緊急停止
                    this.engine.Stop(this.ID);
                }
                this.isTriggered = true;
            }
            else
            {
                // Without a file data provider, the trigger cancels the test and returns Cancel's
                // error code.
                ret = this.Cancel(context);
            }
            // testChanged is always false, because the setting is not modified here.
            testChanged = false;

            return ret;
        }
        /// <summary>
        /// ファイルを書く
        /// </summary>
        protected override void UpdateData(long counter)
        {
            // After a trigger, nothing more is read or written.
            if (!this.isTriggered)
            {
                base.UpdateData(counter);
            }
        }
        #endregion
    }
}
