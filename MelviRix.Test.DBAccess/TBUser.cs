using MelviRix.Test.Base;

namespace MelviRix.Test.DBAccess
{
    /// <summary>
    /// A user row of the store, with the password bytes the client sent.
    /// </summary>
    public class TBUser : User
    {
    }
}
