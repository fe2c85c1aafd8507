using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;

namespace MelviRix.Test.Base
{
    /// <summary>
    /// One entry of the navigation tree. RefID is the id of the item the node stands for
    /// (folder, project, test...), under which its sub-nodes are listed.
    /// </summary>
    [KnownType(typeof(TestDirectory))]
    [KnownType(typeof(TestNode))]
    [KnownType(typeof(TestSetting))]
    [KnownType(typeof(DeviceSetting))]
    [KnownType(typeof(BenchSetting))]
    [KnownType(typeof(User))]
    [KnownType(typeof(Role))]
    public class Node
    {
        public long ID { get; set; }
        public long RefID { get; set; }
        public long Type { get; set; }
        public long ParentID { get; set; }
        public long ParentType { get; set; }
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public DateTime CreateTime { get; set; }
        public DateTime UpdateTime { get; set; }
        public long OwnerID { get; set; }
    }

    /// <summary>
    /// Node type codes. The folders of devices, benches and access (with its users and roles
    /// folders) lie under the root beside the Test folder.
    /// </summary>
    public enum NodeType
    {
        Root = 1,
        TestFolder = 2,
        Project = 4,
        TestNode = 5,
        Device = 9,
        UsersFolder = 11,
        RolesFolder = 13,
        DevicesFolder = 14,
        BenchesFolder = 15,
        AccessFolder = 16,
    }

    public class TestDirectory : Node
    {
    }

    /// <summary>
    /// A test bench: its terminals, each wired to a device channel.
    /// </summary>
    public class BenchSetting : Node
    {
        public ObservableCollection<TerminalSetting> Terminals { get; set; } = new ObservableCollection<TerminalSetting>();
    }

    public class Role : Node
    {
        /// <summary>
        /// IDs of the role's permits.
        /// </summary>
        public List<long> Permissions { get; set; } = new List<long>();
    }

    /// <summary>
    /// A test or project as listed in the tree.
    /// </summary>
    public class TestNode : Node
    {
        public TestRunStatus Status { get; set; } = TestRunStatus.CREATED;
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public long OrderNo { get; set; }
        public string TestCategory { get; set; }
        public string TestRule { get; set; }
        public string ClassName { get; set; }
        public string InnerName { get; set; }
    }
}
