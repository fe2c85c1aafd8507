using System;
using System.Collections.ObjectModel;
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
                devices = new ObservableCollection<DeviceSetting>(DBTable.Select<DeviceSetting>(context, "SELECT * FROM TBDevice ORDER BY ID"));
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
