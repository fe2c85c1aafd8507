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
        /// Node type of a project; its tests are the nodes under it.
        /// </summary>
        private const long ProjectType = 4;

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
                            DBTable.Execute(context, "INSERT INTO projects.TBNode SELECT * FROM main.TBNode WHERE ID = @0 AND Type = @1 OR ParentID = @0 AND ParentType = @1", id, ProjectType);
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
        /// Adds the projects of the file at path with their tests under the folder parent, as new
        /// items of ownerID that have not run; projectIds gets their new IDs. With overwrite a
        /// project of the folder with the same name is deleted first, its tests with it.
        /// </summary>
        public static bool Import(ConfigdataEntities context, string path, Node parent, long ownerID, List<long> projectIds, bool overwrite)
        {
            try
            {
                DBTable.Execute(context, "ATTACH DATABASE @0 AS projects", path);
                try
                {
                    List<TestSetting> items = DBTable.Select<TestSetting>(context, "SELECT * FROM projects.TBNode JOIN projects.TBTest USING (ID) ORDER BY ID");
                    using (SqliteTransaction transaction = context.Connection.BeginTransaction())
                    {
                        foreach (TestSetting project in items.Where(i => i.Type == ProjectType).ToList())
                        {
                            if (overwrite)
                            {
                                foreach (Node old in DBTable.Select<Node>(context, "SELECT ID FROM TBNode WHERE ParentID = @0 AND Type = @1 AND Name = @2", parent.ID, ProjectType, project.Name))
                                {
                                    DBTable.Execute(context, "DELETE FROM TBTest WHERE ID IN (SELECT ID FROM TBNode WHERE ID = @0 OR ParentID = @0)", old.ID);
                                    DBTable.Execute(context, "DELETE FROM TBNode WHERE ID = @0 OR ParentID = @0", old.ID);
                                }
                            }
                            long fileID = project.ID;
                            project.ParentID = parent.ID;
                            project.ParentType = parent.Type;
                            Add(context, project, ownerID);
                            projectIds.Add(project.ID);
                            foreach (TestSetting test in items.Where(i => i.ParentID == fileID && i.ParentType == ProjectType))
                            {
                                test.ParentID = project.ID;
                                Add(context, test, ownerID);
                            }
                        }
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
