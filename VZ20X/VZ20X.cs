/*
 * Driver that opens a device connection, logs in, sets and checks the device clock, starts
 * measurement, and then pulls rows of eight channel values through the _modbus object. Connect
 * must succeed first: it creates _modbus, and the other device calls do nothing and report failure
 * while it is null. Connect records _dataStartTime and _deviceTimeDiff. ReadDataOnce uses them to
 * drop rows stamped before the connection and to shift device row times onto the PC clock.
 * _nextDataTime carries the expected next row time from one read to the next, so ReadData can pad
 * gaps with fill rows. The row spacing is _interval, which comes from ReadBasicInfo.
 */
using System;
using System.Collections.Generic;
using System.Text;
using MelviRix.Data.Core;
using MelviRix.Log;
using MelviRix.Driver.VZ;

namespace MelviRix.Driver
{
    /// <summary>
    /// Device Driver for YOKOGAWE VZ200,  VZ400, VZ800
    /// </summary>
    public class VZ20X : DeviceCommBase
    {
        private VZ20XModbusTCP _modbus;
        /// <summary>
        /// PC time minus device time as measured during Connect; zero when the device clock already
        /// reached the PC time that was set.
        /// </summary>
        private TimeSpan _deviceTimeDiff = TimeSpan.Zero;
        /// <summary>
        /// Device-stamped rows earlier than this are treated as dummy rows and are not returned.
        /// </summary>
        private DateTime _dataStartTime = DateTime.MinValue;
        /// <summary>
        /// DateTime.MinValue means no expected time is known, which happens after Connect and after
        /// Recovery, and it turns off both gap checks.
        /// </summary>
        private DateTime _nextDataTime = DateTime.MinValue;
        /// <summary>
        /// Defaults to 100 ms until ReadBasicInfo reads the device's recording period.
        /// </summary>
        private TimeSpan _interval = new TimeSpan(0, 0, 0, 0, 100);
        /// <summary>
        /// Set by a successful reconnect and handed out once by the next ReadData, which then
        /// clears it.
        /// </summary>
        private bool _sessionChanged = false;

        private DeviceSearch _search;

