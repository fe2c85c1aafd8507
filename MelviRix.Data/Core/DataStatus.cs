/*
 * Names the states a recorded value can have and gives each the short label that CSVWriter prints
 * in place of a value whose status is not Normal.
 */
namespace MelviRix.Data.Core
{
    /// <summary>
    /// State of a recorded value: the high byte of its status word.
    /// </summary>
    public enum DataStatus
    {
        Normal = 0,
        PlusOver = 1,
        MinusOver = 2,
        Off = 3,
        /// <summary>
        /// Codes 4 and 5 have no member.
        /// </summary>
        NoData = 6,
        Invalid = 7,
        PlusBurnout = 8,
        MinusBurnout = 9,
        ADError = 10
    }

    public static class DataStatusHelper
    {
        public static string GetStatusLabel(DataStatus status)
        {
            switch (status)
            {
                case DataStatus.Normal: return "";
                case DataStatus.PlusOver: return "+OVER";
                case DataStatus.MinusOver: return "-OVER";
                case DataStatus.Off: return "OFF";
                case DataStatus.NoData: return "NO DATA";
                case DataStatus.Invalid: return "INVALID";
                case DataStatus.PlusBurnout: return "+BURNOUT";
                case DataStatus.MinusBurnout: return "-BURNOUT";
                case DataStatus.ADError: return "A/D ERROR";
                // A status byte with no member lands here: status word 0x0400 >> 8 is 4, giving
                // "ERROR".
                default: return "ERROR";
            }
        }
    }
}
