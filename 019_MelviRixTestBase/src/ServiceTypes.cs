namespace MelviRix.Test.Base
{
    /// <summary>
    /// ProductInfo holds the licensed limits: [0] clients, [1] running tests.
    /// </summary>
    public class ServerInfo
    {
        public int[] ProductInfo { get; set; }
        public int OnlineClientNum { get; set; }
        public int RunningTestNum { get; set; }
    }

    public class ServerStatus
    {
    }

    public class SystemSetting
    {
    }

    public class BackupSetting
    {
    }

    public class SearchSetting
    {
        /// <summary>
        /// SearchTest finds the tests whose name contains it (all tests when it is empty).
        /// </summary>
        public string Name { get; set; }
    }

    public class StringRes
    {
    }

    /// <summary>
    /// A device type a loaded driver supports: its name, TCP port and set-up tool or page.
    /// </summary>
    public class ModbusDeviceInfo
    {
        public string DevName { get; set; }
        public int PortNo { get; set; }
        public string Url { get; set; }
    }

    public class Permit
    {
    }
}
