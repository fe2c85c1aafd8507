using System;
using System.Collections.Generic;
using Mono.Data.Sqlite;
using MelviRix.Log;
using MelviRix.Test.Base;

namespace MelviRix.Test.DBAccess
{
    /// <summary>
    /// Projects and tests as the tree and the search list them (TestNode). Errors are logged and
    /// answered with false.
    /// </summary>
    public static class DBTestNode
    {
        /// <summary>
        /// The projects and tests whose parent is parentID.
        /// </summary>
        public static bool GetItems(ConfigdataEntities context, long parentID, out List<TestNode> tests)
        {
            tests = null;
            try
            {
                tests = DBTable.Select<TestNode>(context, "SELECT * FROM TBNode JOIN TBTest USING (ID) WHERE ParentID = @0 ORDER BY ID", parentID);
            }
            catch (Exception ex)
            {
                LogWriter.Instance.WriteToLog(ex);
            }
            return tests != null;
        }

        /// <summary>
        /// The tests (not projects) the setting finds, reqNum of them from the startNo-th (0 the
        /// first) in the order of their IDs, and how many it finds in all.
        /// </summary>
        public static bool Search(ConfigdataEntities context, SearchSetting setting, int startNo, int reqNum, out List<TestNode> tests, out int totalNum)
        {
            const string where = " FROM TBNode JOIN TBTest USING (ID) WHERE Type <> @0 AND Name LIKE @1";
            string name = "%" + (setting != null ? setting.Name : "") + "%";
            tests = null;
            totalNum = 0;
            try
            {
                using (SqliteCommand cmd = DBTable.Command(context, "SELECT COUNT(*)" + where, NodeType.Project, name))
                {
                    totalNum = Convert.ToInt32(cmd.ExecuteScalar());
                }
                tests = DBTable.Select<TestNode>(context, "SELECT *" + where + " ORDER BY ID LIMIT @2 OFFSET @3", NodeType.Project, name, reqNum, startNo);
            }
            catch (Exception ex)
            {
                LogWriter.Instance.WriteToLog(ex);
            }
            return tests != null;
        }
    }
}
