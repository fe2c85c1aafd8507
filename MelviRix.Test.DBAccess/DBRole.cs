using System;
using System.Collections.Generic;
using System.Linq;
using MelviRix.Log;
using MelviRix.Test.Base;

namespace MelviRix.Test.DBAccess
{
    /// <summary>
    /// The roles of TBRole, each with its permissions. Errors are logged and answered with false.
    /// </summary>
    public static class DBRole
    {
        /// <summary>
        /// All roles; the list stays null when they cannot be read. A role has one name; lcid is
        /// taken as the callers give it.
        /// </summary>
        public static bool GetItems(ConfigdataEntities context, out List<Role> roles, long lcid)
        {
            roles = null;
            try
            {
                roles = DBTable.Select<Role>(context, "SELECT * FROM TBRole ORDER BY ID");
            }
            catch (Exception ex)
            {
                LogWriter.Instance.WriteToLog(ex);
            }
            return roles != null;
        }

        /// <summary>
        /// The role of this name; null when there is none.
        /// </summary>
        public static bool GetItem(ConfigdataEntities context, string name, out Role role)
        {
            role = null;
            try
            {
                role = DBTable.Select<Role>(context, "SELECT * FROM TBRole WHERE Name = @0", name).FirstOrDefault();
            }
            catch (Exception ex)
            {
                LogWriter.Instance.WriteToLog(ex);
            }
            return role != null;
        }

        /// <summary>
        /// Inserts the role as a new one; it gets the new ID.
        /// </summary>
        public static bool Add(ConfigdataEntities context, Role role, ref long newID)
        {
            try
            {
                newID = role.ID = DBTable.Role.Insert(context, role, false);
                return true;
            }
            catch (Exception ex)
            {
                LogWriter.Instance.WriteToLog(ex);
                return false;
            }
        }

        public static bool Update(ConfigdataEntities context, Role role)
        {
            try
            {
                return DBTable.Role.Update(context, role);
            }
            catch (Exception ex)
            {
                LogWriter.Instance.WriteToLog(ex);
                return false;
            }
        }

        /// <summary>
        /// Deletes the role; its users keep its ID, which then gives no permission.
        /// </summary>
        public static bool Delete(ConfigdataEntities context, long id)
        {
            try
            {
                return DBTable.Execute(context, "DELETE FROM TBRole WHERE ID = @0", id) == 1;
            }
            catch (Exception ex)
            {
                LogWriter.Instance.WriteToLog(ex);
                return false;
            }
        }
    }
}
