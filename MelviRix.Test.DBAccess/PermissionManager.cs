using System.Linq;
using MelviRix.Test.Base;

namespace MelviRix.Test.DBAccess
{
    public static class PermissionManager
    {
        /// <summary>
        /// Finds the user of this name and password among the loaded TBUser rows; its permissions
        /// are those of its roles.
        /// </summary>
        public static bool Authenticate(ConfigdataEntities context, string userName, byte[] password, ref User user)
        {
            TBUser row = context.TBUser.FirstOrDefault(u => u.Name == userName && u.Password != null && password != null && u.Password.SequenceEqual(password));
            if (row != null)
            {
                user = DBTable.Copy<User>(row);
                DBUser.SetPermissions(context, new[] { user });
            }
            return row != null;
        }
    }
}
