using System;
using System.Collections.Generic;
using System.ServiceModel;

using MelviRix.Data.Core;
using MelviRix.Data.Provider;
using MelviRix.LibMailSender;
using MelviRix.Message;
using MelviRix.Test.Base;
using System.Collections.ObjectModel;
using MelviRix.Test.Condition;


namespace MelviRix.TestServer
{
    /// <summary>
    /// WCF proxy for ITestService built on ClientBase. Every call except CheckDirExistance and
    /// GetSupportedModbusDevList passes the session ID held here, so the server ties each request
    /// to the login that produced that ID. One instance holds one session, and the ID is read and
    /// written without locking.
    /// </summary>
    public class TestServiceClient : ClientBase<ITestService>, IDisposable
    {
        /// <summary>
        /// Holds the result of the most recent call made through this instance, so it is
        /// overwritten by each call. A caller that shares the client across threads may read
        /// another call's code here.
        /// </summary>
        public ErrorCode LastErrorCode { get; private set; }

        /// <summary>
        /// Guid.Empty means no session: it is set by the uri constructor and by Logout, and Login
        /// replaces it only on success.
        /// </summary>
        private Guid sessionID;
        /// <summary>
        /// 获取当前客户端的会话 ID。
        /// </summary>
        public Guid SessionID
        {
            get { return sessionID; }
        }

        /// <summary>
        /// 无参构造函数，用于生成特定的客户端实例。
        /// </summary>
        public TestServiceClient(){ }
        
        /// <summary>
        /// 通过通用资源标识符和基于 WCF 配置文件（App.config）的默认构造函数，生成 TestServiceClient 实例。
        /// </summary>
        /// <param name="uri">通用资源标识符。</param>
        public TestServiceClient(string uri)
            : base("TestService", uri)
        {
            this.sessionID = Guid.Empty;
            this.LastErrorCode = ErrorCode.None;
        }

        /// <summary>
        /// 通过通用资源标识符、会话 ID 和基于 WCF 配置文件（App.config）的默认构造函数，生成 TestServiceClient 实例。
        /// </summary>
        /// <param name="uri">通用资源标识符。</param>
        /// <param name="sessionID">会话 ID。</param>
        public TestServiceClient(string uri, Guid sessionID)
            : base("TestService", uri)
        {
            // Reuses a session obtained elsewhere, for example by an earlier client, without
            // calling Login. Whether the ID is still valid is known only when the first call
            // returns.
            this.sessionID = sessionID;
            this.LastErrorCode = ErrorCode.None;
        }

        /// <summary>
        /// 使用指定的登录信息来登录远程的 TestServer 通讯服务。
        /// </summary>
        /// <param name="version">使用的客户端版本。</param>
        /// <param name="loginTime">登录时间。</param>
        /// <param name="userName">登录用户名。</param>
        /// <param name="password">登录用户密码。</param>
        /// <param name="serverVersion">返回的远程服务器版本信息。</param>
        /// <param name="serverDiffTime">返回的服务器时间与登录时间之间的差值。</param>
        /// <returns>返回登录过程的错误代码。</returns>
        public ErrorCode Login(Version version, DateTime loginTime, string userName, byte[] password, out Version serverVersion, out TimeSpan serverDiffTime)
        {
            Guid newSessionID;

            // Overwrites LastErrorCode even when the login fails. The out parameters are filled by
            // the channel whatever the result.
            LastErrorCode = Channel.Login(version, loginTime, userName, password, out newSessionID, out serverVersion, out serverDiffTime);
            // Only a successful login replaces the session. A failed login keeps any previous
            // session ID, so a client that was built with a session stays usable after a failed
            // retry.
            if (LastErrorCode == ErrorCode.None)
            {
                sessionID = newSessionID;
            }

            return LastErrorCode;
        }

        /// <summary>
        /// 登出当前会话。
        /// 登出后，与服务器的远程调用无法进行，必须等待客户端重新登录。
        /// </summary>
        /// <returns>返回登出过程的错误代码。</returns>
        public ErrorCode Logout()
        {
            // The server is told which session to end before the local ID is cleared. Reversing
            // the two lines would send Guid.Empty.
            LastErrorCode = Channel.Logout(sessionID);
            // Cleared unconditionally, even when the server returns an error or the session was
            // already gone. Later calls then carry Guid.Empty until Login succeeds again.
            sessionID = Guid.Empty;
            return LastErrorCode;
        }

        /// <summary>
        /// 向服务器发送保活请求。
        /// </summary>
        public void KeepAlive()
        {
            Channel.KeepAlive(sessionID);
        }

        /// <summary>
        /// 获取 TestServer 服务的基本信息。
        /// </summary>
        /// <param name="info">服务端返回的 TestServer 信息。</param>
        /// <returns>返回处理过程的错误代码。</returns>
        public ErrorCode GetServerInfo(out ServerInfo info)
        {
            LastErrorCode = Channel.GetServerInfo(sessionID, out info);
            return LastErrorCode;
        }

        /// <summary>
        /// 获取 TestServer 服务的运行状态。
        /// </summary>
        /// <param name="status">服务端返回的 TestServer 服务的运行状态。</param>
        /// <returns>返回处理过程的错误代码。</returns>
        public ErrorCode GetServerStatus(out ServerStatus status)
        {
            LastErrorCode = Channel.GetServerStatus(sessionID, out status);
            return this.LastErrorCode;
        }
        
        /// <summary>
        /// 刷新远程数据库上下文。
        /// 给运维客户端用。
        /// </summary>
        public void RefreshDBContext()
        {
            Channel.RefreshDBContext(sessionID);
        }

        /// <summary>
        /// 导出一系列项目的配置至数据库文件。
        /// </summary>
        /// <param name="projectIds">项目节点编号列表。</param>
        /// <param name="dbFilePathInServer">数据库文路径，是服务端文件系统的路径名。</param>
        /// <returns>处理结果代码。</returns>
        public ErrorCode ExportProjects(List<long> projectIds, string dbFilePathInServer)
        {
            LastErrorCode = Channel.ExportProjects(sessionID, projectIds, dbFilePathInServer);
            return LastErrorCode;
        }

        /// <summary>
        /// 从数据库文件导入一系列项目的配置。
        /// </summary>
        /// <param name="dbFilePathInServer">数据库文路径，是服务端文件系统的路径名。</param>
        /// <param name="parentID">父节点编号。</param>
        /// <param name="projectIds">项目节点编号列表。</param>
        /// <param name="overwrite">如果遇到已有的同名项目是否覆盖。</param>
        /// <returns>处理结果代码。</returns>
        public ErrorCode ImportProjects(string dbFilePathInServer, long parentID, ref List<long> projectIds, bool overwrite)
        {
            LastErrorCode = Channel.ImportProjects(sessionID, dbFilePathInServer, parentID, ref projectIds, overwrite);
            return LastErrorCode;
        }

