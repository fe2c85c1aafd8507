/*
 * Extends DAQTestBase so that a running or paused test can be reattached to its existing trend
 * file and keep writing to it. Recover or Resume starts a new engine task, reopens the file
 * through RecoverData and sets isRecoverTest. UpdateData then waits for the engine's data provider
 * and derives recoveredDataNo, the offset between engine sample numbers and file sample numbers.
 * From then on, every number passing through GetDataRange, GetData, GetRawData and AppendFileData
 * is shifted by that offset. While recoveredDataNo is zero or less the test counts as recovering,
 * and data queries report empty ranges. Start, Recover and Resume each call Initialize first, so a
 * plain start passes straight through to the base class.
 */
using System;
using System.Collections.Generic;
using MelviRix.Data.Core;
using MelviRix.Data.Engine;
using MelviRix.Data.Provider;
using MelviRix.Test.Base;
using MelviRix.Test.DBAccess;
using MelviRix.Message;
using MelviRix.Log;
using MelviRix.Server.Base;
using System.IO;


namespace MelviRix.Server.Test
{
    public class RecoverableTest : DAQTestBase
    {
        /// <summary>
        /// Added to engine sample numbers to get file sample numbers; zero or less means the offset
        /// is not yet known. Read through GetRecoveredDataNo under rwLock.
        /// </summary>
        protected long recoveredDataNo;
        /// <summary>
        /// True only after Recover or Resume has reopened the file; while false, every override
        /// defers to DAQTestBase.
        /// </summary>
        protected bool isRecoverTest;

        /// <summary>
        /// Reported as the end number by GetRawData while recovering: the last number in the
        /// reopened file, -1 before.
        /// </summary>
        protected long fileEndDataNo = -1;
        
        public RecoverableTest(DataEngine engine, string dataFolder, DeviceSetting[] devices = null, bool trialMode = false)
            : base(engine, dataFolder, devices, trialMode)
        { }

        /// <summary>
        /// The trend file under temp, named as ProTESTFileRecovery pairs it with its marks after a
        /// crash.
        /// </summary>
        public override string FileFullPath
        {
            get { return DataFolder + "/temp/" + Setting.MakeTrendDataFileName(); }
        }

        public override ErrorCode Start(ConfigdataEntities context)
        {
            // Clearing recovery state first makes a normal start use the base numbering unchanged.
            Initialize();
            return base.Start(context);
        }

