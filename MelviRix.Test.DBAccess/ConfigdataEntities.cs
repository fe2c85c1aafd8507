using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.Objects;
using System.Security.Cryptography;
using Mono.Data.Sqlite;
using MelviRix.Test.Base;

namespace MelviRix.Test.DBAccess
{
    /// <summary>
    /// The configuration store: one SQLite connection, opened from the connection string named
    /// ConfigdataEntities in the program's .config. The first open creates the tables and the rows
    /// the programs expect: the root folders and the user admin with an empty password.
    /// </summary>
    public class ConfigdataEntities
    {
        /// <summary>
        /// The user rows as last loaded from the store.
        /// </summary>
        public List<TBUser> TBUser { get; private set; }

        internal SqliteConnection Connection { get; private set; }

        public ConfigdataEntities()
        {
            Connection = new SqliteConnection(ConfigurationManager.ConnectionStrings["ConfigdataEntities"].ConnectionString);
            Connection.Open();
            CreateSchema();
            TBUser = new List<TBUser>();
            Refresh(RefreshMode.StoreWins, TBUser);
        }

        /// <summary>
        /// Reloads the rows given (TBUser) from the store. The rows are not written through this
        /// class, so both modes read the store's values.
        /// </summary>
        public void Refresh(RefreshMode refreshMode, object entity)
        {
            if (entity == TBUser)
            {
                TBUser.Clear();
                TBUser.AddRange(DBTable.Select<TBUser>(this, "SELECT * FROM TBUser"));
            }
        }

        private void CreateSchema()
        {
            using (SqliteTransaction transaction = Connection.BeginTransaction())
            {
                foreach (DBTable table in DBTable.All)
                {
                    DBTable.Execute(this, table.CreateSql());
                }
                // the names a node has in a language (lcid) other than its own
                DBTable.Execute(this, "CREATE TABLE IF NOT EXISTS TBNodeName (ID INTEGER REFERENCES TBNode(ID), LCID INTEGER, Name TEXT, PRIMARY KEY (ID, LCID))");

                if (DBTable.Select<Node>(this, "SELECT ID FROM TBNode").Count == 0)
                {
                    long rootID = DBTable.Node.Insert(this, new Node { Type = (long)NodeType.Root, Name = "Root", DisplayName = "", CreateTime = DateTime.Now, UpdateTime = DateTime.Now }, false);
                    long testID = DBTable.Node.Insert(this, new Node { Type = (long)NodeType.TestFolder, ParentID = rootID, ParentType = (long)NodeType.Root, Name = "Test", DisplayName = "", CreateTime = DateTime.Now, UpdateTime = DateTime.Now }, false);
                    DBTable.Execute(this, "INSERT INTO TBNodeName (ID, LCID, Name) VALUES (@0, 2052, @1)", testID, "测试");
                    // the folders of the client's navigator beside it
                    AddFolder(NodeType.DevicesFolder, rootID, NodeType.Root, "Devices");
                    AddFolder(NodeType.BenchesFolder, rootID, NodeType.Root, "Benches");
                    long accessID = AddFolder(NodeType.AccessFolder, rootID, NodeType.Root, "Access");
                    AddFolder(NodeType.UsersFolder, accessID, NodeType.AccessFolder, "Users");
                    AddFolder(NodeType.RolesFolder, accessID, NodeType.AccessFolder, "Roles");
                }

                if (DBTable.Select<TBUser>(this, "SELECT ID FROM TBUser").Count == 0)
                {
                    byte[] emptyPassword;
                    using (SHA256 sha = SHA256.Create())
                    {
                        emptyPassword = sha.ComputeHash(new byte[0]);
                    }
                    DBTable.User.Insert(this, new TBUser { Name = "admin", DisplayName = "", IsAdmin = true, Password = emptyPassword, CreateTime = DateTime.Now, UpdateTime = DateTime.Now }, false);
                }

                transaction.Commit();
            }
        }

        private long AddFolder(NodeType type, long parentID, NodeType parentType, string name)
        {
            return DBTable.Node.Insert(this, new Node { Type = (long)type, ParentID = parentID, ParentType = (long)parentType, Name = name, DisplayName = "", CreateTime = DateTime.Now, UpdateTime = DateTime.Now }, false);
        }
    }
}
