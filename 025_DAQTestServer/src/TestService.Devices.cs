using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ServiceModel;
using MelviRix.Data.Core;
using MelviRix.Message;
using MelviRix.Test.Base;
using MelviRix.Test.Condition;

namespace DAQTestServer
{
    /// <summary>
    /// Devices, device search and trial runs, benches and stop conditions.
    /// </summary>
    public partial class TestService
    {
        public ErrorCode GetSupportedModbusDevList(out ObservableCollection<ModbusDeviceInfo> devices) { devices = null; return NotYet; }
        public void GetDeviceList(Guid sessionID, out ObservableCollection<DeviceSetting> devices) { throw new FaultException(NotYet.ToString()); }
        public ErrorCode AddDevice(Guid sessionID, DeviceSetting device, out long addedID) { addedID = 0; return NotYet; }
        public ErrorCode UpdateDevice(Guid sessionID, DeviceSetting device) { return NotYet; }
        public ErrorCode UpdateDeviceInfo(Guid sessionID, DeviceSetting device) { return NotYet; }
        public ErrorCode DeleteDevice(Guid sessionID, long deviceID) { return NotYet; }
        public ErrorCode GetDevice(Guid sessionID, long deviceID, out DeviceSetting device) { device = null; return NotYet; }
        public ErrorCode CanSearchDevice(Guid sessionID, string devTypeName, out bool canSearch) { canSearch = false; return NotYet; }
        public ErrorCode SearchDevices(Guid sessionID, string devTypeName) { return NotYet; }
        public ErrorCode GetSearchedDevices(Guid sessionID, string devTypeName, out List<DeviceBasicInfo> devices) { devices = null; return NotYet; }
        public ErrorCode StartTestDevice(Guid sessionID, TestSetting mockSetting, out long testID) { testID = 0; return NotYet; }
        public ErrorCode StopTestDevice(Guid sessionID, long testID) { return NotYet; }
        public ErrorCode GetDeviceRefNumList(Guid sessionID, out Dictionary<long, int> refNumList) { refNumList = null; return NotYet; }
        public ErrorCode GetChannelRefNumList(Guid sessionID, long deviceID, out Dictionary<long, int> refNumList) { refNumList = null; return NotYet; }
        public void GetBenchList(Guid sessionID, out ObservableCollection<BenchSetting> benchs) { throw new FaultException(NotYet.ToString()); }
        public ErrorCode AddBench(Guid sessionID, BenchSetting bench, out long addedID) { addedID = 0; return NotYet; }
        public ErrorCode UpdateBench(Guid sessionID, BenchSetting bench) { return NotYet; }
        public ErrorCode DeleteBench(Guid sessionID, long benchID) { return NotYet; }
        public ErrorCode GetBench(Guid sessionID, long benchID, out BenchSetting bench) { bench = null; return NotYet; }
        public ErrorCode GetTerminalRefNumList(Guid sessionID, long benchID, out Dictionary<long, int> refNumList) { refNumList = null; return NotYet; }
        public void GetConditionList(Guid sessionID, out ObservableCollection<ConditionSetting> conditions) { throw new FaultException(NotYet.ToString()); }
        public ErrorCode AddCondition(Guid sessionID, ConditionSetting condition, out long addedID) { addedID = 0; return NotYet; }
        public ErrorCode UpdateCondition(Guid sessionID, ConditionSetting condition) { return NotYet; }
        public ErrorCode DeleteCondition(Guid sessionID, long conditionID) { return NotYet; }
        public ErrorCode GetCondition(Guid sessionID, long conditionID, out ConditionSetting condition) { condition = null; return NotYet; }
    }
}
