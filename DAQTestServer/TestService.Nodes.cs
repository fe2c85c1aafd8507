using System;
using System.Collections.Generic;
using System.ServiceModel;
using MelviRix.Message;
using MelviRix.Server.Base;
using MelviRix.Server.Test;
using MelviRix.Test.Base;
using MelviRix.Test.DBAccess;

namespace DAQTestServer
{
    /// <summary>
    /// The navigation tree, folders, projects and tests (their configuration) and the test search.
    /// A node and the item it stands for share one ID. A missing or deleted ID answers NotExist;
    /// a list under it is empty.
    /// </summary>
    public partial class TestService
    {
        #region Nodes

        public ErrorCode GetNode(Guid sessionID, long id, out Node node, long lcid)
        {
            Session session;
            node = new Node();
            ErrorCode result = GetSession(sessionID, out session);
            if (result == ErrorCode.None && !DBNode.GetItem(session.DBContext, id, node, lcid))
            {
                result = ErrorCode.NotExist;
            }
            if (result != ErrorCode.None)
            {
                node = null;
            }
            return result;
        }

        public ErrorCode GetSubNodes(Guid sessionID, long parentID, out List<Node> nodes)
        {
            Session session;
            nodes = null;
            ErrorCode result = GetSession(sessionID, out session);
            if (result == ErrorCode.None && !DBNode.GetItems(session.DBContext, parentID, out nodes))
            {
                result = ErrorCode.DatabaseError;
            }
            return result;
        }

        public ErrorCode UpdateNode(Guid sessionID, Node node)
        {
            Session session;
            ErrorCode result = GetSession(sessionID, out session);
            if (result == ErrorCode.None && !DBNode.Update(session.DBContext, node))
            {
                result = ErrorCode.NotExist;
            }
            return result;
        }

        #endregion Nodes

        #region Folders

        /// <summary>
        /// Returns no ErrorCode: a failure is a fault.
        /// </summary>
        public void GetDirectoryList(Guid sessionID, long parentID, out List<TestDirectory> dirs, long lcid)
        {
            Session session;
            dirs = null;
            ErrorCode result = GetSession(sessionID, out session);
            if (result == ErrorCode.None && !DBDirectory.GetItems(session.DBContext, parentID, lcid, out dirs))
            {
                result = ErrorCode.DatabaseError;
            }
            if (result != ErrorCode.None)
            {
                throw new FaultException(result.ToString());
            }
        }

        public ErrorCode AddDirectory(Guid sessionID, TestDirectory dir, out long addedID)
        {
            Session session;
            addedID = 0;
            ErrorCode result = GetSession(sessionID, out session);
            if (result == ErrorCode.None)
            {
                if (DBDirectory.Add(session.DBContext, dir, ref addedID))
                {
                    MessageManager.Manager.AppendMessage(addedID, InstantMessageCode.IMCreateFolder, dir.Name);
                }
                else
                {
                    result = ErrorCode.DatabaseError;
                }
            }
            return result;
        }

        public ErrorCode UpdateDirectory(Guid sessionID, TestDirectory dir)
        {
            Session session;
            TestDirectory stored;
            ErrorCode result = GetSession(sessionID, out session);
            if (result == ErrorCode.None)
            {
                if (DBDirectory.GetItem(session.DBContext, dir.ID, 2052L, out stored) && DBNode.Update(session.DBContext, dir))
                {
                    MessageManager.Manager.AppendMessage(dir.ID, InstantMessageCode.IMUpdateFolder, dir.Name);
                }
                else
                {
                    result = ErrorCode.NotExist;
                }
            }
            return result;
        }

        /// <summary>
        /// Deletes the folder with the folders under it; a folder that holds a project or test,
        /// itself or in a folder under it, is kept (CannotDeleteNotEmptyFolder).
        /// </summary>
        public ErrorCode DeleteDirectory(Guid sessionID, long dirID)
        {
            Session session;
            TestDirectory dir;
            bool notEmpty = false;
            ErrorCode result = GetSession(sessionID, out session);
            if (result == ErrorCode.None)
            {
                if (!DBDirectory.GetItem(session.DBContext, dirID, 2052L, out dir))
                {
                    result = ErrorCode.NotExist;
                }
                else if (!DBDirectory.Delete(session.DBContext, dirID, ref notEmpty))
                {
                    result = notEmpty ? ErrorCode.CannotDeleteNotEmptyFolder : ErrorCode.DatabaseError;
                }
                else
                {
                    MessageManager.Manager.AppendMessage(dirID, InstantMessageCode.IMDeleteFolder, dir.Name);
                }
            }
            return result;
        }