        /// <summary>
        /// 导出权限配置至数据库文件。
        /// </summary>
        /// <param name="dbFilePathInServer">数据库文路径，是服务端文件系统的路径名。</param>
        public ErrorCode ExportPermits(string dbFilePathInServer)
        {
            LastErrorCode = Channel.ExportPermits(sessionID, dbFilePathInServer);
            return LastErrorCode;
        }
        
        /// <summary>
        /// 导入权限配置文件将会覆盖用户、角色、权限的配置。
        /// </summary>
        /// <param name="dbFilePathInServer">数据库文路径，是服务端文件系统的路径名。</param>
        public ErrorCode ImportPermits(string dbFilePathInServer)
        {
            LastErrorCode = Channel.ImportPermits(sessionID, dbFilePathInServer);
            return LastErrorCode;
        }


        #region 测试目录管理（PC 客户端专用）
        /// <summary>
        /// 获取指定编号的目录。
        /// </summary>
        /// <param name="id">指定的节点主键 ID。</param>
        /// <param name="node">按所用语言返回节点信息。</param>
        /// <param name="lcid">语言编号。</param>
        /// <returns>处理过程的错误代码。</returns>
        public ErrorCode GetNode(Int64 id, out Node node, Int64 lcid = 2052L)
        {
            LastErrorCode = Channel.GetNode(sessionID, id, out node, lcid);
            return LastErrorCode;
        }

        /// <summary>
        /// 获取指定父节点的子节点列表。
        /// </summary>
        /// <param name="parentID">父节点编号。</param>
        /// <param name="nodes">返回的子节点列表。</param>
        /// <returns>处理过程的错误代码。</returns>
        public ErrorCode GetSubNodes(Int64 parentID, out List<Node> nodes)
        {
            LastErrorCode = Channel.GetSubNodes(sessionID, parentID, out nodes);
            return LastErrorCode;
        }

        /// <summary>
        /// 更新节点。
        /// </summary>
        /// <param name="node">节点。</param>
        /// <returns>处理过程的错误代码。</returns>
        public ErrorCode UpdateNode(Node node)
        {
            LastErrorCode = Channel.UpdateNode(sessionID, node);
            return LastErrorCode;
        }

        #endregion

        #region 客户端系统（PC/ APP）
        /// <summary>
        /// 获取服务端的会话信息。
        /// </summary>
        /// <param name="sessionInfoList">会话信息列表。</param>
        /// <returns>处理过程的错误代码。</returns>
        public ErrorCode GetSessionInfo(out List<string> sessionInfoList)
        {
            LastErrorCode = Channel.GetSessionInfo(sessionID, out sessionInfoList);
            return LastErrorCode;
        }

        /// <summary>
        /// 获取系统配置。
        /// </summary>
        /// <param name="setting">服务端返回的系统配置。</param>
        /// <returns>处理过程的错误代码。</returns>
        public ErrorCode GetSystemSetting(out SystemSetting setting)
        {
            LastErrorCode = Channel.GetSystemSetting(sessionID, out setting);
            return LastErrorCode;
        }

        /// <summary>
        /// 设置系统配置。
        /// </summary>
        /// <param name="setting">新的系统配置。</param>
        /// <returns>处理过程的错误代码。</returns>
        public ErrorCode SetSystemSetting(SystemSetting setting)
        {
            LastErrorCode = Channel.SetSystemSetting(sessionID, setting);
            return LastErrorCode;
        }
        
        /// <summary>
        /// 获取备份设置。
        /// </summary>
        /// <param name="setting">服务端返回的备份设置。</param>
        /// <returns>处理过程的错误代码。</returns>
        public ErrorCode GetBackupSetting(out BackupSetting setting)
        {
            LastErrorCode = Channel.GetBackupSetting(sessionID, out setting);
            return LastErrorCode;
        }

        /// <summary>
        /// 设置备份配置。
        /// </summary>
        /// <param name="setting">新的备份设置。</param>
        /// <returns>处理过程的错误代码。</returns>
        public ErrorCode SetBackupSetting(BackupSetting setting)
        {
            LastErrorCode = Channel.SetBackupSetting( sessionID, setting);
            return LastErrorCode;
        }

        /// <summary>
        /// 检查指定的文件夹是否存在。
        /// </summary>
        /// <param name="path">文件夹路径名。</param>
        /// <returns>返回处理过程的错误代码。</returns>
        public ErrorCode CheckDirExistance(string path)
        {
            LastErrorCode = Channel.CheckDirExistance(path);
            return LastErrorCode;
        }
        #endregion

        #region 仪表异常配置设置（PC 客户端专用）
        /// <summary>
        /// 获取异常配置列表。
        /// </summary>
        /// <param name="conditions">返回的异常配置列表。</param>
        public void GetConditionList(out ObservableCollection<ConditionSetting> conditions)
        {
            Channel.GetConditionList(sessionID, out conditions);
        }

        /// <summary>
        /// 添加一个异常配置。
        /// </summary>
        /// <param name="condition">新的异常配置。</param>
        /// <param name="addedID">返回插入的数据库记录主键 ID。</param>
        /// <returns>返回处理过程的错误代码。</returns>
        public ErrorCode AddCondition(ConditionSetting condition, out Int64 addedID)
        {
            LastErrorCode = Channel.AddCondition(sessionID, condition, out addedID);
            return LastErrorCode;
        }

        /// <summary>
        /// 更新一个异常配置。
        /// </summary>
        /// <param name="condition">异常配置。</param>
        /// <returns>返回处理过程的错误代码。</returns>
        public ErrorCode UpdateCondition(ConditionSetting condition)
        {
            LastErrorCode = Channel.UpdateCondition(sessionID, condition);
            return LastErrorCode;
        }

        /// <summary>
        /// 删除一个异常配置。
        /// </summary>
        /// <param name="conditionID">异常配置主键编号。</param>
        /// <returns>返回处理过程的错误代码。</returns>
        public ErrorCode DeleteCondition(Int64 conditionID)
        {
            LastErrorCode = Channel.DeleteCondition(sessionID, conditionID);
            return LastErrorCode;
        }

        /// <summary>
        /// 获取指定主键编号的异常配置内容。
        /// </summary>
        /// <param name="conditionID">异常配置主键编号。</param>
        /// <param name="condition">返回的异常配置。</param>
        /// <returns>返回处理过程的错误代码。</returns>
        public ErrorCode GetCondition(Int64 conditionID, out ConditionSetting condition)
        {
            LastErrorCode = Channel.GetCondition(sessionID, conditionID, out condition);
            return LastErrorCode;
        }
        #endregion

        #region 仪表设备配置设置（PC 客户端专用）

        /// <summary>
        /// 查询 Modbus 设备列表。
        /// </summary>
        /// <param name="devices">Modbus 设备列表。</param>
        /// <returns>返回处理过程的错误代码。</returns>
        public ErrorCode GetSupportedModbusDevList(
            out ObservableCollection<ModbusDeviceInfo> devices)
        {
            // Sends no session ID, like CheckDirExistance.
            LastErrorCode = Channel.GetSupportedModbusDevList(out devices);
            return LastErrorCode;
        }

