using MelviRix.Test.Base;

namespace MelviRix.Test.DBAccess
{
    /// <summary>
    /// A user row of the store: the user and the password bytes the client sends (SHA-256 of the
    /// UTF-8 text).
    /// </summary>
    public class TBUser : User
    {
        public byte[] Password { get; set; }
    }
}
