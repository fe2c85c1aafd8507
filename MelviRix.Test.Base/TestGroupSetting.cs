using System.Collections.ObjectModel;
using MelviRix.Data.Core;

namespace MelviRix.Test.Base
{
    /// <summary>
    /// A named group of the channels of a test.
    /// </summary>
    public class TestGroupSetting
    {
        public string Name { get; set; }
        public ObservableCollection<TestChannelSetting> Channels { get; set; } = new ObservableCollection<TestChannelSetting>();
    }

    /// <summary>
    /// One channel of a test: a device channel connected directly (Channel), or one reached through
    /// a terminal of a bench (Terminal, then Channel is null).
    /// </summary>
    public class TestChannelSetting
    {
        public string Name { get; set; }
        public long BenchID { get; set; }
        public long DevID { get; set; }
        public DeviceChannelSetting Channel { get; set; }
        public TerminalSetting Terminal { get; set; }
    }

    /// <summary>
    /// A terminal of a bench and the device channel wired to it.
    /// </summary>
    public class TerminalSetting
    {
        public long BenchID { get; set; }
        public string TerminalName { get; set; }
        public DeviceChannelSetting Channel { get; set; }
    }

    /// <summary>
    /// A channel of the device DevID.
    /// </summary>
    public class DeviceChannelSetting
    {
        public long DevID { get; set; }
        public ChannelInfo Channel { get; set; }
    }
}