        /// <summary>
        /// 查询所有仪表设备的列表。
        /// </summary>
        /// <param name="devices">当前配置的仪表设备的列表。</param>
        public void GetDeviceList(out ObservableCollection<DeviceSetting> devices)
        {
            Channel.GetDeviceList(sessionID, out devices);
            LastErrorCode = ErrorCode.None;
        }

        /// <summary>
        /// 添加一个仪表设备。
        /// </summary>
        /// <param name="device">新的仪表设备。</param>
        /// <param name="addedID">返回插入的数据库记录主键 ID。</param>
        /// <returns>返回处理过程的错误代码。</returns>
        public ErrorCode AddDevice(DeviceSetting device, out Int64 addedID)
        {
            LastErrorCode = Channel.AddDevice(sessionID, device, out addedID);
            return LastErrorCode;
        }

        /// <summary>
        /// 更新一个仪表设备。
        /// </summary>
        /// <param name="device">仪表设备。</param>
        /// <returns>返回处理过程的错误代码。</returns>
        public ErrorCode UpdateDevice(DeviceSetting device)
        {
            LastErrorCode = Channel.UpdateDevice(sessionID, device);
            return LastErrorCode;
        }

        /// <summary>
        /// 更新一个仪表设备信息。
        /// </summary>
        /// <param name="device">仪表设备。</param>
        /// <returns>返回处理过程的错误代码。</returns>
        public ErrorCode UpdateDeviceInfo(DeviceSetting device)
        {
            LastErrorCode = Channel.UpdateDeviceInfo(sessionID, device);
            return LastErrorCode;
        }

        /// <summary>
        /// 删除一个仪表设备。
        /// </summary>
        /// <param name="deviceID">仪表设备主键编号。</param>
        /// <returns>返回处理过程的错误代码。</returns>
        public ErrorCode DeleteDevice(Int64 deviceID)
        {
            LastErrorCode = Channel.DeleteDevice(sessionID, deviceID);
            return LastErrorCode;
        }

        /// <summary>
        /// 获取指定主键编号的仪表设备的配置内容。
        /// </summary>
        /// <param name="deviceID">仪表设备主键编号。</param>
        /// <param name="device">返回的仪表设备的配置内容。</param>
        /// <returns>返回处理过程的错误代码。</returns>
        public ErrorCode GetDevice(Int64 deviceID, out DeviceSetting device)
        {
            LastErrorCode = Channel.GetDevice(sessionID, deviceID, out device);
            return LastErrorCode;
        }

        /// <summary>
        /// 查询指定设备类型是否支持搜索功能。
        /// </summary>
        /// <param name="devTypeName">指定的设备类型名称。</param>
        /// <param name="canSearch">返回是否支持搜索功能。</param>
        public ErrorCode CanSearchDevice(string devTypeName, out bool canSearch)
        {
            LastErrorCode = Channel.CanSearchDevice(sessionID, devTypeName, out canSearch);
            return LastErrorCode;
        }

        /// <summary>
        /// 搜索在网络中可用的指定类型的设备。
        /// </summary>
        /// <param name="devTypeName">指定的设备类型名称。</param>
        public ErrorCode SearchDevices(string devTypeName)
        {
            LastErrorCode = Channel.SearchDevices(sessionID, devTypeName);
            return LastErrorCode;
        }

        /// <summary>
        /// 获取搜索到的指定类型的设备。
        /// </summary>
        /// <param name="devTypeName">指定的设备类型名称。</param>
        /// <param name="devices">搜索到设备的基本信息返回值。</param>
        public ErrorCode GetSearchedDevices(string devTypeName, out List<DeviceBasicInfo> devices)
        {
            LastErrorCode = Channel.GetSearchedDevices(sessionID, devTypeName, out devices);
            return LastErrorCode;
        }

        /// <summary>
        /// 启动设备测试。
        /// </summary>
        /// <param name="mockSetting">用于设备测试的测试配置。</param>
        /// <param name="testID">返回的测试 ID。</param>
        /// <returns>处理结果代码。</returns>
        public ErrorCode StartTestDevice(TestSetting mockSetting, out Int64 testID)
        {
            LastErrorCode = Channel.StartTestDevice(sessionID, mockSetting, out testID);
            return LastErrorCode;
        }

        /// <summary>
        /// 结束设备测试。
        /// </summary>
        /// <param name="testID">测试 ID。</param>
        /// <returns>处理结果代码。</returns>
        public ErrorCode StopTestDevice(Int64 testID)
        {
            LastErrorCode = Channel.StopTestDevice(sessionID, testID);
            return LastErrorCode;
        }

        /// <summary>
        /// 获取设备引用统计情况。
        /// </summary>
        /// <param name="refNumList">设备 ID 与引用计数的字典。</param>
        /// <returns>处理过程的错误代码。</returns>
        public ErrorCode GetDeviceRefNumList(out Dictionary<Int64, int> refNumList)
        {
            LastErrorCode = Channel.GetDeviceRefNumList(sessionID, out refNumList);
            return LastErrorCode;
        }

        /// <summary>
        /// 获取指定设备的通道引用统计情况。
        /// </summary>
        /// <param name="deviceID">设备编号。</param>
        /// <param name="refNumList">通道编号与引用计数的字典-返回。</param>
        /// <returns>处理过程的错误代码。</returns>
        public ErrorCode GetChannelRefNumList(Int64 deviceID, out Dictionary<Int64, int> refNumList)
        {
            LastErrorCode = Channel.GetChannelRefNumList(sessionID, deviceID, out refNumList);
            return LastErrorCode;
        }
        #endregion

        #region 试验台管理（PC 客户端专用）

        /// <summary>
        /// 返回当前配置的实验台列表。
        /// </summary>
        /// <param name="benchs">当前配置的实验台列表。</param>
        public void GetBenchList(out ObservableCollection<BenchSetting> benchs)
        {
            Channel.GetBenchList(sessionID, out benchs);
            LastErrorCode = ErrorCode.None;
        }

        /// <summary>
        /// 添加新配置的实验台。
        /// </summary>
        /// <param name="bench">新的实验台。</param>
        /// <param name="addedID">返回插入的数据库记录主键 ID。</param>
        /// <returns>返回处理过程的错误代码。</returns>
        public ErrorCode AddBench(BenchSetting bench, out Int64 addedID)
        {
            LastErrorCode = Channel.AddBench(sessionID, bench, out addedID);
            return LastErrorCode;
        }

        /// <summary>
        /// 更新实验台。
        /// </summary>
        /// <param name="bench">实验台。</param>
        /// <returns>返回处理过程的错误代码。</returns>
        public ErrorCode UpdateBench(BenchSetting bench)
        {
            LastErrorCode = Channel.UpdateBench(sessionID, bench);
            return LastErrorCode;
        }

