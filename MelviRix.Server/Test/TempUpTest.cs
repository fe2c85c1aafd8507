/*
 * Runs a recoverable test that checks each data update against the configured stop condition and
 * records when the condition is met. Setting wraps the test setting in TempUpTestSetting and
 * derives the channels to check. OnStart builds the checker for the stop condition type.
 * OnDataUpdated asks the checker about the file data, stores the match time in the database and
 * posts an instant message, and it finishes the test unless the condition only notifies. A display
 * setting is loaded or built when the first session opens and saved when the last session closes.
 */
using System;
using System.Collections.Generic;
using MelviRix.Data.Engine;
using MelviRix.Log;
using MelviRix.Message;
using MelviRix.Server.Base;
using MelviRix.Test.Base;
using MelviRix.Test.Condition;
using MelviRix.Test.DBAccess;
using MelviRix.Test.Logic;

namespace MelviRix.Server.Test
{
    public class TempUpTest : RecoverableTest
    {
        TempUpTestSetting  setting;
    
        /// <summary>
        /// Flat tag indices of channels that are judge channels and not ambient; filled whenever a
        /// non-null Setting is assigned.
        /// </summary>
        List<short> noneAmbientChannels;

        ConditionCheckBase conditionChecker;
     
        public TempUpTest(DataEngine engine, string dataFolder, DeviceSetting[] devices = null, bool trialMode = false)
            : base(engine, dataFolder, devices, trialMode)
        {
            setting = null;
        }

        /// <summary>
        /// The getter returns null until a setting is assigned; assigning null keeps the current
        /// one.
        /// </summary>
        protected override TestSetting Setting
        {
            get
            {
                TestSetting ts = null;
                if (setting != null)
                { 
                    ts = setting.Setting;
                }

                return ts;
            }
            set
            {
                if (value != null)
                {
                    setting = new TempUpTestSetting(value);
                    noneAmbientChannels = GetNoneAmbientChannels();
                }
            }
        }

        public override ErrorCode Open(Session session, ConfigdataEntities context, long testID, out TestSetting testSetting)
        {
            ErrorCode result = base.Open(session, context, testID, out testSetting);

            using (new WriterLockWrapper(rwLock, GlobalSetting.LockTimeout))
            {
                if (result == ErrorCode.None && Setting != null)
                {
                    // Only the first session loads the display setting, building a default one
                    // when loading fails.
                    if (this.sessions.Count == 1)
                    {
                        if (!this.LoadDisplaySetting())
                        {
                            this.ConstructDisplaySetting();
                        }
                    }
                }
            }

            return result;
        }

        public override ErrorCode Close(Guid sessionID)
        {
            ErrorCode result = base.Close(sessionID);
            using (new WriterLockWrapper(rwLock, GlobalSetting.LockTimeout))
            {
                // Saved only once the last session has closed.
                if (this.sessions.Count == 0)
                {
                    this.SaveDisplaySetting();
                }
            }
            return result;
        }
        
        public override ErrorCode UpdateSetting(Session session, ConfigdataEntities context, TestSetting ts)
        {
            // The status and channel comparison are taken before base.UpdateSetting replaces the
            // setting, so they describe the old values. The display setting is rebuilt only for a
            // test still in the created state whose channels changed.
            bool isCreated = TestRunnerStatusHelper.IsTestCreated(this.setting.Setting.Status);
            bool isChannelChanged = DAQTestBase.IsTestSettingChannelChanged(this.setting.Setting, ts);

            ErrorCode result = base.UpdateSetting(session, context, ts);

            if (result == ErrorCode.None && isCreated && isChannelChanged)
            {
                this.ConstructDisplaySetting();
                this.SaveDisplaySetting();
            }

            return result;
        }