        /// <summary>
        /// デバイスに接続する。
        /// </summary>
        public override bool Connect(IComm comm, bool reconnect, byte[] configRecipe = null)
        {
            bool result = comm.Open();
            if (result)
            {
                // ExtData must hold at least four comma-separated fields; field 1 is used as the
                // user name and field 3 as the password.
                string[] param = _commParam.ExtData.Split(',');
                if (param.Length >= 4)
                {
                    _modbus = new VZ20XModbusTCP(1, comm);

                    // A failed login leaves result false, so the clock steps and the measurement
                    // start are skipped and the connection is closed below.
                    result = _modbus.Login(param[1], param[3]);
                    if (!result)
                    {
                        //パラメータエラー
                        LogWriter.Instance.WriteToLog(EventLogEntryType.Error, string.Format("Login failed in VZ20X.Connect(), user:{0}", param[1]));
                    }

                    //デバイスに時刻を設定する。
                    DateTime PCtime = DateTime.Now;
                    if (result)
                    {
                        result = _modbus.SetTime(PCtime);
                        if (result)
                        {
                            LogWriter.Instance.WriteToLog(EventLogEntryType.Information, String.Format("Set device time:{0} in VZ20X.Connect()", PCtime.ToString("yyyy-MM-dd HH:mm:ss.fff")));
                        }
                        else
                        {
                            LogWriter.Instance.WriteToLog(EventLogEntryType.Error, "Failed to set device time in VZ20X.Connect()");
                        }
                    }

                    //デバイスの時刻を読み込み差を見積もる
                    int tryNum = 15;
                    DateTime deviceTime = DateTime.MinValue;
                    // Polls every 100 ms until the device reports at least the time just set; with
                    // tryNum starting at 15 the test passes for 15 down to 0, so there are at most
                    // 16 reads. A failed read ends the loop and fails the connect.
                    while (result && tryNum-- >= 0 && deviceTime < PCtime)
                    {
                        System.Threading.Thread.Sleep(100);
                        DateTime temp = DateTime.MinValue;
                        result = _modbus.GetTime(out temp);
                        if (result)
                        {
                            deviceTime = temp;
                        }
                        LogWriter.Instance.WriteToLog(EventLogEntryType.Information, String.Format("Got device time:{0}, tryNum:{1}", temp.ToString("yyyy-MM-dd HH:mm:ss.fff"), tryNum));
                    }
                    if (result)
                    {
                        // If the device never reached PCtime, its last reading becomes the start
                        // time and the offset is measured against the current time. For example, a
                        // device reading of 10:00:00.000 taken when Now is 10:00:02.500 gives a
                        // 2.5 s offset, which is later added to every row time.
                        if (deviceTime >= PCtime)
                        {
                            _dataStartTime = PCtime;
                            _deviceTimeDiff = new TimeSpan(0);
                        }
                        else
                        {
                            _dataStartTime = deviceTime;
                            _deviceTimeDiff = DateTime.Now - deviceTime;
                        }
                        LogWriter.Instance.WriteToLog(EventLogEntryType.Information, String.Format("Got device time:{0}, diff time:{1} ms in VZ20X.Connect()", deviceTime.ToString("yyyy-MM-dd HH:mm:ss.fff"), _deviceTimeDiff.TotalMilliseconds));
                    }

                    //recovery flag
                    if (result & reconnect) _sessionChanged = true;     //recovery時、reconnect trueの場合だけsessionChange許可。off-on等のcall時はrecovery flagは立てないでコールバックが処理してくれれば良い

                    if (result)
                    {
                        // Measurement starts only after the clock is settled, and a failed start
                        // fails the whole connect.
                        result = _modbus.SendAction(ActionType.StartMeas);
                        if (!result)
                        {
                            LogWriter.Instance.WriteToLog(EventLogEntryType.Error, "SendAction(ActionType.StartMeas) failed in VZ20X.Connect()");
                        }
                    }
                }
                else
                {
                    result = false;
                    LogWriter.Instance.WriteToLog(EventLogEntryType.Error, String.Format("Login parameter is wrong in VZ20X.Connect(), param count:{0}", param.Length));
                }

                // Any failure after the port opened closes it again, so a false return leaves no
                // open port.
                if (!result) comm.Close();
                // Reset so the first batch after a connect is neither gap-checked nor padded.
                _nextDataTime = DateTime.MinValue;

                LogWriter.Instance.WriteToLog(EventLogEntryType.Information, String.Format("Connect device in VZ20X. result:{0}, reconnect:{1}, sessionChanged:{2}", result, reconnect, _sessionChanged));

            }
            else
            {
                LogWriter.Instance.WriteToLog(EventLogEntryType.Error, "Failed to connect device in VZ20X.");
            }

            return result;
        }

        /// <summary>
        /// デバイスを切断する。
        /// </summary>
        public override bool Disconnect(IComm comm)
        {
            // The stop and logout results are ignored and the method reports success in any case;
            // clearing _modbus makes later reads fail until the next Connect.
            if (_modbus != null)
            {
                _modbus.SendAction(ActionType.StopMeas);
                _modbus.Logout();
                _modbus = null;
            }
            comm.Close();

            LogWriter.Instance.WriteToLog(EventLogEntryType.Information, String.Format("Succeed to disconnect device in VZ20X."));

            return true;
        }

