/*
 * Reads, adds, updates and deletes the rows of TBBench through the shared DBTable helpers, all on
 * the context's connection. Every method catches its exception, writes it to the log and reports
 * failure by its bool result, so callers test that result instead of catching.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using MelviRix.Log;
using MelviRix.Test.Base;

namespace MelviRix.Test.DBAccess
{
    /// <summary>
    /// The test benches. Errors are logged and answered with false.
    /// </summary>
    public static class DBBench
    {
        public static bool GetItems(ConfigdataEntities context, ref ObservableCollection<BenchSetting> benches)
        {
            try
            {
                // The caller's collection is replaced, not filled; when Select throws, benches
                // keeps whatever reference it had.
                benches = new ObservableCollection<BenchSetting>(DBTable.Select<BenchSetting>(context, "SELECT * FROM TBBench ORDER BY ID"));
                return true;
            }
            catch (Exception ex)
            {
                LogWriter.Instance.WriteToLog(ex);
                return false;
            }
        }

        public static bool GetItem(ConfigdataEntities context, long id, out BenchSetting bench)
        {
            bench = null;
            try
            {
                bench = DBTable.Select<BenchSetting>(context, "SELECT * FROM TBBench WHERE ID = @0", id).FirstOrDefault();
            }
            catch (Exception ex)
            {
                LogWriter.Instance.WriteToLog(ex);
            }
            // False both when the ID has no row and when the read failed; only the log tells them
            // apart.
            return bench != null;
        }

        public static bool Add(ConfigdataEntities context, BenchSetting bench, ref long newID)
        {
            try
            {
                // The ID the insert returns goes to the bench's ID and RefID and to newID; if
                // Insert throws, none of them changes.
                bench.ID = bench.RefID = newID = DBTable.Bench.Insert(context, bench, false);
                return true;
            }
            catch (Exception ex)
            {
                LogWriter.Instance.WriteToLog(ex);
                return false;
            }
        }

        public static bool Update(ConfigdataEntities context, BenchSetting bench)
        {
            try
            {
                return DBTable.Bench.Update(context, bench);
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
                // True only when exactly one row went; an ID with no row gives false.
                return DBTable.Execute(context, "DELETE FROM TBBench WHERE ID = @0", id) == 1;
            }
            catch (Exception ex)
            {
                LogWriter.Instance.WriteToLog(ex);
                return false;
            }
        }
    }
}
