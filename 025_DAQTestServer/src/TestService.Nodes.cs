using System;
using System.Collections.Generic;
using System.ServiceModel;
using MelviRix.Message;
using MelviRix.Test.Base;

namespace DAQTestServer
{
    /// <summary>
    /// The navigation tree, folders, projects and tests (their configuration) and the test search.
    /// </summary>
    public partial class TestService
    {
        public ErrorCode GetNode(Guid sessionID, long id, out Node node, long lcid) { node = null; return NotYet; }
        public ErrorCode GetSubNodes(Guid sessionID, long parentID, out List<Node> nodes) { nodes = null; return NotYet; }
        public ErrorCode UpdateNode(Guid sessionID, Node node) { return NotYet; }
        public void GetDirectoryList(Guid sessionID, long parentID, out List<TestDirectory> dirs, long lcid) { throw new FaultException(NotYet.ToString()); }
        public ErrorCode AddDirectory(Guid sessionID, TestDirectory dir, out long addedID) { addedID = 0; return NotYet; }
        public ErrorCode UpdateDirectory(Guid sessionID, TestDirectory dir) { return NotYet; }
        public ErrorCode DeleteDirectory(Guid sessionID, long dirID) { return NotYet; }
        public ErrorCode GetDirectory(Guid sessionID, long dirID, out TestDirectory dir, long lcid) { dir = null; return NotYet; }
        public ErrorCode GetDirectoryByNodeID(Guid sessionID, long nodeID, out TestDirectory dir) { dir = null; return NotYet; }
        public ErrorCode GetItemByRefID(Guid sessionID, long refId, out TestSetting setting) { setting = null; return NotYet; }
        public ErrorCode GetProject(Guid sessionID, long projectID, out TestSetting project) { project = null; return NotYet; }
        public ErrorCode UpdateProject(Guid sessionID, TestSetting project) { return NotYet; }
        public ErrorCode DeleteProject(Guid sessionID, long projectID) { return NotYet; }
        public ErrorCode GetProjectList(Guid sessionID, long parentID, out List<TestNode> settingList) { settingList = null; return NotYet; }
        public ErrorCode GetTestList(Guid sessionID, long parentID, out List<TestNode> settingList) { settingList = null; return NotYet; }
        public ErrorCode AddTest(Guid sessionID, TestSetting test, out long testID) { testID = 0; return NotYet; }
        public ErrorCode UpdateTest(Guid sessionID, TestSetting test) { return NotYet; }
        public ErrorCode UpdateTestSilently(Guid sessionID, TestSetting test) { return NotYet; }
        public ErrorCode DeleteTest(Guid sessionID, long testID) { return NotYet; }
        public ErrorCode GetTestNode(Guid sessionID, long testID, out TestNode setting) { setting = null; return NotYet; }
        public ErrorCode SearchTest(Guid sessionID, SearchSetting setting, int startNo, int reqNum, out List<TestNode> testList, out int totalNum) { testList = null; totalNum = 0; return NotYet; }
    }
}