        /// <summary>
        /// Acts only when a Setting exists and the stored status counts as running; otherwise it
        /// returns ErrorCode.None having done nothing.
        /// </summary>
        public virtual ErrorCode Recover(ConfigdataEntities context)
        {
            Initialize();
            ErrorCode result = ErrorCode.None;
            using (new WriterLockWrapper(rwLock, GlobalSetting.LockTimeout))
            {
                if (Setting != null && TestRunnerStatusHelper.IsTestRunning(this.Status))
                {
                    bool startResult = false;

                    LogWriter.Instance.WriteToLog(EventLogEntryType.Information,
                    string.Format("Recover to test[{0}].", Setting.Name));

                    long createdNo = CreateDAQTask();
                    // -1 from CreateDAQTask is treated as the running-test limit being reached.
                    // The test is then marked canceled under the global database lock, through the
                    // shared database context rather than the one passed in.
                    if (createdNo == -1) 
                    {
                        result = ErrorCode.RunningTestCountToMax;
                        GlobalDBContext.Context.AcquireLock();
                        try
                        { 
                            SetTestStatus(GlobalDBContext.Context.DBContext, TestRunStatus.CANCELED);
                        }
                        finally
                        {
                            GlobalDBContext.Context.ReleaseLock();
                        }
                        LogWriter.Instance.WriteToLog(EventLogEntryType.Information, "Failed to recover test because reach max test number. Set test to abnormal.");
                    }
                    else
                    {
                        // A task number other than this test's ID leaves startResult false, which
                        // yields CannotStartRecord, and the task is deleted below.
                        if (createdNo == ID)
                        {
                            this.taskID = createdNo;
                            startResult = engine.Start(ID);
                        }

                        result = startResult ? ErrorCode.None : ErrorCode.CannotStartRecord;
                    }

                    
                    if (result == ErrorCode.None)
                    {
                        CheckMathConfigValid();
                        CreateChannelAlarmStatusList();

                        IsAlarmSetted = Setting.IsAlarmSetted();
                        // Besides opening the file, RecoverData sets fileEndDataNo; null means the
                        // file could not be opened, and the just-started engine task is removed.
                        fileDataProvider = RecoverData();
                        if (fileDataProvider != null)
                        {
                            isRecoverTest = true;
                            // Zero puts the test into recovering mode until UpdateData works out
                            // the real offset from the engine's data.
                            recoveredDataNo = 0;

                            scanThread.Start();

                            // Condition checking resumes after the last sample already in the file.
                            OnStart(fileDataProvider.NextNo - 1);
                        }
                        else
                        {
                            DeleteDAQTask();
                            result = ErrorCode.OpenDataFileFailed;
                        }
                    }
                    else
                    {
                        DeleteDAQTask();
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Stops with both FINISHED and PAUSING set; Resume later accepts the test only when its
        /// status counts as pausing.
        /// </summary>
        public virtual ErrorCode Pause(ConfigdataEntities context)
        {
            return this.Stop(context, TestRunStatus.FINISHED | TestRunStatus.PAUSING);
        }

        /// <summary>
        /// Same sequence as Recover, except that it requires a pausing status, changes status
        /// through the caller's context, and marks the test RUNNING before the file is reopened.
        /// </summary>
        public virtual ErrorCode Resume(ConfigdataEntities context)
        {
            Initialize();
            ErrorCode result = ErrorCode.None;
            using (new WriterLockWrapper(rwLock, GlobalSetting.LockTimeout))
            {
                if (Setting != null && TestRunnerStatusHelper.IsTestPausing(this.Status))
                {
                    bool startResult = false;


                    LogWriter.Instance.WriteToLog(EventLogEntryType.Information,
                    string.Format("Resume to test[{0}].", Setting.Name));

                    long createdNo = CreateDAQTask();
                    if (createdNo == -1)
                    {
                        result = ErrorCode.RunningTestCountToMax;
                        GlobalDBContext.Context.AcquireLock();
                        try
                        { 
                            this.SetTestStatus(context, TestRunStatus.CANCELED);
                        }
                        finally
                        {
                            GlobalDBContext.Context.ReleaseLock();
                        }
                        LogWriter.Instance.WriteToLog(EventLogEntryType.Information, "Failed to resume test because reach max test number. Set test to abnormal.");
                    }
                    else
                    {
                        if (createdNo == ID)
                        {
                            this.taskID = createdNo;
                            startResult = engine.Start(ID);
                        }

                        result = startResult ? ErrorCode.None : ErrorCode.CannotStartRecord;
                    }

                    if (result == ErrorCode.None)
                    {
                        CheckMathConfigValid();
                        this.SetTestStatus(context, global::MelviRix.Test.Base.TestRunStatus.RUNNING);
                        CreateChannelAlarmStatusList();

                        IsAlarmSetted = Setting.IsAlarmSetted();
                        fileDataProvider = RecoverData();
                        if (fileDataProvider != null)
                        {
                            isRecoverTest = true;
                            recoveredDataNo = 0;

                            scanThread.Start();

                            OnStart(fileDataProvider.NextNo - 1);
                        }
                        else
                        {
                            DeleteDAQTask();
                            result = ErrorCode.OpenDataFileFailed;
                        }
                    }
                    else
                    {
                        DeleteDAQTask();
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// In recovery mode this replaces the base update. It first establishes the offset, then
        /// reads raw engine data and marks and stores them in the reopened file under file
        /// numbering. Nothing happens unless the base status mode is RUNNING.
        /// </summary>
        protected override void UpdateData(long counter)
        {
            if (!isRecoverTest)
            {
                base.UpdateData(counter);
                return;
            } 
            else
            {
                if ((Status & TestRunStatus.MASK_BASEMODE) == TestRunStatus.RUNNING)
                {
                    bool finishResult = true;
                    using (new WriterLockWrapper(rwLock, GlobalSetting.LockTimeout))
                    {
                        if(this.IsRecovering())
                        {
                            long sourceNo = -1;
                            long nextNo = -1;
                            // Until the engine has a provider for this task, fullData is null and
                            // the test stays in recovering mode for another pass.
                            IDataProvider fullData = engine.GetDataProvider(ID, ref sourceNo, ref nextNo);
                            if(fullData != null)
                            {
                                this.SetupMathEngine(fullData);
                                TimeSpan ts = fullData.OriginTime - fileDataProvider.OriginTime;
                                // Counts how many file intervals lie between the file's origin and
                                // the engine's origin. Example: file OriginNo 0 with a 1 s
                                // interval and an engine origin 3600 s later give 3600, so engine
                                // sample 0 is written as file sample 3600. A result of 0 or less
                                // keeps IsRecovering true, so this branch runs again on the next
                                // pass.
                                recoveredDataNo = fileDataProvider.OriginNo + (long)(ts.TotalSeconds / fileDataProvider.Interval);

                                int newMaxDataNum = DataProviderHelper.CalcMaxDataNum(Setting.Interval, 10);
                                ((FileDataProvider)this.fileDataProvider).ExtendProvider(recoveredDataNo, newMaxDataNum);

                                // Raw reads resume at the engine provider's source number rather
                                // than from zero.
                                readDataNo = sourceNo;

                                OnRecovered(fullData);
                            }
                        }
                        else
                        {
                            long readNo = this.readDataNo;
                            long nextNo = -1;
                            byte[] buffer = null;
                            engine.GetRawData(ID, ref readNo, ref nextNo, ref buffer);
                            // readDataNo moves past the last number returned, so each pass reads
                            // only new samples; readMarkIndex below does the same for marks.
                            this.readDataNo = nextNo + 1;

                            if (IsAlarmSetted)
                            {
                                this.alarmHold = engine.GetAlarmHold(ID);
                            }

                            

                            int nextIndex = this.readMarkIndex;
                            int lastIndex = -1;

                            List<DataMark> marks = engine.GetMarks(ID, ref nextIndex, ref lastIndex);
                            this.readMarkIndex = lastIndex + 1;

                                                    

                            if (buffer != null)
                            {
                                // With a math engine set up, the measured buffer is fed in, math
                                // is executed, and the buffer is replaced by scan data rebuilt
                                // from fullDataProvider, which also updates readNo and nextNo.
                                if ((fullDataProvider != null) && (measDataProvider != null) && (mathEngine != null))
                                {
                                    measDataProvider.AppendData(readNo, buffer);
                                    mathEngine.Execute();

                                    buffer = DataProviderHelper.MakeScanData(this.fullDataProvider, ref readNo, ref nextNo, int.MaxValue);
                                }

                                // Numbers are still in engine numbering here; the AppendFileData
                                // override shifts them by the offset.
                                this.AppendFileData(readNo, nextNo, buffer);


                                this.OnDataUpdated();
                            }



                            if (fileDataProvider != null && marks != null && marks.Count > 0)
                            {
                                foreach (DataMark m in marks)
                                {
                                    this.fileDataProvider.AppendMark(m);
                                }
                            }

                            if (fileDataProvider != null)
                            {
                                // File writes happen only on every fileWrittenCounterStep-th
                                // counter and only when something new was added. A failed write,
                                // or reaching maxDataNum, cancels the test after the writer lock
                                // is released.
                                if ((counter % this.fileWrittenCounterStep == 0) && finishResult)
                                {
                                    var dp = this.fileDataProvider as FileDataProvider;
                                    if (dp.NewDataOrMarkAdded)
                                    {
                                        finishResult = WriteDataFile();
                                    }

                                    if (dp.NextNo >= maxDataNum)
                                    {
                                        LogWriter.Instance.WriteToLog(EventLogEntryType.Warning, string.Format("Test[{0}] stop automatically because dataProvider reached max data num {1} in RecoverableTest", Setting.Name, dp.NextNo));
                                        finishResult = false;
                                    }
                                }
                            }
                        }
                    }

                    if (!finishResult)
                    {
                        this.Stop(null, TestRunStatus.CANCELED);
                        NotifyTBTestChanged();
                    }
                }
            }
        }

        public override void GetDataRange(out long startNo, out long endNo)
        {
            if (!this.isRecoverTest)
            {
                base.GetDataRange(out startNo, out endNo);
                return;
            }
            // Outside recovery the base range is moved into file numbering; during recovery -1 to
            // -1 is reported.
            if (!this.IsRecovering())
            {
                base.GetDataRange(out startNo, out endNo);
                long offset = this.GetRecoveredDataNo();
                if (offset > 0)
                {
                    startNo = startNo + offset;
                    endNo = endNo + offset;
                }
                return;
            }
            startNo = -1;
            endNo = -1;
        }
        public override void GetData(ref long startNo, ref long endNo, out IDataProvider data)
        {
            if (!isRecoverTest)
            {
                base.GetData(ref startNo, ref endNo, out data);
                return;
            }
            IDataProvider temp = null;

            // Caller numbers are in file numbering; the base reads in engine numbering. An endNo
            // of -1 is passed through unchanged.
            long offset = this.IsRecovering() ? 0 : this.GetRecoveredDataNo();
            startNo = startNo - offset;
            if (endNo != -1)
            {
                endNo = endNo - offset;
            }
            base.GetData(ref startNo, ref endNo, out temp);

            // A copy is built because the base provider holds engine numbers; each sample is
            // re-added at i + delta. Example: with delta 3600, engine sample 5 is returned as
            // 3605.
            if (temp != null)
            {
                if (this.IsRecovering() == false) //can read file
                {
                    long delta = this.GetRecoveredDataNo();

                    data = new MemDataProvider(temp.Tags, temp.OriginNo + delta, temp.OriginTime, temp.Interval, 100,true);
                    for (long i = temp.OriginNo; i < temp.NextNo; i++)
                    {
                        byte[] buf = temp.GetScanData(i);
                        data.AppendData(i + delta, buf);
                    }

                    startNo = startNo + delta;
                    endNo = endNo + delta;

                    return;
                }
                else // recovering, stoped to write
                {
                    data = null;
                    startNo = -1;
                    endNo = -1;
                    return;
                }
            }
            else
            {
                // When the base returns nothing, the reply comes from the reopened file: the last
                // samples, endNo - 100 through endNo. Example: NextNo 500 gives 399 to 499; if
                // OriginNo is 450 the range becomes 450 to 499.
                using(new ReaderLockWrapper(this.rwLock, GlobalSetting.LockTimeout))
                {
                    if (this.fileDataProvider != null)
                    {
                        if (this.fileDataProvider.DataNum > 0)
                        {
                            endNo = this.fileDataProvider.NextNo - 1;
                            startNo = endNo - 100;
                            if (startNo < this.fileDataProvider.OriginNo)
                            {
                                startNo = this.fileDataProvider.OriginNo;
                            }
                            fileDataProvider.GetData(startNo, endNo, out data);

                        }
                        else
                        {
                            // An empty file yields an empty provider and a range whose end is one
                            // below its start, so a caller walking start to end reads nothing.
                            endNo = this.fileDataProvider.OriginNo - 1;
                            startNo = this.fileDataProvider.OriginNo;
                            data = new MemDataProvider(this.fileDataProvider.Tags, this.fileDataProvider.OriginNo, this.fileDataProvider.OriginTime, this.fileDataProvider.Interval, 10000, true);
                        }
                    }
                    else
                    {
                        data = null;
                    }
                }
                return;
            }
        }

        public override void GetRawData(ref long startNo, ref long endNo, out byte[] dataBuf)
        {
            if (!this.isRecoverTest)
            {
                base.GetRawData(ref startNo, ref endNo, out dataBuf);
                return;
            }
            // Outside recovery the caller's file numbers are moved to engine numbers for the base
            // read and back afterwards; an endNo of -1 is left for the base to resolve.
            if (!this.IsRecovering())
            {
                long offset = this.GetRecoveredDataNo();
                if (offset > 0)
                {

                    startNo = startNo - offset;
                    if (endNo != -1)
                    {
                        endNo = endNo - offset;
                    }
                }

                base.GetRawData(ref startNo, ref endNo, out dataBuf);

                if (offset > 0)
                {
                    startNo = startNo + offset;
                    endNo = endNo + offset;
                }
                return;
            }
            // A start of -1 and a null buffer signal that no raw data is available yet.
            startNo = -1;
            endNo = this.fileEndDataNo;
            dataBuf = null;
        }



        protected override void AppendFileData(long startNo, long endNo, byte[] buffer)
        {
            // Callers pass engine numbers; a positive offset moves them into file numbering before
            // the base writes. Example: offset 3600 turns 10..12 into 3610..3612.
            long offset = this.GetRecoveredDataNo();
            if (offset > 0)
            {

                startNo += offset;
                endNo += offset;
            }
            base.AppendFileData(startNo, endNo, buffer);
        }

        protected IDataProvider RecoverData()
        {
            FileDataProvider fileData = new FileDataProvider();
            // The file is first looked for at the test's regular data path. If present, it is
            // moved into FileFullPath, replacing any file already there; if not, the file already
            // under temp is reopened. A failed move is only logged, and the open below still
            // targets FileFullPath.
            string filePath = this.DataFolder + Setting.MakeRelativeFilePath() + Setting.MakeTrendDataFileName();
            string recoverFilePath = filePath;

            //rename the file form trenddata.dat to test_xxx.dat as same as another test
            try
            {
                if (File.Exists(filePath))
                {
                    FileInfo fileInfo = new FileInfo(filePath);
                    if (File.Exists(this.FileFullPath))
                    {
                        File.Delete(this.FileFullPath);
                    }
                    fileInfo.MoveTo(this.FileFullPath);
                }
                else
                {
                    recoverFilePath = this.FileFullPath;
                }
            }
            catch(Exception e)
            {
                LogWriter.Instance.WriteToLog(EventLogEntryType.Information, "Failed to move data file to FileFullPath:" + e.Message);
            }

            int newMaxDataNum = DataProviderHelper.CalcMaxDataNum(Setting.Interval, 10);
            bool isOpen = fileData.OpenContinueWriter(this.FileFullPath, newMaxDataNum);
            // The last sample number in the reopened file, for example 1199 when NextNo is 1200,
            // or -1 when the open fails.
            fileEndDataNo = isOpen ? fileData.NextNo - 1 : -1;

            if (!isOpen)
            {
                fileData = null;
            }

            LogWriter.Instance.WriteToLog(EventLogEntryType.Information, string.Format("RecoverableTest.RecoverData(), recoverFilePath:{0}, result:{1}", recoverFilePath, isOpen));

            return fileData;
        }

        /// <summary>
        /// Hook run once the offset is known, given the engine's full provider; it does nothing
        /// here.
        /// </summary>
        protected virtual void OnRecovered(IDataProvider data)
        { }

        protected long GetRecoveredDataNo()
        {
            long result = 0;
            using (new ReaderLockWrapper(rwLock, GlobalSetting.LockTimeout))
            {
                result = this.recoveredDataNo;
            }
            return result;
        }

        /// <summary>
        /// True while no positive offset has been established, which includes a test that never
        /// entered recovery.
        /// </summary>
        protected bool IsRecovering()
        {
            return (GetRecoveredDataNo() <= 0);
        }


        /// <summary>
        /// Called before Start, Recover and Resume so that an offset or file end from an earlier
        /// run cannot affect the new one.
        /// </summary>
        protected void Initialize()
        {
            recoveredDataNo = 0;
            fileEndDataNo = -1;

            isRecoverTest = false;
        }
    }
}
