/*
 * Declares a callback signature taking a sender, a session Guid and a test ID.
 */
using System;
namespace MelviRix.Server.Base
{
    public delegate void NotifyTBTestChangedHandler(object sender, Guid sessionID, long testID);
}
