/*
 * Exercises users, roles and permits through the client against a shared server fixture. Each test
 * logs in with the default account, then creates permits, roles and users via TestServiceExecutor.
 * Results are checked over the client and also directly in GlobalDBContext. AddRole and AddUser
 * assert success and return the new ID. PermitsOf logs in as the named user, and that session
 * stays current, so the tests call server.Login() again before further management calls. Exporting
 * permits writes a file under server.Folder, and importing it later restores a role deleted in
 * between.
 */
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using MelviRix.Message;
using MelviRix.Server.Base;
using MelviRix.Test.Base;
using MelviRix.TestServer;
using Xunit;

namespace MelviRix.Tests
{
    /// <summary>
    /// Users, roles and permits, and their export and import, through the real client.
    /// </summary>
    [Collection("ConfigData")]
    public class UserOperationTests : IClassFixture<ServerFixture>
    {
        /// <summary>
        /// The MANAGE_ACCESS enum value cast to a permit ID, so it can be compared with Permit.ID
        /// values.
        /// </summary>
        private const long ManageAccess = (long)PermissionType.MANAGE_ACCESS;

        /// <summary>A permit the system adds, of no PermissionType.</summary>
        private const long RunTests = 2;

        /// <summary>
        /// One fixture is shared by all tests in this class through IClassFixture, so data added by
        /// one test can still be present in another.
        /// </summary>
        private readonly ServerFixture server;

        public UserOperationTests(ServerFixture server)
        {
            this.server = server;
        }

        /// <summary>
        /// Runs under whatever login is current; the lambda captures id, which is read after
        /// Execute returns. With no permissions the role holds no permits.
        /// </summary>
        private static long AddRole(string name, params long[] permissions)
        {
            long id = 0;
            Role role = new Role { Name = name, Permissions = permissions.ToList() };
            Assert.Equal(ErrorCode.None, TestServiceExecutor.Execute(c => c.AddRole(role, out id)));
            return id;
        }

        private static long AddUser(string name, string password, params long[] roles)
        {
            long id = 0;
            // The password is stored as ServerFixture.Hash of the plain text. AuthenticateUser is
            // later given that same hash, while server.Login takes the plain text.
            User user = new User { Name = name, Password = ServerFixture.Hash(password), Roles = roles.ToList() };
            Assert.Equal(ErrorCode.None, TestServiceExecutor.Execute(c => c.AddUser(user, out id)));
            return id;
        }

        /// <summary>The IDs of the permits the user holds, read as that user.</summary>
        private long[] PermitsOf(string name, string password)
        {
            ObservableCollection<Permit> permits = null;
            // The session switches to this user and stays switched after return, so
            // GetUserPermission reports that user's own permits.
            Assert.Equal(ErrorCode.None, server.Login(name, password));
            Assert.Equal(ErrorCode.None, TestServiceExecutor.Execute(c => c.GetUserPermission(name, out permits)));
            return permits.Select(p => p.ID).ToArray();
        }

        [Fact]
        public void UsersLogInWithTheirRolesPermitsAndImportBringsBackADeletedRole()
        {
            // Adding system permits happens under the default login, before any user exists to
            // hold them.
            Assert.Equal(ErrorCode.None, server.Login());
            Assert.Equal(ErrorCode.None, TestServiceExecutor.Execute(c => c.AddSysPermit(new Permit { ID = ManageAccess, Name = "Manage access" })));
            Assert.Equal(ErrorCode.None, TestServiceExecutor.Execute(c => c.AddSysPermit(new Permit { ID = RunTests, Name = "Run tests" })));
            long managers = AddRole("managers", ManageAccess);
            long operators = AddRole("operators", RunTests);
            long ann = AddUser("ann", "a", managers);
            AddUser("bob", "b", operators);

            ObservableCollection<User> users = null;
            Assert.Equal(ErrorCode.None, TestServiceExecutor.Execute(c => c.GetUserList(out users)));
            // The list begins with the User.AllUserID entry, ahead of the real accounts.
            Assert.Equal(User.AllUserID, users.First().ID);
            Assert.True(users.Single(u => u.ID == ann).IsPermitted(PermissionType.MANAGE_ACCESS));
            Assert.False(users.Single(u => u.Name == "bob").IsPermitted(PermissionType.MANAGE_ACCESS));
            Assert.True(users.Single(u => u.Name == "admin").IsAdmin);

            Assert.Equal(new[] { ManageAccess }, PermitsOf("ann", "a"));
            Assert.Equal(new[] { RunTests }, PermitsOf("bob", "b"));
            User user;
            // Reads the database layer directly, without the client, to show the role's permit
            // reaches the authenticated user object.
            Assert.True(GlobalDBContext.Context.AuthenticateUser("ann", ServerFixture.Hash("a"), out user));
            Assert.True(user.IsPermitted(PermissionType.MANAGE_ACCESS));

            User bob = users.Single(u => u.Name == "bob");
            bob.Password = ServerFixture.Hash("b2");
            // Sends the whole user record carrying the new hash; after this, the old password
            // gives PasswordError.
            Assert.Equal(ErrorCode.None, TestServiceExecutor.Execute(c => c.ChangePassword(bob)));
            Assert.Equal(ErrorCode.PasswordError, server.Login("bob", "b"));
            Assert.Equal(new[] { RunTests }, PermitsOf("bob", "b2"));

            // The export runs before the delete, so the file still holds the managers role.
            string file = Path.Combine(server.Folder, "permits.db");
            Assert.Equal(ErrorCode.None, server.Login());
            Assert.Equal(ErrorCode.None, TestServiceExecutor.Execute(c => c.ExportPermits(file)));
            Assert.Equal(ErrorCode.None, TestServiceExecutor.Execute(c => c.DeleteRole(managers)));
            // Deleting the role leaves ann with no permits. PermitsOf has now logged in as ann, so
            // the next step logs in again.
            Assert.Empty(PermitsOf("ann", "a"));

            Assert.Equal(ErrorCode.None, server.Login());
            Assert.Equal(ErrorCode.None, TestServiceExecutor.Execute(c => c.ImportPermits(file)));
            ObservableCollection<Role> roles = null;
            Assert.Equal(ErrorCode.None, TestServiceExecutor.Execute(c => c.GetRoleList(out roles, 2052)));
            // The import recreates managers under its original ID and name, and ann's link to it
            // works again. Bob's new password b2 still holds after the import.
            Assert.Contains(roles, r => r.ID == managers && r.Name == "managers");
            Assert.Equal(new[] { ManageAccess }, PermitsOf("ann", "a"));
            Assert.Equal(new[] { RunTests }, PermitsOf("bob", "b2"));
        }