        /// <summary>
        /// startCheckNo is the sample after which checking starts, and Recover and Resume pass the
        /// last sample already in the file. Manual and any other unlisted type create no checker.
        /// </summary>
        public override void OnStart(long startCheckNo = -1)
        {
            if (this.setting != null)
            {
                this.setting.isConditionMeeted = false;
                switch (this.setting.StopCondition.Type)
                {
                    case ConditionType.TimeSpecified:
                        {
                            this.conditionChecker = new ConditionCheckTimeSpecified();
                            this.conditionChecker.Setup(noneAmbientChannels, this.setting.StopCondition, this.FileFullPath, startCheckNo);
                        }
                        break;
                    case ConditionType.TempUpWithTime:
                        {
                            this.conditionChecker = new ConditionCheckTempUpWithTime();
                            this.conditionChecker.Setup(noneAmbientChannels, this.setting.StopCondition, this.FileFullPath, startCheckNo);
                        }
                        break;
                    case ConditionType.TempUpWithoutTime:
                        {
                            this.conditionChecker = new ConditionCheckTempUpWithoutTime();
                            this.conditionChecker.Setup(noneAmbientChannels, this.setting.StopCondition, this.FileFullPath, startCheckNo);
                        }
                        break;
                    default:
                        break;
                }
                
            }

        
            // The data folder is created whatever the condition type.
            this.CreateDataFolder();
        }

        public override void OnDataUpdated()
        {
            // No checking is done for a canceled test or a manual stop condition.
            if (((this.setting.Setting.Status & TestRunStatus.MASK_BASEMODE) != TestRunStatus.CANCELED)
                && this.setting.StopCondition.Type != ConditionType.Manual)
            {
                DateTime timestamp;
                if (this.conditionChecker.MeetCondition(this.fileDataProvider, out timestamp))
                {
                    this.SetConditionMatched(timestamp);

                    MessageManager.Manager.AppendMessage(setting.Setting.ID, InstantMessageCode.IMTempUpMeetCondition, this.Name);
                    LogWriter.Instance.WriteToLog(EventLogEntryType.Information, string.Format("Test: {0}, Stop condition meeted", this.Name));

                    // A notify-only condition keeps the test running; the change notification is
                    // sent either way.
                    if (!this.setting.StopCondition.OnlyNotified)
                    {
                        this.Stop(null, TestRunStatus.FINISHED);
                    }
                    NotifyTBTestChanged();
                    
                }
            }

            // The base handler runs on every update, after any condition handling.
            base.OnDataUpdated();
        }

        private List<short> GetNoneAmbientChannels()
        {
            List<short> noneAmbientChannels = new List<short>();

            int groupNum = setting.Setting.Groups.Count;
            int tagCounter = 0;

            for (int gi = 0; gi < groupNum; gi++)
            {
                int chNum = setting.Setting.Groups[gi].Channels.Count;

                for (int ci = 0; ci < chNum; ci++)
                {
                    // Group-local channel indices are turned into flat tag indices. Example: if
                    // group 0 has 3 channels, channel 2 of group 1 becomes tag 5 and is kept when
                    // it is a judge channel and not ambient.
                    if (!setting.GroupAmbients[gi].TagIndexList.Contains((short)ci)
                        && setting.GroupJudgeChs[gi].TagIndexList.Contains((short)ci))
                    {
                        noneAmbientChannels.Add((short)(tagCounter + ci));
                    }
                }

                tagCounter += chNum;
            }

            return noneAmbientChannels;
        }

        private void SetConditionMatched(DateTime conditionMatchedTime)
        {  
            // Takes the test's writer lock before the database lock, the same order Recover and
            // Resume use.
            using (new WriterLockWrapper(rwLock, GlobalSetting.LockTimeout))
            {
                GlobalDBContext.Context.AcquireLock();
                try
                {
                    this.setting.isConditionMeeted = true;
                    SetStopConditionMatched(GlobalDBContext.Context.DBContext, conditionMatchedTime);
                }
                finally
                {
                    GlobalDBContext.Context.ReleaseLock();
                }
            }
        }

        /// <summary>
        /// Same temp path as RecoverableTest, built from this class's Setting.
        /// </summary>
        public override string FileFullPath
        {
            get
            {
                return DataFolder + "/temp/" + Setting.MakeTrendDataFileName();
            }
        }
    }
}
