namespace MelviRix.Data.Core
{
    /// <summary>
    /// Alarm kind of one level of a channel (ChannelInfo.alarmTypes).
    /// </summary>
    public enum AlarmType
    {
        Null = 0,
        High = 1,
        Low = 2
    }

    public static class AlarmHelper
    {
        public static string GetAlarmTypeLable(AlarmType type)
        {
            switch (type)
            {
                case AlarmType.High: return "H";
                case AlarmType.Low: return "L";
                default: return "";
            }
        }
    }
}
