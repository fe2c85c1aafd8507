using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Xml;
using Mono.Data.Sqlite;
using MelviRix.Test.Base;
using MelviRix.Test.Condition;

namespace MelviRix.Test.DBAccess
{
    /// <summary>
    /// One table of the store: ID, then a column for each public read/write property that the row
    /// type declares from the class 'from' down. A property with no column type of its own (groups,
    /// channels, permissions) is one blob of its data contract. Every value goes in as a parameter.
    /// </summary>
    internal class DBTable
    {
        #region Tables
        /// <summary>
        /// The tree of folders, projects and tests; an item and its node share one ID, so the RefID
        /// of a node is its ID.
        /// </summary>
        public static readonly DBTable Node = new DBTable("TBNode", typeof(Node), typeof(Node), "ID INTEGER PRIMARY KEY AUTOINCREMENT");

        /// <summary>
        /// The settings of the projects and tests of TBNode.
        /// </summary>
        public static readonly DBTable Test = new DBTable("TBTest", typeof(TestSetting), typeof(TestNode), "ID INTEGER PRIMARY KEY REFERENCES TBNode(ID)");

        public static readonly DBTable Device = new DBTable("TBDevice", typeof(DeviceSetting), typeof(Node), "ID INTEGER PRIMARY KEY AUTOINCREMENT");

        public static readonly DBTable User = new DBTable("TBUser", typeof(TBUser), typeof(Node), "ID INTEGER PRIMARY KEY AUTOINCREMENT");

        public static readonly DBTable Role = new DBTable("TBRole", typeof(Role), typeof(Node), "ID INTEGER PRIMARY KEY AUTOINCREMENT");

        /// <summary>
        /// The permits the system knows, by their ID (the PermissionType number or another).
        /// </summary>
        public static readonly DBTable Permit = new DBTable("TBPermit", typeof(Permit), typeof(Permit), "ID INTEGER PRIMARY KEY");

        /// <summary>
        /// The server's settings: one row, ID 1.
        /// </summary>
        public static readonly DBTable Setting = new DBTable("TBSetting", typeof(TBSetting), typeof(TBSetting), "ID INTEGER PRIMARY KEY");

        public static readonly DBTable Bench = new DBTable("TBBench", typeof(BenchSetting), typeof(Node), "ID INTEGER PRIMARY KEY AUTOINCREMENT");

        /// <summary>
        /// The stop conditions; a condition is no node, its ID is its own.
        /// </summary>
        public static readonly DBTable Condition = new DBTable("TBCondition", typeof(ConditionSetting), typeof(ConditionSetting), "ID INTEGER PRIMARY KEY AUTOINCREMENT");

        public static readonly DBTable[] All = { Node, Test, Device, User, Role, Permit, Setting, Bench, Condition };
        #endregion

        private string name;
        private string idColumn;
        private List<PropertyInfo> columns;

        private DBTable(string name, Type rowType, Type from, string idColumn)
        {
            this.name = name;
            this.idColumn = idColumn;
            columns = rowType.GetProperties().Where(p => p.GetSetMethod() != null && p.Name != "ID" && p.Name != "RefID" && from.IsAssignableFrom(p.DeclaringType)).ToList();
        }

        public string CreateSql(string database = "main")
        {
            return string.Format("CREATE TABLE IF NOT EXISTS {0}.{1} ({2}{3})", database, name, idColumn, string.Concat(columns.Select(p => ", " + p.Name + " " + SqlType(p.PropertyType))));
        }

        /// <summary>
        /// Replaces the rows of the table in the store 'to' by those in the store 'from' (one of
        /// them attached), making the table in 'to' when it is not there.
        /// </summary>
        public void CopyRows(ConfigdataEntities context, string from, string to)
        {
            string names = string.Join(", ", new[] { "ID" }.Concat(columns.Select(p => p.Name)));
            Execute(context, CreateSql(to));
            Execute(context, string.Format("DELETE FROM {0}.{1}", to, name));
            Execute(context, string.Format("INSERT INTO {0}.{1} ({2}) SELECT {2} FROM {3}.{1}", to, name, names, from));
        }

        /// <summary>
        /// Inserts the row, with its own ID when withID, else with the next one of the store; returns the row's ID.
        /// </summary>
        public long Insert(ConfigdataEntities context, object row, bool withID)
        {
            List<string> names = columns.Select(p => p.Name).ToList();
            if (withID)
            {
                names.Insert(0, "ID");
            }
            using (SqliteCommand cmd = Command(context, string.Format("INSERT INTO {0} ({1}) VALUES ({2}); SELECT last_insert_rowid()",
                name, string.Join(", ", names), string.Join(", ", names.Select(n => "@" + n)))))
            {
                Bind(cmd, row);
                return (long)cmd.ExecuteScalar();
            }
        }