        public ErrorCode GetDirectory(Guid sessionID, long dirID, out TestDirectory dir, long lcid)
        {
            Session session;
            dir = null;
            ErrorCode result = GetSession(sessionID, out session);
            if (result == ErrorCode.None && !DBDirectory.GetItem(session.DBContext, dirID, lcid, out dir))
            {
                result = ErrorCode.NotExist;
            }
            return result;
        }

        /// <summary>
        /// The folder the node lies in: its parent, or the parent's when that is a project.
        /// </summary>
        public ErrorCode GetDirectoryByNodeID(Guid sessionID, long nodeID, out TestDirectory dir)
        {
            Session session;
            dir = null;
            ErrorCode result = GetSession(sessionID, out session);
            if (result == ErrorCode.None)
            {
                Node node = new Node { ParentID = nodeID };
                while (dir == null && DBNode.GetItem(session.DBContext, node.ParentID, node, 2052L))
                {
                    DBDirectory.GetItem(session.DBContext, node.ParentID, 2052L, out dir);
                }
                if (dir == null)
                {
                    result = ErrorCode.NotExist;
                }
            }
            return result;
        }

        /// <summary>
        /// The project or test of the ID, or a folder's node in a TestSetting.
        /// </summary>
        public ErrorCode GetItemByRefID(Guid sessionID, long refId, out TestSetting setting)
        {
            Session session;
            setting = null;
            ErrorCode result = GetSession(sessionID, out session);
            if (result == ErrorCode.None && !DBTest.GetItemByRefID(session.DBContext, refId, ref setting))
            {
                setting = new TestSetting();
                if (!DBNode.GetItem(session.DBContext, refId, setting, 2052L))
                {
                    setting = null;
                    result = ErrorCode.NotExist;
                }
            }
            return result;
        }

        #endregion Folders

        #region Projects and tests

        public ErrorCode GetProject(Guid sessionID, long projectID, out TestSetting project)
        {
            Session session;
            project = null;
            ErrorCode result = GetSession(sessionID, out session);
            if (result == ErrorCode.None && !DBTest.GetItem(session.DBContext, projectID, out project))
            {
                result = ErrorCode.NotExist;
            }
            return result;
        }

        public ErrorCode UpdateProject(Guid sessionID, TestSetting project)
        {
            return UpdateTestSetting(sessionID, project, InstantMessageCode.IMUpdateProject);
        }

        /// <summary>
        /// Deletes the project with its tests; not while one of them runs or is open.
        /// </summary>
        public ErrorCode DeleteProject(Guid sessionID, long projectID)
        {
            return DeleteTestNode(sessionID, projectID);
        }

        /// <summary>
        /// The projects and tests in the folder.
        /// </summary>
        public ErrorCode GetProjectList(Guid sessionID, long parentID, out List<TestNode> settingList)
        {
            return GetTestList(sessionID, parentID, out settingList);
        }

        public ErrorCode GetTestList(Guid sessionID, long parentID, out List<TestNode> settingList)
        {
            Session session;
            settingList = null;
            ErrorCode result = GetSession(sessionID, out session);
            if (result == ErrorCode.None && !DBTestNode.GetItems(session.DBContext, parentID, out settingList))
            {
                result = ErrorCode.DatabaseError;
            }
            return result;
        }

        /// <summary>
        /// Adds a project or test; it gets the new ID.
        /// </summary>
        public ErrorCode AddTest(Guid sessionID, TestSetting test, out long testID)
        {
            Session session;
            testID = 0;
            ErrorCode result = GetSession(sessionID, out session);
            if (result == ErrorCode.None)
            {
                if (DBTest.Add(session.DBContext, test, ref testID))
                {
                    MessageManager.Manager.AppendMessage(testID, test.Type == (long)NodeType.Project ? InstantMessageCode.IMCreateProject : InstantMessageCode.IMCreateTest, test.Name);
                }
                else
                {
                    result = ErrorCode.DatabaseError;
                }
            }
            return result;
        }

