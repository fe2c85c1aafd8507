/*
 * Drives folder, project and test nodes through the running server: it creates, renames, lists,
 * pages a name search and deletes them, and checks the ErrorCode of each step. A second test shows
 * that a running test blocks deletion of itself and of its project, and that among these calls
 * only UpdateTest leaves a message naming the test. A third reads the top folder "Test" under
 * LCIDs 1033 and 2052 and shows how writes change each name. Helpers read and write through
 * TestServiceExecutor, and each test asserts ErrorCode.None after logging in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DAQTestServer;
using MelviRix.Message;
using MelviRix.Test.Base;
using MelviRix.TestServer;
using Xunit;

namespace MelviRix.Tests
{
    /// <summary>
    /// The tree, folders, projects and tests, through the real client against the started server.
    /// </summary>
    [Collection("ConfigData")]
    public class NodeOperationTests : IClassFixture<ServerFixture>
    {
        private readonly ServerFixture server;

        public NodeOperationTests(ServerFixture server)
        {
            this.server = server;
            // Runs before every test, because xUnit makes a new instance of this class for each
            // one.
            Assert.Equal(ErrorCode.None, server.Login());
        }

        /// <summary>The store's first folder "Test" under the root.</summary>
        private static TestDirectory TestFolder()
        {
            List<TestDirectory> dirs = null;
            // Lists the directories under parent ID 1 with LCID 1033. Single then requires exactly
            // one of them to be a test folder.
            Assert.Equal(ErrorCode.None, TestServiceExecutor.Execute(c => c.GetDirectoryList(1, out dirs, 1033)));
            return dirs.Single(d => d.Type == (long)NodeType.TestFolder);
        }

        private static long AddDirectory(Node parent, string name)
        {
            long id = -1;
            // The parent is addressed by its RefID. ID -1 marks a new record, and the server's ID
            // comes back through the out id.
            var dir = new TestDirectory { ID = -1, Type = (long)NodeType.TestFolder, ParentID = parent.RefID, ParentType = parent.Type, Name = name, DisplayName = "", CreateTime = DateTime.Now, UpdateTime = DateTime.Now };
            Assert.Equal(ErrorCode.None, TestServiceExecutor.Execute(c => c.AddDirectory(dir, out id)));
            return id;
        }

        private static TestSetting AddTest(long parentID, NodeType parentType, NodeType type, string name)
        {
            long id = -1;
            var test = new TestSetting { ID = -1, Type = (long)type, ParentID = parentID, ParentType = (long)parentType, Name = name, DisplayName = "", ClassName = "DefaultTest", Interval = 1 };
            Assert.Equal(ErrorCode.None, TestServiceExecutor.Execute(c => c.AddTest(test, out id)));
            // Sets both ID and RefID to the new id, so the returned object can go straight back to
            // UpdateTest, DeleteTest or as a parent ID.
            test.ID = test.RefID = id;
            return test;
        }

        private static ErrorCode GetTestNode(long id, out TestNode node)
        {
            TestNode read = null;
            // A lambda cannot capture an out parameter, so the result goes into a local first and
            // is copied out afterwards.
            ErrorCode result = TestServiceExecutor.Execute(c => c.GetTestNode(id, out read));
            node = read;
            return result;
        }

        [Fact]
        public void ATreeOfFoldersAndAProjectOfTestsIsBuiltRenamedListedSearchedAndDeleted()
        {
            TestDirectory top = TestFolder();
            long a = AddDirectory(top, "A");
            TestDirectory dirA = null;
            // A is read back so it can be the parent Node for B and, later, the object that is
            // renamed.
            Assert.Equal(ErrorCode.None, TestServiceExecutor.Execute(c => c.GetDirectory(a, out dirA, 2052)));
            long b = AddDirectory(dirA, "B");
            // a project saved as MainWindow.SaveTestSetting does, loaded as LoadTestSetting does
            TestSetting project = AddTest(b, NodeType.TestFolder, NodeType.Project, "P");
            TestSetting loaded = null;
            Assert.Equal(ErrorCode.None, TestServiceExecutor.Execute(c => c.GetProject(project.ID, out loaded)));
            Assert.Equal("P", loaded.Name);
            // A fresh GUID makes the three test names unique in the store, so the search totals
            // below count only these tests.
            string prefix = "job-" + Guid.NewGuid().ToString("N");
            long[] tests = Enumerable.Range(1, 3).Select(i => AddTest(project.ID, NodeType.Project, NodeType.TestNode, prefix + "-" + i).ID).ToArray();

            // rename a folder and a test
            dirA.Name = "A2";
            Assert.Equal(ErrorCode.None, TestServiceExecutor.Execute(c => c.UpdateDirectory(dirA)));
            TestSetting third = null;
            // Fetches the full TestSetting for the third test so it can be renamed and written
            // back whole.
            Assert.Equal(ErrorCode.None, TestServiceExecutor.Execute(c => c.GetItemByRefID(tests[2], out third)));
            third.Name = prefix + "-three";
            Assert.Equal(ErrorCode.None, TestServiceExecutor.Execute(c => c.UpdateTest(third)));
            TestNode node;
            Assert.Equal(ErrorCode.None, GetTestNode(tests[2], out node));
            Assert.Equal(prefix + "-three", node.Name);

            // each level
            List<Node> subNodes = null;
            Assert.Equal(ErrorCode.None, TestServiceExecutor.Execute(c => c.GetSubNodes(top.RefID, out subNodes)));
            Assert.Equal("A2", subNodes.Single(n => n.ID == a).Name);
            List<TestDirectory> dirs = null;
            Assert.Equal(ErrorCode.None, TestServiceExecutor.Execute(c => c.GetDirectoryList(a, out dirs, 2052)));
            Assert.Equal(new[] { b }, dirs.Select(d => d.ID));
            List<TestNode> list = null;
            // Only P lies under B, so Single fails if the list holds anything else.
            Assert.Equal(ErrorCode.None, TestServiceExecutor.Execute(c => c.GetProjectList(b, out list)));
            Assert.Equal(4L, list.Single().Type);
            Assert.Equal(ErrorCode.None, TestServiceExecutor.Execute(c => c.GetTestList(project.ID, out list)));
            // The tests are listed in the order they were created, which lets index 2 check the
            // rename.
            Assert.Equal(tests, list.Select(t => t.ID));
            Assert.Equal(prefix + "-three", list[2].Name);
            TestDirectory parent = null;
            // Asking for a test's directory returns B, the folder that holds the project, not the
            // project itself.
            Assert.Equal(ErrorCode.None, TestServiceExecutor.Execute(c => c.GetDirectoryByNodeID(tests[0], out parent)));
            Assert.Equal(b, parent.ID);

            // by name, two to a page
            int total = 0;
            var search = new SearchSetting { Name = prefix };
            // Arguments are a start offset and a page size: offset 0 and size 2 returns the first
            // two of the three matches, and total still reports 3.
            Assert.Equal(ErrorCode.None, TestServiceExecutor.Execute(c => c.SearchTest(search, 0, 2, out list, out total)));
            Assert.Equal(3, total);
            Assert.Equal(tests.Take(2), list.Select(t => t.ID));
            // Offset 2 and size 2 leaves only the third match.
            Assert.Equal(ErrorCode.None, TestServiceExecutor.Execute(c => c.SearchTest(search, 2, 2, out list, out total)));
            Assert.Equal(tests.Skip(2), list.Select(t => t.ID));
            search.Name = prefix + "-three";
            // The longer name matches only the renamed test, so the total drops to 1.
            Assert.Equal(ErrorCode.None, TestServiceExecutor.Execute(c => c.SearchTest(search, 0, 2, out list, out total)));
            Assert.Equal(1, total);

            Assert.Equal(ErrorCode.None, TestServiceExecutor.Execute(c => c.DeleteTest(tests[0])));
            Assert.Equal(ErrorCode.NotExist, GetTestNode(tests[0], out node));
            Assert.Null(node);
            // A second delete of the same test reports NotExist instead of succeeding.
            Assert.Equal(ErrorCode.NotExist, TestServiceExecutor.Execute(c => c.DeleteTest(tests[0])));

            // A holds B, B the project: neither is deleted until the project is gone, then A goes with B
            Assert.Equal(ErrorCode.CannotDeleteNotEmptyFolder, TestServiceExecutor.Execute(c => c.DeleteDirectory(a)));
            // The refused delete leaves B in place.
            Assert.Equal(ErrorCode.None, TestServiceExecutor.Execute(c => c.GetDirectory(b, out parent, 2052)));
            Assert.Equal(ErrorCode.None, TestServiceExecutor.Execute(c => c.DeleteProject(project.ID)));
            // Deleting the project also removed its other tests.
            Assert.Equal(ErrorCode.NotExist, GetTestNode(tests[1], out node));
            Assert.Equal(ErrorCode.None, TestServiceExecutor.Execute(c => c.DeleteDirectory(a)));
            // Deleting A took B with it, now that B is empty.
            Assert.Equal(ErrorCode.NotExist, TestServiceExecutor.Execute(c => c.GetDirectory(b, out parent, 2052)));
            Assert.Equal(ErrorCode.NotExist, TestServiceExecutor.Execute(c => c.DeleteDirectory(a)));
            // Listing under a deleted ID is not an error. It just returns an empty list.
            Assert.Equal(ErrorCode.None, TestServiceExecutor.Execute(c => c.GetSubNodes(a, out subNodes)));
            Assert.Empty(subNodes);
        }

        [Fact]
        public void ARunningTestAndAProjectWithOneStayAndOnlyUpdateTestTellsTheClients()
        {
            TestSetting project = AddTest(TestFolder().RefID, NodeType.TestFolder, NodeType.Project, "running project");
            TestSetting test = AddTest(project.ID, NodeType.Project, NodeType.TestNode, "running");
            List<InstantMessage> messages = null;
            Assert.Equal(ErrorCode.None, TestServiceExecutor.Execute(c => c.GetInstantMessage(-1, -1, out messages)));
            // The single message returned for -1, -1 gives the number to start from, so the later
            // query sees only messages after this point.
            long startNo = messages.Single().MessageNo + 1;

            test.Status = TestRunStatus.RUNNING | TestRunStatus.START_COND_MATCHED;
            // The running status is stored without notifying clients.
            Assert.Equal(ErrorCode.None, TestServiceExecutor.Execute(c => c.UpdateTestSilently(test)));
            Assert.Equal(ErrorCode.TestIsRunning, TestServiceExecutor.Execute(c => c.DeleteTest(test.ID)));
            // The project is refused for a different reason than the test: it holds a running
            // test.
            Assert.Equal(ErrorCode.TestIsRunningInProject, TestServiceExecutor.Execute(c => c.DeleteProject(project.ID)));
            test.Status = TestRunStatus.FINISHED;
            Assert.Equal(ErrorCode.None, TestServiceExecutor.Execute(c => c.UpdateTest(test)));
            Assert.Equal(ErrorCode.None, TestServiceExecutor.Execute(c => c.GetInstantMessage(startNo, -1, out messages)));
            // Single over messages for this test means exactly one arrived after startNo, which
            // shows that the silent update added none.
            Assert.Equal(InstantMessageCode.IMUpdateTest, messages.Single(m => m.ObjectID == test.ID).Code);

            Assert.Equal(ErrorCode.None, TestServiceExecutor.Execute(c => c.DeleteProject(project.ID)));
            // Deleting the project removed its test as well, so updating the test now fails.
            Assert.Equal(ErrorCode.NotExist, TestServiceExecutor.Execute(c => c.UpdateTest(test)));
            Assert.Equal(ErrorCode.NotExist, TestServiceExecutor.Execute(c => c.DeleteProject(project.ID)));
        }

        /// <summary>
        /// The store's first folder has a Chinese name besides its own; a rename replaces both.
        /// </summary>
        [Fact]
        public void LcidPicksTheNameOfAFolderThatHasOneInThatLanguage()
        {
            TestDirectory top = TestFolder();
            // Read through TestFolder, which uses LCID 1033.
            Assert.Equal("Test", top.Name);
            TestDirectory dir = null;
            Assert.Equal(ErrorCode.None, TestServiceExecutor.Execute(c => c.GetDirectory(top.ID, out dir, 2052)));
            Assert.Equal("测试", dir.Name);
            Node node = null;
            // GetNode takes the LCID too and gives the same name as the directory list.
            Assert.Equal(ErrorCode.None, TestServiceExecutor.Execute(c => c.GetNode(top.ID, out node, 1033)));
            Assert.Equal("Test", node.Name);

            // a client in Chinese writes the folder back unchanged: no rename
            dir.UpdateTime = DateTime.Now;
            Assert.Equal(ErrorCode.None, TestServiceExecutor.Execute(c => c.UpdateDirectory(dir)));
            // The folder was fetched with 2052 and so carries "测试", yet the 1033 name stays
            // "Test".
            Assert.Equal("Test", TestFolder().Name);
            dir.Name = "Tests";
            // UpdateNode with a new name replaces the name for both LCIDs, as the next three lines
            // check.
            Assert.Equal(ErrorCode.None, TestServiceExecutor.Execute(c => c.UpdateNode(dir)));
            Assert.Equal(ErrorCode.None, TestServiceExecutor.Execute(c => c.GetNode(top.ID, out node, 2052)));
            Assert.Equal("Tests", node.Name);
            Assert.Equal("Tests", TestFolder().Name);
        }
    }
}
