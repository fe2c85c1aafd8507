using MelviRix.Test.Base;
using MelviRix.Message;
using MelviRix.Test.DBAccess;
namespace MelviRix.Server.Test
{
    /// <summary>
    /// test interface
    /// </summary>
    public interface ITest
    {
        /// <summary>
        /// TestID
        /// </summary>
        long ID { get; }

        /// <summary>
        /// TestName
        /// </summary>
        string Name { get; }

        /// <summary>
        /// get test status
        /// </summary>
        TestRunStatus Status { get; }

        /// <summary>
        /// Data Storage
        /// </summary>
        string DataFolder { get; }

        /// <summary>
        /// file path
        /// </summary>
        string FileFullPath { get; }

        /// <summary>
        /// This is exposed read-only, so only the implementing test changes it. AckAlarm is the
        /// member this contract offers for alarm acknowledgement.
        /// </summary>
        bool AlarmHold { get; }

        /// <summary>
        /// open test
        /// </summary>
        /// <param name="session"></param>
        /// <param name="context"></param>
        /// <param name="testID"></param>
        /// <param name="testSetting"></param>
        /// <returns></returns>
        ErrorCode Open(Server.Base.Session session, ConfigdataEntities context, long testID, out TestSetting testSetting);

        /// <summary>
        /// Close test
        /// </summary>
        /// <param name="sessionID"></param>
        /// <returns></returns>
        ErrorCode Close(System.Guid sessionID);

        /// <summary>
        /// Change Parameter
        /// </summary>
        /// <param name="session"></param>
        /// <param name="context"></param>
        /// <param name="ts"></param>
        /// <returns></returns>
        ErrorCode UpdateSetting(Server.Base.Session session, ConfigdataEntities context, TestSetting ts);

        /// <summary>
        /// check test is using
        /// </summary>
        /// <returns></returns>
        bool IsUnused();

        /// <summary>
        /// start test
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        ErrorCode Start(ConfigdataEntities context);

        /// <summary>
        /// end test
        /// </summary>
        /// <param name="context">dbcontext</param>
        /// <param name="status">testend status</param>
        /// <returns></returns>
        ErrorCode Stop(ConfigdataEntities context, TestRunStatus status = TestRunStatus.FINISHED);

        /// <summary>
        /// cancel test
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        ErrorCode Cancel(ConfigdataEntities context);

        /// <summary>
        /// reset test
        /// </summary>
        /// <param name="context"></param>
        /// <param name="ts"></param>
        /// <returns></returns>
        ErrorCode Reset(ConfigdataEntities context, TestSetting ts);

        /// <summary>
        /// trigger test
        /// </summary>
        /// <param name="context"></param>
        /// <param name="triggerType"></param>
        /// <param name="param"></param>
        /// <param name="testChanged"></param>
        /// <returns></returns>
        ErrorCode TriggerTest(ConfigdataEntities context, int triggerType, object param, out bool testChanged);

        /// <summary>
        /// Ack Alarm
        /// </summary>
        void AckAlarm();

        /// <summary>
        /// getTestSetting
        /// </summary>
        /// <returns></returns>
        TestSetting GetTestSetting();

        /// <summary>
        /// write data
        /// </summary>
        /// <param name="tagIndex"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        ErrorCode WriteData(int tagIndex,double value);

        /// <summary>
        /// send dev message
        /// </summary>
        /// <param name="tagIndex">Device Tag Index</param>
        /// <param name="command">command</param>
        /// <param name="recvMessage"></param>
        /// <returns></returns>
        ErrorCode ExecuteOnDevice(int tagIndex,string command,out string recvMessage);

        /// <summary>
        /// send dev message
        /// </summary>
        /// <param name="devName">Device Name</param>
        /// <param name="command">command</param>
        /// <param name="recvMessage"></param>
        /// <returns></returns>
        ErrorCode ExecuteOnDevice(string devName, string command, out string recvMessage);
    }
}
