/*
 * Serves the user, role and permit requests of a session: each public method first resolves the
 * session ID through GetSession and, only when that yields ErrorCode.None, calls the database
 * layer with the session's DBContext. Database outcomes are turned into ErrorCode values, and out
 * parameters stay at their reset values (0 or null) whenever anything fails. Adding or updating a
 * user or role first looks up the name to keep names unique. All permit lists come from
 * GetPermits, which reads the system's permits and filters them by ID.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using MelviRix.Message;
using MelviRix.Server.Base;
using MelviRix.Test.Base;
using MelviRix.Test.DBAccess;

namespace DAQTestServer
{
    /// <summary>
    /// Users, roles and permissions; export and import of the permits. User and role names are
    /// unique; a user's permissions are those of its roles.
    /// </summary>
    public partial class TestService
    {
        #region Users

        /// <summary>
        /// addedUserId is reset to 0 first, so it stays 0 when the session lookup or the name check
        /// fails.
        /// </summary>
        public ErrorCode AddUser(Guid sessionID, User user, out long addedUserId)
        {
            Session session;
            User same;
            addedUserId = 0;
            ErrorCode result = GetSession(sessionID, out session);
            if (result == ErrorCode.None)
            {
                // The name is looked up before adding, so a duplicate is reported as
                // UserNameAlreadyExists instead of reaching DBUser.Add.
                if (DBUser.GetItem(session.DBContext, user.Name, out same))
                {
                    result = ErrorCode.UserNameAlreadyExists;
                }
                else if (!DBUser.Add(session.DBContext, user, ref addedUserId))
                {
                    result = ErrorCode.DatabaseError;
                }
            }
            return result;
        }

        /// <summary>
        /// Writes the user but its password (ChangePassword).
        /// </summary>
        public ErrorCode UpdateUser(Guid sessionID, User user)
        {
            Session session;
            User same;
            ErrorCode result = GetSession(sessionID, out session);
            if (result == ErrorCode.None)
            {
                // A match with the same ID is the user being updated, so a user may keep its own
                // name. For example, user 5 saved again as "op" passes, while user 6 renamed to
                // "op" is refused.
                if (DBUser.GetItem(session.DBContext, user.Name, out same) && same.ID != user.ID)
                {
                    result = ErrorCode.UserNameAlreadyExists;
                }
                else if (!DBUser.Update(session.DBContext, user))
                {
                    // Any false result from DBUser.Update is reported as NotExist, not as
                    // DatabaseError.
                    result = ErrorCode.NotExist;
                }
            }
            return result;
        }

        /// <summary>
        /// The user of user.ID gets user.Password.
        /// </summary>
        public ErrorCode ChangePassword(Guid sessionID, User user)
        {
            Session session;
            ErrorCode result = GetSession(sessionID, out session);
            // The && short-circuits, so the password is written only for a valid session.
            if (result == ErrorCode.None && !DBUser.ChangePassword(session.DBContext, user))
            {
                result = ErrorCode.NotExist;
            }
            return result;
        }

        public ErrorCode DeleteUser(Guid sessionID, long userId)
        {
            Session session;
            ErrorCode result = GetSession(sessionID, out session);
            if (result == ErrorCode.None && !DBUser.Delete(session.DBContext, userId))
            {
                result = ErrorCode.NotExist;
            }
            return result;
        }

        /// <summary>
        /// The users, led by the pseudo user that stands for all users (User.AllUserID).
        /// </summary>
        public ErrorCode GetUserList(Guid sessionID, out ObservableCollection<User> users)
        {
            Session session;
            List<User> list;
            // users stays null on every failure path, so callers must check the ErrorCode before
            // using it.
            users = null;
            ErrorCode result = GetSession(sessionID, out session);
            if (result == ErrorCode.None)
            {
                if (DBUser.GetItems(session.DBContext, out list))
                {
                    users = new ObservableCollection<User>(list);
                    // The pseudo user has only its ID set and always sits at index 0. Three stored
                    // users therefore give four entries, and callers that index real users must
                    // skip the first one.
                    users.Insert(0, new User { ID = User.AllUserID });
                }
                else
                {
                    result = ErrorCode.DatabaseError;
                }
            }
            return result;
        }

        public ErrorCode GetUserPermission(Guid sessionID, string userName, out ObservableCollection<Permit> permissions)
        {
            Session session;
            User user;
            permissions = null;
            ErrorCode result = GetSession(sessionID, out session);
            if (result == ErrorCode.None)
            {
                // An unknown name gives NotExist. Otherwise the returned permits are the system
                // permits whose IDs appear in user.Permissions.
                result = DBUser.GetItem(session.DBContext, userName, out user) ? GetPermits(session, user.Permissions, out permissions) : ErrorCode.NotExist;
            }
            return result;
        }

        #endregion Users

        #region Roles

        public ErrorCode AddRole(Guid sessionID, Role role, out long addedRoleId)
        {
            Session session;
            Role same;
            // Same reset as in AddUser: addedRoleId stays 0 unless the add is reached.
            addedRoleId = 0;
            ErrorCode result = GetSession(sessionID, out session);
            if (result == ErrorCode.None)
            {
                // Role names are checked for uniqueness the same way as user names, but the error
                // is RoleNameAlreadyExists.
                if (DBRole.GetItem(session.DBContext, role.Name, out same))
                {
                    result = ErrorCode.RoleNameAlreadyExists;
                }
                else if (!DBRole.Add(session.DBContext, role, ref addedRoleId))
                {
                    result = ErrorCode.DatabaseError;
                }
            }
            return result;
        }

        public ErrorCode UpdateRole(Guid sessionID, Role role)
        {
            Session session;
            Role same;
            ErrorCode result = GetSession(sessionID, out session);
            if (result == ErrorCode.None)
            {
                // Excluding the role's own ID lets a role be saved again under its current name.
                if (DBRole.GetItem(session.DBContext, role.Name, out same) && same.ID != role.ID)
                {
                    result = ErrorCode.RoleNameAlreadyExists;
                }
                else if (!DBRole.Update(session.DBContext, role))
                {
                    // As with users, a failed DBRole.Update is reported as NotExist.
                    result = ErrorCode.NotExist;
                }
            }
            return result;
        }

        public ErrorCode DeleteRole(Guid sessionID, long roleId)
        {
            Session session;
            ErrorCode result = GetSession(sessionID, out session);
            if (result == ErrorCode.None && !DBRole.Delete(session.DBContext, roleId))
            {
                result = ErrorCode.NotExist;
            }
            return result;
        }

        public ErrorCode GetRoleList(Guid sessionID, out ObservableCollection<Role> roles, long lcid)
        {
            Session session;
            List<Role> list;
            roles = null;
            ErrorCode result = GetSession(sessionID, out session);
            if (result == ErrorCode.None)
            {
                // lcid is passed through to DBRole.GetItems unchanged. Unlike GetUserList, no
                // pseudo entry is added to the role list.
                if (DBRole.GetItems(session.DBContext, out list, lcid))
                {
                    roles = new ObservableCollection<Role>(list);
                }
                else
                {
                    result = ErrorCode.DatabaseError;
                }
            }
            return result;
        }

        public ErrorCode GetRolePermission(Guid sessionID, string roleName, out ObservableCollection<Permit> permissions)
        {
            Session session;
            Role role;
            permissions = null;
            ErrorCode result = GetSession(sessionID, out session);
            if (result == ErrorCode.None)
            {
                // Same lookup-then-filter path as GetUserPermission, driven by role.Permissions.
                result = DBRole.GetItem(session.DBContext, roleName, out role) ? GetPermits(session, role.Permissions, out permissions) : ErrorCode.NotExist;
            }
            return result;
        }

        #endregion Roles

        #region Permits

        public ErrorCode GetPermissionList(Guid sessionID, out ObservableCollection<Permit> permissions)
        {
            Session session;
            permissions = null;
            ErrorCode result = GetSession(sessionID, out session);
            if (result == ErrorCode.None)
            {
                // Passing null as the ID list makes GetPermits return every system permit
                // unfiltered.
                result = GetPermits(session, null, out permissions);
            }
            return result;
        }

        /// <summary>
        /// Adds a permission the system knows, or renames the one of its ID.
        /// </summary>
        public ErrorCode AddSysPermit(Guid sessionID, Permit permit)
        {
            Session session;
            ErrorCode result = GetSession(sessionID, out session);
            // Any false result from DBPermit.Add is reported as DatabaseError.
            if (result == ErrorCode.None && !DBPermit.Add(session.DBContext, permit))
            {
                result = ErrorCode.DatabaseError;
            }
            return result;
        }

        /// <summary>
        /// The permits of the system, only those of the IDs unless they are null.
        /// </summary>
        private static ErrorCode GetPermits(Session session, List<long> ids, out ObservableCollection<Permit> permissions)
        {
            List<Permit> list;
            permissions = null;
            // The full permit list is read on every call and filtered in memory.
            if (!DBPermit.GetItems(session.DBContext, out list))
            {
                return ErrorCode.DatabaseError;
            }
            // A null ids keeps every permit, and an empty list yields an empty collection. IDs
            // that no system permit has are silently dropped, and because the loop runs over the
            // system list, repeated IDs do not repeat entries. For example, system permits 1, 2, 3
            // with ids {3, 7} give only permit 3.
            permissions = new ObservableCollection<Permit>(list.Where(p => ids == null || ids.Contains(p.ID)));
            return ErrorCode.None;
        }

        /// <summary>
        /// Writes the users, roles and permits to a store file at a path of the server.
        /// </summary>
        public ErrorCode ExportPermits(Guid sessionID, string dbFilePathInServer)
        {
            Session session;
            ErrorCode result = GetSession(sessionID, out session);
            // The path is resolved on the server's file system, not the client's.
            if (result == ErrorCode.None && !DBPermit.Export(session.DBContext, dbFilePathInServer))
            {
                result = ErrorCode.DatabaseError;
            }
            return result;
        }

        /// <summary>
        /// Replaces the users, roles and permits by those of a file ExportPermits wrote.
        /// </summary>
        public ErrorCode ImportPermits(Guid sessionID, string dbFilePathInServer)
        {
            Session session;
            ErrorCode result = GetSession(sessionID, out session);
            if (result == ErrorCode.None)
            {
                // The file's existence is checked first, so a missing file gives
                // SpecifiedFileNotExists rather than DatabaseError. File.Exists also returns false
                // for a null or malformed path, so those cases take this branch too.
                if (!File.Exists(dbFilePathInServer))
                {
                    result = ErrorCode.SpecifiedFileNotExists;
                }
                else if (!DBPermit.Import(session.DBContext, dbFilePathInServer))
                {
                    // A file that exists but fails in DBPermit.Import is reported as
                    // DatabaseError.
                    result = ErrorCode.DatabaseError;
                }
            }
            return result;
        }

        #endregion Permits
    }
}
