using System;
using System.Collections.Generic;
using System.Linq;
using MelviRix.Log;
using MelviRix.Test.Base;

namespace MelviRix.Test.DBAccess
{
    /// <summary>
    /// The users of TBUser. A user's permissions are those of its roles: they are set from TBRole
    /// each time users are read. Errors are logged and answered with false.
    /// </summary>
    public static class DBUser
    {
        /// <summary>
        /// All users; the list stays null when they cannot be read.
        /// </summary>
        public static bool GetItems(ConfigdataEntities context, out List<User> users)
        {
            users = null;
            try
            {
                users = DBTable.Select<User>(context, "SELECT * FROM TBUser ORDER BY ID");
                SetPermissions(context, users);
            }
            catch (Exception ex)
            {
                LogWriter.Instance.WriteToLog(ex);
            }
            return users != null;
        }

        /// <summary>
        /// The user of this name; null when there is none.
        /// </summary>
        public static bool GetItem(ConfigdataEntities context, string name, out User user)
        {
            user = null;
            try
            {
                user = DBTable.Select<User>(context, "SELECT * FROM TBUser WHERE Name = @0", name).FirstOrDefault();
                if (user != null)
                {
                    SetPermissions(context, new[] { user });
                }
            }
            catch (Exception ex)
            {
                LogWriter.Instance.WriteToLog(ex);
            }
            return user != null;
        }

        /// <summary>
        /// Inserts the user with its password as a new one; it gets the new ID.
        /// </summary>
        public static bool Add(ConfigdataEntities context, User user, ref long newID)
        {
            try
            {
                newID = user.ID = DBTable.User.Insert(context, user, false);
                return true;
            }
            catch (Exception ex)
            {
                LogWriter.Instance.WriteToLog(ex);
                return false;
            }
        }

        /// <summary>
        /// Writes the user; the password stays as it is (ChangePassword writes it).
        /// </summary>
        public static bool Update(ConfigdataEntities context, User user)
        {
            try
            {
                User stored = DBTable.Select<User>(context, "SELECT Password FROM TBUser WHERE ID = @0", user.ID).FirstOrDefault();
                if (stored == null)
                {
                    return false;
                }
                user.Password = stored.Password;
                return DBTable.User.Update(context, user);
            }
            catch (Exception ex)
            {
                LogWriter.Instance.WriteToLog(ex);
                return false;
            }
        }

        public static bool ChangePassword(ConfigdataEntities context, User user)
        {
            try
            {
                return DBTable.Execute(context, "UPDATE TBUser SET Password = @0 WHERE ID = @1", user.Password, user.ID) == 1;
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
                return DBTable.Execute(context, "DELETE FROM TBUser WHERE ID = @0", id) == 1;
            }
            catch (Exception ex)
            {
                LogWriter.Instance.WriteToLog(ex);
                return false;
            }
        }

        /// <summary>
        /// Sets each user's permissions to those of its roles.
        /// </summary>
        internal static void SetPermissions(ConfigdataEntities context, IEnumerable<User> users)
        {
            List<Role> roles = DBTable.Select<Role>(context, "SELECT * FROM TBRole");
            foreach (User user in users)
            {
                user.Permissions = roles.Where(r => user.Roles.Contains(r.ID)).SelectMany(r => r.Permissions).Distinct().ToList();
            }
        }
    }
}
