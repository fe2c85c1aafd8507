/*
 * Defines the contract between a test script and a virtual instrument. The four ITestScript
 * methods all receive the device, the same testParams dictionary and a customParam passed by
 * reference, so a script can keep its own state object across calls. IVirtualDevice exposes
 * channel lists, buffered channel data and instantaneous reads, plus output, trigger and command
 * methods.
 */
using System;
using System.Collections.Generic;

namespace MelviRix.Test.Script
{
    public enum DeviceOutputStatus
    {
        None,
        Outputing,
        Ok,
        Error
    }

    /// <summary>
    /// Takes an old and a new value and returns a bool; OutputChAsync takes two of these, one for
    /// the finish check and one for the result check.
    /// </summary>
    public delegate bool OutputChecker(double oldValue,double newValue);

    public interface ITestScript
    {
        void Initialize(IVirtualDevice device, Dictionary<string, double> testParams, ref object customParam);

        /// <summary>
        /// Execute reports back through its ref arguments: the script can replace the step index,
        /// metric indexes, message and finished flag.
        /// </summary>
        bool Execute(double elapseTime, IVirtualDevice device, Dictionary<string, double> testParams, ref object customParam, ref int stepIndex, ref List<int> metricIndexes,
            ref Message message, ref bool finished);

        void CalcMetrics(IVirtualDevice device, IVirtualDevice subDevice, Dictionary<string, double> testParams, ref object customParam, List<double> metrics, List<string> levels, List<int> metricIndexes);

        void Finish(IVirtualDevice device, Dictionary<string, double> testParams, ref object customParam);

    }
    public interface IVirtualDevice
    {
        //虚拟仪器测量间隔
        double Interval { get; }
        int CursorAIndex { get; }
        int CursorBIndex { get; }
        //测量通道列表
        List<string> MeasChList { get; }
        //控制通道列表
        List<string> CtrlChList { get; }
        //输出控制通道名列表
        List<string> CtrlOutChList { get; }
        //输入控制通道名列表
        List<string> CtrlInChList { get; }
        //虚拟仪器测量结果(一组数据)
        Dictionary<string, List<double>> MeasChDatas { get; }
        //虚拟仪器控制结果(一组数据)
        Dictionary<string, List<double>> CtrlChDatas { get; }
        //虚拟仪器输出状态
        DeviceOutputStatus OutputStatus { get; }

       
        //更新Ch数据
        bool UpdateChData();
        bool OutputCh(string chName, double value);
        //开启异步通道写入操作，传入异步完成标记状态及判断方法
        bool OutputChAsync(string chName, double value, string finishChName,
            string resultChName, OutputChecker finishChecker, OutputChecker resultChecker);
        bool OutputCh(int chIndex, double value);
        bool IsDeviceBusy();
        double GetMeasChInstValue(string chName);
        double GetCtrlChInstValue(string chName);

        bool Trigger(int triggerNo);

        bool ExecuteOnDevice(String devName, String command,out string recvMessage);


    }
}