        /// <summary>
        /// 删除实验台，同时检查是否有关联对象以决定是否允许删除。
        /// </summary>
        /// <param name="benchID">实验台主键编号。</param>
        /// <returns>返回处理过程的错误代码。</returns>
        public ErrorCode DeleteBench(Int64 benchID)
        {
            LastErrorCode = Channel.DeleteBench(sessionID, benchID);
            return LastErrorCode;
        }

        /// <summary>
        /// 返回指定主键编号的实验台。
        /// </summary>
        /// <param name="benchID">实验台主键编号。</param>
        /// <param name="bench">实验台。</param>
        /// <returns>返回处理过程的错误代码。</returns>
        public ErrorCode GetBench(Int64 benchID, out BenchSetting bench)
        {
            LastErrorCode = Channel.GetBench(sessionID, benchID, out bench);
            return LastErrorCode;
        }

        /// <summary>
        /// 获取指定实验台的终端引用统计情况。
        /// </summary>
        /// <param name="benchID">实验台主键编号。</param>
        /// <param name="refNumList">终端 ID 与引用计数的字典。</param>
        /// <returns>处理过程的错误代码。</returns>
        public ErrorCode GetTerminalRefNumList(Int64 benchID, out Dictionary<Int64, int> refNumList)
        {
            LastErrorCode = Channel.GetTerminalRefNumList(sessionID, benchID, out refNumList);
            return LastErrorCode;
        }

        #endregion

        #region 目录管理（PC/ APP 客户端通用）
        /// <summary>
        /// 获取指定父目录的子目录列表。
        /// </summary>
        /// <param name="parentID">父目录编号。</param>
        /// <param name="dirs">返回的子目录列表。</param>
        /// <param name="lcid">语言编号。</param>
        public void GetDirectoryList(Int64 parentID, out List<TestDirectory> dirs, Int64 lcid = 2052L)
        {
            Channel.GetDirectoryList(sessionID, parentID, out dirs, lcid);
            LastErrorCode = ErrorCode.None;
        }

        /// <summary>
        /// 添加一个测试目录。
        /// </summary>
        /// <param name="dir">新的测试目录。</param>
        /// <param name="addedID">返回插入的数据库记录主键 ID。</param>
        /// <returns>返回处理过程的错误代码。</returns>
        public ErrorCode AddDirectory(TestDirectory dir, out Int64 addedID)
        {
            LastErrorCode = Channel.AddDirectory(sessionID, dir, out addedID);
            return LastErrorCode;
        }

        /// <summary>
        /// 更新一个测试目录。
        /// </summary>
        /// <param name="dir">测试目录对象。</param>
        /// <returns>返回处理过程的错误代码。</returns>
        public ErrorCode UpdateDirectory(TestDirectory dir)
        {
            LastErrorCode = Channel.UpdateDirectory(sessionID, dir);
            return LastErrorCode;
        }

        /// <summary>
        /// 删除一个测试目录以及测试目录下所有子目录，同时检查是否有关联测试以决定是否允许删除。
        /// </summary>
        /// <param name="dirID">测试目录主键编号。</param>
        /// <returns>返回处理过程的错误代码。</returns>
        public ErrorCode DeleteDirectory(Int64 dirID)
        {
            LastErrorCode = Channel.DeleteDirectory(sessionID, dirID);
            return LastErrorCode;
        }

        /// <summary>
        /// 获取指定主键编号的测试目录。
        /// </summary>
        /// <param name="dirID">测试目录主键编号。</param>
        /// <param name="dir">测试目录。</param>
        /// <param name="lcid">语言编号。</param>
        /// <returns>返回处理过程的错误代码。</returns>
        public ErrorCode GetDirectory(Int64 dirID, out TestDirectory dir, Int64 lcid = 2052L)
        {
            LastErrorCode = Channel.GetDirectory(sessionID, dirID, out dir, lcid);
            return LastErrorCode;
        }

        /// <summary>
        /// 获取指定子节点 ID 所属的父目录信息。
        /// </summary>
        /// <param name="nodeID">指定的子节点 ID 编号。</param>
        /// <param name="dir">返回的父目录节点。</param>
        /// <returns>处理过程的错误代码。</returns>
        public ErrorCode GetDirectoryByNodeID(Int64 nodeID, out TestDirectory dir)
        {
            LastErrorCode = Channel.GetDirectoryByNodeID(sessionID, nodeID, out dir);
            return LastErrorCode;
        }

        /// <summary>
        /// 获取指定主键编号的一个测试目录节点或一个测试对象。
        /// </summary>
        /// <param name="refId">测试目录/测试对象的主键编号。</param>
        /// <param name="setting">测试目录/测试对象。</param>
        /// <returns>处理过程的错误代码。</returns>
        public ErrorCode GetItemByRefID(Int64 refId, out TestSetting setting)
        {
            LastErrorCode = Channel.GetItemByRefID(sessionID, refId, out setting);
            return LastErrorCode;
        }
        #endregion

        #region 工程管理（PC/ APP 客户端通用）
        /// <summary>
        /// 删除一个工程。
        /// </summary>
        /// <param name="projectID">工程主键编号。</param>
        /// <returns>返回处理过程的错误代码。</returns>
        public ErrorCode DeleteProject(Int64 projectID)
        {
            LastErrorCode = Channel.DeleteProject(sessionID, projectID);
            return LastErrorCode;
        }

        /// <summary>
        /// 获取指定编号的工程。
        /// </summary>
        /// <param name="projectID">指定的工程节点主键 ID。</param>
        /// <param name="project">返回工程信息。</param>
        /// <returns>处理过程的错误代码。</returns>
        public ErrorCode GetProject(Int64 projectID, out TestSetting project)
        {
            LastErrorCode = Channel.GetProject(sessionID, projectID, out project);
            return LastErrorCode;
        }

        /// <summary>
        /// 更新工程基本配置。
        /// </summary>
        /// <param name="project">工程。</param>
        /// <returns>返回处理过程的错误代码。</returns>
        public ErrorCode UpdateProject(TestSetting project)
        {
            LastErrorCode = Channel.UpdateProject(sessionID, project);
            return LastErrorCode;
        }
        #endregion

        #region 实时信息服务（PC 客户端专用）
        /// <summary>
        /// 获取指定范围的信息列表。
        /// </summary>
        /// <param name="startNo">起始主键编号。</param>
        /// <param name="endNo">结束主键编号。</param>
        /// <param name="messageList">实时信息。</param>
        /// <returns>返回处理过程的错误代码。</returns>
        public ErrorCode GetInstantMessage(Int64 startNo, Int64 endNo, out List<InstantMessage> messageList)
        {
            LastErrorCode = Channel.GetInstantMessage(sessionID, startNo, endNo, out messageList);
            return LastErrorCode;
        }

        /// <summary>
        /// 获取晚于指定时间的信息列表。
        /// </summary>
        /// <param name="startTime">指定的起始时间。</param>
        /// <param name="messageList">实时信息。</param>
        /// <returns>返回处理过程的错误代码。</returns>
        public ErrorCode GetInstantMessageByTime(DateTime startTime, out List<InstantMessage> messageList)
        {
            LastErrorCode = Channel.GetInstantMessageByTime(sessionID, startTime, out messageList);
            return LastErrorCode;
        }
        #endregion

