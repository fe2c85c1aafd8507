using System;
using System.Collections.Generic;
using System.IO;
using Mono.Data.Sqlite;
using MelviRix.Log;
using MelviRix.Test.Base;

namespace MelviRix.Test.DBAccess
{
    /// <summary>
    /// The permits the system knows (TBPermit), and the export and import of the access
    /// configuration (users, roles and permits) to and from a store file of its own. Errors are
    /// logged and answered with false.
    /// </summary>
    public static class DBPermit
    {
        private static readonly DBTable[] Tables = { DBTable.User, DBTable.Role, DBTable.Permit };

        /// <summary>
        /// All permits; the list stays null when they cannot be read.
        /// </summary>
        public static bool GetItems(ConfigdataEntities context, out List<Permit> permits)
        {
            permits = null;
            try
            {
                permits = DBTable.Select<Permit>(context, "SELECT * FROM TBPermit ORDER BY ID");
            }
            catch (Exception ex)
            {
                LogWriter.Instance.WriteToLog(ex);
            }
            return permits != null;
        }

        /// <summary>
        /// Adds the permit, or renames the one of its ID.
        /// </summary>
        public static bool Add(ConfigdataEntities context, Permit permit)
        {
            try
            {
                DBTable.Execute(context, "INSERT OR REPLACE INTO TBPermit (ID, Name) VALUES (@0, @1)", permit.ID, permit.Name);
                return true;
            }
            catch (Exception ex)
            {
                LogWriter.Instance.WriteToLog(ex);
                return false;
            }
        }

        /// <summary>
        /// Writes the users, roles and permits to a new store file (an existing one is replaced).
        /// </summary>
        public static bool Export(ConfigdataEntities context, string fileName)
        {
            try
            {
                File.Delete(fileName);
                return Copy(context, fileName, "main", "permits");
            }
            catch (Exception ex)
            {
                LogWriter.Instance.WriteToLog(ex);
                return false;
            }
        }

        /// <summary>
        /// Replaces the users, roles and permits by those of an exported store file.
        /// </summary>
        public static bool Import(ConfigdataEntities context, string fileName)
        {
            return Copy(context, fileName, "permits", "main");
        }

        /// <summary>
        /// Attaches the file as the store 'permits' and copies the tables from one store to the
        /// other in one transaction.
        /// </summary>
        private static bool Copy(ConfigdataEntities context, string fileName, string from, string to)
        {
            try
            {
                DBTable.Execute(context, "ATTACH DATABASE @0 AS permits", fileName);
                try
                {
                    using (SqliteTransaction transaction = context.Connection.BeginTransaction())
                    {
                        foreach (DBTable table in Tables)
                        {
                            table.CopyRows(context, from, to);
                        }
                        transaction.Commit();
                    }
                }
                finally
                {
                    DBTable.Execute(context, "DETACH DATABASE permits");
                }
                return true;
            }
            catch (Exception ex)
            {
                LogWriter.Instance.WriteToLog(ex);
                return false;
            }
        }
    }
}