        /// <summary>
        /// デバイスの基本情報を読込む。
        /// </summary>
        public override bool ReadBasicInfo(IComm comm, out string serialNo, out TimeSpan interval, out bool fifoMode, out bool timeCalib)
        {
            // These defaults are returned when reading fails; fifoMode and timeCalib are reported
            // as true in every case.
            serialNo = "";
            interval = new TimeSpan(0, 0, 1);
            fifoMode = true;
            timeCalib = true;

            bool result = false;

            if (_modbus != null)
            {
                result = _modbus.ReadSerialNo(out serialNo);

                // The interval is read only after the serial number succeeds, and _interval
                // changes only when both reads succeed, so a failure keeps the previous spacing.
                if (result) result = _modbus.ReadInterval(out interval);

                if (result)
                {
                    _interval = interval;
                }
            }

            if (!result)
            {
                LogWriter.Instance.WriteToLog(EventLogEntryType.Error, "Failed to ReadBasicInfo in VZ20X.");
            }
            return result;
        }

        /// <summary>
        /// デバイスの全CH情報を読込む。
        /// </summary>
        public override bool ReadChannelInfo(IComm comm, out List<ChannelInfo> channels)
        {
            bool result = false;

            List<ChInfoBlock> blocks = null;
            channels = new List<ChannelInfo>();

            if (_modbus != null)
            {
                result = _modbus.ReadChInfos(out blocks);

                // Takes at most eight blocks and fewer if the device returns fewer; numbering is
                // 1-based, so index 0 becomes channel 1 with tag "CH01".
                for (int chIndex = 0; chIndex < Const.NUM_VZChannel && chIndex < blocks.Count; ++chIndex)
                {
                    ChannelInfo chinfo = new ChannelInfo()
                    {
                        no = chIndex + 1,
                        tagNo = string.Format("CH{0:D2}", chIndex + 1),
                        tagComment = string.Format("CH{0:D2}", chIndex + 1),//HMI登録は別で/CH
                        decimalPoint = blocks[chIndex].SDP,
                        unit = GetUnit(blocks[chIndex].IN),
                        type = 260,
                    };

                    CalcChScale(blocks[chIndex], out chinfo.min, out chinfo.max);

                    // The scale from CalcChScale also becomes the initial range and the original
                    // range.
                    chinfo.rangeMin = chinfo.origMin = chinfo.min;
                    chinfo.rangeMax = chinfo.origMax = chinfo.max;

                    channels.Add(chinfo);
                }
            }

            if (!result)
            {
                LogWriter.Instance.WriteToLog(EventLogEntryType.Error, "Failed to ReadChannelInfo in VZ20X.");
            }
            return result;
        }

