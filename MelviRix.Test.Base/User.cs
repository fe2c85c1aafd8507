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

        /// <summary>
        /// The password bytes the client sends: SHA-256 of the UTF-8 text.
        /// </summary>
        public byte[] Password { get; set; }
        public bool IsAdmin { get; set; }

        /// <summary>
        /// IDs of the user's roles; its permissions are those of these roles.
        /// </summary>
        public List<long> Roles { get; set; } = new List<long>();

        /// <summary>
        /// IDs of the permits the user holds (a PermissionType or a permit the system added).
        /// </summary>
        public List<long> Permissions { get; set; } = new List<long>();

        /// <summary>
        /// An administrator holds every permission.
        /// </summary>
        public bool IsPermitted(PermissionType type)
        {
            return IsAdmin || (Permissions != null && Permissions.Contains((long)type));
        }
    }
}
