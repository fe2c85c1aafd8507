/*
 * Runs a test as two engine DAQ tasks. The main task measures the setting's group 0. A second
 * task, whose ID is the main ID plus 1000, measures the group 1 channels at the dual interval and
 * records them in a separate trend file. A scan thread executes both tasks on every tick and then
 * calls UpdateData. UpdateData builds the dual file provider on its first running pass, opens the
 * dual file on the next pass, and after that appends each new raw block and flushes periodically.
 * StopRecord closes the dual file and moves it, while Cancel and Reset delete it; the dual fields
 * are shared under rwLock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MelviRix.Data.Core;
using MelviRix.Data.Engine;
using MelviRix.Data.Provider;
using MelviRix.Log;
using MelviRix.Math;
using MelviRix.Message;
using MelviRix.Server.Base;
using MelviRix.Test.Base;
using MelviRix.Test.DBAccess;
using MelviRix.Test.Logic;

namespace MelviRix.Server.Test
{
    /// <summary>
    /// テスト制御オブジェクト
    /// </summary>
    public class DualIntervalTest : DAQTestBase
    {
        #region フィールド
        /// <summary>2重周期用のデータ収録DAQタスクID</summary>
        protected long dualTaskID;
        /// <summary>2重周期用のデータ収録ファイル管理オブジェクト</summary>
        protected IDataProvider dualFileDataProvider;
        /// <summary>2重周期用のDAQタスクから読み込む次のデータ番号</summary>
        protected long dualReadDataNo;
        /// <summary>2重周期用の録画開始可能フラグ</summary>
        protected bool dualReadyToRecord;
        /// <summary>2重周期用のアラーム値</summary>
        protected bool dualAlarmHold;
        /// <summary>2重周期用のファイル書き込み回数ステップ</summary>
        protected int dualFileWrittenCounterStep = 50;
        #endregion
        #region プロパティ
        /// <summary>
        /// フルパスのファイル名
        /// </summary>
        public override string FileFullPath
        {
            get { return DataFolder + "/temp/" + Setting.MakeTrendDataFileName(); }
        }
        /// <summary>
        /// 2重周期用のフルパスのファイル名
        /// </summary>
        public virtual string DualFileFullPath
        {
            // The dual file sits beside the main file in the temp folder and leaves it only when
            // StopRecord formalizes the record and moves it to the setting's relative path.
            get { return DataFolder + "/temp/" + Setting.MakeDualTrendDataFileName(); }
        }
        /// <summary>
        /// アラーム状態を取得する
        /// </summary>
        public override bool AlarmHold
        {
            get
            {
                bool alarmValue;
                using (ReaderLockWrapper rlock = new ReaderLockWrapper(this.rwLock, GlobalSetting.LockTimeout))
                {
                    // An alarm on either task makes the whole test report an alarm. dualAlarmHold
                    // is refreshed by UpdateData only while alarms are set, so otherwise it keeps
                    // its last value.
                    alarmValue = this.alarmHold || this.dualAlarmHold;
                }
                return alarmValue;
            }
        }
        #endregion
        #region コンストラクタ
        /// <summary>
        /// テストを生成する
        /// </summary>
        /// <param name="engine">所属エンジン</param>
        /// <param name="dataFolder">データフォルダ</param>
        /// <param name="devices">マウントデバイス</param>
        public DualIntervalTest(DataEngine engine, string dataFolder, DeviceSetting[] devices = null, bool trialMode = false)
            : base(engine, dataFolder, devices, trialMode)
        {
            // A dual task ID of -1 means no dual task exists. CreateDAQTask sets the real ID, and
            // DeleteDAQTask acts only on IDs above 0.
            this.dualTaskID = -1;
            this.dualFileDataProvider = null;
            // No read position is known until UpdateData builds the dual file provider and sets
            // this to one past the end of the first block.
            this.dualReadDataNo = -1;
            // Stays false until the provider is built. It then tells the next UpdateData pass to
            // open the file through StartDualRecord.
            this.dualReadyToRecord = false;
            this.dualAlarmHold = false;
            // The scan loop is set up here so that every tick executes the dual task as well as
            // the main task.
            this.scanThread = new ScanThread();
            // Ticks are 100 ms apart. The device status check every 20 ticks therefore runs about
            // every 2 seconds, and a flush step of 50 ticks is about every 5 seconds.
            this.scanThread.Interval = new TimeSpan(0, 0, 0, 0, 100);
            this.scanThread.OnScan = (time, skip) =>
            {
                // Both engine tasks are executed first. Then this tick's data is read and written,
                // using scanCounter as the write counter.
                engine.Execute(this.ID);
                engine.Execute(this.dualTaskID);
                this.UpdateData(this.scanCounter);
                if (this.scanCounter % 20 == 0) {
                    this.UpdateDeviceStatus(this.scanCounter);
                }
                // UpdateData and the device status check both see the counter value from before
                // this increment.
                this.scanCounter++;
            };
        }
        #endregion
        #region メソッド
        /// <summary>
        /// 二重計測データの範囲を取得する。
        /// </summary>
        /// <param name="startNo">開始番号</param>
        /// <param name="endNo">終了番号</param>
        public void GetDualDataRange(out long startNo, out long endNo)
        {
            using (ReaderLockWrapper rlock = new ReaderLockWrapper(this.rwLock, GlobalSetting.LockTimeout))
            {
                // The read lock makes this call wait for any writer of rwLock, such as UpdateData,
                // before the engine is asked for the dual task's number range.
                this.engine.GetDataRange(this.dualTaskID, out startNo, out endNo);
            }
        }
        /// <summary>
        /// 二重計測データを取得する。
        /// </summary>
        /// <param name="startNo">開始番号</param>
        /// <param name="endNo">終了番号</param>
        /// <param name="data">IDataProvider</param>
        public void GetDualData(ref long startNo, ref long endNo, out IDataProvider data)
        {
            using (ReaderLockWrapper rlock = new ReaderLockWrapper(this.rwLock, GlobalSetting.LockTimeout))
            {
                // startNo and endNo are passed by reference, so the caller sees the range the
                // engine used. The data is then renumbered to follow the main channels and math
                // tags.
                IDataProvider dp = this.engine.GetDataProvider(this.dualTaskID, ref startNo, ref endNo);
                data = this.ConvertToDualDataProvider(dp);
            }
        }
        /// <summary>
        /// 二重計測データを取得し、直ちに解放する。
        /// </summary>
        /// <param name="data">IDataProvider</param>
        public void GetDualData(out IDataProvider data)
        {
            using (ReaderLockWrapper rlock = new ReaderLockWrapper(this.rwLock, GlobalSetting.LockTimeout))
            {
                // Without a range the engine chooses which data to return. The result still gets
                // the dual channel numbering.
                IDataProvider dp = this.engine.GetDataProvider(this.dualTaskID);
                data = this.ConvertToDualDataProvider(dp);
            }
        }
        /// <summary>
        /// 生の二重計測データを取得し、直ちに解放する。
        /// </summary>
        /// <param name="startNo">開始データ番号</param>
        /// <param name="endNo">終了データ番号</param>
        /// <param name="dataBuf">データバッファ配列</param>
        public void GetDualRawData(ref long startNo, ref long endNo, out byte[] dataBuf)
        {
            // The buffer starts null for the engine to fill. Unlike the other getters, this one
            // takes no lock and returns raw bytes without channel renumbering.
            dataBuf = null;
            this.engine.GetRawData(this.dualTaskID, ref startNo, ref endNo, ref dataBuf);
        }
        /// <summary>
        /// テスト開始前に使用が可能かを判定する。
        /// </summary>
        /// <param name="session">使用しているセッション</param>
        /// <param name="context"> DB</param>
        /// <param name="testID">テスト情報ID</param>
        /// <param name="testSetting">測定した情報の出力先</param>
        /// <returns>エラーコード</returns>
        public override ErrorCode Open(Session session, ConfigdataEntities context, long testID, out TestSetting testSetting)
        {
            // The base open runs first, and its error code is returned unchanged. The display
            // setting work below happens only when that open succeeded.
            ErrorCode ret = base.Open(session, context, testID, out testSetting);
            using (WriterLockWrapper rlock = new WriterLockWrapper(this.rwLock, GlobalSetting.LockTimeout))
            {
                // Only the first session to open loads the saved display setting, building a
                // default layout when none can be loaded. Later sessions reuse it.
                if (ret == ErrorCode.None && this.Setting != null && this.sessions.Count == 1)
                {
                    if (!this.LoadDisplaySetting())
                    {
                        this.ConstructDisplaySetting();
                    }
                }
            }
            return ret;
        }
        /// <summary>
        /// 測定を終了する。
        /// </summary>
        /// <param name="sessionID">セッションID</param>
        /// <returns>エラーコード</returns>
        public override ErrorCode Close(Guid sessionID)
        {
            ErrorCode ret = base.Close(sessionID);
            using (WriterLockWrapper rlock = new WriterLockWrapper(this.rwLock, GlobalSetting.LockTimeout))
            {
                // When the last session has closed, the display setting is saved so the next first
                // open can load it.
                if (this.sessions.Count == 0)
                {
                    this.SaveDisplaySetting();
                }
            }
            return ret;
        }
        /// <summary>
        /// Settingを更新する。
        /// </summary>
        /// <param name="session">使用しているセッション</param>
        /// <param name="context">DB</param>
        /// <param name="ts">更新するSetting</param>
        /// <returns>エラーコード</returns>
        public override ErrorCode UpdateSetting(Session session, ConfigdataEntities context, TestSetting ts)
        {
            // Computed from the current Setting before the base update runs, by comparing it with
            // the new one. A channel change counts only once the test has been created.
            bool chChanged = TestRunnerStatusHelper.IsTestCreated(this.Setting.Status) && DAQTestBase.IsTestSettingChannelChanged(this.Setting, ts);

            ErrorCode ret = base.UpdateSetting(session, context, ts);

            if (ret == ErrorCode.None & chChanged)
            {
                // A changed channel list invalidates the layout, so it is rebuilt and saved at
                // once instead of waiting for the last close.
                this.ConstructDisplaySetting();
                this.SaveDisplaySetting();
            }

            return ret;
        }
        /// <summary>
        /// テストの収録データの破棄をする。
        /// </summary>
        /// <param name="context">DBとの接続状況</param>
        /// <returns>エラーコード</returns>
        public override ErrorCode Cancel(ConfigdataEntities context)
        {
            // The status is read before base.Cancel, which sets it back to created; the dual file
            // of a running test is deleted.
            bool isRunning = TestRunnerStatusHelper.IsTestRunning(this.Status);
            ErrorCode ret = base.Cancel(context);

            if (ret == ErrorCode.None && isRunning)
            {
                this.DeleteDualDataFile();
            }
            return ret;
        }
        /// <summary>
        /// Testの継続/実行完了       
        /// </summary>
        /// <param name="context">DBContext</param>
        /// <param name="ts">UpdateSettingにて修正されたTestSettingです。実行完了の場合はnull。StartReady以外は、無視される</param>
        /// <returns>エラーコード</returns>
        public override ErrorCode Reset(ConfigdataEntities context, TestSetting ts)
        {
            ErrorCode ret = base.Reset(context, ts);

            // The dual file is deleted only when the base reset succeeded and left the test
            // finished.
            if (ret == ErrorCode.None && TestRunnerStatusHelper.IsTestFinished(this.Status))
            {
                this.DeleteDualDataFile();
            }

            return ret;
        }
        /// <summary>
        /// ファイルを書く
        /// </summary>
        protected override void UpdateData(long counter)
        {
            base.UpdateData(counter);
            // Dual data is read only while the base mode bits equal RUNNING; in any other status
            // the dual task's data is left unread.
            if (((int)this.Status & (int)TestRunStatus.MASK_BASEMODE) == (int)TestRunStatus.RUNNING)
            {
                bool ret = true;
                // The write lock guards the dual fields against the getters, Open and Close, which
                // take the same lock.
                using (WriterLockWrapper rlock = new WriterLockWrapper(this.rwLock, GlobalSetting.LockTimeout))
                {
                    // DualDataProviderが構築されたか
                    if (this.dualFileDataProvider == null)
                    {
                        // データをリードする。
                        long startNo = -1;
                        long endNo = -1;
                        // The range is passed by reference. The endNo the engine writes back
                        // decides where the next raw read begins.
                        IDataProvider dp = this.engine.GetDataProvider(this.dualTaskID, ref startNo, ref endNo, -1);
                        // The dual provider is built only once the main file provider exists, so
                        // the dual file follows the start of the main recording. Until then each
                        // tick tries again.
                        if (dp != null && this.fileDataProvider != null)
                        {
                            // The provider is built from converted data, so the dual file's tags
                            // carry the renumbered channels.
                            IDataProvider dualDataProvider = this.ConvertToDualDataProvider(dp);
                            this.dualFileDataProvider = this.CreateFileDataProvider(dualDataProvider);
                            (this.dualFileDataProvider as FileDataProvider).StartGuid = (this.fileDataProvider as FileDataProvider).StartGuid;
                            // For example, if the first block ends at number 499, the next raw
                            // read starts at 500, so this block's numbers are not read again.
                            this.dualReadDataNo = endNo + 1;
                            // Opening the file is left to the next pass, which runs
                            // StartDualRecord before anything is appended.
                            this.dualReadyToRecord = true;
                        }
                    }
                    else
                    {
                        // データをリードする。
                        long startNo = this.dualReadDataNo;
                        long endNo = -1;
                        byte[] dataBuf = null;
                        // The read starts at the resume point with endNo -1. A null dataBuf after
                        // the call is treated below as no new data.
                        this.engine.GetRawData(this.dualTaskID, ref startNo, ref endNo, ref dataBuf);
                        // Moves the resume point past the delivered block. For example, a read
                        // returning 500 to 509 makes the next read start at 510.
                        this.dualReadDataNo = endNo + 1;
                        if (this.IsAlarmSetted)
                        {
                            this.dualAlarmHold = this.engine.GetAlarmHold(this.dualTaskID);
                        }
                        //データを書く。
                        if (this.dualReadyToRecord)
                        {
                            // The file is created and its header written once, on the first pass
                            // after the provider was built. A failure sets ret to false, which
                            // skips the flush and stops the test below.
                            ret = this.StartDualRecord();
                            this.dualReadyToRecord = false;
                        }
                        if (dataBuf != null)
                        {
                            // 記録中だったら、データを追加する。
                            if (this.dualFileDataProvider != null)
                            {
                                this.dualFileDataProvider.AppendData(startNo, dataBuf);
                            }
                            // イベント通知
                            this.OnDataUpdated();
                        }
                        // Flushes only on ticks that are multiples of the step, and only when
                        // nothing failed earlier in this pass. With a step of 10 that is counters
                        // 0, 10, 20 and so on.
                        if (this.dualFileDataProvider != null && counter % this.dualFileWrittenCounterStep == 0 && ret)
                        {
                            FileDataProvider fdp = this.dualFileDataProvider as FileDataProvider;
                            // Writes only when new data or a mark has arrived since the last
                            // write.
                            if (fdp.NewDataOrMarkAdded)
                            {
                                ret = this.WriteDualDataFile();
                            }

                            // Reaching maxDataNum is handled like a write failure: after the
                            // warning below, the test is stopped as canceled.
                            if (fdp.NextNo >= maxDataNum)
                            {
                                LogWriter.Instance.WriteToLog(EventLogEntryType.Warning, String.Format("Test[{0}] stop automatically because dual dataProvider reached max data num {1}", this.Setting.Name, fdp.NextNo));
                                ret = false;
                            }
                        }
                    }
                }
                // Stop is called outside the write lock. It marks the test CANCELED, and the
                // change is then announced.
                if (!ret)
                {
                    this.Stop(null, TestRunStatus.CANCELED);
                    this.NotifyTBTestChanged();
                }
            }
        }
        /// <summary>
        /// 記録を停止する
        /// </summary>
        protected override bool StopRecord(bool needFormalize)
        {
            bool ret = base.StopRecord(needFormalize);

            // The dual file is closed even when the main file failed to stop, and then stays in the
            // temp folder as the main file does; the result stays the main file's unless the dual
            // file fails.
            if (this.dualFileDataProvider != null)
            {
                try
                {
                    FileDataProvider dp = this.dualFileDataProvider as FileDataProvider;
                    // Remaining buffered data and marks are written under the same file-name mutex
                    // that WriteDualDataFile uses, and only then is the writer closed.
                    FileMutexExecutor.MutexExec(Path.GetFileName(this.DualFileFullPath), () =>
                    {
                        dp.WriteData();
                        dp.WriteMark();
                    });
                    dp.CloseWriter();
                    
                    if (needFormalize && ret)
                    {                    
                        // Marks are merged only for a formalized stop whose main file also stopped
                        // without error.
                        dp.MergeMarkFile();
                        

                        FileInfo fileInfo = new FileInfo(this.DualFileFullPath);
                        // The target path is DataFolder followed directly by the setting's
                        // relative path and the dual file name; no separator is added here.
                        string newFileFullPath = this.DataFolder + this.Setting.MakeRelativeFilePath() + this.Setting.MakeDualTrendDataFileName();
                        // The move is tried three times, 20 ms apart, in case another reader still
                        // holds the file. A failed move is only logged.
                        int retry = 0;
                        for (; retry < 3; retry++)
                        {
                            try
                            {
                                fileInfo.MoveTo(newFileFullPath);
                                LogWriter.Instance.WriteToLog(EventLogEntryType.Information, "Succeed to move dual data file to DataFolder");
                                break;
                            }
                            catch
                            {
                                LogWriter.Instance.WriteToLog(EventLogEntryType.Information, "Failed to move dual data file to DataFolder, the file was occupied, retry...");
                                System.Threading.Thread.Sleep(20);
                            }
                        }
                        // retry reaches 3 only when all three attempts threw, because a successful
                        // move breaks out of the loop first.
                        if (retry == 3) 
                        {
                            LogWriter.Instance.WriteToLog(EventLogEntryType.Information, "Failed to move dual data file to DataFolder");
                        }                        
                    }
                    // The provider is cleared inside the try. If anything above throws, the
                    // provider stays set and the method returns false.
                    this.dualFileDataProvider = null;
                }
                catch (Exception ex)
                {
                    ret = false;
                    LogWriter.Instance.WriteToLog(EventLogEntryType.Error, String.Format("Failed to stop record. Path:{0}, Exception:{1}", this.DualFileFullPath, ex.Message));
                }
            }
            return ret;
        }
        /// <summary>
        /// DAQタスクを生成する
        /// </summary>
        protected override long CreateDAQTask()
        {
            // Every configured device is mounted first; DeleteDAQTask unmounts them again.
            foreach (DeviceSetting device in this.devices)
            {
                this.engine.MountDevice(device);
            }

            int tasks;
            int capacity;
            this.engine.GetTaskNumInfo(out tasks, out capacity);

            long ret = -1;
            // Both tasks must fit. For example, with capacity 8 and 7 tasks in use the check
            // fails, neither task is created and -1 is returned.
            if (capacity - tasks >= 2)
            {
                TestSetting mainSetting, subSetting;
                // The first out setting keeps group 0 for the main task. The second moves group
                // 1's channels into its group 0 and takes the dual interval and the ID plus 1000.
                DualIntervalTest.MakeDualTestSetting(this.Setting, out mainSetting, out subSetting);

                ret = this.engine.CreateTask(TaskType.DAQTask, mainSetting, this.devices);
                this.dualTaskID = this.engine.CreateTask(TaskType.DAQTask, subSetting, this.devices);

                // The dual task is started only when the engine returned the requested ID. The
                // main task is not started in this method.
                if (this.dualTaskID == subSetting.ID)
                {
                    this.engine.Start(this.dualTaskID);
                }
            }
            return ret;
        }
        /// <summary>
        /// マウントしたデバイスを解除し、DAQタスクを削除する
        /// </summary>
        protected override void DeleteDAQTask()
        {
            if (this.devices != null)
            {
                foreach (DeviceSetting device in this.devices)
                {
                    this.engine.UnmountDevice(device);
                }
            }

            // The main task is deleted only when it was created under the test's own ID.
            if (this.taskID == this.ID)
            {
                this.engine.DeleteTask(this.ID);
                this.taskID = -1;
            }
            // The dual task is stopped before it is deleted, and is then marked absent with -1.
            if (this.dualTaskID > 0)
            {
                this.engine.Stop(this.dualTaskID);
                this.engine.DeleteTask(this.dualTaskID);
                this.dualTaskID = -1;
            }
        }
        /// <summary>
        /// 表示設定を構築する
        /// </summary>
        protected override void ConstructDisplaySetting()
        {
            // 表示設定を構築
            for (int g = 0; g < this.displaySetting.groups.Length; g++)
            {
                // Every display group is marked unused first, so groups from an earlier layout no
                // longer show.
                this.displaySetting.groups[g].use = false;
            }
            this.displaySetting.ResetMarks();
            this.displaySetting.labelMode = LabelMode.OnlyCh;
            // Alarm display is switched on exactly when the setting has alarms.
            this.displaySetting.showAlarm = this.Setting.IsAlarmSetted();
            int displayGroupNo = 0;
            int displayChannelNo = 0;
            int lastChannelCount = 0;

            // Setting groups with no channels are skipped, so display groups fill in order without
            // gaps. For example, setting groups of 2 channels, none and 3 channels fill display
            // groups 0 and 1.
            for (int g = 0; g < this.Setting.Groups.Count; g++)
            {
                if (this.Setting.Groups[g] != null && this.Setting.Groups[g].Channels != null && this.Setting.Groups[g].Channels.Count > 0)
                {
                    GroupSetting groupSetting = this.displaySetting.groups[displayGroupNo++];
                    groupSetting.use = true;
                    groupSetting.groupName = this.Setting.Groups[g].Name;
                    groupSetting.zoneMode = 1;
                    groupSetting.dataPerLine = 1;

                    groupSetting.cursorA = -1;
                    groupSetting.cursorB = -1;
                    groupSetting.viewStartDataNo = 0;
                    int waveNo = 0;
                    // Remembered so the math tags can continue after the last filled group's
                    // channels.
                    lastChannelCount = this.Setting.Groups[g].Channels.Count;
                    for (int c = 0; c < this.Setting.Groups[g].Channels.Count; c++)
                    {
                        DeviceChannelSetting channelSetting = null;
                        if (this.Setting.Groups[g].Channels[c].Channel != null)
                        {
                            channelSetting = this.Setting.Groups[g].Channels[c].Channel;
                        }
                        else
                        {
                            // A test channel with no direct channel falls back to its terminal's
                            // channel.
                            channelSetting = this.Setting.Groups[g].Channels[c].Terminal.Channel;
                        }

                        WaveSetting waveSetting = groupSetting.waves[waveNo++];
                        // Logical channel numbers run on across groups. With groups of 2 and 3
                        // channels, the waves get 0 to 1 and then 2 to 4.
                        waveSetting.logicalChNo = displayChannelNo++;
                        waveSetting.use = true;
                        waveSetting.scaleMin = channelSetting.Channel.min;
                        waveSetting.scaleMax = channelSetting.Channel.max;
                        waveSetting.zoneMin = 0;
                        waveSetting.zoneMax = 100;
                        waveSetting.format = DigitFormat.NORMAL;
                        waveSetting.meterType = MeterType.NORMAL;
                        waveSetting.color = GroupSetting.GetColor(c);
                        // Axis number and colour follow the channel's index within its group, so
                        // each group starts again from colour 0.
                        waveSetting.yAxis.no = (short)c;
                        waveSetting.yAxis.type = AxisType.NORMAL;
                        waveSetting.yAxis.titleMode = TitleMode.AUTO;
                        waveSetting.yAxis.title = "";
                        // The scale and the first two trip lines follow the channel's max and min.
                        // Trips 2 and 3 carry the same values but are switched off.
                        waveSetting.yAxis.tripUse[0] = true;
                        waveSetting.yAxis.tripValue[0] = channelSetting.Channel.max;
                        waveSetting.yAxis.tripColor[0] = GroupSetting.GetColor(0);
                        waveSetting.yAxis.tripUse[1] = true;
                        waveSetting.yAxis.tripValue[1] = channelSetting.Channel.min;
                        waveSetting.yAxis.tripColor[1] = GroupSetting.GetColor(1);
                        waveSetting.yAxis.tripUse[2] = false;
                        waveSetting.yAxis.tripValue[2] = channelSetting.Channel.max;
                        waveSetting.yAxis.tripColor[2] = GroupSetting.GetColor(2);
                        waveSetting.yAxis.tripUse[3] = false;
                        waveSetting.yAxis.tripValue[3] = channelSetting.Channel.min;
                        waveSetting.yAxis.tripColor[3] = GroupSetting.GetColor(3);
                        waveSetting.yAxis.frontChNo = -1;
                        waveSetting.yAxis.gridUse = false;
                        waveSetting.yAxis.gridValue = 1;
                    }

                    // The group's remaining wave slots, up to the per-group limit, are cleared.
                    for (int w = waveNo; w < DataHelper.NUM_WavePerGroup; w++)
                    {
                        WaveSetting waveSetting = groupSetting.waves[w];
                        waveSetting.logicalChNo = -1;
                        waveSetting.use = false;
                    }
                }
            }
            //テストのidに関する演算をしている
            MathConfig mc = this.GetTestMathConfig();
            // Math tags get waves only when the test has a math config with tags and at least one
            // setting group.
            if (mc != null && mc.TagList != null && mc.TagList.Count > 0 && this.Setting.Groups.Count > 0)
            {
                // displayGroupNo points one past the last filled group after the loop, so it is
                // stepped back here; with no filled group the tags start the first group.
                displayGroupNo = System.Math.Max(displayGroupNo - 1, 0);
                // Tag waves take logical numbers from this fixed base upward, one per tag,
                // separate from the 0-based numbers of the measured channels.
                displayChannelNo = 1073741825;
                // The wave count is the channel count of the last filled setting group (0 if none).
                int waveNo = lastChannelCount;
                for (int t = 0; t < mc.TagList.Count; t++)
                {
                    // Tags continue after the last filled group's channels and spill into the next
                    // display group at the per-group limit. For example, with a limit of 16, 14
                    // channels and 4 tags, tags 0 to 1 take slots 14 to 15 and tags 2 to 3 take
                    // slots 0 to 1 of the next group.
                    if (waveNo >= DataHelper.NUM_WavePerGroup)
                    {
                        waveNo = 0;
                        displayGroupNo++;
                    }
                    WaveSetting waveSetting = this.displaySetting.groups[displayGroupNo].waves[waveNo++];
                    waveSetting.logicalChNo = displayChannelNo++;
                    waveSetting.use = true;
                    waveSetting.scaleMin = mc.TagList[t].tagInfo.channelInfo.min;
                    waveSetting.scaleMax = mc.TagList[t].tagInfo.channelInfo.max;
                    waveSetting.zoneMin = 0;
                    waveSetting.zoneMax = 100;
                    waveSetting.format = DigitFormat.NORMAL;
                    waveSetting.meterType = MeterType.NORMAL;
                    waveSetting.color = GroupSetting.GetColor(t);
                    waveSetting.yAxis.no = (short)t;
                    waveSetting.yAxis.type = AxisType.NORMAL;
                    waveSetting.yAxis.titleMode = TitleMode.AUTO;
                    waveSetting.yAxis.title = "";
                    waveSetting.yAxis.tripUse[0] = true;
                    waveSetting.yAxis.tripValue[0] = mc.TagList[t].tagInfo.channelInfo.max;
                    waveSetting.yAxis.tripColor[0] = GroupSetting.GetColor(0);
                    waveSetting.yAxis.tripUse[1] = true;
                    waveSetting.yAxis.tripValue[1] = mc.TagList[t].tagInfo.channelInfo.min;
                    waveSetting.yAxis.tripColor[1] = GroupSetting.GetColor(1);
                    waveSetting.yAxis.tripUse[2] = false;
                    waveSetting.yAxis.tripValue[2] = mc.TagList[t].tagInfo.channelInfo.max;
                    waveSetting.yAxis.tripColor[2] = GroupSetting.GetColor(2);
                    waveSetting.yAxis.tripUse[3] = false;
                    waveSetting.yAxis.tripValue[3] = mc.TagList[t].tagInfo.channelInfo.min;
                    waveSetting.yAxis.tripColor[3] = GroupSetting.GetColor(3);
                    waveSetting.yAxis.frontChNo = -1;
                    waveSetting.yAxis.gridUse = false;
                    waveSetting.yAxis.gridValue = 1;
                }
            }
        }
        /// <summary>
        /// DualDataFile記録を開始する
        /// </summary>
        /// <returns>成功したらtrue</returns>
        protected bool StartDualRecord()
        {
            // The flush step depends on the interval: below 0.001 it is every tick, below 0.1
            // every 10 ticks, otherwise every 50. For example, an interval of 0.05 gives 10.
            this.dualFileWrittenCounterStep = this.dualFileDataProvider.Interval < 0.001 ? 1 : this.dualFileDataProvider.Interval < 0.1 ? 10 : 50;

            bool ret = true;
            FileDataProvider dp = this.dualFileDataProvider as FileDataProvider;
            string fullPath = this.DualFileFullPath;
            try
            {
                // A leftover file of the same name is removed and an empty one is created. Either
                // failure is logged and prevents the writer from being opened.
                if (File.Exists(fullPath))
                {
                    File.Delete(fullPath);
                }
            }
            catch (Exception ex)
            {
                ret = false;
                LogWriter.Instance.WriteToLog(EventLogEntryType.Error, String.Format("Failed to delete exist file[{0}] in DAQTestBase.StartDualRecord(). Exception:{1}", fullPath, ex.Message));
            }
            try
            {
                // File.Create returns an open stream, which is closed at once so that OpenWriter
                // can open the path.
                File.Create(fullPath).Close();
            }
            catch (Exception ex)
            {
                ret = false;
                LogWriter.Instance.WriteToLog(EventLogEntryType.Error, String.Format("Failed to create file[{0}] in DAQTestBase.StartDualRecord(). Exception:{1}", fullPath, ex.Message));
            }

            if (ret)
            {
                ret = dp.OpenWriter(fullPath);
                if (ret)
                {
                    // The header is written under a mutex named after the file name. StopRecord
                    // and WriteDualDataFile use the same mutex.
                    FileMutexExecutor.MutexExec(Path.GetFileName(fullPath), () =>
                    {
                        ret = dp.WriteInfo();
                    });
                    if (!ret)
                    {
                        LogWriter.Instance.WriteToLog(EventLogEntryType.Error, String.Format("Failed to WriteInfo[{0}] in DAQTestBase.StartDualRecord().", fullPath));
                    }
                }
                else
                {
                    LogWriter.Instance.WriteToLog(EventLogEntryType.Error, String.Format("Failed to OpenWriter[{0}] in DAQTestBase.StartDualRecord().", fullPath));
                }
            }
            if (!ret)
            {
                LogWriter.Instance.WriteToLog(EventLogEntryType.Error, String.Format("Failed to start record[{0}] in DAQTestBase.StartDualRecord().", fullPath));
            }
            return ret;
        }
        /// <summary>
        /// DualDataFileに書き出す。
        /// </summary>
        protected bool WriteDualDataFile()
        {
            // Returns false when there is no provider, when WriteData or WriteMark fails, or when
            // an exception is thrown. Marks are written only after the data write succeeded.
            bool ret = false;
            if (this.dualFileDataProvider != null)
            {
                FileDataProvider dp = this.dualFileDataProvider as FileDataProvider;
                try
                {
                    FileMutexExecutor.MutexExec(Path.GetFileName(this.DualFileFullPath), () =>
                    {
                        ret = dp.WriteData();
                        
                        if (ret)
                        {
                            ret = dp.WriteMark();
                        }
                    });
                }
                catch (Exception ex)
                {
                    LogWriter.Instance.WriteToLog(EventLogEntryType.Error, "Error occured when trying to write dual data to file: " + ex.ToString());
                }
            }
            return ret;
        }
        /// <summary>
        /// ファイルを削除する。
        /// </summary>
        protected void DeleteDualDataFile()
        {
            // ファイルを削除するまで、ロックしたい
            using (WriterLockWrapper rlock = new WriterLockWrapper(this.rwLock, GlobalSetting.LockTimeout))
            {
                try
                {
                    if (File.Exists(this.DualFileFullPath))
                    {
                        File.Delete(this.DualFileFullPath);
                    }
                    // The mark file beside the dual file is deleted without an existence check.
                    // Any failure is logged and not thrown.
                    File.Delete(FileDataProvider.MarkFilePath(this.DualFileFullPath));
                }
                catch (Exception ex)
                {
                    LogWriter.Instance.WriteToLog(EventLogEntryType.Error, "Failed to delete dual data file: " + ex.ToString());
                }
            }
        }
        #endregion
        /// <summary>
        /// Builds two clones of the setting. The first empties group 1 so that it measures group 0
        /// only. The second takes group 1's channels as its group 0, empties group 1, and uses the
        /// dual interval and an ID 1000 above the first. Both steps index group 1, so the setting
        /// needs at least two groups.
        /// </summary>
        protected static void MakeDualTestSetting(TestSetting setting, out TestSetting subSetting01, out TestSetting subSetting02)
        {
            subSetting01 = setting.CloneTest();
            subSetting01.Groups[1].Channels = new System.Collections.ObjectModel.ObservableCollection<TestChannelSetting>();

            // A further clone is wrapped only so that DualInterval can be read from it.
            DualIntervalTestSetting dualSetting = new DualIntervalTestSetting(setting.CloneTest());

            subSetting02 = setting.CloneTest();
            subSetting02.ID = MakeDualTaskID(subSetting01.ID);
            subSetting02.Interval = dualSetting.DualInterval;
            subSetting02.Groups[0].Channels = subSetting02.Groups[1].Channels;
            subSetting02.Groups[1].Channels = new System.Collections.ObjectModel.ObservableCollection<TestChannelSetting>();
        }
        protected static long MakeDualTaskID(long id)
        {
            // For example, a main task ID of 42 gives a dual task ID of 1042.
            return id + 1000;
        }
        /// <summary>
        /// The main task measures group 0 only (group 1 goes to the dual task), so math tags are
        /// numbered after group 0's channels and the dual channels after them.
        /// </summary>
        protected override int GetMeasChNum()
        {
            return this.Setting.Groups[0].Channels.Count;
        }

        protected IDataProvider ConvertToDualDataProvider(IDataProvider data)
        {
            IDataProvider subData = null;
            if (data != null)
            {
                int startChNo = 0;
                MathConfig mathCfg = this.GetTestMathConfig();
                if (mathCfg != null && mathCfg.TagList.Count > 0)
                {
                    // Dual channels are numbered after group 0's channels and the math tags. For
                    // example, 4 channels and 2 tags make the dual channels start at 6.
                    startChNo = Setting.Groups[0].Channels.Count + mathCfg.TagList.Count;
                }
                else
                {
                    startChNo = Setting.Groups[0].Channels.Count;
                }

                List<TagInfo> tags = new List<TagInfo>();
                // Each tag is cloned before it is renumbered, so the source provider's tags keep
                // their numbers.
                data.Tags.ForEach(t =>
                {
                    TagInfo tag = t.Clone() as TagInfo;
                    tag.channelInfo.no = startChNo++;
                    tags.Add(tag);
                });
                // A new memory provider gets the renumbered tags and the source's origin number,
                // origin time and interval, and the source data is copied into it.
                subData = new MemDataProvider(tags, data.OriginNo, data.OriginTime, data.Interval, 10000, true, false);
                subData.AppendData(data);
            }
            return subData;
        }
    }
}