        public ErrorCode UpdateTest(Guid sessionID, TestSetting test)
        {
            return UpdateTestSetting(sessionID, test, InstantMessageCode.IMUpdateTest);
        }

        /// <summary>
        /// Updates the test with no message to the clients.
        /// </summary>
        public ErrorCode UpdateTestSilently(Guid sessionID, TestSetting test)
        {
            return UpdateTestSetting(sessionID, test, null);
        }

        /// <summary>
        /// Deletes the test; not while it runs or is open.
        /// </summary>
        public ErrorCode DeleteTest(Guid sessionID, long testID)
        {
            return DeleteTestNode(sessionID, testID);
        }

        public ErrorCode GetTestNode(Guid sessionID, long testID, out TestNode setting)
        {
            Session session;
            setting = null;
            ErrorCode result = GetSession(sessionID, out session);
            if (result == ErrorCode.None && !DBTest.GetItem(session.DBContext, testID, out setting))
            {
                result = ErrorCode.NotExist;
            }
            return result;
        }

        /// <summary>
        /// The tests whose name contains the setting's Name: reqNum of them from the startNo-th
        /// (0 the first) in the order they were added, and how many there are in all.
        /// </summary>
        public ErrorCode SearchTest(Guid sessionID, SearchSetting setting, int startNo, int reqNum, out List<TestNode> testList, out int totalNum)
        {
            Session session;
            testList = null;
            totalNum = 0;
            ErrorCode result = GetSession(sessionID, out session);
            if (result == ErrorCode.None && !DBTestNode.Search(session.DBContext, setting, startNo, reqNum, out testList, out totalNum))
            {
                result = ErrorCode.DatabaseError;
            }
            return result;
        }

        /// <summary>
        /// Writes the whole setting; the message (none when null) tells the clients.
        /// </summary>
        private ErrorCode UpdateTestSetting(Guid sessionID, TestSetting test, InstantMessageCode? code)
        {
            Session session;
            ErrorCode result = GetSession(sessionID, out session);
            if (result == ErrorCode.None)
            {
                // An opened test takes the new setting too; it writes the row itself.
                DAQTestBase opened;
                lock (tests)
                {
                    tests.TryGetValue(test.ID, out opened);
                }
                if (opened != null)
                {
                    result = opened.UpdateSetting(session, session.DBContext, test);
                }
                else if (!DBTest.Update(session.DBContext, test))
                {
                    result = ErrorCode.NotExist;
                }
                if (result == ErrorCode.None && code.HasValue)
                {
                    MessageManager.Manager.AppendMessage(test.ID, code.Value, test.Name);
                }
            }
            return result;
        }

        /// <summary>
        /// Deletes a test, or a project with its tests, unless one of them runs (its stored status)
        /// or a session holds it open (IsTestOpen).
        /// </summary>
        private ErrorCode DeleteTestNode(Guid sessionID, long id)
        {
            Session session;
            TestNode node;
            List<TestNode> tests;
            ErrorCode result = GetSession(sessionID, out session);
            if (result != ErrorCode.None)
            {
                return result;
            }
            if (!DBTest.GetItem(session.DBContext, id, out node) || !DBTestNode.GetItems(session.DBContext, id, out tests))
            {
                return ErrorCode.NotExist;
            }
            tests.Insert(0, node);
            foreach (TestNode test in tests)
            {
                bool open = false;
                IsTestOpen(test.ID, ref open);
                if (TestRunnerStatusHelper.IsTestRunning(test.Status))
                {
                    return test == node ? ErrorCode.TestIsRunning : ErrorCode.TestIsRunningInProject;
                }
                if (open)
                {
                    return ErrorCode.TestIsOpen;
                }
            }
            if (!DBNode.Delete(session.DBContext, id))
            {
                return ErrorCode.DatabaseError;
            }
            MessageManager.Manager.AppendMessage(id, node.Type == (long)NodeType.Project ? InstantMessageCode.IMDeleteProject : InstantMessageCode.IMDeleteTest, node.Name);
            return result;
        }

        /// <summary>
        /// Sets open when a session holds the test open (TestService.Tests.cs keeps the open tests).
        /// </summary>
        partial void IsTestOpen(long testID, ref bool open);

        #endregion Projects and tests
    }
}