        #region 字符串资源管理（PC/ APP 客户端通用）
        /// <summary>
        /// 获取字符串资源。
        /// </summary>
        /// <param name="stringList">返回的字符串资源。</param>
        /// <returns>返回处理过程的错误代码。</returns>
        public ErrorCode GetStringRes(out List<StringRes> stringList)
        {
            LastErrorCode = Channel.GetStringRes(sessionID, out stringList);
            return LastErrorCode;
        }
        #endregion

        #region 邮件报警服务（PC 客户端专用）
        /// <summary>
        /// 发送邮件测试消息
        /// </summary>
        /// <param name="emailAddr">收件箱的邮箱地址</param>
        /// <param name="emailServer">邮件服务器配置信息</param>
        /// <param name="mailCode">返回值，发送邮件的结果</param>
        /// <returns>返回处理过程的错误代码。</returns>
        public ErrorCode SendTestMailMsg(string emailAddr, EmailServer emailServer, out EmailCode mailCode)
        {
            LastErrorCode = Channel.SendTestMailMsg(sessionID, emailAddr, emailServer, out mailCode);
            return LastErrorCode;
        }

        /// <summary>
        /// 获取邮件报警服务的配置信息
        /// </summary>
        /// <param name="server">返回值，邮件报警服务的服务器配置</param>
        /// <param name="sendTo">返回值，邮件报警服务的收件人列表</param>
        /// <param name="alarmSetting">返回值，邮件报警服务的报警触发结合及报警时间限制配置</param>
        /// <returns>返回处理过程的错误代码。</returns>
        public ErrorCode GetEmailAlertConfig(out EmailServer server, out string sendTo, out MailAlertSetting alarmSetting)
        {
            LastErrorCode = Channel.GetEmailAlertConfig(sessionID, out server, out sendTo, out alarmSetting);
            return LastErrorCode;
        }

        /// <summary>
        /// 保存邮件报警服务的配置信息
        /// </summary>
        /// <param name="server">输入参数，邮件报警服务的服务器配置</param>
        /// <param name="sendTo">输入参数，邮件报警服务的收件人列表</param>
        /// <param name="alarmSetting">输入参数，邮件报警服务的报警触发结合及报警时间限制配置</param>
        /// <returns>返回处理过程的错误代码。</returns>
        public ErrorCode SaveEmailAlertConfig(EmailServer server, string sendTo, MailAlertSetting alarmSetting)
        {
            LastErrorCode = Channel.SaveEmailAlertConfig(sessionID, server, sendTo, alarmSetting);
            return LastErrorCode;
        }
        #endregion

        #region 权限管理（PC 客户端专用）

        /// <summary>
        /// 添加一个用户。
        /// </summary>
        /// <param name="user">新的用户。</param>
        /// <param name="addedUserId">返回插入的用户主键 ID。</param>
        /// <returns>返回处理过程的错误代码。</returns>
        public ErrorCode AddUser(User user, out long addedUserId)
        {
            LastErrorCode = Channel.AddUser(sessionID, user, out addedUserId);
            return LastErrorCode;
        }

        /// <summary>
        /// 更新一个用户。
        /// </summary>
        /// <param name="user">用户。</param>
        /// <returns>返回处理过程的错误代码。</returns>
        public ErrorCode UpdateUser(User user)
        {
            LastErrorCode = Channel.UpdateUser(sessionID, user);
            return LastErrorCode;
        }

        /// <summary>
        /// 修改用户密码。
        /// </summary>
        /// <param name="user">用户。</param>
        /// <returns>返回处理过程的错误代码。</returns>
        public ErrorCode ChangePassword(User user)
        {
            LastErrorCode = Channel.ChangePassword(sessionID, user);
            return LastErrorCode;
        }

        /// <summary>
        /// 删除一个用户。
        /// </summary>
        /// <param name="userId">用户主键编号。</param>
        /// <returns>返回处理过程的错误代码。</returns>
        public ErrorCode DeleteUser(long userId)
        {
            LastErrorCode = Channel.DeleteUser(sessionID, userId);
            return LastErrorCode;
        }

        /// <summary>
        /// 返回当前配置的用户列表。
        /// </summary>
        /// <param name="users">用户列表。</param>
        /// <returns>返回处理过程的错误代码。</returns>
        public ErrorCode GetUserList(out ObservableCollection<User> users)
        {
            LastErrorCode = Channel.GetUserList(sessionID, out users);
            return LastErrorCode;
        }

        /// <summary>
        /// 返回指定用户配置的权限列表。
        /// </summary>
        /// <param name="userName">用户名。</param>
        /// <param name="permissions">指定用户配置的权限列表。</param>
        /// <returns>返回处理过程的错误代码。</returns>
        public ErrorCode GetUserPermission(string userName, out ObservableCollection<Permit> permissions)
        {
            LastErrorCode = Channel.GetUserPermission(sessionID, userName, out permissions);
            return LastErrorCode;
        }

        /// <summary>
        /// 添加一个角色。
        /// </summary>
        /// <param name="role">新的角色。</param>
        /// <param name="addedRoleId">返回插入的角色主键 ID。</param>
        /// <returns>返回处理过程的错误代码。</returns>
        public ErrorCode AddRole(Role role, out long addedRoleId)
        {
            LastErrorCode = Channel.AddRole( sessionID, role, out addedRoleId);
            return LastErrorCode;
        }
        
        /// <summary>
        /// 更新一个角色。
        /// </summary>
        /// <param name="role">角色。</param>
        /// <returns>返回处理过程的错误代码。</returns>
        public ErrorCode UpdateRole(Role role)
        {
            LastErrorCode = Channel.UpdateRole(sessionID, role);
            return LastErrorCode;
        }
        /// <summary>
        /// 删除一个角色。
        /// </summary>
        /// <param name="roleId">角色主键编号。</param>
        /// <returns>返回处理过程的错误代码。</returns>
        public ErrorCode DeleteRole(long roleId)
        {
            LastErrorCode = Channel.DeleteRole(sessionID, roleId);
            return LastErrorCode;
        }

        /// <summary>
        /// 返回当前配置的角色列表。
        /// </summary>
        /// <param name="roles">角色列表。</param>
        /// <param name="lcid">语言编号。</param>
        /// <returns>返回处理过程的错误代码。</returns>
        public ErrorCode GetRoleList(out ObservableCollection<Role> roles, Int64 lcid = 2052L)
        {
            LastErrorCode = Channel.GetRoleList(sessionID, out roles, lcid);
            return LastErrorCode;
        }

        /// <summary>
        /// 返回指定角色配置的权限列表。
        /// </summary>
        /// <param name="roleName">角色名称。</param>
        /// <param name="permissions">指定角色配置的权限列表。</param>
        /// <returns>返回处理过程的错误代码。</returns>
        public ErrorCode GetRolePermission(string roleName, out ObservableCollection<Permit> permissions)
        {
            LastErrorCode = Channel.GetRolePermission(sessionID, roleName, out permissions);
            return LastErrorCode;
        }

