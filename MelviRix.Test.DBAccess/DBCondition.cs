/*
 * Keeps the stop conditions of TBCondition: list, fetch by ID, insert, update and delete, each
 * through DBTable on the context's connection. Failures are caught, logged and turned into a false
 * result, and the out and ref arguments keep whatever value they had when the exception came.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using MelviRix.Log;
using MelviRix.Test.Condition;

namespace MelviRix.Test.DBAccess
{
    /// <summary>
    /// The stop conditions. Errors are logged and answered with false.
    /// </summary>
    public static class DBCondition
    {
        public static bool GetItems(ConfigdataEntities context, ref ObservableCollection<ConditionSetting> conditions)
        {
            try
            {
                // A new collection is handed back through conditions; the caller's old one is
                // dropped, not cleared.
                conditions = new ObservableCollection<ConditionSetting>(DBTable.Select<ConditionSetting>(context, "SELECT * FROM TBCondition ORDER BY ID"));
                return true;
            }
            catch (Exception ex)
            {
                LogWriter.Instance.WriteToLog(ex);
                return false;
            }
        }

        public static bool GetItem(ConfigdataEntities context, long id, out ConditionSetting condition)
        {
            condition = null;
            try
            {
                // FirstOrDefault leaves condition null when no row has this ID, and the return
                // below turns that into false.
                condition = DBTable.Select<ConditionSetting>(context, "SELECT * FROM TBCondition WHERE ID = @0", id).FirstOrDefault();
            }
            catch (Exception ex)
            {
                LogWriter.Instance.WriteToLog(ex);
            }
            return condition != null;
        }

        public static bool Add(ConfigdataEntities context, ConditionSetting condition, ref long newID)
        {
            try
            {
                // Only the condition's ID and newID take the inserted row's ID; newID keeps its
                // old value when Insert throws.
                condition.ID = newID = DBTable.Condition.Insert(context, condition, false);
                return true;
            }
            catch (Exception ex)
            {
                LogWriter.Instance.WriteToLog(ex);
                return false;
            }
        }

        public static bool Update(ConfigdataEntities context, ConditionSetting condition)
        {
            try
            {
                // DBTable's own answer is passed through; only an exception is turned into false
                // here.
                return DBTable.Condition.Update(context, condition);
            }
            catch (Exception ex)
            {
                LogWriter.Instance.WriteToLog(ex);
                return false;
            }
        }

        public static bool Delete(ConfigdataEntities context, long id)
        {
            try
            {
                // The affected-row count is compared with 1, so deleting an ID that is not stored
                // reports false.
                return DBTable.Execute(context, "DELETE FROM TBCondition WHERE ID = @0", id) == 1;
            }
            catch (Exception ex)
            {
                LogWriter.Instance.WriteToLog(ex);
                return false;
            }
        }
    }
}
