using System;
using System.Collections.ObjectModel;

namespace MelviRix.Test.Base
{
    /// <summary>
    /// A measuring device. DeviceType is the numeric type as text; Address is comma-separated
    /// with the communication type first. ValidTime past means the device is out of its
    /// calibration.
    /// </summary>
    public class DeviceSetting : Node
    {
        public Guid Guid { get; set; }
        public string DeviceType { get; set; }
        public string Address { get; set; }
        public string UserName { get; set; }
        public string UserID { get; set; }
        public string Password { get; set; }
        public string SerialNo { get; set; }
        public DateTime CheckTime { get; set; }
        public DateTime ValidTime { get; set; }
        public string Comment { get; set; }
        public int Status { get; set; }
        public ObservableCollection<DeviceChannelSetting> Channels { get; set; }
    }
}
