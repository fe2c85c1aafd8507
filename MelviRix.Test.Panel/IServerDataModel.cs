using System.Collections.Generic;
using MelviRix.Test.Base;

namespace MelviRix.Test.Panel
{
    /// <summary>
    /// What the panels read of the server's data as the client keeps it.
    /// </summary>
    public interface IServerDataModel
    {
        IEnumerable<DeviceSetting> DeviceList { get; }

        IEnumerable<DeviceSetting> OsciloscopeDeviceList { get; }

        string GetUserName(long userId);
    }
}
