/*
 * Decides, one data number at a time, whether a set of channels meets a configured condition.
 * Setup stores the channels, the ConditionSetting and a data file path. Each MeetCondition call
 * then walks the data numbers added since the last call, gathers earlier samples per channel from
 * memory or from the file, and hands them to CheckSampleData, which derived classes override. The
 * sample lists, the last checked number and both providers persist between calls, so Setup must
 * run before the first MeetCondition.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using MelviRix.Data.Core;
using MelviRix.Log;

namespace MelviRix.Test.Condition
{
    public abstract class ConditionCheckBase
    {
        /// <summary>
        /// Selects how the change and value-difference checks compare samples: Dot2Dot tests each
        /// adjacent pair, while Peak2Peak tests the spread of the whole window.
        /// </summary>
        protected enum CheckAlgorithmType
        {
            Dot2Dot,
            Peak2Peak
        }

        protected struct DataValue{
            public double Data;
            public ushort Status;
            public DateTime Time;
        }

        protected ConditionSetting spCondition;
        protected long lastDataNo;
        protected TimeSpan reqTs;
        /// <summary>
        /// One sample list per entry of listChannel, at the same index; after filling, each list is
        /// ordered oldest first.
        /// </summary>
        protected List<List<DataValue>> listChannelData;
        protected List<short> listChannel;
        protected IDataProvider memDataProvider;
        protected FileCacheDataProvider fileDataProvider;
        protected string dataFileFullPath;
        protected CheckAlgorithmType checkType;

        public ConditionCheckBase()
        {
            listChannelData = new List<List<DataValue>>();
            lastDataNo = -1;
            memDataProvider = null;
            fileDataProvider = null;
            dataFileFullPath = "";
            
            // Any value other than exactly "Peak2Peak", including a missing setting, selects
            // Dot2Dot.
            if (ConfigurationManager.AppSettings["CheckAlgorithm"] == "Peak2Peak") {
                checkType = CheckAlgorithmType.Peak2Peak;
            }
            else {
                checkType = CheckAlgorithmType.Dot2Dot;
            }
            LogWriter.Instance.WriteToLog(EventLogEntryType.Information, string.Format("ConditionCheckBase checkType:{0}", checkType));
        }

        /// <summary>
        /// The default startCheckNo of -1 makes the first check start at data number 0.
        /// </summary>
        public void Setup(List<short> listChannel, ConditionSetting spCondition, string fullPath, long startCheckNo = -1)
        {
            this.listChannel = listChannel;
            this.spCondition = spCondition;
            this.reqTs = spCondition.RunTime;
            this.listChannelData.Clear();
            for (int i = 0; i < listChannel.Count; i++) {
                listChannelData.Add(new List<DataValue>());
            }
            this.lastDataNo = startCheckNo;
            this.dataFileFullPath = fullPath;
        }

        public virtual bool MeetCondition(IDataProvider provider, out DateTime meetTime)
        {
            // The first provider passed in is kept, and samples are read through it on later calls
            // even if a different provider is given.
            if (memDataProvider == null) {
                memDataProvider = provider;
            }

            // The file reader is built lazily and rebuilt while it is missing or reports no data;
            // if the file cannot be set up it stays null and the loop below checks nothing.
            if (fileDataProvider == null || fileDataProvider.DataNum <= 0) {
                fileDataProvider = MakeFileDataProvider(memDataProvider);
            }

            bool result = false;
            meetTime = DateTime.MinValue;
            // The loop stops at the first data number whose samples satisfy CheckSampleData, so
            // meetTime then holds that number's time.
            for (long dataNo = lastDataNo + 1; dataNo < provider.NextNo && !result && fileDataProvider != null; dataNo++) {
                this.ResetSampleData();
                provider.GetTime(dataNo, out meetTime);
                for (var i = 0; i < spCondition.SampleDataNum; i++) {
                    // Samples step backwards from dataNo. Example: dataNo 100, a step of 15 and
                    // SampleDataNum 3 read 100, 85 and 70; a negative number ends the window early
                    // with fewer samples.
                    long no = dataNo - i * GetSampleDataNumInterval();
                    if (no < 0) {
                        break;
                    }
                    DateTime time;
                    List<double> values;
                    List<ushort> tags;
                    // A failed read adds no placeholder, so the lists can be shorter than
                    // SampleDataNum.
                    if (GetData(no, out time, out values, out tags)) {
                        for (int ch = 0; ch < listChannel.Count && ch < values.Count && ch < tags.Count; ch++) {
                            InsertSampleData(listChannelData[ch], values[ch], tags[ch], time);
                        }
                    }
                }
                result = CheckSampleData(dataNo, meetTime);
            }
            // Every known data number counts as checked even when a match ended the loop early, so
            // the next call starts after the newest one.
            lastDataNo = provider.NextNo - 1;
            return result;
        }

        /// <summary>
        /// Every channel must pass every enabled check, and the loop stops at the first failing
        /// channel; with all three flags off the result is true.
        /// </summary>
        protected virtual bool IsConditionMatched()
        {
            bool matched = true;
            for(int ch = 0; ch < listChannel.Count && matched; ch++)
            {
                if (matched){
                    if (spCondition.WithoutTempUp) {
                        matched = IsTempNotUp(listChannelData[ch]);
                    }
                    else {
                        matched = true;
                    }
                }
                if (matched){
                    if (spCondition.WithoutObviousChange) {
                        matched = IsChangeNotObvious(listChannelData[ch]);
                    }
                    else {
                        matched = true;
                    }
                }
                if (matched){
                    if (spCondition.HasValueDiff) {
                        matched = IsValueDiffInLimit(listChannelData[ch]);
                    }
                    else {
                        matched = true;
                    }
                }
            }
            return matched;
        }

        protected virtual bool CheckSampleData(long no, DateTime time)
        {
            DumpSampleData();
            return true;
        }

        /// <summary>
        /// Data numbers between samples. Example: SampleDataInterval 900 with an Interval of 60
        /// gives 15; the cast truncates, and a result of 0 makes every sample read the same number.
        /// </summary>
        protected virtual int GetSampleDataNumInterval()
        {
            return (int)(spCondition.SampleDataInterval / memDataProvider.Interval);
        }

        /// <summary>
        /// Uses the first channel's count for all channels; returns 0 when there are no channels.
        /// </summary>
        protected int GetSampleDataNum()
        {
            var num = 0;
            if (listChannelData.Count > 0) {
                num = listChannelData[0].Count;
            }
            return num;
        }

        /// <summary>
        /// The file is opened under a mutex keyed by the file name; null is returned when Setup
        /// fails, for example when the file does not exist.
        /// </summary>
        protected FileCacheDataProvider MakeFileDataProvider(IDataProvider provider)
        {
            var fileProvider = new FileCacheDataProvider();
            var result = false;
            FileMutexExecutor.MutexExec(Path.GetFileName(dataFileFullPath), () => result = fileProvider.Setup(dataFileFullPath));
            if (!result) {
                return null;
            }
            return fileProvider;
        }

        protected bool GetData(long dataNo, out DateTime time, out List<double> valueList, out List<ushort> statusList)
        {
            // The time is derived from the provider's origin, so it is set even when the read
            // fails.
            time = memDataProvider.OriginTime.AddSeconds(memDataProvider.Interval * (dataNo - memDataProvider.OriginNo));
            bool result = false;
            byte[] buffer = null;

            // Numbers still held in memory are read from it; others go to the file cache under the
            // same named mutex.
            if (dataNo >= memDataProvider.OriginNo && dataNo < memDataProvider.NextNo) {
                buffer = memDataProvider.GetScanData(dataNo);
                result = (buffer != null);
            }
            else {
                FileMutexExecutor.MutexExec(Path.GetFileName(dataFileFullPath), () => result = (fileDataProvider.ReadData(dataNo, out buffer) && buffer != null));
            }

            if (result) {
                FileCacheDataProvider.GetDataFromBuffer(memDataProvider, listChannel, buffer, out valueList, out statusList);
            }
            else {
                valueList = new List<double>();
                statusList = new List<ushort>();
            }
            return result;
        }

        protected void InsertSampleData(List<DataValue> list, double value, ushort status, DateTime time)
        {
            DataValue dv = new DataValue(){
                Data = value,
                Status = status,
                Time = time
            };
            // Inserting at the front reverses the newest-first read order, so each list ends up
            // oldest first.
            list.Insert(0, dv);
        }

        protected void ResetSampleData()
        {
            foreach(var list in listChannelData) {
                list.Clear();
            }
        }

        protected void DumpSampleData()
        {
        }

        /// <summary>
        /// Passes only if no sample rises over time: each later value must be at most the earlier
        /// one, and both must have a zero high status byte. NaN fails because the comparison is
        /// negated, and lists of 0 or 1 sample pass.
        /// </summary>
        private bool IsTempNotUp(List<DataValue> list)
        {
            for (int i = 0; i < list.Count - 1; i++) {
                if ((((byte)(list[i + 1].Status >> 8)) != 0) ||
                    (((byte)(list[i].Status >> 8)) != 0) ||
                    !(list[i + 1].Data <= list[i].Data)) {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Dot2Dot requires every adjacent pair to differ by less than 1; Peak2Peak requires the
        /// maximum minus the minimum to be below 1.
        /// </summary>
        private bool IsChangeNotObvious(List<DataValue> list)
        {
            if (checkType == CheckAlgorithmType.Dot2Dot) {
                for (int i = 0; i < list.Count - 1; i++) {
                    if ((((byte)(list[i + 1].Status >> 8)) != 0) ||
                        (((byte)(list[i].Status >> 8)) != 0) ||
                        !(Math.Abs(list[i + 1].Data - list[i].Data) < 1)) {
                        return false;
                    }
                }
                return true;
            }
            else {
                return CalcPeakToPeak(list) < 1;
            }
        }

        private bool IsValueDiffInLimit(List<DataValue> list)
        {
            if (checkType == CheckAlgorithmType.Dot2Dot) {
                for (int i = 0; i < list.Count - 1; i++) {
                    if ((((byte)(list[i + 1].Status >> 8)) != 0) ||
                        (((byte)(list[i].Status >> 8)) != 0) ||
                        !(Math.Abs(list[i + 1].Data - list[i].Data) < spCondition.ValueLimit)) {
                        return false;
                    }
                }
                return true;
            }
            else {
                return CalcPeakToPeak(list) < spCondition.ValueLimit;
            }
        }

        /// <summary>
        /// Returns double.MaxValue when any sample has a nonzero high status byte, so the callers'
        /// comparisons fail. An empty list keeps the start values and yields infinity, which also
        /// fails. Example: 20.1, 20.6 and 20.3 give 0.5.
        /// </summary>
        private double CalcPeakToPeak(List<DataValue> list)
        {
            double max = double.MinValue, min = double.MaxValue;
            int count = 0;

            foreach (var val in list) {
                if ((((byte)(val.Status >> 8)) == 0)) {
                    if (val.Data > max) {
                        max = val.Data;
                    }
                    if (val.Data < min) {
                        min = val.Data;
                    }
                    count++;
                }
            }

            double result = double.MaxValue;
            if (count == list.Count) {
                result = Math.Abs(max - min);
            }

            return result;
        }
    }
}