        /// <summary>
        /// 添加一个系统权限。
        /// </summary>
        /// <param name="permit">新的权限。</param>
        /// <returns>返回处理过程的错误代码。</returns>
        public ErrorCode AddSysPermit(Permit permit)
        {
            LastErrorCode = Channel.AddSysPermit( sessionID, permit);
            return LastErrorCode;
        }

        /// <summary>
        /// 返回当前配置的权限列表。
        /// </summary>
        /// <param name="permissions">权限列表。</param>
        /// <returns>返回处理过程的错误代码。</returns>
        public ErrorCode GetPermissionList(out ObservableCollection<Permit> permissions)
        {
            LastErrorCode = Channel.GetPermissionList( sessionID, out permissions);
            return LastErrorCode;
        }
        #endregion

        #region 测试管理（PC 客户端专用）
        /// <summary>
        /// 获取工程列表和测试列表。
        /// </summary>
        /// <param name="parentID">父测试节点主键编号。</param>
        /// <param name="settingList">标准化节点列表。</param>
        /// <returns>返回处理过程的错误代码。</returns>
        public ErrorCode GetProjectList(Int64 parentID, out List<TestNode> settingList)
        {
            LastErrorCode = Channel.GetProjectList(sessionID, parentID, out settingList);
            return LastErrorCode;
        }

        /// <summary>
        /// 获取测试列表。
        /// </summary>
        /// <param name="parentID">父测试节点主键编号。</param>
        /// <param name="settingList">标准化节点列表。</param>
        /// <returns>返回处理过程的错误代码。</returns>
        public ErrorCode GetTestList(Int64 parentID, out List<TestNode> settingList)
        {
            LastErrorCode = Channel.GetTestList(sessionID, parentID, out settingList);
            return LastErrorCode;
        }

        /// <summary>
        /// 获取正在运行的测试列表。
        /// </summary>
        /// <param name="settingList">标准化节点列表。</param>
        /// <returns>返回处理过程的错误代码。</returns>
        public ErrorCode GetRunningTestList(out List<TestNode> settingList)
        {
            LastErrorCode = Channel.GetRunningTestList(sessionID, out settingList);
            return LastErrorCode;
        }

        /// <summary>
        /// 添加一个测试。
        /// </summary>
        /// <param name="test">测试。</param>
        /// <param name="testID">测试主键编号。</param>
        /// <returns>处理过程的错误代码。</returns>
        public ErrorCode AddTest(TestSetting test, out Int64 testID)
        {
            LastErrorCode = Channel.AddTest(sessionID, test, out testID);
            return LastErrorCode;
        }

        /// <summary>
        /// 更新一个测试。
        /// </summary>
        /// <param name="test">测试。</param>
        /// <returns>处理过程的错误代码。</returns>
        public ErrorCode UpdateTest(TestSetting test)
        {
            LastErrorCode = Channel.UpdateTest(sessionID, test);
            return LastErrorCode;
        }

        /// <summary>
        /// 静默更新一个测试。
        /// </summary>
        /// <param name="test">测试。</param>
        /// <returns>处理过程的错误代码。</returns>
        public ErrorCode UpdateTestSilently(TestSetting test)
        {
            LastErrorCode = Channel.UpdateTestSilently(sessionID, test);
            return LastErrorCode;
        }

        /// <summary>
        /// 删除一个测试。
        /// </summary>
        /// <param name="testID">测试主键编号。</param>
        /// <returns>处理过程的错误代码。</returns>
        public ErrorCode DeleteTest(Int64 testID)
        {
            LastErrorCode = Channel.DeleteTest(sessionID, testID);
            return LastErrorCode;
        }

        /// <summary>
        /// 获取测试的标准化节点。
        /// </summary>
        /// <param name="testID">测试主键编号。</param>
        /// <param name="setting">标准化节点。</param>
        /// <returns>处理过程的错误代码。</returns>
        public ErrorCode GetTestNode(Int64 testID, out TestNode setting)
        {
            LastErrorCode = Channel.GetTestNode(sessionID, testID, out setting);
            return LastErrorCode;
        }
        #endregion
        #region 测试控制（公共）
        /// <summary>
        /// 获取已经打开的测试配置
        /// </summary>
        /// <param name="testID">测试编号。</param>
        /// <param name="testSetting">已经打开的测试。</param>
        /// <returns>处理结果代码。</returns>
        public ErrorCode GetOpenedTestSetting(long testID, out TestSetting testSetting)
        {
            LastErrorCode = Channel.GetOpenedTestSetting(sessionID, testID, out testSetting);
            return LastErrorCode;
        }
        /// <summary>
        /// 打开一个测试。
        /// </summary>
        /// <param name="testID">测试编号。</param>
        /// <param name="testType">测试类型。</param>
        /// <param name="testSetting">返回的测试配置。</param>
        /// <returns>处理结果代码。</returns>
        public ErrorCode OpenTest(Int64 testID, Int64 testType, out TestSetting testSetting)
        {
            LastErrorCode = Channel.OpenTest(sessionID, testID, testType, out testSetting);
            return LastErrorCode;
        }

        /// <summary>
        /// 关闭一个测试。
        /// </summary>
        /// <param name="testId">测试编号。</param>
        /// <returns>处理结果代码。</returns>
        public ErrorCode CloseTest(Int64 testId)
        {
            LastErrorCode = Channel.CloseTest(sessionID, testId);
            return LastErrorCode;
        }

        /// <summary>
        /// 开启一个测试。
        /// </summary>
        /// <param name="testId">测试编号。</param>
        /// <returns>处理结果代码。</returns>
        public ErrorCode StartTest(Int64 testId)
        {
            LastErrorCode = Channel.StartTest(sessionID, testId);
            return LastErrorCode;
        }

        /// <summary>
        /// 结束一个测试。
        /// </summary>
        /// <param name="testId">测试编号。</param>
        /// <returns>处理结果代码。</returns>
        public ErrorCode StopTest(Int64 testId)
        {
            LastErrorCode = Channel.StopTest(sessionID, testId);
            return LastErrorCode;
        }

        /// <summary>
        /// 暂停一个测试。
        /// </summary>
        /// <param name="testId">测试编号。</param>
        /// <returns>处理结果代码。</returns>
        public ErrorCode PauseTest(Int64 testId)
        {
            LastErrorCode = Channel.PauseTest(sessionID, testId);
            return LastErrorCode;
        }

        /// <summary>
        /// 恢复一个测试。
        /// </summary>
        /// <param name="testId">测试编号。</param>
        /// <returns>处理结果代码。</returns>
        public ErrorCode ResumeTest(Int64 testId)
        {
            LastErrorCode = Channel.ResumeTest(sessionID, testId);
            return LastErrorCode;
        }

