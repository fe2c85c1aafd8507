/*
 * Tests the configuration store's access layer against a fresh SQLite store for each test,
 * covering user login, saving and updating test rows, walking nodes up to the root, and listing
 * devices. OpenStore points the process-wide DataDirectory at a temp folder before it creates the
 * entity context, so each later context in the process uses that folder until the next OpenStore.
 * ExecuteSql writes to the same database file over its own connection, as another program would,
 * which shows what a loaded context sees before and after a refresh.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using MelviRix.Data.Core;
using MelviRix.Test.Base;
using MelviRix.Test.DBAccess;
using Mono.Data.Sqlite;
using Xunit;

namespace MelviRix.Tests
{
    /// <summary>
    /// The tests that open a store share the process-wide |DataDirectory|, so they run one at a time.
    /// </summary>
    [Collection("ConfigData")]
    public class DBAccessTests
    {
        /// <summary>Opens (and on the first open creates) the store ConfigData.db in folder.</summary>
        public static ConfigdataEntities OpenStore(string folder)
        {
            // The trailing slash makes a |DataDirectory| path resolve to a file inside folder; the
            // value must be set before the context is created.
            AppDomain.CurrentDomain.SetData("DataDirectory", folder + "/");
            return new ConfigdataEntities();
        }

        /// <summary>
        /// SHA-256 of the password's UTF-8 bytes, the form in which Authenticate compares passwords
        /// with the stored ones.
        /// </summary>
        private static byte[] Hash(string password)
        {
            using (SHA256 sha = SHA256.Create())
            {
                return sha.ComputeHash(Encoding.UTF8.GetBytes(password));
            }
        }

        private static void ExecuteSql(string folder, string sql)
        {
            // A separate connection straight to ConfigData.db, outside the entity context;
            // Enlist=False keeps it out of any ambient transaction, and the connection and command
            // are disposed after the one statement.
            using (var connection = new SqliteConnection("Data Source=" + Path.Combine(folder, "ConfigData.db") + ";Enlist=False"))
            {
                connection.Open();
                using (var cmd = connection.CreateCommand())
                {
                    cmd.CommandText = sql;
                    cmd.ExecuteNonQuery();
                }
            }
        }

        [Fact]
        public void AdminLogsInWithTheEmptyPasswordAndRefreshSeesTheStoresChanges()
        {
            string folder = TestHelper.NewTempDir();
            ConfigdataEntities context = OpenStore(folder);
            User user = null;
            // The first open seeded an admin user whose stored password is the hash of the empty
            // password; user is passed by ref and filled on success.
            Assert.True(PermissionManager.Authenticate(context, "admin", Hash(""), ref user));
            Assert.Equal("admin", user.Name);
            Assert.True(user.IsAdmin);
            Assert.IsType<User>(user);
            // A wrong password hash returns false.
            Assert.False(PermissionManager.Authenticate(context, "admin", Hash("x"), ref user));

            // Another program changes the password; the loaded rows keep the old one until refreshed.
            ExecuteSql(folder, "UPDATE TBUser SET Password = x'" + BitConverter.ToString(Hash("new")).Replace("-", "") + "' WHERE Name = 'admin'");
            // This fails because the context still holds the admin row it loaded before the
            // update.
            Assert.False(PermissionManager.Authenticate(context, "admin", Hash("new"), ref user));
            // StoreWins reloads the TBUser rows from the file, which replaces the cached password.
            context.Refresh(System.Data.Objects.RefreshMode.StoreWins, context.TBUser);
            Assert.True(PermissionManager.Authenticate(context, "admin", Hash("new"), ref user));

            // A second open of the same file seeds nothing again.
            Assert.Single(OpenStore(folder).TBUser);
        }

        [Fact]
        public void TestRowsKeepTheirSettingGroupsAndTimesAndEmptyExtTextsLeaveFields()
        {
            ConfigdataEntities context = OpenStore(TestHelper.NewTempDir());
            // The channel nests a DeviceChannelSetting whose ChannelInfo unit is checked after the
            // read-back, three levels down.
            var channel = new TestChannelSetting { Name = "T1", DevID = 3, Channel = new DeviceChannelSetting { DevID = 3, Channel = new ChannelInfo { no = 2, unit = "C" } } };
            // Status combines two flags and StartTime has milliseconds; both must read back equal,
            // so the flag mix and sub-second time both survive the store.
            var test = new TestSetting
            {
                Name = "heat", Type = (long)NodeType.TestNode, ParentID = 2, ParentType = (long)NodeType.TestFolder,
                Status = TestRunStatus.RUNNING | TestRunStatus.START_COND_MATCHED, StartTime = new DateTime(2024, 1, 2, 3, 4, 5, 678),
                Interval = 0.5, ExtSetting = new byte[] { 1, 2 }, Ext01 = "math", ClassName = "TempUpTest"
            };
            test.Groups.Add(new TestGroupSetting { Name = "G1", Channels = { channel } });
            long id = -1;
            // Add stores the test together with its group and channel rows and returns the new id
            // by ref.
            Assert.True(DBTest.Add(context, test, ref id));
            // The new id lies above 2, the id of the folder node that ParentID names.
            Assert.True(id > 2);

            TestSetting read;
            Assert.True(DBTest.GetItem(context, id, out read));
            Assert.Equal(id, read.RefID);
            Assert.Equal(test.Status, read.Status);
            Assert.Equal(test.StartTime, read.StartTime);
            // EndTime was never set, so it reads back as DateTime.MinValue.
            Assert.Equal(DateTime.MinValue, read.EndTime);
            Assert.Equal(new byte[] { 1, 2 }, read.ExtSetting);
            Assert.Equal("C", read.Groups.Single().Channels.Single().Channel.Channel.unit);
            TestNode node;
            // The same row read as a TestNode keeps ClassName, and an id with no row makes GetItem
            // return false.
            Assert.True(DBTest.GetItem(context, id, out node));
            Assert.IsType<TestNode>(node);
            Assert.Equal("TempUpTest", node.ClassName);
            Assert.False(DBTest.GetItem(context, id + 1, out node));

            // Condition matched: only the given text changes (Ext01 keeps the math setting).
            Assert.True(DBTest.UpdateTestExtInfo(context, id, "", "12:00", "", "", ""));
            // UpdateTestStatus sets the status, start time and end time; for an id with no row it
            // returns false, as the last assert checks.
            Assert.True(DBTest.UpdateTestStatus(context, id, TestRunStatus.FINISHED, test.StartTime, new DateTime(2024, 1, 3)));
            Assert.True(DBTest.GetItemByRefID(context, id, ref read));
            Assert.Equal("math", read.Ext01);
            Assert.Equal("12:00", read.Ext02);
            Assert.Equal(TestRunStatus.FINISHED, read.Status);
            Assert.Equal(new DateTime(2024, 1, 3), read.EndTime);

            read.Name = "heat 2";
            // Clearing the groups and then calling Update removes the stored group rows, so the
            // next read gives none.
            read.Groups.Clear();
            Assert.True(DBTest.Update(context, read));
            Assert.True(DBTest.GetItem(context, id, out read));
            Assert.Equal("heat 2", read.Name);
            Assert.Empty(read.Groups);
            Assert.False(DBTest.UpdateTestStatus(context, id + 1, TestRunStatus.FINISHED, test.StartTime, test.StartTime));
        }

        [Fact]
        public void NodesLeadFromATestUpToTheRootAndDevicesAreListed()
        {
            string folder = TestHelper.NewTempDir();
            ConfigdataEntities context = OpenStore(folder);
            long id = 0;
            DBTest.Add(context, new TestSetting { Name = "t", Type = (long)NodeType.TestNode, ParentID = 2, ParentType = (long)NodeType.TestFolder }, ref id);

            // DAQTestBase.TraversalTestNode: each parent by the ParentID, its type as the ParentType.
            Node node = new Node();
            // GetItem fills the Node passed in and returns false when no row has the id; 2052L is
            // passed unchanged at every step.
            Assert.True(DBNode.GetItem(context, id, node, 2052L));
            Node folderNode = new Node();
            Assert.True(DBNode.GetItem(context, node.ParentID, folderNode, 2052L));
            Assert.Equal(node.ParentType, folderNode.Type);
            Node root = new Node();
            Assert.True(DBNode.GetItem(context, folderNode.ParentID, root, 2052L));
            Assert.Equal((long)NodeType.Root, root.Type);
            Assert.Equal(folderNode.ParentType, root.Type);
            // The root's ParentID matches no node, which is where the walk stops.
            Assert.False(DBNode.GetItem(context, root.ParentID, new Node(), 2052L));

            // Guid.Empty with every 0 turned into 1 is the all-ones GUID asserted below; ValidTime
            // is stored as text and read back as a DateTime.
            ExecuteSql(folder, "INSERT INTO TBDevice (Guid, Name, Type, ValidTime) VALUES ('" + Guid.Empty.ToString().Replace('0', '1') + "', 'VZ', 9, '2030-01-01 00:00:00')");
            ObservableCollection<DeviceSetting> devices = null;
            // devices is passed by ref and comes back holding the one inserted row.
            Assert.True(DBDevice.GetItems(context, ref devices));
            DeviceSetting device = devices.Single();
            Assert.Equal("VZ", device.Name);
            Assert.Equal(new Guid("11111111-1111-1111-1111-111111111111"), device.Guid);
            Assert.Equal(new DateTime(2030, 1, 1), device.ValidTime);
        }
    }
}
