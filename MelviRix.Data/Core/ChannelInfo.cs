using System;

namespace MelviRix.Data.Core
{
    /// <summary>
    /// Description of one measuring channel; drivers fill the fields directly.
    /// </summary>
    public class ChannelInfo
    {
        /// <summary>Channel number (1-based on a device).</summary>
        public int no;
        public string tagNo = "";
        public string tagComment = "";
        public int decimalPoint;
        public string unit = "";
        /// <summary>Type code of the recorded value (see IChannel.GetDataType).</summary>
        public int type;
        public double min;
        public double max;
        public double rangeMin;
        public double rangeMax;
        public double origMin;
        public double origMax;
        /// <summary>AlarmType of levels 1-4.</summary>
        public short[] alarmTypes = new short[4];
        public double[] alarmValues = new double[4];

        internal ChannelInfo Clone()
        {
            ChannelInfo info = (ChannelInfo)MemberwiseClone();
            info.alarmTypes = (short[])alarmTypes.Clone();
            info.alarmValues = (double[])alarmValues.Clone();
            return info;
        }
    }

    /// <summary>
    /// One tag of a data provider: its index and its channel.
    /// </summary>
    public class TagInfo : ICloneable
    {
        public short index;
        public ChannelInfo channelInfo = new ChannelInfo();

        public object Clone()
        {
            TagInfo tag = (TagInfo)MemberwiseClone();
            tag.channelInfo = channelInfo.Clone();
            return tag;
        }
    }
}
