using System.Collections.Generic;

namespace MelviRix.Test.Base
{
    public enum PermissionType
    {
        MANAGE_ACCESS = 1,
    }

    public class User : Node
    {
        /// <summary>
        /// ID of the pseudo user that stands for all users.
        /// </summary>
        public const long AllUserID = 0;

        public bool IsAdmin { get; set; }
        public List<PermissionType> Permissions { get; set; } = new List<PermissionType>();

        /// <summary>
        /// An administrator holds every permission.
        /// </summary>
        public bool IsPermitted(PermissionType type)
        {
            return IsAdmin || (Permissions != null && Permissions.Contains(type));
        }
    }
}
