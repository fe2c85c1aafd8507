using System;
using System.Collections.ObjectModel;
using MelviRix.Message;
using MelviRix.Test.Base;

namespace DAQTestServer
{
    /// <summary>
    /// Users, roles and permissions; export and import of the permits.
    /// </summary>
    public partial class TestService
    {
        public ErrorCode AddUser(Guid sessionID, User user, out long addedUserId) { addedUserId = 0; return NotYet; }
        public ErrorCode UpdateUser(Guid sessionID, User user) { return NotYet; }
        public ErrorCode ChangePassword(Guid sessionID, User user) { return NotYet; }
        public ErrorCode DeleteUser(Guid sessionID, long userId) { return NotYet; }
        public ErrorCode GetUserList(Guid sessionID, out ObservableCollection<User> users) { users = null; return NotYet; }
        public ErrorCode GetUserPermission(Guid sessionID, string userName, out ObservableCollection<Permit> permissions) { permissions = null; return NotYet; }
        public ErrorCode AddRole(Guid sessionID, Role role, out long addedRoleId) { addedRoleId = 0; return NotYet; }
        public ErrorCode UpdateRole(Guid sessionID, Role role) { return NotYet; }
        public ErrorCode DeleteRole(Guid sessionID, long roleId) { return NotYet; }
        public ErrorCode GetRoleList(Guid sessionID, out ObservableCollection<Role> roles, long lcid) { roles = null; return NotYet; }
        public ErrorCode GetRolePermission(Guid sessionID, string roleName, out ObservableCollection<Permit> permissions) { permissions = null; return NotYet; }
        public ErrorCode GetPermissionList(Guid sessionID, out ObservableCollection<Permit> permissions) { permissions = null; return NotYet; }
        public ErrorCode AddSysPermit(Guid sessionID, Permit permit) { return NotYet; }
        public ErrorCode ExportPermits(Guid sessionID, string dbFilePathInServer) { return NotYet; }
        public ErrorCode ImportPermits(Guid sessionID, string dbFilePathInServer) { return NotYet; }
    }
}
