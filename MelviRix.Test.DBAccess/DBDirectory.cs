using System;
using System.Collections.Generic;
using System.Linq;
using MelviRix.Log;
using MelviRix.Test.Base;

namespace MelviRix.Test.DBAccess
{
    /// <summary>
    /// Folders: the nodes of TBNode with no setting in TBTest, each with its name in the language
    /// lcid. Errors are logged and answered with false.
    /// </summary>
    public static class DBDirectory
    {
        private const string SelectSql = "SELECT " + DBNode.Columns + " FROM TBNode WHERE ID NOT IN (SELECT ID FROM TBTest) AND ";

        public static bool GetItem(ConfigdataEntities context, long id, long lcid, out TestDirectory dir)
        {
            dir = null;
            try
            {
                dir = DBTable.Select<TestDirectory>(context, SelectSql + "ID = @0", id, lcid).FirstOrDefault();
            }
            catch (Exception ex)
            {
                LogWriter.Instance.WriteToLog(ex);
            }
            return dir != null;
        }

        /// <summary>
        /// The folders whose parent is parentID.
        /// </summary>
        public static bool GetItems(ConfigdataEntities context, long parentID, long lcid, out List<TestDirectory> dirs)
        {
            dirs = null;
            try
            {
                dirs = DBTable.Select<TestDirectory>(context, SelectSql + "ParentID = @0 ORDER BY ID", parentID, lcid);
            }
            catch (Exception ex)
            {
                LogWriter.Instance.WriteToLog(ex);
            }
            return dirs != null;
        }

        /// <summary>
        /// Inserts the folder; it gets the new ID.
        /// </summary>
        public static bool Add(ConfigdataEntities context, TestDirectory dir, ref long newID)
        {
            try
            {
                dir.ID = DBTable.Node.Insert(context, dir, false);
                dir.RefID = dir.ID;
                newID = dir.ID;
                return true;
            }
            catch (Exception ex)
            {
                LogWriter.Instance.WriteToLog(ex);
                return false;
            }
        }

        /// <summary>
        /// Deletes the folder with the folders under it; not when a project or test lies in one
        /// of them (notEmpty).
        /// </summary>
        public static bool Delete(ConfigdataEntities context, long id, ref bool notEmpty)
        {
            try
            {
                notEmpty = DBTable.Select<Node>(context, DBNode.SubSql + "SELECT ID FROM Sub JOIN TBTest USING (ID)", id).Count > 0;
            }
            catch (Exception ex)
            {
                LogWriter.Instance.WriteToLog(ex);
                return false;
            }
            return !notEmpty && DBNode.Delete(context, id);
        }
    }
}