        [Fact]
        public void UserAndRoleNamesAreUniqueAndAnUpdateKeepsThePassword()
        {
            Assert.Equal(ErrorCode.None, server.Login());
            long cleaners = AddRole("cleaners");
            long guards = AddRole("guards");
            long cy = AddUser("cy", "c", cleaners);
            AddUser("dan", "d");
            long id = 0;
            // Names must be unique when adding, and also when updating a record to a name already
            // used under another ID.
            Assert.Equal(ErrorCode.UserNameAlreadyExists, TestServiceExecutor.Execute(c => c.AddUser(new User { Name = "dan" }, out id)));
            Assert.Equal(ErrorCode.RoleNameAlreadyExists, TestServiceExecutor.Execute(c => c.AddRole(new Role { Name = "guards" }, out id)));
            Assert.Equal(ErrorCode.UserNameAlreadyExists, TestServiceExecutor.Execute(c => c.UpdateUser(new User { ID = cy, Name = "dan" })));
            Assert.Equal(ErrorCode.RoleNameAlreadyExists, TestServiceExecutor.Execute(c => c.UpdateRole(new Role { ID = cleaners, Name = "guards" })));

            // the same name under its own ID; no password sent
            Assert.Equal(ErrorCode.None, TestServiceExecutor.Execute(c => c.UpdateUser(new User { ID = cy, Name = "cy", Roles = { guards } })));
            Assert.Equal(ErrorCode.None, TestServiceExecutor.Execute(c => c.UpdateRole(new Role { ID = guards, Name = "guards", Permissions = { ManageAccess } })));
            // Login with the original password "c" succeeds because the update sent no password
            // and the stored one was kept.
            Assert.Equal(ErrorCode.None, server.Login("cy", "c"));
            User user;
            Assert.True(GlobalDBContext.Context.AuthenticateUser("cy", ServerFixture.Hash("c"), out user));
            Assert.True(user.IsPermitted(PermissionType.MANAGE_ACCESS));

            // An unknown ID or role name gives NotExist for updating, changing a password,
            // deleting and looking up permissions.
            Assert.Equal(ErrorCode.NotExist, TestServiceExecutor.Execute(c => c.UpdateUser(new User { ID = 999, Name = "eve" })));
            Assert.Equal(ErrorCode.NotExist, TestServiceExecutor.Execute(c => c.ChangePassword(new User { ID = 999 })));
            Assert.Equal(ErrorCode.NotExist, TestServiceExecutor.Execute(c => c.DeleteRole(999)));
            ObservableCollection<Permit> permits = null;
            Assert.Equal(ErrorCode.NotExist, TestServiceExecutor.Execute(c => c.GetRolePermission("nobody", out permits)));
        }

        [Fact]
        public void AnImportOfAMissingOrForeignFileLeavesTheUsers()
        {
            Assert.Equal(ErrorCode.None, server.Login());
            AddUser("fay", "f");
            // A path with no file gives SpecifiedFileNotExists before any database is read.
            Assert.Equal(ErrorCode.SpecifiedFileNotExists, TestServiceExecutor.Execute(c => c.ImportPermits(Path.Combine(server.Folder, "none.db"))));
            string foreign = Path.Combine(server.Folder, "foreign.db");
            File.WriteAllBytes(foreign, new byte[0]);
            // An empty file cannot be read as a permit database, so the import returns
            // DatabaseError.
            Assert.Equal(ErrorCode.DatabaseError, TestServiceExecutor.Execute(c => c.ImportPermits(foreign)));
            // Fay can still log in, which shows neither failed import removed users.
            Assert.Equal(ErrorCode.None, server.Login("fay", "f"));
        }
    }
}