        /// <summary>
        /// デバイスのデータを取得する。
        /// </summary>
        public override bool ReadData(IComm comm, out DateTime dataTime, out Dictionary<int, List<double>> dataDict, out bool configChanged, out bool sessionChanged)
        {
            dataTime = DateTime.MinValue; // datetimeはデバイスの公式時間が取れるとは限らないので、MinValueとしてます
            dataDict = new Dictionary<int, List<double>>();
            // Keys 1 to 8 are created up front so callers always get every channel, even when
            // there are no rows.
            for (int i = 0; i < Const.NUM_VZChannel; ++i) 
            { 
                dataDict.Add(i + 1, new List<double>()); 
            }
            configChanged = false;
            sessionChanged = _sessionChanged;
            _sessionChanged = false;

            bool result = true;
            // Keeps requesting batches and merging them until a request returns no rows and no
            // dummy rows, or until a request fails. After a failure the method returns false even
            // though rows from earlier batches are already merged.
            while (result)
            {
                DateTime dataTimeOnce = DateTime.MinValue;
                Dictionary<int, List<double>> dataDictOnce = null;
                bool isDummyDataExist = false;

                //add for data loss reaction.
                DateTime preDeviceDataTime = _nextDataTime; //before ReadDataOnce() call will update...
                result = ReadDataOnce(comm, out dataTimeOnce, out dataDictOnce, out isDummyDataExist);

                if (result)
                {
                    // Channel 1's count stands for every channel, because ReadDataOnce adds one
                    // value to each channel for each kept row.
                    if (dataDictOnce[1].Count > 0)
                    {
                        // The gap is compared on the PC clock by adding the offset to the expected
                        // device time. For example, with expected 10:00:01.000, zero offset, a
                        // batch at 10:00:01.350 and a 100 ms interval, 350 / 100 truncates to 3
                        // fill rows.
                        if (preDeviceDataTime != DateTime.MinValue && dataTimeOnce > preDeviceDataTime + _deviceTimeDiff)
                        {
                            AppendLackData(dataDict, (int)((dataTimeOnce - preDeviceDataTime - _deviceTimeDiff).TotalMilliseconds / _interval.TotalMilliseconds));
                        }
                        // Set only once, from the first batch with rows, and moved back one
                        // interval per row already held. For example, a batch at 10:00:01.300
                        // after 3 fill rows at 100 ms gives 10:00:01.000.
                        if (dataTime == DateTime.MinValue)
                        {
                            // the time of the first row handed back: the first fill row when fill rows lead
                            dataTime = dataTimeOnce.AddMilliseconds(-_interval.TotalMilliseconds * dataDict[1].Count);
                        }
                        for (int chIndex = 0; chIndex < Const.NUM_VZChannel; chIndex++)
                        {
                            dataDict[chIndex + 1].AddRange(dataDictOnce[chIndex + 1]);
                        }
                    }
                    else if (!isDummyDataExist)
                    {
                        //break while statement. continue at measurement is blocked.
                        break;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Makes one request for new rows. It returns false only when there is no connection or the
        /// request fails, while a unit-status error or a data-loss recovery returns true with no
        /// rows.
        /// </summary>
        public bool ReadDataOnce(IComm comm, out DateTime dataTime, out Dictionary<int, List<double>> dataDict, out bool dummyDataExist)
        {
            bool result = false;
            dummyDataExist = false;

            dataTime = DateTime.MinValue; // datetimeはデバイスの公式時間が取れるとは限らないので、MinValueとしてます
            dataDict = new Dictionary<int, List<double>>();
            for (int i = 0; i < Const.NUM_VZChannel; ++i) 
            { 
                dataDict.Add(i + 1, new List<double>()); 
            }

            if (_modbus != null)
            {
                DataBlock[] dataBlocks = null;
                UInt16 errCode = 0;
                bool dataLoss = false;

                result=  _modbus.SendGetData(GetDataType.NewData, out dataBlocks, out errCode, out dataLoss);

                // On data loss the received blocks are discarded and measurement is restarted,
                // which also clears the expected next time.
                if (result && dataLoss)
                {
                    Recovery();
                    LogWriter.Instance.WriteToLog(EventLogEntryType.Error, "ReadData data lossData happened. Recovery measurement.");
                }
                else if (result && dataBlocks != null && dataBlocks.Length > 0)
                {
                    // Any nonzero unit status discards the whole batch.
                    if (errCode == Const.UNITSTS_None)
                    {
                        // Only the first block carries a parsed timestamp, and later rows are
                        // timed from the interval. DateTime.Parse uses the current culture and
                        // throws when the text cannot be parsed.
                        string strDate_ = Encoding.ASCII.GetString(dataBlocks[0].date);
                        string strTime_ = Encoding.ASCII.GetString(dataBlocks[0].time);
                        DateTime devDataTime_ = DateTime.Parse(strDate_ + " " + strTime_);

                        // A first row stamped before _dataStartTime marks the whole batch as
                        // dummy, and none of its rows are kept.
                        if (devDataTime_ >= _dataStartTime)
                        {
                            //for data lack check
                            if (_nextDataTime != DateTime.MinValue && devDataTime_ > _nextDataTime)
                            {
                                LogWriter.Instance.WriteToLog(EventLogEntryType.Error, string.Format("ReadData data lack happened. Diff time:{0} msec", (devDataTime_ - _nextDataTime).TotalMilliseconds));
                            }

                            for (int num = 0; num < dataBlocks.Length; num++)
                            {
                                // Each row's time is the first row's time plus the interval times
                                // the row index.
                                DateTime convertTime = devDataTime_.AddMilliseconds(_interval.TotalMilliseconds * num);
                                // Rows earlier than the expected time are skipped as already
                                // delivered; while the expected time is MinValue, every row is
                                // kept.
                                if (convertTime >= _nextDataTime)
                                {
                                    //the first data time is open considering time lag.
                                    if (dataTime == DateTime.MinValue)
                                    {
                                        // The first kept row's device time is shifted by the
                                        // measured offset, so callers receive PC-clock times.
                                        dataTime = convertTime + _deviceTimeDiff;
                                    }

                                    DataBlock block_ = dataBlocks[num];
                                    // Decimal positions come from the channel list last loaded
                                    // into _channels, not from the block itself.
                                    dataDict[1].Add(ModbusProtocol.ConvertData(block_.data01, block_.status01, GetDeciPos(1)));
                                    dataDict[2].Add(ModbusProtocol.ConvertData(block_.data02, block_.status02, GetDeciPos(2)));
                                    dataDict[3].Add(ModbusProtocol.ConvertData(block_.data03, block_.status03, GetDeciPos(3)));
                                    dataDict[4].Add(ModbusProtocol.ConvertData(block_.data04, block_.status04, GetDeciPos(4)));
                                    dataDict[5].Add(ModbusProtocol.ConvertData(block_.data05, block_.status05, GetDeciPos(5)));
                                    dataDict[6].Add(ModbusProtocol.ConvertData(block_.data06, block_.status06, GetDeciPos(6)));
                                    dataDict[7].Add(ModbusProtocol.ConvertData(block_.data07, block_.status07, GetDeciPos(7)));
                                    dataDict[8].Add(ModbusProtocol.ConvertData(block_.data08, block_.status08, GetDeciPos(8)));
                                }
                            }

                            // The next expected time is the first row's time plus the interval for
                            // each row received, the skipped ones too.
                            _nextDataTime = devDataTime_.AddMilliseconds(_interval.TotalMilliseconds * dataBlocks.Length);
                        }
                        else
                        {
                            dummyDataExist = true;
                        }
                    }
                    else
                    {
                        //dataerror
                        LogWriter.Instance.WriteToLog(EventLogEntryType.Error, string.Format("ReadData unit status error: {0}", errCode));
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// デバイスが利用するTCPポートの一覧と、ポートのデータからデバイスモデル名を作るメソッドを返す。
        /// </summary>
        public override bool GetDriverInfo(out string[] devTypes, out ushort[] portNos, out string configUrl, out int id)
        {
            devTypes = new string[] { "YOKOGAWA-VZ20X" };
            portNos = new ushort[] { 34596 };
            // The path keeps a {0} placeholder, so it is a format string rather than a finished
            // path.
            configUrl = "{0}\\Config\\VZConfig\\VZConfig.exe";

            id = 40051;
            return true;
        }

        /// <summary>
        /// デバイスの拡張アクションコマンドを実行する。
        /// </summary>
        public override bool ExecuteOnDevice(IComm comm, string command, out string recvMessage)
        {
            bool result = false;
            recvMessage = "";
            // The command is an action number followed by comma-separated payload bytes, each 0 to
            // 255; for example "5,1,2" sends action 5 with bytes {1, 2}. An empty command, one
            // without payload, or any field that fails to parse (such as "256") gives false, and
            // recvMessage is always empty.
            if (command.Length > 0)
            {
                string[] paramStrings = command.Split(',');
                if (paramStrings.Length > 1)
                {
                    byte[] buffer = new byte[paramStrings.Length - 1];
                    UInt16 action;
                    result = UInt16.TryParse(paramStrings[0], out action);
                    for (int i = 0; i < paramStrings.Length - 1 && result; ++i)
                    {
                        result = byte.TryParse(paramStrings[i + 1], out buffer[i]);
                    }
                    if (result && _modbus != null)
                    {
                        result = _modbus.SendBuf(action, buffer);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// 利用できるデバイスを探すことができるかどうか。
        /// </summary>
        public override bool CanSearchDevice()
        {
            return true;
        }

        /// <summary>
        /// デバイスを探す。
        /// 探し終わるまでかなり時間がかかるので、非同期処理を行い、すぐに戻ること。
        /// </summary>
        public override bool SearchDevices()
        {
            // Each call replaces the previous search object, so only the latest search's results
            // can be fetched.
            _search = new DeviceSearch();
            return _search.StartBroadcastSearch();
        }

        /// <summary>
        /// 探してきたデバイスの情報を返す。
        /// </summary>
        public override List<DeviceBasicInfo> GetSearchedDevices()
        {
            // Gives an empty list when no search has been started.
            List<DeviceBasicInfo> infos = new List<DeviceBasicInfo>();
            if (_search != null)
                infos = _search.GetSearchedDevices();
            return infos;
        }

        /// <summary>
        /// chNo is 1-based; for example chNo 3 needs at least three loaded channels and reads index
        /// 2. It returns 0 while channel info is missing or too short.
        /// </summary>
        int GetDeciPos(int chNo)
        {
            int deciPos = 0;
            if (_channels != null && _channels.Count >= chNo)
            {
                deciPos = _channels[chNo - 1].decimalPoint;
            }
            return deciPos;
        }

        /// <summary>
        /// By this code, IN below 1 gives no unit, 1 to 3 gives mV, 4 to 10 gives V, and 11 and
        /// above gives ℃.
        /// </summary>
        static string GetUnit(int IN)
        {
            string unit = "";

            //input type
            //※1…Type  0･･･無し
            //1ｍV
            //2 ｍV
            //3 ｍV
            //4 Ｖ
            //5 Ｖ
            //6 Ｖ
            //7 Ｖ
            //8 Ｖ
            //9 Ｖ
            //10 Ｖ
            //11 ℃
            //12 ℃
            if (IN < 1)
            {
                unit = "";
            }
            else if (IN < 4)
            {
                unit = "mV";
            }
            else if (IN < 11)
            {
                unit = "V";
            }
            else
            {
                unit = "℃";
            }

            return unit;
        }

        /// <summary>
        /// IN of 0 or 13 and above scales with RL and RH, while 1 to 12 uses SL and SH; status 0 is
        /// passed so the raw values convert as plain data.
        /// </summary>
        static void CalcChScale(ChInfoBlock block, out double min, out double max)
        {
            if (block.IN == 0 || 13 <= block.IN )
            {
                min = ModbusProtocol.ConvertData(block.RL, 0, block.SDP);
                max = ModbusProtocol.ConvertData(block.RH, 0, block.SDP);
            }
            else
            {
                min = ModbusProtocol.ConvertData(block.SL, 0, block.SDP);
                max = ModbusProtocol.ConvertData(block.SH, 0, block.SDP);
            }
        }

        /// <summary>
        /// The stop and start results are ignored; clearing _nextDataTime keeps the restarted
        /// sequence from being gap-checked against the old one.
        /// </summary>
        void Recovery()
        {
            if (_modbus != null)
            {
                _modbus.SendAction(ActionType.StopMeas);
                _modbus.SendAction(ActionType.StartMeas);
                _nextDataTime = DateTime.MinValue;
            }
        }

        /// <summary>
        /// Repeats each channel's last value dataNum times, or NaN when the channel has no values
        /// yet. For example, with last value 2.5 and dataNum 3, three entries of 2.5 are added; a
        /// dataNum of zero or less adds nothing but is still logged.
        /// </summary>
        void AppendLackData(Dictionary<int, List<double>> dataDict, int dataNum)
        {
            for (int chIndex = 0; chIndex < Const.NUM_VZChannel; chIndex++)
            {
                List<double> preChData = dataDict[chIndex + 1];
                double preValue = preChData.Count > 0 ? preChData[preChData.Count - 1] : double.NaN;
                for (int index = 0; index < dataNum; ++index)
                {
                    preChData.Add(preValue);
                }
            }
            LogWriter.Instance.WriteToLog(EventLogEntryType.Information, string.Format("VZ20X.AppendLackData(), dataNum: {0}", dataNum));
        }
    }
}