        /// <summary>
        /// Writes every column of the row with the row's ID; true when the row was there.
        /// </summary>
        public bool Update(ConfigdataEntities context, object row)
        {
            using (SqliteCommand cmd = Command(context, string.Format("UPDATE {0} SET {1} WHERE ID = @ID",
                name, string.Join(", ", columns.Select(p => p.Name + " = @" + p.Name)))))
            {
                Bind(cmd, row);
                return cmd.ExecuteNonQuery() == 1;
            }
        }

        private void Bind(SqliteCommand cmd, object row)
        {
            cmd.Parameters.AddWithValue("@ID", row.GetType().GetProperty("ID").GetValue(row, null));
            foreach (PropertyInfo p in columns)
            {
                cmd.Parameters.AddWithValue("@" + p.Name, ToStore(p.PropertyType, p.GetValue(row, null)));
            }
        }

        #region Queries
        /// <summary>
        /// A command with the values as the parameters @0, @1...
        /// </summary>
        public static SqliteCommand Command(ConfigdataEntities context, string sql, params object[] values)
        {
            SqliteCommand cmd = context.Connection.CreateCommand();
            cmd.CommandText = sql;
            for (int i = 0; i < values.Length; i++)
            {
                cmd.Parameters.AddWithValue("@" + i, values[i] != null ? ToStore(values[i].GetType(), values[i]) : DBNull.Value);
            }
            return cmd;
        }

        public static int Execute(ConfigdataEntities context, string sql, params object[] values)
        {
            using (SqliteCommand cmd = Command(context, sql, values))
            {
                return cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// The rows of the query, each column filling the property of its name.
        /// </summary>
        public static List<T> Select<T>(ConfigdataEntities context, string sql, params object[] values) where T : new()
        {
            List<T> rows = new List<T>();
            using (SqliteCommand cmd = Command(context, sql, values))
            using (SqliteDataReader reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    T row = new T();
                    Read(reader, row);
                    rows.Add(row);
                }
            }
            return rows;
        }

        /// <summary>
        /// Fills the target from the first row of the query; false when there is none.
        /// </summary>
        public static bool SelectInto(ConfigdataEntities context, object target, string sql, params object[] values)
        {
            using (SqliteCommand cmd = Command(context, sql, values))
            using (SqliteDataReader reader = cmd.ExecuteReader())
            {
                if (reader.Read())
                {
                    Read(reader, target);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// A T with the values of the properties T shares with source.
        /// </summary>
        public static T Copy<T>(object source) where T : new()
        {
            T copy = new T();
            foreach (PropertyInfo p in typeof(T).GetProperties().Where(p => p.GetSetMethod() != null))
            {
                p.SetValue(copy, p.GetValue(source, null), null);
            }
            return copy;
        }

        private static void Read(SqliteDataReader reader, object target)
        {
            for (int i = 0; i < reader.FieldCount; i++)
            {
                PropertyInfo p = target.GetType().GetProperty(reader.GetName(i));
                if (p != null && p.GetSetMethod() != null && !reader.IsDBNull(i))
                {
                    p.SetValue(target, FromStore(p.PropertyType, reader.GetValue(i)), null);
                }
            }
            if (target is Node)
            {
                ((Node)target).RefID = ((Node)target).ID;
            }
        }
        #endregion

        #region Values
        private static string SqlType(Type type)
        {
            if (type.IsEnum || type == typeof(long) || type == typeof(int) || type == typeof(bool))
            {
                return "INTEGER";
            }
            if (type == typeof(double))
            {
                return "DOUBLE";     // Mono.Data.Sqlite reads a REAL column as a float
            }
            if (type == typeof(string) || type == typeof(Guid))
            {
                return "TEXT";
            }
            if (type == typeof(DateTime))
            {
                return "DATETIME";
            }
            return "BLOB";
        }

        private static object ToStore(Type type, object value)
        {
            if (value == null)
            {
                return DBNull.Value;
            }
            if (type.IsEnum)
            {
                return Convert.ToInt64(value);
            }
            if (type == typeof(Guid))
            {
                return value.ToString();
            }
            if (type == typeof(byte[]) || SqlType(type) != "BLOB")
            {
                return value;
            }
            using (MemoryStream stream = new MemoryStream())
            {
                using (XmlDictionaryWriter writer = XmlDictionaryWriter.CreateBinaryWriter(stream))
                {
                    new DataContractSerializer(type).WriteObject(writer, value);
                }
                return stream.ToArray();
            }
        }

        private static object FromStore(Type type, object value)
        {
            if (type.IsEnum)
            {
                return Enum.ToObject(type, value);
            }
            if (type == typeof(Guid))
            {
                return new Guid((string)value);
            }
            if (type == typeof(byte[]))
            {
                return value;
            }
            if (SqlType(type) == "BLOB")
            {
                using (XmlDictionaryReader reader = XmlDictionaryReader.CreateBinaryReader((byte[])value, XmlDictionaryReaderQuotas.Max))
                {
                    return new DataContractSerializer(type).ReadObject(reader);
                }
            }
            return Convert.ChangeType(value, type);
        }
        #endregion
    }
}
