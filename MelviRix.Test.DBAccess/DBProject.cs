using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Mono.Data.Sqlite;
using MelviRix.Log;
using MelviRix.Test.Base;

namespace MelviRix.Test.DBAccess
{
    /// <summary>
    /// Projects with their tests in a file of their own: an SQLite file with the store's TBNode
    /// and TBTest, attached to the context's connection while they are copied. Errors are logged
    /// and answered with false.
    /// </summary>
    public static class DBProject
    {
        /// <summary>
        /// Writes the projects and their tests, with their IDs, to a new file at path.
        /// </summary>
        public static bool Export(ConfigdataEntities context, List<long> projectIds, string path)
        {
            try
            {
                File.Delete(path);
                DBTable.Execute(context, "ATTACH DATABASE @0 AS projects", path);
                try
                {
                    using (SqliteTransaction transaction = context.Connection.BeginTransaction())
                    {
                        DBTable.Execute(context, DBTable.Node.CreateSql("projects"));
                        DBTable.Execute(context, DBTable.Test.CreateSql("projects"));
                        foreach (long id in projectIds)
                        {
                            DBTable.Execute(context, "INSERT INTO projects.TBNode SELECT * FROM main.TBNode WHERE ID = @0 AND Type = @1 OR ParentID = @0 AND ParentType = @1", id, NodeType.Project);
                        }
                        DBTable.Execute(context, "INSERT INTO projects.TBTest SELECT * FROM main.TBTest WHERE ID IN (SELECT ID FROM projects.TBNode)");
                        transaction.Commit();
                    }
                }
                finally
                {
                    DBTable.Execute(context, "DETACH DATABASE projects");
                }
                return true;
            }
            catch (Exception ex)
            {
                LogWriter.Instance.WriteToLog(ex);
                return false;
            }
        }

        /// <summary>
        /// The projects and tests of the file at path, in the order they were added.
        /// </summary>
        public static bool GetItems(ConfigdataEntities context, string path, out List<TestSetting> items)
        {
            items = null;
            try
            {
                DBTable.Execute(context, "ATTACH DATABASE @0 AS projects", path);
                try
                {
                    items = DBTable.Select<TestSetting>(context, "SELECT * FROM projects.TBNode JOIN projects.TBTest USING (ID) ORDER BY ID");
                }
                finally
                {
                    DBTable.Execute(context, "DETACH DATABASE projects");
                }
            }
            catch (Exception ex)
            {
                LogWriter.Instance.WriteToLog(ex);
            }
            return items != null;
        }

        /// <summary>
        /// Adds the projects of items with their tests to the folder parent, as new items of
        /// ownerID that have not run; each gets its new ID, projectIds the projects'.
        /// </summary>
        public static bool Import(ConfigdataEntities context, List<TestSetting> items, Node parent, long ownerID, List<long> projectIds)
        {
            try
            {
                // the tests by the project's ID in the file, before any gets a new one
                ILookup<long, TestSetting> tests = items.Where(i => i.ParentType == (long)NodeType.Project).ToLookup(i => i.ParentID);
                using (SqliteTransaction transaction = context.Connection.BeginTransaction())
                {
                    foreach (TestSetting project in items.Where(i => i.Type == (long)NodeType.Project).ToList())
                    {
                        long fileID = project.ID;
                        project.ParentID = parent.ID;
                        project.ParentType = parent.Type;
                        Add(context, project, ownerID);
                        projectIds.Add(project.ID);
                        foreach (TestSetting test in tests[fileID])
                        {
                            test.ParentID = project.ID;
                            Add(context, test, ownerID);
                        }
                    }
                    transaction.Commit();
                }
                return true;
            }
            catch (Exception ex)
            {
                LogWriter.Instance.WriteToLog(ex);
                projectIds.Clear();
                return false;
            }
        }

        private static void Add(ConfigdataEntities context, TestSetting item, long ownerID)
        {
            item.OwnerID = ownerID;
            item.Status = TestRunStatus.CREATED;
            item.ID = DBTable.Node.Insert(context, item, false);
            item.RefID = item.ID;
            DBTable.Test.Insert(context, item, true);
        }
    }
}