        /// <summary>
        /// 撤消一个测试。
        /// </summary>
        /// <param name="testID">测试编号。</param>
        /// <returns>处理结果代码。</returns>
        public ErrorCode CancelTest(Int64 testID)
        {
            LastErrorCode = Channel.CancelTest(sessionID, testID);
            return LastErrorCode;
        }

        /// <summary>
        /// 进行当前测试的重置。
        /// </summary>
        /// <param name="setting">测试配置。</param>
        /// <returns>处理结果代码。</returns>
        public ErrorCode ResetTest(TestSetting setting)
        {
            LastErrorCode = Channel.ResetTest(sessionID, setting);
            return LastErrorCode;
        }
        /// <summary>
        /// 外部推动测试流程
        /// </summary>
        /// <param name="testID">测试编号</param>
        /// <param name="triggerType">触发类型</param>
        /// <param name="param">触发参数</param>
        /// <returns>处理结果代码</returns>
        public ErrorCode TriggerTest(long testID, int triggerType, object param)
        {
            LastErrorCode = Channel.TriggerTest(sessionID, testID, triggerType, param);
            return LastErrorCode;
        }

        /// <summary>
        /// 获取测试是否处于报警暂停状态
        /// </summary>
        /// <param name="testID">测试编号。</param>
        /// <param name="alarmHold">报警暂停状态标志</param>
        /// <returns>处理结果代码。</returns>
        public ErrorCode GetTestAlarmHold(long testID, out bool alarmHold)
        {
            LastErrorCode = Channel.GetTestAlarmHold(sessionID, testID, out alarmHold);
            return LastErrorCode;
        }

        /// <summary>
        /// 响应测试报警事件
        /// </summary>
        /// <param name="testID">测试编号。</param>
        /// <returns>处理结果代码。</returns>
        public ErrorCode AckTestAlarm(long testID)
        {
            LastErrorCode = Channel.AckTestAlarm(sessionID, testID);
            return LastErrorCode;
        }

        /// <summary>
        /// 获取指定测试的当前状态。
        /// </summary>
        /// <param name="testId">指定的 ID 编号。</param>
        /// <param name="status">测试的状态。</param>
        /// <returns>返回处理过程的错误代码。</returns>
        public ErrorCode GetTestStatus(Int64 testId, out TestRunStatus status)
        {
            LastErrorCode = Channel.GetTestStatus(sessionID, testId, out status);
            return LastErrorCode;
        }

        /// <summary>
        /// 获取指定测试的所有设备的当前状态。
        /// </summary>
        /// <param name="testID">指定的 ID 编号。</param>
        /// <param name="statusList">设备状态列表。</param>
        /// <returns>返回处理过程的错误代码。</returns>
        public ErrorCode GetTestDevState(Int64 testID, out List<DeviceCommStatus> statusList)
        {
            LastErrorCode = Channel.GetTestDevState(sessionID, testID, out statusList);
            return LastErrorCode;
        }

        /// <summary>
        /// 获取指定范围的测试数据。
        /// </summary>
        /// <param name="testID">测试主键编号。</param>
        /// <param name="startNo">起始数据编号。</param>
        /// <param name="endNo">结束数据编号。</param>
        /// <param name="data">返回的测试数据。</param>
        /// <returns>返回处理过程的错误代码。</returns>
        public ErrorCode GetTestData(Int64 testID, ref Int64 startNo, ref Int64 endNo, out MemDataProvider data)
        {
            LastErrorCode = Channel.GetTestData(sessionID, testID, ref startNo, ref endNo, out data);
            return LastErrorCode;
        }

        /// <summary>
        /// 获取指定范围的测试原始数据。
        /// </summary>
        /// <param name="testID">测试主键编号。</param>
        /// <param name="startNo">起始数据编号。</param>
        /// <param name="endNo">结束数据编号。</param>
        /// <param name="dataBuf">返回的测试数据。</param>
        /// <returns>返回处理过程的错误代码。</returns>
        public ErrorCode GetTestRawData(Int64 testID, ref Int64 startNo, ref Int64 endNo, out byte[] dataBuf)
        {
            LastErrorCode = Channel.GetTestRawData(sessionID, testID, ref startNo, ref endNo, out dataBuf);
            return LastErrorCode;
        }

        /// <summary>
        /// 获取全部的测试数据。
        /// </summary>
        /// <param name="testID">测试主键编号。</param>
        /// <param name="data">返回的测试数据。</param>
        /// <returns>返回处理过程的错误代码。</returns>
        public ErrorCode GetTestAllData(Int64 testID, out MemDataProvider data)
        {
            LastErrorCode = Channel.GetTestAllData(sessionID, testID, out data);
            return LastErrorCode;
        }

        /// <summary>
        /// 获取测试的数据范围。
        /// </summary>
        /// <param name="testID">测试主键编号。</param>
        /// <param name="startNo">起始数据编号。</param>
        /// <param name="endNo">结束数据编号。</param>
        /// <returns>返回处理过程的错误代码。</returns>
        public ErrorCode GetTestDataRange(Int64 testID, out Int64 startNo, out Int64 endNo)
        {
            LastErrorCode = Channel.GetTestDataRange(sessionID, testID, out startNo, out endNo);
            return LastErrorCode;
        }

        /// <summary>
        /// 获取双通道测试指定范围的测试数据。
        /// </summary>
        /// <param name="testID">测试主键编号。</param>
        /// <param name="startNo">起始数据编号。</param>
        /// <param name="endNo">结束数据编号。</param>
        /// <param name="data">返回的测试数据。</param>
        /// <returns>返回处理过程的错误代码。</returns>
        public ErrorCode GetDualTestData(Int64 testID, ref Int64 startNo, ref Int64 endNo, out MemDataProvider data)
        {
            LastErrorCode = Channel.GetDualTestData(sessionID, testID, ref startNo, ref endNo, out data);
            return LastErrorCode;
        }

        /// <summary>
        /// 获取双通道测试指定范围的测试原始数据。
        /// </summary>
        /// <param name="testID">测试主键编号。</param>
        /// <param name="startNo">起始数据编号。</param>
        /// <param name="endNo">结束数据编号。</param>
        /// <param name="dataBuf">返回的测试数据。</param>
        /// <returns>返回处理过程的错误代码。</returns>
        public ErrorCode GetDualTestRawData(Int64 testID, ref Int64 startNo, ref Int64 endNo, out byte[] dataBuf)
        {
            LastErrorCode = Channel.GetDualTestRawData(sessionID, testID, ref startNo, ref endNo, out dataBuf);
            return LastErrorCode;
        }

        /// <summary>
        /// 获取双通道测试全部的测试数据。
        /// </summary>
        /// <param name="testID">测试主键编号。</param>
        /// <param name="data">返回的测试数据。</param>
        /// <returns>返回处理过程的错误代码。</returns>
        public ErrorCode GetDualTestAllData(Int64 testID, out MemDataProvider data)
        {
            LastErrorCode = Channel.GetDualTestAllData(sessionID, testID, out data);
            return LastErrorCode;
        }

