/*
 * Stores the devices of TBDevice and answers what device editing needs: whether a name is taken
 * and which stored tests group channels. Reads and single-row writes go through DBTable; adding a
 * device takes two writes inside one transaction so that the row and its channels carry the new
 * ID. Every method logs its exception and reports it as false.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Mono.Data.Sqlite;
using MelviRix.Log;
using MelviRix.Test.Base;

namespace MelviRix.Test.DBAccess
{
    public static class DBDevice
    {
        /// <summary>
        /// All devices; the list stays null when they cannot be read.
        /// </summary>
        public static bool GetItems(ConfigdataEntities context, ref ObservableCollection<DeviceSetting> devices)
        {
            try
            {
                // The caller's reference is replaced by a new collection only when the read
                // succeeds.
                devices = new ObservableCollection<DeviceSetting>(DBTable.Select<DeviceSetting>(context, "SELECT * FROM TBDevice ORDER BY ID"));
                return true;
            }
            catch (Exception ex)
            {
                LogWriter.Instance.WriteToLog(ex);
                return false;
            }
        }

        public static bool GetItem(ConfigdataEntities context, long id, out DeviceSetting device)
        {
            device = null;
            try
            {
                device = DBTable.Select<DeviceSetting>(context, "SELECT * FROM TBDevice WHERE ID = @0", id).FirstOrDefault();
            }
            catch (Exception ex)
            {
                LogWriter.Instance.WriteToLog(ex);
            }
            // False for both a missing ID and a failed read.
            return device != null;
        }

        /// <summary>
        /// Whether a device other than the one of exceptID has the name.
        /// </summary>
        public static bool IsNameUsed(ConfigdataEntities context, string name, long exceptID, out bool used)
        {
            // The return value says whether the query ran; used holds the answer. E.g. device 5
            // named A: asking for A with exceptID 5 gives used false, with exceptID 7 gives used
            // true.
            used = false;
            try
            {
                used = DBTable.Select<DeviceSetting>(context, "SELECT ID FROM TBDevice WHERE Name = @0 AND ID <> @1", name, exceptID).Count > 0;
                return true;
            }
            catch (Exception ex)
            {
                LogWriter.Instance.WriteToLog(ex);
                return false;
            }
        }

        /// <summary>
        /// Inserts the device; it and its channels get the new ID.
        /// </summary>
        public static bool Add(ConfigdataEntities context, DeviceSetting device, ref long newID)
        {
            try
            {
                // The insert and the update after it commit together; an exception disposes the
                // transaction uncommitted, which rolls it back, so no half-written device stays.
                using (SqliteTransaction transaction = context.Connection.BeginTransaction())
                {
                    device.ID = DBTable.Device.Insert(context, device, false);
                    device.RefID = device.ID;
                    foreach (DeviceChannelSetting channel in device.Channels)
                    {
                        channel.DevID = device.ID;
                    }
                    // The ID is known only after the insert, so the row is written a second time
                    // to store RefID and the channels' DevID.
                    DBTable.Device.Update(context, device);
                    transaction.Commit();
                }
                // newID is set only after the commit, so it is unchanged on failure.
                newID = device.ID;
                return true;
            }
            catch (Exception ex)
            {
                LogWriter.Instance.WriteToLog(ex);
                return false;
            }
        }

        public static bool Update(ConfigdataEntities context, DeviceSetting device)
        {
            try
            {
                return DBTable.Device.Update(context, device);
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
                return DBTable.Execute(context, "DELETE FROM TBDevice WHERE ID = @0", id) == 1;
            }
            catch (Exception ex)
            {
                LogWriter.Instance.WriteToLog(ex);
                return false;
            }
        }

        /// <summary>
        /// The groups of every stored test and project (only Groups is read): the channels that
        /// use the devices and the benches' terminals.
        /// </summary>
        public static bool GetTestGroups(ConfigdataEntities context, out List<TestSetting> tests)
        {
            tests = null;
            try
            {
                // Only Groups is selected, so every other property of the returned settings keeps
                // its default; rows without groups are left out.
                tests = DBTable.Select<TestSetting>(context, "SELECT Groups FROM TBTest WHERE Groups IS NOT NULL");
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
