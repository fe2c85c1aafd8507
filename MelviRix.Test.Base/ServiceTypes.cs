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

    /// <summary>
    /// The settings the server keeps for the whole system.
    /// </summary>
    public class SystemSetting
    {
        public SystemLanguage Language { get; set; }
    }

    public enum SystemLanguage
    {
        Chinese,
        English,
    }

    /// <summary>
    /// BackupDir: the folder on the server the backups are copied to.
    /// </summary>
    public class BackupSetting
    {
        public string BackupDir { get; set; }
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

    /// <summary>
    /// A permission the system knows: ID is the PermissionType number, or another for a permit
    /// the system added (a PermissionType travels only as one of its names).
    /// </summary>
    public class Permit
    {
        public long ID { get; set; }
        public string Name { get; set; }
    }
}