        /// <summary>
        /// 获取双通道测试的数据范围。
        /// </summary>
        /// <param name="testID">测试主键编号。</param>
        /// <param name="startNo">起始数据编号。</param>
        /// <param name="endNo">结束数据编号。</param>
        /// <returns>返回处理过程的错误代码。</returns>
        public ErrorCode GetDualTestDataRange(Int64 testID, out Int64 startNo, out Int64 endNo)
        {
            LastErrorCode = Channel.GetDualTestDataRange(sessionID, testID, out startNo, out endNo);
            return LastErrorCode;
        }

        /// <summary>
        /// 根据数据编号获取测试标注。
        /// </summary>
        /// <param name="testID">测试主键编号。</param>
        /// <param name="startIndex">起始索引编号。</param>
        /// <param name="endIndex">结束索引编号。</param>
        /// <param name="marks">返回的标注列表。</param>
        /// <returns>返回处理过程的错误代码。</returns>
        public ErrorCode GetTestMark(Int64 testID, ref Int32 startIndex, ref Int32 endIndex, out List<DataMark> marks)
        {
            LastErrorCode = Channel.GetTestMark(sessionID, testID, ref startIndex, ref endIndex, out marks);
            return LastErrorCode;
        }

        /// <summary>
        /// 为指定测试添加标注。
        /// </summary>
        /// <param name="testID">指定的测试编号。</param>
        /// <param name="mark">添加的标注。</param>
        /// <returns>返回处理过程的错误代码。</returns>
        public ErrorCode AppendTestMark(Int64 testID, DataMark mark)
        {
            LastErrorCode = Channel.AppendTestMark(sessionID, testID, mark);
            return LastErrorCode;
        }

        /// <summary>
        /// 删除测试中的指定范围内的指定类型的标注。
        /// </summary>
        /// <param name="testID">指定的测试编号。</param>
        /// <param name="groupMask">标注的类型掩码。</param>
        /// <param name="start">数据编号起始范围限制。</param>
        /// <param name="end">数据编号结束范围限制。</param>
        /// <returns>返回处理过程的错误代码。</returns>
        public ErrorCode DeleteTestMark(Int64 testID, Int64 groupMask, Int64 start, Int64 end)
        {
            LastErrorCode = Channel.DeleteTestMark(sessionID, testID, groupMask, start, end);
            return LastErrorCode;
        }

        /// <summary>
        /// 更新指定测试的显示设置。
        /// </summary>
        /// <param name="testID">指定的 ID 编号。</param>
        /// <param name="displaySetting">更新后的显示设置。</param>
        /// <returns>返回处理过程的错误代码。</returns>
        public ErrorCode UpdateTestDisplaySetting(Int64 testID, byte[] displaySetting)
        {
            LastErrorCode = Channel.UpdateTestDisplaySetting(sessionID, testID, displaySetting);
            return LastErrorCode;
        }

        /// <summary>
        /// 获取指定测试的显示设置。
        /// </summary>
        /// <param name="testID">指定的 ID 编号。</param>
        /// <param name="displaySetting">返回的显示设置。</param>
        /// <returns>返回处理过程的错误代码。</returns>
        public ErrorCode GetTestDisplaySetting(Int64 testID, out byte[] displaySetting)
        {
            LastErrorCode = Channel.GetTestDisplaySetting(sessionID, testID, out displaySetting);
            return LastErrorCode;
        }
        #endregion

        #region 测试检索（PC 客户端专用）

        /// <summary>
        /// 检索指定条件的测试配置。虽然只能检索测试，但是参数指定为检索设置对象，方便后续扩展。
        /// </summary>
        /// <param name="setting">检索条件设置。</param>
        /// <param name="startNo">返回列表的起始编号，可用来分页。</param>
        /// <param name="reqNum">请求返回的个数。</param>
        /// <param name="testList">搜索结果集返回。</param>
        /// <param name="totalNum">返回检索到的全部个数。</param>
        /// <returns>处理过程的错误代码。</returns>
        public ErrorCode SearchTest(SearchSetting setting, int startNo, int reqNum, out List<TestNode> testList, out int totalNum)
        {
            LastErrorCode = Channel.SearchTest(sessionID, setting, startNo, reqNum, out testList, out totalNum);
            return LastErrorCode;
        }
        #endregion

        #region 数据备份 （Desktop 客户端专用）
        /// <summary>
        /// 进行数据备份。
        /// </summary>
        /// <returns>处理结果代码。</returns>
        public ErrorCode BackupImmediately()
        {
            LastErrorCode = Channel.BackupImmediately(sessionID);
            return LastErrorCode;
        }
        #endregion

        #region 设备测试（PC 客户端专用）
        /// <summary>
        /// 设置指定测试的输入/输出。
        /// </summary>
        /// <param name="testID">测试编号。</param>
        /// <param name="tagIndex">输入/输出通道号。</param>
        /// <param name="value">设置的输入/输出值。</param>
        /// <returns>处理结果代码。</returns>
        public ErrorCode WriteTestData(Int64 testID, int tagIndex, double value)
        {
            LastErrorCode = Channel.WriteTestData(sessionID, testID, tagIndex, value);
            return LastErrorCode;
        }
        /// <summary>
        /// 进行设备命令的测试。
        /// </summary>
        /// <param name="testID">测试编号。</param>
        /// <param name="tagIndex">测试的 Tag 编号。</param>
        /// <param name="command">输入命令。</param>
        /// <param name="recvMessage">返回的设备响应数据。</param>
        /// <returns>处理结果代码。</returns>
        public ErrorCode ExecuteOnTag(Int64 testID, int tagIndex, string command, out string recvMessage)
        {
            LastErrorCode = Channel.ExecuteOnTag(sessionID, testID, tagIndex, command, out recvMessage);
            return LastErrorCode;
        }

        /// <summary>
        /// 进行设备命令的测试。
        /// </summary>
        /// <param name="testID">测试编号。</param>
        /// <param name="devName">设备名称，必须唯一。</param>
        /// <param name="command">输入命令。</param>
        /// <param name="recvMessage">返回的设备响应数据。</param>
        /// <returns>处理结果代码。</returns>
        public ErrorCode ExecuteOnDevice(Int64 testID, string devName, string command, out string recvMessage)
        {
            LastErrorCode = Channel.ExecuteOnDevice(sessionID, testID, devName, command, out recvMessage);
            return LastErrorCode;
        }
        #endregion



        /// <summary>
        /// Aborts whenever the channel is not already Closed, so Faulted, Opened and Created
        /// channels alike are torn down without a graceful close handshake. Close on a Closed or
        /// aborted ClientBase does not throw, so the trailing Close only settles the state.
        /// </summary>
        public void Dispose()
        {
            if (this.State != CommunicationState.Closed)
            {
                Abort();
            }

            // Reached on every path, including right after Abort; the channel is Closed once this
            // returns.
            Close();
        }
    }
}
