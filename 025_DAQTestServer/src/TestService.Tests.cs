using System;
using System.Collections.Generic;
using MelviRix.Data.Core;
using MelviRix.Data.Provider;
using MelviRix.Message;
using MelviRix.Test.Base;

namespace DAQTestServer
{
    /// <summary>
    /// Running tests: open, start, stop, status, data, marks, display settings, alarms and manual intervention.
    /// </summary>
    public partial class TestService
    {
        public ErrorCode OpenTest(Guid sessionID, long testID, long testType, out TestSetting testSetting) { testSetting = null; return NotYet; }
        public ErrorCode CloseTest(Guid sessionID, long testID) { return NotYet; }
        public ErrorCode GetOpenedTestSetting(Guid sessionID, long testID, out TestSetting testSetting) { testSetting = null; return NotYet; }
        public ErrorCode StartTest(Guid sessionID, long testID) { return NotYet; }
        public ErrorCode StopTest(Guid sessionID, long testID) { return NotYet; }
        public ErrorCode PauseTest(Guid sessionID, long testID) { return NotYet; }
        public ErrorCode ResumeTest(Guid sessionID, long testID) { return NotYet; }
        public ErrorCode CancelTest(Guid sessionID, long testID) { return NotYet; }
        public ErrorCode ResetTest(Guid sessionID, TestSetting test) { return NotYet; }
        public ErrorCode TriggerTest(Guid sessionID, long testID, int triggerType, object param) { return NotYet; }
        public ErrorCode GetTestStatus(Guid sessionID, long testID, out TestRunStatus status) { status = default(TestRunStatus); return NotYet; }
        public ErrorCode GetRunningTestList(Guid sessionID, out List<TestNode> settingList) { settingList = null; return NotYet; }
        public ErrorCode GetTestDevState(Guid sessionID, long testID, out List<DeviceCommStatus> statusList) { statusList = null; return NotYet; }
        public ErrorCode GetTestAlarmHold(Guid sessionID, long testID, out bool alarmHold) { alarmHold = false; return NotYet; }
        public ErrorCode AckTestAlarm(Guid sessionID, long testID) { return NotYet; }
        public ErrorCode GetTestData(Guid sessionID, long testID, ref long startNo, ref long endNo, out MemDataProvider data) { data = null; return NotYet; }
        public ErrorCode GetTestRawData(Guid sessionID, long testID, ref long startNo, ref long endNo, out byte[] dataBuf) { dataBuf = null; return NotYet; }
        public ErrorCode GetTestAllData(Guid sessionID, long testID, out MemDataProvider data) { data = null; return NotYet; }
        public ErrorCode GetTestDataRange(Guid sessionID, long testID, out long startNo, out long endNo) { startNo = 0; endNo = 0; return NotYet; }
        public ErrorCode GetDualTestData(Guid sessionID, long testID, ref long startNo, ref long endNo, out MemDataProvider data) { data = null; return NotYet; }
        public ErrorCode GetDualTestRawData(Guid sessionID, long testID, ref long startNo, ref long endNo, out byte[] dataBuf) { dataBuf = null; return NotYet; }
        public ErrorCode GetDualTestAllData(Guid sessionID, long testID, out MemDataProvider data) { data = null; return NotYet; }
        public ErrorCode GetDualTestDataRange(Guid sessionID, long testID, out long startNo, out long endNo) { startNo = 0; endNo = 0; return NotYet; }
        public ErrorCode GetTestMark(Guid sessionID, long testID, ref int startIndex, ref int endIndex, out List<DataMark> marks) { marks = null; return NotYet; }
        public ErrorCode AppendTestMark(Guid sessionID, long testID, DataMark mark) { return NotYet; }
        public ErrorCode DeleteTestMark(Guid sessionID, long testID, long groupMask, long start, long end) { return NotYet; }
        public ErrorCode UpdateTestDisplaySetting(Guid sessionID, long testID, byte[] displaySetting) { return NotYet; }
        public ErrorCode GetTestDisplaySetting(Guid sessionID, long testID, out byte[] displaySetting) { displaySetting = null; return NotYet; }
        public ErrorCode WriteTestData( Guid sessionID, long testID, int tagIndex, double value) { return NotYet; }
        public ErrorCode ExecuteOnTag(Guid sessionID, long testID, int tagIndex, string command, out string recvMessage) { recvMessage = null; return NotYet; }
        public ErrorCode ExecuteOnDevice(Guid sessionID, long testID, string devName, string command, out string recvMessage) { recvMessage = null; return NotYet; }
    }
}
