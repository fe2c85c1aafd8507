/*
 * Reads and writes projects and tests, each stored as a TBNode row plus a TBTest row with the same
 * ID. Both GetItem overloads run one join query and fill either a TestNode or a TestSetting from
 * it. Add and Update write the two tables inside one transaction. The status and extension writes
 * touch only TBTest columns.
 */
using System;
using System.Linq;
using Mono.Data.Sqlite;
using MelviRix.Log;
using MelviRix.Test.Base;

namespace MelviRix.Test.DBAccess
{
    /// <summary>
    /// Projects and tests: a node of TBNode with its setting in TBTest. Errors are logged and
    /// answered with false.
    /// </summary>
    public static class DBTest
    {
        /// <summary>
        /// USING (ID) merges the two ID columns into one. A node with no TBTest row drops out of
        /// the join, so GetItem returns false for it.
        /// </summary>
        private const string SelectSql = "SELECT * FROM TBNode JOIN TBTest USING (ID) WHERE ID = @0";

        public static bool GetItem(ConfigdataEntities context, long id, out TestNode node)
        {
            node = null;
            try
            {
                node = DBTable.Select<TestNode>(context, SelectSql, id).FirstOrDefault();
            }
            catch (Exception ex)
            {
                LogWriter.Instance.WriteToLog(ex);
            }
            return node != null;
        }

        public static bool GetItem(ConfigdataEntities context, long id, out TestSetting test)
        {
            test = null;
            try
            {
                test = DBTable.Select<TestSetting>(context, SelectSql, id).FirstOrDefault();
            }
            catch (Exception ex)
            {
                LogWriter.Instance.WriteToLog(ex);
            }
            return test != null;
        }

        /// <summary>
        /// The test a node refers to; the data files name a test by it.
        /// </summary>
        public static bool GetItemByRefID(ConfigdataEntities context, long refID, ref TestSetting test)
        {
            // This works because Add sets RefID to the node's own ID, so a RefID can be looked up
            // as an ID.
            return GetItem(context, refID, out test);
        }

        /// <summary>
        /// Inserts the setting as a new test; it gets the new ID.
        /// </summary>
        public static bool Add(ConfigdataEntities context, TestSetting test, ref long newID)
        {
            try
            {
                using (SqliteTransaction transaction = context.Connection.BeginTransaction())
                {
                    // The TBNode insert takes the next AUTOINCREMENT ID. The TBTest insert passes
                    // withID, so it reuses that ID and meets its REFERENCES TBNode(ID) column.
                    test.ID = DBTable.Node.Insert(context, test, false);
                    test.RefID = test.ID;
                    DBTable.Test.Insert(context, test, true);
                    // If either insert throws, Commit is never reached and disposing the
                    // transaction rolls back both rows.
                    transaction.Commit();
                }
                // newID is set only after the commit, so on failure the caller's value is left
                // unchanged.
                newID = test.ID;
                return true;
            }
            catch (Exception ex)
            {
                LogWriter.Instance.WriteToLog(ex);
                return false;
            }
        }

        /// <summary>
        /// Writes the whole setting of the test.
        /// </summary>
        public static bool Update(ConfigdataEntities context, TestSetting test)
        {
            try
            {
                using (SqliteTransaction transaction = context.Connection.BeginTransaction())
                {
                    // && short-circuits: when the TBNode row is missing, TBTest is not written and
                    // the result is false.
                    bool result = DBTable.Node.Update(context, test) && DBTable.Test.Update(context, test);
                    transaction.Commit();
                    return result;
                }
            }
            catch (Exception ex)
            {
                LogWriter.Instance.WriteToLog(ex);
                return false;
            }
        }

        public static bool UpdateTestStatus(ConfigdataEntities context, long id, TestRunStatus status, DateTime startTime, DateTime endTime)
        {
            try
            {
                // Command stores the enum status as an Int64. The result is true only when exactly
                // one TBTest row has this ID.
                return DBTable.Execute(context, "UPDATE TBTest SET Status = @0, StartTime = @1, EndTime = @2 WHERE ID = @3", status, startTime, endTime, id) == 1;
            }
            catch (Exception ex)
            {
                LogWriter.Instance.WriteToLog(ex);
                return false;
            }
        }

        /// <summary>
        /// Writes the extension texts; an empty text leaves its field as it is.
        /// </summary>
        public static bool UpdateTestExtInfo(ConfigdataEntities context, long id, string ext01, string ext02, string ext03, string ext04, string ext05)
        {
            try
            {
                // NULLIF turns '' into NULL and COALESCE then keeps the old column. A null
                // argument is bound as DBNull and is kept the same way. For example, ext01 ""
                // leaves Ext01 unchanged, while "abc" writes abc.
                return DBTable.Execute(context, "UPDATE TBTest SET Ext01 = COALESCE(NULLIF(@0, ''), Ext01), Ext02 = COALESCE(NULLIF(@1, ''), Ext02), " +
                    "Ext03 = COALESCE(NULLIF(@2, ''), Ext03), Ext04 = COALESCE(NULLIF(@3, ''), Ext04), Ext05 = COALESCE(NULLIF(@4, ''), Ext05) WHERE ID = @5",
                    ext01, ext02, ext03, ext04, ext05, id) == 1;
            }
            catch (Exception ex)
            {
                LogWriter.Instance.WriteToLog(ex);
                return false;
            }
        }
    }
}
