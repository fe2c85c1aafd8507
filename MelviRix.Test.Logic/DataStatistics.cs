/*
 * Builds temperature statistics for every group and channel of a temperature-rise test over a
 * cursor range of recorded data. The constructor uses CreateStatisticInfo to build the result
 * skeleton (names, channel kinds, ambient flags) from the setting, then normalises the cursor
 * range through CheckCursor. GenerateStatisticResult fills the skeleton by reading the data
 * provider: the minimum and maximum and their times, the values at both cursors, the ambient
 * readings, and up to three steady-state points. Channels are numbered within each group in the
 * setting but are flat across groups in the provider, so each group's index is offset by the
 * channel count of the groups before it. The steady-state points are placed back from the
 * condition-matched time held as text in the setting.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using MelviRix.Data.Core;
using MelviRix.Test.Base;
using MelviRix.Test.Condition;


namespace MelviRix.Test.Logic
{
    /// <summary>
    /// 統計処理を行う。
    /// </summary>
    public class DataStatistics
    {
        //测试条件
        private TempUpTestSetting setting;

        // データプロバイダ
        private IDataProvider provider;

        // 温度上昇統計情報
        private StatisticResult statisticResult;

        //カーソルA
        private long cursorA;
        //カーソルB
        private long cursorB;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="testSetting">試験条件設定（保存情報の関連付けのため）</param>
        /// <param name="provider">データプロバイダ</param>
        /// <param name="cursorA">開始位置</param>
        /// <param name="cursorB">終了位置</param>
        public DataStatistics(TempUpTestSetting testSetting, IDataProvider provider, long cursorA = -1, long cursorB = -1)
        {
            // The setting is kept because GenerateStatisticResult indexes Groups and Channels with
            // the same i and j as the skeleton built from it.
            setting = testSetting;

            // CreateStatisticInfo also assigns the statisticResult field itself; the assignment
            // here stores the same value again.
            statisticResult = CreateStatisticInfo(testSetting);

            this.provider = provider;

            // 存在範囲をチェックし、範囲を越えているときはすべてのデータを対象とする
            CheckCursor(provider, ref cursorA, ref cursorB);
            // These are the normalised cursors: with the defaults of -1, they span the provider's
            // whole range.
            this.cursorA = cursorA;
            this.cursorB = cursorB;
        }

        /// <summary>
        /// カーソル内統計情報を生成する
        /// 事前に第3、第4カーソルを設定してからコールすること
        /// </summary>
        /// <returns></returns>
        public StatisticResult GenerateStatisticResult()
        {
            //グループ数
            int testGroupNum = statisticResult.statisticGroups.Length;
            //CH数初期値
            int totalByGroupBefore = 0;
            // totalByGroupBefore turns a group-local channel index into the provider's flat index.
            // With groups of 4 and 3 channels, channel 1 of the second group is read as provider
            // channel 5.
            for (int i = 0; i < testGroupNum; i++)
            {
                //周囲温度CH
                int[] ambIndex = statisticResult.statisticGroups[i].ambientTemperChIndexs;
                //グループは実験CH
                int chsNum = statisticResult.statisticGroups[i].statisticChannels.Length;
                for (int j = 0; j < chsNum; j++)
                {
                    //記録データ統計情報
                    statisticResult.statisticGroups[i].statisticChannels[j].startAmbientTempers = new double[ambIndex.Length];
                    // The ambient arrays are sized to the group's ambient channel count. Ambient
                    // channels keep them zero-filled, because only non-ambient channels are filled
                    // further down.
                    statisticResult.statisticGroups[i].statisticChannels[j].endAmbientTempers = new double[ambIndex.Length];
                    statisticResult.statisticGroups[i].statisticChannels[j].AmbientTempersOnMaxTemper = new double[ambIndex.Length];
                    // chIndex was set to j in CreateStatisticInfo, so chNo equals j plus the
                    // channels of all earlier groups.
                    int chNo = statisticResult.statisticGroups[i].statisticChannels[j].chIndex + totalByGroupBefore;

                    // 統計結果
                    double maxTemper = 0;
                    // These initial values are overwritten by the out parameters of
                    // GetChannelMinMaxData.
                    long maxTemperIndex = -1;
                    double minTemper = 0;
                    long minTemperIndex = -1;

                    // 実験CH最大温度を抽出
                    GetChannelMinMaxData(provider, chNo, this.cursorA, this.cursorB, out minTemperIndex, out minTemper, out maxTemperIndex, out maxTemper);

                    // These writes go straight into the array elements, so the struct fields
                    // change in place; copying a channel into a local first would lose the change.
                    statisticResult.statisticGroups[i].statisticChannels[j].minTemper = minTemper;
                    statisticResult.statisticGroups[i].statisticChannels[j].maxTemper = maxTemper;
                    // The provider's decimal places are stored so that StatisticChannel rounds its
                    // derived rises and peak-to-peak values to the same precision.
                    statisticResult.statisticGroups[i].statisticChannels[j].deciPos = provider.Tags[chNo].channelInfo.decimalPoint;

                    // The times of the extreme readings come from their indexes, not from the
                    // values.
                    provider.GetTime(maxTemperIndex, out statisticResult.statisticGroups[i].statisticChannels[j].maxTemperTime);
                    provider.GetTime(minTemperIndex, out statisticResult.statisticGroups[i].statisticChannels[j].minTemperTime);

                    // Start and end values are the single readings at the two cursor ends;
                    // GetFileData turns a reading with an error status into NaN.
                    statisticResult.statisticGroups[i].statisticChannels[j].startTemper = GetFileData(chNo, this.cursorA);
                    statisticResult.statisticGroups[i].statisticChannels[j].endTemper = GetFileData(chNo, this.cursorB);

                    // The upper limit comes from the terminal's channel when a terminal is set,
                    // otherwise from the device channel. This is the same branch
                    // CreateStatisticInfo uses to set kind.
                    if (setting.Setting.Groups[i].Channels[j].Terminal != null)
                        statisticResult.statisticGroups[i].statisticChannels[j].UplimitTemper =
                            setting.Setting.Groups[i].Channels[j].Terminal.Channel.Channel.max;
                    else
                        statisticResult.statisticGroups[i].statisticChannels[j].UplimitTemper =
                            setting.Setting.Groups[i].Channels[j].Channel.Channel.max;

                    // Both base temperature values are copied to every channel; StatisticChannel
                    // uses them only when useBaseTemper is true.
                    statisticResult.statisticGroups[i].statisticChannels[j].useBaseTemper = setting.UseBaseTemperature;
                    statisticResult.statisticGroups[i].statisticChannels[j].baseTemper = setting.BaseTemperature;

                    // Steady-state points depend only on chNo and on the setting, so every channel
                    // of one test gets points at the same times.
                    statisticResult.statisticGroups[i].statisticChannels[j].SteadyStateTempers =
                        GenerateSteadyStateTemper(chNo, this.setting, this.provider,
                        out statisticResult.statisticGroups[i].statisticChannels[j].SteadyStateHours,
                        out statisticResult.statisticGroups[i].statisticChannels[j].SteadyStateTimes);

                    // 周囲温度CH処理
                    if (ambIndex.Contains(j))
                    {
                        statisticResult.statisticGroups[i].statisticChannels[j].isAmbientCh = true;
                    }
                    else
                    {
                        // An ambient channel is not compared against the other ambient channels;
                        // its ambient arrays stay all zeros.
                        statisticResult.statisticGroups[i].statisticChannels[j].isAmbientCh = false;

                        // Each ambient channel of the same group is read at cursor A, at cursor B
                        // and at this channel's maximum index. The group-local ambient index needs
                        // the same offset as chNo.
                        for (int k = 0; k < ambIndex.Length; k++)
                        {
                            // 開始させる直前の周囲温度を格納
                            statisticResult.statisticGroups[i].statisticChannels[j].startAmbientTempers[k] = GetFileData(ambIndex[k] + totalByGroupBefore, this.cursorA);
                            // 終了直前の周囲温度を格納
                            statisticResult.statisticGroups[i].statisticChannels[j].endAmbientTempers[k] = GetFileData(ambIndex[k] + totalByGroupBefore, this.cursorB);
                            // 実験CH温度最大時の周囲温度
                            statisticResult.statisticGroups[i].statisticChannels[j].AmbientTempersOnMaxTemper[k] = GetFileData(ambIndex[k] + totalByGroupBefore, maxTemperIndex);

                        }
                    }
                }
                // The offset grows only after all channels of the group are done, so it always
                // counts whole earlier groups.
                totalByGroupBefore += chsNum;
            }
            // The returned struct shares its statisticGroups array with the field, so a later call
            // writes new values into the arrays an earlier result also refers to.
            return statisticResult;
        }

        /// <summary>
        /// 試験チャネルからチャネル情報をチャネルインデックスで分類する。
        /// </summary>
        /// <param name="testChannels"></param>
        /// <returns></returns>
        private StatisticChIndex GetMatchedChs(TestChannelSetting[] testChannels, List<Int16> ambientTagList)
        {
            List<int> normalIndex = new List<int>();
            List<int> ambientIndex = new List<int>();
            for (int i = 0; i < testChannels.Length; i++)
            {
                // Channel position i is matched against the ambient tag list as Int16. For 5
                // channels and tags {1,3} the result is chIndexs [0,2,4] and ambientChIndexs
                // [1,3].
                if (ambientTagList.Contains(Convert.ToInt16(i)))
                {
                    ambientIndex.Add(i);
                }
                else
                {
                    normalIndex.Add(i);
                }
            }
            // groupChlNum is the sum of both lists, which always equals testChannels.Length.
            return new StatisticChIndex()
            {
                groupChlNum = normalIndex.Count + ambientIndex.Count,
                chIndexs = normalIndex.ToArray(),
                ambientChIndexs = ambientIndex.ToArray()
            };
        }

        /// <summary>
        /// 統計情報を生成する
        /// </summary>
        /// <param name="testSetting"></param>
        /// <returns></returns>
        private StatisticResult CreateStatisticInfo(TempUpTestSetting testSetting)
        {
            // 統計結果初期化
            statisticResult = new StatisticResult();
            statisticResult.TestName = testSetting.Setting.Name;
            // GroupAmbients is indexed by the same group index below, so it needs at least as many
            // entries as there are groups.
            int testGroupNum = testSetting.Setting.Groups.Count;

            // The new array holds default StatisticGroup values, whose fields are then set in
            // place through the array index.
            statisticResult.statisticGroups = new StatisticGroup[testGroupNum];

            for (int i = 0; i < testGroupNum; i++)
            {
                statisticResult.statisticGroups[i].groupName = testSetting.Setting.Groups[i].Name;
                // チャネルインデックスで分ける
                StatisticChIndex statisticChIndex = GetMatchedChs(testSetting.Setting.Groups[i].Channels.ToArray(), testSetting.GroupAmbients[i].TagIndexList);
                statisticResult.statisticGroups[i].ambientTemperChIndexs = statisticChIndex.ambientChIndexs;
                // chsNum equals the setting's channel count for the group, so j below indexes
                // Channels directly.
                int chsNum = statisticChIndex.groupChlNum;
                statisticResult.statisticGroups[i].statisticChannels = new StatisticChannel[chsNum];
                for (int j = 0; j < chsNum; j++)
                {
                    // 周囲温度CHの設定
                    if (statisticChIndex.ambientChIndexs.Contains(j))
                        statisticResult.statisticGroups[i].statisticChannels[j].isAmbientCh = true;
                    else
                        statisticResult.statisticGroups[i].statisticChannels[j].isAmbientCh = false;

                    statisticResult.statisticGroups[i].statisticChannels[j].groupName = testSetting.Setting.Groups[i].Name;
                    statisticResult.statisticGroups[i].statisticChannels[j].name = testSetting.Setting.Groups[i].Channels[j].Name;

                    // チャネルインデックスはグループごとに格納する
                    statisticResult.statisticGroups[i].statisticChannels[j].chIndex = j;

                    // A channel with a terminal is stored as a bench terminal with the terminal's
                    // bench ID, name and unit. Otherwise it is stored as a device channel with
                    // device ID, channel number and unit.
                    if (testSetting.Setting.Groups[i].Channels[j].Terminal != null)
                    {
                        statisticResult.statisticGroups[i].statisticChannels[j].kind = ChannelKind.BenchTerminal;
                        statisticResult.statisticGroups[i].statisticChannels[j].benchID = testSetting.Setting.Groups[i].Channels[j].Terminal.BenchID;
                        statisticResult.statisticGroups[i].statisticChannels[j].terminalName = testSetting.Setting.Groups[i].Channels[j].Terminal.TerminalName;
                        statisticResult.statisticGroups[i].statisticChannels[j].unit = testSetting.Setting.Groups[i].Channels[j].Terminal.Channel.Channel.unit;
                    }
                    else
                    {
                        statisticResult.statisticGroups[i].statisticChannels[j].kind = ChannelKind.DeviceChannel;
                        statisticResult.statisticGroups[i].statisticChannels[j].devID = testSetting.Setting.Groups[i].Channels[j].Channel.DevID;
                        statisticResult.statisticGroups[i].statisticChannels[j].devChNo = testSetting.Setting.Groups[i].Channels[j].Channel.Channel.no;
                        statisticResult.statisticGroups[i].statisticChannels[j].unit = testSetting.Setting.Groups[i].Channels[j].Channel.Channel.unit;
                    }
                }
            }

            return statisticResult;
        }

        /// <summary>
        /// 文件內的數據
        /// </summary>
        /// <param name="channelIndex">記錄器的通道號</param>
        /// <param name="dataNo">開始位置</param>
        /// <returns>記錄器的數據</returns>
        private double GetFileData(int channelIndex, long dataNo)
        {
            // Reads one sample from the provider by flat channel index and sample number.
            UInt16 status;
            double data;
            // 文件中數據
            provider.GetData(channelIndex, dataNo, out data, out status);

            // Any bit set in the upper byte of the 16-bit status makes the value NaN: status
            // 0x0005 keeps the reading, 0x0200 discards it.
            if ((status >> 8) != 0)
            {
                data = Double.NaN;
            }

            return data;
        }

        /// <summary>
        /// 稳态响应结果
        /// </summary>
        /// <param name="chIndex">温度传感器通道ID</param>
        /// <param name="setting">测试配置</param>
        /// <param name="provider">数据源</param>
        /// <param name="steadyHours">额定功率：从温升开始功率施加到温度达到稳定状态时刻的时间（单位：Hour）</param>
        /// <param name="steadyTimes">额定功率点：温度达到稳定状态时刻</param>
        /// <returns>额定功率达到时的温度（额定功率点的温度）及额定功率点（3个）</returns>
        private double[] GenerateSteadyStateTemper(int chIndex, TempUpTestSetting setting, IDataProvider provider,
            out double[] steadyHours, out DateTime[] steadyTimes)
        {
            // The three lists are filled together, so entry i of each describes the same
            // steady-state point.
            var iSteadyTemps = new List<double>();
            var iSteadyHours = new List<double>();
            var iSteadyTimes = new List<DateTime>();

            DateTime testBeginTime;
            // Hours are measured from cursor A, while the point times are based on the setting's
            // start time, so the two references differ when cursor A is not the start of the
            // record.
            provider.GetTime(this.cursorA, out testBeginTime);      // 試験開始時間

            // Points are produced only for the two steady-state stop conditions and only when the
            // stored run status shows that the stop condition was met; otherwise all three outputs
            // are empty arrays.
            if (setting.StopCondition.Type == ConditionType.TempUpWithTime
                || setting.StopCondition.Type == ConditionType.TempUpWithoutTime)  // 終了条件に定常状態条件が含まれる場合
            {
                if ((setting.Setting.Status & TestRunStatus.MASK_STOPMODE) == TestRunStatus.STOP_COND_MATCHED)   // 終了条件を満たした場合
                {
                    DateTime stopTime = GetConditionMatchedTime(provider, setting);
                    // The span is computed before the MinValue check, but it is used only after
                    // that check has passed.
                    TimeSpan span = stopTime - setting.Setting.StartTime;   // Stop時刻ー試験開始時刻
                    if (stopTime != DateTime.MinValue)
                    {
                        // The number of points is capped at 3. A value of 0 or less gives no
                        // points.
                        int n = setting.StopCondition.SampleDataNum;     // 測定ポイント数
                        if (n > 3)
                        {
                            n = 3;
                        }

                        // The last point falls on stopTime and earlier points step back by one
                        // interval each: with n 3 and interval 10 the offsets are -20, -10 and 0
                        // seconds.
                        for (int i = 0; i < n; i++)
                        {
                            DateTime steadyPointTime = stopTime;
                            if (setting.StopCondition.Type == ConditionType.TempUpWithTime)
                            {
                                steadyPointTime = CalcSteadyPointTimeOfTempUpWithTime(stopTime, i, n, setting.StopCondition.SampleDataInterval);
                            }
                            else
                            {
                                steadyPointTime = CalcSteadyPointTimeOfTempUpWithoutTime(stopTime, i, n, span.TotalSeconds, setting.StopCondition.SampleDataInterval, setting.StopCondition.SampleTimePercent);     // 定常状態終了条件の判定対象ポイント時刻
                            }

                            // A negative sample number means no sample matches that time. The
                            // point is then skipped, so the arrays can hold fewer than n entries.
                            long steadyPointNo = provider.GetDataNo(steadyPointTime); // 定常状態終了条件の判定対象ポイントのインデックス
                            if (steadyPointNo >= 0)
                            {
                                double steadyPointTemper;
                                UInt16 steadyPointStatus;
                                provider.GetData(chIndex, steadyPointNo, out steadyPointTemper, out steadyPointStatus); // データ取得
                                // A reading with an error status is no temperature, as in GetFileData.
                                if ((steadyPointStatus >> 8) != 0)
                                {
                                    steadyPointTemper = Double.NaN;
                                }

                                iSteadyTemps.Add(steadyPointTemper);
                                // A point 90 minutes after cursor A gives 1.5 hours.
                                iSteadyHours.Add((steadyPointTime - testBeginTime).TotalHours);
                                iSteadyTimes.Add(steadyPointTime);
                            }
                        }
                    }
                }
            }

            steadyHours = iSteadyHours.ToArray();
            steadyTimes = iSteadyTimes.ToArray();
            return iSteadyTemps.ToArray();
        }

        /// <summary>
        /// 定常状態終了条件の判定対象ポイント時刻の算出（180h等の時間条件の場合）
        /// </summary>
        /// <param name="steadyStateTime">定常状態検出時刻</param>
        /// <param name="steadyPointIndex">定常状態終了条件の判定対象ポイントのシーケンス番号（「0～定常状態でのデータ判定個数-1」の値）</param>
        /// <param name="steadyPointNum">定常状態でのデータ判定個数</param>
        /// <param name="totalSeconds">定常状態検出時刻と記録開始時刻との差[sec]</param>
        /// <param name="sampleDataInterval">データ判定間隔（デフォルト 10sec）</param>
        /// <param name="sampleTimePercent">データ判定間隔設定倍率</param>
        /// <returns>定常状態終了条件の判定対象ポイント時刻</returns>
        private DateTime CalcSteadyPointTimeOfTempUpWithoutTime(DateTime steadyStateTime, int steadyPointIndex, int steadyPointNum, double totalSeconds, int sampleDataInterval, int sampleTimePercent)
        {
            // The interval is the larger of sampleTimePercent percent of totalSeconds and
            // sampleDataInterval. With 36000 s and 1 % it is 360 s; with 500 s and 1 % it is 5 s,
            // so 10 s is used.
            double timeInterval = 1;

            if ((totalSeconds * sampleTimePercent * 1) / 100 >= sampleDataInterval)
            {
                timeInterval = (totalSeconds * sampleTimePercent * 1) / 100;
            }
            else
            {
                timeInterval = sampleDataInterval;
            }

            // The same backward stepping as CalcSteadyPointTimeOfTempUpWithTime, but with the
            // derived interval.
            return steadyStateTime.AddSeconds((steadyPointIndex + 1 - steadyPointNum) * timeInterval);
        }

        /// <summary>
        /// 定常状態終了条件の判定対象ポイント時刻の算出（定常状態判定等の時間条件以外の場合）
        /// </summary>
        /// <param name="steadyStateTime">定常状態検出時刻</param>
        /// <param name="steadyPointIndex">定常状態終了条件の判定対象ポイントのシーケンス番号（「0～定常状態でのデータ判定個数-1」の値）</param>
        /// <param name="steadyPointNum">定常状態でのデータ判定個数</param>
        /// <param name="sampleDataInterval">データ判定間隔（デフォルト 10sec）</param>
        /// <returns>定常状態終了条件の判定対象ポイント時刻</returns>
        private DateTime CalcSteadyPointTimeOfTempUpWithTime(DateTime steadyStateTime, int steadyPointIndex, int steadyPointNum, int sampleDataInterval)
        {
            // With index 0 of 3 and a 10 s interval the point lies 20 s before steadyStateTime.
            return steadyStateTime.AddSeconds((steadyPointIndex + 1 - steadyPointNum) * sampleDataInterval);
        }

        /// <summary>
        /// 終了時刻を取得
        /// </summary>
        /// <param name="provider"></param>
        /// <returns></returns>
        private DateTime GetConditionMatchedTime(IDataProvider provider, TempUpTestSetting setting)
        {
            // データ範囲取得
            long originNo;
            long nextNo;
            // Only nextNo is used; its time serves as the end of the recorded data.
            provider.GetDataRange(out originNo, out nextNo);

            // 終了時間
            DateTime lastdataTime;
            provider.GetTime(nextNo, out lastdataTime);

            DateTime conditionMatchedTime = DateTime.MinValue;

            // The text is read from the field this.setting, not from the setting parameter; both
            // refer to the same object when called from GenerateSteadyStateTemper.
            if (!String.IsNullOrEmpty(this.setting.Setting.Ext02))
            {
                // Ext02 carries the condition-matched time as text. DateTime.Parse uses the
                // current culture and throws FormatException on text it cannot read. When Ext02 is
                // null or empty (a reset test) the time stays DateTime.MinValue, and the caller
                // then adds no points.
                conditionMatchedTime = DateTime.Parse(this.setting.Setting.Ext02);
            }

            //終了時刻がデータ終了時間以降の場合
            if (conditionMatchedTime >= lastdataTime)
            {
                // A matched time at or after the end of the data is clamped to the end time, so
                // steady points never lie past the record.
                return lastdataTime;
            }

            //終了時刻が保存された場合
            return conditionMatchedTime;
        }

        /// <summary>
        /// 指定したチャネルの最大値と最小値を取得する
        /// </summary>
        /// <param name="provider">データプロバイダ</param>
        /// <param name="channelIndex">チャネルインデックス</param>
        /// <param name="cursorA">開始</param>
        /// <param name="cursorB">終了</param>
        /// <param name="minValueNo">最小値のデータ番号</param>
        /// <param name="minValue">最小値</param>
        /// <param name="maxValueNo">最大値のデータ番号</param>
        /// <param name="maxValue">最大値</param>
        /// <returns></returns>
        private bool GetChannelMinMaxData(IDataProvider provider, int channelIndex, long cursorA, long cursorB, out long minValueNo, out double minValue, out long maxValueNo, out double maxValue)
        {
            // The sentinels are set before the range check, so the out values are defined even
            // when false is returned.
            bool success = false;
            minValueNo = -1;
            maxValueNo = -1;
            minValue = Double.MaxValue;
            maxValue = Double.MinValue;

            double measuredData;
            DataStatus sts;
            Byte priData;

            // A channel index outside 0 to TagNum-1 reads nothing and returns false.
            if (channelIndex >= 0 && channelIndex < provider.TagNum)
            {
                IChannel channel = provider.GetChannel(channelIndex);
                // Both cursor ends are included in the scan.
                for (long dataNo = cursorA; dataNo <= cursorB; dataNo++)
                {
                    //測定データ取得
                    channel.GetData(dataNo, out measuredData, out sts, out priData);

                    // Readings whose status is not Normal take no part in either extreme.
                    if (sts == DataStatus.Normal)
                    {
                        // チャネルの最大値
                        if (measuredData > maxValue)
                        {
                            // The strict comparisons keep the first occurrence: readings 5, 7, 7,
                            // 3 give the maximum 7 at index 1 and the minimum 3 at index 3.
                            maxValue = measuredData;
                            maxValueNo = dataNo;
                        }

                        // チャネルの最小値
                        if ((measuredData < minValue))
                        {
                            minValue = measuredData;
                            minValueNo = dataNo;
                        }
                    }
                }

                success = true;
            }

            return success;
        }

        /// <summary>
        /// 範囲設定をチェックする
        /// </summary>
        /// <param name="provider"></param>
        /// <param name="cursorA"></param>
        /// <param name="cursorB"></param>
        private static void CheckCursor(IDataProvider provider, ref long cursorA, ref long cursorB)
        {
            // A negative cursor, or two equal cursors, selects the provider's whole range,
            // OriginNo to NextNo-1. Non-negative values past the data end are kept as given.
            if (cursorA < 0 || cursorB < 0 || cursorA == cursorB)
            {
                cursorA = provider.OriginNo;
                cursorB = provider.NextNo - 1;
                return;
            }

            //大小处理
            if (cursorA > cursorB)
            {
                // Swapped cursors are put in order: 50 and 20 become 20 and 50, so the inclusive
                // scan loop runs.
                long temp = cursorA;
                cursorA = cursorB;
                cursorB = temp;
            }
        }
    }
}
