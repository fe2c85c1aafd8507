namespace MelviRix.Data.Core
{
    public enum DevCommType
    {
        EthernetTCP
    }

    /// <summary>
    /// How a device is reached.
    /// </summary>
    public class DevConnection
    {
        public DevCommType commType;
        public string host = "";
        public int port;
        public string userName = "";
        public string userId = "";
        public string password = "";
        /// <summary>Model text or other driver-specific information.</summary>
        public string extraInfo = "";
    }

    /// <summary>
    /// A device found by a driver's search.
    /// </summary>
    public class DeviceBasicInfo
    {
        public string Name = "";
        public DevConnection connection = new DevConnection();
    }

    /// <summary>
    /// Communication state of a mounted device.
    /// </summary>
    public enum DeviceCommStatus
    {
        UNKNOWN,
        OK,
        NG,
        FAILED
    }
}
