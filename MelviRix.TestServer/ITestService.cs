/*
 * Declares the WCF contract through which a client logs in, edits system, backup, mail, condition,
 * device, bench, directory, user and role settings, and opens, runs and reads tests. Login returns
 * the session ID together with the server's Version and a TimeSpan. The session ID then goes back
 * as the first argument of most later operations. Most operations return an ErrorCode and pass
 * their payload through out or ref parameters. A few return void and so report no status at all.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ServiceModel;
using MelviRix.Data.Core;
using MelviRix.Data.Provider;
using MelviRix.LibMailSender;
using MelviRix.Message;
using MelviRix.Test.Base;
using System;
using MelviRix.Test.Condition;

namespace MelviRix.TestServer
{
    /// <summary>
    /// WCF contract for the test server. Apart from Login, CheckDirExistance and
    /// GetSupportedModbusDevList, every operation takes the session ID returned by Login.
    /// The .config files name the contract by this assembly-qualified name, which Mono resolves
    /// without searching every loaded assembly (MelviRix.Message's WPF types cannot load here).
    /// </summary>
    [ServiceContract(ConfigurationName = "MelviRix.TestServer.ITestService, MelviRix.TestServer")]
    public interface ITestService
    {
        // 登入
        [OperationContract]
        ErrorCode Login(Version version, DateTime loginTime, string userName, byte[] password,
            out Guid sessionID, out Version serverVersion, out TimeSpan serverDiffTime);

        // 登出
        [OperationContract]
        ErrorCode Logout(Guid sessionID);

        // 用來發出KeepAlive信號, 若為 Guid.Empty 表示只是為了檢查是否斷線
        [OperationContract]
        void KeepAlive(Guid sessionID);

        #region 通用的函式
        /// <summary>
        /// As with most getters here, the payload comes back through an out parameter, so check the
        /// returned ErrorCode before using info.
        /// </summary>
        [OperationContract]
        ErrorCode GetServerInfo(Guid sessionID, out ServerInfo info);

        [OperationContract]
        ErrorCode GetServerStatus(Guid sessionID, out ServerStatus status);

        /// <summary>
        /// Not marked one-way, so the caller still waits for the reply, but no ErrorCode comes
        /// back; a service-side failure can only reach the client as an exception on the channel.
        /// </summary>
        [OperationContract]
        void RefreshDBContext(Guid sessionID);
        #endregion

        #region 檔案匯出,匯入
        /// <summary>
        /// dbFilePathInServer is a path on the server's file system, not the client's; projectIds
        /// selects which projects are exported to it.
        /// </summary>
        [OperationContract]
        ErrorCode ExportProjects(Guid sessionID, List<long> projectIds, string dbFilePathInServer);

        /// <summary>
        /// Takes the same parameters as ITestServicePlugin.ImportProjects apart from the session
        /// ID, but projectIds is ref here, so the list the caller sends also travels back and may
        /// be replaced by the service's copy.
        /// </summary>
        [OperationContract]
        ErrorCode ImportProjects(Guid sessionID, string dbFilePathInServer,
            long parentID, ref List<long> projectIds, bool overwrite);

        /// <summary>
        /// Like ExportProjects it names a server-side file, but it takes no ID list, so no
        /// selection is passed.
        /// </summary>
        [OperationContract]
        ErrorCode ExportPermits(Guid sessionID, string dbFilePathInServer);

        [OperationContract]
        ErrorCode ImportPermits(Guid sessionID, string dbFilePathInServer);

        /// <summary>
        /// Unlike AddUser and AddRole, this returns no ID for the added permit.
        /// </summary>
        [OperationContract]
        ErrorCode AddSysPermit(Guid sessionID, Permit permit);
        #endregion

        #region 節點相關
        /// <summary>
        /// The lcid default of 2052 is filled in by the C# compiler at each call site that omits
        /// the argument; the service receives it as an ordinary value.
        /// </summary>
        [OperationContract]
        ErrorCode GetNode(Guid sessionID, long id, out Node node, long lcid = 2052);

        /// <summary>
        /// Takes no lcid, unlike GetNode, so the caller cannot pass one for child nodes.
        /// </summary>
        [OperationContract]
        ErrorCode GetSubNodes(Guid sessionID, long parentID, out List<Node> nodes);

        [OperationContract]
        ErrorCode UpdateNode(Guid sessionID, Node node);

        #endregion

        [OperationContract]
        ErrorCode GetSessionInfo(Guid sessionID, out List<string> sessionInfoList);

        #region 系統設定相關

        /// <summary>
        /// GetSystemSetting and SetSystemSetting exchange the same SystemSetting type, so a caller
        /// can read the object, change it and send it back.
        /// </summary>
        [OperationContract]
        ErrorCode GetSystemSetting(Guid sessionID, out SystemSetting setting);

        [OperationContract]
        ErrorCode SetSystemSetting(Guid sessionID, SystemSetting setting);

        /// <summary>
        /// Same read-then-write pairing as the system setting, using BackupSetting.
        /// </summary>
        [OperationContract]
        ErrorCode GetBackupSetting(Guid sessionID, out BackupSetting setting);

        [OperationContract]
        ErrorCode SetBackupSetting(Guid sessionID, BackupSetting setting);

        /// <summary>
        /// Takes no session ID, so it can be called before Login; the path string is passed to the
        /// service as given.
        /// </summary>
        [OperationContract]
        ErrorCode CheckDirExistance(string path);

        #endregion
        #region 條件設定相關

        /// <summary>
        /// Returns void, unlike GetCondition, so the caller gets only the collection and no
        /// ErrorCode to tell failure from an empty result.
        /// </summary>
        [OperationContract]
        void GetConditionList(Guid sessionID,
            out ObservableCollection<ConditionSetting> conditions);

        /// <summary>
        /// addedID is a long, the same type that DeleteCondition and GetCondition take as
        /// conditionID.
        /// </summary>
        [OperationContract]
        ErrorCode AddCondition(Guid sessionID, ConditionSetting condition,
            out long addedID);

        [OperationContract]
        ErrorCode UpdateCondition(Guid sessionID, ConditionSetting condition);

        [OperationContract]
        ErrorCode DeleteCondition(Guid sessionID, long conditionID);

        [OperationContract]
        ErrorCode GetCondition(Guid sessionID, long conditionID,
            out ConditionSetting condition);
        #endregion
        #region 設備設定相關
        /// <summary>
        /// Takes no session ID, so the supported device list can be read without a login.
        /// </summary>
        [OperationContract]
        ErrorCode GetSupportedModbusDevList(out ObservableCollection<ModbusDeviceInfo> devices);

        /// <summary>
        /// Returns void like GetConditionList, so no status comes back with the collection.
        /// </summary>
        [OperationContract]
        void GetDeviceList(Guid sessionID,
            out ObservableCollection<DeviceSetting> devices);

        [OperationContract]
        ErrorCode AddDevice(Guid sessionID, DeviceSetting device, out long addedID);

        [OperationContract]
        ErrorCode UpdateDevice(Guid sessionID, DeviceSetting device);

        // 有些value不能調整, 如名稱, 類型, Silence的時間
        [OperationContract]
        ErrorCode UpdateDeviceInfo(Guid sessionID, DeviceSetting device);

        [OperationContract]
        ErrorCode DeleteDevice(Guid sessionID, long deviceID);

        [OperationContract]
        ErrorCode GetDevice(Guid sessionID, long deviceID, out DeviceSetting device);

        /// <summary>
        /// CanSearchDevice, SearchDevices and GetSearchedDevices are all keyed by the devTypeName
        /// string, so a caller that checks, starts and collects a search must pass the same name to
        /// all three.
        /// </summary>
        [OperationContract]
        ErrorCode CanSearchDevice(Guid sessionID, string devTypeName, out bool canSearch);

        [OperationContract]
        ErrorCode SearchDevices(Guid sessionID, string devTypeName);

        [OperationContract]
        ErrorCode GetSearchedDevices(Guid sessionID, string devTypeName,
            out List<DeviceBasicInfo> devices);

        /// <summary>
        /// The returned testID is the value StopTestDevice needs, so the caller must keep it to end
        /// the run.
        /// </summary>
        [OperationContract]
        ErrorCode StartTestDevice(Guid sessionID, TestSetting mockSetting, out long testID);

        [OperationContract]
        ErrorCode StopTestDevice(Guid sessionID, long testID);

        /// <summary>
        /// The dictionary maps long keys to int counts; GetChannelRefNumList narrows the same kind
        /// of map to one deviceID.
        /// </summary>
        [OperationContract]
        ErrorCode GetDeviceRefNumList(Guid sessionID, out Dictionary<long, int> refNumList);

        [OperationContract]
        ErrorCode GetChannelRefNumList(Guid sessionID, long deviceID, out Dictionary<long, int> refNumList);

        #endregion

        #region 實驗系統設定相關
        /// <summary>
        /// Returns void, so a failed read cannot be told apart from an empty bench list.
        /// </summary>
        [OperationContract]
        void GetBenchList(Guid sessionID,
            out ObservableCollection<BenchSetting> benchs);

        [OperationContract]
        ErrorCode AddBench(Guid sessionID, BenchSetting bench, out long addedID);

        [OperationContract]
        ErrorCode UpdateBench(Guid sessionID, BenchSetting bench);

        [OperationContract]
        ErrorCode DeleteBench(Guid sessionID, long benchID);

        [OperationContract]
        ErrorCode GetBench(Guid sessionID, long benchID, out BenchSetting bench);

        #endregion

        #region 專案相關

        /// <summary>
        /// Same long-to-int map shape as the device and channel variants, scoped to one benchID.
        /// </summary>
        [OperationContract]
        ErrorCode GetTerminalRefNumList(Guid sessionID, long benchID, out Dictionary<long, int> refNumList);

        /// <summary>
        /// Returns void and takes the same lcid default as GetNode.
        /// </summary>
        [OperationContract]
        void GetDirectoryList(Guid sessionID, long parentID,
            out List<TestDirectory> dirs, long lcid = 2052);

        [OperationContract]
        ErrorCode AddDirectory(Guid sessionID, TestDirectory dir, out long addedID);

        [OperationContract]
        ErrorCode UpdateDirectory(Guid sessionID, TestDirectory dir);

        [OperationContract]
        ErrorCode DeleteDirectory(Guid sessionID, long dirID);

        [OperationContract]
        ErrorCode GetDirectory(Guid sessionID, long dirID,
            out TestDirectory dir, long lcid = 2052);

        /// <summary>
        /// Looks the directory up by a node ID instead of a directory ID, and takes no lcid, unlike
        /// GetDirectory.
        /// </summary>
        [OperationContract]
        ErrorCode GetDirectoryByNodeID(Guid sessionID, long nodeID,
            out TestDirectory dir);
        #endregion

        #region 試驗設定相關
        /// <summary>
        /// Returns a TestSetting, the same type GetProject and OpenTest return.
        /// </summary>
        [OperationContract]
        ErrorCode GetItemByRefID(Guid sessionID, long refId,
            out TestSetting setting);

        [OperationContract]
        ErrorCode DeleteProject(Guid sessionID, long projectID);

        [OperationContract]
        ErrorCode GetProject(Guid sessionID, long projectID,
            out TestSetting project);

        /// <summary>
        /// Takes a whole TestSetting, as UpdateTest does.
        /// </summary>
        [OperationContract]
        ErrorCode UpdateProject(Guid sessionID, TestSetting project);
        #endregion

        #region 訊息相關

        /// <summary>
        /// startNo and endNo are passed by value here, unlike the ref ranges of GetTestData, so the
        /// caller never learns whether its range was changed.
        /// </summary>
        [OperationContract]
        ErrorCode GetInstantMessage(Guid sessionID, long startNo, long endNo,
            out List<InstantMessage> messageList);

        [OperationContract]
        ErrorCode GetInstantMessageByTime(Guid sessionID, DateTime startTime,
            out List<InstantMessage> messageList);

        [OperationContract]
        ErrorCode GetStringRes(Guid sessionID, out List<StringRes> stringList);

        /// <summary>
        /// The EmailServer is passed in explicitly, so a mail server can be tried before it is
        /// stored with SaveEmailAlertConfig. The mail result comes back in the separate mailCode,
        /// apart from the returned ErrorCode.
        /// </summary>
        [OperationContract]
        ErrorCode SendTestMailMsg(Guid sessionID, string emailAddr,
            EmailServer emailServer,
            out EmailCode mailCode);

        /// <summary>
        /// Its three out values have the same types and order as the three inputs of
        /// SaveEmailAlertConfig.
        /// </summary>
        [OperationContract]
        ErrorCode GetEmailAlertConfig(Guid sessionID, out EmailServer server,
            out string sendTo, out MailAlertSetting alarmSetting);

        // 設定 SMTP server 設定
        [OperationContract]
        ErrorCode SaveEmailAlertConfig(Guid sessionID, EmailServer server,
            string sendTo, MailAlertSetting alarmSetting);

        #endregion

        #region 使用者相關

        [OperationContract]
        ErrorCode AddUser(Guid sessionID, User user, out long addedUserId);

        [OperationContract]
        ErrorCode UpdateUser(Guid sessionID, User user);

        /// <summary>
        /// Takes the whole User rather than a user ID and password pair.
        /// </summary>
        [OperationContract]
        ErrorCode ChangePassword(Guid sessionID, User user);

        [OperationContract]
        ErrorCode DeleteUser(Guid sessionID, long userId);

        [OperationContract]
        ErrorCode GetUserList(Guid sessionID, out ObservableCollection<User> users);

        /// <summary>
        /// Looks permissions up by user name rather than by user ID, and GetRolePermission does the
        /// same for role names.
        /// </summary>
        [OperationContract]
        ErrorCode GetUserPermission(Guid sessionID, string userName,
            out ObservableCollection<Permit> permissions);

        [OperationContract]
        ErrorCode AddRole(Guid sessionID, Role role, out long addedRoleId);

        [OperationContract]
        ErrorCode UpdateRole(Guid sessionID, Role role);

        [OperationContract]
        ErrorCode DeleteRole(Guid sessionID, long roleId);

        /// <summary>
        /// Has the same lcid default as GetNode.
        /// </summary>
        [OperationContract]
        ErrorCode GetRoleList(Guid sessionID, out ObservableCollection<Role> roles,
            long lcid = 2052);

        [OperationContract]
        ErrorCode GetRolePermission(Guid sessionID, string roleName,
            out ObservableCollection<Permit> permissions);

        [OperationContract]
        ErrorCode GetPermissionList(Guid sessionID,
            out ObservableCollection<Permit> permissions);
        #endregion

        #region 試驗列表及狀態相關
        [OperationContract]
        ErrorCode GetProjectList(Guid sessionID, long parentID,
            out List<TestNode> settingList);

        [OperationContract]
        ErrorCode GetTestList(Guid sessionID, long parentID,
            out List<TestNode> settingList);

        [OperationContract]
        ErrorCode GetRunningTestList(Guid sessionID,
            out List<TestNode> settingList);

        /// <summary>
        /// testID returns the new test's ID; the lifecycle operations below take that ID.
        /// </summary>
        [OperationContract]
        ErrorCode AddTest(Guid sessionID, TestSetting test, out long testID);

        [OperationContract]
        ErrorCode UpdateTest(Guid sessionID, TestSetting test);

        /// <summary>
        /// Has the same signature as UpdateTest, so only the operation name decides which of the
        /// two behaviours the server applies.
        /// </summary>
        [OperationContract]
        ErrorCode UpdateTestSilently(Guid sessionID, TestSetting test);

        [OperationContract]
        ErrorCode DeleteTest(Guid sessionID, long testID);

        [OperationContract]
        ErrorCode GetTestNode(Guid sessionID, long testID, out TestNode setting);

        /// <summary>
        /// Takes no testType, unlike OpenTest.
        /// </summary>
        [OperationContract]
        ErrorCode GetOpenedTestSetting(Guid sessionID, long testID,
            out TestSetting testSetting);

        [OperationContract]
        ErrorCode OpenTest(Guid sessionID, long testID, long testType,
            out TestSetting testSetting);

        [OperationContract]
        ErrorCode CloseTest(Guid sessionID, long testID);

        [OperationContract]
        ErrorCode StartTest(Guid sessionID, long testID);

        [OperationContract]
        ErrorCode StopTest(Guid sessionID, long testID);

        [OperationContract]
        ErrorCode PauseTest(Guid sessionID, long testID);

        [OperationContract]
        ErrorCode ResumeTest(Guid sessionID, long testID);

        [OperationContract]
        ErrorCode CancelTest(Guid sessionID, long testID);

        /// <summary>
        /// Takes a whole TestSetting instead of a testID, unlike the other lifecycle operations.
        /// </summary>
        [OperationContract]
        ErrorCode ResetTest(Guid sessionID, TestSetting test);

        /// <summary>
        /// param is typed object, so its runtime type must be one the WCF serializer knows, or the
        /// message cannot be built.
        /// </summary>
        [OperationContract]
        ErrorCode TriggerTest(Guid sessionID, long testID, int triggerType, object param);

        [OperationContract]
        ErrorCode GetTestAlarmHold(Guid sessionID, long testID, out bool alarmHold);

        [OperationContract]
        ErrorCode AckTestAlarm(Guid sessionID, long testID);
        #endregion

        #region 試驗資料相關

        // 取得試驗狀態
        [OperationContract]
        ErrorCode GetTestStatus(Guid sessionID, long testID,
            out TestRunStatus status);

        // 取得設備狀態
        [OperationContract]
        ErrorCode GetTestDevState(Guid sessionID, long testID,
            out List<DeviceCommStatus> statusList);

        /// <summary>
        /// startNo and endNo are ref, so the range the caller asks for can come back changed; read
        /// them after the call rather than assume the request was met as sent.
        /// </summary>
        [OperationContract]
        ErrorCode GetTestData(Guid sessionID, long testID,
            ref long startNo, ref long endNo, out MemDataProvider data);

        /// <summary>
        /// Same ref range as GetTestData, but the data arrives as a raw byte array instead of a
        /// MemDataProvider.
        /// </summary>
        [OperationContract]
        ErrorCode GetTestRawData(Guid sessionID, long testID,
            ref long startNo, ref long endNo, out byte[] dataBuf);

        // 取得所有試驗單一時間序列資料, 將全部資料存入 data 中
        [OperationContract]
        ErrorCode GetTestAllData(Guid sessionID, long testID,
            out MemDataProvider data);

        /// <summary>
        /// Its out values are longs of the same kind that GetTestData takes by ref.
        /// </summary>
        [OperationContract]
        // 取得所有試驗單一時間序列資料, 將起始資料序號存入 startNo, 最後資料序號存入 endNo
        ErrorCode GetTestDataRange(Guid sessionID, long testID, out long startNo,
            out long endNo);

        [OperationContract]
        // 給Dual Series的試驗取得一時間範圍之Series1及Series2資料, 用於OverlayView,
        // OverlayView會呼叫到本函式五次, 只有第一次呼叫此函式時, Index Tag會跟Y Tag同步改變, 
        // OverlayView之切割區域會影響到其內部繪圖區左右兩側之Y Tag值及Index Tag之值,
        // 故在OverlayView其內部呼叫GetDualTestData()五次, 只有第一次呼叫GetDualTestData()時, 
        // OverlayView之另一物件SplitableDualSeriesDisplayData之Series2資料會有重心調整量, 
        // OverlayView將Series2之重心調整量送給SplitableDualSeriesDisplayData, 
        // 之後SplitableDualSeriesDisplayData於送Series2資料給其Y Graph時, 
        // 會將Series2之時間資料依重心調整量進行調整, 如Series2超出此時間範圍外, 呼叫
        // SplitableDualSeriesTestProject::GetDualTestData()時, 會取得Series2新的時間範圍資料,
        // 新時間範圍送給SplitableDualSeriesDisplayData覆蓋
        ErrorCode GetDualTestData(Guid sessionID, long testID,
            ref long startNo, ref long endNo, out MemDataProvider data);

        [OperationContract]
        // 給Dual Series的試驗取得一時間範圍之Series1及Series2資料,
        // 用於OverlayView呼叫
        ErrorCode GetDualTestRawData(Guid sessionID, long testID,
            ref long startNo, ref long endNo, out byte[] dataBuf);

        [OperationContract]
        // 給Dual Series的試驗取得Series1及Series2全部資料, 
        // 用於OverlayView中需多次呼叫
        ErrorCode GetDualTestAllData(Guid sessionID, long testID,
            out MemDataProvider data);

        [OperationContract]
        // 給Dual Series的試驗取得Series1及Series2全部時間範圍,
        // 用於OverlayView中需多次呼叫
        ErrorCode GetDualTestDataRange(Guid sessionID, long testID,
            out long startNo, out long endNo);

        /// <summary>
        /// The mark range uses ref int indices, not the long numbers used for test data, and can
        /// also come back changed.
        /// </summary>
        [OperationContract]
        ErrorCode GetTestMark(Guid sessionID, long testID,
            ref int startIndex, ref int endIndex, out List<DataMark> marks);

        [OperationContract]
        ErrorCode AppendTestMark(Guid sessionID, long testID, DataMark mark);

        /// <summary>
        /// Marks are removed by a groupMask together with a start and end value, not by one mark's
        /// identity.
        /// </summary>
        [OperationContract]
        ErrorCode DeleteTestMark(Guid sessionID, long testID, long groupMask,
            long start, long end);

        /// <summary>
        /// The display setting travels as an opaque byte array; the contract gives it no structure,
        /// so the writer and GetTestDisplaySetting must agree on its format.
        /// </summary>
        [OperationContract]
        ErrorCode UpdateTestDisplaySetting(Guid sessionID, long testID,
            byte[] displaySetting);

        [OperationContract]
        ErrorCode GetTestDisplaySetting(Guid sessionID, long testID,
            out byte[] displaySetting);

        /// <summary>
        /// startNo and reqNum are plain ints in, while totalNum comes back separately from
        /// testList.
        /// </summary>
        [OperationContract]
        ErrorCode SearchTest(Guid sessionID, SearchSetting setting,
            int startNo, int reqNum, out List<TestNode> testList, out int totalNum);

        #endregion

        #region 備份相關

        [OperationContract]
        ErrorCode BackupImmediately(Guid sessionID);

        #endregion

        #region 手動介入

        /// <summary>
        /// Writes one double to a tag chosen by its index within the given test.
        /// </summary>
        [OperationContract]
        ErrorCode WriteTestData(
            Guid sessionID, long testID, int tagIndex, double value);

        /// <summary>
        /// The command is sent as a string, and the reply comes back in recvMessage;
        /// ExecuteOnDevice picks its target by device name instead of tag index.
        /// </summary>
        [OperationContract]
        ErrorCode ExecuteOnTag(Guid sessionID, long testID, int tagIndex,
            string command, out string recvMessage);

        [OperationContract]
        ErrorCode ExecuteOnDevice(Guid sessionID, long testID, string devName,
            string command, out string recvMessage);

        #endregion
    }
}
