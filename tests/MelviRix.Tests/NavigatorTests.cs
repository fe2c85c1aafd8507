/*
 * Checks that the navigator's root items, built for the admin user, load server data lazily and
 * pick up server changes only when told to. The test creates folders, a project with two tests, a
 * device, a bench, a user and a role through TestServiceExecutor, then sets IsExpanded to make
 * items load their children. Items that are already loaded do not see server changes until
 * UpdateDataModel or ReloadParentDataModel is called on the roots, so each change here is followed
 * by one of those calls before the assertions.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using MelviRix.Message;
using MelviRix.Test.Base;
using MelviRix.Test.Navigation;
using MelviRix.TestServer;
using Xunit;

namespace MelviRix.Tests
{
    /// <summary>
    /// The client's navigator tree, its root items as the navigator builds them, over the real
    /// server. An item loads its children when it is expanded (IsExpanded, as the TreeView sets it).
    /// </summary>
    [Collection("ConfigData")]
    public class NavigatorTests : IClassFixture<ServerFixture>
    {
        public NavigatorTests(ServerFixture server)
        {
            // xUnit builds a new class instance for every test while sharing the one
            // ServerFixture, so this login runs before each test.
            Assert.Equal(ErrorCode.None, server.Login());
        }

        private static NavigationItemDataModel Child(NavigationItemDataModel item, string name)
        {
            // Expanding first is what makes the item fetch its children; Single then fails the
            // test if no child, or more than one child, has that name.
            item.IsExpanded = true;
            return item.Children.Single(c => c.Name == name);
        }

        private static long Add(Node parent, string name, NodeType type)
        {
            long id = 0;
            // Folders go through AddDirectory; every other node type goes through AddTest.
            if (type == NodeType.TestFolder)
            {
                var dir = new TestDirectory { Type = (long)type, ParentID = parent.ID, ParentType = parent.Type, Name = name, DisplayName = "" };
                Assert.Equal(ErrorCode.None, TestServiceExecutor.Execute(c => c.AddDirectory(dir, out id)));
            }
            else
            {
                var test = new TestSetting { Type = (long)type, ParentID = parent.ID, ParentType = parent.Type, Name = name, DisplayName = "", ClassName = "DefaultTest", Interval = 1, OrderNo = name.Length };
                Assert.Equal(ErrorCode.None, TestServiceExecutor.Execute(c => c.AddTest(test, out id)));
            }
            // Stays 0 only if the call did not set it, and the assertion above would already have
            // failed in that case.
            return id;
        }

        [Fact]
        public void TheTreeListsEachKindOfNodeUnderItsModelAndAReloadShowsChanges()
        {
            ObservableCollection<User> users = null;
            Assert.Equal(ErrorCode.None, TestServiceExecutor.Execute(c => c.GetUserList(out users)));
            User admin = users.Single(u => u.Name == "admin");
            // The four roots come back in a fixed order: test folders, devices, benches and
            // access. Later lines index them by position.
            List<NavigationItemDataModel> roots = NavigationItemDataModel.MakeRootItems(admin, 1033);
            Assert.Equal(new[] { typeof(DirectoryItemDataModel), typeof(DevicesItemDataModel), typeof(BenchesItemDataModel), typeof(AccessItemDataModel) },
                roots.Select(r => r.GetType()));
            Assert.Equal("Test", roots[0].Name);
            roots[0].IsExpanded = true;

            // Built by hand with ID and Type because Add reads only those two fields from a
            // parent.
            Node f = new Node { ID = Add(roots[0].Node, "F", NodeType.TestFolder), Type = (long)NodeType.TestFolder };
            long s = Add(f, "S", NodeType.TestFolder);
            Node p = new Node { ID = Add(f, "P", NodeType.Project), Type = (long)NodeType.Project };
            Add(p, "test-a", NodeType.TestNode);
            Add(p, "test", NodeType.TestNode);
            DeviceOperationTests.Add(DeviceOperationTests.NewDevice("D", "Ethernet,192.168.1.1,34596,YOKOGAWA-VZ20X,1,1000,10000,,,"));
            long id = 0;
            Assert.Equal(ErrorCode.None, TestServiceExecutor.Execute(c => c.AddBench(new BenchSetting { Name = "B" }, out id)));
            Assert.Equal(ErrorCode.None, TestServiceExecutor.Execute(c => c.AddUser(new User { Name = "user", Password = ServerFixture.Hash("") }, out id)));
            Assert.Equal(ErrorCode.None, TestServiceExecutor.Execute(c => c.AddRole(new Role { Name = "role" }, out id)));

            // the Test folder, expanded before, lists its new folder once the parent the server's
            // node names is reloaded, as the client does on a create message
            Assert.Empty(roots[0].Children);
            Node created = null;
            Assert.Equal(ErrorCode.None, TestServiceExecutor.Execute(c => c.GetNode(f.ID, out created)));
            // Every root is given the created node's parent type and ID, and the Test root then
            // refetches its children.
            roots.ForEach(r => r.UpdateDataModel(created.ParentType, created.ParentID, true));
            NavigationItemDataModel folder = Child(roots[0], "F");
            folder.IsExpanded = true;
            Assert.Equal(new[] { "S", "P" }, folder.Children.Select(c => c.Name));
            NavigationItemDataModel sub = folder.Children[0];
            Assert.IsType<DirectoryItemDataModel>(sub);
            NavigationItemDataModel project = Child(folder, "P");
            Assert.IsType<ProjectItemDataModel>(project);
            project.IsExpanded = true;
            Assert.Equal(new[] { "test", "test-a" }, project.Children.Select(c => c.Name));
            Assert.All(project.Children, t => Assert.IsType<TestItemDataModel>(t));
            Assert.IsType<DeviceItemDataModel>(Child(roots[1], "D"));
            Assert.IsType<BenchItemDataModel>(Child(roots[2], "B"));
            // the admin itself and the all-users entry are left out for a user who manages access
            NavigationItemDataModel usersFolder = Child(roots[3], "Users");
            Assert.IsType<UsersItemDataModel>(usersFolder);
            usersFolder.IsExpanded = true;
            Assert.Equal(new[] { "user" }, usersFolder.Children.Select(c => c.Name));
            // Roles is a child of the access root, and role is a child of Roles; each Child call
            // expands one level.
            Assert.IsType<RoleItemDataModel>(Child(Child(roots[3], "Roles"), "role"));

            // renamed and reloaded by its ID; deleted and the item holding it reloaded, as the client
            // does on a delete message
            var renamed = new TestDirectory { ID = s, Type = (long)NodeType.TestFolder, ParentID = f.ID, ParentType = f.Type, Name = "S2", DisplayName = "" };
            Assert.Equal(ErrorCode.None, TestServiceExecutor.Execute(c => c.UpdateDirectory(renamed)));
            roots.ForEach(r => r.UpdateDataModel((long)NodeType.TestFolder, s, true));
            Assert.Equal("S2", sub.Name);
            Assert.Equal(ErrorCode.None, TestServiceExecutor.Execute(c => c.DeleteDirectory(s)));
            // Uses S's ID to find and reload the item holding it, which is F, so F's list drops S
            // and keeps P.
            roots.ForEach(r => r.ReloadParentDataModel((long)NodeType.TestFolder, s));
            Assert.Equal(new[] { "P" }, folder.Children.Select(c => c.Name));
        }
    }
}
